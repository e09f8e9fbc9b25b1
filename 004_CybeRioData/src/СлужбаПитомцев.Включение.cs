using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаПитомцев
{
    /// <summary>Включает в базе раздел «Питомцы».</summary>
    public void Включить() => Настройки.Питомцы.Записать(_база, true);

#if ПОВТОР // построено: ПоследнийВес в СлужбаПитомцев.Вес.cs
    /// <summary>Последний вписанный вес питомца не позже даты; не вписывали — null.</summary>
    public ВесПитомца? ПоследнийВес(Guid питомецИд, DateOnly на) =>
        _база.ВесПитомцев.AsNoTracking().Where(в => в.ПитомецИд == питомецИд && в.Дата <= на)
            .OrderByDescending(в => в.Дата).FirstOrDefault();
#endif
}
