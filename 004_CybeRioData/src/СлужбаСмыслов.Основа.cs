/*
 * Builds the shared lookup data for totals and caches each period's total by its (start, end)
 * dates. Основа loads articles and accounts once and keeps them until Сохранить clears them.
 * Посчитать first tries an exact cached period. Next it tries a cached period with the same start
 * and a later end that has no confirmed operations between the two ends. Otherwise it sums the
 * rows from Строки with the transfers. Writes go through Сохранить so that both caches are reset.
 */
using Microsoft.EntityFrameworkCore;

using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

public sealed partial class СлужбаСмыслов
{
    private ОсноваПодсчёта Основа()
    {
        if (_основа != null) return _основа;

        var статьи = dbContext.Статьи.AsNoTracking().Select(х => new { х.Ид, х.Тип, х.Путь }).ToList();
        var счета  = dbContext.Счета.AsNoTracking().Select(х => new { х.Ид, х.СмыслИд, х.Вид }).ToList()
                              .ToDictionary(х => х.Ид, х => (х.СмыслИд, х.Вид));

        // Articles are split into a non-income set and an income set by type.
        return _основа = new ОсноваПодсчёта(
            new СлужбаКурсов(dbContext),
            Список(),
            СмыслыСтатей(),
            СтатьиКуч(),
            статьи.Where(х => х.Тип != ТипСтатьи.Доход).Select(х => х.Ид).ToHashSet(),
            статьи.Where(х => х.Тип == ТипСтатьи.Доход).Select(х => х.Ид).ToHashSet(),
            счета,
            статьи.ToDictionary(х => х.Ид, х => (х.Путь, х.Тип)));
    }

    private void Сохранить()
    {
        dbContext.SaveChanges();
        // Clearing both caches here keeps later reads from using totals or lookups built before
        // the save.
        _основа = null;
        _подсчёты.Clear();
    }

    private Подсчёт Посчитать(DateOnly с, DateOnly по)
    {
        if (_подсчёты.TryGetValue((с, по), out var удержанный)) return удержанный;

        foreach (var (двор, Подсчёт) in _подсчёты)
        {
            var (двоС, двоПо) = двор;
            // For example, a cached (1 Jan, 31 Mar) answers (1 Jan, 28 Feb) only when no confirmed
            // operation is dated 1–31 Mar.
            if (двоС != с || двоПо <= по) continue;
            if (dbContext.Операции.Any(о => о.Подтверждена && о.Дата > по && о.Дата <= двоПо)) continue;

            return _подсчёты[(с, по)] = Подсчёт;
        }

        var итог = Сложить(Строки(с, по), Переводы(с, по), Основа());
        _подсчёты[(с, по)] = итог;
        return итог;
    }

    private List<СтрокаПодсчёта> Строки(DateOnly с, DateOnly по)
    {
        // The start date is raised to Правдоподобно when it is earlier.
        if (с < Правдоподобно) с = Правдоподобно;

        var вне      = ВнеИтогов.Записи(dbContext, с, по);
        var единицы = ЕдиницаЗаписи.За(dbContext, с, по);
        // Confirmed expense and income splits in the range are loaded. After ToList, rows whose
        // operation is in вне or is matched by НеУчитывать.Строка are dropped in memory. Each
        // remaining row takes its unit id from единицы, or null.
        return dbContext.Разбиения.AsNoTracking()
            .Join(dbContext.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(х => х.о.Подтверждена
                     && х.о.Дата >= с && х.о.Дата <= по
                     && (х.о.Вид == ВидОперации.Расход || х.о.Вид == ВидОперации.Доход))
            .Select(х => new
            {
                х.о.Ид, х.о.Дата, х.о.Вид, х.р.СтатьяИд, х.р.Сумма, х.р.СмыслИд,
                х.о.Примечание, ПримечаниеСтроки = х.р.Примечание
            })
            .ToList()
            .Where(х => !вне.Contains(х.Ид) && !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки))
            .Select(х => new СтрокаПодсчёта(
                    х.Ид, х.Дата, х.Вид, х.СтатьяИд, х.Сумма, х.СмыслИд,
                    единицы.TryGetValue(х.Ид, out var ЕдИд) ? ЕдИд : (Guid?)null))
            .ToList();
    }
}
