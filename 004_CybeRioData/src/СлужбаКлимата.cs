namespace CybeRio.Data;

using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Сводит записи в недельные суммы и остаётся в событиях: погода — каждая по себе,
/// климат — за окно истории (разбор 087 и решения 086). Состав веток берётся скользящим
/// окном в 12 месяцев, и его переломы — отсюда же: сравнение с прошлым годом того же
/// месяца слишком иголочное, да и год середины висит пополам (заметка 089). Поэтому
/// смена ветки настолько же медленная, как и то, к чему она приводит.
///
/// Перевод между своими счетами — не расход, в счёт он не входит. Записи раньше
/// порога правдоподобия и позже сегодняшнего дня тоже не входят.
/// </summary>
public sealed class СлужбаКлимата(КонтекстБазы база, DateOnly сегодня, СлужбаСмыслов? смыслы = null)
{
    private readonly КонтекстБазы _база = база;
    private readonly DateOnly _сегодня = сегодня;
    private readonly СлужбаСмыслов _смыслы = смыслы!;

    /// <summary>Ветка меняется за год, а не за неделю — на год и считаем состав (087).</summary>
    public const int Окно = 12;

    /// <summary>Меньшей силы перелом не отмечается; эта же доля уровня идёт в зазор погоды.</summary>
    public const double Порог = 0.1;

    /// <summary>Весь кусок собирается здесь; строки и сводка повторяют его как есть.</summary>
    public КартинаКлимата Построить()
    {
        var курс = new СлужбаКурсов(_база);
        var статьи = _база.Статьи.AsNoTracking().Where(х => х.Тип != ТипСтатьи.Доход)
            .Select(х => new { х.Ид, х.РодительИд, х.Название }).ToList()
            .ToDictionary(х => х.Ид, х => (х.РодительИд, х.Название));
        var корень = статьи.Keys.ToDictionary(и => и, и =>
        {
            var ид = и;
            // The 64-step cap ends the walk even if parent links form a cycle. A parent missing
            // from the spending articles also ends it, so that article becomes the root.
            for (var шаг = 0; шаг < 64; шаг++)
            {
                if (статьи[ид].РодительИд is not { } р || !статьи.ContainsKey(р)) break;
                ид = р;
            }
            return ид;
        });
        // Куча за заметку 090 в склейку ветки не входит: склеивает движение ничейных денег.
        bool Куча(Guid корень) => СлужбаСмыслов.ВеткиКуч.Contains(
            статьи[корень].Название, StringComparer.CurrentCultureIgnoreCase)
            || ПодсказкиСмыслов.Статьи(статьи[корень].Название).Вид == ВидПодсказки.Куча;
        var единицы = ЕдиницаЗаписи.За(_база, СлужбаСмыслов.Правдоподобно, _сегодня);

        var строки = _база.Разбиения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(х => х.о.Подтверждена
                && х.о.Дата >= СлужбаСмыслов.Правдоподобно && х.о.Дата <= _сегодня
                && (х.о.Вид == ВидОперации.Расход || х.о.Вид == ВидОперации.Доход))
            .Select(х => new
            {
                х.о.Ид, х.о.Дата, х.о.Вид,
                х.р.СтатьяИд, х.р.Сумма, х.о.Примечание, ПримечаниеСтроки = х.р.Примечание
            }).ToList()
            .Where(х => статьи.ContainsKey(х.СтатьяИд) && единицы.ContainsKey(х.Ид)
                && !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки))
            .ToList();

        var эпохи = new СлужбаЭпох(_база).Список();
        if (строки.Count == 0) return new КартинаКлимата(0, Array.Empty<ГодКлимата>(),
            Array.Empty<НеделяКлимата>(), Array.Empty<ПереломСостава>(), эпохи, 0);

        var первый = строки.Min(х => х.Дата);
        var первыйГод = первый.Year;
        var ряд = new long[(_сегодня.Year - первыйГод + 1) * 52];
        // This is the count of month slots through the current month. For example, first year 2022
        // and today March 2024 give 2*12+3 = 27, and March 2024 is index 26.
        var последний = (_сегодня.Year - первыйГод) * Окно + _сегодня.Month;
        var ветки = new Dictionary<Guid, long[]>();
        foreach (var х in строки)
        {
            if (!единицы.TryGetValue(х.Ид, out var у)) continue;
            // Rows with no base-currency amount are skipped.
            if (курс.ВБазовой(х.Сумма, у, х.Дата) is not { } руб) continue;
            // Income is negated so it reduces the weekly total. Amounts are rounded to whole base
            // units.
            var подпись = (long)Math.Round(х.Вид == ВидОперации.Доход ? -руб : руб);
            ряд[(х.Дата.Year - первыйГод) * 52 + НеделяГода(х.Дата)] += подпись;
            var ветка = корень[х.СтатьяИд];
            // Куча rows still count in weekly totals but stay out of branch composition.
            if (Куча(ветка)) continue;
            if (!ветки.TryGetValue(ветка, out var ряд2))
                ветки[ветка] = ряд2 = new long[последний];
            ряд2[(х.Дата.Year - первыйГод) * Окно + х.Дата.Month - 1] += подпись;
        }

