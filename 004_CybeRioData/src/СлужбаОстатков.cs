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

    /// <summary>Остатки всех счетов (не групп) на дату: в базовой валюте (null — нет курса) и единица счёта.</summary>
    public Dictionary<Guid, (decimal?, ЕдиницаУчёта?)> ВсеНаДату(DateOnly дата)
    {
        var суммы = база.Движения.AsNoTracking()
            .Where(д => д.Операция!.Подтверждена && д.Операция.Дата <= дата)
            .GroupBy(д => д.СчётИд).Select(г => new { г.Key, Сумма = г.Sum(д => д.Сумма) })
            .ToDictionary(г => г.Key, г => г.Сумма);
        var курсы = new СлужбаКурсов(база);
        return база.Счета.AsNoTracking().Include(с => с.Единица).Where(с => !с.ЭтоГруппа).ToList()
            .ToDictionary(с => с.Ид, с => (курсы.ВБазовой(суммы.GetValueOrDefault(с.Ид), с.ЕдиницаИд, дата), с.Единица));
    }

}
