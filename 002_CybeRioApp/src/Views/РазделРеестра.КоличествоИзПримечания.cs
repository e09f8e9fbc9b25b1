/*
 * Handles a register view's bulk actions on checked records: filling quantity from notes, merging
 * records into one composite, posting or deleting old planned records and deleting checked
 * records. It also covers group selection, file loading, scrolling to the selected row and fitting
 * header widths. Most bulk handlers take the same path: get ГлавнаяМодель from DataContext, fetch
 * checked rows through ВыбранныеЗаписиAsync, turn them into operation ids, confirm in an
 * FAContentDialog, run a service on a context from модель.СоздатьКонтекст, then reread the model.
 * Group-selection state lives in модель.ГрупповойПодсчёт, and ГрупповойПодсчёт copies it onto the
 * СписокРеестра ListBox's SelectionMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Отмена;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    /// <summary>
    /// Проставляет отмеченным записям количество, найденное в их примечаниях числом перед мерой.
    /// </summary>
    private async void КоличествоИзПримечания(object? отправитель, RoutedEventArgs аргументы)
    {
        // The top-level is needed both as the dialog owner for ShowAsync and for its height, which
        // sizes the dialog.
        if (DataContext is not ГлавнаяМодель модель || TopLevel.GetTopLevel(this) is not { } верх) return;

        var отмеченные = await ВыбранныеЗаписиAsync();
        if (отмеченные.Count == 0) return;
        // Rows without an operation id are dropped and repeats collapsed, so the wizard gets each
        // operation once.
        var иды = отмеченные.Where(с => с.ОперацияИд != null).Select(с => с.ОперацияИд!.Value).Distinct().ToList();
        var мастер = new ViewModels.МастерКоличества(модель.Сессия, иды);
        // With no measures defined, the wizard is never shown and the user is only told to create
        // one.
        if (мастер.Меры.Count == 0)
        {
            await Сказать("Мер пока нет", "Заведите меру (литры, килограммы, штуки) в справочнике единиц измерения — и возвращайтесь.");
            return;
        }

        // Content height is the window height minus 300, but never below 420: a 900-pixel window
        // gives 600, while a 650-pixel one gives 420.
        var содержимое = new МастерКоличества { DataContext = мастер, MaxHeight = Math.Max(420, верх.Bounds.Height - 300) };
        // The dialog's own caps are 820 wide and the window height minus 60 tall, with a floor of
        // 560.
        var диалог = new FAContentDialog
        {
            Title = "Количество из примечания",
            Content = содержимое,
            PrimaryButtonText = "Проставить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
            Resources = { ["ContentDialogMaxWidth"] = 820.0, ["ContentDialogMaxHeight"] = Math.Max(560, верх.Bounds.Height - 60) },
        };
        // The primary button may be pressed twice. The handler tells the two presses apart only by
        // мастер.Готово.
        диалог.PrimaryButtonClick += (_, событие) =>
        {
            if (мастер.Готово) return; // второй проход — уже кнопкой «Готово»: диалог закроется сам
            событие.Cancel = true;     // диалог не закрывается: после проставления он останется открытым со сводкой
            // Even with nothing to take, Применить still runs so the wizard can produce its
            // summary.
            if (!мастер.ЕстьЧтоБрать) { мастер.Применить(); return; } // ничего не проставится — журнал отмены не трогаем

            // The changes are made inside an undo-journal scope that closes when the using
            // statement ends, right after Применить.
            using (ЖурналОтмены.Начать("количество из примечания"))
                мастер.Применить();
            диалог.PrimaryButtonText = "Готово";
            диалог.CloseButtonText = string.Empty; // второй проход — кнопка одна
            // Rereading the model refreshes the register behind the dialog, which stays open with
            // the summary.
            модель.Перечитать();
        };
        await диалог.ShowAsync(верх);
    }

    /// <summary>
    /// Собирает отмеченные записи в одну составную: сперва показывает план сборки с его оговорками.
    /// </summary>
    private async void СобратьВЧек(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель || TopLevel.GetTopLevel(this) is not { } верх) return;

        var отмеченные = await ВыбранныеЗаписиAsync();
        if (отмеченные.Count == 0) return;
        // Same id reduction as in the quantity handler: null ids are dropped and repeats
        // collapsed.
        var иды = отмеченные.Where(с => с.ОперацияИд != null).Select(с => с.ОперацияИд!.Value).Distinct().ToList();

        ПланСборки? план;
        string? неудача;
        // The planning context lives only for Спланировать. The actual merge later opens its own
        // context inside the busy task.
        using (var контекст = модель.СоздатьКонтекст())
            (план, неудача) = new СлужбаСборкиЧека(контекст).Спланировать(иды);
        // A null plan means planning refused. неудача carries the reason, with a generic fallback
        // when it is null.
        if (план == null)
        {
            await Сказать("Собрать в чек", неудача ?? "Собрать не получилось.");
            return;
        }

        var основное = $"Записей: {план.Записей} на {Деньги.Показать(план.Сумма)}, строк в чеке: {план.Строк}";
        var дата = $"{план.Дата:dd.MM.yyyy}, счёт «{план.Счёт}»";
        // The bullets start with the totals line and the date/account line, then the plan's
        // caveats. Each is prefixed with "• " and they are joined by newlines.
        var оговорки = string.Join("\n", new[] { основное, дата }.Concat(план.Оговорки).Select(с => "• " + с));

        var диалог = new FAContentDialog { Title = "Собрать в одну запись?" };
        диалог.Content = new TextBlock
        {
            Text = $"{оговорки}\n\n"
                + "Каждая запись станет строкой составной — со своей статьёй, проектом и примечанием; остаток счёта не изменится. "
                + "Потом к ней можно подгрузить чек: «Загрузить…» найдёт её по сумме и дате, если строк в ней столько же, сколько позиций в чеке, — и статьи с проектами строк перейдут к позициям.",
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            MaxWidth = 440,
        };
        диалог.PrimaryButtonText = "Собрать";
        диалог.CloseButtonText = "Отмена";
        // Any result other than Primary, such as Отмена or closing the dialog, abandons the merge.
        if (await диалог.ShowAsync(верх) != FAContentDialogResult.Primary) return;

        // Collecting runs under Занятость.ПокаИдёт with a status text. The lambda creates and
        // disposes its own context.
        var результат = await Занятость.ПокаИдёт(this, "Собираю записи в одну…", _ =>
        {
            using var контекст = модель.СоздатьКонтекст();
            return new СлужбаСборкиЧека(контекст).Собрать(иды);
        }, null, модель.Сессия);
        // Отказано returns silently. Беда holds the exception, and its message is shown.
        if (результат.Отказано) return;
        if (результат.Беда is { } беда) { await Сказать("Не собралось", $"Записи не тронуты — в базе всё как было: {беда.Message}"); return; }

        var итог = результат.Значение!;
        // A run that finished can still refuse; its objections are joined with spaces into one
        // message.
        if (!итог.Удалось)
        {
            await Сказать("Не собралось", string.Join(" ", итог.Возражения.Select(в => в.Текст)));
            return;
        }

        // Leaving group mode first clears the list selection and returns it to single mode, so
        // ПеречитатьИВыбрать can then select the new composite record alone.
        ГрупповойПодсчёт(false);
        модель.ПеречитатьИВыбрать(итог.Запись);
    }

    /// <summary>
    /// Both toggles pass straight to ПоказатьДавние and do nothing without a ГлавнаяМодель.
    /// </summary>
    private void ПоказатьДавние(object? отправитель, RoutedEventArgs аргументы) => (DataContext as ГлавнаяМодель)?.ПоказатьДавние(true);

    private void СкрытьДавние(object? отправитель, RoutedEventArgs аргументы) => (DataContext as ГлавнаяМодель)?.ПоказатьДавние(false);

    private async void ПровестиДавние(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;

        // The prompt quotes модель.Давних, and nothing happens unless the user confirms.
        if (!await РазделСроков.Спросить("Провести все давние?",
                $"Запланированных записей раньше начала периода — {модель.Давних}. Каждая будет проведена своей датой и войдёт в остатки и отчёты. Вернуть — Ctrl+Z.", "Провести все")) return;

        // ДавниеРазом(true) posts the records; its result goes to Пожаловаться.
        Пожаловаться(модель.ДавниеРазом(true));
    }

    private async void УдалитьДавние(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;

        if (!await РазделСроков.Спросить("Удалить все давние?",
                $"Запланированных записей раньше начала периода — {модель.Давних}. Они будут удалены разом. Вернуть — Ctrl+Z.", "Удалить все")) return;

        // ДавниеРазом(false) deletes instead of posting; the result is reported the same way.
        Пожаловаться(модель.ДавниеРазом(false));
    }

    private async void УдалитьОтмеченные(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель || TopLevel.GetTopLevel(this) is not { } верх) return;

        var отмеченные = await ВыбранныеЗаписиAsync();
        if (отмеченные.Count == 0) return;

        // Opening-balance records are counted but never deleted. The dialog lists them as left
        // untouched.
        var начальных = отмеченные.Count(с => с.ВидЗаписи == ВидОперации.НачальныйОстаток);
        var удаляемые = отмеченные.Where(с => с.ВидЗаписи != ВидОперации.НачальныйОстаток).ToList();
        var расход = удаляемые.Sum(с => с.РасходСумма);
        var доход = удаляемые.Sum(с => с.ДоходСумма);
        // Transfers and exchanges are counted together for the note in brackets.
        var переводов = удаляемые.Count(с => с.ВидЗаписи is ВидОперации.Перевод or ВидОперации.Обмен);

        // Example: five checked rows, one of them an opening balance and one a transfer, give
        // "Записей: 4 (из них переводов: 1)". Expense and income lines are added only when their
        // sums are positive.
        var оговорки = new List<string> { $"Записей: {удаляемые.Count}" + (переводов > 0 ? $" (из них переводов: {переводов})" : "") };
        if (расход > 0) оговорки.Add("Расходов на " + Деньги.Показать(расход));
        if (доход > 0) оговорки.Add("Доходов на " + Деньги.Показать(доход));
        if (начальных > 0) оговорки.Add($"Начальные остатки не тронутся: {начальных} — они правятся в карточке счёта");

        var диалог = new FAContentDialog { Title = "Удалить отмеченные записи?" };
        диалог.Content = new TextBlock
        {
            Text = string.Join("\n", оговорки.Select(с => "• " + с)) + "\n\n"
                + "Удаление безвозвратно, остатки счетов пересчитаются.", TextWrapping = global::Avalonia.Media.TextWrapping.Wrap, MaxWidth = 420,
        };
        диалог.PrimaryButtonText = "Удалить";
        диалог.CloseButtonText = "Отмена";

        // If every checked row was an opening balance, there is nothing to delete and the dialog
        // is never shown.
        if (удаляемые.Count == 0 || await диалог.ShowAsync(верх) != FAContentDialogResult.Primary) return;

        var иды = удаляемые.Select(с => с.ОперацияИд!.Value).ToList();
        // Inside the busy task, the undo scope and the context are both disposed when the lambda
        // ends. Item1 of УдалитьПачкой's tuple becomes the result value. The completion callback
        // rereads the model, Справочник and Классификатор.
        var записи = await Занятость.ПокаИдёт(this, "Удаляю отмеченные записи…", ход =>
        {
            using var отмена = ЖурналОтмены.Начать("удаление отмеченных записей");
            using var контекст = модель.СоздатьКонтекст();
            return new СлужбаОпераций(контекст)
                .УдалитьПачкой(иды, сделано =>
                {
                    // The id count is the denominator: after 30 of 120, the text reads "Удалено 30
                    // из 120" and the progress fraction is 30/120.
                    ход.Сказать($"Удалено {сделано} из {иды.Count}");
                    ход.Доля(сделано, иды.Count);
                }).Item1;
        }, _ => { модель.Перечитать(); модель.Справочник.Перечитать(); модель.Классификатор.Перечитать(); }, модель.Сессия,
            false, false, "Записи удалены — перечитываю ленту…");
        if (записи.Отказано) return;
        if (записи.Беда is { } беда) { await Сказать("Не получилось", $"Записи не удалены — в базе всё как было: {беда.Message}"); return; }

        // Значение is the count that УдалитьПачкой returned.
        await Сказать("Готово", $"Удалено записей: {записи.Значение}.");
    }

    /// <summary>Отмечает в реестре записи с тегом <paramref name="ключ"/> и возвращает, сколько строк отмечено.</summary>
    public int ОтметитьПоТегу(string ключ)
    {
        // Returns 0 when there is no model or no list.
        if (DataContext is not ГлавнаяМодель модель || this.FindControl<ListBox>("СписокРеестра") is not { } список) return 0;

        var иды = модель.ОперацииСТегом(ключ).ToHashSet();
        // Turning group mode on clears the single selection and switches to Multiple|Toggle, so
        // adding to SelectedItems builds up rather than replaces.
        if (!модель.ГрупповойПодсчёт) ГрупповойПодсчёт(true);
        var сделано = 0;
        // The rows are snapshotted with ToList. Rows that were already selected are counted too,
        // so the result is the number of matching rows, not the number newly added.
        foreach (var строка in модель.Реестр.Where(с => с.ЭтоЗапись && иды.Contains(с.ОперацияИд!.Value)).ToList())
        {
            if (список.SelectedItems?.Contains(строка) != true) список.SelectedItems?.Add(строка);
            сделано++;
        }
        return сделано;
    }

    private void ПереключитьГрупповойПодсчёт(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ГлавнаяМодель модель) ГрупповойПодсчёт(!модель.ГрупповойПодсчёт);
    }

    /// <summary>Общий вызов для кнопки и для клавиши: по клавише список переходит в мультивыбор,
    /// кнопкой — ещё и с отметкой строк простым щелчком. Одиночный выбор при этом снимается.</summary>
    private void ГрупповойПодсчёт(bool включить, bool поКлавише = false)
    {
        if (DataContext is not ГлавнаяМодель модель) return;

        // The model flag is set before the list is looked up, so the state changes even when the
        // list is missing.
        модель.ГрупповойПодсчёт = включить;
        if (this.FindControl<ListBox>("СписокРеестра") is not { } список) return;

        список.SelectedItem = null;
        // The key path uses plain Multiple. The button path adds Toggle, so a simple click checks
        // or unchecks a row. Switching off restores Single.
        список.SelectionMode = включить ? (поКлавише ? SelectionMode.Multiple : SelectionMode.Multiple | SelectionMode.Toggle) : SelectionMode.Single;
    }

    /// <summary>Щелчок с зажатыми Ctrl, Shift или Meta включает отметку нескольких записей.</summary>
    private void КлавишаВыделения(object? отправитель, Avalonia.Input.PointerPressedEventArgs аргументы)
    {
        // Acts only while group mode is off, and enters the key-style mode without Toggle.
        if ((аргументы.KeyModifiers & (KeyModifiers.Control | KeyModifiers.Shift | KeyModifiers.Meta)) != 0
            && DataContext is ГлавнаяМодель { ГрупповойПодсчёт: false })
            ГрупповойПодсчёт(true, true);
    }

    private async void Загрузить(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель || TopLevel.GetTopLevel(this) is not { } верх) return;

        var файлы = await верх.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Загрузить: выписка банка, чеки, квитанции, письма с чеками или архив с ними — можно несколько разом",
            AllowMultiple = true,
            FileTypeFilter = [new("Выписки и чеки")
                {
                    Patterns = ["*.csv", "*.txt", "*.pdf", "*.png", "*.jpg", "*.jpeg", "*.json", "*.eml", "*.html", "*.htm", "*.zip"],
                },
                new("Выписка банка") { Patterns = ["*.csv", "*.txt", "*.pdf"] },
                new("Чеки и квитанции: картинки, PDF, JSON, письма ОФД и архивы")
                {
                    Patterns = ["*.png", "*.jpg", "*.jpeg", "*.pdf", "*.json", "*.eml", "*.html", "*.htm", "*.zip"],
                },
                new("Все файлы") { Patterns = ["*"] },
            ],
        });
        // An empty result means the picker was cancelled.
        if (файлы.Count == 0) return;

        // The accepted files are disposed when the method ends, after loading has used their
        // paths. Problems are reported before the check for any usable path.
        using var принесённые = await ПринесённыеФайлы.Принять(файлы);
        await принесённые.СказатьОБедах(верх);
        if (принесённые.Пути.Count == 0) return;

        // The selection before loading is remembered, so the list scrolls only if loading selected
        // a different operation.
        var стояли = модель.Выбранная?.ОперацияИд;

        await МастераЗагрузки.Загрузить(верх, модель, принесённые.Пути);

        if (модель.Выбранная?.ОперацияИд is { } ид && ид != стояли) ПодвестиКВыбранной();
    }

    private void ПодвестиПоПросьбе()
    {
        // Posting at Background priority defers the scroll until after work already queued at
        // higher priority.
        Avalonia.Threading.Dispatcher.UIThread.Post(ПодвестиКВыбранной, Avalonia.Threading.DispatcherPriority.Background);
    }

    private void ПодвестиКВыбранной()
    {
        if (DataContext is not ГлавнаяМодель модель
            || модель.Выбранная is not { } строка
            || this.FindControl<ListBox>("СписокРеестра") is not { } список) return;

        // Прокрутка к выбранной и фокус на её строке — ФокусНаВыбранное: стрелки ходят от показанной записи.
        ФокусНаВыбранное();
        // The blink is queued after the focus step so it runs once the scroll and focus are done.
        Avalonia.Threading.Dispatcher.UIThread.Post(() => Моргнуть(список, строка), Avalonia.Threading.DispatcherPriority.Background);
    }

    private void ПолосаСжалась(object? отправитель, SizeChangedEventArgs аргументы)
    {
        // The strip's new width minus 4 is stored in the model.
        if (DataContext is ГлавнаяМодель модель) модель.ШиринаПолосы = аргументы.NewSize.Width - 4;
    }

    /// <summary>Щелчок по числу «Капитал» — настройки на «Ленте», где выбирают, что в него входит.</summary>
    private async void СоставКапитала(object? отправитель, PointerPressedEventArgs аргументы)
    {
        // A Window, not just any TopLevel, is required because the settings dialog is built and
        // shown with it.
        if (DataContext is not ГлавнаяМодель модель || TopLevel.GetTopLevel(this) is not Window окно) return;
        var настройки = new НастройкиДиалог(модель, окно);
        // Selects the section titled "Лента"; FindIndex gives -1 if there is none.
        настройки.Выбран = настройки.Разделы.ToList().FindIndex(р => р.Название == "Лента");
        await настройки.Показать(окно);
    }

    /// <summary>На узкой шапке прячет подписи у кнопок выгрузки в Excel и загрузки.</summary>
    private void ШапкаСжалась(object? отправитель, SizeChangedEventArgs аргументы)
    {
        // Below 1310 pixels of header width, both button captions are hidden.
        var узко = аргументы.NewSize.Width < 1310;
        if (this.FindControl<TextBlock>("ПодписьЗагрузки") is { } подпись) подпись.IsVisible = !узко;
        if (this.FindControl<TextBlock>("ПодписьExcel") is { } excel) excel.IsVisible = !узко;
    }

    /// <summary>
    /// Делит ширину шапки между полем поиска, списком вида записей и рядом кнопок: когда места мало,
    /// сначала сужается вид записей, затем поиск.
    /// </summary>
    private void ПодогнатьПоиск()
    {
        if (this.FindControl<Grid>("СеткаКнопокШапки") is not { } план
            || this.FindControl<TextBox>("ПолеПоиска") is not { } поиск
            || this.FindControl<РядДействий>("РядШапкиЛенты") is not { } ряд) return;

        var вид = this.FindControl<ComboBox>("ВидЗаписей");
        // The offset is 170 minus the combo box's current width, so a 140-wide combo gives 30. It
        // is 0 when the combo is missing or its width is unset.
        var отступВида = вид == null || double.IsNaN(вид.Width) ? 0d : 170d - вид.Width;
        var доступно = план.Bounds.Width - ряд.Margin.Right - поиск.Margin.Left;
        // The search box gets what is left after the full button row and the offset, clamped to
        // 150..260.
        var ширина = Math.Clamp(доступно - (ряд.ПолнаяШирина + отступВида), 150d, 260d);
        var видПод = 170d;
        // Shortfall is measured against the row's smallest width. With 600 available, a smallest
        // width of 520 and offset 0, it is 150 - 80 = 70. The combo then drops to max(124, 100) =
        // 124, and search to max(96, 150 - (70 - 46)) = 126.
        var нехватка = 150d - (доступно - (ряд.НаименьшаяШирина + отступВида));
        if (нехватка > 0)
        {
            видПод = Math.Max(124d, 170d - нехватка);
            ширина = Math.Max(96d, 150d - (нехватка - (170d - видПод)));
        }

        // Widths are written only when unset or off by at least half a pixel, so repeated calls
        // leave the layout alone.
        if (вид != null && (double.IsNaN(вид.Width) || Math.Abs(вид.Width - видПод) >= 0.5))
            вид.Width = видПод;
        if (double.IsNaN(поиск.Width) || Math.Abs(поиск.Width - ширина) >= 0.5)
            поиск.Width = ширина;
        // Under 140 pixels, the shorter placeholder is used.
        var подпись = ширина < 140 ? "поиск" : "поиск по записям";
        if (поиск.PlaceholderText != подпись) поиск.PlaceholderText = подпись;
    }
}
