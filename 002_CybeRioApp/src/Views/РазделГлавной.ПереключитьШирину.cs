/*
 * Builds one home-screen tile as a control tree in code, with every visible part bound by property
 * name to the tile's data context, so the same tree serves any tile object. The tile has a header
 * with a coloured dot, a title and a gear menu, followed by three content blocks: a number, a
 * chart and a ring. Each block has its own visibility binding. The gear's single menu item goes
 * through ПереключитьШирину, which hands the tile to the ПанельГлавной held in this control's
 * DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    /// <summary>
    /// Does nothing unless this control's DataContext is a ПанельГлавной and the sender's
    /// DataContext is a ПлиткаГлавной. The tile that gets toggled is taken from the clicked item's
    /// data context, not from this control.
    /// </summary>
    private void ПереключитьШирину(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ПанельГлавной панель && sender is Control { DataContext: ПлиткаГлавной плитка })
            панель.ПереключитьШиринуПлитки(плитка);
    }

    /// <summary>Плитка главной: шапка с настройкой и три вида содержимого — число, график или кольцо.</summary>
    private Control СоздатьПлитку()
    {
        // The whole tile is a button. The "цель" and "широкая" classes follow the Цель and Широкая
        // flags so styles can react to them. Tag carries the tile's Ключ.
        var плитка = new Button();
        плитка.Classes.Add("плитка");
        плитка.BindClass("цель", new Binding("Цель"), null);
        плитка.BindClass("широкая", new Binding("Широкая"), null);
        плитка.Bind(Control.TagProperty, new Binding("Ключ"));
        ToolTip.SetTip(плитка, "Изменить или убрать — щелчком");

        // A 9×9 box with corner radius 5 renders as a round dot. It is hidden whenever ЕстьЦвет is
        // false.
        var метка = new Border
        {
            Width = 9,
            Height = 9,
            CornerRadius = new CornerRadius(5),
            VerticalAlignment = VerticalAlignment.Center
        };
        метка.Bind(Border.BackgroundProperty, new Binding("Цвет"));
        метка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЦвет"));

        var заголовок = new TextBlock();
        заголовок.Bind(TextBlock.TextProperty, new Binding("Заголовок") { Converter = Верхний.Регистр });
        заголовок.Classes.Add("заголовокПлитки");

        // Clicking this item routes through ПереключитьШирину to the panel rather than changing
        // the tile directly.
        var вширь = new MenuItem { Header = "Во всю ширину" };
        вширь.Click += ПереключитьШирину;
        ToolTip.SetTip(вширь, "Плитка займёт два места в ряду — графику будет просторнее");

        var значок = new Значок { Размер = 13, Что = Значки.Действия.Шестерёнка };
        // Uses a dynamic resource so the brush is looked up again if the "ТекстТусклый" resource
        // changes while the app runs.
        значок.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));

        var настройка = new Button
        {
            Flyout = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight, Items = { вширь } },
            Content = значок
        };
        // The header grid is "*,Auto", so the gear sits in the auto-sized right column and the dot
        // and title take the remaining width.
        Grid.SetColumn(настройка, 1);
        настройка.Classes.Add("шестерёнка");
        ToolTip.SetTip(настройка, "Настройка плитки");

        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        шапка.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { метка, заголовок }
        });
        шапка.Children.Add(настройка);

        // The number view stacks a size-26 sum, the change, the explanation and a 46-high line.
        // The line shows only when ЕстьТочки is true.
        var число = new StackPanel { Spacing = 8 };
        число.Classes.Add("сумма");
        число.Bind(Visual.IsVisibleProperty, new Binding("ВидЧисло"));
        число.Children.Add(Сумма(26));
        число.Children.Add(Изменение());
        число.Children.Add(Пояснение());
        var лента = СоздатьЛинию(46, "ТекстСлабый", "ТекстСлабый", "ЧертаЛенты");
        лента.Bind(Visual.IsVisibleProperty, new Binding("ЕстьТочки"));
        число.Children.Add(лента);

        // A fresh TextBlock is built here because a control can have only one parent. It is
        // aligned to the bottom with a 3-pixel bottom margin beside the size-19 sum.
        var изменениеГрафика = Изменение();
        изменениеГрафика.VerticalAlignment = VerticalAlignment.Bottom;
        изменениеГрафика.Margin = new Thickness(0, 0, 0, 3);

        var график = new StackPanel { Spacing = 6 };
        график.Classes.Add("сумма");
        график.Bind(Visual.IsVisibleProperty, new Binding("ВидГрафик"));
        график.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Children = { Сумма(19), изменениеГрафика }
        });
        // The chart view uses a taller 104-high line with the accent brush.
        график.Children.Add(СоздатьЛинию(104, "Акцент", "ТекстТусклый", "Черта"));

        // The ring is fixed at 86×86. Its share, text and brushes all come from bindings and theme
        // resources.
        var кольцо = new Кольцо
        {
            Width = 86,
            Height = 86,
            VerticalAlignment = VerticalAlignment.Center,
            МеткаВремени = -1
        };
        кольцо.Bind(Кольцо.ДоляProperty, new Binding("Доля"));
        кольцо.Bind(Кольцо.ТекстProperty, new Binding("ТекстКольца"));
        кольцо.Bind(Кольцо.КистьProperty, new DynamicResourceExtension("Акцент"));
        кольцо.Bind(Кольцо.КистьФонаProperty, new DynamicResourceExtension("Черта"));
        кольцо.Bind(Кольцо.КистьТекстаProperty, new DynamicResourceExtension("Текст"));

        var суммаКольца = Сумма(19);
        // The ring view hides its sum when ЕстьСумма is false. Its explanation is capped at 240
        // wide so that long text wraps.
        суммаКольца.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСумма"));
        var пояснениеКольца = Пояснение();
        пояснениеКольца.MaxWidth = 240;

        var доля = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
        доля.Classes.Add("сумма");
        доля.Bind(Visual.IsVisibleProperty, new Binding("ВидКольцо"));
        доля.Children.Add(кольцо);
        доля.Children.Add(new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 6,
            Children = { суммаКольца, Изменение(), пояснениеКольца }
        });

        // All three content blocks are always in the tree. Only their bound IsVisible values
        // decide which ones appear.
        плитка.Content = new StackPanel
        {
            Spacing = 8,
            Children = { шапка, число, график, доля }
        };
        return плитка;

        // The local helpers return a new control on every call, so each view gets its own
        // instances bound to the same properties.
        static TextBlock Сумма(double размер)
        {
            var текст = new TextBlock { FontSize = размер, FontWeight = FontWeight.SemiBold };
            текст.Bind(TextBlock.TextProperty, new Binding("Сумма"));
            текст.BindClass("минус", new Binding("Отрицательная"), null);
            return текст;
        }

        static TextBlock Изменение()
        {
            var текст = new TextBlock { FontSize = 12 };
            текст.Bind(TextBlock.TextProperty, new Binding("Изменение"));
            текст.Bind(Visual.IsVisibleProperty, new Binding("ЕстьИзменение"));
            текст.Classes.Add("тускло");
            // The two class bindings are independent, so if both flags are true the text carries
            // both "приход" and "минус".
            текст.BindClass("приход", new Binding("ИзменениеВверх"), null);
            текст.BindClass("минус", new Binding("ИзменениеВниз"), null);
            return текст;
        }

        static TextBlock Пояснение()
        {
            var текст = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            текст.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
            текст.Classes.Add("тускло");
            return текст;
        }

        static Линия СоздатьЛинию(double высота, string кистьЛинии, string кистьТекста, string кистьОси)
        {
            // The line is fed the Точки collection. Its three brushes are resolved by the resource
            // keys the caller passes in.
            var линия = new Линия { Height = высота, Знаков = 0 };
            линия.Bind(Линия.ДанныеProperty, new Binding("Точки"));
            линия.Bind(Линия.КистьЛинииProperty, new DynamicResourceExtension(кистьЛинии));
            линия.Bind(Линия.КистьТекстаProperty, new DynamicResourceExtension(кистьТекста));
            линия.Bind(Линия.КистьОсиProperty, new DynamicResourceExtension(кистьОси));
            return линия;
        }
    }
}
