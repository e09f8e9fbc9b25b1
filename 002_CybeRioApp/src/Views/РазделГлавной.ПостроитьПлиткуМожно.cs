/*
 * Builds the dashboard's "can spend" tile as a clickable Button whose content stacks a header, a
 * hint text and a list of limit rows. Every value comes through bindings against the current
 * DataContext (Цель, Широкая and the Можно sub-object), so the tile itself holds no state. The
 * gear button's flyout wires two menu items to the class's ПереключитьШирину and СкрытьПлитку
 * handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    /// <summary>Плитка «Можно потратить» на доске: заголовок с шестерёнкой (во всю ширину / скрыть с доски),
    /// пояснение, пока строк нет, и сами строки лимитов.</summary>
    private Control ПостроитьПлиткуМожно()
    {
        var плитка = new Button();
        плитка.Classes.Add("плитка");
        // The "цель" and "широкая" style classes switch on and off with the bound boolean
        // properties.
        плитка.BindClass("цель", new Binding("Цель"), null);
        плитка.BindClass("широкая", new Binding("Широкая"), null);
        ToolTip.SetTip(плитка, "Открыть «Бюджет» — лимиты считаются из плана расходов на месяц");

        var заголовок = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var подпись = new TextBlock { Text = "МОЖНО ПОТРАТИТЬ", VerticalAlignment = VerticalAlignment.Center };
        подпись.Classes.Add("заголовокПлитки");
        заголовок.Children.Add(подпись);

        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        var воВсюШирину = new MenuItem { Header = "Во всю ширину" };
        воВсюШирину.Click += ПереключитьШирину;
        ToolTip.SetTip(воВсюШирину, "Плитка займёт два места в ряду — графику будет просторнее");
        меню.Items.Add(воВсюШирину);
        var скрыть = new MenuItem { Header = "Скрыть с доски" };
        скрыть.Click += СкрытьПлитку;
        // The string "можно" travels with the menu item as its Tag, so the СкрытьПлитку handler
        // can read it from the sender.
        скрыть.Tag = "можно";
        ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");
        меню.Items.Add(скрыть);

        var шестерёнка = new Button();
        Grid.SetColumn(шестерёнка, 1);
        шестерёнка.Classes.Add("шестерёнка");
        ToolTip.SetTip(шестерёнка, "Настройка плитки");
        шестерёнка.Flyout = меню;
        var значок = new Значок { Размер = 13, Что = Значки.Действия.Шестерёнка };
        // Binding to a resource observable rather than a fixed brush lets the icon recolour when
        // the ТекстТусклый resource changes.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        шестерёнка.Content = значок;
        заголовок.Children.Add(шестерёнка);

        var пояснение = new TextBlock();
        пояснение.Bind(TextBlock.TextProperty, new Binding("Можно.Пояснение"));
        пояснение.FontSize = 12.5;
        пояснение.Classes.Add("сумма");
        пояснение.Classes.Add("тускло");
        пояснение.TextWrapping = TextWrapping.Wrap;
        // The hint and the rows list bind to opposite values of ЕстьСтроки, so exactly one of them
        // is visible.
        пояснение.Bind(Visual.IsVisibleProperty, new Binding("!Можно.ЕстьСтроки"));

        var строки = new ItemsControl();
        строки.Classes.Add("сумма");
        строки.Bind(ItemsControl.ItemsSourceProperty, new Binding("Можно.Строки"));
        строки.Bind(Visual.IsVisibleProperty, new Binding("Можно.ЕстьСтроки"));
        // The factory ignores its arguments; each row control receives its СтрокаМожно item as
        // DataContext from the ItemsControl.
        строки.ItemTemplate = new FuncDataTemplate<СтрокаМожно>((_, _) => ПостроитьСтрокуМожно());

        var содержимое = new StackPanel { Spacing = 8 };
        содержимое.Children.Add(заголовок);
        содержимое.Children.Add(пояснение);
        содержимое.Children.Add(строки);
        плитка.Content = содержимое;
        return плитка;
    }
}
