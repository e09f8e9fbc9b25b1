namespace CybeRio.Data;

/// <summary>
/// Every month number here is a zero-based list index. The deepest-shortfall properties return the
/// earliest month when months tie. The sums over Месяцы give 0 for an empty year.
/// </summary>
public sealed record ПримеркаГода(
    IReadOnlyList<МесяцПримерки> Месяцы,
    IReadOnlyList<CybeRio.Data.ИтогПримерки> Итоги,
    IReadOnlyList<long?> ДеньгиКакЕсть,
    IReadOnlyList<long?> ДеньгиСПримеркой,
    long ПлатежиПоКредитам,
    IReadOnlyList<long?> ОсталосьКакЕсть,
    IReadOnlyList<long?> ОсталосьСПримеркой)
{
    /// <summary>Есть ли итоги примерки.</summary>
    public bool Есть => Итоги.Count > 0;

    /// <summary>Сумма остатков по всем месяцам.</summary>
    public long Осталось => Месяцы.Sum(m => m.Осталось);

    /// <summary>Сумма капитала по всем месяцам.</summary>
    public long Капитал => Месяцы.Sum(m => m.Капитал);

    /// <summary>
    /// Месяц ножниц, по примерке: номер первого месяца, в котором
    /// остаток уходит в минус.
    /// </summary>
    public int? Ножницы => Первый(ОсталосьСПримеркой);

    /// <summary>То же без примерки.</summary>
    public int? НожницыКакЕсть => Первый(ОсталосьКакЕсть);

    /// <summary>Сколько месяцев остаток по примерке в минусе.</summary>
    public int МесяцевВМинус => ОсталосьСПримеркой.Count(о => о < 0);

    /// <summary>Месяц с самым глубоким минусом остатка по примерке.</summary>
    public int? ТеснееВсего =>
        ОсталосьСПримеркой.Select((о, i) => (о, i))
            .Where(п => п.о < 0).OrderBy(п => п.о).ThenBy(п => п.i)
            .Select(п => (int?)п.i).FirstOrDefault();

    /// <summary>Первый месяц в минус с примеркой.</summary>
    public int? ПервыйМинус => Первый(ДеньгиСПримеркой);

    /// <summary>Первый месяц в минус без примерки.</summary>
    public int? ПервыйМинусКакЕсть => Первый(ДеньгиКакЕсть);

    /// <summary>Месяц с самым глубоким минусом денег по примерке.</summary>
    public int? Меньше =>
        ДеньгиСПримеркой.Select((д, i) => (д, i))
            .Where(п => п.д < 0).OrderBy(п => п.д).ThenBy(п => п.i)
            .Select(п => (int?)п.i).FirstOrDefault();

    /// <summary>
    /// Returns the zero-based index of the first negative entry, so the first month is 0, not 1. A
    /// null entry is skipped, because null &lt; 0 is false in C#. An empty or all-null list gives
    /// null. For [5, null, -3, -7] the result is 2.
    /// </summary>
    private static int? Первый(IReadOnlyList<long?> деньги) =>
        деньги.Select((д, i) => (д, i))
            .Where(п => п.д < 0)
            .Select(п => (int?)п.i)
            .FirstOrDefault();
}
