/*
 * Builds in code one row of the forecast's try-on list: a three-column grid with a checkbox, a
 * description stack and action buttons. Every part binds to the row's DataContext, so the same
 * builder serves any item. The checkbox and all three buttons also bind their Tag to that item, so
 * a click handler can get the clicked item from the sender's Tag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделПрогноза : UserControl
{
    /// <summary>Строка примерки в прогнозе: галка, описание и кнопки действий.</summary>
    private Control ПостроитьСтрокуПримерки()
    {
        // Auto,*,Auto gives the checkbox and the buttons their natural width, and the description
        // takes the space left over, where its text wraps.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 2, 0, 2),
        };

        var галка = new CheckBox
        {
            VerticalAlignment = VerticalAlignment.Top,
            MinWidth = 0,
            Margin = new Thickness(0, 0, 6, 0),
        };
        Grid.SetColumn(галка, 0);
        // TwoWay writes the user's tick back to ВПрогнозе, not just displays it.
        галка.Bind(ToggleButton.IsCheckedProperty, new Binding("ВПрогнозе") { Mode = BindingMode.TwoWay });
        галка.Click += ГалкаПримерки;
        // A Binding with no path binds to the DataContext itself, so Tag holds the whole item, not
        // one of its properties.
        галка.Bind(TagProperty, new Binding());
        ToolTip.SetTip(галка, "С галкой — в прогнозе года, без неё — только в списке");
        строка.Children.Add(галка);

        var описание = new StackPanel
        {
            Spacing = 1,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(описание, 1);
        // Opacity is set on the whole stack, so the name, sum and note fade together.
        описание.Bind(Visual.OpacityProperty, new Binding("Непрозрачность"));

        var название = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        описание.Children.Add(название);

        var сумма = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
        };
        сумма.Bind(TextBlock.TextProperty, new Binding("СуммаТекстом"));
        // Both classes go on the sum line, so styles can target it as dim text and as a sum
        // separately.
        сумма.Classes.Add("тускло");
        сумма.Classes.Add("сумма");
        описание.Children.Add(сумма);

        var пояснение = new TextBlock
        {
            FontSize = 11.5,
            TextWrapping = TextWrapping.Wrap,
            FontStyle = FontStyle.Italic,
        };
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        пояснение.Classes.Add("тускло");
        // When ЕстьПояснение is false the note is hidden and takes no space, rather than leaving a
        // blank wrapped line.
        пояснение.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПояснение"));
        описание.Children.Add(пояснение);

        строка.Children.Add(описание);

        var действия = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(8, 2, 0, 0),
        };
        Grid.SetColumn(действия, 2);

        var настоящим = new Button
        {
            Content = "Сделать настоящим…",
            Padding = new Thickness(8, 2, 8, 2),
            FontSize = 12,
        };
        настоящим.Click += СделатьНастоящим;
        настоящим.Bind(TagProperty, new Binding());
        // This button is shown only when МожноСделатьНастоящим allows it, and its tooltip comes
        // from the item.
        настоящим.Bind(Visual.IsVisibleProperty, new Binding("МожноСделатьНастоящим"));
        настоящим.Bind(ToolTip.TipProperty, new Binding("ПодсказкаНастоящего"));
        действия.Children.Add(настоящим);

        var изменить = new Button
        {
            Content = "Изменить…",
            Padding = new Thickness(8, 2, 8, 2),
            FontSize = 12,
        };
        изменить.Click += ИзменитьПримерку;
        изменить.Bind(TagProperty, new Binding());
        действия.Children.Add(изменить);

        var удалить = new Button
        {
            Padding = new Thickness(6, 2, 6, 2),
        };
        удалить.Click += УдалитьПримерку;
        удалить.Bind(TagProperty, new Binding());
        ToolTip.SetTip(удалить, "Удалить примерку");
        var значок = new Значок
        {
            Размер = 13,
            Что = Значки.Действия.Удаление,
        };
        // The resource observable keeps the icon brush following ТекстСлабый if that resource
        // changes, which a single lookup would not.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстСлабый"));
        удалить.Content = значок;
        действия.Children.Add(удалить);

        строка.Children.Add(действия);

        // The row sets no DataContext of its own; it takes it from wherever it is placed.
        return строка;
    }
}
