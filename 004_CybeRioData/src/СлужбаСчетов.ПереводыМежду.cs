/*
 * Helper queries for a partial account service: exchange or transfer operations between exactly
 * two accounts with each one's net movement sum, a loan agreement loaded only when its settings
 * key exists, ids of recurrence rules linking two accounts in either direction, and word forms for
 * account kinds. Reads skip change tracking.
 */
using CybeRio.Core;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаСчетов
{
    // Переносы и переводы только между двумя счетами и их итоговая разница — одним запросом
    private List<(Guid Ид, long Сумма)> ПереводыМежду(Guid а, Guid б)
    {
        // An operation qualifies only when it has movements on both а and б and none elsewhere;
        // movements of -100 and +95 give a difference of -5.
        return [.. dbContext.Операции.AsNoTracking()
            .Where(о => (о.Вид == ВидОперации.Обмен || о.Вид == ВидОперации.Перевод) &&
                        dbContext.Движения.Any(д => д.ОперацияИд == о.Ид && д.СчётИд == а) &&
                        dbContext.Движения.Any(д => д.ОперацияИд == о.Ид && д.СчётИд == б) &&
                        !dbContext.Движения.Any(д => д.ОперацияИд == о.Ид && д.СчётИд != а && д.СчётИд != б))
            .Select(о => new { о.Ид, Разница = dbContext.Движения.Where(д => д.ОперацияИд == о.Ид).Sum(д => д.Сумма) })
            .AsEnumerable()
            .Select(х => (х.Ид, х.Разница))];
    }

    private ДоговорСчёта? ДоговорКредита(Guid счётИд)
    {
        string ключ = Настройки.ПараметрыКредитов.Ключ(счётИд);
        // A missing settings key means no loan agreement, so null is returned without reading
        // parameters.
        if (!dbContext.Настройки.AsNoTracking().Any(н => н.Ключ == ключ))
        {
            return null;
        }

        Настройки.СохранённыйКредит? п = Настройки.ПараметрыКредитов.Прочитать(dbContext, счётИд);
        // An agreement is still returned when the parameters read as null, just without a name.
        return new ДоговорСчёта(п?.Название);
    }

    private HashSet<Guid> ПравилаМежду(Guid а, Guid б)
    {
        // Only rules whose СценарийИд is null are included.
        return [.. dbContext.Повторения.AsNoTracking()
            .Where(п => п.СценарийИд == null && ((п.СчётИд == а && п.СчётКудаИд == б) || (п.СчётИд == б && п.СчётКудаИд == а)))
            .Select(п => п.Ид)];
    }

    // имя типа в предложениях и в разделе
    private static (string Ед, string Тв, string Список) Вид(ВидСчёта вид)
    {
        // Any kind not listed falls back to the money word forms.
        return вид switch
        {
            ВидСчёта.Вложение => ("вложение", "вложением", "Вложения"),
            ВидСчёта.Имущество => ("имущество", "имуществом", "Имущество"),
            ВидСчёта.Долг => ("долг", "долгом", "Долги"),
            _ => ("деньги", "деньгами", "Деньги"),
        };
    }
}
