/*
 * Builds two row data templates for РазделГаража. Each template creates a fresh Grid of TextBlocks
 * for every item, and the text comes from bindings on the item's property names. The list row
 * shows a trimmed title, an auto-sized amount and a fixed-width share. The mileage row adds a
 * small remove button, which carries its own row item in Tag and sends clicks to УбратьПробег.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделГаража
{
    /// <summary>
    /// Bindings are by property name, so any row item exposing Название, Сумма and Доля can
    /// use this template.
    /// </summary>
    private static IDataTemplate ШаблонСтрокиСписка() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            // The star column gets whatever width is left after the Auto amount and the fixed
            // 44-pixel share, so only the title column shrinks when the list is narrow.
            var сетка = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,44"),
                Margin = new Thickness(0, 1, 0, 1),
            };

            // The title is never assigned a column, so it stays in column 0. CharacterEllipsis
            // cuts a long title inside that column instead of pushing the amount and share aside.
            var название = new TextBlock
            {
                FontSize = 12.5,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            название.Bind(TextBlock.TextProperty, new Binding("Название"));
            сетка.Children.Add(название);

            var сумма = new TextBlock();
            Grid.SetColumn(сумма, 1);
            сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
            сумма.Classes.Add("число");
            сетка.Children.Add(сумма);

            // Right alignment lines up shares of different lengths against the right edge of the
            // 44-pixel column.
            var пояснение = new TextBlock
            {
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(пояснение, 2);
            пояснение.Bind(TextBlock.TextProperty, new Binding("Доля"));
            пояснение.Classes.Add("тускло");
            сетка.Children.Add(пояснение);

            return сетка;
        });

    /// <summary>
    /// This one is an instance method, unlike ШаблонСтрокиСписка, because it attaches the instance
    /// handler УбратьПробег.
    /// </summary>
    private IDataTemplate ШаблонСтрокиПробега() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            // Columns: a fixed 84 for the date, star for the kilometres, Auto for the note, and 26
            // for the 22-pixel button.
            var сетка = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("84,*,Auto,26"),
                Margin = new Thickness(0, 2, 0, 2),
            };

            var дата = new TextBlock
            {
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(дата, 0);
            дата.Bind(TextBlock.TextProperty, new Binding("Дата"));
            сетка.Children.Add(дата);

            var пробег = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            Grid.SetColumn(пробег, 1);
            пробег.Bind(TextBlock.TextProperty, new Binding("Км"));
            пробег.Classes.Add("число");
            сетка.Children.Add(пробег);

            var пояснение = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(пояснение, 2);
            пояснение.Bind(TextBlock.TextProperty, new Binding("Проехала"));
            пояснение.Classes.Add("тускло");
            сетка.Children.Add(пояснение);

            var убрать = new Button
            {
                Content = "✕",
                Padding = new Thickness(0),
                Width = 22,
                Height = 22,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            Grid.SetColumn(убрать, 3);
            убрать.AddHandler(Button.ClickEvent, УбратьПробег, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // An empty Binding binds Tag to the whole data context, so the click handler can read
            // from the sender which mileage record this row shows.
            убрать.Bind(Control.TagProperty, new Binding());
            ToolTip.SetTip(убрать, "Убрать эту запись пробега");
            сетка.Children.Add(убрать);

            return сетка;
        });
}
