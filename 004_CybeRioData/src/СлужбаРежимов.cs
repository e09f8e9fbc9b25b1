/*
 * Builds a КартинаРежимов from confirmed operations. It makes monthly income and spending points
 * from the earliest usable operation, and rolls those months up into yearly and epoch points. It
 * adds per-account and per-group points over the last twelve full months, and per-unit points from
 * the СлужбаПогоды series. Построить converts each split row to the base currency, buckets it by
 * month index and tracks spending per top-level category branch, so each month's branch mix can be
 * compared with nearby months. Year and epoch points are computed by the local п from month
 * points, so they must come after the month loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Режимы: собрать из операций основную панель истории — и со временем, и по счетам.</summary>
public sealed class СлужбаРежимов
{
    private readonly КонтекстБазы _база;
    /// <summary>
    /// Upper bound for operation dates and anchor of the current month, which month points and the
    /// account window leave out.
    /// </summary>
    private readonly DateOnly _сегодня;

    /// <summary>Месяцев в одном цикле проверки — год.</summary>
    public const int Окно = 12;

    public СлужбаРежимов(КонтекстБазы база, DateOnly сегодня)
    {
        _база = база;
        _сегодня = сегодня;
    }

    /// <summary>На свежей базе — пустая картина.</summary>
    public КартинаРежимов Построить()
    {
        var курсы = new СлужбаКурсов(_база);
        // Categories are loaded once by Ид; rows whose category is missing are dropped below, so
        // later lookups by СтатьяИд cannot miss.
        var статьи = _база.Статьи.AsNoTracking()
            .Select(х => new { х.Ид, х.РодительИд, х.Название, х.Тип })
            .ToList()
            .ToDictionary(х => х.Ид);

        // Единица каждой записи.
        var единицы = ЕдиницаЗаписи.За(_база, СлужбаСмыслов.Правдоподобно, _сегодня);

        // Строки разбиений подтверждённых операций по статьям.
        var движения = _база.Разбиения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(х => х.о.Подтверждена
                && х.о.Дата >= СлужбаСмыслов.Правдоподобно && х.о.Дата <= _сегодня
                && (х.о.Вид == ВидОперации.Расход || х.о.Вид == ВидОперации.Доход))
            .Select(х => new
            {
                х.о.Ид,
                х.о.Дата,
                х.о.Вид,
                х.р.СтатьяИд,
                х.р.Сумма,
                х.о.Примечание,
                ПримечаниеСтроки = х.р.Примечание,
            })
            .ToList()
            .Where(х => статьи.ContainsKey(х.СтатьяИд)
                && единицы.ContainsKey(х.Ид)
                && !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки))
            .ToList();

        // До первой операции — пустая картина.
        var эпохи = new СлужбаЭпох(_база).Список();
        // With no usable rows there is no earliest date to index months from, so the picture has
        // zero months and empty lists.
        if (движения.Count == 0)
        {
            return new КартинаРежимов(0,
                Array.Empty<ТочкаРежима>(), Array.Empty<ТочкаРежима>(),
                Array.Empty<ТочкаРежима>(), Array.Empty<ТочкаРежима>(),
                Array.Empty<ТочкаРежима>());
        }

        // ТОП статьи — она корень ветки.
        Guid поТоп(Guid статьяИд)
        {
            // Walks parent links up to the topmost category present in the dictionary; the 64-step
            // limit ends the walk even if links loop.
            for (var шаг = 0; шаг < 64; шаг++)
            {
                if (статьи[статьяИд].РодительИд is not { } родитель || !статьи.ContainsKey(родитель))
                {
                    break;
                }
                статьяИд = родитель;
            }
            return статьяИд;
        }

        // Heap branches still count toward month spending but are kept out of the branch mix.
        bool риски(Guid корень) =>
            СлужбаСмыслов.ВеткиКуч.Contains(статьи[корень].Название, StringComparer.CurrentCultureIgnoreCase)
            || ПодсказкиСмыслов.Статьи(статьи[корень].Название).Вид == ВидПодсказки.Куча;

        var год = движения.Min(х => х.Дата).Year;
        var мес = движения.Min(х => х.Дата).Month;
        // Month index from the first month with data: a start in month 11 of year Y makes month 2
        // of Y+1 index 1*12 + 2 − 11 = 3.
        int день(DateOnly д) => (д.Year - год) * Окно + д.Month - мес;
        // Arrays hold a slot for every month through the current one, but month points stop before
        // it.
        var последний = (_сегодня.Year - год) * Окно + _сегодня.Month - мес;

        var доходы = new long[последний + 1];
        var расходы = new long[последний + 1];
        var ветки = new Dictionary<Guid, long[]>();
        bool активна(int t) => ветки.Values.Any(р => р[t] > 0);
        foreach (var д in движения)
        {
            // Rows whose amount cannot be converted on their date are skipped.
            if (!единицы.TryGetValue(д.Ид, out var е) || курсы.ВБазовой(д.Сумма, е, д.Дата) is not { } сумма)
            {
                continue;
            }
            var r = (long)Math.Round(сумма);
            var t = день(д.Дата);

            // On income categories only income operations count; expense operations against them
            // are ignored.
            if (статьи[д.СтатьяИд].Тип == ТипСтатьи.Доход)
            {
                if (д.Вид == ВидОперации.Доход) { доходы[t] += r; }
                continue;
            }

            // On expense categories an income operation lowers spending, so a month's spending can
            // go negative.
            var со = д.Вид == ВидОперации.Доход ? -r : r;
            расходы[t] += со;

            var ветка = поТоп(д.СтатьяИд);
            if (!риски(ветка))
            {
                if (!ветки.TryGetValue(ветка, out var нужны)) { ветки[ветка] = нужны = new long[последний + 1]; }
                нужны[t] += со;
            }
        }

        // All share vectors follow the same ветки.Values order, which Разница needs to compare two
        // months element by element.
        var состав = Enumerable.Range(0, последний).Select(t => Состав(ветки.Values, t)).ToList();

        var месяцы = new List<ТочкаРежима>();
        for (var t = 0; t < последний; t++)
        {
            // Months with neither positive spending nor income get no point, so year and epoch
            // rollups see only the remaining months.
            if (расходы[t] <= 0 && доходы[t] <= 0) { continue; }

            // Similarity to the previous month and to the same month a year earlier, taken only
            // when both months are active: shares 0.6/0.4 against 0.4/0.6 give distance 0.2 and
            // similarity 0.8; with nothing to compare the value is 0.5.
            var сравнения = new List<double>();
            if (активна(t))
            {
                if (t >= 1 && активна(t - 1))
                {
                    сравнения.Add(1 - Разница(состав[t], состав[t - 1]));
                }
                if (t >= Окно && активна(t - Окно))
                {
                    сравнения.Add(1 - Разница(состав[t], состав[t - Окно]));
                }
            }
            var цикл = сравнения.Count == 0 ? 0.5 : сравнения.Average();

            // Typical spending is the element at Count/2 of up to twelve earlier positive months,
            // the upper median for even counts.
            var прошлые = Enumerable.Range(Math.Max(0, t - Окно), Math.Min(Окно, t))
                .Select(i => (double)Math.Max(0L, расходы[i]))
                .Where(x => x > 0)
                .OrderBy(x => x)
                .ToList();
            // With no earlier positive month, the month is its own typical value (at least 1), so
            // a month with positive spending gets deviation 0.
            double типичный = прошлые.Count == 0 ? Math.Max(1L, расходы[t]) : прошлые[прошлые.Count / 2];
            // Absolute log ratio capped at 1: spending 2000 against typical 1000 gives
            // |ln(2001/1001)| ≈ 0.69; it goes into the spread argument of Поток.
            var знач = Math.Min(1, Math.Abs(Math.Log((Math.Max(0L, расходы[t]) + 1L) / (типичный + 1.0))));

            // Turns an index back into a calendar month: start month 11 and t = 3 give year +1 and
            // month 13 % 12 + 1 = 2.
            var годТочки = год + (мес - 1 + t) / Окно;
            var месяцТочки = (мес - 1 + t) % Окно + 1;
            месяцы.Add(Поток(ЧтоВРежиме.Месяц, null,
                $"{месяцТочки:00}.{годТочки}",
                годТочки, месяцТочки,
                цикл, доходы[t], Math.Max(0L, расходы[t]), знач));
        }

        var года = new List<ТочкаРежима>();
        for (var г = год; г <= _сегодня.Year; г++)
        {
            if (п(ЧтоВРежиме.Год, null, г.ToString(CultureInfo.InvariantCulture), г,
                new(г, 1, 1), new(г, Окно, 1)) is { } т)
            {
                года.Add(т);
            }
        }

        var кварталы = new List<ТочкаРежима>();
        for (var к = 0; к < эпохи.Count; к++)
        {
            // Each epoch runs to one month before the next epoch's start, the last one to today;
            // month points match by their first day.
            var конец = к + 1 < эпохи.Count ? эпохи[к + 1].Начало.AddMonths(-1) : _сегодня;
            if (п(ЧтоВРежиме.Эпоха, эпохи[к].Ид, эпохи[к].Название, null, эпохи[к].Начало, конец) is { } т)
            {
                кварталы.Add(т);
            }
        }

        var счета = Счета(курсы);

        var погода = new СлужбаПогоды(_база, _сегодня).Построить();
        var погодные = new List<ТочкаРежима>();
        // The window ends at Месяцев − 2 and needs index 12 or more, since expectations are scored
        // from index 12.
        var последнийПогоды = погода.Месяцев - 2;
        if (последнийПогоды >= Окно)
        {
            foreach (var единица in погода.Единицы)
            {
                var ряд = погода.Ряд(единица.Ид);
                var отклонения = new List<double>();
                for (var м = Math.Max(Окно, последнийПогоды - Окно + 1); м <= последнийПогоды; м++)
                {
                    var (ожидание, масштаб, _, _) = ОжиданиеРяда.Ожидание(ряд, м);
                    var пол = Math.Max(масштаб * 0.1, 1.0);
                    // A month is skipped only when it has no positive value and its expectation is
                    // at or below the floor.
                    if (ряд[м] > 0 || !(ожидание <= пол))
                    {
                        // Value 0, expectation 9 and floor 1 give |ln(1/10)| ≈ 2.3.
                        отклонения.Add(Math.Abs(Math.Log((Math.Max(0L, ряд[м]) + пол) / (ожидание + пол))));
                    }
                }

                // A previous year exists only when the series reaches 24 months back from the
                // window end.
                var естьПрошлый = последнийПогоды - 23 >= 0;
                var этот = Среднее(ряд, последнийПогоды - 11, последнийПогоды + 1);
                var прошлый = естьПрошлый ? Среднее(ряд, последнийПогоды - 23, последнийПогоды - 11) : 0.0;
                if (этот + прошлый <= 0) { continue; }

                отклонения.Sort();
                // Median deviation 0.5 gives about 0.61; with no scored months regularity is 1.
                var повторяемость = отклонения.Count == 0 ? 1.0 : Math.Exp(-отклонения[отклонения.Count / 2]);
                // Change relative to the mean of both years, capped at 1: 100 against 50 gives
                // 2·50/150 ≈ 0.67.
                var сдвиг = естьПрошлый ? Math.Min(1.0, 2.0 * Math.Abs(этот - прошлый) / (этот + прошлый)) : 0.0;
                var суммы = Enumerable.Range(последнийПогоды - 11, Окно)
                    .Where(i => i >= 0)
                    .Select(i => (double)Math.Max(0L, ряд[i]))
                    .ToList();
                // Turnover and change are monthly means scaled to a year; without a previous year,
                // change and sign are 0.
                погодные.Add(new ТочкаРежима(ЧтоВРежиме.Статья, единица.Ид, единица.Название, null, null,
                    повторяемость, сдвиг, Разброс(суммы),
                    (long)Math.Round(этот * 12.0),
                    естьПрошлый ? (long)Math.Round((этот - прошлый) * 12.0) : 0L,
                    естьПрошлый ? Math.Sign(этот - прошлый) : 0)
                {
                    ГодаДоНет = !естьПрошлый,
                });
            }
        }

        return new КартинаРежимов(последний,
            месяцы, года, кварталы, счета,
            погодные.OrderByDescending(т => т.Оборот).ToList());

        // Rolls month points dated within [с, по] into one point: sums income and positive
        // spending from the month arrays, averages the months' regularity and takes spread over
        // their spending; null when no month falls in range.
        ТочкаРежима? п(ЧтоВРежиме что, Guid? ид, string имя, int? годТочки, DateOnly с, DateOnly по)
        {
            var списки = месяцы.Where(т => new DateOnly(т.Год!.Value, т.Месяц!.Value, 1) >= с
                                           && new DateOnly(т.Год!.Value, т.Месяц!.Value, 1) <= по).ToList();
            if (списки.Count == 0) { return null; }
            long пришло = 0, ушло = 0;
            foreach (var т in списки)
            {
                var t = (т.Год!.Value - год) * Окно + т.Месяц!.Value - мес;
                пришло += доходы[t];
                ушло += Math.Max(0L, расходы[t]);
            }
            var обороты = списки.Select(т => (double)Math.Max(0L, расходы[(т.Год!.Value - год) * Окно + т.Месяц!.Value - мес])).ToList();
            return Поток(что, ид, имя, годТочки, null, списки.Average(т => т.Повторяемость),
                         пришло, ушло, Разброс(обороты));
        }
    }

    private static ТочкаРежима Поток(ЧтоВРежиме что, Guid? ид, string имя, int? год, int? месяц,
        double повторяемость, long пришло, long ушло, double разброс)
    {
        // Share is the net amount over the larger flow: in 1000 and out 1500 give 500/1500 ≈ 0.33;
        // the floor of 1 avoids dividing by zero.
        var чистый = пришло - ушло;
        var доля = (double)Math.Abs(чистый) / Math.Max(1L, Math.Max(пришло, ушло));
        return new ТочкаРежима(что, ид, имя, год, месяц,
            Math.Clamp(повторяемость, 0.0, 1.0),
            Math.Clamp(доля, 0.0, 1.0),
            Math.Clamp(разброс, 0.0, 1.0),
            ушло, чистый, Math.Sign(чистый));
    }

    private List<ТочкаРежима> Счета(СлужбаКурсов курсы)
    {
        // The window runs from the first of the month twelve months back to the end of the
        // previous month: twelve full months.
        var начало = _сегодня.AddMonths(-Окно);
        начало = new(начало.Year, начало.Month, 1);
        var конец = new DateOnly(_сегодня.Year, _сегодня.Month, 1).AddDays(-1);

        // Только конечные счета, без групп и без счетов вне итогов.
        var счета = _база.Счета.AsNoTracking().Where(х => !х.ЭтоГруппа && !х.ВнеИтогов)
            .Select(х => new { х.Ид, х.Название, х.Вид, х.СмыслИд })
            .ToList();
        // Accounts missing here (groups, off-total) read as the default value in the lookups
        // below.
        var мест = счета.ToDictionary(х => х.Ид, х => х.СмыслИд);

        // The query does not filter by leaf account, so each operation keeps all its movements for
        // the internal-operation check.
        var по = (
            from д in _база.Движения.AsNoTracking()
            join о in _база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
            where о.Подтверждена && о.Дата >= начало && о.Дата <= конец
                && о.Вид != ВидОперации.Перевод
            select new { д.ОперацияИд, д.СчётИд, д.ЕдиницаИд, д.Сумма, о.Дата })
            .ToList()
            .Select(д => (д.ОперацияИд, д.СчётИд, Сумма: курсы.ВБазовой(д.Сумма, д.ЕдиницаИд, д.Дата), д.Дата))
            .Where(д => д.Сумма.HasValue)
            .Select(д => (д.ОперацияИд, д.СчётИд, Сумма: (double)д.Сумма!.Value, д.Дата))
            .ToList();

        var месяцы4 = new List<ТочкаРежима>();
        var свои = по.ToLookup(д => д.СчётИд);
        foreach (var счёт in счета)
        {
            if (точкаДвижений(ЧтоВРежиме.Счёт, счёт.Ид, счёт.Название, свои[счёт.Ид]) is { } т)
            {
                месяцы4.Add(т);
            }
        }

        var все = по.ToLookup(д => д.ОперацияИд);
        foreach (var смысл in new СлужбаСмыслов(_база).Список())
        {
            // An operation with at least two movements, all on this group's accounts, nets out
            // within the group and is left out of its point.
            bool внутриСмысла(Guid запись) =>
                все[запись].Count() >= 2
                && все[запись].All(о => мест.GetValueOrDefault(о.СчётИд) == смысл.Ид);

            var мои = по.Where(д => мест.GetValueOrDefault(д.СчётИд) == смысл.Ид && !внутриСмысла(д.ОперацияИд));
            // A group point needs at least two leaf accounts in the group.
            if (счета.Count(х => х.СмыслИд == смысл.Ид) >= 2
                && точкаДвижений(ЧтоВРежиме.Смысл, смысл.Ид, $"Все счета «{смысл.Название}»", мои) is { } т)
            {
                месяцы4.Add(т);
            }
        }

        // Group points first, then by turnover, largest first.
        return месяцы4
            .OrderByDescending(т => т.Что == ЧтоВРежиме.Смысл).ThenByDescending(т => т.Оборот).ToList();

        ТочкаРежима? точкаДвижений(ЧтоВРежиме что, Guid ид, string имя,
            IEnumerable<(Guid ОперацияИд, Guid СчётИд, double Сумма, DateOnly Дата)> движения)
        {
            var пришло = new double[Окно];
            var ушло = new double[Окно];
            foreach (var д in движения)
            {
                // Slot index from the window start; positive amounts are inflow, negated negatives
                // are outflow.
                var день = (д.Дата.Year - начало.Year) * Окно + д.Дата.Month - начало.Month;
                if (день < 0 || день >= Окно) { continue; }
                if (д.Сумма > 0) { пришло[день] += д.Сумма; } else { ушло[день] -= д.Сумма; }
            }
            var при = пришло.Sum(); var ух = ушло.Sum();
            var всего = при + ух;
            if (всего <= 0) { return null; }

            var ряд = Enumerable.Range(0, Окно).Select(i => пришло[i] + ушло[i]).ToList();
            // Regularity takes the median (index 5) of the eleven month-to-month log changes of
            // total flow, floored at 10% of the mean or 1.
            var пол = Math.Max(ряд.Average() * 0.1, 1.0);
            var изменения = new List<double>();
            for (var t = 1; t < Окно; t++)
            {
                изменения.Add(Math.Abs(Math.Log((ряд[t] + пол) / (ряд[t - 1] + пол))));
            }
            изменения.Sort();
            var чистый = при - ух;
            // Turnover is half the total: in 300 and out 100 give total 400, turnover 200, net 200
            // and share 0.5.
            return new ТочкаРежима(что, ид, имя, null, null,
                Math.Exp(-изменения[изменения.Count / 2]),
                Math.Abs(чистый) / всего,
                Разброс(ряд),
                (long)Math.Round(всего / 2.0),
                (long)Math.Round(чистый), Math.Sign(чистый));
        }
    }

    /// <summary>Доли веток в расходах месяца.</summary>
    private static double[] Состав(IEnumerable<long[]> ветки, int t)
    {
        var доли = ветки.Select(р => (double)Math.Max(0L, р[t])).ToArray();
        var всего = доли.Sum();
        // Negative months count as 0; an all-zero month keeps its zero vector.
        return всего > 0 ? доли.Select(s => s / всего).ToArray() : доли;
    }

    /// <summary>
    /// Half the summed absolute differences, 0..1 for two share vectors; Zip stops at the shorter
    /// array.
    /// </summary>
    private static double Разница(double[] а, double[] б) =>
        а.Zip(б).Sum(п => Math.Abs(п.First - п.Second)) / 2;

    private static double Разброс(IReadOnlyList<double> суммы)
    {
        if (суммы.Count < 2) { return 0; }
        var среднее = суммы.Average();
        if (среднее <= 0) { return 0; }
        // Population standard deviation over mean, mapped to k/(1+k): [50, 150] gives k = 0.5 and
        // 0.33.
        var к = Math.Sqrt(суммы.Sum(x => (x - среднее) * (x - среднее)) / суммы.Count) / среднее;
        return к / (1 + к);
    }

    private static double Среднее(IReadOnlyList<long> ряд, int с, int до)
    {
        double сумма = 0;
        var n = 0;
        // Bounds are clipped to the series, and the mean divides by in-range slots only: с = −3
        // and до = 2 average indices 0 and 1.
        for (var i = Math.Max(0, с); i < Math.Min(ряд.Count, до); i++, n++)
        {
            сумма += Math.Max(0L, ряд[i]);
        }
        return n == 0 ? 0 : сумма / n;
    }
}
