using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed class СлужбаПрочности
{
    private readonly КонтекстБазы _база;
    private readonly СлужбаКурсов _курсы;

    /// <summary>Размер окна в месяцах.</summary>
    private const int МесяцевРяда = 6;

    public СлужбаПрочности(КонтекстБазы база)
    {
        _база = база;
        _курсы = new СлужбаКурсов(_база);
    }

    /// <summary>
    /// Запас прочности на дату: окно из шести месяцев до текущего (месяц сегодняшнего дня сюда
    /// не входит). Медианы берутся по месяцам окна.
    /// </summary>
    public ЗапасПрочности Посчитать(DateOnly сегодня) =>
        ПосчитатьРяд(сегодня).Запас;

    internal РядПрочности ПосчитатьРяд(DateOnly сегодня)
    {
        var текущий = new DateOnly(сегодня.Year, сегодня.Month, 1);
        // Расход окна раскладывается по статьям и поправкам (СтатьяИд, Поправка).
        var траты = new Dictionary<(Guid, Guid?), decimal>();
        // The window covers the six months before the current month. Leading empty months are
        // dropped, but empty months after the first recorded one count as zero.
        var окно = Окно(Ряд(текущий.AddMonths(-МесяцевРяда), текущий, траты));
        var счета = new СлужбаКапитала(_база, null).НаДату(сегодня);
        long свободный = счета.ПоВиду(ВидСчёта.Деньги);
        long медианаРасхода = Медиана(окно.Select(м => (decimal)м.Расход).ToList());
        long медианаДоходов = Медиана(окно.Select(м => (decimal)м.Доход).ToList());
        long долги = Медиана(окно.Select(м => (decimal)м.ПоДолгам).ToList());
        // Because this uses the median, repayments in only 2 of 6 months give a sorted series
        // [0,0,0,0,x,y], a median of 0 and no debts.
        bool естьДолги = долги > 0;
        // На сколько месяцев обычного расхода хватит свободных счетов.
        decimal? запас = медианаРасхода <= 0 ? null : (decimal)свободный / медианаРасхода;
        // Доля дохода, уходящая на погашение долгов.
        decimal? доляДолгов = !естьДолги || медианаДоходов <= 0 ? null : (decimal)долги / медианаДоходов;
        long доходы = окно.Sum(м => м.Доход);
        long расходы = окно.Sum(м => м.Расход);
        // Доля дохода, оставшаяся после расходов за всё окно.
        decimal? нормаСбережений = доходы <= 0 ? null : (decimal)(доходы - расходы) / доходы;
        return new РядПрочности(
            new ЗапасПрочности(свободный, медианаРасхода, запас, естьДолги, долги, медианаДоходов, доляДолгов, нормаСбережений, окно),
            траты,
            счета.ПоВиду(ВидСчёта.Вложение));
    }

    /// <summary>
    /// Медиана обычного расхода по окну для каждого месяца от первого до текущего; ключ — номер
    /// месяца (Ключ). Для прошедших месяцев окно заканчивается самим месяцем, для текущего —
    /// предыдущим.
    /// </summary>
    internal Dictionary<int, long> ОбычныеМесяцы(DateOnly первый, DateOnly сегодня)
    {
        var текущий = new DateOnly(сегодня.Year, сегодня.Month, 1);
        первый = new DateOnly(первый.Year, первый.Month, 1);
        if (первый > текущий)
            первый = текущий;
        var ряд = Ряд(
            первый.AddMonths(-МесяцевРяда),
            текущий, null);
        var месяца = new Dictionary<int, long>();
        for (var месяц = первый; месяц <= текущий; месяц = месяц.AddMonths(1))
        {
            // ряд starts six months before первый, so a month's position is its distance from
            // первый plus six. For example, первый = March and месяц = May gives 2 + 6 = 8.
            int индекс = Ключ(месяц) - Ключ(первый) + МесяцевРяда;
            // конец is exclusive. A past month's window ends with the month itself. The current
            // month is never in ряд, so its window ends with the previous month and конец equals
            // ряд.Count.
            int конец = месяц == текущий ? индекс : индекс + 1;
            // This takes the six positions before конец. Окно then drops the leading months that
            // have no records.
            var срез = Окно(ряд.Skip(конец - МесяцевРяда).Take(МесяцевРяда));
            // A median over fewer than two months with data is not stored for that month.
            if (срез.Count < 2)
                continue;
            long медиана = Медиана(срез.Select(х => (decimal)х.Расход).ToList());
            if (медиана > 0)
                месяца[Ключ(месяц)] = медиана;
        }
        return месяца;
    }

    /// <summary>
    /// This is a continuous month number that stays in order across years. For example, March 2024
    /// gives 2024 * 12 + 2 = 24290.
    /// </summary>
    private static int Ключ(DateOnly д) => д.Year * 12 + д.Month - 1;

    /// <summary>
    /// Окно начинается с первого месяца, где есть хоть одна запись: пустые месяцы до него
    /// отбрасываются.
    /// </summary>
    private static List<МесяцПрочности> Окно(IEnumerable<(МесяцПрочности, bool)> ряд) =>
        ряд.SkipWhile(х => !х.Item2).Select(х => х.Item1).ToList();

    /// <returns>
    /// Месяца без дыр, каждый с признаком «в месяце есть хоть одна запись».
    /// </returns>
    /// <param name="траты">
    /// Расход по статьям и поправкам (СтатьяИд, Поправка), копится сюда;
    /// null там, где разбор не нужен.
    /// </param>
    private List<(МесяцПрочности, bool)> Ряд(DateOnly с,
                                            DateOnly текущий,
                                            Dictionary<(Guid, Guid?), decimal>? траты)
    {
        var расходные = Возврат.РасходныеСтатьи(_база);
        // Долговые счета: поступления на них считаются погашением долга.
        var долговые = _база.Счета.AsNoTracking()
            .Where(сч => сч.Вид == ВидСчёта.Долг && !сч.ЭтоГруппа)
            .Select(сч => сч.Ид)
            .ToHashSet();
        var личные = new[] { (int)ВидОперации.Расход, (int)ВидОперации.Доход };
        var строки = _база.Разбиения
            .AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(х => х.о.Подтверждена && х.о.Дата >= с && х.о.Дата < текущий && личные.Contains((int)х.о.Вид))
            .Select(х => new
            {
                х.о.Ид,
                х.о.Дата,
                х.о.Вид,
                х.р.СтатьяИд,
                х.р.Сумма,
                х.о.Примечание,
                ПримечаниеСтроки = х.р.Примечание,
                Поправка = х.р.СмыслИд,
            })
            .ToList()
            .Where(х => !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки))
            .ToList();
        var вне = ВнеИтогов.Записи(_база, с, текущий);
        if (вне.Count > 0)
            строки = строки.Where(х => !вне.Contains(х.Ид)).ToList();
        // Единица каждой операции берётся по первому её движению.
        var валюта = _база.Движения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(х => х.о.Подтверждена && х.о.Дата >= с && х.о.Дата < текущий
                        && (х.о.Вид == ВидОперации.Расход || х.о.Вид == ВидОперации.Доход))
            .Select(х => new { х.д.ОперацияИд, х.д.ЕдиницаИд })
            .ToList()
            .GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
        var погашения = new List<(DateOnly Дата, long Сумма, Guid ЕдиницаИд)>();
        if (долговые.Count != 0)
        {
            погашения = _база.Движения.AsNoTracking()
                .Join(_база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
                .Where(х => х.о.Подтверждена && х.о.Дата >= с && х.о.Дата < текущий
                            && (х.о.Вид == ВидОперации.Перевод || х.о.Вид == ВидОперации.Обмен)
                            && долговые.Contains(х.д.СчётИд) && х.д.Сумма > 0)
                .Select(х => new { х.о.Дата, х.д.Сумма, х.д.ЕдиницаИд })
                .ToList()
                .Select(х => (х.Дата, х.Сумма, х.ЕдиницаИд))
                .ToList();
        }

        var строкиПо = строки.ToLookup(х => Ключ(х.Дата));
        var долгиПо = погашения.ToLookup(х => Ключ(х.Дата));
        var ряд = new List<(МесяцПрочности, bool)>();
        // Every month is added, even one with no records, so positions stay aligned with Ключ
        // offsets in ОбычныеМесяцы.
        for (var месяц = с; месяц < текущий; месяц = месяц.AddMonths(1))
        {
            decimal доход = 0, расх = 0, поДолгам = 0;
            bool есть = false;
            foreach (var х in строкиПо[Ключ(месяц)])
            {
                // An operation with no movement has no unit and is skipped. It does not mark the
                // month as having data.
                if (!валюта.TryGetValue(х.Ид, out var единица))
                {
                    continue;
                }
                if (_курсы.ВБазовой(х.Сумма, единица, х.Дата) is not { } м)
                {
                    continue;
                }
                // A month counts as having data only after at least one amount converts.
                есть = true;
                if (Возврат.ЭтоДоход(х.Вид, х.СтатьяИд, расходные))
                {
                    доход += м;
                }
                else
                {
                    // The sign comes from Возврат.ЗнакРасхода, so a line can lower the month's
                    // spending.
                    decimal запись = Возврат.ЗнакРасхода(х.Вид, х.СтатьяИд, расходные) * м;
                    расх += запись;
                    if (траты != null)
                    {
                        // These totals cover the whole window, not a single month.
                        траты[(х.СтатьяИд, х.Поправка)] = траты.GetValueOrDefault((х.СтатьяИд, х.Поправка)) + запись;
                    }
                }
            }
            foreach (var х in долгиПо[Ключ(месяц)])
            {
                if (_курсы.ВБазовой(х.Сумма, х.ЕдиницаИд, х.Дата) is not { } м)
                {
                    continue;
                }
                поДолгам += м;
                есть = true;
            }
            // Each month is rounded to minor units separately, so the window totals are sums of
            // rounded values.
            ряд.Add((new МесяцПрочности(месяц, Деньги.ДоМинорной(доход), Деньги.ДоМинорной(расх), Деньги.ДоМинорной(поДолгам)), есть));
        }
        return ряд;
    }

    /// <summary>Медиана ряда, округлённая до целой минорной; ноль для пустого ряда.</summary>
    private static long Медиана(IReadOnlyList<decimal> ряд) =>
        ряд.Count == 0 ? 0 : (long)Math.Round(СлужбаПрогноза.Медиана(ряд));
}
