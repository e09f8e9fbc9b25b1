/*
 * Builds the home-board tile of upcoming payments in code, plus the template for each payment row.
 * The tile is a button whose "цель" and "широкая" style classes follow the data context's
 * ЦельПеретаскивания and Широкая flags. A gear button in the header opens a menu wired to
 * ПереключитьШирину and СкрытьПлитку. Below the header, an empty-state hint shows while
 * Платежи.Пусто is true, and an ItemsControl renders Платежи.Строки, building each row with
 * СоздатьСтрокуПлатежа. All bindings resolve against the inherited data context, so it must expose
 * these paths.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.App.ViewModels.Плитки;

namespace CybeRio.App.Views;

/// <summary>
/// Главная — «доска с плитками».
///
/// Здесь — плитка ближайших платежей. Её можно развернуть во всю ширину,
/// скрыть с доски и вернуть.
/// </summary>
public partial class РазделГлавной : UserControl
{
    /// <summary>Плитка ближайших платежей: шапка с шестерёнкой, подсказка «пусто» и список строк.</summary>
    private Control СоздатьПлиткуПлатежей()
    {
        var плитка = new Button();
        плитка.Classes.Add("плитка");
        // Each bound class is present only while its bound value is true.
        плитка.BindClass("цель", new Binding("ЦельПеретаскивания"), null);
        плитка.BindClass("широкая", new Binding("Широкая"), null);
        ToolTip.SetTip(плитка, "Открыть календарь");

        var колонка = new StackPanel { Spacing = 6d };
        плитка.Content = колонка;

        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        колонка.Children.Add(шапка);

        var заголовок = new TextBlock { Text = "БЛИЖАЙШИЕ ПЛАТЕЖИ" };
        заголовок.Classes.Add("заголовокПлитки");
        заголовок.VerticalAlignment = VerticalAlignment.Center;
        шапка.Children.Add(заголовок);

        var шестерёнка = new Button();
        шапка.Children.Add(шестерёнка);
        // The gear goes in the Auto column, so the star column gives the title all remaining width
        // and keeps the gear at the right edge.
        Grid.SetColumn(шестерёнка, 1);
        шестерёнка.Classes.Add("шестерёнка");
        ToolTip.SetTip(шестерёнка, "Настройка плитки");

        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };

        var пунктШирина = new MenuItem { Header = "Во всю ширину" };
        пунктШирина.Click += ПереключитьШирину;
        ToolTip.SetTip(пунктШирина, "Плитка займёт два места в ряду — графику будет просторнее");
        меню.Items.Add(пунктШирина);

        var пунктСкрыть = new MenuItem { Header = "Скрыть с доски" };
        пунктСкрыть.Click += СкрытьПлитку;
        // СкрытьПлитку is a shared handler, so the tile key "платежи" is put on the sender's Tag.
        пунктСкрыть.Tag = "платежи";
        ToolTip.SetTip(пунктСкрыть, "Вернуть можно в «Что показывать…»");
        меню.Items.Add(пунктСкрыть);

        // Assigning Flyout makes a click on the gear open this menu, aligned to the gear's
        // bottom-right edge.
        шестерёнка.Flyout = меню;

        var значок = new Значок
        {
            Размер = 13d,
            Что = CybeRio.App.ViewModels.Значки.Действия.Шестерёнка
        };
        // A dynamic resource keeps the icon brush in step with the "ТекстТусклый" resource if that
        // resource changes later.
        значок.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));
        шестерёнка.Content = значок;

        var пусто = new TextBlock
        {
            Text = "Запланированного впереди нет. Регулярные платежи заводятся в календаре.",
            FontSize = 12d
        };
        пусто.Classes.Add("тускло");
        пусто.TextWrapping = TextWrapping.Wrap;
        // The list below stays in the panel either way and is simply empty when there are no rows.
        пусто.Bind(Visual.IsVisibleProperty, new Binding("Платежи.Пусто"));
        колонка.Children.Add(пусто);

        var список = new ItemsControl();
        список.Bind(ItemsControl.ItemsSourceProperty, new Binding("Платежи.Строки"));
        // Both template arguments are ignored. Each item gets a fresh grid whose bindings resolve
        // against that СтрокаПлитки item.
        список.ItemTemplate = new FuncDataTemplate<СтрокаПлитки>((_, _) => СоздатьСтрокуПлатежа());
        колонка.Children.Add(список);

        return плитка;
    }

    /// <summary>Строка платежа: дата, название и сумма (минус — расход, приход — доход).</summary>
    private static Control СоздатьСтрокуПлатежа()
    {
        // A fixed 52-pixel date column keeps dates aligned across rows. The amount takes its
        // natural width, so a long name is trimmed with an ellipsis rather than pushing the amount
        // out.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("52,*,Auto"),
            Margin = new Thickness(0d, 2d, 0d, 2d)
        };

        var дата = new TextBlock();
        строка.Children.Add(дата);
        Grid.SetColumn(дата, 0);
        дата.Bind(TextBlock.TextProperty, new Binding("Дата"));
        дата.FontSize = 12d;
        дата.Classes.Add("тускло");

        var название = new TextBlock();
        строка.Children.Add(название);
        Grid.SetColumn(название, 1);
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        название.FontSize = 12.5;
        название.TextTrimming = TextTrimming.CharacterEllipsis;
        название.Margin = new Thickness(4d, 0d, 4d, 0d);

        var сумма = new TextBlock();
        строка.Children.Add(сумма);
        Grid.SetColumn(сумма, 2);
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        сумма.FontSize = 12.5;
        // The two classes are toggled independently by Минус and Приход, so each applies only
        // while its own flag is true.
        сумма.BindClass("минус", new Binding("Минус"), null);
        сумма.BindClass("приход", new Binding("Приход"), null);

        return строка;
    }
}
