namespace CybeRio.Data;

/// <summary>
/// Прогноз движения денег до конца текущего месяца: ожидаемые, наименьшие
/// и наибольшие расходы и доходы, уже случившееся, запланированное и долги.
/// </summary>
public sealed record Прогноз(
    DateOnly Сегодня,
    DateOnly ПервыйПолныйМесяц,
    int Месяцев,
    IReadOnlyList<СтрокаПрогноза> Расходы,
    IReadOnlyList<СтрокаПрогноза> Доходы,
    IReadOnlyList<МесяцПрогноза> ПоМесяцам,
    long ДеньгиСейчас,
    long РасходОжидается, long РасходНаименьший, long РасходНаибольший,
    long ДоходОжидается, long ДоходНаименьший, long ДоходНаибольший,
    long РасходУже, long ДоходУже,
    int ЗаписейЗапланировано, long ЗапланированоРасход, long ЗапланированоДоход,
    int ЗаписейПоПравилам = 0,
    long РасходОбычно = 0, long ДоходОбычно = 0,
    long ВзятоВпереди = 0, long ОтданоВпереди = 0)
{
    /// <summary>
    /// Positive when more is still to be received than given back. It is added to all three
    /// month-end figures.
    /// </summary>
    public long ДолгиВпереди => ВзятоВпереди - ОтданоВпереди;

    /// <summary>Деньги к концу месяца: деньги сейчас +
    /// ещё не полученные ожидаемые доходы − ещё не потраченные ожидаемые
    /// расходы + долги впереди.</summary>
    public long ДеньгиККонцу => ДеньгиСейчас
        + Math.Max(0, ДоходОжидается - ДоходУже)
        - Math.Max(0, РасходОжидается - РасходУже)
        + ДолгиВпереди;

    /// <summary>
    /// Planned entries act as a floor: income counts at least what has arrived plus what is
    /// planned, and spending at least what was spent plus what is planned. The outer Max(0, …)
    /// keeps an overrun from adding money back; with 500 spent against a highest of 400, nothing
    /// more is subtracted.
    /// </summary>
    public long ДеньгиККонцуНаименьшее => ДеньгиСейчас
        + Math.Max(0, Math.Max(ДоходНаименьший, ДоходУже + ЗапланированоДоход) - ДоходУже)
        - Math.Max(0, Math.Max(РасходНаибольший, РасходУже + ЗапланированоРасход) - РасходУже)
        + ДолгиВпереди;

    /// <summary>
    /// This mirrors the lowest case with the highest income and lowest spending, and planned
    /// entries still set the floor.
    /// </summary>
    public long ДеньгиККонцуНаибольшее => ДеньгиСейчас
        + Math.Max(0, Math.Max(ДоходНаибольший, ДоходУже + ЗапланированоДоход) - ДоходУже)
        - Math.Max(0, Math.Max(РасходНаименьший, РасходУже + ЗапланированоРасход) - РасходУже)
        + ДолгиВпереди;

    /// <summary>Полных месяцев до конца календарного квартала, не считая
    /// сегодняшнего: июль — 2 (август, сентябрь), декабрь — 0.</summary>
    public int МесяцевДоКонцаКвартала => 2 - (Сегодня.Month - 1) % 3;

    /// <summary>ДеньгиККонцу + МесяцевДоКонцаКвартала × (ДоходОбычно −
    /// РасходОбычно): на конец квартала обычным ритмом.</summary>
    public long ДеньгиККонцуКвартала => ДеньгиККонцу
        + МесяцевДоКонцаКвартала * (ДоходОбычно - РасходОбычно);

    /// <summary>Прогноз на конец квартала есть, если квартал ещё не
    /// завершается в этом месяце и истории достаточно.</summary>
    public bool ЕстьКвартал => МесяцевДоКонцаКвартала > 0 && !МалоИстории;

    /// <summary>Меньше трёх полных месяцев истории — прогноз ненадёжен.</summary>
    public bool МалоИстории => Месяцев < 3;

    /// <summary>
    /// True from one month on, while МалоИстории stays true through two months.
    /// </summary>
    public bool ЕстьИстория => Месяцев > 0;
}
