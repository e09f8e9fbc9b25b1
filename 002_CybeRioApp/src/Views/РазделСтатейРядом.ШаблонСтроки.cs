/*
 * Builds item templates and item panels in code for a user control. Each template creates fresh
 * controls and binds them by property name to the item it receives, so any item exposing those
 * names works. The row template puts a checkbox with a trimmed title next to an optional colour
 * marker. The legend template shows a colour square beside a dimmed label.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделСтатейРядом : UserControl
{
    public РазделСтатейРядом()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Строка раздела: флажок с названием слева и цветная метка справа.
    /// </summary>
    private static readonly FuncDataTemplate<object> ШаблонСтроки = new((_, _) =>
    {
        var panel = new Panel();
        // Visibility is bound on an outer panel, not on the grid. A hidden row then gives up its
        // whole layout slot, including the margin bound on the grid.
        panel.Bind(Visual.IsVisibleProperty, new Binding("Видим"));

        // The star column takes the leftover width, so long titles are trimmed with an ellipsis.
        // The auto column stays as wide as the marker, 12 plus 8 margin, which is 20 px.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
            }
        };
        строка.Bind(Layoutable.MarginProperty, new Binding("Отступ"));
        строка.Bind(Visual.OpacityProperty, new Binding("Прозрачность"));
        строка.Bind(ToolTip.TipProperty, new Binding("Подсказка"));
        panel.Children.Add(строка);

        var чек = new CheckBox
        {
            MinHeight = 28,
            Padding = new Thickness(6, 0, 0, 0)
        };
        // Two-way mode writes each user toggle back to the item's Выбран.
        чек.Bind(ToggleButton.IsCheckedProperty, new Binding("Выбран") { Mode = BindingMode.TwoWay });
        чек.Bind(InputElement.IsEnabledProperty, new Binding("Доступен"));

        var текст = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        текст.Bind(TextBlock.TextProperty, new Binding("Название"));
        текст.Bind(TextBlock.FontWeightProperty, new Binding("Жирность"));
        чек.Content = текст;
        строка.Children.Add(чек);

        var бандл = new Border
        {
            Width = 12,
            Height = 12,
            CornerRadius = new CornerRadius(3),
            Margin = new Thickness(6, 0, 2, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(бандл, 1);
        бандл.Bind(Border.BackgroundProperty, new Binding("Цвет"));
        // When ЕстьЦвет is false, the marker is hidden and the auto column shrinks to zero width.
        бандл.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЦвет"));
        строка.Children.Add(бандл);

        return panel;
    });

    /// <summary>
    /// Items flow left to right and wrap onto new lines when the width runs out.
    /// </summary>
    private static readonly FuncTemplate<Panel?> ПанельПереноса = new(() => new WrapPanel());

    /// <summary>
    /// Метка: цветной квадрат и приглушённое название.
    /// </summary>
    private static readonly FuncDataTemplate<object> ШаблонМетки = new((_, _) =>
    {
        var заголовок = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(0, 0, 16, 4)
        };
        заголовок.Bind(ToolTip.TipProperty, new Binding("Подсказка"));

        var цвет = new Border
        {
            Width = 12,
            Height = 12,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Center
        };
        цвет.Bind(Border.BackgroundProperty, new Binding("Цвет"));
        заголовок.Children.Add(цвет);

        var текст = new TextBlock
        {
            FontSize = 12
        };
        текст.Bind(TextBlock.TextProperty, new Binding("Название"));
        // The dimming depends on a style that selects this class name; the template sets no colour
        // itself.
        текст.Classes.Add("тускло");
        заголовок.Children.Add(текст);

        return заголовок;
    });

    private static readonly FuncTemplate<Panel?> ПанельВОдинРяд = new(() =>
    {
        var сетка = new UniformGrid();
        // One row forces every item into equal-width columns, so four items each get a quarter.
        // Template priority still lets a local value override it.
        сетка.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
        return сетка;
    });
}
