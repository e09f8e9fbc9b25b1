/*
 * Builds one report row for the flow section, bound to its DataContext, and opens the "потоки"
 * section for that row's period. ПостроитьСтрокуМесяца assembles a Border holding a six-column
 * Grid of bound text plus a КнопкаПерехода arrow. Both a double-tap on the Border and a click on
 * the arrow reach ОткрытьМесяц/ОткрытьМесяцСтрелкой, which apply the same filter and period
 * conversion.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделПотока : UserControl
{
    private Control ПостроитьСтрокуМесяца()
    {
        var граница = new Border();
        граница.Classes.Add("строкаМесяца");
        граница.Classes.Add("строкаОтчёта");
        граница.DoubleTapped += ОткрытьМесяц;
        граница.Padding = new Thickness(8, 0, 8, 0);
        граница.Bind(ToolTip.TipProperty, new Binding("Подсказка"));

        // The name column stretches. Three 140-pixel columns hold Приход, Расход and Итог, a
        // 90-pixel column holds Доля, and the last 28 pixels hold the arrow.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,140,140,140,90,28"),
            VerticalAlignment = VerticalAlignment.Center
        };
        граница.Child = сетка;

        var название = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        var заголовок = new Run();
        заголовок.Bind(Run.TextProperty, new Binding("Название"));
        название.Inlines!.Add(заголовок);
        название.Inlines.Add(new Run { Text = "  " });
        var подпись = new Run();
        подпись.Bind(Run.TextProperty, new Binding("Подпись"));
        подпись.FontSize = 11;
        // The brush comes from the "ТекстТусклый" resource as an observable, so the caption
        // follows that resource if it changes.
        подпись.Bind(TextElement.ForegroundProperty, подпись.GetResourceObservable("ТекстТусклый"));
        название.Inlines.Add(подпись);
        сетка.Children.Add(название);

        сетка.Children.Add(Число(1, "Приход", "сумма"));
        сетка.Children.Add(Число(2, "Расход", "сумма"));

        var итог = Число(3, "Итог", "сумма");
        // The "минус" class is toggled by Отрицательный on both Итог and Доля.
        итог.BindClass("минус", new Binding("Отрицательный"), null!);
        сетка.Children.Add(итог);

        var доля = Число(4, "Доля", "тускло");
        доля.BindClass("минус", new Binding("Отрицательный"), null!);
        сетка.Children.Add(доля);

        var кнопка = new КнопкаПерехода();
        Grid.SetColumn(кнопка, 5);
        кнопка.Click += ОткрытьМесяцСтрелкой;
        кнопка.Bind(ToolTip.TipProperty, new Binding("ПодсказкаПерехода"));
        сетка.Children.Add(кнопка);

        return граница;

        // Creates a bound number cell in the given column, with the shared "число" class plus one
        // extra class.
        static TextBlock Число(int колонка, string путь, string класс)
        {
            var текст = new TextBlock();
            Grid.SetColumn(текст, колонка);
            текст.Bind(TextBlock.TextProperty, new Binding(путь));
            текст.Classes.Add("число");
            текст.Classes.Add(класс);
            return текст;
        }
    }

    private void ОткрытьМесяц(object? sender, TappedEventArgs e)
    {
        // Rows whose DataContext is not a СтрокаОборотов, or whose ТипОборота is neither "месяц"
        // nor "год", open nothing.
        if ((sender as Control)?.DataContext is not СтрокаОборотов с) return;
        if (с.ТипОборота is not ("месяц" or "год")) return;
        // Конец is treated as exclusive. A month running from the 1st to the next month's 1st
        // becomes an inclusive range ending on its last day.
        ГлавноеОкно.ОткрытьРазделПоПериоду("потоки",
            начало: с.Начало.ToString("yyyy-MM-dd"),
            конец: с.Конец.AddDays(-1).ToString("yyyy-MM-dd"));
    }

    private void ОткрытьМесяцСтрелкой(object? sender, RoutedEventArgs e)
    {
        if ((sender as Control)?.DataContext is not СтрокаОборотов с) return;
        if (с.ТипОборота is not ("месяц" or "год")) return;
        ГлавноеОкно.ОткрытьРазделПоПериоду("потоки",
            начало: с.Начало.ToString("yyyy-MM-dd"),
            конец: с.Конец.AddDays(-1).ToString("yyyy-MM-dd"));
        // Marks the Click as handled so elements further up do not also react to it.
        e.Handled = true;
    }
}
