/*
 * Builds the "this week by days" tile of the main section as a clickable button. A header holds
 * the title and a gear button whose flyout menu can widen the tile or hide it, using handlers on
 * the root control. Below sit a row of day bars and a caption. The bindings use relative paths,
 * resolved against the DataContext the tile inherits, so the model must expose ДниЦель, ДниШироко
 * and Дни with Столбики and Подпись.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views
{
    public partial class РазделГлавной : UserControl
    {
        private partial class СборкаРазметки
        {
            /// <summary>Плитка «Эта неделя по дням»: столбики расхода по дням текущей недели.</summary>
            public static Button СобратьПлиткуДней(РазделГлавной корень)
            {
                var плитка = new Button();
                плитка.Classes.Add("плитка");
                // BindClass adds the "цель" class while the bound ДниЦель value is true and
                // removes it otherwise; "широкая" follows ДниШироко the same way.
                плитка.BindClass("цель", new Binding("ДниЦель"), null);
                плитка.BindClass("широкая", new Binding("ДниШироко"), null);
                ToolTip.SetTip(плитка, "Открыть отчёт «Куда всё делось»");

                var столбец = new StackPanel { Spacing = 8 };
                плитка.Content = столбец;

                // Шапка: заголовок слева, шестерёнка справа.
                var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
                столбец.Children.Add(шапка);

                var заголовок = new TextBlock
                {
                    Text = "ЭТА НЕДЕЛЯ ПО ДНЯМ",
                    VerticalAlignment = VerticalAlignment.Center,
                };
                заголовок.Classes.Add("заголовокПлитки");
                ToolTip.SetTip(заголовок, "Столбик — расход этого дня на текущей неделе. Светлая тень позади — обычный расход того же дня за последние восемь недель.");
                шапка.Children.Add(заголовок);

                var шестерёнка = new Button();
                шапка.Children.Add(шестерёнка);
                // Column 1 is the Auto column, so the gear takes only its own width and the title
                // stretches over the rest.
                Grid.SetColumn(шестерёнка, 1);
                шестерёнка.Classes.Add("шестерёнка");
                ToolTip.SetTip(шестерёнка, "Настройка плитки");

                var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };

                var воВсюШирину = new MenuItem { Header = "Во всю ширину" };
                // Listening for both Direct and Bubble routing means the click reaches
                // ПереключитьШирину when it is raised on the item itself.
                воВсюШирину.AddHandler(MenuItem.ClickEvent, корень.ПереключитьШирину, RoutingStrategies.Direct | RoutingStrategies.Bubble);
                меню.Items.Add(воВсюШирину);

                // The Tag "дни" is attached to the menu item that raises the click sent to
                // СкрытьПлитку.
                var скрыть = new MenuItem { Header = "Скрыть с доски", Tag = "дни" };
                скрыть.AddHandler(MenuItem.ClickEvent, корень.СкрытьПлитку, RoutingStrategies.Direct | RoutingStrategies.Bubble);
                ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");
                меню.Items.Add(скрыть);

                шестерёнка.Flyout = меню;

                var значок = new Значок
                {
                    Размер = 13,
                    Что = Значки.Действия.Шестерёнка,
                };
                // Binding to the resource observable keeps the icon brush in step when the
                // "ТекстТусклый" resource changes, for example on a theme switch.
                значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
                шестерёнка.Content = значок;

                // Столбики дней в одну строку.
                var столбики = new ItemsControl
                {
                    Height = 80,
                    ItemsPanel = new FuncTemplate<Panel>(СобратьПанельСтолбиков),
                    ItemTemplate = new FuncDataTemplate<ДоскаМодель.СтолбикДня>((_, _) => СобратьСтолбикДня(корень)),
                };
                столбики.Bind(ItemsControl.ItemsSourceProperty, new Binding("Дни.Столбики"));
                столбец.Children.Add(столбики);

                var подпись = new TextBlock
                {
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                };
                подпись.Bind(TextBlock.TextProperty, new Binding("Дни.Подпись"));
                подпись.Classes.Add("тускло");
                столбец.Children.Add(подпись);

                return плитка;
            }

            public static Panel СобратьПанельСтолбиков()
            {
                var сетка = new UniformGrid();
                // With Rows fixed at 1 and no column count set, the UniformGrid makes one equal
                // column per item, so seven days give seven bars of equal width. Template priority
                // lets a style or local value override it.
                сетка.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
                return сетка;
            }
        }
    }
}
