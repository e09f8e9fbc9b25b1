/*
 * Opens the account reconciliation dialogs. `ОткрытьСИтогом` shows the balance check bound to
 * `СверкаСчёта` and can chain into a discrepancy search, which can in turn chain into
 * reconciliation against a bank statement file. The file path goes through a file picker,
 * background parsing, then `ПоВыписке`. `ПоВыписке` shows the line-by-line comparison and can open
 * quick entry prefilled from a bank row. Each dialog's primary button stays open while the model's
 * save returns false. The model can close its dialog through the `Закрыть` callback, which is set
 * to `Hide`. After each dialog, the main model and account directory are reloaded only when its
 * flags say something changed.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data.ИмпортВыписок;

namespace CybeRio.App.Views;

/// <summary>Чем кончилась сверка счёта: <see cref="Итог"/> — остаток сверен и записан.</summary>
public readonly record struct ИтогОкнаСверки(bool Итог);

/// <summary>
/// Сверка счёта с банком: окно с остатком по банку и сравнением с программой (<see cref="СверкаСчёта"/>),
/// и сверка по файлу выписки (<see cref="ДиалогСверкиПоВыписке"/>).
/// </summary>
public static class ОкноСверки
{
    /// <summary>Открывает сверку счёта, не дожидаясь итога.</summary>
    public static void Открыть(Visual откуда, Guid счётИд) => _ = ОткрытьСИтогом(откуда, счётИд);

    /// <summary>Открывает сверку счёта; по «Записать» сверенный остаток ложится в базу.</summary>
    public static async Task<ИтогОкнаСверки> ОткрытьСИтогом(Visual откуда, Guid счётИд)
    {
        // Without a main model or a top-level window there is nothing to show, and the result is
        // "not written".
        if (ОтменаВОкне.Модель(откуда) is not { } модель || TopLevel.GetTopLevel(откуда) is not { } верх)
            return new(false);
        // One context serves the balance check and the discrepancy search after it, and is
        // disposed only when both have finished.
        using var база = модель.СоздатьКонтекст();
        var сверка = new СверкаСчёта(база, счётИд) { СнятьКопию = () => модель.Сессия.СнятьКопию() };
        var диалог = new FAContentDialog
        {
            Title = "Сверка: " + сверка.Название,
            Content = Содержимое(сверка),
            PrimaryButtonText = "Записать",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
            DataContext = сверка,
        };
        // Setting `Cancel` when `Записать()` returns false keeps the dialog open, so the user can
        // correct input or tick the required boxes.
        диалог.PrimaryButtonClick += (_, событие) => событие.Cancel = !сверка.Записать();
        // Lets the model close the dialog itself, for example when it asks to search for a
        // discrepancy.
        сверка.Закрыть = диалог.Hide;
        await диалог.ShowAsync(верх);
        // The search opens only after the first dialog has closed, and only when a bank balance
        // can be read from the input; `банк` is that balance as an integer amount.
        if (сверка.ИскатьРасхождение && сверка.БанкВОстатке(out var банк)) await ИскатьРасхождение(верх, модель, база, сверка, банк);
        // Removing a previous reconciliation changes data even if nothing new was written, so both
        // cases trigger a reload.
        if (сверка.Записано || сверка.СверкаУбрана) { модель.Перечитать(); модель.Справочник.Перечитать(счётИд); }
        return new(сверка.Записано);
    }

    /// <summary>«Найти расхождение…» в сверке: записи счёта по дням с галками против остатка банка.</summary>
    private static async Task ИскатьРасхождение(TopLevel верх, ГлавнаяМодель модель, CybeRio.Data.КонтекстБазы база, СверкаСчёта сверка, long банк)
    {
        // Shares the open context and passes the account's day, decimal places and currency symbol
        // from the balance check.
        var поиск = new ПоискРасхожденияМодель(база, сверка.СчётИд, сверка.Название, сверка.День, банк, сверка.Знаков, сверка.Символ);
        var диалог = new FAContentDialog
        {
            Title = "Поиск расхождения: " + сверка.Название,
            Content = new ДиалогПоискаРасхождения { DataContext = поиск },
            PrimaryButtonText = "Записать сверку",
            CloseButtonText = "Закрыть",
            Resources = { ["ContentDialogMaxWidth"] = 860.0 },
        };
        диалог.PrimaryButtonClick += (_, событие) => событие.Cancel = !поиск.ЗаписатьСверку();
        поиск.Закрыть = диалог.Hide;
        await диалог.ShowAsync(верх);
        // The main model and directory are reloaded only when the search changed something. It may
        // then jump to the account in the register and hand over to file reconciliation.
        if (поиск.Изменено) { модель.Перечитать(); модель.Справочник.Перечитать(сверка.СчётИд); }
        if (поиск.ПоказатьВЛенте is not null) модель.ПоказатьСчётВРеестре(сверка.СчётИд);
        if (поиск.ПоФайлу) await ПоФайлуВыписки(верх, сверка.СчётИд);
    }

    /// <summary>«По файлу выписки…»: выбранный файл банка читается и сверяется со счётом, не загружаясь.</summary>
    public static async Task ПоФайлуВыписки(TopLevel верх, Guid счётИд)
    {
        var файлы = await верх.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Файл выписки банка",
            FileTypeFilter = [new("Выписка банка") { Patterns = ["*.csv", "*.txt", "*.pdf"] }, new("Все файлы") { Patterns = ["*"] }],
        });
        // Closing the picker without choosing a file ends quietly.
        if (файлы.Count == 0) return;
        // Disposed when the method ends. Problems found while accepting the files are reported
        // before continuing, and only the first usable path is reconciled.
        using var принесённые = await ПринесённыеФайлы.Принять(файлы);
        await принесённые.СказатьОБедах(верх);
        if (принесённые.Пути.Count == 0) return;
        await ПоФайлуВыписки(верх, счётИд, принесённые.Пути[0]);
    }

    /// <summary>Сверка по уже известному файлу: не прочитался или банк не узнан — сказать, как мастер загрузки.</summary>
    public static async Task ПоФайлуВыписки(TopLevel верх, Guid счётИд, string путь)
    {
        // Parses on the busy indicator, with its own error report turned off because errors are
        // reported below in the import wizard's words.
        var чтение = await Занятость.ПокаИдёт(верх, "Читаю выписку…", _ => РазборВыписок.ПрочитатьФайл(путь, 2), сказать: false);
        // `Отказано` ends the method with no further message.
        if (чтение.Отказано) return;
        // Three outcomes: an exception gives a "could not read" message with its reason, no result
        // gives "bank not recognised", and a parsed statement goes on to reconciliation.
        if (чтение.Беда is { } бросок)
            await МастераЗагрузки.НеПрочитался(верх, путь, РазборВыписок.ПочемуНеПрочитался(бросок));
        else if (чтение.Значение is not { } выписка)
            await МастераЗагрузки.НеУзнан(верх);
        else
            await ПоВыписке(верх, счётИд, выписка, путь);
    }

    /// <summary>Сверка по файлу выписки: строки банка против записей счёта.</summary>
    public static async Task ПоВыписке(TopLevel верх, Guid счётИд, РазобраннаяВыписка выписка, string файл)
    {
        // Needs the main model from the window's data context; otherwise nothing opens.
        if (верх.DataContext is not ГлавнаяМодель модель) return;
        using var база = модель.СоздатьКонтекст();
        // Used here only for the account name, decimal places and currency symbol passed to the
        // statement model.
        var счёт = new СверкаСчёта(база, счётИд);
        var сверка = new СверкаПоВыпискеМодель(база, счётИд, счёт.Название, выписка, System.IO.Path.GetFileName(файл), счёт.Знаков, счёт.Символ,
            string.Join(" ", выписка.Замечания));
        var диалог = new FAContentDialog
        {
            Title = "Сверка по выписке: " + счёт.Название,
            Content = new ДиалогСверкиПоВыписке { DataContext = сверка },
            PrimaryButtonText = "Записать сверку",
            CloseButtonText = "Закрыть",
            Resources = { ["ContentDialogMaxWidth"] = 860.0 },
        };
        диалог.PrimaryButtonClick += (_, событие) => событие.Cancel = !сверка.ЗаписатьСверку();
        сверка.Закрыть = диалог.Hide;
        await диалог.ShowAsync(верх);
        // The transaction list is reloaded only on changes; the account directory is also reloaded
        // when a reconciliation was just written.
        if (сверка.Изменено) модель.Перечитать();
        if (сверка.Записано || сверка.Изменено) модель.Справочник.Перечитать(счётИд);
        if (сверка.ПоказатьВЛенте is { } ид) модель.ПоказатьЗаписьВЛенте(ид);
        // A bank row chosen for entry opens quick entry. A negative amount becomes an expense and
        // a positive one income, with the date at midnight and the absolute amount formatted using
        // the account's decimals. Only a saved entry triggers the reload and selection.
        if (сверка.ЗаписатьСтроку is { } оп
            && await БыстраяЗапись.Открыть(верх, оп.Сумма < 0 ? CybeRio.Core.ВидОперации.Расход : CybeRio.Core.ВидОперации.Доход, счётИд, настроить: ввод =>
            {
                ввод.Когда = оп.Дата.ToDateTime(TimeOnly.MinValue);
                ввод.Сколько = CybeRio.Core.Деньги.Показать(Math.Abs(оп.Сумма), счёт.Знаков);
                ввод.Примечание = оп.Описание;
            }) is { } записано)
            модель.ПеречитатьИВыбрать(записано.Записана);
    }

    /// <summary>Остаток по банку, сравнение с программой и беда — привязаны к <see cref="СверкаСчёта"/>.</summary>
    private static Control Содержимое(СверкаСчёта сверка)
    {
        // The bindings have no source and resolve against the dialog's `DataContext`, which is set
        // to the same `СверкаСчёта` the content inherits.
        TextBlock Текст(string путь, string? класс = null)
        {
            var т = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
            т.Bind(TextBlock.TextProperty, new Binding(путь));
            if (класс is not null) т.Classes.Add(класс);
            return т;
        }
        var остаток = new TextBox { Width = 200, HorizontalAlignment = HorizontalAlignment.Left, HorizontalContentAlignment = HorizontalAlignment.Right };
        // Two-way, so what the user types goes back to `ОстатокБанка`, and the comparison and
        // other bound texts follow from the model.
        остаток.Bind(TextBox.TextProperty, new Binding(nameof(СверкаСчёта.ОстатокБанка)) { Mode = BindingMode.TwoWay });
        var беда = Текст(nameof(СверкаСчёта.Беда), "беда");
        беда.Bind(Visual.IsVisibleProperty, new Binding(nameof(СверкаСчёта.ЕстьБеда)));
        var найти = new Button { Content = "Найти расхождение…" };
        найти.Bind(Visual.IsVisibleProperty, new Binding(nameof(СверкаСчёта.Расхождение)));
        найти.Click += (_, _) => сверка.НайтиРасхождение();
        // Прошлая сверка: «Убрать…» спрашивает, что уйдёт с ней; «Убрать» или «Оставить».
        var убрать = new Button { Content = "Убрать прошлую сверку…" };
        убрать.Bind(Visual.IsVisibleProperty, new Binding(nameof(СверкаСчёта.МожноУбрать)));
        убрать.Click += (_, _) => сверка.СпроситьУбрать();
        // The indexer form `[!Property] = binding` binds content, checked state and visibility in
        // one initializer. The box is visible only when there is an adjustment to remove.
        var поправка = new CheckBox { [!ContentControl.ContentProperty] = new Binding(nameof(СверкаСчёта.ПодписьПоправкиКУбору)),
            [!ToggleButton.IsCheckedProperty] = new Binding(nameof(СверкаСчёта.УбратьИПоправку)) { Mode = BindingMode.TwoWay },
            [!Visual.IsVisibleProperty] = new Binding(nameof(СверкаСчёта.ЕстьПоправкаКУбору)) };
        var да = new Button { Content = "Убрать" };
        да.Click += (_, _) => сверка.УбратьСверку();
        var нет = new Button { Content = "Оставить" };
        нет.Click += (_, _) => сверка.НеУбирать();
        var вопрос = new StackPanel { Spacing = 6, Children = { Текст(nameof(СверкаСчёта.ВопросУбрать)), поправка,
            new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { да, нет } } } };
        // The question panel with "Убрать" and "Оставить" is visible only while the model is
        // asking; `СпроситьУбрать` starts that state.
        вопрос.Bind(Visual.IsVisibleProperty, new Binding(nameof(СверкаСчёта.СпрашиваемУбрать)));
        var убрано = Текст(nameof(СверкаСчёта.Убрано), "тускло");
        убрано.Bind(Visual.IsVisibleProperty, new Binding(nameof(СверкаСчёта.ЕстьУбрано)));
        var сравнение = Текст(nameof(СверкаСчёта.Сравнение));
        сравнение.Bind(Visual.IsVisibleProperty, new Binding(nameof(СверкаСчёта.ЕстьЧтоСравнивать)));
        // Галочки, которых ждёт «Записать»: разница — записью-поправкой; знак верный — когда похоже на перепутанный.
        var согласие = new CheckBox { Content = "Разницу — отдельной записью-поправкой", [!ToggleButton.IsCheckedProperty] = new Binding(nameof(СверкаСчёта.ПоправкаСогласована)) { Mode = BindingMode.TwoWay },
            [!Visual.IsVisibleProperty] = new Binding(nameof(СверкаСчёта.Расхождение)) };
        var знак = new CheckBox { Content = "Знак верный", [!ToggleButton.IsCheckedProperty] = new Binding(nameof(СверкаСчёта.ЗнакВерный)) { Mode = BindingMode.TwoWay },
            [!Visual.IsVisibleProperty] = new Binding(nameof(СверкаСчёта.ПохожеПерепутан)) };
        var прошлая = Текст(nameof(СверкаСчёта.ПрошлаяПодпись), "тускло");
        прошлая.Bind(Visual.IsVisibleProperty, new Binding(nameof(СверкаСчёта.ЕстьПрошлая)));
        // Adds the "приход" class while `ПрошлаяСходится` is true, which changes how the previous
        // reconciliation line is styled.
        прошлая.BindClass("приход", new Binding(nameof(СверкаСчёта.ПрошлаяСходится)), null);
        return new StackPanel
        {
            Spacing = 8,
            Width = 460,
            Children =
            {
                Текст(nameof(СверкаСчёта.Вступление)),
                Текст(nameof(СверкаСчёта.РасчётныйТекст), "тускло"),
                Текст(nameof(СверкаСчёта.ПодписьВвода), "подпись"),
                остаток,
                сравнение,
                знак,
                согласие,
                Текст(nameof(СверкаСчёта.СоветРасхождения), "тускло"),
                найти,
                прошлая,
                убрать,
                вопрос,
                убрано,
                беда,
            },
        };
    }
}
