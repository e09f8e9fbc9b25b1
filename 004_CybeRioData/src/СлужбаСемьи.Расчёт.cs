/*
 * Computes the payment state of a family activity and parses, formats and expands its free-text
 * weekly schedule. Расчёт sums money recorded against the activity's project, counts marked visits
 * plus unmarked scheduled days that have already passed (from Сами), and turns them into remaining
 * sessions, debt or a this-month flag depending on the payment mode. РазобратьРасписание yields at
 * most one (weekday, optional time) entry per day. ПоРасписанию expands that into dates, Сами
 * filters them, and Закрепить records them as visits, so once saved those days move from the
 * scheduled count into the marked facts.
 */
using System.Text.RegularExpressions;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаСемьи
{
    /// <summary>Расчёт занятия: стоимость, посещения, долг и остаток по способу оплаты.</summary>
    public РасчётЗанятия Расчёт(Guid занятиеИд, DateOnly сегодня)
    {
        // First throws if the activity id does not exist.
        ЗанятиеСемьи з = dbContext.ЗанятияСемьи.AsNoTracking()
            .First(з => з.Ид == занятиеИд);
        // With no project the list is empty, and every cost query below gets an empty project
        // list.
        List<Guid> проекты = з.ПроектИд is { } дело ? [дело] : [];
        // Start of a window of 365 or 366 days that ends today inclusive.
        DateOnly год = сегодня.AddYears(-1).AddDays(1);
        // The role decides whether money is read as income (pupil) or as spending (anyone else).
        bool ученик = РольЧеловека(з.ЧеловекИд) == РольВСемье.Ученик;
        // Внесено за дни: ученику — доход по проекту занятия, своему — траты по нему.
        long CalculateCost(DateOnly с, DateOnly по) => ученик
            ? ТратыПроектов.Получено(dbContext, проекты, с, по)
            : ТратыПроектов.ПоСтатьям(dbContext, проекты, с, по).Sum(т => т.Сумма);

        // DateOnly.MinValue as the start takes everything recorded up to today.
        long всего = CalculateCost(DateOnly.MinValue, сегодня);
        long заГод = CalculateCost(год, сегодня);
        var факты = dbContext.ПосещенияСемьи.AsNoTracking()
            .Where(о => о.ЗанятиеИд == занятиеИд)
            .Select(о => new { о.Дата, о.Был })
            .ToList();
        // Days already marked, present or absent, are excluded, so the scheduled count never
        // double-counts a marked date.
        List<DateOnly> сами = Сами(з, факты.Select(о => о.Дата).ToHashSet(), сегодня,
            Сейчас(сегодня));
        // заплачено counts visits that happened, marked or by schedule; долг counts only days
        // marked as missed.
        int заплачено = факты.Count(о => о.Был) + сами.Count,
            долг = факты.Count(о => !о.Был),
            былоЗаГод = факты.Count(о => о.Был && о.Дата >= год) + сами.Count(д => д >= год);

        int? остаток = null;
        long задолженность = 0;
        bool? платёжСегодня = null;
        switch (з.Оплата)
        {
            case ОплатаЗанятия.ЗаКаждое:
                if (з.Цена > 0)
                {
                    // Per-session pricing: for example всего 5000, Цена 1000, 3 visits gives 2000
                    // left, so остаток 2; with 6 visits it is -1000, so задолженность 1000. Missed
                    // days cost nothing here.
                    long остаётся = всего - заплачено * з.Цена;
                    if (остаётся >= 0) остаток = (int)(остаётся / з.Цена);
                    else задолженность = -остаётся;
                }
                break;
            case ОплатаЗанятия.Абонемент:
                if (з.Цена > 0)
                {
                    // A null, zero or negative pack size is treated as 1, which keeps the
                    // divisions below from dividing by zero.
                    int абонемент = Math.Max(1, з.ЗанятийВАбонементе ?? 1);
                    // Sessions bought minus sessions used, with missed days using up the pack.
                    // Example: Цена 4000 for 8, всего 6000 buys 6000*8/4000 = 12; 9 visits plus 1
                    // miss leaves 2. Integer division drops part-paid sessions.
                    long покрыто = всего * абонемент / з.Цена - (заплачено + долг);
                    // When short, the debt is the missing sessions times the per-session price: -2
                    // with Цена 4000 for 8 gives 2*4000/8 = 1000, rounded away from zero when it
                    // is not whole.
                    if (покрыто >= 0) остаток = (int)покрыто;
                    else задолженность = (long)Math.Round(-покрыто * (decimal)з.Цена / абонемент,
                        MidpointRounding.AwayFromZero);
                }
                break;
            case ОплатаЗанятия.ПоМесяцам:
                if (з.Цена > 0)
                {
                    // Monthly mode only checks whether payments from the first of this month to
                    // today reach the price; остаток and задолженность stay at null and 0.
                    DateOnly месяц = new(сегодня.Year, сегодня.Month, 1);
                    long внесено = CalculateCost(месяц, сегодня);
                    платёжСегодня = внесено >= з.Цена;
                }
                break;
        }
        return new РасчётЗанятия(всего, заплачено, долг, заГод, былоЗаГод,
            остаток, задолженность, платёжСегодня);
    }

    /// <summary>Статья очередного назначения семьи — по смыслу затраты и роли.</summary>
    private Guid? СтатьяПоСмыслу(string название, РольВСемье роль)
    {
        // Pupils always get the income article, whatever the name says.
        if (роль == РольВСемье.Ученик) return СтатьяДоходаУчеников();
        // The fragment match is case-insensitive and on substrings, so any name containing one of
        // them chooses СтатьяВрачей.
        if (роль == РольВСемье.Родитель)
            return СтатьяРодителей(new[] { "врач", "массаж", "анализ", "процедур" }
                .Any(с => название.Contains(с, StringComparison.OrdinalIgnoreCase))
                ? СтатьяВрачей : СтатьяСиделки);
        // Every role other than pupil and parent lands here.
        return СтатьяДетей(название.Contains("репетит", StringComparison.OrdinalIgnoreCase)
            ? СтатьяРепетиторов : СтатьяСекций);
    }

    /// <summary>
    /// The nullable projection makes a missing person give null, and GetValueOrDefault turns that
    /// into the enum's default value.
    /// </summary>
    private РольВСемье РольЧеловека(Guid ид) => dbContext.ЛюдиСемьи.AsNoTracking()
        .Where(ч => ч.Ид == ид).Select(ч => (РольВСемье?)ч.Роль).FirstOrDefault().GetValueOrDefault();

    /// <summary>Дни недели одного слова расписания; <see langword="null"/> — не день.</summary>
    private static DayOfWeek[]? ДниПоСлову(string с)
    {
        // Expects lower-case text with ё already replaced, as РазобратьРасписание supplies. A word
        // matches either as an exact two-letter form or by prefix, so inflected forms also match.
        if (с == "пн" || с.StartsWith("понедельн", StringComparison.Ordinal)) return [DayOfWeek.Monday];
        if (с == "вт" || с.StartsWith("вторн", StringComparison.Ordinal)) return [DayOfWeek.Tuesday];
        if (с == "ср" || с.StartsWith("сред", StringComparison.Ordinal)) return [DayOfWeek.Wednesday];
        if (с == "чт" || с.StartsWith("четверг", StringComparison.Ordinal)) return [DayOfWeek.Thursday];
        if (с == "пт" || с.StartsWith("пятниц", StringComparison.Ordinal)) return [DayOfWeek.Friday];
        if (с == "сб" || с.StartsWith("суббот", StringComparison.Ordinal)) return [DayOfWeek.Saturday];
        if (с == "вс" || с.StartsWith("воскресен", StringComparison.Ordinal)) return [DayOfWeek.Sunday];
        if (с.StartsWith("будн", StringComparison.Ordinal))
            return [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
                DayOfWeek.Friday];
        if (с.StartsWith("выходн", StringComparison.Ordinal))
            return [DayOfWeek.Saturday, DayOfWeek.Sunday];
        return null;
    }

    /// <summary>Разбор живого текста расписания — "вт, чт 16:00", "вт 16:00, чт 17:30",
    /// "пн-пт 9:00".</summary>
    /// <param name="беда">Готовая по-русски причина, если не сложилось.</param>
    public static IReadOnlyList<(DayOfWeek День, TimeOnly? Время)>? РазобратьРасписание(
        string текст, out string? беда)
    {
        // беда stays null on success and is set just before each null return.
        беда = null;
        List<(DayOfWeek День, TimeOnly? Время)> итог = [];
        List<DayOfWeek> ждут = [];
        // а carries ждут and итог into TryAddTimes, which is what lets a time apply to the days
        // collected so far.
        var а = new ParseState { ждут = ждут, итог = итог };
        ПрежнееСлово прежнее = ПрежнееСлово.Иное;
        DayOfWeek? прежнийДень = null;
        bool диапазон = false, диапазонВремени = false;
        foreach (System.Text.RegularExpressions.Match xx in СловаРасписания.Matches(
            (текст ?? "").ToLowerInvariant().Replace('ё', 'е')))
        {
            string х = xx.Value;
            // A token starting with a digit is a time.
            if (char.IsDigit(х[0]))
            {
                // The second time of a time range is skipped: only the start time is kept.
                if (диапазонВремени)
                {
                    диапазонВремени = false;
                    прежнее = ПрежнееСлово.Время;
                    continue;
                }
                int часы;
                int минуты = 0;
                // Times with a separator are split into hours and minutes; a bare number is read
                // as whole hours with zero minutes.
                if (х.Length >= 4 && (х.Contains(':') || х.Contains('.') || х.Contains('-')))
                {
                    string[] ч = х.Split(':', '.', '-');
                    if (!int.TryParse(ч[0], out часы) || !int.TryParse(ч[1], out минуты))
                    {
                        беда = $"Время «{х}» — часы и минуты: «16:00».";
                        return null;
                    }
                }
                else if (!int.TryParse(х, out часы) || ждут.Count == 0)
                {
                    беда = $"Число «{х}» — непонятно. Расписание — дни недели и время: "
                        + "«вт, чт 16:00», «пн-пт 9:00» или «пн 17:00, ср 18:30».";
                    return null;
                }
                if (!TryAddTimes(часы, минуты, х, out беда, ref а)) return null;
                прежнее = ПрежнееСлово.Время;
                continue;
            }
            // A dash after a day opens a day range, after a time it opens a time range, and
            // anywhere else it is ignored.
            if (х == "-" || х == "–" || х == "—") { if (прежнее == ПрежнееСлово.День) диапазон = true; else if (прежнее == ПрежнееСлово.Время) диапазонВремени = true; continue; }
            DayOfWeek[]? дни = ДниПоСлову(х);
            if (дни is null)
            {
                // "по" only forms a range right after a day; "до" always marks the next time as a
                // range end.
                if (х == "по" && прежнее == ПрежнееСлово.День) { диапазон = true; continue; }
                if (х == "до") { диапазонВремени = true; continue; }
                if (Связки.Contains(х)) { прежнее = ПрежнееСлово.Иное; continue; }
                беда = $"«{х}» — не день недели. Расписание — дни недели и время: "
                    + "«вт, чт 16:00», «пн-пт 9:00» или «пн 17:00, ср 18:30».";
                return null;
            }
            // Fills the days strictly between the two ends, wrapping past Sunday: for "пн-пт" it
            // adds Tuesday to Thursday, and for "пт-пн" Saturday and Sunday. A multi-day word as
            // the end does no filling.
            if (диапазон && прежнийДень is { } с)
            {
                if (дни.Length == 1)
                    for (DayOfWeek д = (DayOfWeek)(((int)с + 1) % 7); д != дни[0]; д = (DayOfWeek)(((int)д + 1) % 7))
                        ждут.Add(д);
            }
            ждут.AddRange(дни);
            // A range cannot start from a multi-day word such as weekdays.
            прежнийДень = дни.Length == 1 ? дни[0] : null;
            диапазон = false;
            диапазонВремени = false;
            прежнее = ПрежнееСлово.День;
        }

        // Days still waiting when the text ends get no time.
        итог.AddRange(ждут.Select(д => ((DayOfWeek)д, (TimeOnly?)null)));

        if (итог.Count == 0)
        {
            беда = "Расписание — дни недели и время: «вт, чт 16:00», «пн-пт 9:00» "
                + "или «пн 17:00, ср 18:30».";
            return null;
        }

        // Identical pairs collapse, but one day with two different times, or with and without a
        // time, is rejected.
        List<(DayOfWeek День, TimeOnly? Время)> итог2 = итог.Distinct().ToList();
        if (итог2.GroupBy(х => х.Item1).FirstOrDefault(г => г.Count() > 1) is { } двое)
        {
            беда = $"Два занятия в один день ({Коротко[(int)двое.Key]}) — заведите второе занятие: "
                + "отметка у занятия одна на день.";
            return null;
        }
        // Sorts Monday first: (int + 6) % 7 maps Monday to 0 and Sunday to 6.
        return итог2.OrderBy(х => ((int)х.Item1 + 6) % 7).ThenBy(х => х.Время).ToList();
    }

    /// <summary>
    /// Returns the parser's reason, or a fixed message when the reason is null.
    /// </summary>
    private static string РазобратьРасписаниеБеда(string текст) =>
        РазобратьРасписание(текст, out string? беда) is null
            ? (беда ?? "Расписание не разобралось.") : (беда ?? "Расписание не разобралось.");

    /// <summary>Расписание словами: «вт, чт 16:00» при общем времени или раздельно при разных
    /// временах.</summary>
    public static string РасписаниеСловами(
        IReadOnlyList<(DayOfWeek День, TimeOnly? Время)> дни)
    {
        // One shared time, including all entries having none, gives the compact form. An empty
        // list falls to the per-day branch and yields an empty string.
        List<TimeOnly?> времена = [.. дни.Select(д => д.Время).Distinct()];
        if (времена.Count == 1)
        {
            string ссОбщим = string.Join(", ", дни.Select(д => Коротко[(int)д.День]));
            return ссОбщим + (времена[0] is { } в ? $" в {в:HH:mm}" : "");
        }
        return string.Join(", ",
            дни.Select(д => Коротко[(int)д.День] + (д.Время is { } в ? $" {в:HH:mm}" : "")));
    }

    /// <summary>Назначенные Расписанием дни диапазона; пусто у неразобранного расписания
    /// и у пустого диапазона.</summary>
    public static IReadOnlyList<(DateOnly Дата, TimeOnly? Время)> ПоРасписанию(
        string расписание, DateOnly с, DateOnly по)
    {
        IReadOnlyList<(DayOfWeek День, TimeOnly? Время)>? дни =
            string.IsNullOrWhiteSpace(расписание) ? null
            : РазобратьРасписание(расписание, out _);
        // A blank or unparsable schedule and a reversed range both give an empty list.
        if (дни is null || по < с) return [];
        List<(DateOnly, TimeOnly?)> итог = [];
        for (DateOnly д = с; д <= по; д = д.AddDays(1))
        {
            List<TimeOnly?> времена = [.. дни.Where(х => х.День == д.DayOfWeek).Select(х => х.Время)];
            // Min of nullable times skips nulls and returns null only if every time is null.
            if (времена.Count > 0) итог.Add((д, времена.Min()));
        }
        return итог;
    }

    /// <summary>Время, до которого сегодняшние занятия считаются состоявшимися; для другого
    /// дня — конец суток.</summary>
    private static TimeOnly Сейчас(DateOnly сегодня) => сегодня == DateOnly.FromDateTime(DateTime.Today)
        ? TimeOnly.FromDateTime(DateTime.Now)
        : TimeOnly.MaxValue;

    /// <summary>Посещения по Расписанию: прошедшие дни без отметки, которые идут как
    /// состоявшиеся. Их записывает <see cref="Закрепить"/>.</summary>
    private List<DateOnly> Сами(ЗанятиеСемьи з, IReadOnlySet<DateOnly> отмечено, DateOnly сегодня,
        TimeOnly сейчас) => з.Закрыто || з.РасписаниеС is not { } с0
        || string.IsNullOrWhiteSpace(з.Расписание)
        || dbContext.ЛюдиСемьи.AsNoTracking()
            .Where(ч => ч.Ид == з.ЧеловекИд)
            .Select(ч => ч.Архивный)
            .FirstOrDefault()
        ? []
        : [.. ПоРасписанию(з.Расписание, с0, сегодня)
            .Where(д => !отмечено.Contains(д.Дата) && (д.Дата < сегодня
                || д.Время is null || д.Время <= сейчас))
            .Select(д => д.Дата)];

    /// <summary>Записывает прошедшие дни по Расписанию без отметки как посещения
    /// с пометкой <see cref="ПометкаСами"/>.</summary>
    internal void Закрепить(ЗанятиеСемьи з, DateOnly по)
    {
        // Same preconditions as in Сами, checked first so the dates query is skipped.
        if (string.IsNullOrWhiteSpace(з.Расписание) || з.РасписаниеС is null) return;
        // All marked dates, absences included, so no day that already has a mark gets a second
        // record.
        HashSet<DateOnly> отмечено = [.. dbContext.ПосещенияСемьи
            .Where(п => п.ЗанятиеИд == з.Ид)
            .Select(п => п.Дата)];
        // Only adds to the context; nothing is stored until the caller saves the changes.
        foreach (DateOnly д in Сами(з, отмечено, по, Сейчас(по)))
            dbContext.ПосещенияСемьи.Add(new ПосещениеСемьи
            {
                ЗанятиеИд = з.Ид,
                Дата = д,
                Был = true,
                Примечание = ПометкаСами,
            });
    }
}
