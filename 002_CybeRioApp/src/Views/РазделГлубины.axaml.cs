/*
 * Builds, in code, the two item templates the view exposes: a measure tile (title, number with
 * optional unit, caption, tooltip) and a legend row (colour marker, name with description, sum).
 * Each template call creates a fresh control tree. Every control binds by property name to the
 * item set as its DataContext, so any item shown must expose those names. Styling comes from the
 * style classes set here and from the "ТекстСлабый" resource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Один раздел: заголовок, строка числа + единица и строка подписи,
/// а также строки легенды с цветной меткой, названием и суммой.
/// </summary>
public partial class РазделГлубины : UserControl
{
    public РазделГлубины() => InitializeComponent();

    /// <summary>Плитка меры: заголовок, число с единицей и подпись.</summary>
    public static readonly FuncDataTemplate<object> ШаблонМеры = new((_, _) => СоздатьМеру());

    /// <summary>Строка легенды: метка, название с описанием и сумма.</summary>
    public static readonly FuncDataTemplate<object> ШаблонСтроки = new((_, _) => СоздатьСтроку());

    private static Control СоздатьМеру()
    {
        var заголовок = new TextBlock { Classes = { "заголовок" } };
        заголовок.Bind(TextBlock.TextProperty, new Binding("Заголовок"));

        var число = new TextBlock { Classes = { "число" } };
        число.Bind(TextBlock.TextProperty, new Binding("Число"));

        // Bottom alignment with a 4-pixel bottom margin places the unit just above the number's
        // lower edge rather than centring it.
        var единица = new TextBlock
        {
            Classes = { "единица" },
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 4),
        };
        единица.Bind(TextBlock.TextProperty, new Binding("Единица"));
        // When ЕстьЕдиница is false the unit is hidden and the number is shown on its own.
        единица.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЕдиница"));

        var строкаЧисла = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        строкаЧисла.Children.Add(число);
        строкаЧисла.Children.Add(единица);

        var подпись = new TextBlock { Classes = { "подпись", "сумма" } };
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));

        var содержимое = new StackPanel { Spacing = 1 };
        содержимое.Children.Add(заголовок);
        содержимое.Children.Add(строкаЧисла);
        содержимое.Children.Add(подпись);

        var рамка = new Border
        {
            Classes = { "мера" },
            Child = содержимое,
        };
        // The tooltip sits on the outer border, so it appears when hovering anywhere on the tile.
        рамка.Bind(ToolTip.TipProperty, new Binding("Пояснение"));
        return рамка;
    }

    private static Control СоздатьСтроку()
    {
        // This filled square and the outlined one below share the default column 0 and the same
        // size and offset. Their visibility comes from separate flags, so the item decides which
        // marker shows.
        var заливка = new Border
        {
            Width = 10,
            Height = 10,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 4, 0, 0),
        };
        заливка.Bind(Border.BackgroundProperty, new Binding("Кисть"));
        заливка.Bind(Visual.IsVisibleProperty, new Binding("Закрашено"));

        var контур = new Border
        {
            Width = 10,
            Height = 10,
            CornerRadius = new CornerRadius(2),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 4, 0, 0),
        };
        // The outline colour is a resource observable rather than a fixed brush, so it follows the
        // resource from wherever the row sits in the tree.
        контур.Bind(Border.BorderBrushProperty, контур.GetResourceObservable("ТекстСлабый"));
        контур.Bind(Visual.IsVisibleProperty, new Binding("Пусто"));

        var название = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));

        var описание = new TextBlock
        {
            Classes = { "слабо" },
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
        };
        описание.Bind(TextBlock.TextProperty, new Binding("Описание"));

        var тексты = new StackPanel { Margin = new Thickness(0, 0, 10, 0) };
        Grid.SetColumn(тексты, 1);
        тексты.Children.Add(название);
        тексты.Children.Add(описание);

        var сумма = new TextBlock
        {
            Classes = { "тускло", "сумма" },
            FontSize = 12.5,
        };
        Grid.SetColumn(сумма, 2);
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));

        // Column widths are 16 pixels for the marker, Auto for the sum, and the rest (*) for the
        // texts, which wrap to fit that width.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("16,*,Auto"),
            Margin = new Thickness(0, 0, 0, 9),
        };
        сетка.Children.Add(заливка);
        сетка.Children.Add(контур);
        сетка.Children.Add(тексты);
        сетка.Children.Add(сумма);
        return сетка;
    }
}
