/*
 * Builds one settings row for the calendar section as a two-column grid. The left column stacks a
 * title and two hint lines, and the right column stacks two right-aligned texts. Every text, the
 * row's opacity and the second hint's visibility come from string-path bindings. The row therefore
 * shows nothing until it inherits a DataContext that has those properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКалендаря : UserControl
{
    /// <summary>
    /// Each call creates a new, independent control tree, and its data arrives only through the
    /// inherited DataContext.
    /// </summary>
    private static Control ПостроитьСтрокуНастройки()
    {
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        // The converter is fed the same НазваниеДляВыбора value that the title shows, and its
        // result applies to the whole row.
        сетка.Bind(Visual.OpacityProperty, new Binding("НазваниеДляВыбора") { Converter = Тусклость.Если });

        var леваяПанель = new StackPanel();
        Grid.SetColumn(леваяПанель, 0);
        сетка.Children.Add(леваяПанель);

        var название = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        название.Bind(TextBlock.TextProperty, new Binding("НазваниеДляВыбора"));
        леваяПанель.Children.Add(название);

        var подсказка1 = new TextBlock
        {
            FontSize = 10.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // The dotted path reads Подсказка from the object held in ВыборВРаскладке1ЦифраAsync.
        подсказка1.Bind(TextBlock.TextProperty, new Binding("ВыборВРаскладке1ЦифраAsync.Подсказка"));
        подсказка1.Classes.Add("тускло");
        леваяПанель.Children.Add(подсказка1);

        var подсказка2 = new TextBlock
        {
            FontSize = 10.5
        };
        подсказка2.Bind(TextBlock.TextProperty, new Binding("ВыборВРаскладке2ЦифраAsync.Подсказка"));
        // The resource is looked up through the control's tree as a live observable, so the colour
        // follows any change to the Минус resource.
        подсказка2.Bind(TextBlock.ForegroundProperty, подсказка2.GetResourceObservable("Минус"));
        // When hidden, this line takes no space in the StackPanel.
        подсказка2.Bind(Visual.IsVisibleProperty, new Binding("РазмещениеФваAsync"));
        леваяПанель.Children.Add(подсказка2);

        var праваяПанель = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(праваяПанель, 1);
        сетка.Children.Add(праваяПанель);

        var соответствие = new TextBlock
        {
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        соответствие.Bind(TextBlock.TextProperty, new Binding("Соответствование"));
        праваяПанель.Children.Add(соответствие);

        var замечание = new TextBlock
        {
            FontSize = 10.5,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        замечание.Bind(TextBlock.TextProperty, new Binding("Замечание"));
        замечание.Classes.Add("тускло");
        праваяПанель.Children.Add(замечание);

        return сетка;
    }
}
