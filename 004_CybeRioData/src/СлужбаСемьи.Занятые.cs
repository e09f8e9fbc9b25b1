using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

public sealed partial class СлужбаСемьи
{
    /// <summary>
    /// Проекты, которые уже ведёт кто-то: папки вкладок, занятия, люди (кроме <paramref name="кроме"/>),
    /// питомцы, машины и кассы — вместе с тем, что лежит в них, и с тем, в чём лежат они.
    /// </summary>
    private HashSet<Guid> Занятые(Guid? кроме)
    {
        var держат = new HashSet<Guid>();
        foreach (var роль in new[] { РольВСемье.Ребёнок, РольВСемье.Родитель, РольВСемье.Ученик })
            if (ПапкаРоли(Папка(роль), false) is { } папка) держат.Add(папка);
        держат.UnionWith(dbContext.ЛюдиСемьи.AsNoTracking().Where(ч => ч.Ид != кроме && ч.ПроектИд != null).Select(ч => ч.ПроектИд!.Value));
        держат.UnionWith(dbContext.ЗанятияСемьи.AsNoTracking().Where(з => з.ПроектИд != null).Select(з => з.ПроектИд!.Value));
        держат.UnionWith(dbContext.Питомцы.AsNoTracking().Where(п => п.ПроектИд != null).Select(п => п.ПроектИд!.Value));
        держат.UnionWith(dbContext.Машины.AsNoTracking().Where(м => м.ПроектИд != null).Select(м => м.ПроектИд!.Value));
        держат.UnionWith(dbContext.КассыКлассов.AsNoTracking().Where(к => к.ПроектИд != null).Select(к => к.ПроектИд!.Value));
        var итог = держат.SelectMany(ид => ТратыПроектов.Ветка(dbContext, ид)).ToHashSet();
        var поИд = dbContext.Проекты.AsNoTracking().ToDictionary(п => п.Ид);
        foreach (var ид in держат)
            for (var р = поИд.GetValueOrDefault(ид)?.РодительИд; р is { } г && итог.Add(г);)
                р = поИд.GetValueOrDefault(г)?.РодительИд;
        return итог;
    }

    /// <summary>Валюта денег семьи — основная валюта базы.</summary>
    private Guid? ВалютаДеньгРодителей() => new СлужбаКурсов(dbContext).Базовая?.Ид;
}
