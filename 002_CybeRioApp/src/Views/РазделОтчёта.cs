/*
 * Supplies two code-built data templates for the report section's lists, one for plain rows and
 * one for chart category rows. Each template calls a factory that builds a fresh Grid of text
 * blocks, and sometimes a coloured square, per item. Values come from bindings by property name
 * against the row's data context, so any item type with matching properties works. Styling relies
 * on class names that styles outside these factories must define.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделОтчёта : UserControl
{
    /// <summary>Строка списка (подпись · пояснение · сумма).</summary>
    internal static IDataTemplate ШаблонСтроки { get; } =
        new FuncDataTemplate<object>((_, _) => СоздатьСтроку());

    /// <summary>Строка графика «Расходы по категориям» (круг-категория · название · сумма).</summary>
    internal static IDataTemplate ШаблонКатегории { get; } =
        new FuncDataTemplate<object>((_, _) => СоздатьСтрокуКатегории());

    /// <summary>
    /// Columns: the label takes the leftover width, the explanation fits its text, and the amount
    /// gets a fixed 150 units, so amounts line up across rows.
    /// </summary>
    private static Control СоздатьСтроку()
    {
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,150"),
            Margin = new Thickness(0, 1, 0, 1),
        };

        // The label sits in the star column, the only one that shrinks, so long labels end in an
        // ellipsis instead of pushing the amount aside.
        var подпись = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        подпись.Classes.Add("тускло");
        // The name is resolved at runtime against the item, so a missing property leaves the text
        // empty rather than failing to compile.
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        Grid.SetColumn(подпись, 0);
        сетка.Children.Add(подпись);

        var пояснение = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
        };
        пояснение.Classes.Add("тускло");
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        Grid.SetColumn(пояснение, 1);
        сетка.Children.Add(пояснение);

        var сумма = new TextBlock
        {
            FontSize = 12,
        };
        сумма.Classes.Add("число");
        сумма.Classes.Add("сумма");
        сумма.Classes.Add("тускло");
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        // Adds the "минус" class while ЭтоМинус is true and removes it when false, letting styles
        // recolour negative amounts.
        сумма.BindClass("минус", new Binding("ЭтоМинус"), null!);
        Grid.SetColumn(сумма, 2);
        сетка.Children.Add(сумма);

        return сетка;
    }

    private static Control СоздатьСтрокуКатегории()
    {
        // Layout: square, 6-unit gap, name filling the rest, then amount and share, each after a
        // 10-unit gap.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,6,*,10,Auto,10,Auto"),
            MinHeight = 20,
        };

        var круг = new Border
        {
            Width = 11,
            Height = 11,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Center,
        };
        круг.Bind(Border.BackgroundProperty, new Binding("Цвет"));
        // No column is set, so the square stays in the default column 0.
        сетка.Children.Add(круг);

        var название = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        Grid.SetColumn(название, 2);
        сетка.Children.Add(название);

        var сумма = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        Grid.SetColumn(сумма, 4);
        сетка.Children.Add(сумма);

        var доля = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        доля.Classes.Add("тускло");
        доля.Classes.Add("сумма");
        // The share is right-aligned in the last column, after the amount.
        доля.Bind(TextBlock.TextProperty, new Binding("Доля"));
        Grid.SetColumn(доля, 6);
        сетка.Children.Add(доля);

        return сетка;
    }
}
