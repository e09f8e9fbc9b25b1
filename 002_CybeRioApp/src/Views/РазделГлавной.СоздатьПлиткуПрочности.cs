/*
 * Builds the tile for the «Запас прочности» report in code, as a button whose style classes follow
 * the bound tile's ЭтоЦель and Широкая values. The tile holds a header with a gear button and its
 * menu, a list of rows bound to Прочность.Строки, and a text bound to Прочность.Пояснение. The
 * item template creates each row with СоздатьСтрокуПрочности, which scales a bar by the row's Доля
 * through Доли.Масштаб. The two menu handlers check that the clicked item's DataContext is a
 * Плитка, then pass the request to the shell view model through Навигатор. If Навигатор or its
 * view model is null, nothing happens.
 */
using Avalonia;
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Markup.Xaml.Templates;
using CybeRio.App.ViewModels;
using CybeRio.App.ViewModels.Значки;
using CybeRio.Головоломка;
using CybeRio.Головоломка.Игра;
using CybeRio.Головоломка.Поле;
using CybeRio.App.Models;
using CybeRio.App.Windows;
using CybeRio.Data.Импорт;
using CybeRio.Data.Справочники;
namespace CybeRio.App.Views
{
    public partial class РазделГлавной : UserControl
    {
        /// <summary>Плитка «Запас прочности»: заголовок с шестерёнкой, строки с полосами и пояснение.</summary>
        private Button СоздатьПлиткуПрочности()
        {
            var плитка = new Button();
            плитка.Classes.Add("плитка");
            // These bindings have no source, so they resolve against the tile's DataContext, and
            // the «цель» and «широкая» classes switch on and off as those values change.
            плитка.BindClass("цель", new Binding("ЭтоЦель"), null);
            плитка.BindClass("широкая", new Binding("Широкая"), null);
            ToolTip.SetTip(плитка, "Открыть отчёт «Запас прочности»");

            var содержимое = new StackPanel { Spacing = 8 };
            плитка.Content = содержимое;

            var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            содержимое.Children.Add(шапка);

            var заголовок = new TextBlock
            {
                Text = "ЗАПАС ПРОЧНОСТИ",
                VerticalAlignment = VerticalAlignment.Center
            };
            заголовок.Classes.Add("заголовокПлитки");
            шапка.Children.Add(заголовок);

            var шестерёнка = new Button();
            шапка.Children.Add(шестерёнка);
            // Column 1 is Auto, so the gear takes only its own width on the right and the title
            // fills the star column.
            Grid.SetColumn(шестерёнка, 1);
            шестерёнка.Classes.Add("шестерёнка");
            ToolTip.SetTip(шестерёнка, "Настройка плитки");

            var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };

            var пунктШирина = new MenuItem { Header = "Во всю ширину" };
            пунктШирина.Click += ПереключитьШирину;
            ToolTip.SetTip(пунктШирина, "Плитка займёт два места в ряду");
            меню.Items.Add(пунктШирина);

            // The tag is the key that СкрытьПлитку passes to СкрытьПлиткуИзГлавной; if it is
            // missing or empty, the handler does nothing.
            var пунктСкрыть = new MenuItem { Header = "Скрыть с доски", Tag = "прочность" };
            пунктСкрыть.Click += СкрытьПлитку;
            ToolTip.SetTip(пунктСкрыть, "Вернуть можно в «Что показывать…»");
            меню.Items.Add(пунктСкрыть);

            шестерёнка.Flyout = меню;

            var значок = new Значок
            {
                Размер = 13,
                Что = Действия.Шестерёнка
            };
            // The brush comes from a resource observable, so the icon follows later changes to the
            // ТекстСлабый resource instead of keeping the value it had at creation.
            значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстСлабый"));
            шестерёнка.Content = значок;

            var строки = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<СтрокаПрочности>((_, _) => СоздатьСтрокуПрочности())
            };
            строки.Classes.Add("сумма");
            строки.Bind(ItemsControl.ItemsSourceProperty, new Binding("Прочность.Строки"));
            содержимое.Children.Add(строки);

            var пояснение = new TextBlock
            {
                FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap
            };
            пояснение.Bind(TextBlock.TextProperty, new Binding("Прочность.Пояснение"));
            пояснение.Classes.Add("сумма");
            пояснение.Classes.Add("тускло");
            содержимое.Children.Add(пояснение);

            return плитка;
        }

        /// <summary>Строка плитки: название, сумма и полоса доли.</summary>
        private static Control СоздатьСтрокуПрочности()
        {
            // The bottom margin of 8 separates rows; Spacing of 3 separates the name line from the
            // track.
            var строка = new StackPanel
            {
                Spacing = 3,
                Margin = new Thickness(0, 0, 0, 8)
            };

            var верх = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            строка.Children.Add(верх);

            var название = new TextBlock { FontSize = 12.5 };
            Grid.SetColumn(название, 0);
            название.Bind(TextBlock.TextProperty, new Binding("Название"));
            верх.Children.Add(название);

            var сумма = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold
            };
            Grid.SetColumn(сумма, 1);
            сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
            сумма.BindClass("минус", new Binding("Минус"), null);
            верх.Children.Add(сумма);

            var дорожка = new Border
            {
                Height = 8,
                CornerRadius = new CornerRadius(4)
            };
            дорожка.Bind(Border.BackgroundProperty, дорожка.GetResourceObservable("ФонГруппы"));
            строка.Children.Add(дорожка);

            // The bar stretches to the full track width. Its visible length comes only from the
            // render transform, which does not change layout.
            var полоса = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                CornerRadius = new CornerRadius(4),
                RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative)
            };
            полоса.Bind(Border.BackgroundProperty, полоса.GetResourceObservable("Акцент"));
            // The «полосаМинус» class follows the same Минус value that marks the sum with
            // «минус», so the bar and the sum are styled together.
            полоса.BindClass("полосаМинус", new Binding("Минус"), null);
            полоса.Bind(Visual.RenderTransformProperty, new Binding("Доля") { Converter = Доли.Масштаб });
            дорожка.Child = полоса;

            return строка;
        }

        private void ПереключитьШирину(object? sender, RoutedEventArgs e)
        {
            // Menu items inherit the tile's DataContext, so this check drops clicks that are not
            // on a Плитка. ПереключитьШиринуПлитки takes no argument, so the tile itself is not
            // passed.
            if ((sender as Interactive)?.DataContext is not Плитка) return;
            Навигатор?.ShellVM?.ПереключитьШиринуПлитки();
        }

        private void СкрытьПлитку(object? sender, RoutedEventArgs e)
        {
            if ((sender as Interactive)?.DataContext is not Плитка) return;
            // The key is read from the clicked item rather than fixed here, so the same handler
            // can serve any tile whose menu item carries a Tag.
            var tag = (sender as MenuItem)?.Tag as string;
            if (string.IsNullOrEmpty(tag)) return;
            Навигатор?.ShellVM?.СкрытьПлиткуИзГлавной(tag);
        }
    }
}
