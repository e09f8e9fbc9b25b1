/*
 * Handles the buttons of the apartment section: opening a meter card to add or edit a meter,
 * archiving or deleting the selected meter, exporting to a calendar, and entering readings for one
 * meter or all of them. Every handler first checks that the data context is a КвартираМодель. It
 * then opens its own short-lived КонтекстБазы through модель.СоздатьКонтекст and disposes it
 * before calling модель.Перечитать, so the lists are rebuilt from fresh data. A failed write shows
 * its ИтогЗаписи through РазделСроков.Сказать and skips the reload. The readings dialog keeps its
 * state in a ВводПоказаний object, and that object's handlers are subscribed only after every
 * field exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using Microsoft.EntityFrameworkCore;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using РазрядыТабло = CybeRio.Data.Счётчики.РазрядыТабло;

namespace CybeRio.App.Views;

/// <summary>Кнопки раздела «Квартира»: счётчики через их карточку и службу счётчиков, показания через диалог ввода.</summary>
public partial class РазделКвартиры
{
    /// <summary>
    /// Null whenever the DataContext is anything other than a КвартираМодель, and then every
    /// handler below does nothing.
    /// </summary>
    private КвартираМодель? Модель => DataContext as КвартираМодель;

    /// <summary>
    /// A null id makes Карточка build a new meter; the returned task is discarded so the click
    /// handler returns at once.
    /// </summary>
    private void Добавить(object? о, RoutedEventArgs а) => _ = Карточка(null);

    private void Изменить(object? о, RoutedEventArgs а)
    {
        if (Модель?.Выбранный is { } строка)
            _ = Карточка(строка.Ид);
    }

    /// <summary>
    /// A double tap goes through Изменить, so it does nothing unless a row is selected.
    /// </summary>
    private void СписокДвойнойЩелчок(object? о, TappedEventArgs а) => Изменить(о, а);

    /// <summary>Карточка счётчика в диалоге; неудавшееся сохранение оставляет диалог открытым.</summary>
    private async Task Карточка(Guid? ид)
    {
        if (Модель is not { } модель)
            return;
        using КонтекстБазы база = модель.СоздатьКонтекст();
        var карточка = ид is { } правим ? КарточкаСчётчика.Правка(база, правим) : КарточкаСчётчика.Новый(база);
        // Binding paths such as ЗоныВидны and ЗоныМожно are resolved against the dialog's data
        // context, so the zones picker hides or disables itself as that state changes.
        var зоны = РазделСроков.ПодписанноеПоле("Зоны", РазделСроков.Выбор("Зоны", "ЗоныВыбор"));
        зоны.Bind(IsVisibleProperty, new Binding("ЗоныВидны"));
        зоны.Bind(IsEnabledProperty, new Binding("ЗоныМожно"));
        var завести = new Button { Content = "Завести единицу" };
        // The button calls the card's ЗавестиМеру; the panel holding it and the two new-unit
        // fields is shown only while НоваяВидна is true.
        завести.Click += (_, _) => карточка.ЗавестиМеру();
        var новаяМера = new StackPanel { Spacing = 6, Children =
        {
            РазделСроков.ПодписанноеПоле("Обозначение", РазделСроков.Поле("НоваяОбозначение")),
            РазделСроков.ПодписанноеПоле("Название единицы", РазделСроков.Поле("НоваяНазвание")),
            РазделСроков.ПодписанноеПоле(string.Empty, завести),
        } };
        новаяМера.Bind(IsVisibleProperty, new Binding("НоваяВидна"));
        // ДиалогКарточки gets карточка.Сохранить as its save action, and the list is reread with
        // карточка.Записан only when it returns true. The Статья field gets карточка.Статья as its
        // own DataContext, overriding the one it would inherit.
        if (await РазделСроков.ДиалогКарточки(карточка.Заголовок, карточка, карточка.Сохранить,
                РазделСроков.ПодписанноеПоле("Название", РазделСроков.Поле("Название")),
                РазделСроков.ПодписанноеПоле("Вид", РазделСроков.Выбор("Виды", "ВидВыбор")),
                РазделСроков.ПодписанноеПоле("Единица", РазделСроков.Выбор("Меры", "МераВыбор")),
                новаяМера,
                зоны,
                РазделСроков.ПодписанноеПоле("Знаков после запятой", РазделСроков.Поле("Знаков")),
                РазделСроков.ПодписанноеПоле("Разрядов табло", РазделСроков.Поле("Разрядов")),
                РазделСроков.ПодписанноеПоле("Номер", РазделСроков.Поле("Номер")),
                РазделСроков.ПодписанноеПоле("Следующая поверка", new CalendarDatePicker { [!CalendarDatePicker.SelectedDateProperty] = new Binding("Поверка") { Mode = BindingMode.TwoWay } }),
                РазделСроков.ПодписанноеПоле("Передавать с", РазделСроков.Поле("ПередаватьС")),
                РазделСроков.ПодписанноеПоле("Передавать по", РазделСроков.Поле("ПередаватьПо")),
                РазделСроков.ПодписанноеПоле("Статья услуги", new ПолеВыбора { DataContext = карточка.Статья }),
                РазделСроков.ПодписанноеПоле("Примечание", РазделСроков.Поле("Примечание"))))
            модель.Перечитать(карточка.Записан);
    }

    private async void Архив(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || модель.Выбранный is not { } строка)
            return;
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            // The flag is the opposite of the row's current state: an archived row gets false and
            // an active row gets true, so the same button both archives and restores.
            ИтогЗаписи итог = new СлужбаСчётчиков(база).Архивировать(строка.Ид, !строка.Архивный);
            if (!итог.Удалось)
            {
                // The inner return leaves the using block, so the context is disposed and the list
                // is not reread.
                await РазделСроков.Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    private async void Удалить(object? о, RoutedEventArgs а)
    {
        // The confirmation is asked only when a model and a selected row exist; declining returns
        // without touching the database.
        if (Модель is not { } модель || модель.Выбранный is not { } строка
            || !await РазделСроков.Спросить("Удалить счётчик?", $"«{строка.Название}» уйдёт вместе с показаниями. Снятый, но с историей, лучше отправить в архив.", "Удалить"))
            return;
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            ИтогЗаписи итог = new СлужбаСчётчиков(база).Удалить(строка.Ид);
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    private void ВКалендарь(object? о, RoutedEventArgs а)
    {
        // Passes the СоздатьКонтекст method itself, not a context, so the calendar dialog opens
        // contexts as it needs them.
        if (Модель is { } модель)
            _ = ДиалогВыгрузкиКалендаря.Показать(this, модель.СоздатьКонтекст, модель.ИмяБазы, изКвартиры: true);
    }

    /// <summary>
    /// Null means all active meters; ПоказаниеОдного passes the selected row's id instead.
    /// </summary>
    private void ВнестиПоказания(object? о, RoutedEventArgs а) => _ = Показания(null);

    private void ПоказаниеОдного(object? о, RoutedEventArgs а)
    {
        if (Модель?.Выбранный is { } строка)
            _ = Показания(строка.Ид);
    }

    /// <summary>
    /// Диалог показаний на день: по полю на зону каждого действующего счётчика (или одного),
    /// с подсказкой о расходе; проверки и запись — в <see cref="ВводПоказаний"/>.
    /// </summary>
    private async Task Показания(Guid? одного)
    {
        if (Модель is not { } модель)
            return;
        // Shared state for the dialog: the date picker, the empty field lists, the two
        // confirmation markers that start empty, and the hidden беда text block.
        var ввод = new ВводПоказаний
        {
            одного = одного,
            модель = модель,
            дата = new CalendarDatePicker { SelectedDate = DateTime.Today },
            пересчёты = [],
            поля = [],
            подтверждёнНоль = string.Empty,
            подтверждёнПереход = string.Empty,
            беда = new TextBlock { TextWrapping = TextWrapping.Wrap, IsVisible = false },
        };
        // One entry per meter: id, name, decimals, unit symbol, zone count, reading history with a
        // replacement flag, and the optional display digit count.
        var строки = new List<(Guid Ид, string Название, int Знаков, string Мера, int Зон, List<(DateOnly Дата, decimal[] Числа, bool Замена)> История, int? Разрядов)>();
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            // Without одного, every non-archived meter; with it, only that meter, even when it is
            // archived.
            var счётчики = база.Счётчики.AsNoTracking().Where(с => одного == null ? !с.Архивный : с.Ид == одного)
                .OrderBy(с => с.Порядок).ThenBy(с => с.Название).ToList();
            var ид = счётчики.Select(с => с.Ид).ToList();
            var меры = база.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.Обозначение);
            // ToList brings the readings into memory before grouping. Each meter's list is ordered
            // by СлужбаСчётчиков.ПоПорядку, and meters without readings have no key.
            var показания = база.ПоказанияСчётчиков.AsNoTracking().Where(п => ид.Contains(п.СчётчикИд)).ToList()
                .GroupBy(п => п.СчётчикИд).ToDictionary(г => г.Key, г => СлужбаСчётчиков.ПоПорядку(г).ToList());
            // Only meters for which РазрядыТабло.Прочитать returns a value get an entry, so the
            // dictionary never holds null.
            var разряды = счётчики.Select(с => (с.Ид, Разрядов: РазрядыТабло.Прочитать(база, с.Ид)))
                .Where(р => р.Разрядов is not null).ToDictionary(р => р.Ид, р => р.Разрядов!.Value);
            строки.AddRange(счётчики.Select(с => СтрокаИзСчётчика(с, меры, показания, разряды)));
        }
        ввод.счётчики = строки;
        var поля = new StackPanel { Spacing = 6 };
        foreach (var с in строки)
        {
            // One checkbox per meter, shared by all its zones. Each zone's entry in ввод.поля
            // holds the same instance, but the checkbox is placed in the layout only beside the
            // first zone.
            var новый = new CheckBox { Content = "новый", FontSize = 12 };
            var названия = ЗоныСчётчика.Названия(с.Зон);
            for (var з = 0; з < с.Зон; з++)
            {
                var поле = new TextBox { Width = 150, HorizontalAlignment = HorizontalAlignment.Left };
                var прошлое = new TextBlock { FontSize = 12, Opacity = .8, TextWrapping = TextWrapping.Wrap };
                var расход = new TextBlock { FontSize = 12, IsVisible = false, TextWrapping = TextWrapping.Wrap };
                // The zone name is appended only when a meter has more than one zone, so a
                // single-zone meter is labelled by its name alone.
                var подпись = с.Зон > 1 ? $"{с.Название} · {названия[з]}" : с.Название;
                // ПодключитьЗону gets the field, the checkbox and the two hint blocks for zone з,
                // and returns the history that is stored with them in ввод.поля.
                var история = ПодключитьЗону(с, з, ввод.дата, одного, поле, новый, прошлое, расход);
                ввод.поля.Add((с.Ид, подпись, з, с.Зон, поле, новый, история));
                var ряд = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { поле } };
                if (з == 0) ряд.Children.Add(новый);
                поля.Children.Add(РазделСроков.ПодписанноеПоле(подпись, ряд));
                var подсказка = РазделСроков.ВоВторойСтолбец(new StackPanel { Children = { прошлое, расход } });
                // The 170-wide first column lines the hint up under the input, next to the label
                // column.
                поля.Children.Add(new Grid { ColumnDefinitions = new ColumnDefinitions("170,*"), Children = { подсказка } });
            }
        }
        // No fields means there are no active meters, or the chosen meter has zero zones; the
        // dialog is never built and no handlers are subscribed.
        if (ввод.поля.Count == 0)
        {
            await РазделСроков.Сказать("Показания", "Действующих счётчиков нет — заведите счётчик кнопкой «Счётчик».");
            return;
        }
        ввод.дата.SelectedDateChanged += ввод.ДатаИзменилась;
        var диалог = new FAContentDialog
        {
            Title = одного is null ? "Показания счётчиков" : "Показание: " + строки[0].Название,
            Content = new ScrollViewer
            {
                MaxHeight = 520,
                Content = new StackPanel { Spacing = 8, Children = { РазделСроков.ПодписанноеПоле("Дата снятия", ввод.дата), поля, ввод.беда } },
            },
            PrimaryButtonText = "Записать",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Handlers are subscribed only now, after ввод.поля and ввод.счётчики are complete.
        диалог.Opened += ввод.ПриОткрытии;
        диалог.PrimaryButtonClick += ввод.Записать;
        // The list is reread only when the dialog closes through Записать.
        if (await диалог.ShowAsync() == FAContentDialogResult.Primary)
            модель.Перечитать();
    }

    /// <summary>
    /// ОткрытьЗаготовку and ОткрытьЗагрузку are partial methods; if no part of the class implements
    /// one, the compiler drops its call and the button does nothing.
    /// </summary>
    private void ЗаготовкаExcel(object? о, RoutedEventArgs а) => ОткрытьЗаготовку();

    private void ЗагрузитьExcel(object? о, RoutedEventArgs а) => ОткрытьЗагрузку();

    /// <summary>Заготовка и загрузка Excel — в ПоказанияИзExcel (РазделыExcel.cs), которому нужна ГлавнаяМодель.</summary>
    partial void ОткрытьЗаготовку();

    partial void ОткрытьЗагрузку();
}
