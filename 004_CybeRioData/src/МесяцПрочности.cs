namespace CybeRio.Data;

/// <summary>Ряд одного месяца, по которому считался запас.</summary>
public sealed record МесяцПрочности(DateOnly Месяц, long Доход, long Расход, long ПоДолгам)
{
    /// <summary>Доля дохода, оставшаяся после расходов; null, если дохода не было.</summary>
    public decimal? Норма => Доход <= 0 ? null : (decimal)(Доход - Расход) / Доход;
}

/// <summary>
/// Запас прочности: быстрые деньги, обычные траты и доход, подушка в месяцах,
/// долговая нагрузка и норма сбережений вместе с рядом месяцев.
/// </summary>
public sealed record ЗапасПрочности(
    long БыстрыеДеньги,
    long ОбычныеТраты,
    decimal? ПодушкаМесяцев,
    bool ЕстьДолги,
    long ПлатежиПоДолгам,
    long ОбычныйДоход,
    decimal? ДолговаяНагрузка,
    decimal? НормаСбережений,
    IReadOnlyList<МесяцПрочности> Месяцы)
{
    /// <summary>
    /// True when the month series is empty or holds a single month, so the summary rests on at most
    /// one month; two months are already enough to clear the flag.
    /// </summary>
    public bool МалоДанных => Месяцы.Count < 2;
}

/// <summary>
/// Запас прочности вместе с тратами по меткам и людям и суммой вложений.
/// </summary>
internal sealed record РядПрочности(
    ЗапасПрочности Запас,
    IReadOnlyDictionary<(Guid Метка, Guid? Человек), decimal> Траты,
    long Вложения);
