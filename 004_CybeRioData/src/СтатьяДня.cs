namespace CybeRio.Data;

/// <summary>Статья и сумма — запись в «дне» ритма.</summary>
public sealed record СтатьяДня(string Название, long Сумма);

/// <summary>
/// Один день на шкале ритма: расход, доход, число записей и главные статьи.
/// План отмечает день, который ещё не наступил.
/// </summary>
public sealed record ДеньРитма(
    DateOnly Дата,
    long Расход,
    long Доход,
    int Записей,
    IReadOnlyList<СтатьяДня> ГлавныеРасходы,
    IReadOnlyList<СтатьяДня> ГлавныеДоходы,
    bool План = false)
{
    /// <summary>Сумма этого дня для показа рядом с бруском — расход, доход или число операций.</summary>
    public long Значение(ЧтоВРитме что) => что switch
    {
        ЧтоВРитме.Расход => Расход,
        ЧтоВРитме.Доход => Доход,
        _ => Записей,
    };

    /// <summary>Статьи дня — только для доходов и расходов, для числа операций не нужны.</summary>
    public IReadOnlyList<СтатьяДня> Главные(ЧтоВРитме что) => что switch
    {
        ЧтоВРитме.Расход => ГлавныеРасходы,
        ЧтоВРитме.Доход => ГлавныеДоходы,
        _ => [],
    };
}

/// <summary>
/// Что считать в ритме — весь журнал, только выбранные статьи, только выбранные
/// счета и только доля одного участника.
/// </summary>
public sealed record ОтборРитма(
    IReadOnlySet<Guid>? Статьи = null,
    IReadOnlySet<Guid>? Счета = null,
    Guid? УчастникИд = null,
    IReadOnlySet<Guid>? Участники = null)
{
    /// <summary>Отбора нет — считается весь журнал.</summary>
    public bool Пуст => Статьи is null && Счета is null && УчастникИд is null;
}

/// <summary>
/// Промежуток без операций. Дней — вместе с обеими границами:
/// промежуток со 2 по 10 — девять дней.
/// </summary>
public sealed record ПропускУчёта(DateOnly С, DateOnly По)
{
    /// <summary>
    /// DayNumber counts days continuously, so the span crosses month and year ends without special
    /// handling: 30 January to 2 February gives 4. The +1 counts both ends, so a gap of a single
    /// day (С equal to По) gives 1. Nothing here orders the bounds, and По before С yields zero or
    /// a negative count.
    /// </summary>
    public int Дней => По.DayNumber - С.DayNumber + 1;
}

/// <summary>
/// Один столбик характера дня: Обычно — обычная сумма, а дней со значением и
/// дней всего — размер выборки, по которой она сложена.
/// </summary>
public sealed record СтолбикРитма(int Номер, long Обычно, int ДнейСоЗначением, int ДнейВсего);
