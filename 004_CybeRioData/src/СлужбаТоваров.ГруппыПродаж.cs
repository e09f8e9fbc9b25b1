using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Товары: группы, сами товары, карточки и то, что в них происходит.
/// </summary>
public sealed partial class СлужбаТоваров
{
    /// <summary>Пары «группа + товар» из продаж, у которых группа указана.</summary>
    private static HashSet<(Guid, Guid)> ГруппыПродаж(IEnumerable<(Guid? Группа, Guid Товар)> продажи)
    {
        // A set, so a group and product pair repeated across sales is kept once; an empty input
        // gives an empty set.
        var результат = new HashSet<(Guid, Guid)>();
        // Sales with no group are skipped rather than paired with an empty Guid.
        foreach (var (группа, товар) in продажи)
            if (группа is Guid идГруппы)
                результат.Add((идГруппы, товар));
        return результат;
    }

    /// <summary>Пустая (и одни пробелы) — NULL, иначе без пробелов по краям.</summary>
    private static string? Почистить(string? значение) =>
        string.IsNullOrWhiteSpace(значение) ? null : значение.Trim();
}
