using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаНачислений
{
    /// <summary>
    /// Дата последнего проведённого начисления процентов на счёт с <paramref name="с"/> по <paramref name="по"/>:
    /// подтверждённый доход на этот счёт по статье начислений счёта; null — начислений не было.
    /// </summary>
    private DateOnly? ПоследнееНачисление(Счёт счёт, DateOnly с, DateOnly по) =>
        база.Операции.AsNoTracking()
            .Where(о => о.Подтверждена && о.Вид == ВидОперации.Доход && о.Дата >= с && о.Дата <= по
                        && о.Движения.Any(д => д.СчётИд == счёт.Ид)
                        && о.Разбиение.Any(р => р.СтатьяИд == счёт.СтатьяНачисленияИд))
            .Max(о => (DateOnly?)о.Дата);
}
