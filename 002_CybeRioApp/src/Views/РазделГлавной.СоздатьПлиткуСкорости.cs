/*
 * Builds the "spending speed" tile as a button whose content is a vertical stack: a header row
 * with title and gear button, then the amount, the change, an explanation and a line chart. Every
 * value and style class comes from bindings on the inherited data context, so the tile only shows
 * data once that context has the matching properties. The gear's flyout menu has two items, and
 * their handlers pass the request to the main-tab view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

/// <summary>Содержимое вкладки «Главная»: доска плиток.</summary>
public partial class РазделГлавной : UserControl
{
    /// <summary>Плитка «Скорость трат»: сумма, изменение, пояснение и линия.</summary>
    private Button СоздатьПлиткуСкорости()
    {
        var плитка = new Button();
        плитка.Classes.Add("плитка");
        // With no source given, these class bindings resolve against the tile's data context. The
        // tile gets the "цель" and "широкая" classes while the bound flags are true.
        плитка.BindClass("цель", new Binding("ЦельСкорость"), null);
        плитка.BindClass("широкая", new Binding("ШирокаяСкорость"), null);
        ToolTip.SetTip(плитка, "Открыть отчёт «Куда всё делось»");

        var панель = new StackPanel { Spacing = 8 };
        плитка.Content = панель;

        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        панель.Children.Add(шапка);

        var заголовок = new TextBlock { Text = "СКОРОСТЬ ТРАТ", VerticalAlignment = VerticalAlignment.Center };
        заголовок.Classes.Add("заголовокПлитки");
        шапка.Children.Add(заголовок);

        var шестерёнка = new Button();
        шапка.Children.Add(шестерёнка);
        // Column 1 is the Auto column, so the gear keeps its own width at the right and the title
        // takes the rest.
        Grid.SetColumn(шестерёнка, 1);
        шестерёнка.Classes.Add("шестерёнка");
        ToolTip.SetTip(шестерёнка, "Настройка плитки");

        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        var вширь = new MenuItem { Header = "Во всю ширину" };
        вширь.Click += ПереключитьШирину;
        ToolTip.SetTip(вширь, "Плитка займёт два места в ряду — графику будет просторнее");
        меню.Items.Add(вширь);
        // The Tag is the key that СкрытьПлитку passes to the view model to say which tile to hide.
        var скрыть = new MenuItem { Header = "Скрыть с доски", Tag = "скорость" };
        скрыть.Click += СкрытьПлитку;
        ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");
        меню.Items.Add(скрыть);
        шестерёнка.Flyout = меню;

        var значок = new Значок { Размер = 13, Что = Действия.Шестерёнка };
        // A dynamic resource, unlike a value read once, follows theme changes at run time.
        значок.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));
        шестерёнка.Content = значок;

        var сумма = new TextBlock { FontSize = 26, FontWeight = FontWeight.SemiBold };
        сумма.Bind(TextBlock.TextProperty, new Binding("Скорость.Сумма"));
        панель.Children.Add(сумма);

        var изменение = new TextBlock { FontSize = 12 };
        изменение.Bind(TextBlock.TextProperty, new Binding("Скорость.Изменение"));
        // When ЕстьИзменение is false the line is hidden and takes no space in the stack.
        изменение.Bind(Visual.IsVisibleProperty, new Binding("Скорость.ЕстьИзменение"));
        изменение.Classes.Add("тускло");
        // The "минус" and "приход" classes are bound separately, so each depends only on its own
        // flag.
        изменение.BindClass("минус", new Binding("Скорость.Минус"), null);
        изменение.BindClass("приход", new Binding("Скорость.Приход"), null);
        панель.Children.Add(изменение);

        var пояснение = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
        пояснение.Bind(TextBlock.TextProperty, new Binding("Скорость.Пояснение"));
        пояснение.Classes.Add("тускло");
        панель.Children.Add(пояснение);

        var линия = new Линия { Height = 46, Знаков = 0 };
        линия.Bind(Линия.ДанныеProperty, new Binding("Скорость.Точки"));
        линия.Bind(Линия.КистьЛинииProperty, new DynamicResourceExtension("Акцент"));
        линия.Bind(Линия.КистьТекстаProperty, new DynamicResourceExtension("ТекстСлабый"));
        линия.Bind(Линия.КистьОсиProperty, new DynamicResourceExtension("ЧертаЛенты"));
        панель.Children.Add(линия);

        return плитка;
    }

    /// <summary>Во всю ширину / в полуширину — пункт в меню ⚙ плитки.</summary>
    private void ПереключитьШирину(object? отправитель, RoutedEventArgs e)
    {
        // If ВложенныйVm is null or not a ГлавнаяVm, the click does nothing.
        if (ВложенныйVm is ГлавнаяVm м)
            м.ПереключитьШирину();
    }

    /// <summary>Скрыть плитку с доски: пункт в её меню ⚙. Возврат — в «Что показывать».</summary>
    private void СкрытьПлитку(object? отправитель, RoutedEventArgs e)
    {
        // The sender must be a menu item with a string Tag. Otherwise nothing is hidden.
        if (ВложенныйVm is ГлавнаяVm м && отправитель is MenuItem { Tag: string кто })
            м.Скрыть(кто);
    }
}
