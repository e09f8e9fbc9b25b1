/*
 * Keeps recurring deadlines for household things, together with a journal of completion marks, in
 * one Entity Framework context. Создать and Изменить clean the input, check it with Проверить and
 * copy it onto the entity with Перенести. Отметить uses the static date helpers to move the due
 * date and the next mileage forward, and records a before/after mark that ОтменитьПоследнюю can
 * roll back. Car mileage is read from and written to СлужбаГаража, which is built over the same
 * context, so its unsaved journal writes are committed by this service's SaveChanges. Список and
 * Состояние turn stored cards into display positions with a tone, a text line and days left, and
 * ЖдутПлатежа picks the cards of an expense item that a payment is likely to cover.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.Data;

/// <summary>Сроки владения вещами: <b>что и когда</b> нужно снова — страховка, ОСАГО, штрафы, налоги, техосмотр, ТО по пробегу, загранпаспорт, поверка; <b>сколько пробега осталось</b> — для машины из журнала её пробега. Журнал отметок — каждое выполнение: когда, пробег, что было/стало.</summary>
public sealed class СлужбаСроков {
    /// <summary>
    /// Every method shares this context, and each changing method commits with a single
    /// SaveChanges, so related removals and additions are saved together.
    /// </summary>
    private readonly КонтекстБазы контекст;

    public const int КмЗаранее = 1000;

    public СлужбаСроков(КонтекстБазы база) {
        контекст = база;
    }

    public ИтогЗаписи Создать(ДанныеСрока данные) {
        // Runs before validation and copying, so the entity never receives an account id that is
        // absent from the database or belongs to a group.
        данные = БезУдалённогоСчёта(данные);
        // Passing null excludes no card from the duplicate-name check.
        ИтогЗаписи? откат = Проверить(данные, null);
        if (откат is not null) return откат;
        Срок срок = new Срок();
        Перенести(данные, срок);
        // The new card goes after all existing ones. With an empty table Max gives null thanks to
        // the nullable cast, so the first card gets 1.
        срок.Порядок = (контекст.Сроки.Max(с => (int?)с.Порядок) ?? 0) + 1;
        контекст.Сроки.Add(срок);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(срок.Ид);
    }

    public ИтогЗаписи Изменить(Guid ид, ДанныеСрока данные) {
        Срок? срок = контекст.Сроки.FirstOrDefault(с => с.Ид == ид);
        if (срок is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Срок не найден."));
        данные = БезУдалённогоСчёта(данные);
        // The card's own id is passed so that it does not clash with itself in the duplicate-name
        // check.
        ИтогЗаписи? откат = Проверить(данные, ид);
        if (откат is not null) return откат;
        Перенести(данные, срок);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Счёт может ссылаться на идентификатор, которого нет в этой базе: если такого счёта (не группы) нет — счёт сбрасываем.</summary>
    private ДанныеСрока БезУдалённогоСчёта(ДанныеСрока данные) {
        // Returns a copy made with with, leaving the caller's record as it was. An id that points
        // to a group counts as missing.
        if (данные.СчётИд is not null
            && !контекст.Счета.Any(x => x.Ид == данные.СчётИд && !x.ЭтоГруппа))
            return данные with { СчётИд = null };
        return данные;
    }

    /// <summary>
    /// Passing false takes the card back out of the archive. Archived cards are skipped by Список
    /// by default, by ЖдутПлатежа and by the duplicate-name check.
    /// </summary>
    public ИтогЗаписи Архивировать(Guid ид, bool вАрхив = true) {
        Срок? срок = контекст.Сроки.FirstOrDefault(с => с.Ид == ид);
        if (срок is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Срок не найден."));
        срок.Архивный = вАрхив;
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    public ИтогЗаписи Удалить(Guid ид) {
        Срок? срок = контекст.Сроки.FirstOrDefault(с => с.Ид == ид);
        if (срок is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Срок не найден."));
        // Marks are removed before the card, and both removals share one SaveChanges, so no mark
        // is left pointing at a deleted card.
        контекст.ОтметкиСроков.RemoveRange(контекст.ОтметкиСроков.Where(о => о.СрокИд == ид));
        контекст.Сроки.Remove(срок);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Следующая плановая дата срока <b>от</b> указанной (от даты уже сделанного — устойчиво к просроченности). Платёжная дата — на день месяца из карточки, позже указанной даты.</summary>
    public static DateOnly? СледующаяДата(Срок срок, DateOnly дата) {
        // A day step is checked first; Проверить rejects cards that set both a day step and a
        // month step.
        if (срок.КаждыеДней is > 0 and var днейПовтора)
            return дата.AddDays(днейПовтора);
        if (срок.КаждыеМесяцев is > 0 and var месяцев) {
            if (срок.Вид == ВидСрока.ПлатёжнаяДата) {
                // Counts from the stored due date, or from the given date when there is none,
                // always moves at least one step, and keeps stepping until the result passes the
                // given date; the 1200-step cap bounds the loop. Example: due 15.01.2024, monthly,
                // day 15, marked 20.03.2024 gives 15.02, then 15.03, then 15.04.2024, which is
                // returned.
                DateOnly следующая = ПоДнюМесяца(срок.ДействуетДо ?? дата, месяцев, срок.ДеньМесяца);
                for (int шаг = 0; шаг < 1200 && следующая <= дата; шаг++)
                    следующая = ПоДнюМесяца(следующая, месяцев, срок.ДеньМесяца);
                return следующая;
            }
            // A described deadline or a proxy keeps a stored end date that is not earlier than the
            // given date as its base, so marking early does not shorten the period. A subscription
            // always extends from its previous end, even one already past. Every other kind counts
            // from the given date.
            bool ручноеСледующее = срок.Вид == ВидСрока.Описанный || срок.Вид == ВидСрока.Доверенность;
            DateOnly элемент = срок.Вид == ВидСрока.Абонемент && срок.ДействуетДо is { } прежний
                ? прежний
                : (ручноеСледующее && срок.ДействуетДо is { } конец && конец >= дата ? конец : дата);
            // Example: a subscription ending 31.01.2024, monthly, marked 10.02 gets 29.02.2024.
            return ПлюсМесяцев(элемент, месяцев);
        }
        // With no repeat, Отметить clears ДействуетДо unless новыйДо is given.
        return null;
    }

    /// <summary>Плюс N месяцев; последний день месяца остаётся последним: 31.01 +1 = 29.02(2024), 30.04 +1 = 31.05.</summary>
    public static DateOnly ПлюсМесяцев(DateOnly дата, int месяцев) {
        // A next day that is the 1st marks the end of a month. Otherwise AddMonths keeps the day
        // and clamps it in a shorter month, e.g. 15.01 +1 = 15.02.
        DateOnly последний = дата.AddDays(1);
        return последний.Day == 1
            ? последний.AddMonths(месяцев).AddDays(-1)
            : дата.AddMonths(месяцев);
    }

    /// <summary>Календарный день срока платежа: месяц {дата} плюс N, на {день} число, обрезанное до длины месяца. День берём из карточки; если не указан — из даты.</summary>
    public static DateOnly ПоДнюМесяца(DateOnly дата, int месяцев, int? день) {
        // Shifting from the first of the month avoids clamping during the shift. Example:
        // 31.01.2024, +1, day 31 gives 29.02.2024; the next step from 29.02 with day 31 gives
        // 31.03, because the card's day is reused, not the clamped one.
        DateOnly месяц = new DateOnly(дата.Year, дата.Month, 1).AddMonths(месяцев);
        return new DateOnly(месяц.Year, месяц.Month,
            Math.Min(день ?? дата.Day, DateTime.DaysInMonth(месяц.Year, месяц.Month)));
    }

    /// <summary>Дата повтора от указанной: по дням или по месяцам; у платёжной даты — на день месяца из карточки.</summary>
    public static DateOnly? ПовторПосле(Срок срок, DateOnly дата) {
        // Takes exactly one step from the given date. It ignores the stored due date and never
        // loops, unlike СледующаяДата.
        if (срок.КаждыеДней is > 0 and var днейПовтора)
            return дата.AddDays(днейПовтора);
        if (срок.КаждыеМесяцев is > 0 and var месяцев)
            return срок.Вид == ВидСрока.ПлатёжнаяДата
                ? ПоДнюМесяца(дата, месяцев, срок.ДеньМесяца)
                : ПлюсМесяцев(дата, месяцев);
        return null;
    }

    public ИтогЗаписи Отложить(Guid ид, DateOnly дата) {
        Срок? срок = контекст.Сроки.FirstOrDefault(с => с.Ид == ид);
        if (срок is null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Срок не найден."));
        // Postponing to the due date itself cancels the postponement, so ОтложеноДо becomes null
        // instead of repeating ДействуетДо.
        срок.ОтложеноДо = дата == срок.ДействуетДо ? null : дата;
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Выполнение: сдвигает следующую дату и пробег и пишет отметку с состоянием «было → стало». Отметка задним числом (раньше последней) карточку не меняет. Пробег — из отметки, иначе из журнала машины; пробег отметки сверяется с более поздними записями журнала и вносится в журнал, если не меньше последней записи.</summary>
    public ИтогЗаписи Отметить(Guid срокИд, DateOnly дата, long? км = null, DateOnly? новыйДо = null, string? примечание = null) {
        Срок? срок = контекст.Сроки.FirstOrDefault(с => с.Ид == срокИд);
        if (срок is null) return ИтогЗаписи.Плохо(new Возражение(nameof(срокИд), "Срок не найден."));
        // All checks run before anything changes, so a refused mark leaves the card and both
        // journals untouched.
        if (км is < 0) return ИтогЗаписи.Плохо(new Возражение(nameof(км), "Пробег не может быть отрицательным."));
        if (новыйДо is { } новый && новый < дата)
            return ИтогЗаписи.Плохо(new Возражение(nameof(новыйДо), "Новый срок раньше дня отметки — проверьте дату."));
        // Only the earliest journal entry after the mark date is compared, and the mark may not
        // exceed it. Example: 45 000 km on 01.03 is refused when 44 000 km is recorded on 10.03.
        if (км is { } лист && срок.МашинаИд is { } препят) {
            ПробегМашины? позже = контекст.ПробегМашин.AsNoTracking()
                .Where(п => п.МашинаИд == препят && п.Дата > дата)
                .OrderBy(п => п.Дата).FirstOrDefault();
            if (позже is not null && позже.Км < лист)
                return ИтогЗаписи.Плохо(new Возражение(nameof(км),
                    $"Пробег {СлужбаСроков.Км(лист)} больше записанного позже ({СлужбаСроков.Км(позже.Км)} на {позже.Дата:dd.MM.yyyy}) — проверьте число или дату."));
        }
        // The before state is captured before the card moves; ОтменитьПоследнюю restores exactly
        // these two values.
        ОтметкаСрока запись = new ОтметкаСрока {
            СрокИд = срокИд, Дата = дата, Км = км, БылоДо = срок.ДействуетДо, БылоКм = срок.СледующийКм,
            Примечание = string.IsNullOrWhiteSpace(примечание) ? null : примечание.Trim(),
        };
        // Км отметки → в журнал пробега машины, если последняя запись на эту дату не больше отметки.
        void внестиВЖурнал() {
            // Writes only when the mark has mileage and the card belongs to a car. An equal value
            // is still written; only a larger last reading for that date blocks it. The entry is
            // saved by the SaveChanges that follows.
            if (км is not { } лист || срок.МашинаИд is not { } бай) return;
            СлужбаГаража гараж = new СлужбаГаража(контекст);
            ПробегМашины? последняя = гараж.ПоследнийПробег(бай, дата);
            if (последняя is not null && последняя.Км > лист) return;
            гараж.ЗаписатьПробегБезСохранения(бай, дата, лист);
        }
        // Queried before the new mark is added, so the new mark cannot be the one returned.
        ОтметкаСрока? поздняя = ПоследняяОтметка(срокИд);
        // Only a mark dated strictly earlier than the latest one is history: its before and after
        // are equal and the card is not moved. A mark on the same day as the latest still moves
        // the card.
        if (поздняя is not null && дата < поздняя.Дата) {
            запись.СталоДо = срок.ДействуетДо;
            запись.СталоКм = срок.СледующийКм;
            контекст.ОтметкиСроков.Add(запись);
            внестиВЖурнал();
            контекст.SaveChanges();
            return ИтогЗаписи.Хорошо(запись.Ид);
        }
        // An explicit новыйДо overrides the computed date.
        срок.ДействуетДо = новыйДо ?? СледующаяДата(срок, дата);
        срок.ОтложеноДо = null; // выполнил — отложка снята
        // The mileage used for the next step is the mark's own value, otherwise the car's latest
        // journal reading up to the mark date, otherwise none.
        long? текущий = км ?? (срок.МашинаИд is { } м ? new СлужбаГаража(контекст).ПоследнийПробег(м, дата)?.Км : null);
        // With a km step but no known mileage, СледующийКм keeps its old value. Example: step 10
        // 000 and mileage 52 300 give a next target of 62 300.
        if (срок.КаждыеКм is > 0 and var шаг) {
            if (текущий is { } тек)
                срок.СледующийКм = тек + шаг;
        }
        else if (срок.СледующийКм is not null)
            срок.СледующийКм = null; // повтора по пробегу нет — стержень снят
        запись.СталоДо = срок.ДействуетДо;
        запись.СталоКм = срок.СледующийКм;
        контекст.ОтметкиСроков.Add(запись);
        внестиВЖурнал();
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(запись.Ид);
    }

    /// <summary>Последняя отметка по дате, затем по времени создания.</summary>
    public ОтметкаСрока? ПоследняяОтметка(Guid срокИд) {
        // Ordered by mark date first; СозданоUtc only breaks ties between marks on the same date.
        return контекст.ОтметкиСроков.AsNoTracking().Where(о => о.СрокИд == срокИд)
            .OrderByDescending(о => о.Дата).ThenByDescending(о => о.СозданоUtc).FirstOrDefault();
    }

    /// <summary>Откат последней внесённой отметки срока: «ДЕЙСТВУЕТ ДО» и следующий пробег возвращаются к состоянию до неё, запись удаляется. Пробег в журнале машины не трогаем. Нет отметок — отменять нечего.</summary>
    public ИтогЗаписи ОтменитьПоследнюю(Guid срокИд) {
        Срок? срок = контекст.Сроки.FirstOrDefault(с => с.Ид == срокИд);
        if (срок is null) return ИтогЗаписи.Плохо(new Возражение(nameof(срокИд), "Срок не найден."));
        // Unlike ПоследняяОтметка, entry time comes first here, so the mark undone is the last one
        // entered, even if it is backdated.
        ОтметкаСрока? последняя = контекст.ОтметкиСроков.Where(о => о.СрокИд == срокИд)
            .OrderByDescending(о => о.СозданоUtc).ThenByDescending(о => о.Дата).FirstOrDefault();
        if (последняя is null) return ИтогЗаписи.Плохо(new Возражение(nameof(срокИд), "Отметок у этого срока нет — отменять нечего."));
        // Restores the stored before values as they are. The ОтложеноДо that the mark cleared is
        // not brought back.
        срок.ДействуетДо = последняя.БылоДо;
        срок.СледующийКм = последняя.БылоКм;
        контекст.ОтметкиСроков.Remove(последняя);
        контекст.SaveChanges();
        return ИтогЗаписи.Хорошо(срокИд);
    }

    public IReadOnlyList<ОтметкаСрока> История(Guid срокИд) {
        // Uses the same order as ПоследняяОтметка, so the first element is the mark that method
        // returns.
        return контекст.ОтметкиСроков.AsNoTracking().Where(о => о.СрокИд == срокИд)
            .OrderByDescending(о => о.Дата).ThenByDescending(о => о.СозданоUtc).ToList();
    }

    /// <summary>Сроки с положением: пробег и скорость пробега — из журнала каждой машины. Порядок: очередь, дни до срока, порядок карточки.</summary>
    public IReadOnlyList<ПоложениеСрока> Список(DateOnly сегодня, bool сАрхивными = false) {
        // The car, pet and person are loaded for the display name that Состояние picks.
        List<Срок> сроки = контекст.Сроки.AsNoTracking()
            .Include(с => с.Машина).Include(с => с.Питомец).Include(с => с.Человек)
            .Where(с => сАрхивными || !с.Архивный).ToList();
        СлужбаГаража гараж = new СлужбаГаража(контекст);
        // Mileage and speed are looked up once per distinct car, not once per card, with today as
        // the cut-off.
        Dictionary<Guid, long?> пробег = сроки.Where(с => с.МашинаИд is not null).Select(с => с.МашинаИд!.Value).Distinct()
            .ToDictionary(м => м, м => (long?)гараж.ПоследнийПробег(м, сегодня)?.Км);
        Dictionary<Guid, СкоростьПробега?> скорость = сроки.Where(с => с.МашинаИд is not null).Select(с => с.МашинаИд!.Value).Distinct()
            .ToDictionary(м => м, м => гараж.Скорость(м, сегодня));
        // The indexer always finds its key, because the dictionary keys come from these same
        // cards. Cards with no days left sort after all dated ones via int.MaxValue.
        return сроки.Select(с => Состояние(с, сегодня,
                с.МашинаИд is { } м ? пробег[м] : null, с.МашинаИд is { } м0 ? скорость.GetValueOrDefault(м0) : null))
            .OrderBy(п => п.Очередь).ThenBy(п => п.ДнейДоСрока ?? int.MaxValue).ThenBy(п => п.Срок.Порядок).ToList();
    }

    public static ПоложениеСрока Состояние(Срок срок, DateOnly сегодня, long? пробегСейчас, СкоростьПробега? скорость = null) {
        // Subtracting DayNumber values gives whole days: positive when ahead, zero for today,
        // negative when overdue.
        int? днейПоДате = срок.ДействуетДо is { } до ? до.DayNumber - сегодня.DayNumber : null;
        // Needs both a target and a current reading. Example: target 60 000 and reading 59 200
        // give 800.
        long? ккмОсталось = срок.СледующийКм is { } план && пробегСейчас is { } сейчас ? план - сейчас : null;
        // A date is forecast from mileage only while the target is still ahead and a speed is
        // known.
        DateOnly? кдатаПоПробегу = ккмОсталось is > 0 && срок.СледующийКм is { } план2 ? скорость?.Когда(план2) : null;
        int? днейПоПробегу = кдатаПоПробегу is { } дп ? дп.DayNumber - сегодня.DayNumber : null;
        // The tone is Нет when there is neither a date nor km left, Пора when either has run out,
        // and Скоро within ЗаДней by date or by forecast or at 1 000 km or less; otherwise it is
        // Спокойно. Missing measures never trigger, because comparisons with null are false.
        ТонСрока тон = днейПоДате is null && ккмОсталось is null ? ТонСрока.Нет
            : днейПоДате is <= 0 || ккмОсталось is <= 0 ? ТонСрока.Пора
            : днейПоДате <= срок.ЗаДней || ккмОсталось is <= 1000 || днейПоПробегу is { } дпр && дпр <= срок.ЗаДней ? ТонСрока.Скоро
            : ТонСрока.Спокойно;
        List<string> части = [];
        // A forecast date on or before today means the average pace says the target should already
        // be reached, so the text asks for fresh mileage.
        if (ккмОсталось is { } осталось)
            части.Add(осталось <= 0 ? осталось == 0 ? "пробег подошёл" : "пробег превышен на " + Км(-осталось)
                : "через " + Км(осталось) + (кдатаПоПробегу is { } когда
                    ? (когда > сегодня ? $", примерно к {когда:dd.MM.yyyy}"
                        : " — по среднему пробегу уже должен подойти, впишите свежий пробег")
                    : ""));
        else if (срок.СледующийКм is { } коЗаписи)
            части.Add("на " + Км(коЗаписи)); // стержень есть, но пробег машины не записан — честно
        if (днейПоДате is { } д) {
            string дата = срок.ДействуетДо!.Value.ToString("dd.MM.yyyy");
            части.Add(д > 0 ? $"до {дата}, через {Дни(д)}" : д == 0 ? $"сегодня, {дата}" : $"прошёл {дата}, {Дни(-д)} назад");
        }
        // The « или … — что раньше» joiner is used only when both km left and days are known; a
        // bare km target shown next to a date is joined with « · ». When there is nothing to show,
        // a repeating card is told it needs a date.
        string строка = части.Count > 0
            ? string.Join(ккмОсталось is not null && днейПоДате is not null ? " или " : " · ", части) + (ккмОсталось is not null && днейПоДате is not null ? " — что раньше" : "")
            : срок.КаждыеМесяцев is not null || срок.КаждыеДней is not null || срок.КаждыеКм is not null
                ? "дата не указана — впишите её в карточке, иначе срок не напомнит"
                : "срок не указан";
        // ДнейДоСрока takes the nearer of the date and the mileage forecast, e.g. 40 days by date
        // and 25 by forecast give 25; if only one is known, that one is used. The name falls back
        // from car to pet to person.
        return new ПоложениеСрока(срок, срок.Машина?.Название ?? срок.Питомец?.Название ?? срок.Человек?.Название, днейПоДате, ккмОсталось, тон, строка, кдатаПоПробегу) { ДнейДоСрока = днейПоДате is { } дд ? (днейПоПробегу is { } дпп ? Math.Min(дд, дпп) : дд) : днейПоПробегу };
    }

    /// <summary>Сроки статьи, которые ждут платежа к указанной дате: платёжная дата — не дальше ЗаДней (от 7 до 14 дней) и без отметки в неделю вокруг даты платежа; прочие сроки — не дальше ЗаДней, но не меньше 31 дня; без даты — все, кроме платёжных.</summary>
    public IReadOnlyList<Срок> ЖдутПлатежа(Guid статьяИд, DateOnly датаПлатежа) {
        // свежая отметка по сроку в неделю вокруг даты платежа = платёж по нему уже был
        HashSet<Guid> недавно = контекст.ОтметкиСроков.AsNoTracking()
            .Where(о => о.Дата >= датаПлатежа.AddDays(-7) && о.Дата <= датаПлатежа.AddDays(7))
            .Select(о => о.СрокИд).ToHashSet();
        // The filter runs in memory because it uses the set of recent marks and Math calls. Only
        // payment-date cards consult the ±7-day set. Overdue cards always pass, since their
        // difference is negative. Example: for a payment date, ЗаДней 3 gives a 7-day window and
        // ЗаДней 30 gives 14; another card with ЗаДней 10 uses 31.
        return контекст.Сроки.AsNoTracking()
            .Where(с => !с.Архивный && с.СтатьяИд == статьяИд)
            .AsEnumerable() // дальше — в памяти
            .Where(с => с.ДействуетДо is { } срок
                ? с.Вид == ВидСрока.ПлатёжнаяДата
                    ? !недавно.Contains(с.Ид) && срок.DayNumber - датаПлатежа.DayNumber <= Math.Min(Math.Max(с.ЗаДней, 7), 14)
                    : срок.DayNumber - датаПлатежа.DayNumber <= Math.Max(с.ЗаДней, 31)
                : с.Вид != ВидСрока.ПлатёжнаяДата)
            .ToList();
    }

    /// <summary>
    /// Example: 1 gives «1 день», 3 gives «3 дня», 11 gives «11 дней», 21 gives «21 день».
    /// </summary>
    public static string Дни(int дней) => $"{дней} {Склонить(дней, "день", "дня", "дней")}";
    /// <summary>
    /// Groups thousands by the Russian culture, e.g. 62300 becomes «62 300 км».
    /// </summary>
    public static string Км(long км) => км.ToString("N0", CultureInfo.GetCultureInfo("ru-RU")) + " км";
    private static string Склонить(long число, string один, string два, string пять) {
        // Abs makes negative counts decline like positive ones. Numbers ending in 11 to 14 take
        // the «пять» form whatever their last digit.
        long э = Math.Abs(число) % 100;
        return э is >= 11 and <= 14
            ? пять
            : (э % 10) switch { 1 => один, 2 or 3 or 4 => два, _ => пять };
    }

    /// <summary>
    /// Returns null when the data passes; otherwise it returns the first rule that fails, in the
    /// order below, as one objection. кроме is the card being edited, which the duplicate check
    /// skips.
    /// </summary>
    private ИтогЗаписи? Проверить(ДанныеСрока д, Guid? кроме) {
        string имя = д.Название.Trim();
        // Checked on the trimmed name, so a name made only of spaces is refused.
        if (имя.Length == 0) return ИтогЗаписи.Плохо(new Возражение(nameof(д.Название), "Назовите срок: «ОСАГО», «Загранпаспорт», «ТО»."));
        if (д.КаждыеМесяцев is < 1 or > 120) return ИтогЗаписи.Плохо(new Возражение(nameof(д.КаждыеМесяцев), "Повтор — от 1 до 120 месяцев (или пусто, если срок разовый)."));
        if (д.КаждыеДней is < 1 or > 365) return ИтогЗаписи.Плохо(new Возражение(nameof(д.КаждыеДней), "Повтор — от 1 до 365 дней (или пусто, если срок разовый)."));
        if (д.КаждыеДней is not null && д.КаждыеМесяцев is not null) return ИтогЗаписи.Плохо(new Возражение(nameof(д.КаждыеДней), "Повтор — или в днях, или в месяцах: оставьте одно."));
        // At most one owner is allowed (car, pet or family member), and none is also allowed.
        int привязок = new[] { д.МашинаИд, д.ПитомецИд, д.ЧеловекИд }.Count(х => х is not null);
        if (привязок > 1) return ИтогЗаписи.Плохо(new Возражение(nameof(д.ПитомецИд), "Срок — машины, питомца или человека семьи: выберите одно."));
        if (д.ЧеловекИд is { } чел && !контекст.ЛюдиСемьи.Any(x => x.Ид == чел)) return ИтогЗаписи.Плохо(new Возражение(nameof(д.ЧеловекИд), "Человек семьи не найден."));
        if (д.ПитомецИд is { } пит && !контекст.Питомцы.Any(x => x.Ид == пит)) return ИтогЗаписи.Плохо(new Возражение(nameof(д.ПитомецИд), "Питомец не найден."));
        if (д.КаждыеКм is not null && д.КаждыеКм is < 100 or > 1000000) return ИтогЗаписи.Плохо(new Возражение(nameof(д.КаждыеКм), "Повтор по пробегу — от 100 до 1 000 000 км (или пусто)."));
        // Either km field needs a car; Перенести also drops both without one.
        if ((д.КаждыеКм is not null || д.СледующийКм is not null) && д.МашинаИд is null) return ИтогЗаписи.Плохо(new Возражение(nameof(д.МашинаИд), "Пробег бывает только у машины — выберите её или уберите километры."));
        if (д.ЗаДней is < 0 or > 365) return ИтогЗаписи.Плохо(new Возражение(nameof(д.ЗаДней), "Напоминать — от 0 до 365 дней заранее."));
        // машина должна быть в этой базе
        if (д.МашинаИд is { } м && !контекст.Машины.Any(x => x.Ид == м)) return ИтогЗаписи.Плохо(new Возражение(nameof(д.МашинаИд), "Машина не найдена."));
        if (д.Сумма is < 0) return ИтогЗаписи.Плохо(new Возражение(nameof(д.Сумма), "Сумма не может быть меньше нуля."));
        // A duplicate is a non-archived card with the same trimmed name and the same owner. Cards
        // with no owner clash with each other too.
        if (контекст.Сроки.Any(с => !с.Архивный && с.Ид != кроме && с.Название == имя && с.МашинаИд == д.МашинаИд && с.ПитомецИд == д.ПитомецИд && с.ЧеловекИд == д.ЧеловекИд))
            return ИтогЗаписи.Плохо(new Возражение(nameof(д.Название),
                д.Вид == ВидСрока.ПлатёжнаяДата
                    ? $"Напоминание или срок «{имя}» уже есть — назовите иначе: «{имя} — квартира», «{имя} (дача)»."
                    : $"Срок «{имя}» уже есть — назовите иначе или поправьте тот."));
        return null;
    }

    private static void Перенести(ДанныеСрока д, Срок с) {
        // день месяца хранится только у платёжной даты с повтором по месяцам; у остальных сброшен
        if (!(д.Вид == ВидСрока.ПлатёжнаяДата && д.КаждыеМесяцев is > 0 && д.КаждыеДней is null)) с.ДеньМесяца = null;
        else if (с.ДействуетДо != д.ДействуетДо || с.ДеньМесяца is null) с.ДеньМесяца = д.ДействуетДо?.Day; // сменили дату платежа или дня ещё нет — день берём из новой даты
        if (с.ДействуетДо != д.ДействуетДо) с.ОтложеноДо = null; // сменили СРОК вручную — прежняя отложка неуместна
        с.Название = д.Название.Trim(); с.Вид = д.Вид; с.ДействуетДо = д.ДействуетДо;
        с.КаждыеМесяцев = д.КаждыеМесяцев; с.КаждыеДней = д.КаждыеДней;
        с.МашинаИд = д.МашинаИд; с.ПитомецИд = д.ПитомецИд; с.ЧеловекИд = д.ЧеловекИд;
        с.КаждыеКм = д.МашинаИд is not null ? д.КаждыеКм : null; // без машины пробега нет — пробег и шаг снимаем
        с.СледующийКм = д.МашинаИд is not null ? д.СледующийКм : null;
        // A zero sum is stored as no sum.
        с.ЗаДней = д.ЗаДней; с.СтатьяИд = д.СтатьяИд; с.Сумма = д.Сумма is > 0 ? д.Сумма : null; с.СчётИд = д.СчётИд;
        с.Примечание = string.IsNullOrWhiteSpace(д.Примечание) ? null : д.Примечание.Trim();
    }
}
