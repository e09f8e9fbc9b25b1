/*
 * Builds read-only monthly summaries from month-indexed long series: one total, one per unit, one
 * per meaning, and one for the unallocated amount. Месяц scores the total first and derives a
 * noise threshold from it. It then scores, reclassifies and filters each unit, and scores each
 * meaning. Календарь scores every month of a single series. Only the last index of the history
 * counts as the month in progress.
 */
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

public sealed record ПогодаМесяца(
    int Год, int Месяц, bool Идёт, int МесяцевИстории,
    ОценкаМесяца Всего,
    IReadOnlyList<ПогодаСтатьи> Статьи,
    IReadOnlyList<ПогодаСмысла> Смыслы)
{
    /// меньше года истории
    public bool МалоИстории => МесяцевИстории < 12;
}

public sealed record КлеткаПогоды(int Год, int Месяц, long Факт, double Отклонение, ВидПогоды Вид);

/// картина за историей — только для чтения
public sealed class КартаПогоды
{
    private readonly Dictionary<Guid, long[]> _ряды;
    private readonly long[] _всего;
    private readonly Dictionary<Guid, long[]> _смыслы;
    private readonly long[] _неразнесено;
    private readonly Dictionary<Guid, Dictionary<int, int>> _дни;
    private readonly IReadOnlyList<Смысл> _списокСмыслов;

    internal КартаПогоды(
        DateOnly сегодня, int первыйГод, int первыйМесяц, int месяцев,
        IReadOnlyList<ЕдиницаПогоды> единицы,
        Dictionary<Guid, long[]> ряды, long[] всего,
        Dictionary<Guid, long[]> смыслы, long[] неразнесено,
        Dictionary<Guid, Dictionary<int, int>> дни,
        IReadOnlyList<Смысл> списокСмыслов)
    {
        Сегодня = сегодня;
        ПервыйГод = первыйГод; ПервыйМесяц = первыйМесяц; Месяцев = месяцев;
        Единицы = единицы;
        _ряды = ряды; _всего = всего;
        _смыслы = смыслы; _неразнесено = неразнесено;
        _дни = дни; _списокСмыслов = списокСмыслов;
    }

    public DateOnly Сегодня { get; }
    public int ПервыйГод { get; }
    public int ПервыйМесяц { get; }
    public int Месяцев { get; }
    public IReadOnlyList<ЕдиницаПогоды> Единицы { get; }

    /// <summary>
    /// Zero-based offset from the first month; it can be negative or past Месяцев. For example,
    /// with first month 2023/11, 2024/2 gives 12 + (2 − 11) = 3.
    /// </summary>
    public int Индекс(int год, int месяц) => (год - ПервыйГод) * 12 + (месяц - ПервыйМесяц);
    public (int Год, int Месяц) МесяцПо(int индекс)
    {
        // Inverse of Индекс: with 2023/11 and index 3, 24276 + 10 + 3 = 24289, which gives year
        // 2024 and month 1 + 1 = 2.
        int м = ПервыйГод * 12 + ПервыйМесяц - 1 + индекс;
        return (м / 12, м % 12 + 1);
    }

    public IReadOnlyList<long> Ряд(Guid? ид = null)
    {
        if (ид is { } и)
        {
            if (_ряды.TryGetValue(и, out var р)) return р;
            // Unit ids are looked up before meaning ids; an unknown id yields an all-zero series
            // of length Месяцев.
            return _смыслы.TryGetValue(и, out var с) ? с : new long[Месяцев];
        }
        return _всего;
    }

    private bool Идёт(int индекс) => индекс == Месяцев - 1;

