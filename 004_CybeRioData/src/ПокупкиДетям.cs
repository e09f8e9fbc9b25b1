/*
 * Finds children's purchases between two dates by tying the keyword and shop lists below to the
 * article of the same name under the children branch. The search and result building are delegated
 * to ПокупкиПитомцам.НайтиПо. It is passed the branch and two matchers, one for purchase text and
 * one for the place.
 */
namespace CybeRio.Data;

using Microsoft.EntityFrameworkCore;

using CybeRio.Core.Сущности;

using CybeRio.Data.Настройки;

/// <summary>Покупки детей — из ветки «Дети».</summary>
public static class ПокупкиДетям
{
    /// <summary>
    /// Comma-separated shop names. They are matched only against the place and lead only to the
    /// "Детские вещи" article.
    /// </summary>
    private const string Магазины = "детский мир, детмир, кораблик, дочки-сыночки, дочки сыночки, toy.ru, бегемотик, мир детства";

    /// <summary>
    /// Rules are built in this order, and the text matcher returns on its first hit, so earlier
    /// articles win when keywords overlap.
    /// </summary>
    private static readonly (string Статья, string Ключ)[] Словарь =
    [
        ("Детские вещи", "подгуз, памперс, pampers, huggies, хаггис, merries, меррис, moony, муни, libero, либеро, трусики-подгуз, детское питание, агуша, фрутоняня, nutrilon, нутрилон, малютка, hipp, хипп, gerber, гербер, тёма, школьная форма, детск, для детей, для мальчик, для девоч, ползунк, слюнявч, соска, пустышк"),
        ("Сад и школа", "тетрад, дневник школ, пенал, ранец, рюкзак школ, учебник, пропис, обложк для, фломастер, гуашь, акварельн, пластилин, цветные карандаш, альбом для рисования, канцтовар"),
        ("Игрушки", "игрушк, lego, лего, конструктор, кукл, barbie, барби, hot wheels, плюшев, пазл, настольная игра")
    ];

    public static List<НайденнаяПокупка> Найти(КонтекстБазы база, DateOnly с, DateOnly по)
    {
        var ветка = СлужбаСемьи.ВеткаДети(база);
        if (ветка == null)
        {
            // Without the branch no articles can be resolved, so nothing is queried.
            return [];
        }

        // Same-named articles collapse to one Id. Grouping runs in memory after ToList.
        var статьи = база.Статьи.AsNoTracking().Where(х => х.РодительИд == ветка.Ид && !х.Архивная)
            .Select(х => new { х.Название, х.Ид })
            .ToList()
            .GroupBy(х => х.Название)
            .ToDictionary(г => г.Key, г => г.First().Ид);

        // Entries whose article is absent or archived are dropped and never match.
        var правила = Словарь
            .Where(а => статьи.ContainsKey(а.Статья))
            .Select(i => new ПравилоСтатьи(i.Ключ, статьи[i.Статья], false, false, null))
            .ToList();
        // When null, the place matcher always returns null.
        var вещи = статьи.TryGetValue("Детские вещи", out var в) ? в : (Guid?) null;

        var menu = ПокупкиПитомцам.НайтиПо(база, с, по, ветка,
            текст =>
            {
                if (string.IsNullOrWhiteSpace(текст))
                {
                    return null;
                }

                foreach (var п in правила)
                {
                    if (ПравилаСтатей.Подобрать([п], [текст]) is { } з)
                    {
                        return (п.СтатьяИд, з.Слово);
                    }
                }

                return null;
            },
            где => вещи is { } в ? ПравилаСтатей.Подобрать([new ПравилоСтатьи(Магазины, в, false, false, null)], [где]) is { } м ? (в, м.Слово) : null : null);
        return menu;
    }
}
