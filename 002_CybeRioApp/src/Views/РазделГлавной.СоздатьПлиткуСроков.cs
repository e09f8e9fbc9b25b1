/*
 * Builds the "nearest deadlines" tile for the main section as a clickable button whose look and
 * contents come from bindings on its DataContext. The header grid holds a title and a gear button
 * that opens a menu to widen or hide the tile. Below it, an ItemsControl fills in one row per item
 * of Сроки.Строки using СоздатьСтрокуСрока, and a footer shows Сроки.ИтогСлог.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views
{
    public partial class РазделГлавной : UserControl
    {
        private Button СоздатьПлиткуСроков()
        {
            var плитка = new Button();
            плитка.Classes.Add("плитка");
            // BindClass adds the style class while the bound value is true and removes it when
            // false. With a null source, the binding resolves against the tile's DataContext.
            плитка.BindClass("цель", new Binding("цель"), null);
            плитка.BindClass("широкая", new Binding("широкая"), null);
            ToolTip.SetTip(плитка, "Открыть раздел «Сроки»");

            var корень = new StackPanel();
            плитка.Content = корень;
            корень.Spacing = 8;

            var шапка = new Grid();
            корень.Children.Add(шапка);
            // The star column takes whatever width is left, so a long title yields space to the
            // auto-sized gear column.
            шапка.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
            };

            var заголовок = new TextBlock();
            шапка.Children.Add(заголовок);
            заголовок.Text = "БЛИЖАЙШИЕ СРОКИ";
            заголовок.Classes.Add("заголовокПлитки");
            заголовок.VerticalAlignment = VerticalAlignment.Center;

            var шестерёнкаПлитки = new Button();
            шапка.Children.Add(шестерёнкаПлитки);
            Grid.SetColumn(шестерёнкаПлитки, 1);
            шестерёнкаПлитки.Classes.Add("шестерёнка");
            ToolTip.SetTip(шестерёнкаПлитки, "Настройка плитки");

            var меню = new MenuFlyout();
            меню.Placement = PlacementMode.BottomEdgeAlignedRight;

            var широк = new MenuItem();
            меню.Items.Add(широк);
            широк.Header = "Во всю ширину";
            широк.Click += ПереключитьШирину;
            ToolTip.SetTip(широк, "Плитка займёт два места в ряду");

            var скрыть = new MenuItem();
            меню.Items.Add(скрыть);
            скрыть.Header = "Скрыть с доски";
            скрыть.Click += СкрытьПлитку;
            // Only the hide item carries a Tag. The width item passes nothing tile-specific to
            // ПереключитьШирину.
            скрыть.Tag = "сроки";
            ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");

            шестерёнкаПлитки.Flyout = меню;

            var шестерёнка = new Значок();
            шестерёнкаПлитки.Content = шестерёнка;
            шестерёнка.Размер = 13;
            шестерёнка.Что = global::CybeRio.App.ViewModels.Значки.Действия.Шестерёнка;
            // The brush follows the "ТекстСлабый" resource through an observable, so it updates
            // whenever that resource changes.
            шестерёнка.Bind(Значок.КистьProperty, шестерёнка.GetResourceObservable("ТекстСлабый"));

            var полоска = new ItemsControl();
            корень.Children.Add(полоска);
            полоска.Bind(ItemsControl.ItemsSourceProperty, new Binding("Сроки.Строки"));
            // The template ignores both the item and the namescope and builds a fresh row for each
            // item. The row's bindings then read from that item as its DataContext.
            полоска.ItemTemplate = new FuncDataTemplate<СтрокаСрокаПлитки>((_, _) => СоздатьСтрокуСрока());

            var всего = new TextBlock();
            корень.Children.Add(всего);
            всего.Bind(TextBlock.TextProperty, new Binding("Сроки.ИтогСлог"));
            всего.FontSize = 11.5;
            всего.Classes.Add("тускло");
            всего.TextWrapping = TextWrapping.Wrap;

            return плитка;
        }

        /// <summary>
        /// Builds one deadline row: a title trimmed to a single line and a wrapped time caption.
        /// </summary>
        private static Control СоздатьСтрокуСрока()
        {
            var строка = new StackPanel();
            строка.Margin = new Thickness(0, 0, 0, 5);

            var главная = new TextBlock();
            строка.Children.Add(главная);
            главная.Bind(TextBlock.TextProperty, new Binding("Заголовок"));
            главная.FontSize = 12.5;
            главная.TextTrimming = TextTrimming.CharacterEllipsis;

            var всего = new TextBlock();
            строка.Children.Add(всего);
            всего.Bind(TextBlock.TextProperty, new Binding("ВремяПодпись"));
            всего.FontSize = 11.5;
            всего.TextWrapping = TextWrapping.Wrap;
            всего.Classes.Add("когдаСрока");
            // The two warning classes are bound separately, so both are applied if both flags are
            // true.
            всего.BindClass("пора", new Binding("ПораПредупредить"), null);
            всего.BindClass("скоро", new Binding("СкороПредупредить"), null);

            return строка;
        }
    }
}
