/*
 * Builds report rows in code instead of markup: a data template that turns each ДоляПоказ item
 * into a share row, and a factory for detail rows. Both return a Grid whose children bind by
 * string path to the row's DataContext, so the data item itself is never read here. Property names
 * on the view model must match these paths, and a mismatch only shows at runtime. Style classes on
 * the text blocks leave appearance to styles.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделОтчёта : UserControl
{
    /// <summary>
    /// Both lambda arguments are ignored and a new row is built on each call; the templated item
    /// becomes the row's DataContext, and the bindings below resolve against it.
    /// </summary>
    public static IDataTemplate ШаблонДоли { get; } =
        new FuncDataTemplate<ДоляПоказ>((_, _) => СтрокаДоли());

    private static Control СтрокаДоли()
    {
        // The * column gives the name all width left after the amount's natural width, so long
        // names are trimmed with an ellipsis instead of pushing the amount aside.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Margin = new Thickness(0, 2, 0, 2),
        };
        // Пояснение is bound twice, as a tooltip on the whole row and as inline text on the second
        // line.
        сетка.Bind(ToolTip.TipProperty, new Binding("Пояснение"));

        var название = new ТекстСПоиском
        {
            ТегиСсылками = true,
            FontSize = 12.5,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 0, 12, 0),
        };
        Grid.SetRow(название, 0);
        Grid.SetColumn(название, 0);
        название.Bind(ТекстСПоиском.ЧтоProperty, new Binding("Название"));
        сетка.Children.Add(название);

        var сумма = new TextBlock();
        Grid.SetRow(сумма, 0);
        Grid.SetColumn(сумма, 1);
        сумма.Bind(TextBlock.TextProperty, new Binding("СуммаТекст"));
        сумма.Classes.Add("число");
        сумма.Classes.Add("сумма");
        сетка.Children.Add(сумма);

        var низ = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(0, 1, 0, 0),
        };
        Grid.SetRow(низ, 1);
        Grid.SetColumn(низ, 0);
        // The second line spans both columns, so the bar and labels can run under the amount.
        Grid.SetColumnSpan(низ, 2);
        сетка.Children.Add(низ);

        var полоса = new Border();
        полоса.Classes.Add("полоса");
        // Bar length is taken directly from ШиринаПолосы, so the view model must supply an
        // absolute width in device-independent pixels, not a fraction.
        полоса.Bind(Layoutable.WidthProperty, new Binding("ШиринаПолосы"));
        низ.Children.Add(полоса);

        var процент = new TextBlock
        {
            FontSize = 10,
            VerticalAlignment = VerticalAlignment.Center,
        };
        процент.Bind(TextBlock.TextProperty, new Binding("ПроцентТекст"));
        процент.Classes.Add("тускло");
        низ.Children.Add(процент);

        var пояснение = new TextBlock
        {
            FontSize = 10,
            VerticalAlignment = VerticalAlignment.Center,
        };
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        пояснение.Classes.Add("тускло");
        низ.Children.Add(пояснение);

        return сетка;
    }

    /// <summary>
    /// This factory is public and not wrapped in a template, so the caller must set its DataContext
    /// to a detail item.
    /// </summary>
    public static Control СтрокаРасшифровки()
    {
        // The fixed 140-wide amount column keeps amounts aligned across detail rows whatever the
        // widths of date and description; the left margin of 12 indents them.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,140"),
            Margin = new Thickness(12, 2, 0, 2),
        };

        var дата = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(дата, 0);
        дата.Bind(TextBlock.TextProperty, new Binding("Дата"));
        сетка.Children.Add(дата);

        var описание = new TextBlock
        {
            FontSize = 11,
            Margin = new Thickness(12, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
        };
        Grid.SetColumn(описание, 1);
        описание.Bind(TextBlock.TextProperty, new Binding("Описание"));
        описание.Classes.Add("тускло");
        // The description is hidden while ЕстьОписание is false.
        описание.Bind(Visual.IsVisibleProperty, new Binding("ЕстьОписание"));
        сетка.Children.Add(описание);

        var сумма = new TextBlock();
        Grid.SetColumn(сумма, 2);
        сумма.Bind(TextBlock.TextProperty, new Binding("СуммаТекст"));
        сумма.Classes.Add("число");
        сумма.Classes.Add("сумма");
        // The минус class is added while Расход is true, letting styles mark expenses; the null
        // argument passes no anchor.
        сумма.BindClass("минус", new Binding("Расход"), null);
        сетка.Children.Add(сумма);

        return сетка;
    }
}
