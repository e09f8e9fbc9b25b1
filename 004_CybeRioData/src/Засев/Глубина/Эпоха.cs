/*
 * Fixes a family's event dates and life eras relative to a given today, and answers questions
 * about any date against them. The constructor puts each event on a fixed month and day in a year
 * counted from Сегодня.Year − 12, so only the year of Сегодня moves them. The latest event,
 * Лагерь, falls in Сегодня.Year − 2. Эпохи lists era starts in ascending order, and ЭпохаНа
 * depends on that order. The two fixed special periods count only when they lie wholly between
 * Начало and Сегодня.
 */
namespace CybeRio.Data.Засев.Глубина;

/// Эпоха жизни семьи и день её начала.
public sealed record Эпоха(string Название, DateOnly С);

/// <summary>
/// Даты событий и эпохи семьи, отсчитанные от сегодняшнего дня на двенадцать лет назад.
/// </summary>
public sealed class ЛетописьСемьи
{
    public ЛетописьСемьи(DateOnly сегодня)
    {
        Сегодня = сегодня;
        // With Сегодня 2026-05-10 the base year is 2014, which gives Начало 2014-01-01,
        // РождениеМалыша 2016-03-14, Квартира 2021-06-10 and Школа 2022-09-01.
        var год = сегодня.Year - 12;
        Начало = new DateOnly(год, 1, 1);
        ВкладОткрыт = new DateOnly(год + 1, 3, 1);
        ДекретС = new DateOnly(год + 2, 1, 9);
        РождениеМалыша = new DateOnly(год + 2, 3, 14);
        ВыходНаРаботу = new DateOnly(год + 3, 9, 15);
        Сад = new DateOnly(год + 4, 9, 1);
        ЛечениеЗубов = new DateOnly(год + 4, 10, 8);
        Машина = new DateOnly(год + 5, 5, 18);
        КурсыМужа = new DateOnly(год + 6, 2, 3);
        ПомощьРодителям = new DateOnly(год + 6, 1, 15);
        Брокер = new DateOnly(год + 6, 10, 1);
        Квартира = new DateOnly(год + 7, 6, 10);
        НоваяРабота = new DateOnly(год + 8, 1, 15);
        Школа = new DateOnly(год + 8, 9, 1);
        Операция = new DateOnly(год + 9, 2, 7);
        КурсыЖены = new DateOnly(год + 9, 9, 10);
        РемонтС = new DateOnly(год + 10, 4, 1);
        РемонтПо = new DateOnly(год + 10, 6, 20);
        Лагерь = new DateOnly(год + 10, 6, 22);
        Эпохи =
        [
            new Эпоха("Вдвоём, съёмная", Начало),
            new Эпоха("Малыш", РождениеМалыша),
            new Эпоха("Своя квартира", Квартира),
            new Эпоха("Школа", Школа)
        ];
    }

    // — даты и эпохи
    public DateOnly Сегодня { get; }
    public DateOnly Начало { get; }
    public DateOnly ВкладОткрыт { get; }
    public DateOnly ДекретС { get; }
    public DateOnly РождениеМалыша { get; }
    public DateOnly ВыходНаРаботу { get; }
    public DateOnly Сад { get; }
    public DateOnly ЛечениеЗубов { get; }
    public DateOnly Машина { get; }
    public DateOnly КурсыМужа { get; }
    public DateOnly ПомощьРодителям { get; }
    public DateOnly Брокер { get; }
    public DateOnly Квартира { get; }
    public DateOnly НоваяРабота { get; }
    public DateOnly Школа { get; }
    public DateOnly Операция { get; }
    public DateOnly КурсыЖены { get; }
    public DateOnly РемонтС { get; }
    public DateOnly РемонтПо { get; }
    public DateOnly Лагерь { get; }
    public IReadOnlyList<Эпоха> Эпохи { get; }

    /// <summary>
    /// Picks the latest era whose start is on or before the date. The first era always matches, so
    /// dates before Начало get that era and Last always finds one. With base year 2014, 2020-01-01
    /// gives the Малыш era.
    /// </summary>
    public Эпоха ЭпохаНа(DateOnly дата) => Эпохи.Last(э => э.С <= дата || э == Эпохи[0]);
    /// <summary>
    /// True only when the whole period lies between Начало and Сегодня, both ends included.
    /// </summary>
    public bool ВОкне((DateOnly, DateOnly) отрезок) => отрезок.Item1 >= Начало && отрезок.Item2 <= Сегодня;

    // — особые периоды; учитываются, только если целиком лежат в окне летописи
    public static (DateOnly, DateOnly) Карантин { get; } = (new(2020, 3, 28), new(2020, 5, 31));
    /// <summary>
    /// With Начало in 2014 the quarantine counts. With Сегодня in 2033, Начало is 2021-01-01 and
    /// this is false for every date.
    /// </summary>
    public bool ВКарантине(DateOnly дата) => ВОкне(Карантин) && дата >= Карантин.Item1 && дата <= Карантин.Item2;
    public static (DateOnly, DateOnly) Весна2022 { get; } = (new(2022, 2, 25), new(2022, 4, 30));
    public bool ВесноюДвадцатьВторого(DateOnly дата) => ВОкне(Весна2022) && дата >= Весна2022.Item1 && дата <= Весна2022.Item2;

    /// Дробные годы с начала летописи.
    public double ЛетСНачала(DateOnly дата) => (дата.DayNumber - Начало.DayNumber) / 365.25;
    /// Полных лет малышу на дату; до рождения — −1.
    public int ЛетМалышу(DateOnly дата)
    {
        if (дата < РождениеМалыша) return -1;
        var лет = дата.Year - РождениеМалыша.Year;
        // Subtracts a year if this year's birthday hasn't come yet: born 2016-03-14, the date
        // 2024-03-13 gives 8 − 1 = 7.
        if (дата < РождениеМалыша.AddYears(лет)) лет -= 1;
        return лет;
    }
}
