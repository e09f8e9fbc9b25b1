/*
 * Builds in code the main-page tile that shows what is left of the month's income, and handles the
 * two commands in its gear menu. The tile's style classes and texts come from bindings, so they
 * follow whatever tile model is set as its DataContext. The menu handlers find that model through
 * the clicked item's DataContext. Widening changes the model's flag, and hiding passes the model's
 * key to the shell view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    public РазделГлавной()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Flips Широкая on the tile model found through the sender's DataContext, and the tile's
    /// "широкая" class binding then restyles it. If the DataContext is not a ПлиткаГлавной, nothing
    /// happens.
    /// </summary>
    private void ПереключитьШирину(object? sender, RoutedEventArgs e)
    {
        if ((sender as Control)?.DataContext is ПлиткаГлавной плитка)
            плитка.Широкая = !плитка.Широкая;
    }

    /// <summary>
    /// Needs two contexts: the tile model from the sender and the shell view model from this
    /// control's own DataContext. If either is missing, the click does nothing. Otherwise the shell
    /// hides the tile by its Ключ.
    /// </summary>
    private void СкрытьПлитку(object? sender, RoutedEventArgs e)
    {
        if ((sender as Control)?.DataContext is ПлиткаГлавной плитка &&
            DataContext is ОболочкаViewModel оболочка)
            оболочка.СкрытьПлитку(плитка.Ключ);
    }

    private Control ПлиткаОстатка()
    {
        var плитка = new Button();
        плитка.Classes.Add("плитка");
        // BindClass adds or removes the style class whenever the bound boolean changes.
        плитка.BindClass("цель", new Binding("Цель"), null);
        плитка.BindClass("широкая", new Binding("Широкая"), null);
        ToolTip.SetTip(плитка, "Открыть отчёт «Куда всё делось»");

        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var заголовок = new TextBlock { Text = "ОСТАЛОСЬ ОТ ДОХОДА МЕСЯЦА" };
        заголовок.Classes.Add("заголовокПлитки");
        заголовок.VerticalAlignment = VerticalAlignment.Center;
        шапка.Children.Add(заголовок);

        var шестерёнка = new Button();
        Grid.SetColumn(шестерёнка, 1);
        шестерёнка.Classes.Add("шестерёнка");
        ToolTip.SetTip(шестерёнка, "Настройка плитки");

        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };

        var пунктШирины = new MenuItem { Header = "Во всю ширину" };
        пунктШирины.Click += ПереключитьШирину;
        ToolTip.SetTip(пунктШирины, "Плитка займёт два места в ряду — графику будет просторнее");
        меню.Items.Add(пунктШирины);

        var пунктСкрыть = new MenuItem { Header = "Скрыть с доски" };
        пунктСкрыть.Click += СкрытьПлитку;
        пунктСкрыть.Tag = "осталось";
        ToolTip.SetTip(пунктСкрыть, "Вернуть можно в «Что показывать…»");
        меню.Items.Add(пунктСкрыть);

        шестерёнка.Flyout = меню;

        var значок = new Значок { Размер = 13, Что = Действия.Шестерёнка };
        // A resource observable is used instead of a one-time lookup, so the icon brush follows
        // later changes to the "ТекстТусклый" resource.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        шестерёнка.Content = значок;
        шапка.Children.Add(шестерёнка);

        var сумма = new TextBlock();
        сумма.Bind(TextBlock.TextProperty, new Binding("Остаток.Сумма"));
        сумма.FontSize = 26;
        сумма.FontWeight = FontWeight.SemiBold;
        // The "!" binding negates the same value, so for a boolean ВМинусе exactly one of "минус"
        // and "приход" is applied.
        сумма.BindClass("минус", new Binding("Остаток.ВМинусе"), null);
        сумма.BindClass("приход", new Binding("!Остаток.ВМинусе"), null);

        var пояснение = new TextBlock();
        пояснение.Bind(TextBlock.TextProperty, new Binding("Остаток.Пояснение"));
        пояснение.FontSize = 12;
        пояснение.Classes.Add("тускло");
        пояснение.TextWrapping = TextWrapping.Wrap;

        var содержимое = new StackPanel { Spacing = 8 };
        содержимое.Children.Add(шапка);
        содержимое.Children.Add(сумма);
        содержимое.Children.Add(пояснение);
        плитка.Content = содержимое;

        return плитка;
    }
}
