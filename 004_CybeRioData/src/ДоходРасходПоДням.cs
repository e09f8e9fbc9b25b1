using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>Сводка доходов и расходов по дням — снимок, собранный при загрузке.</summary>
/// <remarks>
/// Суммы хранятся по дням в рублях; наружу выдаются в виде знакового миноритарного <c>long</c> (копейки,
/// <see cref="Деньги.ДоМинорной(decimal)"/>): <see cref="Расход(System.DateOnly, System.DateOnly)"/>,
/// <see cref="Доход(System.DateOnly, System.DateOnly)"/>. Числа записей остаются целыми счётчиками (<c>int</c>).
/// </remarks>
public sealed class ДоходРасходПоДням
{
    /// <summary>Сводка за день — внутри снимка; наружу выдаются только суммы, без привязки к записям.</summary>
    internal sealed class День
    {
        public decimal Доход;
        public decimal Расход;

        // Id записей, из которых сложен итог дня; наружу — только числа.
        public readonly HashSet<Guid> Доходы = new();
        /// <summary>
        /// A HashSet counts a repeated id once, so the record counts are per distinct id.
        /// </summary>
        public readonly HashSet<Guid> Расходы = new();
    }

    /// <summary>
    /// The dictionary holds only days that have data. A missing date adds nothing to a sum.
    /// </summary>
    private readonly Dictionary<DateOnly, День> _дни;

    internal ДоходРасходПоДням(DateOnly с, DateOnly по, Dictionary<DateOnly, День> дни, int безКурса,
        int неУчитываетсяЗаписей, decimal неУчитываетсяДохода, decimal неУчитываетсяРасхода)
    {
        С = с;
        По = по;
        _дни = дни;
        ЗаписейБезКурса = безКурса;
        НеУчитываетсяЗаписей = неУчитываетсяЗаписей;
        // В миноритарный long (копейки).
        НеУчитываетсяДохода = Деньги.ДоМинорной(неУчитываетсяДохода);
        НеУчитываетсяРасхода = Деньги.ДоМинорной(неУчитываетсяРасхода);
    }

    /// <summary>Начало покрытия — как его запросили.</summary>
    public DateOnly С { get; }

    /// <summary>Конец покрытия (включительно).</summary>
    public DateOnly По { get; }

    /// <summary>Сколько записей было пропущено из-за отсутствия курса.</summary>
    public int ЗаписейБезКурса { get; }

    /// <summary>Сколько записей не вошло в расход/доход дней.</summary>
    public int НеУчитываетсяЗаписей { get; }

    /// <summary>Доход (копейки) записей, не вошедших в сводку.</summary>
    public long НеУчитываетсяДохода { get; }

    /// <summary>Расход (копейки) записей, не вошедших в сводку.</summary>
    public long НеУчитываетсяРасхода { get; }

    /// <summary>
    /// Сумма расходов (копейки) за период <c>[с, по]</c> включительно, учтённых в сводке.
    /// </summary>
    /// <remarks>
    /// Запрос вне покрытия — ноль.
    /// </remarks>
    public long Расход(DateOnly с, DateOnly по) => Деньги.ДоМинорной(В(с, по).Sum(д => д.Расход));

    /// <summary>
    /// Сумма доходов (копейки) за период <c>[с, по]</c> включительно, учтённых в сводке.
    /// </summary>
    public long Доход(DateOnly с, DateOnly по) => Деньги.ДоМинорной(В(с, по).Sum(д => д.Доход));

    /// <summary>Расход (копейки) за один день <paramref name="день"/> — как <see cref="Расход(DateOnly, DateOnly)"/>, но за день.</summary>
    public long РасходЗа(DateOnly день) => Расход(день, день);

    /// <summary>Доход (копейки) за один день <paramref name="день"/> — как <see cref="Доход(DateOnly, DateOnly)"/>, но за день.</summary>
    public long ДоходЗа(DateOnly день) => Доход(день, день);

    /// <summary>Сколько расходных записей, учтённых в сводке, за период <c>[с, по]</c> включительно.</summary>
    public int ЗаписейРасхода(DateOnly с, DateOnly по) => В(с, по).Sum(д => д.Расходы.Count);

    /// <summary>Сколько доходных записей, учтённых в сводке, за период <c>[с, по]</c> включительно.</summary>
    public int ЗаписейДохода(DateOnly с, DateOnly по) => В(с, по).Sum(д => д.Доходы.Count);

    private IEnumerable<День> В(DateOnly с, DateOnly по)
    {
        // A reversed range or an empty snapshot yields no days, so the sums and counts are zero.
        if (по < с || _дни.Count == 0)
        {
            yield break;
        }

        // Range length as long, e.g. 1–3 March gives 3 days. When it is no more than the stored
        // day count, each date is probed; otherwise the whole dictionary is scanned. Either way
        // the work is bounded by the smaller of the two.
        if ((long)по.DayNumber - с.DayNumber + 1 <= _дни.Count)
        {
            // Диапазон не длиннее числа записанных дней — проход по датам диапазона; иначе — обход всех записанных дней.
            for (DateOnly д = с; ; д = д.AddDays(1))
            {
                if (_дни.TryGetValue(д, out var день)) yield return день;
                // The check comes after the probe so that the end date по is included. It also
                // ends the loop before AddDays steps past по, so по = DateOnly.MaxValue does not
                // throw.
                if (д >= по) yield break;
            }
        }

        foreach (var (д, день) in _дни)
        {
            // Both ends are inclusive, matching the date-probe branch.
            if (д >= с && д <= по) yield return день;
        }
    }
}
