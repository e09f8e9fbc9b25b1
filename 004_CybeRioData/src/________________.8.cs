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
        if (отбор is not null && !отбор.Пусто) {
            var отсчёты = отбор.ЗаписиСчетов(dbContext, отрезок.С, отрезок.По);
            записи = записи.Where(с => отсчёты.Contains(с.СчётИд)).ToList();
            // Taken ids are rebuilt from the filtered rows, so the non-money amounts below cover
            // only operations that passed the filter.
            идиВзятых = записи.Select(с => с.Ид).ToHashSet();
        }
        var расходные = Расходные;
        var суммы = СложитьПоСтатьям(записи, идиСтатей, с => расходные.Contains(с.Вид) ? -1 : 1);
        foreach (var (запись, сумма) in НеДеньгами(отрезок, идиВзятых)) {
            суммы[запись] = суммы.GetValueOrDefault(запись) - сумма;
        }
        var знаковые = СложитьПоСтатьям(записи, идиСтатей, с => с.Знак);
        var статьи = dbContext.Статьи.AsNoTracking().ToList();
        long возвраты = 0;
        var счета = dbContext.Счета.AsNoTracking().ToDictionary(с => с.Ид);
        var входящие = dbContext.Движения.AsNoTracking()
            .Join(dbContext.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид,
                (д, о) => new { д, о })
            .Where(h => h.о.Дата >= отрезок.С && h.о.Дата <= отрезок.По && h.о.Подтверждена
                && (h.о.Вид == ВидОперации.Обмен || h.о.Вид == ВидОперации.Перевод))
            .Select(h => new { h.о.Ид, h.о.Дата, h.д.СчётИд, h.д.ЕдиницаИд, h.д.Сумма, h.о.УчастникИд })
            .ToList();
        // Both the stored and the passed filter apply in turn, so each narrows the result. An
        // operation is kept whole if any of its movements matches, which keeps both legs of an
        // exchange together.
        foreach (var отбА in new[] { Отбор, отбор }) {
            if (отбА is not { Пусто: false }) {
                continue;
            }
            var прошли = входящие
                .GroupBy(д => д.Ид)
                .Where(г => г.Any(д => MatchesParticipantAndAccount(отбА, д.УчастникИд, д.СчётИд)))
                .Select(г => г.Key)
                .ToHashSet();
            входящие = входящие.Where(д => прошли.Contains(д.Ид)).ToList();
        }
        var обмениСчетам = new Dictionary<Guid, decimal>();
        foreach (var г in входящие.GroupBy(д => д.Ид)) {
            // Operations with no movement on a Производная account add nothing.
            if (!г.Any(д => Производная(д.СчётИд, счета))) {
                continue;
            }
            foreach (var д in г) {
                // Debt accounts are left out, as are amounts that have no base-currency value for
                // that date.
                if (счета.TryGetValue(д.СчётИд, out var м) && м.Вид != ВидСчёта.Долг
                    && _курсы.ВБазовой(д.Сумма, д.ЕдиницаИд, д.Дата) is { } у) {
                    обмениСчетам[д.СчётИд] = обмениСчетам.GetValueOrDefault(д.СчётИд) + у;
                }
            }
        }
        // Accounts that net to zero are dropped. The largest absolute amounts come first.
        var переводы = обмениСчетам
            .Select(p => new ПереводПотока(p.Key, счета[p.Key], p.Value))
            .Where(п => п.Сумма != 0)
            .OrderByDescending(п => Math.Abs(п.Сумма))
            .ToList();
        var расходы = BuildFlow(ТипСтатьи.Расход, суммы, true);
        var приходы = BuildFlow(ТипСтатьи.Доход, знаковые, false);
        return new ПотокПоСтатьям(приходы, расходы, переводы, возвраты);
    }
}
