/*
 * Builds parts of the main section's tile board in code. The constructor hands ВставитьГоловоломки
 * and the Плитки panel to НазначениеПлиток. ВставитьГоловоломки rebuilds the puzzle tiles from the
 * view model. СоздатьПлиткуСчетов assembles the accounts tile, taking its rows from
 * СоздатьСтрокуСчёта. The cog menu on that tile sends its clicks to ПереключитьШирину and
 * СкрытьПлитку, which change the ГлавнаяViewModel and then call Применить. The accounts tile gets
 * all its data through bindings on the DataContext, so paths such as Счета.Строки must match that
 * view model.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.App.Управление;
using CybeRio.Головоломка;
using PuzzleView = CybeRio.Головоломка.ГоловоломкаView;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    public РазделГлавной()
    {
        InitializeComponent();
        // This runs after InitializeComponent, which assigns the named Плитки control, so Плитки
        // already exists when it is passed here.
        НазначениеПлиток.ПослеПерестроенияПриНужде(Плитки, ВставитьГоловоломки);
    }

    // Toggle a tile between one and two places in a row, then arrange again.
    private void ПереключитьШирину(object? sender, RoutedEventArgs e)
    {
        // Without a ГлавнаяViewModel context the toggle is skipped, but Применить still runs.
        if (DataContext is ГлавнаяViewModel vm) vm.ПереключитьШиринуПлитки();
        Применить();
    }

    /// <summary>Hide the tile named in the menu item's tag from the board.</summary>
    private void СкрытьПлитку(object? sender, RoutedEventArgs e)
    {
        // All three checks must pass: a ГлавнаяViewModel context, a Control sender and a string
        // Tag. For example, the accounts menu item carries the Tag "счета", so
        // vm.СкрытьПлитку("счета") runs; if any check fails nothing is hidden, yet Применить still
        // runs.
        if (DataContext is ГлавнаяViewModel vm && sender is Control c && c.Tag is string плитка)
            vm.СкрытьПлитку(плитка);
        Применить();
    }

    private void ВставитьГоловоломки()
    {
        // Clearing first keeps repeated calls from stacking duplicate puzzles. The clear happens
        // even when the return below is taken, and if Плитки_ВидЭтаЧасть is null nothing is
        // cleared or appended.
        Плитки.Плитки_ВидЭтаЧасть?.Очистить();
        if (DataContext is not ГлавнаяViewModel vm) return;
        foreach (var view in vm.Плитки)
        {
            // The cast below depends on this filter, because a view with this Плитка must be a
            // ГоловоломкаView or the cast throws.
            if (view.Плитка is not НазначенияПлиток.Головоломка) continue;
            var puzzle = (ГоловоломкаView)view;

            var картинка = puzzle.Игра.Картинка;
            // Each pass builds a new PuzzleView from the game's picture. The activity and prize
            // callbacks have empty bodies, so those events do nothing here.
            var game = new PuzzleView(картинка,
                onActivity: _ => { },
                onPrizeMoved: () => { });
            Плитки.Плитки_ВидЭтаЧасть?.Append(НазначениеПлиток.Обернуть(game, puzzle.Плитка));
            game.DisposeWithVisual(this);
        }
    }

    // The accounts tile: the accounts with their balances, the total, and the cog menu.
    private Control СоздатьПлиткуСчетов()
    {
        var плитка = new Button();
        плитка.Classes.Add("плитка");
        // The "цель" and "широкая" classes follow the СчетаЦель and СчетаШирокая flags, so styles
        // for those classes switch along with them.
        плитка.BindClass("цель", new Binding("СчетаЦель"), null);
        плитка.BindClass("широкая", new Binding("СчетаШирокая"), null);
        ToolTip.SetTip(плитка, "Открыть счета. Какие показывать — отметьте звёздочкой в разделе счетов; без звёзд плитка берёт денежные");

        var содержимое = new StackPanel { Spacing = 6 };
        плитка.Content = содержимое;

        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        содержимое.Children.Add(шапка);

        var заголовок = new TextBlock
        {
            Text = "СЧЕТА С ОСТАТКАМИ",
            VerticalAlignment = VerticalAlignment.Center,
        };
        заголовок.Classes.Add("заголовокПлитки");
        шапка.Children.Add(заголовок);

        var шестерёнка = new Button();
        Grid.SetColumn(шестерёнка, 1);
        шестерёнка.Classes.Add("шестерёнка");
        ToolTip.SetTip(шестерёнка, "Настройка плитки");

        // The flyout opens below the cog, aligned to its right edge.
        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };

        var ширина = new MenuItem { Header = "Во всю ширину" };
        ширина.Click += ПереключитьШирину;
        ToolTip.SetTip(ширина, "Плитка займёт два места в ряду — графику будет просторнее");
        меню.Items.Add(ширина);

        // The Tag names the tile that СкрытьПлитку hides.
        var скрыть = new MenuItem { Header = "Скрыть с доски", Tag = "счета" };
        скрыть.Click += СкрытьПлитку;
        ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");
        меню.Items.Add(скрыть);

        шестерёнка.Flyout = меню;

        var значок = new Значок
        {
            Размер = 13,
            Что = Значки.Действия.Шестерёнка,
        };
        // The brush is looked up as a dynamic resource, so it follows later changes to
        // ТекстТусклый.
        значок.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));
        шестерёнка.Content = значок;
        шапка.Children.Add(шестерёнка);

        var пусто = new TextBlock
        {
            Text = "Счетов ещё нет — они заводятся в разделе «Счета».",
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
        };
        пусто.Classes.Add("тускло");
        пусто.Bind(IsVisibleProperty, new Binding("Счета.Пусто"));
        содержимое.Children.Add(пусто);

        var список = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<СчётНаДоске>((_, _) => СоздатьСтрокуСчёта()),
        };
        список.Classes.Add("сумма");
        список.Bind(ItemsControl.ItemsSourceProperty, new Binding("Счета.Строки"));
        содержимое.Children.Add(список);

        var итог = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        итог.Classes.Add("сумма");
        итог.Bind(TextBlock.TextProperty, new Binding("Счета.ИтогТекст"));
        // Visibility depends only on Счета.ЕстьИтог, separately from the text binding.
        итог.Bind(IsVisibleProperty, new Binding("Счета.ЕстьИтог"));
        содержимое.Children.Add(итог);

        return плитка;
    }

    // One account row: its name, cut short if needed, and its balance on the right.
    private static Control СоздатьСтрокуСчёта()
    {
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Avalonia.Thickness(0, 2, 0, 2),
        };

        // Long names end in an ellipsis because the star column takes only the width that the Auto
        // balance column leaves.
        var название = new TextBlock
        {
            FontSize = 12.5,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(название, 0);
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        строка.Children.Add(название);

        var остаток = new TextBlock
        {
            FontSize = 12.5,
            Margin = new Avalonia.Thickness(8, 0, 0, 0),
        };
        Grid.SetColumn(остаток, 1);
        остаток.Bind(TextBlock.TextProperty, new Binding("ОстатокТекст"));
        // The "минус" class stays on while the item's Минус is true, so styles can set those
        // balances apart.
        остаток.BindClass("минус", new Binding("Минус"), null);
        строка.Children.Add(остаток);

        return строка;
    }
}
