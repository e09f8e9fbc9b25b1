/*
 * Builds a search-and-pick input for a ВыборВДереве taken from DataContext: a TextBox bound
 * two-way to Запрос, and under it a light-dismiss Popup with the matching items, an empty-result
 * message, a create button and collapse/expand buttons. Every binding resolves against the
 * inherited DataContext, so the control stays inert until a ВыборВДереве is set. Focus opens the
 * popup through Открыт. Enter and list selection hand the choice to the model, and closing the
 * popup asks the model to settle on the typed text. ПоставитьКурсор moves keyboard focus into the
 * instance that shows a given model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Поле выбора из дерева (<see cref="ВыборВДереве"/>: счёт, статья, проект, товар): набранное ищет,
/// найденное — списком под полем, Enter выбирает, чего нет — заводится кнопкой.</summary>
public sealed class ПолеВыбора : UserControl
{
    /// <summary>
    /// Styled property, so each use can set its own empty-result text; when nothing sets it, the
    /// registered default is shown.
    /// </summary>
    public static readonly StyledProperty<string?> ПустоТекстProperty =
        AvaloniaProperty.Register<ПолеВыбора, string?>(nameof(ПустоТекст), "Ничего не нашлось.");

    /// <summary>Что сказать, когда по набранному ничего нет.</summary>
    public string? ПустоТекст { get => GetValue(ПустоТекстProperty); set => SetValue(ПустоТекстProperty, value); }

    /// <summary>
    /// The single input box; it is a field so that ПоставитьКурсор can focus it from outside the
    /// instance.
    /// </summary>
    private readonly TextBox _поле = new() { Height = 36, VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center };

    public ПолеВыбора()
    {
        // Two-way binding, so every edit is written back to Запрос and the model decides what the
        // list shows.
        _поле.Bind(TextBox.TextProperty, new Binding(nameof(ВыборВДереве.Запрос)) { Mode = BindingMode.TwoWay });
        _поле.Bind(TextBox.PlaceholderTextProperty, new Binding(nameof(ВыборВДереве.Приглашение)));
        // Подсказка поля — полное имя выбранного (или набранное); пустое подсказку не открывает.
        _поле.Bind(ToolTip.TipProperty, new Binding(nameof(ВыборВДереве.ПодсказкаПоля)) { Converter = new Avalonia.Data.Converters.FuncValueConverter<string?, string?>(т => string.IsNullOrEmpty(т) ? null : т) });
        // Focus opens the popup by setting the model's Открыт rather than the Popup itself; the
        // two-way IsOpen binding below carries the change.
        _поле.GotFocus += (_, _) => { if (Выбор is { } выбор) выбор.Открыт = true; };
        _поле.KeyDown += (_, е) =>
        {
            // Only Enter is handled, and only while a ВыборВДереве is the DataContext; other keys
            // reach the TextBox as usual.
            if (е.Key != Key.Enter || Выбор is not { } выбор) return;
            выбор.ВыбратьПоEnter();
            // Marking it handled keeps Enter from reaching handlers further up the tree.
            е.Handled = true;
        };
        // Each item shows its Полное text; the template is typed to IПунктДерева.
        var список = new ListBox
        {
            MaxHeight = 300,
            ItemTemplate = new FuncDataTemplate<IПунктДерева>((_, _) =>
                new TextBlock { [!TextBlock.TextProperty] = new Binding(nameof(IПунктДерева.Полное)) }),
        };
        список.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(ВыборВДереве.Показанные)));
        // Any selection change, whether by mouse or arrow keys, picks the item in the model at
        // once.
        список.SelectionChanged += (_, _) => { if (список.SelectedItem is IПунктДерева пункт) Выбор?.Выбрать(пункт); };
        var пусто = new TextBlock { Margin = new Thickness(8), TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        // Bound to this control's own property rather than to DataContext, so the message follows
        // ПустоТекст whatever model is set.
        пусто.Bind(TextBlock.TextProperty, this.GetObservable(ПустоТекстProperty));
        пусто.Bind(IsVisibleProperty, new Binding(nameof(ВыборВДереве.ПустоНашлось)));
        var завести = new Button { Margin = new Thickness(4) };
        завести.Bind(ContentProperty, new Binding(nameof(ВыборВДереве.ПодписьКнопкиЗаведения)));
        завести.Bind(IsVisibleProperty, new Binding(nameof(ВыборВДереве.МожноЗавести)));
        завести.Click += (_, _) => Выбор?.ЗавестиИВыбрать();
        // Есть ветки — их можно свернуть все разом (и развернуть обратно); в найденном по запросу свёртки нет.
        var свернуть = new Button { Content = "Свернуть всё", Margin = new Thickness(4) };
        свернуть.Click += (_, _) => Выбор?.СвернутьВсе(true);
        var развернуть = new Button { Content = "Развернуть всё", Margin = new Thickness(4) };
        развернуть.Click += (_, _) => Выбор?.СвернутьВсе(false);
        var ветки = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Children = { свернуть, развернуть } };
        // Shown only when ЕстьВетки is true and ПоказанПоиск is false: the "!" prefix negates the
        // second binding, and And combines the two.
        ветки.Bind(IsVisibleProperty, new MultiBinding { Converter = Avalonia.Data.Converters.BoolConverters.And,
            Bindings = { new Binding(nameof(ВыборВДереве.ЕстьВетки)), new Binding("!" + nameof(ВыборВДереве.ПоказанПоиск)) } });
        // Light dismiss closes the popup on a click outside; the two-way Открыт binding then
        // reports the close to the model, and Closed triggers ЗакрепитьПоТексту.
        var всплывающее = new Popup
        {
            PlacementTarget = _поле,
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
        };
        var рамка = new Border { MinWidth = 260, BorderThickness = new Thickness(1), Child = new StackPanel { Children = { список, пусто, завести, ветки } } };
        // Brushes come from resources looked up from the border itself, so a change of theme
        // updates them.
        рамка.Bind(Border.BackgroundProperty, рамка.GetResourceObservable("ФонПанели"));
        рамка.Bind(Border.BorderBrushProperty, рамка.GetResourceObservable("Черта"));
        всплывающее.Child = рамка;
        всплывающее.Bind(Popup.IsOpenProperty, new Binding(nameof(ВыборВДереве.Открыт)) { Mode = BindingMode.TwoWay });
        // Ушли из поля, не выбрав: набранное закрепляет пункт с тем же именем, иначе стирается.
        всплывающее.Closed += (_, _) => Выбор?.ЗакрепитьПоТексту();
        // The Panel holds both children; the Popup takes no layout space and places itself against
        // _поле.
        Content = new Panel { Children = { _поле, всплывающее } };
    }

    /// <summary>
    /// Null whenever DataContext is not a ВыборВДереве, which is why every handler uses ?. or a
    /// pattern check.
    /// </summary>
    private ВыборВДереве? Выбор => DataContext as ВыборВДереве;

    /// <summary>Курсор — в поле того выбора внутри <paramref name="корень"/>, что показывает <paramref name="выбор"/>.</summary>
    public static void ПоставитьКурсор(Control корень, ВыборВДереве выбор) =>
        Dispatcher.UIThread.Post(() => корень.GetVisualDescendants().OfType<ПолеВыбора>()
            .FirstOrDefault(п => ReferenceEquals(п.DataContext, выбор))?._поле.Focus(), DispatcherPriority.Loaded);
}