        var доли = (_смыслы ?? new СлужбаСмыслов(_база)).ДолиПоГодам(первыйГод, _сегодня);
        var годы = new List<ГодКлимата>();
        for (var год = первыйГод; год <= _сегодня.Year; год++)
            годы.Add(new ГодКлимата(год, год == _сегодня.Year || (год == первыйГод && первый > new DateOnly(год, 1, 1)), доли[год]));
        var недели = Недели(ряд, первыйГод, первый, out var крупное);

        var имена = ветки.Keys.ToDictionary(и => и, и => статьи[и].Название);
        // Passing last−2 makes the after-window end at the previous month, keeping the unfinished
        // current month out.
        var переломы = Переломы(ветки, имена, первыйГод, последний - 2, эпохи);

        return new КартинаКлимата((_сегодня.DayNumber - первый.DayNumber) / 365.25, годы,
            недели, переломы, эпохи, крупное);
    }

    /// <summary>Строка таблицы: подпись к дню года, чтобы графики ложились друг под друга.</summary>
    public static int НеделяГода(DateOnly д) => Math.Min(51, (д.DayOfYear - 1) / 7);

    /// <summary>
    /// Состояние за каждую неделю — против той же недели с соседними год и два года назад,
    /// приведённых к нынешнему уровню.
    /// </summary>
    private List<НеделяКлимата> Недели(long[] ряд, int первыйГод, DateOnly первая, out long крупное)
    {
        var последняя = (_сегодня.Year - первыйГод) * 52 + НеделяГода(_сегодня);
        var наС = (первая.Year - первыйГод) * 52 + НеделяГода(первая);

        // This is the mean positive weekly spend over the 52 weeks before н. It is 0 until a full
        // year of history exists.
        double Уровень(int н) => н - 52 < наС ? 0 : Enumerable.Range(н - 52, 52)
            .Sum(т => Math.Max(0L, ряд[т])) / 52.0;

        var недели = new List<НеделяКлимата>();
        var положительные = new List<long>();
        for (var н = наС; н <= последняя; н++)
        {
            var год = первыйГод + н / 52;
            var номер = н % 52;
            var откуда = new DateOnly(год, 1, 1).AddDays(номер * 7);
            var докуда = номер == 51 ? new DateOnly(год, 12, 31) : откуда.AddDays(6);
            var сумма = ряд[н];
            положительные.Add(Math.Max(0L, сумма));

            var уровень = Уровень(н);
            var соседи = new List<double>();
            for (var через = 1; через <= 2; через++)
            {
                var т = н - 52 * через;
                var уровеньТ = Уровень(т);
                if (уровеньТ <= 0 || уровень <= 0) continue;
                // Same week ±1 in one and two years back, each rescaled by the ratio of the
                // current level to that year's level.
                for (var шаг = -1; шаг <= 1; шаг++)
                    if (т + шаг >= наС && т + шаг < ряд.Length)
                        соседи.Add(Math.Max(0L, ряд[т + шаг]) * уровень / уровеньТ);
            }
            // Fewer than three neighbours means no prior year had a full year of history.
            if (соседи.Count < 3)
            {
                недели.Add(new НеделяКлимата(год, номер, откуда, докуда, сумма, 0, 0, ВидПогоды.МалоИстории));
                continue;
            }
            соседи.Sort();
            var типичная = соседи[соседи.Count / 2];
            // The gap is 10% of the level, at least 1, which keeps the ratio finite when typical
            // is 0. For example, level 5000 gives gap 500. Sum 9000 against typical 4000 gives
            // 9500/4500 ≈ 2.11, ln ≈ 0.75, /0.675 ≈ 1.11, so Нагон.
            var зазор = Math.Max(уровень * Порог, 1);
            var увязка = (double)(Math.Max(0L, сумма) + зазор) / (типичная + зазор);
            var через52 = Math.Log(увязка) / 0.675;
            // Нагон is checked first, so the current week can still be marked Нагон. It is never
            // marked Затишье.
            var вид = через52 > 1 ? ВидПогоды.Нагон : н == последняя ? ВидПогоды.Текущая
                : через52 < -1 ? ВидПогоды.Затишье : ВидПогоды.Обычная;
            недели.Add(new НеделяКлимата(год, номер, откуда, докуда, сумма,
                (long)Math.Round(типичная), Math.Clamp(через52, -3, 3), вид));
        }

        положительные.Sort();
        // This is the 97th-percentile weekly positive total plus one. With 100 weeks it takes
        // index 97.
        крупное = положительные.Count == 0 ? 0
            : (long)(положительные[(int)(положительные.Count * 0.97)] * 1.0) + 1;
        return недели;
    }

    /// <summary>
    /// Состав — доля каждой первоуровневой ветки, куда уходят деньги, — скользящим окном
    /// в <see cref="Окно"/> месяцев, а перелом — это разница составов окон впритык.
    /// </summary>
    private static List<ПереломСостава> Переломы(Dictionary<Guid, long[]> ветки,
        Dictionary<Guid, string> имена, int первыйГод, int последний,
        IReadOnlyList<Эпоха> эпохи)
    {
        var М = ветки.Count == 0 ? 0 : ветки.Values.First().Length;
        var первый = Enumerable.Range(0, М).FirstOrDefault(i => ветки.Values.Any(р => р[i] != 0));
        var сила = new double[М];
        var перемены = new List<ПеременаВетки>[М];
        // m is the first month of the after-window, and the before-window needs Окно full months
        // from the first active month.
        for (var m = первый + Окно; m + Окно - 1 <= последний; m++)
        {
            var до = ветки.ToDictionary(п => п.Key, п => (double)Сумма(п.Value, m - Окно, m));
            var после = ветки.ToDictionary(п => п.Key, п => (double)Сумма(п.Value, m, m + Окно));
            var всегоДо = до.Values.Sum(x => Math.Max(0, x));
            var всегоПосле = после.Values.Sum(x => Math.Max(0, x));
            if (всегоДо <= 0 || всегоПосле <= 0) continue;
            var всеВетки = ветки.Keys.Select(в => new ПеременаВетки(имена[в],
                Math.Max(0, до[в]) / всегоДо, Math.Max(0, после[в]) / всегоПосле)).ToList();
            // Half the summed share shifts, from 0 to 1. For example, shares 0.6/0.4 moving to
            // 0.5/0.5 give 0.1.
            сила[m] = всеВетки.Sum(с => Math.Abs(с.Сдвиг)) / 2;
            перемены[m] = всеВетки.Where(с => Math.Abs(с.Сдвиг) >= 0.03)
                .OrderByDescending(с => Math.Abs(с.Сдвиг)).Take(4).ToList();
        }

        // Local maxima at or above Порог, strongest first. Equal neighbours both qualify.
        var кандидаты = Enumerable.Range(0, М)
            .Where(m => сила[m] >= Порог
                && (m == 0 || сила[m] >= сила[m - 1])
                && (m == М - 1 || сила[m] >= сила[m + 1]))
            .OrderByDescending(m => сила[m]).ToList();
        var дни = эпохи.Select(э => (э.Начало.Year - первыйГод) * Окно + э.Начало.Month - 1).ToList();
        var отмеченные = new List<int>();
        // Keep a peak only if it is at least Окно months from every kept peak and more than Окно
        // months from every epoch start.
        foreach (var m in кандидаты)
            if (отмеченные.All(в => Math.Abs(в - m) >= Окно)
                && дни.All(о => Math.Abs(о - m) > Окно))
                отмеченные.Add(m);
        return отмеченные.OrderBy(m => m).Select(m =>
            new ПереломСостава(new DateOnly(первыйГод + m / Окно, m % Окно + 1, 1),
                сила[m], перемены[m] ?? [])).ToList();
    }

    /// <summary>Средняя месячная сумма окна без трёх самых крупных месяцев.</summary>
    private static long Сумма(long[] ряд, int с, int до)
    {
        var отбор = new List<long>();
        for (var i = Math.Max(0, с); i < Math.Min(ряд.Length, до); i++)
            отбор.Add(Math.Max(0L, ряд[i]));
        отбор.Sort();
        // This drops the three largest months, but always keeps at least one. A 12-month window
        // averages its 9 smallest, with integer division.
        var костяк = Math.Max(1, отбор.Count - 3);
        return отбор.Count == 0 ? 0 : отбор.Take(костяк).Sum() / костяк;
    }
}
