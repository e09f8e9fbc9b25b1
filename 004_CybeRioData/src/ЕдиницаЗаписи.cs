using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Единица записи — единица её движений по счетам. Записи, чьи движения идут в разных единицах
/// или которых нет вовсе, единицы не имеют и в словарь не попадают.
/// </summary>
public static class ЕдиницаЗаписи
{
    /// <summary>Единицы записей с датами от <paramref name="с"/> по <paramref name="по"/> включительно.</summary>
    public static Dictionary<Guid, Guid> За(КонтекстБазы база, DateOnly с, DateOnly по) =>
        Собрать(база.Движения.AsNoTracking().Where(д => д.Операция!.Дата >= с && д.Операция.Дата <= по));

    /// <summary>Единицы данных записей.</summary>
    public static Dictionary<Guid, Guid> Для(КонтекстБазы база, IEnumerable<Guid> записи)
    {
        var иды = записи.Distinct().ToList();
        return Собрать(база.Движения.AsNoTracking().Where(д => иды.Contains(д.ОперацияИд)));
    }

    private static Dictionary<Guid, Guid> Собрать(IQueryable<ДвижениеПоСчёту> движения) =>
        движения.Select(д => new { д.ОперацияИд, д.ЕдиницаИд }).Distinct().AsEnumerable()
            .GroupBy(д => д.ОперацияИд).Where(г => г.Count() == 1).ToDictionary(г => г.Key, г => г.First().ЕдиницаИд);
}
