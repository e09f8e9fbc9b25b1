/*
 * Wires keyboard and pointer input for the Ветви list of ВетвьМодель items and builds each list
 * row in code. The constructor forwards pointer presses to ВыборВетви along with the selected
 * branch. It also turns the Right and Left keys into expanding, collapsing or stepping up the
 * list, using ВыделенноеДело and Ветви. Переключить flips Раскрыто from a row's toggle button,
 * whose Tag carries that row's item. СтрокаВетви binds most row parts to the item's own
 * properties, and a few, through ИзРаздела, to the DataContext of the enclosing UserControl.
 */
using Avalonia.Input;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

using CybeRio.App;
using CybeRio.App.Services;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделДела : UserControl
{
    public РазделДела()
    {
        InitializeComponent();

        // Presses whose source is not a Control, or that arrive while no ВетвьМодель is selected,
        // are ignored. When ВыборВетви is null, the null-conditional call does nothing.
        PointerPressed += (_, e) =>
        {
            if (e.Source is not Control control)
                return;

            if (Ветви.SelectedItem is not ВетвьМодель ветвь)
                return;

            ВыборВетви?.Выбрать(control, ветвь);
        };

        KeyDown += (_, e) =>
        {
            switch (e.Key)
            {
                case Key.Right:
                    // Right acts only on a collapsed item that has branches. In every other case
                    // Handled stays false, so other handlers of the key can still run.
                    if (ВыделенноеДело is { } и && и.ЕстьВетви && !и.Раскрыто)
                    {
                        и.Раскрыто = true;
                        e.Handled = true;
                    }
                    break;

                case Key.Left:
                    if (ВыделенноеДело is { } л)
                    {
                        // Left first collapses an expanded item. Only on an item that is already
                        // collapsed does it move the selection up one row.
                        if (л.Раскрыто)
                        {
                            л.Раскрыто = false;
                            e.Handled = true;
                        }
                        else if (Ветви.SelectedIndex > 0)
                        {
                            // свернувшуюся в дереве ветвь сворачиваем ещё и в памяти, иначе при возврате
                            // она «разворачивается» сама собой вместе с только что загруженным списком
                            if (Ветви.Items?.GetAt(Ветви.SelectedIndex - 1) is ВетвьМодель предок)
                                предок.Раскрыто = false;
                            // The check above keeps the index from dropping below zero. For
                            // example, at SelectedIndex 3 the item at 2 is collapsed and becomes
                            // selected; at 0 nothing changes and the key stays unhandled.
                            Ветви.SelectedIndex--;
                            e.Handled = true;
                        }
                    }
                    break;
            }
        };
    }

    private void Переключить(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Clicks do nothing until the list has Items. After that, only a Button whose Tag holds a
        // ВетвьМодель toggles; any other sender is ignored.
        if (Ветви.Items is null)
            return;

        if (sender is Button { Tag: ВетвьМодель ветвь })
            ветвь.Раскрыто = !ветвь.Раскрыто;
    }

    // строка списка ветвей: раскрывалка, значок или картинка, название с подписью и числа по столбцам
    private Control СтрокаВетви()
    {
        // Classes are switched by bindings so styles can target rows with branches, archived rows
        // and selected rows. "выбрана" follows IsSelected on the ListBoxItem that contains the
        // row.
        var строка = new Border();
        строка.Classes.Add("строка");
        строка.BindClass("ветвь", new Binding("ЕстьВетви"), null);
        строка.BindClass("архивная", new Binding("Архивная"), null);
        строка.BindClass("выбрана", new Binding("IsSelected")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBoxItem) }
        }, null);

        var сетка = new Grid { VerticalAlignment = VerticalAlignment.Center };
        строка.Child = сетка;
        // Five columns, indexed 0 to 4, which the Grid.SetColumn calls below rely on: name at 2*,
        // sum and share at 1* capped at 110 and 130, change with a width bound from the section,
        // and total at 1* capped at 130.
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 110 });
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 130 });
        var столбецИзменения = new ColumnDefinition();
        столбецИзменения.Bind(ColumnDefinition.WidthProperty, ИзРаздела("ШиринаИзменения"));
        сетка.ColumnDefinitions.Add(столбецИзменения);
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 130 });

        var имя = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(имя, 0);
        // Отступ shifts the whole name block, so the toggle, picture and captions move together.
        имя.Bind(Layoutable.MarginProperty, new Binding("Отступ"));
        сетка.Children.Add(имя);

        // The fixed 22-wide slot keeps pictures and names aligned when the toggle is hidden on
        // items without branches.
        var место = new Panel { Width = 22 };
        Grid.SetColumn(место, 0);
        имя.Children.Add(место);

        var раскрывалка = new Button();
        раскрывалка.Classes.Add("раскрывалка");
        раскрывалка.Click += Переключить;
        раскрывалка.Bind(IsVisibleProperty, new Binding("ЕстьВетви"));
        // A binding with an empty path puts the row's item itself into Tag, which Переключить
        // reads.
        раскрывалка.Bind(TagProperty, new Binding());
        место.Children.Add(раскрывалка);

        var уголок = new Значок { Размер = 11 };
        уголок.Bind(Значок.КистьProperty, уголок.GetResourceObservable("ТекстТусклый"));
        // The corner glyph is picked from Раскрыто by the Уголок.Значок converter.
        уголок.Bind(Значок.ЧтоProperty, new Binding("Раскрыто") { Converter = Уголок.Значок });
        раскрывалка.Content = уголок;

        var рамка = new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(8),
            Margin = new Thickness(0, 0, 10, 0),
            ClipToBounds = true,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(рамка, 1);
        рамка.Bind(Border.BackgroundProperty, рамка.GetResourceObservable("ФонГруппы"));
        имя.Children.Add(рамка);

        var слои = new Panel();
        рамка.Child = слои;

        var значок = new Значок { Размер = 17 };
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        // The icon and the picture share one Panel; ЕстьКартинка and its negation make sure only
        // one of them is visible.
        значок.Bind(IsVisibleProperty, new Binding("!ЕстьКартинка"));
        слои.Children.Add(значок);

        var картинка = new Image { Stretch = Stretch.UniformToFill };
        картинка.Bind(Image.SourceProperty, new Binding("Картинка"));
        картинка.Bind(IsVisibleProperty, new Binding("ЕстьКартинка"));
        слои.Children.Add(картинка);

        var подписи = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
        };
        Grid.SetColumn(подписи, 2);
        имя.Children.Add(подписи);

        var название = new ТекстСПоиском { TextTrimming = TextTrimming.CharacterEllipsis };
        название.Bind(ТекстСПоиском.ЧтоProperty, new Binding("Название"));
        // The search text comes from the section rather than the item, so every row receives the
        // same Искомое.
        название.Bind(ТекстСПоиском.ИскомоеProperty, ИзРаздела("Поиск"));
        подписи.Children.Add(название);

        var подпись = new TextBlock { FontSize = 10.5, TextTrimming = TextTrimming.CharacterEllipsis };
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        подпись.Bind(TextBlock.ForegroundProperty, подпись.GetResourceObservable("ТекстСлабый"));
        подписи.Children.Add(подпись);

        var сумма = new TextBlock { FontWeight = FontWeight.SemiBold };
        Grid.SetColumn(сумма, 1);
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        сумма.Classes.Add("число");
        сумма.BindClass("минус", new Binding("СуммаМинус"), null);
        сумма.Bind(ToolTip.TipProperty, new Binding("СуммаПодсказка"));
        сетка.Children.Add(сумма);

        var доля = new TextBlock();
        Grid.SetColumn(доля, 2);
        доля.Bind(TextBlock.TextProperty, new Binding("Доля"));
        доля.Classes.Add("число");
        доля.Classes.Add("тускло");
        сетка.Children.Add(доля);

        var изменение = new TextBlock();
        Grid.SetColumn(изменение, 3);
        изменение.Bind(TextBlock.TextProperty, new Binding("Изменение"));
        изменение.Classes.Add("число");
        изменение.Classes.Add("тускло");
        // Visibility of the change text and the width of its column are bound separately, to
        // ПоказыватьИзменение and ШиринаИзменения.
        изменение.Bind(IsVisibleProperty, ИзРаздела("ПоказыватьИзменение"));
        сетка.Children.Add(изменение);

        var итог = new TextBlock { Margin = new Thickness(0, 0, 10, 0) };
        Grid.SetColumn(итог, 4);
        итог.Bind(TextBlock.TextProperty, new Binding("Итог"));
        итог.Classes.Add("число");
        итог.BindClass("минус", new Binding("ИтогМинус"), null);
        итог.BindClass("приход", new Binding("ИтогПриход"), null);
        сетка.Children.Add(итог);

        return строка;
    }

    /// <summary>
    /// The ancestor search stops at the nearest UserControl. This reaches the section's DataContext
    /// instead of the row's item, but only while no other UserControl sits between the row and this
    /// view.
    /// </summary>
    private static Binding ИзРаздела(string путь) =>
        new Binding("DataContext." + путь)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        };
}
