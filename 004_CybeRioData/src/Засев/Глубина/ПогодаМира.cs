/*
 * Turns monthly price growth into a consumer-price index, and gives a deposit rate and a market
 * index for any date. Monthly rises from БольшойМир, or an average 6 %-a-year month where it
 * returns none, are compounded once at type initialization into index values at every month start.
 * Индекс interpolates between two of those values, and ЗаМесяц divides two of them. Deposit rates
 * come from a fixed switch over year and month. The market index comes from a table of dated
 * points.
 */
namespace CybeRio.Data.Засев.Глубина;

/// <summary>
/// Большой мир в числах: инфляция, индекс потребительских цен, ставки вкладов и рынок.
/// </summary>
public static class ПогодаМира
{
    private const int ПервыйГод = 2000;
    private const int ПоследнийГод = 2100;
    /// <summary>
    /// Serves as the annual fallback in Инфляция and, in Посчитать, as the source of the average
    /// monthly rise.
    /// </summary>
    private const double ИнфляцияВнеТаблицы = 6; // за краем таблицы

    /// Годовая инфляция в %; вне таблицы — 6 %.
    public static double Инфляция(int год) => БольшойМир.ИнфляцияГода(год) ?? ИнфляцияВнеТаблицы;

    /// Индекс потребительских цен на дату, начало января 2000 = 1;
    /// внутри месяца — по доле прошедших дней.
    public static double Индекс(DateOnly дата)
    {
        // Years outside 2000–2100 are clamped and read as January of the clamped year with a zero
        // month fraction, so any date before 2000 gives 1 and any date after 2100 gives the value
        // at the start of January 2100.
        var год = Math.Clamp(дата.Year, ПервыйГод, ПоследнийГод);
        var шаг = (год - ПервыйГод) * 12 + ((дата.Year == год ? дата.Month : 1) - 1);
        var нижний = _наПервое[шаг];
        var верхний = _наПервое[шаг + 1];
        // доля месяца, прошедшая с его начала
        double доля = дата.Year == год ? (дата.Day - 1) / (double)DateTime.DaysInMonth(дата.Year, дата.Month) : 0;
        // Geometric interpolation, so growth within a month compounds: with lower 1.0, upper 1.01
        // and day 16 of a 30-day month, the fraction is 15/30 and the result is 1.01^0.5 ≈
        // 1.00499.
        return нижний * Math.Pow(верхний / нижний, доля);
    }

    /// Рост цен за месяц в %.
    public static double ЗаМесяц(int год, int месяц)
    {
        var сегодня = new DateOnly(год, месяц, 1);
        // On the first of a month the fraction is zero, so this is the ratio of two neighbouring
        // array entries; a month filled with the average gives about 0.4868.
        return (Индекс(сегодня.AddMonths(1)) / Индекс(сегодня) - 1) * 100;
    }

    /// Индексы на начало каждого месяца; где данных нет — средний месяц при 6 % в год.
    private static double[] Посчитать()
    {
        // Holds one entry per month start from January 2000 to December 2100, plus the end of
        // December 2100: 101×12+1 = 1213 values, so the highest index, 1212, is still in range.
        var наПервое = new double[(ПоследнийГод - ПервыйГод + 1) * 12 + 1];
        наПервое[0] = 1;
        // (1.06^(1/12) − 1)·100 ≈ 0.4868 % a month, which compounds back to 6 % over twelve
        // months.
        var средний = (Math.Pow(1 + ИнфляцияВнеТаблицы / 100, 1.0 / 12) - 1) * 100;
        for (var год = ПервыйГод; год <= ПоследнийГод; год++)
            for (var месяц = 1; месяц <= 12; месяц++)
            {
                var шаг = (год - ПервыйГод) * 12 + месяц - 1;
                // Each entry is built from the one before it, so the months must be walked in
                // order.
                наПервое[шаг + 1] = наПервое[шаг]
                                    * (1 + (БольшойМир.ЦеныЗаМесяц(год, месяц) ?? средний) / 100);
            }

        return наПервое;
    }

