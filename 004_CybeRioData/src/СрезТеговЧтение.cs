/*
 * Builds a tag slice from the split lines of confirmed expenses and incomes in a date range. Tags
 * come from both the operation note and the split line note, and each amount is converted into the
 * base currency through the operation's recorded unit. Lines with tags but no conversion are kept
 * apart with their tags. Name lookups for articles, shops, contacts and participants are attached
 * for display.
 */
using CybeRio.Core;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СрезТегов
{
    /// <summary>
    /// Срез тегов за период (без границ — за всё время): строки разбиения подтверждённых расходов
    /// и доходов, у которых в примечании записи или строки есть теги, с суммой в базовой валюте.
    /// Записи без курса к базовой идут отдельно.
    /// </summary>
    public static СрезТегов Прочитать(КонтекстБазы база, DateOnly? с = null, DateOnly? по = null)
    {
        // Missing bounds become the extreme dates, and with the inclusive comparisons below every
        // date then passes.
        DateOnly от = с ?? DateOnly.MinValue, до = по ?? DateOnly.MaxValue;
        // Yields one row per split line. ToList runs the query once, and tag parsing then works in
        // memory.
        var сырые = (from р in база.Разбиения.AsNoTracking()
                     join о in база.Операции.AsNoTracking() on р.ОперацияИд equals о.Ид
                     where о.Подтверждена && о.Дата >= от && о.Дата <= до
                           && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
                     select new { о.Ид, о.Дата, о.Вид, р.СтатьяИд, о.МагазинИд, о.УчастникИд, о.Примечание, Строки = р.Примечание, р.Сумма })
            .ToList();
        var единицы = ЕдиницаЗаписи.За(база, от, до);
        var курсы = new СлужбаКурсов(база);
        var строки = new List<Строка>();
        var безКурса = new List<(Guid Оп, IReadOnlyList<string> Теги)>();
        foreach (var х in сырые)
        {
            // Tags that give the same Хештеги.Ключ are merged, keeping the first, so an
            // operation-note tag wins over the same tag on the split line.
            var теги = Хештеги.Разобрать(х.Примечание).Concat(Хештеги.Разобрать(х.Строки))
                .DistinctBy(Хештеги.Ключ).ToList();
            // Lines without tags are dropped entirely and do not appear among those without a
            // rate.
            if (теги.Count == 0) continue;
            // A line goes to безКурса when its operation has no recorded unit or when СлужбаКурсов
            // returns no base-currency amount for that date.
            if (единицы.TryGetValue(х.Ид, out var ед) && курсы.ВБазовой(х.Сумма, ед, х.Дата) is decimal сумма)
                строки.Add(new Строка(х.Ид, х.Дата, х.Вид == ВидОперации.Доход, х.СтатьяИд, х.МагазинИд, х.УчастникИд,
                    х.Примечание, теги, сумма));
            else
                безКурса.Add((х.Ид, теги));
        }
        // Every article, shop, contact and participant name is loaded, not only those used by the
        // lines.
        return new СрезТегов(строки, безКурса,
            база.Статьи.AsNoTracking().ToDictionary(з => з.Ид, з => з.Название),
            база.Магазины.AsNoTracking().ToDictionary(з => з.Ид, з => з.Название),
            база.Контакты.AsNoTracking().ToDictionary(з => з.Ид, з => з.Название),
            база.Участники.AsNoTracking().ToDictionary(з => з.Ид, з => з.Название));
    }
}
