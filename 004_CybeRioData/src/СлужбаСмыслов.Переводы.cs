/*
 * Builds per-meaning totals from calculation rows and from transfers between accounts. Переводы
 * loads confirmed transfer and exchange movements within a period, drops operations listed by
 * ВнеИтогов.Записи and groups the rest by operation id and date. Сложить converts each row and
 * transfer into the base currency through СлужбаКурсов. It accumulates sums per meaning, per item,
 * per item and meaning pair, and per receiving account. Anything it cannot convert is counted as
 * out of totals. Its transfer parameter has the same grouped shape that Переводы returns.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Подсчёт операций по смыслам.
/// </summary>
public sealed partial class СлужбаСмыслов
{
    /// <summary>
    /// Движения подтверждённых переводов и разменов с датой в периоде,
    /// кроме записей вне итогов, сгруппированные по операции.
    /// </summary>
    /// <param name="с">Дата, с которой операции; раньше Правдоподобно не берутся.</param>
    /// <param name="по">Дата, по которую операции.</param>
    private List<IGrouping<(Guid Ид, DateOnly Дата), ДвижениеПодсчёта>> Переводы(DateOnly с, DateOnly по)
    {
        // Any start earlier than Правдоподобно is raised to it, so both the out-of-totals lookup
        // and the query use the same bounded period.
        if (с < Правдоподобно)
        {
            с = Правдоподобно;
        }
        // The exclusion set is built before the query runs and is only checked in memory, after
        // ToList.
        HashSet<Guid> вне = ВнеИтогов.Записи(dbContext, с, по);
        // The join keeps one row per movement, so a transfer yields at least two grouped entries.
        // ToList materializes the rows before the HashSet filter and the grouping run.
        return [.. dbContext.Движения
            .AsNoTracking()
            .Join(
                dbContext.Операции.AsNoTracking(),
                д => д.ОперацияИд,
                о => о.Ид,
                (д, о) => new { д, о })
            .Where(h => h.о.Подтверждена
                && (h.о.Вид == ВидОперации.Перевод || h.о.Вид == ВидОперации.Обмен)
                && h.о.Дата >= с && h.о.Дата <= по)
            .Select(h => new
            {
                h.о.Ид,
                h.о.Дата,
                h.д.СчётИд,
                h.д.ЕдиницаИд,
                h.д.Сумма,
            })
            .ToList()
            .Where(д => !вне.Contains(д.Ид))
            .GroupBy(
                д => (д.Ид, д.Дата),
                д => new ДвижениеПодсчёта(д.Дата, д.СчётИд, д.ЕдиницаИд, д.Сумма))];
    }

    /// <summary>
    /// Суммы по смыслам, статьям и парам статья и смысл из строк подсчёта,
    /// а также переносы переводами между счетами разных смыслов. Строки и
    /// переводы, которые не привести к базовой валюте, считаются вне итогов.
    /// </summary>
    private static Подсчёт Сложить(
        IEnumerable<СтрокаПодсчёта> строки,
        IEnumerable<IGrouping<(Guid Ид, DateOnly Дата), ДвижениеПодсчёта>> переводы,
        ОсноваПодсчёта основа)
    {
        СлужбаКурсов курсы = основа.Курсы;
        // Each meaning starts at zero. The keys of this dictionary decide which meanings count as
        // tracked in every later ContainsKey check.
        Dictionary<Guid, decimal> суммы = основа.Смыслы.ToDictionary(х => х.Ид, _ => 0m);
        Dictionary<Guid, decimal> статьи = [];
        Dictionary<Guid, decimal> операции = [];
        Dictionary<Guid, decimal> поступления = [];
        Dictionary<(Guid, Guid?), decimal> пары = [];
        decimal безСмысла = 0;
        decimal вКучах = 0;
        decimal выведено = 0;
        decimal доходы = 0;
        HashSet<Guid> вне = [];
        foreach (СтрокаПодсчёта строка in строки)
        {
            bool расходная = основа.Расходные.Contains(строка.СтатьяИд);
            // A row is used only if its item is an expense item, or if it is an income operation
            // on an income item. All other rows are skipped.
            if (!расходная && !(строка.Вид == ВидОперации.Доход && основа.Доходные.Contains(строка.СтатьяИд)))
            {
                continue;
            }
            // A row without a unit is treated like one whose rate is missing.
            decimal? приходится = строка.ЕдиницаИд is { } ед
                ? курсы.ВБазовой(строка.Сумма, ед, строка.Дата)
                : null;
            if (приходится is not { } сумма)
            {
                // Only unconvertible expense rows are counted as out of totals, by row id.
                // Unconvertible income-only rows are dropped without a trace.
                if (расходная)
                {
                    вне.Add(строка.Ид);
                }
                continue;
            }
            if (!расходная)
            {
                доходы += сумма;
                continue;
            }
            // Income booked on an expense item reduces that item. For example, a 500 refund adds
            // -500 to the item, its pair and its meaning.
            if (строка.Вид == ВидОперации.Доход)
            {
                сумма = -сумма;
            }
            статьи[строка.СтатьяИд] = статьи.GetValueOrDefault(строка.СтатьяИд) + сумма;
            // Only rows carrying their own meaning reach this total, not rows that inherit a
            // meaning from their item.
            if (строка.СмыслИд is { })
            {
                операции[строка.СтатьяИд] = операции.GetValueOrDefault(строка.СтатьяИд) + сумма;
            }
            // A row without its own meaning falls back to its item's meaning, if the item has one.
            Guid? смысл = строка.СмыслИд ?? основа.СмыслСтатьи.GetValueOrDefault(строка.СтатьяИд);
            // Смысл, которого нет среди подсчитываемых, в парах не различается.
            Guid? смыслПары = смысл is { } известный && суммы.ContainsKey(известный) ? смысл : null;
            пары[(строка.СтатьяИд, смыслПары)] = пары.GetValueOrDefault((строка.СтатьяИд, смыслПары)) + сумма;
            if (смысл is { } учтённый && суммы.ContainsKey(учтённый))
            {
                суммы[учтённый] += сумма;
                continue;
            }
            // Rows with an unknown or untracked meaning go to the no-meaning total. Among them,
            // rows on heap items are also added to вКучах.
            безСмысла += сумма;
            if (основа.СтатьиКуч.Contains(строка.СтатьяИд))
            {
                вКучах += сумма;
            }
        }
        foreach (var группа in переводы)
        {
            // Only the first negative and the first positive movement are used. Groups lacking
            // either one are ignored.
            ДвижениеПодсчёта? снятие = группа.FirstOrDefault(д => д.Сумма < 0);
            ДвижениеПодсчёта? принятие = группа.FirstOrDefault(д => д.Сумма > 0);
            if (снятие is null || принятие is null)
            {
                continue;
            }
            (Guid? учтённый, ВидСчёта вид) = основа.Счета.GetValueOrDefault(снятие.СчётИд);
            Guid? учтённыйПриёмника = основа.Счета.GetValueOrDefault(принятие.СчётИд).Item1;
            // A receipt is recorded when the receiving account has no meaning or a different one.
            // Receipts that cannot be converted are skipped silently.
            if (учтённыйПриёмника is null || учтённый != учтённыйПриёмника)
            {
                if (курсы.ВБазовой(принятие.Сумма, принятие.ЕдиницаИд, принятие.Дата) is { } поступило)
                {
                    поступления[принятие.СчётИд] = поступления.GetValueOrDefault(принятие.СчётИд) + поступило;
                }
            }
            // Transfers between accounts of the same meaning move nothing between shares.
            if (учтённый != учтённыйПриёмника)
            {
                // Перевод на счёт подсчитываемого смысла переносит сумму в его долю.
                if (учтённыйПриёмника is { } приёмник && суммы.ContainsKey(приёмник))
                {
                    if (курсы.ВБазовой(принятие.Сумма, принятие.ЕдиницаИд, принятие.Дата) is { } переносится)
                    {
                        суммы[приёмник] += переносится;
                    }
                    else
                    {
                        // Operation ids are added to the same set as row ids, so the final count
                        // mixes both kinds.
                        вне.Add(группа.Key.Ид);
                    }
                    continue;
                }
                // Перевод со счёта со смыслом, кроме долгового, выводит сумму из смысла.
                if (учтённый is not null && вид != ВидСчёта.Долг)
                {
                    // The withdrawal is negative, so it is negated. A -300 withdrawal adds 300 to
                    // выведено.
                    if (курсы.ВБазовой(-снятие.Сумма, снятие.ЕдиницаИд, снятие.Дата) is { } выводится)
                    {
                        выведено += выводится;
                    }
                    else
                    {
                        вне.Add(группа.Key.Ид);
                    }
                }
            }
        }
        // Math.Round rounds midpoints to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
        return new Подсчёт(
            new ДолиСмыслов([.. основа.Смыслы.Select(х => new ДоляСмысла(
                х.Ид, х.Название, х.Цвет, х.Значок, (long)Math.Round(суммы[х.Ид])))],
                (long)Math.Round(безСмысла),
                (long)Math.Round(вКучах),
                (long)Math.Round(выведено),
                вне.Count),
            статьи,
            операции,
            поступления,
            пары,
            доходы);
    }
}
