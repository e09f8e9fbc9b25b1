/*
 * Builds a display name, a details line and a category label for each record of one account's
 * listing. It collects the distinct record, shop and contact ids and loads their names with a few
 * no-tracking queries. It then resolves each record in memory from those dictionaries. The caller
 * passes the account being viewed, so transfers and exchanges can name the opposite account.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Человекочитаемые названия записей выгрузки — одним запросом на все записи,
/// а не по запросу на запись. Имя: магазин или контакт, иначе второй счёт перевода/обмена,
/// иначе начальный остаток, иначе статья из разбиений, иначе примечание или вид операции.
/// Подробности — статья, если её нет в имени, и примечание.</summary>
internal static class ИменаЗаписей
{
    public sealed record Запись(Guid Ид, ВидОперации Вид, Guid? МагазинИд, Guid? КонтактИд,
        string? Примечание, long Сумма);

    public sealed record Название(string Имя, string? Подробно, string? Статья);

    public static Dictionary<Guid, Название> Назвать(
        КонтекстБазы база, Guid счётИд, IReadOnlyCollection<Запись> записи)
    {
        // Ids are deduplicated so each value is sent once in the Contains filters below.
        var иды = записи.Select(з => з.Ид).Distinct().ToList();
        var местаИды = записи.Select(з => з.МагазинИд).OfType<Guid>().Distinct().ToList();
        var контактыИды = записи.Select(з => з.КонтактИд).OfType<Guid>().Distinct().ToList();

        var магазины = база.Магазины.AsNoTracking()
            .Where(м => местаИды.Contains(м.Ид))
            .ToDictionary(м => м.Ид, м => м.Название);
        var контакты = база.Контакты.AsNoTracking()
            .Where(к => контактыИды.Contains(к.Ид))
            .ToDictionary(к => к.Ид, к => к.Название);

        var разбиения = база.Разбиения.AsNoTracking()
            .Join(база.Статьи.AsNoTracking(), р => р.СтатьяИд, с => с.Ид,
                (р, с) => new { р.ОперацияИд, р.Сумма, с.Название })
            .Where(h => иды.Contains(h.ОперацияИд))
            .ToList()
            .GroupBy(р => р.ОперацияИд)
            .ToDictionary(
                г => г.Key,
                г =>
                {
                    // The label takes the category of the split with the largest absolute amount.
                    // For splits of −500 and 200 it is the −500 category, shown as "X и ещё 1". On
                    // a tie the first split in query order wins.
                    var первая = г.OrderByDescending(р => Math.Abs(р.Сумма)).First().Название;
                    return (загадка: первая, ещё: г.Count());
                });

        // Movements on the viewed account are filtered out, leaving the other side of each
        // operation. If several remain, the first returned is used, since no ordering is applied.
        var движения = база.Движения.AsNoTracking()
            .Join(база.Счета.AsNoTracking(), д => д.СчётИд, с => с.Ид,
                (д, с) => new { д.ОперацияИд, д.СчётИд, с.Название })
            .Where(h => иды.Contains(h.ОперацияИд) && h.СчётИд != счётИд)
            .ToList()
            .GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.First().Название);

        var итог = new Dictionary<Guid, Название>();
        foreach (var запись in записи)
        {
            // A repeated id keeps the result built for its first occurrence.
            if (итог.ContainsKey(запись.Ид))
                continue;
            var загадка = разбиения.TryGetValue(запись.Ид, out var р)
                ? р.загадка + (р.ещё > 1 ? $" и ещё {р.ещё - 1}" : string.Empty)
                : null;
            var второй = движения.GetValueOrDefault(запись.Ид);

            // For transfers and exchanges, a negative amount gets an outgoing arrow and any other
            // amount an incoming one.
            var имя = запись.МагазинИд is { } мид && магазины.TryGetValue(мид, out var место) ? место
                : запись.КонтактИд is { } кид && контакты.TryGetValue(кид, out var контакт) ? контакт
                : (запись.Вид is ВидОперации.Перевод or ВидОперации.Обмен) && второй is not null
                    ? (запись.Сумма < 0 ? "→ " : "← ") + второй
                : запись.Вид == ВидОперации.НачальныйОстаток ? "Начальный остаток"
                : загадка ?? (!string.IsNullOrWhiteSpace(запись.Примечание) ? запись.Примечание
                    : запись.Вид == ВидОперации.Доход ? "доход" : "расход");

            var подробно = new List<string>();
            // The label is left out of the details when the name already starts with it, for
            // example when the name is the label itself.
            if (загадка is not null && !имя.StartsWith(загадка, StringComparison.Ordinal))
                подробно.Add(загадка);
            if (!string.IsNullOrWhiteSpace(запись.Примечание) && запись.Примечание != имя)
                подробно.Add(запись.Примечание.Length > 60 ? запись.Примечание[..60] + "…" : запись.Примечание);

            // The details are an empty string, not null, when nothing was added.
            итог[запись.Ид] = new Название(имя, string.Join(" · ", подробно), загадка);
        }
        return итог;
    }
}
