/*
 * Builds one list row whose visibility, layout, check state, text and color all come from bindings
 * to the bound item, so the same control can be reused for any item. A panel holds a two-column
 * grid: a checkbox with a trimmed text label fills the star column, and a small rounded color
 * square sits in the Auto column. Each call returns a new control tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace CybeRio.App.Views;

public partial class РазделСтатейРядом : UserControl
{
    private static Control СоздатьСтрокуСтатьи()
    {
        var панель = new Panel();
        // Binding Видима on the outer panel hides the whole row, grid included.
        панель.Bind(Visual.IsVisibleProperty, new Binding("Видима"));

        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        панель.Children.Add(сетка);
        сетка.Bind(Layoutable.MarginProperty, new Binding("Отступ"));
        сетка.Bind(Visual.OpacityProperty, new Binding("Прозрачность"));
        сетка.Bind(ToolTip.TipProperty, new Binding("Подсказка"));

        var флажок = new CheckBox
        {
            MinHeight = 28,
            Padding = new Thickness(6, 0, 0, 0)
        };
        сетка.Children.Add(флажок);
        // TwoWay writes user clicks back to Выбрана on the bound item.
        флажок.Bind(CheckBox.IsCheckedProperty, new Binding("Выбрана") { Mode = BindingMode.TwoWay });
        флажок.Bind(InputElement.IsEnabledProperty, new Binding("Доступна"));

        var название = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        название.Bind(TextBlock.FontWeightProperty, new Binding("Насыщенность"));
        флажок.Content = название;

        var цвет = new Border
        {
            Width = 12,
            Height = 12,
            CornerRadius = new CornerRadius(3),
            Margin = new Thickness(6, 0, 2, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Column 1 is the Auto column, so the square takes 12 pixels plus 8 of margin, and the
        // checkbox gets the rest.
        Grid.SetColumn(цвет, 1);
        цвет.Bind(Border.BackgroundProperty, new Binding("Цвет"));
        цвет.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЦвет"));
        сетка.Children.Add(цвет);

        return панель;
    }
}
