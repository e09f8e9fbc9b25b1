/*
 * Builds the dashboard tile for the «Ритм» report as a Button whose content is a vertical stack: a
 * header row with a title and a gear button, then a day map, a summary line and a caption.
 * Everything shown is filled by bindings against the tile's inherited DataContext: РитмЦель and
 * РитмШирокая toggle style classes, and the Ритм.* paths feed the content.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    private Button СоздатьПлиткуРитма()
    {
        var плитка = new Button();
        плитка.Classes.Add("плитка");
        // Each class is present only while its bound value is true, so styles can mark the tile as
        // a target or as wide.
        плитка.BindClass("цель", new Binding("РитмЦель"), null);
        плитка.BindClass("широкая", new Binding("РитмШирокая"), null);
        ToolTip.SetTip(плитка, "Открыть отчёт «Ритм» — карта дней за год");

        var стопка = new StackPanel { Spacing = 6 };
        плитка.Content = стопка;

        // The title column takes the remaining width and the gear column sizes to its content.
        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        стопка.Children.Add(шапка);

        var заголовок = new TextBlock
        {
            Text = "РИТМ ТРАТ",
            VerticalAlignment = VerticalAlignment.Center
        };
        заголовок.Classes.Add("заголовокПлитки");
        шапка.Children.Add(заголовок);

        var шестерёнка = new Button();
        Grid.SetColumn(шестерёнка, 1);
        шестерёнка.Classes.Add("шестерёнка");
        ToolTip.SetTip(шестерёнка, "Настройка плитки");
        шапка.Children.Add(шестерёнка);

        // The menu opens below the gear, aligned to its right edge.
        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };

        var вширь = new MenuItem { Header = "Во всю ширину" };
        вширь.Click += ПереключитьШирину;
        ToolTip.SetTip(вширь, "Плитка займёт два места в ряду");
        меню.Items.Add(вширь);

        // Tag carries the key "ритм" alongside the СкрытьПлитку handler, which belongs to this
        // partial class.
        var скрыть = new MenuItem { Header = "Скрыть с доски", Tag = "ритм" };
        скрыть.Click += СкрытьПлитку;
        ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");
        меню.Items.Add(скрыть);

        шестерёнка.Flyout = меню;

        var значок = new Значок
        {
            Размер = 13.0,
            Что = Значки.Действия.Шестерёнка
        };
        // The brush follows the ТекстСлабый resource, so a theme change recolours the icon.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстСлабый"));
        шестерёнка.Content = значок;

        // Hit-testing and focus are off so clicks and keyboard focus go to the surrounding tile
        // button.
        var карта = new КартаДней
        {
            IsHitTestVisible = false,
            Focusable = false,
            Width = 354.0,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        карта.Bind(КартаДней.КлеткиProperty, new Binding("Ритм.Клетки"));
        стопка.Children.Add(карта);

        var итог = new TextBlock
        {
            FontSize = 13.0,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        итог.Bind(TextBlock.TextProperty, new Binding("Ритм.Итог"));
        стопка.Children.Add(итог);

        var подпись = new TextBlock
        {
            FontSize = 11.5,
            TextWrapping = TextWrapping.Wrap
        };
        подпись.Bind(TextBlock.TextProperty, new Binding("Ритм.Подпись"));
        подпись.Classes.Add("тускло");
        стопка.Children.Add(подпись);

        return плитка;
    }
}
