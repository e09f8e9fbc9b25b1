using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Правки записей по спискам ид пачками: строки группируются по ид связи, за один запрос
/// берётся не больше 300 групп (лимит параметров SQLite). После каждой пачки изменения
/// сохраняются и трекер очищается.
/// </summary>
internal static class Пачками
{
    public static int Поправить<T>(
        КонтекстБазы база, IEnumerable<(Guid ОбъектИд, Guid СвязьИд)> строки,
        Action<T> правка, bool сУдалёнными = false) where T : Запись
    {
        var записано = 0;
        // Every object id in a group goes into the same query, so a chunk of 300 groups can still
        // pass more than 300 parameters when groups hold several rows.
        foreach (var куски in строки.GroupBy(с => с.СвязьИд).Chunk(300))
        {
            var иды = куски.SelectMany(г => г.Select(с => с.ОбъектИд)).ToList();
            IQueryable<T> набор = база.Set<T>();
            if (сУдалёнными)
                набор = набор.IgnoreQueryFilters();
            foreach (var запись in набор.Where(с => иды.Contains(с.Ид)).ToList())
            {
                правка(запись);
                записано++;
            }
            // Saving and clearing the tracker after each chunk keeps tracked entities bounded, but
            // earlier chunks stay committed if a later one fails.
            база.SaveChanges();
            база.ChangeTracker.Clear();
        }
        return записано;
    }
}