    public ПогодаМесяца Месяц(int год, int месяц)
    {
        int t = Индекс(год, месяц);
        // Outside the history, returns an empty result with the history length clamped to zero.
        if (Месяцев == 0 || t < 0 || t >= Месяцев)
            return new ПогодаМесяца(год, месяц, false, Math.Max(0, t), ОценкаМесяца.МалоИстории(0), [], []);
        bool идёт = Идёт(t);
        var всего = ОжиданиеРяда.Оценить(_всего, t, идёт);
        // Amounts below 0.3% of the larger of the expected and actual total, and at least 1, count
        // as noise; expected 50000 and actual 40000 give 150.
        long порог = Math.Max(1, (long)(Math.Max(всего.Ожидание, всего.Факт) * 0.003));

        var статьи = new List<ПогодаСтатьи>();
        foreach (var ед in Единицы)
        {
            // Every unit in Единицы must have a series here, or the indexer throws.
            var ряд = _ряды[ед.Ид];
            var оценка = ОжиданиеРяда.Оценить(ряд, t, идёт, порог);
            int с = Math.Max(0, t - 12);
            // Takes up to the 12 months before t, keeping only positive amounts.
            var история = Enumerable.Range(с, t - с).Select(i => ряд[i]).Where(x => x > 0).ToList();
            bool ровная = t >= 12 && история.Count >= 10 && Ровная(история);
            var обычный = ОбычныйДень(ед.Ид, t);
            int впервые0 = Array.FindIndex(ряд, x => x > 0);

            // A unit whose first positive month is within two months of t counts as new, but only
            // once a year of history exists. Otherwise, a steady unit with nothing this month and
            // an expectation of at least max(threshold, level/3) counts as not yet due while the
            // month runs and today is no more than 3 days past its usual day. Otherwise it counts
            // as unchecked.
            if (ряд[t] > 0 && впервые0 >= 0 && впервые0 >= t - 2 && t >= 12)
                оценка = оценка with { Вид = ВидПогоды.Новое };
            else if (ровная && ряд[t] <= 0 && оценка.Ожидание >= Math.Max(порог, оценка.Уровень / 3))
                оценка = оценка with { Вид = идёт && (обычный is not { } дд || Сегодня.Day <= дд + 3) ? ВидПогоды.НетРасчёта : ВидПогоды.НеПроверен };

            // Drops units with no amount that are either skipped or expected below the threshold.
            if (оценка.Вид == ВидПогоды.Пропуск && ряд[t] == 0) continue;
            if (ряд[t] == 0 && оценка.Ожидание < порог && оценка.Вид != ВидПогоды.Пропуск) continue;

            статьи.Add(new ПогодаСтатьи(ед, оценка, Последние(ряд, t), обычный, ровная));
        }

        var смыслы = new List<ПогодаСмысла>();
        foreach (var см in _списокСмыслов)
            if (_смыслы.TryGetValue(см.Ид, out var ряд))
                смыслы.Add(new ПогодаСмысла(см.Ид, см.Название, см.Цвет, ОжиданиеРяда.Оценить(ряд, t, идёт)));
        // The unallocated bucket, with a null id, appears only if some month is non-zero.
        if (_неразнесено.Any(x => x != 0))
            смыслы.Add(new ПогодаСмысла(null, "не разнесено", null,
                ОжиданиеРяда.Оценить(_неразнесено, t, идёт)));

        return new ПогодаМесяца(год, месяц, идёт, t, всего, статьи, смыслы);
    }

    /// клетки для календаря: ряд целиком, старейший первый; единица null — сумма
    public IReadOnlyList<КлеткаПогоды> Календарь(Guid? единица = null)
    {
        var ряд = Ряд(единица);
        var клетки = new List<КлеткаПогоды>(Месяцев);
        for (int т = 0; т < Месяцев; т++)
        {
            var (год, месяц) = МесяцПо(т);
            var о = ОжиданиеРяда.Оценить(ряд, т, Идёт(т));
            клетки.Add(new КлеткаПогоды(год, месяц, о.Факт, о.Отклонение, о.Вид));
        }
        return клетки;
    }

    // --- помощники ---

    private static bool Ровная(List<long> суммы)
    {
        double сред = суммы.Average();
        double ско = Math.Sqrt(суммы.Sum(x => (x - сред) * (x - сред)) / суммы.Count);
        // Steady means the coefficient of variation is below 0.35: a mean of 100 with a deviation
        // of 30 gives 0.3.
        return сред > 0 && ско / сред < 0.35;
    }

    private static IReadOnlyList<long> Последние(long[] ряд, int t)
    {
        // Returns 13 values for months t−12 through t, padding months before the history with
        // zeros.
        var р = new long[13];
        for (int к = 0; к < 13; к++)
        {
            int п = t - 12 + к;
            р[к] = п >= 0 ? ряд[п] : 0;
        }
        return р;
    }

    private int? ОбычныйДень(Guid единица, int t)
    {
        if (!_дни.TryGetValue(единица, out var дни)) return null;
        // Keys are month indices; takes the median day over the 12 months before t, using the
        // upper middle for even counts.
        var последние = дни.Where(д => д.Key >= t - 12 && д.Key < t).Select(д => д.Value).OrderBy(д => д).ToList();
        return последние.Count == 0 ? null : последние[последние.Count / 2];
    }
}
