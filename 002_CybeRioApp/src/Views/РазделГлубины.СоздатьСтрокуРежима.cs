/*
 * Builds, in code, the controls for one mode row and for helper panels and a year label. None of
 * the factory methods take data: each control gets its content through bindings to names such as
 * Выбрана, ЦветМетки, Метка, Имя, Подпись and Год, so it shows values only once a DataContext with
 * those properties reaches it. The row also sends taps to СтрокаРежимаНажата.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделГлубины : UserControl
{
    /// <summary>Строка режима: цветная метка слева, справа имя и подпись с суммой.</summary>
    private Control СоздатьСтрокуРежима()
    {
        var строка = new Border();
        строка.Classes.Add("строкаПогоды");
        // The "выбрана" class is switched on and off by the bound Выбрана value, so selected-row
        // styling follows the data item without extra code.
        строка.BindClass("выбрана", new Binding("Выбрана"), null);
        // Because Bubble is included, taps on the inner tag or text also reach the row. Passing
        // false skips the handler when a child has already marked the tap handled.
        строка.AddHandler(InputElement.TappedEvent, СтрокаРежимаНажата,
            RoutingStrategies.Direct | RoutingStrategies.Bubble, false);

        // The fixed 110-pixel first column keeps the tags of every row lined up, and the text
        // takes the remaining width.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(110, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
            },
        };
        строка.Child = сетка;

        // Left and Top alignment keep the tag sized to its text instead of stretching over the
        // whole cell or a multi-line caption.
        var метка = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(7, 1, 7, 1),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 0, 0),
        };
        метка.Bind(Border.BackgroundProperty, new Binding("ЦветМетки"));
        сетка.Children.Add(метка);

        var текстМетки = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
        };
        текстМетки.Bind(TextBlock.TextProperty, new Binding("Метка"));
        текстМетки.Bind(TextBlock.ForegroundProperty, new Binding("ЦветТекстаМетки"));
        метка.Child = текстМетки;

        var описание = new StackPanel
        {
            Margin = new Thickness(6, 0, 0, 0),
        };
        Grid.SetColumn(описание, 1);
        сетка.Children.Add(описание);

        // The name stays on one line and is cut with an ellipsis, while the caption below it
        // wraps.
        var имя = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        имя.Classes.Add("имяПогоды");
        имя.Bind(TextBlock.TextProperty, new Binding("Имя"));
        описание.Children.Add(имя);

        var подпись = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
        };
        подпись.Classes.Add("подписьПогоды");
        подпись.Classes.Add("сумма");
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        описание.Children.Add(подпись);

        return строка;
    }

    /// <summary>Горизонтальная панель элементов.</summary>
    private static Control СоздатьГоризонтальнуюПанель()
    {
        var панель = new StackPanel();
        // Orientation is set at template priority, so a local value set later still overrides it.
        панель.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        return панель;
    }

    /// <summary>Подпись года.</summary>
    private static Control СоздатьПодписьГода()
    {
        var год = new TextBlock();
        год.Classes.Add("год");
        год.Bind(TextBlock.TextProperty, new Binding("Год"));
        return год;
    }

    /// <summary>Горизонтальная панель элементов с переносом.</summary>
    private static Control СоздатьПереносящуюПанель()
    {
        var панель = new WrapPanel();
        панель.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        return панель;
    }
}