    /// Годовая ставка вклада в % на дату.
    public static double СтавкаВклада(DateOnly дата)
    {
        // Arms are tried top to bottom, so the December 2014 arm must come before Year <= 2014.
        // March 2022 fails Month <= 2, matches Month <= 4 and gives 17. Any year after 2026 gives
        // 9.
        return дата switch
        {
            { Year: 2014, Month: 12 } => 12,
            { Year: <= 2014 } => 7.5,
            { Year: 2015, Month: <= 6 } => 11,
            { Year: 2015 } => 9.5,
            { Year: 2016 } => 8,
            { Year: 2017 } => 7,
            { Year: 2018 or 2019 } => 6.5,
            { Year: 2020 } => 4.5,
            { Year: 2021, Month: <= 6 } => 4.5,
            { Year: 2021 } => 6.5,
            { Year: 2022, Month: <= 2 } => 8,
            { Year: 2022, Month: <= 4 } => 17,
            { Year: 2022, Month: 5 } => 11,
            { Year: 2022 } => 7,
            { Year: 2023, Month: >= 10 } => 12,
            { Year: 2023 } => 7.5,
            { Year: 2024, Month: >= 7 } => 18,
            { Year: 2024 } => 14,
            { Year: 2025, Month: <= 6 } => 19,
            { Year: 2025 } => 15,
            { Year: 2026 } => 13,
            _ => 9
        };
    }

    /// Индекс рынка на дату: между точками — линейно, после последней — рост 6 % в год.
    public static double Рынок(DateOnly дата)
    {
        if (дата <= _рынок[0].Дата) return _рынок[0].Значение;
        for (var шаг = 1; шаг < _рынок.Length; шаг++)
        {
            var (к, после) = _рынок[шаг];
            if (дата > к) continue;
            var (из, до) = _рынок[шаг - 1];
            var шагов = дата.DayNumber - из.DayNumber;
            var всего = к.DayNumber - из.DayNumber;
            // Between 2013-12-31 (1.5) and 2014-12-16 (1.4), the date 2014-06-30 is 181 of 350
            // days along, which gives 1.5 − 0.1·181/350 ≈ 1.448. A date equal to a point returns
            // that point's value.
            return до + (после - до) * ((double)шагов / всего);
        }

        var (последний, значение) = _рынок[^1];
        var дней = дата.DayNumber - последний.DayNumber;
        // Past 2026-06-30 the last value compounds at 6 % per 365.25 days.
        return значение * Math.Pow(1.06, дней / 365.25);
    }

    /// Дни резкого подъёма ставок.
    public static IReadOnlyList<DateOnly> ВсплескиСтавок { get; } =
    [
        new DateOnly(2014, 12, 17),
        new DateOnly(2022, 3, 1),
        new DateOnly(2023, 10, 30),
        new DateOnly(2024, 8, 1)
    ];

    /// <summary>
    /// Filled by Посчитать when the type initializes; Индекс reads it by month offset.
    /// </summary>
    private static readonly double[] _наПервое = Посчитать();

    // — точки рынка, между ними — линейно
    private static readonly (DateOnly Дата, double Значение)[] _рынок =
    [
        (new DateOnly(2013, 12, 31), 1.5),
        (new DateOnly(2014, 12, 16), 1.4),
        (new DateOnly(2015, 12, 31), 1.76),
        (new DateOnly(2016, 12, 31), 2.23),
        (new DateOnly(2017, 12, 31), 2.11),
        (new DateOnly(2018, 12, 31), 2.37),
        (new DateOnly(2019, 12, 31), 3.05),
        (new DateOnly(2020, 2, 20), 3.1),
        (new DateOnly(2020, 3, 18), 2.25),
        (new DateOnly(2020, 12, 31), 3.29),
        (new DateOnly(2021, 10, 20), 4.25),
        (new DateOnly(2021, 12, 31), 3.79),
        (new DateOnly(2022, 2, 21), 3.2),
        (new DateOnly(2022, 2, 24), 2.47),
        (new DateOnly(2022, 12, 31), 2.15),
        (new DateOnly(2023, 12, 31), 3.1),
        (new DateOnly(2024, 5, 20), 3.45),
        (new DateOnly(2024, 12, 31), 2.88),
        (new DateOnly(2025, 6, 30), 2.8),
        (new DateOnly(2025, 12, 31), 2.75),
        (new DateOnly(2026, 6, 30), 2.85)
    ];
}
