/*
 * Works out a project's money figures from confirmed operations. Ветка collects a project and its
 * descendants, and the other methods take that id list together with a date range. Each line of an
 * operation's split is attributed to the project set on that line, and to the operation's project
 * only when the line has none. Amounts are converted into the base unit from СлужбаКурсов. The
 * unit is read from the first movement found for the operation.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Траты проектов: по подтверждённым операциям, привязанным к проекту строкой
/// разбиения (строка.ПроектИд) или без разбиения (операция.ПроектИд). По статьям, с учётом
/// возвратов: расходное внутри дохода проекта вычитается.
/// </summary>
public static class ТратыПроектов
{
    /// <summary>
    /// Returns an empty list when the id is null or names no project. Otherwise it returns the
    /// project together with every project whose Путь starts with its Путь.
    /// </summary>
    public static List<Guid> Ветка(КонтекстБазы база, Guid? проектИд)
    {
        if (проектИд is not { } ид) return [];
        var проект = база.Проекты.AsNoTracking().FirstOrDefault(п => п.Ид == ид);
        if (проект is null) return [];
        return база.Проекты.AsNoTracking()
            .Where(п => п.Путь.StartsWith(проект.Путь)).Select(п => п.Ид).ToList();
    }

    /// <summary>
    /// Returns the earliest date of a confirmed operation in [с, по] that has a line attributed to
    /// the given projects. It returns null when the list is empty or nothing matches, because Min
    /// over nullable dates yields null on an empty set.
    /// </summary>
    public static DateOnly? ПерваяЗапись(
        КонтекстБазы база, List<Guid> проекты, DateOnly с, DateOnly по)
    {
        if (проекты.Count == 0) return null;
        return база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(h => h.о.Подтверждена && h.о.Дата >= с && h.о.Дата <= по
                && (h.р.ПроектИд != null && проекты.Contains((Guid)h.р.ПроектИд)
                    || h.р.ПроектИд == null && h.о.ПроектИд != null
                        && проекты.Contains((Guid)h.о.ПроектИд)))
            .Select(h => (DateOnly?)h.о.Дата).Min();
    }

    /// <summary>
    /// Gives the total of Оплаты, so it holds the same filters, conversion and rounding.
    /// </summary>
    public static long Получено(КонтекстБазы база, List<Guid> проекты, DateOnly с, DateOnly по)
        => Оплаты(база, проекты, с, по).Sum(о => о.Сумма);

    /// <summary>
    /// Builds one payment per (operation, project) pair from confirmed income lines. An income
    /// split between two projects of the branch gives two payments.
    /// </summary>
    public static List<ОплатаПроекта> Оплаты(
        КонтекстБазы база, List<Guid> проекты, DateOnly с, DateOnly по)
    {
        if (проекты.Count == 0) return [];
        var строки = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(h => h.о.Подтверждена && h.о.Вид == ВидОперации.Доход
                && h.о.Дата >= с && h.о.Дата <= по
                && (h.р.ПроектИд != null && проекты.Contains((Guid)h.р.ПроектИд)
                    || h.р.ПроектИд == null && h.о.ПроектИд != null
                        && проекты.Contains((Guid)h.о.ПроектИд)))
            .Select(h => new
            {
                h.о.Ид, h.о.Дата, h.о.КонтактИд,
                ПроектИд = h.р.ПроектИд ?? h.о.ПроектИд, h.р.СтатьяИд, h.р.Сумма,
            })
            .ToList();
        var расходные = Возврат.РасходныеСтатьи(база);
        // Income lines whose article passes Возврат.Это are left out here. ПоСтатьям counts those
        // same lines against expenses instead.
        строки = строки.Where(х => !Возврат.Это(ВидОперации.Доход, х.СтатьяИд, расходные)).ToList();
        var курсы = new СлужбаКурсов(база);
        var иды = строки.Select(х => х.Ид).Distinct().ToList();
        var движения = база.Движения.AsNoTracking()
            .Where(д => иды.Contains(д.ОперацияИд))
            .Select(д => new { д.ОперацияИд, д.ЕдиницаИд })
            .ToList();
        // An operation with several movements takes the unit of the first one returned.
        var единицаЗаписи = движения.GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
        var базовая = курсы.Базовая?.Ид;
        // Returns the amount unchanged when there is no base unit, when the operation has no
        // movement, or when it is already in base. It also keeps the raw amount when ВБазовой
        // gives null.
        long ВБазовую(long сумма, Guid запись, DateOnly дата)
        {
            if (базовая is null || !единицаЗаписи.TryGetValue(запись, out var ед)
                || ед == базовая) return сумма;
            // Rounding is away from zero, so a converted 12.5 becomes 13 and -12.5 becomes -13.
            return (long)Math.Round(курсы.ВБазовой(сумма, ед, дата) ?? сумма, MidpointRounding.AwayFromZero);
        }
        // Each line is converted before summing, and pairs that total 0 are dropped.
        return строки.GroupBy(х => (х.Ид, х.ПроектИд))
            .Select(г => new ОплатаПроекта(
                г.Key.Ид, г.First().Дата, г.First().КонтактИд, г.Key.ПроектИд,
                г.Sum(х => ВБазовую(х.Сумма, х.Ид, х.Дата))))
            .Where(о => о.Сумма != 0)
            .ToList();
    }

    /// <summary>
    /// Groups expenses by article for the branch and period. Each entry carries the net amount and
    /// the number of distinct operations behind it.
    /// </summary>
    public static List<СтатьяТратМашины> ПоСтатьям(
        КонтекстБазы база, List<Guid> проекты, DateOnly с, DateOnly по)
    {
        if (проекты.Count == 0) return [];
        var строки = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(h => h.о.Подтверждена
                && (h.о.Вид == ВидОперации.Расход || h.о.Вид == ВидОперации.Доход)
                && h.о.Дата >= с && h.о.Дата <= по
                && (h.р.ПроектИд != null && проекты.Contains((Guid)h.р.ПроектИд)
                    || h.р.ПроектИд == null && h.о.ПроектИд != null
                        && проекты.Contains((Guid)h.о.ПроектИд)))
            .Select(h => new { h.о.Ид, h.о.Дата, h.о.Вид, h.р.СтатьяИд, h.р.Сумма })
            .ToList();
        var расходные = Возврат.РасходныеСтатьи(база);
        // Expense lines keep their sign. Income lines that count as returns per Возврат.Это are
        // negated. For example, an expense of 1000 and a return of 300 on one article net to 700.
        // Other income lines are discarded.
        var записи = строки
            .Where(х => х.Вид == ВидОперации.Расход || Возврат.Это(х.Вид, х.СтатьяИд, расходные))
            .Select(х => new
            {
                х.Ид, х.Дата, х.СтатьяИд,
                Сумма = х.Вид == ВидОперации.Расход ? х.Сумма : -х.Сумма,
            })
            .ToList();
        var курсы = new СлужбаКурсов(база);
        var иды = записи.Select(х => х.Ид).Distinct().ToList();
        var движения = база.Движения.AsNoTracking()
            .Where(д => иды.Contains(д.ОперацияИд))
            .Select(д => new { д.ОперацияИд, д.ЕдиницаИд })
            .ToList();
        var единицаЗаписи = движения.GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
        var базовая = курсы.Базовая?.Ид;
        long ВБазовую(long сумма, Guid запись, DateOnly дата)
        {
            if (базовая is null || !единицаЗаписи.TryGetValue(запись, out var ед)
                || ед == базовая) return сумма;
            return (long)Math.Round(курсы.ВБазовой(сумма, ед, дата) ?? сумма, MidpointRounding.AwayFromZero);
        }
        // All article names are loaded. An article missing from them is shown as "—".
        var названия = база.Статьи.AsNoTracking().ToDictionary(х => х.Ид, х => х.Название);
        return записи
            .GroupBy(х => х.СтатьяИд)
            .Select(г => new СтатьяТратМашины(
                г.Key, названия.GetValueOrDefault(г.Key) ?? "—",
                г.Sum(х => ВБазовую(х.Сумма, х.Ид, х.Дата)),
                г.Select(х => х.Ид).Distinct().Count()))
            .Where(х => х.Сумма != 0)
            .OrderByDescending(х => х.Сумма)
            .ToList();
    }
}
