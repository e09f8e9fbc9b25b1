/*
 * Builds the "Куда?" flow for a period: signed sums by article for expenses and income, plus a
 * separate per-account total of exchanges and transfers that touch non-money accounts. Records
 * come from СтрокиОтрезка and are narrowed by the passed filter. The transfer movements are read
 * straight from the database and narrowed by Отбор and the passed filter. FlowSignCalculator then
 * turns both sets into the result.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Построение отчёта «Куда?» по дереву статей за отрезок.
/// </summary>
public sealed partial class СлужбаОтчётаКуда
{
    /// <summary>
    /// Поток по статьям: приходы, расходы и перенос денег меж счетами (обмен, разница курса) отдельно.
    /// Если задан отбор (переданный или <see cref="Отбор"/>), в поток попадают лишь прошедшие его операции.
    /// </summary>
    public ПотокПоСтатьям ПотокПоСтатьям (Отрезок отрезок, ОтборОтчёта? отбор = null)
    {
        var (записи, идиСтатей) = СтрокиОтрезка(отрезок);
        var идиВзятых = ВзятыеЗаписи(отрезок);
        // A null or empty filter keeps every record. A null отсчёты means there is no account
        // restriction, so only the participant check applies.
        if (отбор is not null && !отбор.Пусто) {
            var отсчёты = отбор.ЗаписиСчетов(dbContext, отрезок.С, отрезок.По);
            записи = записи.Where(с => (отсчёты == null || отсчёты.Contains(с.Ид)) && отбор.ПоКто(с.УчастникИд)).ToList();
            // The taken-ids set is rebuilt from the filtered records, so НеДеньгами sees only
            // records that passed.
            идиВзятых = записи.Select(с => с.Ид).ToHashSet();
        }
        var расходные = Расходные;
        var суммы = СложитьПоСтатьям(записи, идиСтатей, с => Возврат.ЗнакРасхода(с.Вид, с.СтатьяИд, расходные));
        // Each amount returned by НеДеньгами is subtracted from that key's sum; a key with no sum
        // yet starts from zero.
        foreach (var (запись, сумма) in НеДеньгами(отрезок, идиВзятых)) {
            суммы[запись] = суммы.GetValueOrDefault(запись) - сумма;
        }
        // Income records count +1 and every other kind counts -1.
        var знаковые = СложитьПоСтатьям(записи, идиСтатей, с => с.Вид == ВидОперации.Доход ? 1 : -1);
        var статьи = dbContext.Статьи.AsNoTracking().ToList();
        var счета = dbContext.Счета.AsNoTracking().ToDictionary(с => с.Ид);
        // Only confirmed Обмен and Перевод operations are read, with both period ends inclusive.
        var входящие = dbContext.Движения.AsNoTracking()
            .Join(dbContext.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид,
                (д, о) => new { д, о })
            .Where(h => h.о.Дата >= отрезок.С && h.о.Дата <= отрезок.По && h.о.Подтверждена
                && (h.о.Вид == ВидОперации.Обмен || h.о.Вид == ВидОперации.Перевод))
            .Select(h => new { h.о.Ид, h.о.Дата, h.д.СчётИд, h.д.ЕдиницаИд, h.д.Сумма, h.о.УчастникИд })
            .ToList();
        // Each non-empty filter keeps a whole operation if any one of its movements passes both
        // the participant and the account check.
        foreach (var отбА in new[] { Отбор, отбор }) {
            if (отбА is not { Пусто: false }) {
                continue;
            }
            var прошли = входящие
                .GroupBy(д => д.Ид)
                .Where(г => г.Any(д => отбА.ПоКто(д.УчастникИд) && отбА.ПоСчёту(д.СчётИд)))
                .Select(г => г.Key)
                .ToHashSet();
            входящие = входящие.Where(д => прошли.Contains(д.Ид)).ToList();
        }
        var обмениСчетам = new Dictionary<Guid, decimal>();
        foreach (var г in входящие.GroupBy(д => д.Ид)) {
            // Movements on accounts missing from счета do not count as non-money.
            if (!г.Any(д => счета.TryGetValue(д.СчётИд, out var сч) && сч.Вид != ВидСчёта.Деньги)) {
                continue;
            }
            foreach (var д in г) {
                // Debt accounts are skipped, and so are amounts that ВБазовой cannot convert.
                if (счета.TryGetValue(д.СчётИд, out var м) && м.Вид != ВидСчёта.Долг
                    && _курсы.ВБазовой(д.Сумма, д.ЕдиницаИд, д.Дата) is { } у) {
                    обмениСчетам[д.СчётИд] = обмениСчетам.GetValueOrDefault(д.СчётИд) + у;
                }
            }
        }
        var калькулятор = new FlowSignCalculator { Owner = this, отрезок = отрезок, статьи = статьи, счета = счета, отбор = отбор ?? Отбор };
        // Zero totals are dropped, and larger absolute totals come first, so -500 sorts before
        // 300.
        var переводы = обмениСчетам
            .Select(калькулятор.ToTransferItem)
            .Where(п => п.Сумма != 0)
            .OrderByDescending(п => Math.Abs(п.Сумма))
            .ToList();
        var расходы = калькулятор.BuildFlow(ТипСтатьи.Расход, суммы, true);
        var приходы = калькулятор.BuildFlow(ТипСтатьи.Доход, знаковые, false);
        // возвраты is read only after both BuildFlow calls have run.
        return new ПотокПоСтатьям(приходы, расходы, переводы, калькулятор.возвраты);
    }
}
