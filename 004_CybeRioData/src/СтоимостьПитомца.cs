
namespace CybeRio.Data;

/// <summary>
/// Оценка, сколько всё связанное с питомцем стоит за период, с разбивкой по статьям.
/// </summary>
public sealed record СтоимостьПитомца(
    DateOnly С,
    DateOnly По,
    string Откуда,
    string ПочемуНетТрат,
    long Траты,
    IReadOnlyList<СтатьяТратМашины> ПоСтатьям,
    long ОбщееНаВсех,
    int Голов)
{
    /// <summary>Сколько дней в среднем месяце, округлённо.</summary>
    private const decimal ДнейВСреднемМесяце = 30.4m;

    /// <summary>Дней в периоде — границы учитываются обе.</summary>
    public int Дней => По.DayNumber - С.DayNumber + 1;

    /// <summary>Что выходит в месяц: сумма на период — средним месяцем.</summary>
    public long ВМесяц => Дней > 0
        ? (long)Math.Round(Траты * ДнейВСреднемМесяце / Дней, MidpointRounding.AwayFromZero)
        : 0L;

    /// <summary>Сколько в один день.</summary>
    public long ВДень => Дней > 0
        ? (long)Math.Round((decimal)Траты / Дней, MidpointRounding.AwayFromZero)
        : 0L;

    /// <summary>При двух и больше животных — сколько в месяц приходится на одно.</summary>
    public long НаГоловуВМесяц => Голов > 1
        ? (long)Math.Round((decimal)ВМесяц / Голов, MidpointRounding.AwayFromZero)
        : ВМесяц;
}
