/*
 * Builds the template for one row of the upcoming-expenses strip: a wrapping caption bound to
 * Подзаголовок, plus action buttons laid out in three auto-width columns. Each button's Tag is
 * bound to the row's own data context, and its click is routed to a handler method of this class.
 * Pairs of buttons share a column, and per-row flags choose which of each pair is visible.
 */
using System;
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
    // Строка плашки предстоящих расходов: подпись слева, кнопки действий справа.
    // Кнопки для напоминаний и для плановых записей делят колонки и
    // показываются по разным признакам строки.
    private Control построитьПлашку()
    {
        // The star column takes the leftover width, so a long caption wraps instead of pushing the
        // buttons out. Columns 1 and 3 each hold two buttons, and column 2 holds one.
        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"), ColumnSpacing = 6, Margin = new(0, 1) };
        var подпись = new TextBlock
        {
            FontSize = 12.5,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            [Grid.ColumnProperty] = 0,
            [!TextBlock.TextProperty] = new Binding(nameof(ПредстоячиеViewModel.Подзаголовок)),
        };
        // Adds the style class "минус" to the caption while the row's ЭтоРасход is true, so styles
        // can mark expense rows.
        подпись.BindClass("минус", new Binding("ЭтоРасход"), null);
        сетка.Children.Add(подпись);

        Button кнопка(
            int колонка,
            EventHandler<RoutedEventArgs> клик,
            string? видимость,
            string подсказка,
            Значок значок,
            string текст)
        {
            // An empty Binding on Tag takes the whole DataContext, which is the row object itself.
            var кн = new Button
            {
                Height = 26,
                Padding = new(9, 0),
                FontSize = 12.0,
                [Grid.ColumnProperty] = колонка,
                [!TagProperty] = new Binding(),
                [ToolTip.TipProperty] = подсказка,
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children =
                    {
                        значок,
                        new TextBlock { Text = текст, VerticalAlignment = VerticalAlignment.Center },
                    },
                },
            };
            // A null flag leaves the button always visible; only "Перенести" is built that way, so
            // it shows for every row.
            if (видимость != null)
            {
                кн[!IsVisibleProperty] = new Binding(видимость);
            }
            // The handler is attached through the routed ClickEvent.
            кн.AddHandler(Button.ClickEvent, клик);
            return кн;
        }

        // This button and the next share column 1. ПоказатьКоманды shows this one and ЭтоЗапись
        // shows the next. The icon brush is a DynamicResource, so it follows theme changes.
        сетка.Children.Add(кнопка(1, ЗаписатьПлатёж, nameof(ПредстоячиеViewModel.ПоказатьКоманды),
            "Записать расход по напоминанию — после записи оно сдвинется на следующий раз",
            new Значок { Размер = 13, Что = Значки.Действия.Добавить, [!Значок.КистьProperty] = new DynamicResourceExtension("Акцент") },
            "Записать…"));

        сетка.Children.Add(кнопка(1, ПровестиИзПлашки, "ЭтоЗапись",
            "Это уже случилось: запись войдёт в остатки и отчёты. Отменить — Ctrl+Z",
            new Значок { Размер = 13, Что = Значки.Галочка, [!Значок.КистьProperty] = new DynamicResourceExtension("Акцент") },
            "Провести"));

        сетка.Children.Add(кнопка(2, ПеренестиИзПлашки, null,
            "Не успели — на другой день; запись останется запланированной",
            new Значок { Размер = 13, Что = Значки.КалендарьЗначки.Даты, [!Значок.КистьProperty] = new DynamicResourceExtension("Текст") },
            "Перенести"));

        // Also shares a column: column 3 holds "Оплачено", shown by ПоказатьКоманды, and
        // "Показать", shown by ЭтоЗапись.
        сетка.Children.Add(кнопка(3, ОплаченоИзПлашки, nameof(ПредстоячиеViewModel.ПоказатьКоманды),
            "Уже оплачено или записано в ленте — напоминание сдвинется на следующий раз. Отменить — Ctrl+Z",
            new Значок { Размер = 13, Что = Значки.Галочка, [!Значок.КистьProperty] = new DynamicResourceExtension("Текст") },
            "Оплачено"));

        сетка.Children.Add(кнопка(3, ПоказатьИзПлашки, "ЭтоЗапись",
            "Открыть ленту на этой записи",
            new Значок { Размер = 13, Что = Значки.Переход, [!Значок.КистьProperty] = new DynamicResourceExtension("Текст") },
            "Показать"));

        return сетка;
    }
}
