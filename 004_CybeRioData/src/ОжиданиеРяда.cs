using System.Linq;

namespace CybeRio.Data;

/// <summary>
/// Ожидаемое значение помесячного ряда и оценка вида текущего месяца.
/// </summary>
public static class ОжиданиеРяда
{
    /// <summary>Множитель ширины коридора в логарифмах.</summary>
    public const double Ширина = 1.5;

    /// <summary>
    /// Ожидаемое значение ряда в месяце t и число годичных соотношений.
    /// Ожидание — скользящее среднее за 12 месяцев скорректированное
    /// сезонностью.
    /// </summary>
    public static (double ожидание, double уровень, double сезон, int лет) Ожидание(
        IReadOnlyList<long> ряд, int t)
    {
        var уровень = Среднее(ряд, t - 12, t);

        var соотношения = new List<double>();
        for (var x = 1; x <= 3; x++)
        {
            var prev = t - 12 * x;
            // The centred window needs 6 months before prev, and earlier years only lie further
            // back.
            if (prev - 6 < 0) break;
            var around = Среднее(ряд, prev - 6, prev + 6);
            // Windows averaging 0 are skipped to avoid dividing by zero.
            if (around > 0)
                соотношения.Add(Math.Min(12.0, Math.Max(0L, ряд[prev]) / around));
        }

        // Сезон: одно соотношение берётся вполовину; при нескольких — их медиана,
        // но только если все они отклоняются от единицы больше чем на 10% в одну сторону.
        var сезон = соотношения.Count switch
        {
            0 => 1.0,
            1 => 1.0 + (соотношения[0] - 1.0) / 2.0,
            _ when соотношения.All(с => с > 1.1) || соотношения.All(с => с < 0.9) => Медиана(соотношения),
            _ => 1.0,
        };

        return (уровень * сезон, уровень, сезон, соотношения.Count);
    }

    /// <summary>
    /// Вид текущего месяца — по истории самого ряда: для каждого из последних
    /// (до 24) месяцев считается ожидание и отклонение факта от него в логарифмах,
    /// медиана отклонений задаёт ширину коридора.
    /// Месяц с нулевым фактом, у которого ожидание не выше запаса, в выборку не входит.
    /// Первые 12 месяцев ряда эталонами не служат.
    /// </summary>
    public static ОценкаМесяца Оценить(
        IReadOnlyList<long> ряд, int t, bool идёт, long порог = 0)
    {
        var факт = ряд[t];
        if (t < 12) return ОценкаМесяца.МалоИстории(факт);

        var (ожидание, уровень, сезон, лет) = Ожидание(ряд, t);
        var b = Запас(уровень, порог);

        var отр = new List<double>();
        // References start at month 12 so each has a full year of level.
        for (var x = Math.Max(12, t - 24); x < t; x++)
        {
            var (прогноз, уровеньТогда, _, _) = Ожидание(ряд, x);
            var последнийЯ = Запас(уровеньТогда, порог);
            if (ряд[x] <= 0 && прогноз <= последнийЯ) continue;
            // The margin keeps zero months finite: fact 0, forecast 100, margin 10 gives
            // |ln(10/110)| ≈ 2.4.
            отр.Add(Math.Abs(Math.Log((Math.Max(0L, ряд[x]) + последнийЯ) / (прогноз + последнийЯ))));
        }

        // Fewer than 6 reference months fall back to 0.5. With m = 0.5 the band is expectation ×
        // e^±0.75, so 1000 gives 472..2117.
        var m = отр.Count >= 6 ? Math.Clamp(Медиана(отр), 0.2, 1.2) : 0.5;
        var низ = (long)Math.Round(ожидание * Math.Exp(-Ширина * m));
        var верх = (long)Math.Round(ожидание * Math.Exp(Ширина * m));

        // b is added to both fact and expectation, so a zero fact gives a finite log rather than
        // log(0).
        var v = Math.Log((Math.Max(0L, факт) + b) / (ожидание + b)) / (Ширина * m);
        // Когда и факт, и ожидание под порогом, вид не определяется.
        var под = факт < порог && ожидание < порог;
        // Больше is checked before идёт, so an unfinished month can still be rated more, but never
        // less or usual.
        var вид = под ? ВидПогоды.Нет
                  : v > 1 ? ВидПогоды.Больше
                  : идёт ? ВидПогоды.Рано
                  : v < -1 ? ВидПогоды.Меньше
                  : ВидПогоды.Обычно;
        return new ОценкаМесяца(факт, (long)Math.Round(ожидание), низ, верх, Math.Clamp(v, -3, 3),
            вид, (long)Math.Round(уровень), сезон, лет);
    }

    /// <summary>
    /// Запас под ноль — от уровня ряда: не меньше половины порога,
    /// десятой доли уровня и единицы.
    /// </summary>
    private static double Запас(double уровень, long порог) =>
        Math.Max(Math.Max(порог / 2.0, уровень * 0.1), 1);

    // Среднее неотрицательных значений ряда на полуинтервале [с, до).
    private static double Среднее(IReadOnlyList<long> ряд, int с, int до)
    {
        if (с < 0 || до <= с) return 0;
        double сумма = 0;
        for (var i = с; i < до; i++) сумма += Math.Max(0L, ряд[i]);
        return сумма / (до - с);
    }

    private static double Медиана(List<double> числа)
    {
        // Sorts the caller's list in place.
        числа.Sort();
        var n = числа.Count;
        return n % 2 == 1 ? числа[n / 2] : (числа[n / 2 - 1] + числа[n / 2]) / 2;
    }
}
