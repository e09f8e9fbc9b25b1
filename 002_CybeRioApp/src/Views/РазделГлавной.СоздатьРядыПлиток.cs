/*
 * Builds the capital tile for the home board in code rather than in markup. The tile is a
 * clickable Button whose content stacks a header row, the amount and a line chart. Every shown
 * figure comes from a binding against the inherited DataContext, so the method itself reads no
 * data. The gear's menu sends width toggling and hiding to the shared handlers ПереключитьШирину
 * and СкрытьПлитку. СоздатьРядыПлиток only returns a new РядыПлиток panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    /// <summary>
    /// Панель, по рядам которой раскладываются плитки доски.
    /// </summary>
    private static РядыПлиток СоздатьРядыПлиток() => new РядыПлиток();

    /// <summary>
    /// Плитка «Капитал на сегодня»: заголовок с шестерёнкой настройки,
    /// сумма (целая часть и копейки) и линия капитала.
    /// </summary>
    private Button СоздатьПлиткуКапитала()
    {
        var плитка = new Button();
        плитка.Classes.Add("плитка");
        // Each class is present only while its bound value is true, so styles can mark or widen
        // the tile without any code here.
        плитка.BindClass("цель", new Binding("Цель"), null!);
        плитка.BindClass("широкая", new Binding("Широкая"), null!);
        ToolTip.SetTip(плитка, "Открыть «Счета»");

        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var заголовок = new TextBlock
        {
            Text = "КАПИТАЛ НА СЕГОДНЯ",
            VerticalAlignment = VerticalAlignment.Center,
        };
        заголовок.Classes.Add("заголовокПлитки");
        шапка.Children.Add(заголовок);

        var ширина = new MenuItem { Header = "Во всю ширину" };
        ширина.Click += ПереключитьШирину;
        ToolTip.SetTip(ширина, "Плитка займёт два места в ряду — графику будет просторнее");

        // The Tag holds this tile's key, "капитал"; the width item carries no Tag.
        var скрыть = new MenuItem { Header = "Скрыть с доски", Tag = "капитал" };
        скрыть.Click += СкрытьПлитку;
        ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");

        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        меню.Items.Add(ширина);
        меню.Items.Add(скрыть);

        var значок = new Значок { Размер = 13d, Что = Действия.Шестерёнка };
        // A resource observable sends a new brush whenever the resource changes, so the gear
        // follows theme switches; a one-off lookup would keep the first brush.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));

        var шестерёнка = new Button { Flyout = меню, Content = значок };
        Grid.SetColumn(шестерёнка, 1);
        шестерёнка.Classes.Add("шестерёнка");
        ToolTip.SetTip(шестерёнка, "Настройка плитки");
        шапка.Children.Add(шестерёнка);

        // Rubles and kopecks are separate Runs inside one TextBlock, so the kopecks can be styled
        // through their own classes while staying on the same text line.
        var целые = new Run();
        целые.Bind(Run.TextProperty, new Binding("Капитал.Рубли") { Mode = BindingMode.OneWay });

        var копейки = new Run();
        копейки.Bind(Run.TextProperty, new Binding("Капитал.Копейки") { Mode = BindingMode.OneWay });
        копейки.Classes.Add("копейки");
        копейки.Classes.Add("копейкиКапитала");
        копейки.Classes.Add("плитка");

        var число = new TextBlock { FontSize = 26d, FontWeight = FontWeight.SemiBold };
        число.Inlines!.Add(целые);
        число.Inlines.Add(копейки);

        var сумма = new StackPanel { Orientation = Orientation.Horizontal };
        сумма.Classes.Add("сумма");
        сумма.Children.Add(число);

        // The chart has a fixed height of 76; its points and Знаков value are bound from Капитал,
        // and its three brushes come from resources.
        var линия = new Линия { Height = 76d };
        линия.Classes.Add("сумма");
        линия.Bind(Линия.ДанныеProperty, new Binding("Капитал.Точки"));
        линия.Bind(Линия.ЗнаковProperty, new Binding("Капитал.Знаков"));
        линия.Bind(Линия.КистьЛинииProperty, линия.GetResourceObservable("Акцент"));
        линия.Bind(Линия.КистьТекстаProperty, линия.GetResourceObservable("ТекстТусклый"));
        линия.Bind(Линия.КистьОсиProperty, линия.GetResourceObservable("Черта"));

        // Header, amount and chart stack in that order with 8 units between them.
        var состав = new StackPanel { Spacing = 8d };
        состав.Children.Add(шапка);
        состав.Children.Add(сумма);
        состав.Children.Add(линия);
        плитка.Content = состав;

        return плитка;
    }
}
