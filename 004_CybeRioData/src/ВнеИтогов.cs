using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Операции, исключаемые из итогов: имеющие проводку по счёту, у которого
/// установлен признак «Вне итогов» (<c>Счёт.ВнеИтогов</c>).
/// </summary>
public static class ВнеИтогов
{
    /// <summary>
    /// Множество идентификаторов счетов, помеченных «Вне итогов»
    /// (без учёта фильтров запросов).
    /// </summary>
    public static HashSet<Guid> Счета(КонтекстБазы база)
    {
        // Query filters are bypassed so filtered-out accounts still exclude their operations.
        return база.Счета.IgnoreQueryFilters()
            .AsNoTracking()
            .Where(с => с.ВнеИтогов)
            .Select(с => с.Ид)
            .ToHashSet();
    }

    /// <summary>
    /// Операции с датой в интервале <c>[с; по]</c>, имеющие проводку по счёту,
    /// помеченному «Вне итогов».
    /// </summary>
    public static HashSet<Guid> Записи(КонтекстБазы база, DateOnly с, DateOnly по)
    {
        HashSet<Guid> счета = Счета(база);
        // With no such accounts, no operation can qualify, so the postings query is skipped
        // entirely.
        if (счета.Count == 0)
        {
            return [];
        }

        // An operation with several postings on excluded accounts would appear once per posting;
        // Distinct keeps each operation identifier once.
        return [..база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(h => счета.Contains(h.д.СчётИд) && h.о.Дата >= с && h.о.Дата <= по)
            .Select(h => h.д.ОперацияИд)
            .Distinct()];
    }

    /// <summary>Все операции, имеющие проводку по счёту, помеченному «Вне итогов» (без даты).</summary>
    public static HashSet<Guid> Записи(КонтекстБазы база)
    {
        // Both bounds are inclusive, so MinValue to MaxValue admits every date.
        return Записи(база, DateOnly.MinValue, DateOnly.MaxValue);
    }
}
