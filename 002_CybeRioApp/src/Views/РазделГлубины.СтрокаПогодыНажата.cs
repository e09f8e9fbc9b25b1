/*
 * Builds, in code, the visual for one row of the «Глубина» section and handles taps on it. The row
 * is a border holding a four-column grid: a coloured badge, a name with a caption, the fact value,
 * and an ИскраПогоды sparkline. Each part binds to properties of the row's own data item. A tap
 * instead goes through the control's DataContext, the section view model, which opens the calendar
 * of the selected month.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>Строка раздела «Глубина» — только показ. Имя выбранного месяца ведёт в календарь этого месяца (он для ввода ежемесячных данных).</summary>
public partial class РазделГлубины : UserControl
{
    /// <summary>
    /// Sender and event args are ignored. If DataContext is not a РазделГлубиныВм, the tap does
    /// nothing.
    /// </summary>
    private void СтрокаПогодыНажата(object? _, TappedEventArgs __)
    {
        if (DataContext is ViewModels.РазделГлубиныВм дк) дк.ОткрытьКалендарьВыбранногоМесяца();
    }

    private Control ПостроитьСтрокуПогоды()
    {
        var строка = new Border();
        строка.Classes.Add("строкаПогоды");
        // Toggles the "выбрана" style class on the row whenever the bound Выбрана value changes.
        строка.BindClass("выбрана", new Binding("Выбрана"), null);
        // Direct plus Bubble makes the handler fire both for taps on the border itself and for
        // taps on its child elements.
        строка.AddHandler(InputElement.TappedEvent, СтрокаПогодыНажата, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        строка.Bind(Visual.OpacityProperty, new Binding("Непрозрачность"));

        // Column widths: a fixed 74 for the badge, star for the description so it takes the
        // leftover width, Auto for the fact, and a fixed 100 for the sparkline.
        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("74,*,Auto,100") };
        строка.Child = сетка;

        // No Grid.SetColumn call, so the badge stays in column 0.
        var метка = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(7, 1, 7, 1),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        };
        метка.Bind(Border.BackgroundProperty, new Binding("ФонМетки"));
        var текстМетки = new TextBlock { FontSize = 12, FontWeight = FontWeight.SemiBold };
        текстМетки.Bind(TextBlock.TextProperty, new Binding("Метка"));
        текстМетки.Bind(TextBlock.ForegroundProperty, new Binding("ЦветМетки"));
        метка.Child = текстМетки;
        сетка.Children.Add(метка);

        var описание = new StackPanel
        {
            Margin = new Thickness(8, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(описание, 1);
        // The star column can be narrower than the text, so long names are cut with an ellipsis.
        var имя = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        имя.Classes.Add("имяПогоды");
        имя.Bind(TextBlock.TextProperty, new Binding("Имя"));
        описание.Children.Add(имя);
        var подпись = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        подпись.Classes.Add("подписьПогоды");
        подпись.Classes.Add("сумма");
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        описание.Children.Add(подпись);
        сетка.Children.Add(описание);

        var факт = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(факт, 2);
        факт.Classes.Add("фактПогоды");
        факт.Classes.Add("сумма");
        факт.Bind(TextBlock.TextProperty, new Binding("Факт"));
        сетка.Children.Add(факт);

        var искра = new ИскраПогоды
        {
            Height = 22,
            Margin = new Thickness(14, 0, 0, 0),
        };
        Grid.SetColumn(искра, 3);
        искра.Bind(ИскраПогоды.ЗначенияProperty, new Binding("Значения"));
        искра.Bind(ИскраПогоды.ОжиданиеProperty, new Binding("Ожидание"));
        искра.Bind(ИскраПогоды.ЦветProperty, new Binding("Цвет"));
        // A dynamic resource keeps the faint brush in step when the "ТекстСлабый" resource
        // changes.
        искра.Bind(ИскраПогоды.КистьСлабаяProperty, new DynamicResourceExtension("ТекстСлабый"));
        ToolTip.SetTip(искра, "Последние 13 месяцев; черта — обычное для этого");
        сетка.Children.Add(искра);

        return строка;
    }
}
