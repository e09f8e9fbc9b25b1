using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/*
 * СлужбаПотока — доход и расход по месяцам для вкладки «Поток».
 * Учитываются только подтверждённые записи.
 */

public sealed class СлужбаПотока
{
    private readonly КонтекстБазы _база;
    private readonly СлужбаКурсов _курсы;

    public СлужбаПотока(КонтекстБазы база)
    {
        _база = база;
        _курсы = new СлужбаКурсов(_база);
    }

    /* Первая запись за всё время — с неё идёт давность записи. */
    public DateOnly? ПерваяЗапись() => _база.Операции.AsNoTracking()
        .Where(о => о.Подтверждена && (о.Вид == ВидОперации.Расход
            || о.Вид == ВидОперации.Доход))
        .OrderBy(о => о.Дата).Select(о => (DateOnly?)о.Дата).FirstOrDefault();

    public ПотокДенег ПоМесяцам(DateOnly с, DateOnly по, ОтборОтчёта? отбор = null)
    {
        // A reversed range gives no months and zero counters.
        if (по < с)
            return new ПотокДенег(Array.Empty<МесяцПотока>(), 0, 0, 0, 0);
        // Day totals are built once for the whole period, and each month reads its own slice from
        // them.
        var днями = ПоДням(с, по, отбор);
        var месяцы = new List<МесяцПотока>();
        /* Месяцы идут по календарю, но обрезаны границами периода: первый
         * начинается не раньше «с», последний кончается не позже «по». */
        var ячейка = new DateOnly(с.Year, с.Month, 1);
        // For example, 15 Jan to 10 Mar gives 15–31 Jan, all of February, then 1–10 Mar.
        while (ячейка <= по)
        {
            var конецМесяца = new DateOnly(ячейка.Year, ячейка.Month,
                DateTime.DaysInMonth(ячейка.Year, ячейка.Month));
            var начало = ячейка < с ? с : ячейка;
            var конец = конецМесяца > по ? по : конецМесяца;
            месяцы.Add(new МесяцПотока(начало, конец, днями.Доход(начало, конец),
                днями.Расход(начало, конец), днями.ЗаписейДохода(начало, конец),
                днями.ЗаписейРасхода(начало, конец)));
            /* Следующий месяц начинается на день позже конца текущего. */
            if (конецМесяца >= по) break;
            ячейка = конецМесяца.AddDays(1);
        }
        return new ПотокДенег(месяцы, днями.ЗаписейБезКурса,
            днями.НеУчитываетсяЗаписей, днями.НеУчитываетсяДохода,
            днями.НеУчитываетсяРасхода);
    }

    /* Месяцы, слитые в периоды выбранного шага: суммы и числа записей
     * складываются, начало берётся у первого месяца, конец — у последнего. */
    public static IReadOnlyList<МесяцПотока> ПоПериодам(
        IReadOnlyList<МесяцПотока> месяцы, ШагОтчёта шаг)
    {
        // Months are already the finest cells, so the daily step returns them unchanged.
        if (шаг == ШагОтчёта.Месяцы) 
            return месяцы;
        var слитые = new List<МесяцПотока>();
        // GroupBy keeps groups in first-seen order and items in input order, so with chronological
        // months the first and last items bound each period.
        foreach (var группа in месяцы.GroupBy(
            м => ПериодыШага.НачалоПериода(шаг, м.Начало)))
        {
            var ячейки = группа.ToList();
            слитые.Add(new МесяцПотока(ячейки[0].Начало, ячейки[^1].Конец,
                ячейки.Sum(м => м.Доход), ячейки.Sum(м => м.Расход),
                ячейки.Sum(м => м.ЗаписейДохода), ячейки.Sum(м => м.ЗаписейРасхода)));
        }
        return слитые;
    }

    /* Доход, расход и их состав на любые даты. Все расчёты здесь идут через
     * подсчёт. */
    public ДоходРасходПоДням ПоДням(DateOnly с, DateOnly по, ОтборОтчёта? отбор = null)
        => new ПодсчётДоходаРасхода(_база, _курсы).Деньгами(с, по, отбор);

    /* Текущий месяц — с первого числа по сегодняшний день. */
    public МесяцПотока ЭтотМесяц(DateOnly сегодня)
        => ПоМесяцам(new DateOnly(сегодня.Year, сегодня.Month, 1), сегодня,
            отбор: null).Месяцы[0];

    /* Поток, пересчитанный в выбранную валюту. Если для какого-то месяца
     * курса нет, вместо сумм возвращается дата конца этого месяца. */
    public (IReadOnlyList<МесяцПотока>? Месяцы, DateOnly? ПервыйБезКурса)
        ВЕдинице(IReadOnlyList<МесяцПотока> месяцы, Guid показИд)
    {
        var базовая = _курсы.Базовая;
        // With no base currency, or when the base is the display currency, sums pass through
        // unconverted.
        if (базовая == null || показИд == базовая.Ид)
            return (месяцы, null);
        var результат = new List<МесяцПотока>(месяцы.Count);
        foreach (var мес in месяцы)
        {
            // Each month converts at the rate on its clipped end date, not on its calendar month
            // end.
            var доход = _курсы.Перевести(мес.Доход, базовая.Ид, показИд, мес.Конец);
            var расход = _курсы.Перевести(мес.Расход, базовая.Ид, показИд, мес.Конец);
            // One missing rate discards the whole list, so a partly converted set of months is
            // never returned.
            if (доход == null || расход == null)
                return (null, мес.Конец);
            // Dates and record counts stay as they are; only the sums change.
            результат.Add(мес with { Доход = доход.Value, Расход = расход.Value });
        }
        return (результат, null);
    }
}
