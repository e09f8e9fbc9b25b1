using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Остатки счетов: сумма подтверждённых движений по дату включительно. Запланированные записи
/// остатка не двигают.
/// </summary>
public sealed partial class СлужбаОстатков(КонтекстБазы база)
{
    /// <summary>Остаток счёта на конец дня <paramref name="дата"/>, в минорных единицах его единицы.</summary>
    public long НаДату(Guid счётИд, DateOnly дата) =>
        база.Движения.AsNoTracking()
            .Where(д => д.СчётИд == счётИд && д.Операция!.Подтверждена && д.Операция.Дата <= дата)
            .Sum(д => (long?)д.Сумма) ?? 0;

    /// <summary>Остатки всех счетов на конец дня <paramref name="дата"/>: Ид счёта → сумма в минорных единицах его единицы.</summary>
    public Dictionary<Guid, long> ВсеНаДату(DateOnly дата) =>
        Суммы(база.Движения.AsNoTracking().Where(д => д.Операция!.Подтверждена && д.Операция.Дата <= дата));

    /// <summary>Что ещё впереди по счетам: суммы запланированных записей с даты <paramref name="сегодня"/>.</summary>
    public Dictionary<Guid, long> ВперёдПоСчетам(DateOnly сегодня) =>
        Суммы(база.Движения.AsNoTracking().Where(д => !д.Операция!.Подтверждена && д.Операция.Дата >= сегодня));

    private static Dictionary<Guid, long> Суммы(IQueryable<ДвижениеПоСчёту> движения) =>
        движения.GroupBy(д => д.СчётИд).Select(г => new { г.Key, Сумма = г.Sum(д => д.Сумма) })
            .ToDictionary(г => г.Key, г => г.Сумма);

}
