/*
 * Builds two dashboard templates in code rather than markup, for the view to use as item and tile
 * content. Every string binding resolves against the control's DataContext, so each built tree
 * expects a data object that exposes those property names. Brushes come from GetResourceObservable
 * instead of a one-time lookup, so they follow resource changes such as a theme switch. The tile
 * also takes the owning section, because its menu items raise that instance's handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    /// <summary>Разметка шаблонов доски: столбик месяца и плитка «Сколько есть».</summary>
    private static class Шаблоны
    {
        /// <summary>Столбик месяца — приход и минус рядом, подпись под ними.</summary>
        public static Control СтолбикМесяца()
        {
            // Bottom alignment lets columns of different heights in one row share a baseline, with
            // the label under each bar pair.
            var столбик = new StackPanel
            {
                Spacing = 3,
                VerticalAlignment = VerticalAlignment.Bottom,
            };
            // The tooltip is set on the outer stack, so it shows over either bar or the label.
            столбик.Bind(ToolTip.TipProperty, new Binding("Подсказка"));

            var пара = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 2,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
            };
            столбик.Children.Add(пара);

            var приход = new Border();
            пара.Children.Add(приход);
            // The bar's height comes straight from the bound value, so that value is its pixel
            // height.
            приход.Bind(Layoutable.HeightProperty, new Binding("ВысотаПрихода"));
            приход.Width = 9;
            // Only the top corners are rounded, so the bar's base stays flat on the shared
            // baseline.
            приход.CornerRadius = new CornerRadius(2, 2, 0, 0);
            приход.VerticalAlignment = VerticalAlignment.Bottom;
            приход.Bind(Border.BackgroundProperty, приход.GetResourceObservable("Приход"));

            var минус = new Border();
            пара.Children.Add(минус);
            // Both bars have the same width and alignment, so they differ only in bound height and
            // brush.
            минус.Bind(Layoutable.HeightProperty, new Binding("ВысотаМинуса"));
            минус.Width = 9;
            минус.CornerRadius = new CornerRadius(2, 2, 0, 0);
            минус.VerticalAlignment = VerticalAlignment.Bottom;
            минус.Bind(Border.BackgroundProperty, минус.GetResourceObservable("Минус"));

            var подпись = new TextBlock();
            столбик.Children.Add(подпись);
            подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
            подпись.FontSize = 10;
            подпись.HorizontalAlignment = HorizontalAlignment.Center;
            // Adds the "тускло" style class to the label.
            подпись.Classes.Add("тускло");

            return столбик;
        }

        /// <summary>Плитка «Сколько есть» — заголовок, шестерёнка с настройкой и линия за год.</summary>
        public static Control ПлиткаСколькоЕсть(РазделГлавной раздел)
        {
            // The whole tile is a button, so clicking it anywhere outside the gear acts on the
            // tile.
            var плитка = new Button();
            плитка.Classes.Add("плитка");
            // Each style class is on only while its bound value is true. Passing null adds no
            // extra data source to the binding.
            плитка.BindClass("цель", new Binding("Цель"), null);
            плитка.BindClass("широкая", new Binding("Широкая"), null);
            ToolTip.SetTip(плитка, "Открыть отчёт «Сколько есть»");

            var содержимое = new StackPanel { Spacing = 8 };
            плитка.Content = содержимое;

            // In "*,Auto", the title takes all the width left over, and the gear in column 1 is
            // only as wide as its content.
            var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            содержимое.Children.Add(шапка);

            var заголовок = new TextBlock { Text = "СКОЛЬКО ЕСТЬ — ДЕНЬГИ И ВЛОЖЕНИЯ, ГОД" };
            шапка.Children.Add(заголовок);
            заголовок.Classes.Add("заголовокПлитки");
            заголовок.VerticalAlignment = VerticalAlignment.Center;

            var настройка = new Button();
            шапка.Children.Add(настройка);
            Grid.SetColumn(настройка, 1);
            настройка.Classes.Add("шестерёнка");
            ToolTip.SetTip(настройка, "Настройка плитки");

            // The menu opens below the gear, with its right edge lined up with the gear's right
            // edge.
            var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };

            var воВсюШирину = new MenuItem { Header = "Во всю ширину" };
            меню.Items.Add(воВсюШирину);
            // The handlers belong to the section passed in, so each tile built here raises that
            // section's methods.
            воВсюШирину.Click += раздел.ПереключитьШирину;
            ToolTip.SetTip(воВсюШирину, "Плитка займёт два места в ряду — графику будет просторнее");

            var скрыть = new MenuItem { Header = "Скрыть с доски" };
            меню.Items.Add(скрыть);
            скрыть.Click += раздел.СкрытьПлитку;
            скрыть.Tag = "динамика";
            ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");

            настройка.Flyout = меню;

            var значок = new Значок
            {
                Размер = 13,
                Что = Значки.Действия.Шестерёнка,
            };
            настройка.Content = значок;
            значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));

            var линия = new Линия();
            содержимое.Children.Add(линия);
            линия.Classes.Add("сумма");
            // The dotted path reads the Точки property of the data context's СколькоЕсть object.
            линия.Bind(Линия.ДанныеProperty, new Binding("СколькоЕсть.Точки"));
            // The chart keeps a fixed height of 104, while its width follows the tile's width.
            линия.Height = 104;
            линия.Bind(Линия.ЗнаковProperty, new Binding("СколькоЕсть.Знаков"));
            // The line, text and axis each use a separate resource brush, so each can change on
            // its own.
            линия.Bind(Линия.КистьЛинииProperty, линия.GetResourceObservable("Акцент"));
            линия.Bind(Линия.КистьТекстаProperty, линия.GetResourceObservable("ТекстТусклый"));
            линия.Bind(Линия.КистьОсиProperty, линия.GetResourceObservable("Черта"));

            return плитка;
        }
    }
}
