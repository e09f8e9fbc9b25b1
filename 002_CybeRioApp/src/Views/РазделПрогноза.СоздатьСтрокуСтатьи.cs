/*
 * Builds in code one row of a six-column table, with every cell bound by path to the row's data
 * context so the same template serves any item. The first column stacks a searchable name and a
 * caption, and a local helper makes the five plain text cells after it. Итог sets the row's
 * "живая" class and the font weight of the name, sum and forecast cells.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.Core;

namespace CybeRio.App.Views;

public partial class РазделПрогноза : UserControl
{
    private Control СоздатьСтрокуСтатьи()
    {
        var строка = new Border();
        строка.Classes.Add("строкаТаблицы");
        // The "!" negates the bound value, so the row has the class only while Итог is false.
        строка.BindClass("живая", new Binding("!Итог"), null);
        // Direct plus Bubble catches taps on the border and on its children, but with
        // handledEventsToo false, taps a child already handled never reach ВыбратьСтатью.
        строка.AddHandler(InputElement.TappedEvent, ВыбратьСтатью,
            RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
        // An empty-path binding puts the whole data context in Tag, so code with the row in hand
        // can read its item from there.
        строка.Bind(Control.TagProperty, new Binding());

        // The star column takes whatever width is left after the five fixed ones, which total 690
        // pixels (130+190+120+120+130).
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,130,190,120,120,130"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        строка.Child = сетка;

        var заголовок = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(заголовок, 0);
        сетка.Children.Add(заголовок);

        var название = new ТекстСПоиском
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        название.Bind(ТекстСПоиском.ЧтоProperty, new Binding("Название"));
        // Поиск sits on the data context of the nearest ancestor UserControl, not on the row item,
        // so the binding walks up the tree to reach it.
        название.Bind(ТекстСПоиском.ИскомоеProperty, new Binding("DataContext.Поиск")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });
        название.Bind(TextBlock.FontWeightProperty, new Binding("Итог") { Converter = Жирность.Шрифта });
        заголовок.Children.Add(название);

        var подпись = new TextBlock
        {
            FontSize = 10.5,
            VerticalAlignment = VerticalAlignment.Center,
        };
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        подпись.Classes.Add("тускло");
        подпись.Classes.Add("сумма");
        заголовок.Children.Add(подпись);

        // Places a TextBlock in the given column, binds its text, adds the classes and attaches it
        // to the grid, then returns it so callers can add more bindings.
        TextBlock Ячейка(int колонка, string путь, params string[] классы)
        {
            var ячейка = new TextBlock();
            Grid.SetColumn(ячейка, колонка);
            ячейка.Bind(TextBlock.TextProperty, new Binding(путь));
            foreach (var класс in классы)
                ячейка.Classes.Add(класс);
            сетка.Children.Add(ячейка);
            return ячейка;
        }

        var сумма = Ячейка(1, "Сумма", "число", "сумма");
        сумма.Bind(TextBlock.FontWeightProperty, new Binding("Итог") { Converter = Жирность.Шрифта });

        var формула = Ячейка(2, "Формула", "число", "сумма", "тускло");
        формула.FontSize = 11.5;

        Ячейка(3, "Среднее", "число", "сумма");

        Ячейка(4, "ПрошлыйГод", "число", "сумма", "тускло");

        var прогноз = Ячейка(5, "Прогноз", "число", "сумма");
        прогноз.Bind(TextBlock.FontWeightProperty, new Binding("Итог") { Converter = Жирность.Шрифта });

        return строка;
    }
}
