/*
 * Reads account history without change tracking. Opening balances come back summed per operation
 * and sorted by date, then id. Operations that touch an account come back with their movements,
 * plus the other members of their groups. For accounts with loan parameters, expenses are also
 * matched by note prefix.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Логика счетов и книги записей.</summary>
public sealed partial class СлужбаСчетов
{
    /// <summary>
    /// Direction-blind: swapping the two ids yields the same matches.
    /// </summary>
    private static Func<СтрокаСценария, bool> ПереводМеждуВСценарии(Guid а, Guid б) =>
        с => (с.СчётИд == а && с.СчётКудаИд == б) || (с.СчётИд == б && с.СчётКудаИд == а);

    /// <summary>
    /// Суммы движений по счёту в каждой операции ввода остатка, по дате и идентификатору.
    /// </summary>
    private List<(Guid Счёт, DateOnly Дата, long Сумма)> НачальныеОстатки(Guid счётИд) =>
        dbContext.Операции.AsNoTracking()
            .Join(dbContext.Движения.AsNoTracking(), о => о.Ид, д => д.ОперацияИд, (о, д) => new { о, д })
            .Where(h => h.о.Вид == ВидОперации.НачальныйОстаток && h.д.СчётИд == счётИд)
            .Select(h => new { h.о.Ид, h.о.Дата, h.д.Сумма })
            .AsEnumerable()
            .GroupBy(х => (х.Ид, х.Дата))
            .Select(г => (г.Key.Ид, г.Key.Дата, Сумма: г.Sum(х => х.Сумма)))
            .OrderBy(х => х.Дата).ThenBy(х => х.Ид)
            .ToList();

    /// <summary>
    /// Операции с движениями по счёту и другие операции из их групп.
    /// </summary>
    private (List<Операция> Обычные, List<Операция> МеждуСчетами) ЗаписиСоСчётом(Guid ид)
    {
        // Materialised so later queries can use it in Contains.
        var своиИды = dbContext.Движения.AsNoTracking().Where(д => д.СчётИд == ид)
            .Select(д => д.ОперацияИд).Distinct().ToList();
        var обычные = dbContext.Операции.AsNoTracking().Include(о => о.Движения)
            .Where(о => своиИды.Contains(о.Ид)).ToList();
        // Operations without a group are skipped.
        var группы = обычные.Where(о => о.ГруппаИд != null).Select(о => о.ГруппаИд!.Value).Distinct().ToList();
        // The query is skipped when no groups exist. It excludes the account's own operations so
        // none appears in both lists.
        var клиенты = группы.Count == 0
            ? new List<Операция>()
            : dbContext.Операции.AsNoTracking().Include(о => о.Движения)
                .Where(о => о.ГруппаИд != null && группы.Contains(о.ГруппаИд.Value) && !своиИды.Contains(о.Ид)).ToList();
        // Расходы по кредиту находятся по началу примечания,
        // а не по содержимому движений.
        var договор = ПараметрыКредитов.Прочитать(dbContext, ид);
        if (договор != null)
        {
            // For a loan named "Авто" the prefix is "Кредит «Авто»". The closing quote keeps
            // "Кредит «Автомобиль»" from matching.
            var начало = "Кредит «" + договор.Название + "»";
            // The id filter runs in memory after ToList. This keeps an operation already found via
            // movements from being added twice.
            var взятые = обычные.Select(х => х.Ид).Concat(своиИды).ToHashSet();
            обычные.AddRange(dbContext.Операции.AsNoTracking().Include(о => о.Движения)
                .Where(о => о.Вид == ВидОперации.Расход && о.ГруппаИд == null
                            && о.Примечание != null && о.Примечание.StartsWith(начало))
                .ToList().Where(х => !взятые.Contains(х.Ид)));
        }
        return (обычные, клиенты);
    }
}
