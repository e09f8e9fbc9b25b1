using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Та часть службы счетов, что относится к настройкам отдельного счёта: кредитка
/// (счёт с лимитом), ставка по вкладу, портфель «Прочие», вне итогов, вклад,
/// единица учёта, порядок в группе, проекты.
/// </summary>
public sealed partial class СлужбаСчетов
{
    /// <summary>Оформляет счёт как кредитку: лимит и, если есть, день платежа.</summary>
    /// <param name="лимит">Кредитный лимит (копейки); null — снять признак кредитки.</param>
    /// <param name="какВБанке">Остаток — долг: плюсом доступный лимит, а не «нет денег».</param>
    public ИтогЗаписи ОформитьКредитку(Guid ид, long? лимит, int? деньПлатежа, bool какВБанке = false)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));
        // Groups are rejected even when the limit is null, that is, when only clearing.
        if (счёт.ЭтоГруппа)
            return ИтогЗаписи.Плохо(new Возражение("ид", "У группы не бывает кредитного лимита."));
        // Null passes, because null means removing the credit card flag.
        if (лимит is <= 0) return ИтогЗаписи.Плохо(new Возражение("лимит", "Лимит должен быть больше нуля."));
        // Capped at 28 so the day exists in every month, including February.
        if (деньПлатежа is < 1 or > 28)
            return ИтогЗаписи.Плохо(new Возражение("деньПлатежа",
                "День платежа — число месяца от 1 до 28: он должен быть в каждом месяце."));

        счёт.КредитныйЛимит = лимит;
        // The payment day is dropped whenever the limit is removed, even if one was passed.
        счёт.ДеньПлатежа = лимит.HasValue ? деньПлатежа : null;
        // Без лимита «долг» смысла не имеет — снимаем вместе с признаком.
        счёт.ОстатокКакВБанке = лимит.HasValue && какВБанке;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Вычитать кредитный лимит из начального остатка кредитки.
    /// </summary>
    public ИтогЗаписи ВычестьЛимитИзНачального(Guid ид)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));
        if (счёт.КредитныйЛимит is not { } лимит)
            return ИтогЗаписи.Плохо(new Возражение("ид", "У счёта нет кредитного лимита — вычитать нечего."));
        if (НачальныйОстаток(ид) is not { } начальный)
            return ИтогЗаписи.Плохо(new Возражение("ид", "У счёта нет начального остатка — лимит в нём не сидит."));
        var (руб, дата) = начальный;

        // Worked example: an initial balance of 3000 with a limit of 10000 becomes -7000, keeping
        // the original date.
        return ПоставитьНачальныйОстаток(ид, руб - лимит, дата);
    }

    /// <summary>Оформляет счёт как с банковской ставкой — сами начисления доводит <see cref="Повторения.СлужбаПовторений"/>.</summary>
    /// <param name="ставкаСотых">Ставка, сотые доли процента: 7 % — 700. null снимает признак.</param>
    /// <param name="разВМесяцев">0 — каждый день, 1–12 — реже; по умолчанию ежемесячно.</param>
    /// <param name="день">День при редком начислении: 1–31 либо null — последний день месяца.</param>
    /// <param name="счётНачисленияИд">Счёт для процентов; null — остаются на этом же счёте.</param>
    /// <param name="статьяНачисленияИд">Доходная статья; null — статья по умолчанию.</param>
    public ИтогЗаписи ОформитьСтавку(Guid ид, int? ставкаСотых, int? разВМесяцев, int? день,
        Guid? счётНачисленияИд, Guid? статьяНачисленияИд)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));
        if (счёт.ЭтоГруппа)
            return ИтогЗаписи.Плохо(new Возражение("ид", "У группы не бывает ставки: проценты приходят на конкретный счёт."));
        if (ставкаСотых is <= 0)
            return ИтогЗаписи.Плохо(new Возражение("ставкаСотых", "Ставка должна быть больше нуля."));
        // 10000 hundredths equals 100 %.
        if (ставкаСотых is > 10000)
            return ИтогЗаписи.Плохо(new Возражение("ставкаСотых",
                "Ставка больше 100 % годовых — проверьте, не лишняя ли цифра."));
        if (разВМесяцев is < -1 or > 12)
            return ИтогЗаписи.Плохо(new Возражение("разВМесяцев", "Начисляют каждый день или раз в 1–12 месяцев."));
        if (день is < 0 or > 31)
            return ИтогЗаписи.Плохо(new Возражение("день",
                "День начисления — число месяца от 1 до 31 или «последний день»."));

        // Сам себе процент не перечисляют: это оформлялось бы кругом.
        if (счётНачисленияИд == ид) счётНачисленияИд = null;
        if (счётНачисленияИд is { } куда)
        {
            // A group id is reported as not found, because groups cannot receive interest.
            var целевой = dbContext.Счета.FirstOrDefault(с => с.Ид == куда && !с.ЭтоГруппа);
            if (целевой == null) return ИтогЗаписи.Плохо(new Возражение("счётНачисленияИд", "Счёт для процентов не найден."));
            if (целевой.ЕдиницаИд != счёт.ЕдиницаИд)
                return ИтогЗаписи.Плохо(new Возражение("счётНачисленияИд",
                    $"Проценты считаются в валюте этого счёта, а «{целевой.Название}» — в другой. " +
                    "Выберите счёт в той же валюте."));
        }

        // Null skips the check. A given id must exist and be of income type.
        if (статьяНачисленияИд is { } ст && !dbContext.Статьи.Any(с => с.Ид == ст && с.Тип == ТипСтатьи.Доход))
            return ИтогЗаписи.Плохо(new Возражение("статьяНачисленияИд", "Статья для процентов должна быть доходной."));

        var прежние = (счёт.СтавкаСотых, счёт.НачислятьРазВМесяцев, счёт.ДеньНачисления,
            счёт.СчётНачисленияИд, счёт.СтатьяНачисленияИд);
        счёт.СтавкаСотых = ставкаСотых;
        // Без ставки остальное теряет смысл — снимаем вместе с ней.
        счёт.НачислятьРазВМесяцев = ставкаСотых is null ? null : разВМесяцев ?? 1;
        // An omitted day is stored as 0, which the range check above also accepts.
        счёт.ДеньНачисления = ставкаСотых is null ? null : день ?? 0;
        счёт.СчётНачисленияИд = ставкаСотых is null ? null : счётНачисленияИд;
        счёт.СтатьяНачисленияИд = ставкаСотых is null ? null : статьяНачисленияИд;

        // This no-op shortcut covers only removing a rate that was already absent. Setting a rate
        // always saves and runs ДовестиСтавку, even when nothing changed.
        if (ставкаСотых is null && прежние == (счёт.СтавкаСотых, счёт.НачислятьРазВМесяцев, счёт.ДеньНачисления,
                счёт.СчётНачисленияИд, счёт.СтатьяНачисленияИд))
            return ИтогЗаписи.Хорошо(ид);

        // Saved before the catch-up step, so the new settings stay stored even if ДовестиСтавку
        // throws.
        dbContext.SaveChanges();
        new Повторения.СлужбаПовторений(dbContext)
            .ДовестиСтавку(ид, DateOnly.FromDateTime(DateTime.Today));
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Ставит счёт вида «Вложение» на портфель «Прочие» либо снимает с него.</summary>
    public ИтогЗаписи ОформитьПортфель(Guid ид, bool портфель)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));
        // Only setting the flag is checked, so clearing works on any account.
        if (портфель && (счёт.ЭтоГруппа || счёт.Вид != ВидСчёта.Вложение))
            return ИтогЗаписи.Плохо(new Возражение("портфель",
                "Портфелем бывает только счёт вида «Вложение»."));

        if (счёт.Портфель == портфель) return ИтогЗаписи.Хорошо(ид);
        счёт.Портфель = портфель;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Ставит счёт вне итогов или возвращает в них. Чужие деньги на глаза не попадают.</summary>
    public ИтогЗаписи ОтметитьВнеИтогов(Guid ид, bool вне)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));
        if (вне && счёт.ЭтоГруппа)
            return ИтогЗаписи.Плохо(new Возражение("вне", "Вне итогов бывает счёт, а не группа."));
        // An account already in the totals returns success before the shared-fund check.
        if (счёт.ВнеИтогов == вне) return ИтогЗаписи.Хорошо(ид);

        // Счёт живой общей кассы — чужие деньги, они всегда вне итогов при любом
        // флаге. Препятствие показываем явно, чтобы не выглядело, что переключалка глючит.
        if (!вне && dbContext.КассыКлассов
                .Where(к => к.СчётИд == ид && !к.Архивная)
                .Select(к => к.Название).FirstOrDefault() is { } каса)
            return ИтогЗаписи.Плохо(new Возражение("вне",
                $"«{счёт.Название}» — счёт общей кассы «{каса}»: деньги в ней не ваши, " +
                "он всегда вне итогов."));

        счёт.ВнеИтогов = вне;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Оформляет счёт как вклад: банк и срок действия.</summary>
    /// <param name="банк">Название банка; null или пусто — снять.</param>
    /// <param name="окончание">Срок действия; null — бессрочный вклад.</param>
    public ИтогЗаписи ОформитьВклад(Guid ид, string? банк, DateOnly? окончание)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));
        // Cleaned first, so whitespace-only counts as removal and the length is measured after
        // trimming.
        банк = Почистить(банк);
        // A group may still have both values cleared.
        if (счёт.ЭтоГруппа && (банк != null || окончание != null))
            return ИтогЗаписи.Плохо(new Возражение("банк", "Банк и срок бывают у счёта, а не у группы."));
        if (банк is { Length: > 100 })
            return ИтогЗаписи.Плохо(new Возражение("банк", "Название банка — не длиннее 100 знаков."));
        if (счёт.Банк == банк && счёт.ДатаОкончания == окончание) return ИтогЗаписи.Хорошо(ид);

        счёт.Банк = банк;
        счёт.ДатаОкончания = окончание;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Whitespace-only becomes null; anything else is trimmed.
    /// </summary>
    private static string? Почистить(string? значение) =>
        string.IsNullOrWhiteSpace(значение) ? null : значение.Trim();

    /// <summary>Меняет единицу учёта. Только на счёте без операций.</summary>
    /// <remarks>
    /// Чтобы старые операции не остались в новой единице с прежней суммой, их
    /// пришлось бы переизмерять, а это выдумывание курса. Поэтому — отказ, счёт
    /// убирают в архив и заводят новый.
    /// </remarks>
    public ИтогЗаписи СменитьЕдиницу(Guid ид, Guid единицаИд)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));

        // An unknown unit is reported before the entries check.
        if (!dbContext.Единицы.Any(е => е.Ид == единицаИд))
            return ИтогЗаписи.Плохо(new Возражение("единицаИд", "Единица учёта не найдена."));

        // Even a single entry blocks the change.
        if (dbContext.Движения.Any(д => д.СчётИд == ид))
            return ИтогЗаписи.Плохо(new Возражение("единицаИд",
                "По счёту уже есть операции. Единицу учёта менять нельзя: суммы потеряют смысл. " +
                "Правильный путь — убрать этот счёт в архив и завести новый в нужной валюте: " +
                "история останется честной, а архивный счёт нигде не мешается."));

        счёт.ЕдиницаИд = единицаИд;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Переносит счёт в другую группу (или на верхний уровень — передайте
    /// новыйРодительИд = null) и ставит его после указанного соседа. Если
    /// соседа не назвать — в начало группы. Переставляет компактно, поэтому
    /// порядок соседей тоже не «протискивается» на одинаковые номера.
    /// </summary>
    public ИтогЗаписи Переместить(Guid ид, Guid? новыйРодительИд, Guid? послеИд)
    {
        // Rejected before Перенести, so a self-reference never reaches the move.
        if (послеИд == ид)
            return ИтогЗаписи.Плохо(new Возражение("послеИд", "Счёт не может стоять сам за собой."));

        var ошибка = Перенести(ид, новыйРодительИд); // проверяет существование и совместимость планов
        if (!ошибка.Удалось) return ошибка;

        // Ties in Порядок fall back to creation time, the same order used everywhere below.
        var соседи = dbContext.Счета.Where(с => с.РодительИд == новыйРодительИд)
            .OrderBy(с => с.Порядок).ThenBy(с => с.СозданоUtc).ToList();
        // Expects the account among the siblings after the move; First throws otherwise.
        var наш = соседи.First(с => с.Ид == ид);
        соседи.Remove(наш);
        // FindIndex gives -1 when послеИд is not in this group, so the account lands at position
        // 0, the start of the group.
        var куда = послеИд is { } п ? соседи.FindIndex(с => с.Ид == п) + 1 : 0;
        соседи.Insert(Math.Clamp(куда, 0, соседи.Count), наш);
        // Compact renumbering: for example, orders 0, 5, 5, 9 become 0, 1, 2, 3.
        for (var i = 0; i < соседи.Count; i++) соседи[i].Порядок = i;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>
    /// Раскладывает счета по алфавиту — в каждой группе и на верхнем уровне
    /// отдельно.
    /// </summary>
    /// <returns>На скольких списках порядок действительно сменился.</returns>
    public int ПоАлфавиту()
    {
        var переложено = 0;
        // Loads all accounts; the null key is the top level.
        foreach (var группа in dbContext.Счета.ToList().GroupBy(с => с.РодительИд))
        {
            // Captures the old order before renumbering, so the comparison below sees the real
            // change.
            var было = группа.OrderBy(с => с.Порядок).ThenBy(с => с.СозданоUtc).Select(с => с.Ид).ToList();
            // Case-insensitive and culture-dependent. Names that compare equal keep the order in
            // which they were loaded.
            var стало = группа.OrderBy(с => с.Название, StringComparer.CurrentCultureIgnoreCase).ToList();
            for (var i = 0; i < стало.Count; i++) стало[i].Порядок = i;
            // Counts lists whose order changed, not how many accounts moved.
            if (!было.SequenceEqual(стало.Select(с => с.Ид))) переложено++;
        }
        // One save covers every group.
        dbContext.SaveChanges();
        return переложено;
    }

    /// <summary>Двигает счёт на одну строку вверх (-1) или вниз (+1) внутри своей группы.</summary>
    public ИтогЗаписи Сдвинуть(Guid ид, int направление)
    {
        if (направление is not (-1 or 1))
            return ИтогЗаписи.Плохо(new Возражение("направление", "Сдвиг бывает только на одну строку вверх или вниз."));
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));

        var соседи = dbContext.Счета.Where(с => с.РодительИд == счёт.РодительИд)
            .OrderBy(с => с.Порядок).ThenBy(с => с.СозданоUtc).ToList();
        var на = соседи.FindIndex(с => с.Ид == ид);
        var другой = на + направление;
        // Moving the first row up or the last row down fails.
        if (другой < 0 || другой >= соседи.Count)
            return ИтогЗаписи.Плохо(new Возражение("направление", "Дальше двигать некуда."));

        // Renumbering 0..n-1 before the swap matters when neighbours share a Порядок: if both rows
        // held 3, swapping would leave both at 3 and nothing would move.
        for (var i = 0; i < соседи.Count; i++) соседи[i].Порядок = i;
        var a = соседи[на]; var b = соседи[другой];
        (a.Порядок, b.Порядок) = (b.Порядок, a.Порядок);
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Назначает счёту проект — чтобы его расходы и доходы свести в себестоимость и выручку.</summary>
    /// <remarks>
    /// Проект бывает только у вложений и имущества. У группы проекта нет вовсе.
    /// </remarks>
    public ИтогЗаписи НазначитьПроект(Guid ид, Guid? проектИд)
    {
        var счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
        if (счёт == null) return ИтогЗаписи.Плохо(new Возражение("ид", "Счёт не найден."));
        // Null clears the project for any account, including a group, without the kind check.
        if (проектИд is { } п)
        {
            if (счёт.ЭтоГруппа || счёт.Вид is not (ВидСчёта.Вложение or ВидСчёта.Имущество))
                return ИтогЗаписи.Плохо(new Возражение("проектИд",
                    "Проект назначается вещи или вложению — счёту, у которого есть свои расходы и доходы."));
            if (!dbContext.Проекты.Any(пр => пр.Ид == п))
                return ИтогЗаписи.Плохо(new Возражение("проектИд", "Проект не найден."));
        }

        счёт.ПроектИд = проектИд;
        dbContext.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }
}
