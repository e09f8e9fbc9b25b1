/*
 * Picks the five largest confirmed, non-recurring expenses in a date range and turns them into
 * display rows. Operations are filtered in the database, and entries from ВнеИтогов are dropped in
 * memory. Each operation's sum comes from its movements, converted to the base unit at the end
 * date and reduced by its НеУчитывать share. Splits, article names and shop names are then looked
 * up for the five picks to build a title and a second line.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;

using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаИтоговМесяца
{
    private List<КрупнаяТрата> Крупные(DateOnly с, DateOnly по, СлужбаКурсов курсы)
    {
        var вне = ВнеИтогов.Записи(dbContext, с, по);
        var поиски = dbContext.Операции.AsNoTracking().Where(о =>
            о.Подтверждена && о.Вид == ВидОперации.Расход && о.Дата >= с && о.Дата <= по && о.ПовторениеИд == null)
            .Select(о => new { о.Ид, о.Дата, о.Примечание, о.МагазинИд, о.ОбщаяСтатьяИд })
            .ToList()
            .Where(о => !вне.Contains(о.Ид)).ToList();
        // With no candidates, the movement and split queries are skipped.
        if (поиски.Count == 0) return [];
        var иды = поиски.Select(о => о.Ид).ToHashSet();
        var наСчетах = dbContext.Движения.AsNoTracking().Where(д => иды.Contains(д.ОперацияИд))
            .Select(д => new { д.ОперацияИд, д.Сумма, д.ЕдиницаИд }).ToList()
            .GroupBy(д => д.ОперацияИд).ToDictionary(г => г.Key, г => г.ToList());
        var неУчитывать = НеУчитывать.Доли(dbContext, с, по);
        // Legs of -300 and 200 in base units with an excluded share of 0.25 give (300+200)*0.75 =
        // 375. A leg that can't be converted counts as 0, and an operation with no legs sums to
        // zero.
        var крупнейшие = поиски.Select(о => (о, сумма: наСчетах.TryGetValue(о.Ид, out var ноги) && ноги.Count > 0
                ? ноги.Sum(н => (курсы.ВБазовой(Math.Abs(н.Сумма), н.ЕдиницаИд, по) ?? 0m)
                    * (1 - неУчитывать.GetValueOrDefault(о.Ид)))
                : decimal.Zero))
            .Where(х => х.сумма > decimal.Zero).OrderByDescending(х => х.сумма).ThenBy(х => х.о.Дата)
            .Take(5).ToList();
        var нужные = крупнейшие.Select(х => х.о.Ид).ToHashSet();
        var разбиения = dbContext.Разбиения.AsNoTracking().Where(р => нужные.Contains(р.ОперацияИд))
            .Select(р => new { р.ОперацияИд, р.СтатьяИд, р.Примечание }).ToList()
            .GroupBy(р => р.ОперацияИд).ToDictionary(г => г.Key, г => г.ToList());
        var статьи = dbContext.Статьи.AsNoTracking().Select(с => new { с.Ид, с.Название })
            .ToDictionary(а => а.Ид, а => а.Название);
        var магазины = dbContext.Магазины.AsNoTracking().Select(м => new { м.Ид, м.Название })
            .ToDictionary(м => м.Ид, м => м.Название);
        var итог = new List<КрупнаяТрата>();
        foreach (var (о, сумма) in крупнейшие)
        {
            var дробленые = разбиения.GetValueOrDefault(о.Ид) ?? [];
            var статьиОперации = дробленые.Select(р => р.СтатьяИд).Distinct().ToList();
            var общаяЕсли = о.ОбщаяСтатьяИд;
            // The shared article wins. Otherwise a single distinct split article is used, several
            // become a count such as "3 статьи", and none gives an empty string.
            var статья = общаяЕсли is Guid ид && статьи.TryGetValue(ид, out var имя)
                ? имя
                : статьиОперации.Count == 1 && статьи.TryGetValue(статьиОперации[0], out var имяЕдиной)
                    ? имяЕдиной
                    : статьиОперации.Count > 1
                        ? $"{статьиОперации.Count} {Склонить(статьиОперации.Count, "статья", "статьи", "статей")}"
                        : string.Empty;
            общаяЕсли = о.МагазинИд;
            var магазин = общаяЕсли is Guid ид2 && магазины.TryGetValue(ид2, out var м) ? м : string.Empty;
            var примечание = ПерваяСтрока(о.Примечание);
            if (примечание.Length == 0 && дробленые.Count == 1) примечание = ПерваяСтрока(дробленые[0].Примечание);
            // An empty note falls back to the article, then the shop, then "Расход".
            if (примечание.Length == 0) примечание = статья.Length > 0 ? статья : магазин.Length > 0 ? магазин : "Расход";
            // Parts equal to the title are blanked and empty parts are skipped, so the line may be
            // empty.
            var вторая = string.Join(" · ", new[] { статья == примечание ? string.Empty : статья,
                магазин == примечание ? string.Empty : магазин, дробленые.Count > 1
                ? $"{дробленые.Count} {Склонить(дробленые.Count, "строка", "строки", "строк")}" : string.Empty }
                .Where(ч => ч.Length > 0));
            итог.Add(new КрупнаяТрата(о.Ид, о.Дата, примечание, вторая, Деньги.ДоМинорной(сумма)));
        }
        return итог;
    }
}
