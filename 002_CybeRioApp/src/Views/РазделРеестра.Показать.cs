using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Повторения;
using CybeRio.Data.Отмена;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    /// <summary>Карандаш/«Копия.../+ пополнить» — запись из карточки ввода.</summary>
    private async Task Показать(
        Func<КонтекстБазы, ВводОперации> создать,
        Func<ВводОперации, Control> оформить)
    {
        // Without the main model there is nowhere to read defaults from or to save to, so the card
        // is not shown.
        if (DataContext is not ГлавнаяМодель модель) return;
        // The context stays open until the method ends, through the whole dialog, because the
        // input built over it saves from the primary-button handler while the card is still open.
        using var база = модель.СоздатьКонтекст();
        var ввод = создать(база);
        // Default account, in order of priority: the model's default account; for an expense, the
        // stored main expense account; otherwise the account last used for input. The first one
        // found is offered.
        if (модель.ПроектПоУмолчанию is { } проект) ввод.ПредложитьПроект(проект);
        if (модель.СчётПоУмолчанию is { } счёт)
            ввод.ПредложитьСчёт(счёт);
        else if (ввод is ВводРасхода && Настройки.ОсновнойСчётРасхода.Прочитать(база) is { } основной)
            ввод.ПредложитьСчёт(основной);
        else if (Настройки.СчётВвода.Прочитать(база) is { } последний)
            ввод.ПредложитьСчёт(последний);
        // An article is suggested only for expense and income inputs, each with a default of its
        // own type. Other inputs get no article suggestion.
        if (ввод is ВводРасхода && модель.СтатьяПоУмолчанию(ТипСтатьи.Расход) is { } статьяРасхода)
            ввод.ПредложитьСтатью(статьяРасхода);
        else if (ввод is ВводДохода && модель.СтатьяПоУмолчанию(ТипСтатьи.Доход) is { } статьяДохода)
            ввод.ПредложитьСтатью(статьяДохода);
        var карточка = оформить(ввод);
        // The card is placed inside a wrapper scaled for the current top-level, and that wrapper
        // becomes the dialog content. The card itself is then fitted to the window size.
        var содержимое = СлойКарточки.ВМасштабе(карточка, TopLevel.GetTopLevel(this));
        СлойКарточки.ПодогнатьПодОкно(карточка, TopLevel.GetTopLevel(this));
        var окно = new FAContentDialog
        {
            Title = ЗаголовокКарточки(ввод),
            Content = содержимое,
            PrimaryButtonText = "Записать",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // The dialog's own maximum width and height are overridden through its resources, so a
        // scaled card is not clipped by the default limits.
        окно.Resources["ContentDialogMaxWidth"] = СлойКарточки.ПределШирины(TopLevel.GetTopLevel(this));
        окно.Resources["ContentDialogMaxHeight"] = СлойКарточки.ПределВысотыДиалога(TopLevel.GetTopLevel(this));
        окно.Styles.Add(ДискетаНаЗаписать());
        // The handler below and the check after the dialog closes both use this flag. The first
        // "Удалить…" click only arms it, and the second one lets the dialog close.
        var удаляемСпросили = false;
        // Delete is offered only when an existing record is being edited (it has a Guid) and its
        // kind is not being changed.
        if (ввод.Правимая is Guid && !ввод.СменаВида)
        {
            окно.SecondaryButtonText = "Удалить…";
            окно.Styles.Add(КорзинаНаУдалить());
            окно.SecondaryButtonClick += (_, событие) =>
            {
                // The second click returns at once without cancelling, so the dialog closes with
                // the Secondary result and deletion happens after ShowAsync.
                if (удаляемСпросили) return;
                удаляемСпросили = true;
                // The first click keeps the dialog open, relabels the button as the final
                // confirmation and asks the input to show its deletion question.
                событие.Cancel = true;
                окно.SecondaryButtonText = "Да, удалить насовсем";
                ввод.СпроситьОбУдалении();
            };
        }
        окно.PrimaryButtonClick += (_, событие) =>
        {
            var отметка = событие.GetDeferral();
            // The card stays open if the input still has a warning to show or if saving failed.
            // Only a clean save closes it with Primary.
            событие.Cancel = ввод.НадоПредупредить() || !ввод.Сохранить();
            отметка.Complete();
        };
        ШтамповкаКарточки.Подключить(окно, ввод);
        НоваяСтрокаПоEnter.ПодключитьКарточку(окно, ввод);
        ПеретаскиваниеКарточки.Подключить(окно);
        // A tree picker left open inside the card is closed together with the dialog.
        окно.Closing += (_, _) => ВыборВДереве.ЗакрытьРаскрытый();
        // The flag marks the card as open for exactly as long as the dialog is shown. It is reset
        // in finally, so it is also cleared if ShowAsync throws.
        _карточкаОткрыта = true;
        FAContentDialogResult результат;
        try { результат = await окно.ShowAsync(TopLevel.GetTopLevel(this)); }
        finally { _карточкаОткрыта = false; }
        // Deletion runs only when the dialog closed through Secondary after the confirmation was
        // armed. An edited record is the only one that has an id to delete.
        if (результат == FAContentDialogResult.Secondary && удаляемСпросили
            && ввод.Правимая is { } удаляемая)
        {
            await УдалитьИзКарточки(модель, удаляемая);
            ВернутьФокусЛенте();
            return;
        }
        if (результат != FAContentDialogResult.Primary)
        {
            // Cancel can still follow records that were already written in a row from this card.
            // If there are any, the list is reread and the last written record is selected.
            if (ввод.ЗаписаноПодряд > 0) модель.ПеречитатьИВыбрать(ввод.Записана);
            ВернутьФокусЛенте();
            return;
        }
        модель.ПеречитатьИВыбрать(ввод.Записана);
        // перерисовали всё, а график сам об этом не узнает: сроком мог уезжать второй платёж
        if (ввод is ВводПеревода { ДосрочноПрименено: true })
            модель.Кредиты.ПослеПересчёта();
        Подвести();
        ВернутьФокусЛенте();
        // новая трата: может быть, вы заплатили этим срок или напоминание из главного окна
        if (ввод is ВводРасхода && !ввод.ЭтоПравка && ввод.Записана is { } новая)
            await ПредложитьПродлитьСрок(модель, новая);
    }

    /// <summary>Новый расход записан — может он и есть та трата, которая этим сроком ждалась?</summary>
    private async Task ПредложитьПродлитьСрок(ГлавнаяМодель модель, Guid записьИд)
    {
        // Deadlines are collected inside a short-lived context, and the questions are asked only
        // after it is disposed. Each deadline is kept once, even if several split lines share its
        // article.
        List<(Guid ИдЗаписи, string Название, DateOnly Дата, bool Напоминание)> ждут;
        using (var база = модель.СоздатьКонтекст())
        {
            // When deadlines are switched off in settings, only payment reminders stay in the
            // list.
            var всеСроки = Настройки.Сроки.Включено(база);
            var служба = new СлужбаСроков(база);
            var запись = база.Операции.AsNoTracking().Include(о => о.Разбиение)
                .FirstOrDefault(о => о.Ид == записьИд);
            // An unconfirmed planned record, or one that no longer exists, offers nothing.
            if (запись is null || !запись.Подтверждена) return;
            // счёт записи безразличен: сроки ищутся по статьям
            ждут = запись.Разбиение.Select(р => р.СтатьяИд).Distinct()
                .SelectMany(с => служба.ЖдутПлатежа(с, запись.Дата))
                // сроки выключены — остаются только напоминания
                .Where(с => всеСроки || с.Вид == ВидСрока.ОплатаНапоминания)
                .GroupBy(с => с.Ид).Select(г => г.First())
                .Select(с =>
                {
                    // A deadline linked to a machine gets the machine's name in brackets. For
                    // example, "ОСАГО" with the machine "Авто" becomes "ОСАГО (Авто)".
                    var машина = с.МашинаИд is { } машинаИд ? база.Машины.AsNoTracking().FirstOrDefault(х => х.Ид == машинаИд) : null;
                    // The expense's own date becomes the payment date, and the last element tells
                    // a reminder apart from an ordinary deadline.
                    return (с.Ид, с.Название + (машина is null ? string.Empty : $" ({машина.Название})"),
                        запись.Дата, с.Вид == ВидСрока.ОплатаНапоминания);
                })
                .ToList();
        }
        // Questions come one after another, one dialog per waiting deadline.
        foreach (var (идСрока, название, дата, напоминание) in ждут)
        {
            if (напоминание)
            {
                // For a reminder the safe answer "Нет" is the default, unlike an ordinary
                // deadline.
                var вопрос = new FAContentDialog
                {
                    Title = $"Это оплата «{название}»?",
                    Content = new TextBlock { Text = "Расход записан статьёй напоминания о платеже. Отметить оплаченным — следующее напоминание встанет само.",
                        TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
                    PrimaryButtonText = "Отметить оплаченным", CloseButtonText = "Нет",
                    DefaultButton = FAContentDialogButton.Close,
                };
                if (await вопрос.ShowAsync() == FAContentDialogResult.Primary)
                {
                    // The marking is wrapped in an undo step and uses its own context. The
                    // calendar is reread after that context is disposed.
                    using (ЖурналОтмены.Начать("отметка платежа")) using (var база = модель.СоздатьКонтекст())
                        Пожаловаться(new СлужбаСроков(база).Отметить(идСрока, дата));
                    модель.Календарь.Перечитать();
                }
            }
            else
            {
                var вопрос = new FAContentDialog
                {
                    Title = $"Это оплата срока «{название}»?",
                    Content = new TextBlock { Text = "Расход записан статьёй, которой оплачивается этот срок. Отметить его продлённым — новый срок посчитается сам, его можно поправить.",
                        TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
                    PrimaryButtonText = "Отметить продлённым…", CloseButtonText = "Нет",
                    DefaultButton = FAContentDialogButton.Primary,
                };
                // Here the marking is handed to the deadlines section with a context factory, and
                // the deadlines list is reread through the callback.
                if (await вопрос.ShowAsync() == FAContentDialogResult.Primary)
                    await РазделСроков.Отметка(модель.СоздатьКонтекст, идСрока,
                        () => модель.Сроки.Перечитать());
            }
        }
    }

    /// <summary>Карточка закрылась — ввод фокуса возвращается раскладкой, его надо перебить.</summary>
    private void ВернутьФокусЛенте() => Dispatcher.UIThread.Post(ФокусНаВыбранное, DispatcherPriority.Background);

    private void Подтвердить(object? отправитель, RoutedEventArgs аргументы)
    {
        // Only a button whose Tag is a register row backed by an operation can confirm. The task
        // is started and not awaited.
        if (отправитель is not Button { Tag: СтрокаРеестра { ОперацияИд: not null } строка }) return;
        if (DataContext is ГлавнаяМодель модель) _ = ПодтвердитьСтроку(модель, строка);
    }

    /// <summary>Уголок составной записи: раскрыть или свернуть состав чека под строкой.</summary>
    private void ПереключитьСостав(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is Button { Tag: СтрокаРеестра { ОперацияИд: { } ид } } && DataContext is ГлавнаяМодель модель) модель.ПереключитьСостав(ид);
    }

    /// <summary>Пропустить срок выбранной плановой строки.</summary>
    private void ПропуститьВыбранную(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        // The selected row must allow skipping and must have an operation id. Otherwise nothing
        // happens.
        if (модель.Выбранная is not { МожноПропустить: true, ОперацияИд: { } ид }) return;
        var итог = ПропуститьСрок(модель, ид);
        if (!итог.Удалось) { Пожаловаться(итог); return; }
        Подвести();
    }

    /// <summary>Сдвигает правило, которое завело эту бумагу, на следующий срок.</summary>
    public static ИтогЗаписи ПропуститьСрок(ГлавнаяМодель модель, Guid ид)
    {
        // The undo step stays open until the method returns, so the rereads after the context
        // closes fall inside it too.
        using var отмена = ЖурналОтмены.Начать("пропуск срока");
        using (var база = модель.СоздатьКонтекст())
        {
            var служба = new СлужбаПовторений(база);
            // If no rule claims this record, the pattern fails and an objection on "ид" is
            // returned, and nothing is changed.
            if (служба.ЧьяЗапись(ид) is not (var правилоИд, var дата, _, _))
                return ИтогЗаписи.Плохо(new Возражение("ид", "Правила, которое завело эту запись, уже нет — запись можно просто удалить."));
            var итог = служба.Пропустить(правилоИд, дата);
            if (!итог.Удалось) return итог;
        }
        // The data is reread only after the skip is saved and the context disposed. No row is
        // reselected, because the skipped record may be gone.
        модель.ПеречитатьИВыбрать(null);
        // плановая бумага могла быть у какого-то из этих графиков — ему тоже пора перечитаться
        модель.Календарь.Перечитать();
        return ИтогЗаписи.Хорошо(ид);
    }

    private void ПодтвердитьВыбранную(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель) return;
        if (модель.Выбранная is { ОперацияИд: not null } строка) _ = ПодтвердитьСтроку(модель, строка);
    }

    /// <summary>Подтверждает плановую запись: спрашивает, провести ли её сегодняшним днём,
    /// и при надобности уточняет суммы.</summary>
    private async Task ПодтвердитьСтроку(ГлавнаяМодель модель, СтрокаРеестра строка)
    {
        // Both callers check ОперацияИд for null first, so Value is safe to read here.
        var идИсходной = строка.ОперацияИд!.Value;
        DateOnly дата;
        using (var база = модель.СоздатьКонтекст())
            дата = база.Операции.AsNoTracking()
                .Where(о => о.Ид == идИсходной).Select(о => о.Дата).FirstOrDefault();
        // A null answer means the question was cancelled. True means the record is posted with
        // today's date, and false means it keeps its own date.
        var наДату = await ПроведениеБудущей.Спросить(this, дата, строка.Статья);
        if (наДату is not { } сегодня) return;
        var наСегодня = сегодня ? (DateOnly?)DateOnly.FromDateTime(DateTime.Today) : null;
        // если сумма под вопросом — сперва спросим суммы, а потом только проведём;
        // если отмена — выходим молча
        if (!строка.СуммаПодВопросом)
        {
            // When the amount is not in doubt, confirmation happens in one call with the optional
            // new date.
            Пожаловаться(модель.Подтвердить(идИсходной, наСегодня));
            return;
        }
        IReadOnlyList<long>? суммы;
        // The amount dialog reads through its own context, which is disposed as soon as the answer
        // arrives. A null list means cancel.
        using (var б = модель.СоздатьКонтекст())
            суммы = await УточнениеСуммы.Спросить(б, идИсходной, строка.Статья);
        if (суммы is null) return;

        // Confirming with amounts and moving the date form one undo step and share one context.
        using var отмена = ЖурналОтмены.Начать("подтверждение");
        using var база2 = модель.СоздатьКонтекст();
        var итог = new СлужбаПовторений(база2).ПодтвердитьСуммами(идИсходной, суммы);
        // The date is moved only if confirmation with the amounts succeeded. The first failure is
        // the one reported.
        if (итог.Удалось && наСегодня is { } day)
            итог = new СлужбаОпераций(база2).ПеренестиДату(идИсходной, day);
        if (!итог.Удалось) { Пожаловаться(итог); return; }
        модель.ПеречитатьИВыбрать(идИсходной);
        модель.Справочник.Перечитать();
        Подвести();
    }

    private void ПереключитьДень(object? отправитель, RoutedEventArgs аргументы)
    {
        // Only day rows carry a day value, so other buttons are ignored.
        if (отправитель is not Button { Tag: СтрокаРеестра { День: { } день } }) return;
        if (DataContext is ГлавнаяМодель модель) модель.ПереключитьДень(день);
    }

    private void СтрокаВыбрана(object? отправитель, SelectionChangedEventArgs аргументы)
    {
        if (отправитель is not ListBox список) return;
        // In group-count mode the selection is multiple. Header rows are removed from it, and the
        // remaining rows are summed.
        if (DataContext is ГлавнаяМодель модель && модель.ГрупповойПодсчёт
            && список.SelectedItems is { } отмеченные)
        {
            // заголовки групп из выделения убираем
            foreach (var строка in отмеченные.OfType<СтрокаРеестра>().Where(с => с.Заголовок).ToList())
                отмеченные.Remove(строка);
            модель.ПосчитатьВыделенное(отмеченные.OfType<СтрокаРеестра>());
            return;
        }
        // With an ordinary single selection, anything other than a header is simply kept.
        if (список.SelectedItem is not СтрокаРеестра { Заголовок: true } заголовок) return;
        // на заголовке выбор не остаётся: у свёрнутой группы снимается, иначе уходит на следующую строку
        if (заголовок.Свёрнут) { список.SelectedIndex = -1; return; }
        // An expanded header passes the selection to the next row. For example, a header at index
        // 3 moves it to 4. If the header is the last item, the selection is cleared.
        var впредь = список.SelectedIndex + 1;
        список.SelectedIndex = впредь < список.ItemCount ? впредь : -1;
    }
}
