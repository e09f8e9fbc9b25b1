/*
 * Builds a report section in code: a tappable header row and, below it, an item list of the
 * section's accounts. Every binding has no explicit source, so all values come from the section
 * object that is the DataContext. The list shows only while Развёрнут is true.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Раздел отчёта: заголовок (со значком разворота и
/// итогом) и строки счетов группы. Минусовые суммы помечаются классом «минус».
/// </summary>
public partial class РазделОтчёта : UserControl
{
    public РазделОтчёта()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Заголовок раздела (по нажатию переключает вид) и список его счетов.
    /// </summary>
    private Control СоздатьРаздел()
    {
        var раздел = new StackPanel();

        var заголовок = new Border
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
        };
        раздел.Children.Add(заголовок);
        заголовок.Tapped += ПереключитьВид;
        // A Binding with no path puts the whole DataContext into Tag, so the tap handler can reach
        // the tapped section.
        заголовок.Bind(Control.TagProperty, new Binding());

        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("18,112,*,150"),
            Margin = new Thickness(0, 3, 0, 3),
        };
        заголовок.Child = строка;

        var уголок = new Значок { Размер = 10 };
        строка.Children.Add(уголок);
        Grid.SetColumn(уголок, 0);
        // A resource observable keeps the brush in step if the ТекстТусклый resource changes at
        // runtime.
        уголок.Bind(Значок.КистьProperty, уголок.GetResourceObservable("ТекстТусклый"));
        уголок.VerticalAlignment = VerticalAlignment.Center;
        // When the icon is hidden, column 0 still takes its fixed 18 pixels, so names in
        // non-expandable sections stay aligned.
        уголок.Bind(Visual.IsVisibleProperty, new Binding("Разворачиваемый"));
        уголок.Bind(Значок.ЧтоProperty, new Binding("Развёрнут") { Converter = Уголок.Значок });

        var название = new TextBlock();
        строка.Children.Add(название);
        Grid.SetColumn(название, 1);
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        название.VerticalAlignment = VerticalAlignment.Center;
        название.Bind(TextBlock.FontWeightProperty, new Binding("Итоговый") { Converter = Жирность.Шрифта });

        var пояснение = new TextBlock();
        строка.Children.Add(пояснение);
        Grid.SetColumn(пояснение, 2);
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        пояснение.FontSize = 11;
        пояснение.Classes.Add("тускло");
        пояснение.VerticalAlignment = VerticalAlignment.Center;
        // The note sits in the only star column, so it absorbs width loss and is cut with an
        // ellipsis.
        пояснение.TextTrimming = TextTrimming.CharacterEllipsis;

        var сумма = new TextBlock();
        строка.Children.Add(сумма);
        Grid.SetColumn(сумма, 3);
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        сумма.Classes.Add("число");
        сумма.Classes.Add("сумма");
        // The «минус» class is added while Минус is true and removed when it turns false.
        сумма.BindClass("минус", new Binding("Минус"), null);
        сумма.Bind(TextBlock.FontWeightProperty, new Binding("Итоговый") { Converter = Жирность.Шрифта });

        var счета = new ItemsControl();
        раздел.Children.Add(счета);
        счета.Bind(ItemsControl.ItemsSourceProperty, new Binding("Счета"));
        счета.Bind(Visual.IsVisibleProperty, new Binding("Развёрнут"));
        счета.Margin = new Thickness(18, 0, 0, 4);
        // Both template arguments are ignored; each account item gets a fresh row.
        счета.ItemTemplate = new FuncDataTemplate<СчётВОтчёте>((_, _) => СоздатьСтрокуСчёта());

        return раздел;
    }
}
