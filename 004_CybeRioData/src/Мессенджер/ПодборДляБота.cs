/*
 * Chooses an article or account for a messenger entry without calling any AI, and lists frequently
 * used articles and accounts as buttons. Статья tries several sources in turn: the user's rules,
 * then assignments remembered by statement import, then words of the text matched against article
 * names. It returns the first hit with a short reason for the user. ХодовыеСтатьи and ХодовыеСчета
 * rank items by use over the last three months. СчётПоСлову resolves an account from a caption or
 * a button label. Name comparisons share one normalisation: lower case, ё folded to е, and a
 * shortened stem from Основа.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Мессенджер;

/// <summary>
/// Подбор статьи, счёта и ходовых значений для мессенджера — по тем же
/// правилам, что десктоп: свои правила, память спорных отнесений, слова
/// статей, частота использования.
/// </summary>
public static class ПодборДляБота
{
    /// <summary>Подбор статьи по предмету записи — без обращения к ИИ.</summary>
    public static СтатьяДляБота? Статья(
        КонтекстБазы база, string текст, ВидЗаписиБота вид, long сумма, DateOnly дата, string счёт)
    {
        // Transfers take no article, and blank text gives nothing to match, so both return null.
        if (вид is ВидЗаписиБота.Перевод || String.IsNullOrWhiteSpace(текст)) return null;

        // Any kind that is not income is treated as expense; articles typed Обе fit either side.
        ТипСтатьи тип = вид is ВидЗаписиБота.Доход ? ТипСтатьи.Доход : ТипСтатьи.Расход;
        var живые = база.Статьи.AsNoTracking().Where(с => !с.Архивная)
            .ToDictionary(с => с.Ид);
        // Rules and memory can point to archived or wrong-typed articles, so each candidate id
        // passes this check before its name is read from живые.
        bool доступна(Guid ид) => живые.TryGetValue(ид, out var с)
                                  && (с.Тип == тип || с.Тип == ТипСтатьи.Обе);

        // 1–2. Свои правила и память спорных отнесений.
        var правила = Настройки.ПравилаСтатей.Прочитать(база).Where(п => доступна(п.СтатьяИд)).ToList();
        // The entry is shaped as a statement operation so import memory can be queried. Income
        // keeps the sum positive and expense negates it, so an expense of 500 becomes -500.
        var операция = new ИмпортВыписок.ОперацияВыписки(дата, String.Empty,
            вид is ВидЗаписиБота.Доход ? сумма : -сумма, текст, счёт);
        var память = new ИмпортВыписок.СлужбаИмпортаВыписок(база).ПамятьНаФайл();
        DateTime? изменены = Настройки.ПравилаСтатей.Изменены(база);
        if (правила.Count > 0)
        {
            var памятьСтатьи = память.ПамятьСтатьи(операция);
            // A remembered assignment beats the rules only if it was recorded after the rules last
            // changed. With no rules, or no change time, this step is skipped.
            if (памятьСтатьи is { } мемо && изменены is { } м && мемо.Item2 > м && доступна(мемо.Item1))
                return new СтатьяДляБота(мемо.Item1, живые[мемо.Item1].Название, "как вы относили раньше");
        }
        // The same text is passed as both inputs to the rule matcher.
        var попадание = Настройки.ПравилаСтатей.Подобрать(правила, new[] { текст }, new[] { текст });
        if (попадание is not null)
            return new СтатьяДляБота(попадание.Правило.СтатьяИд,
                живые[попадание.Правило.СтатьяИд].Название, $"по вашему правилу «{попадание.Слово}»");
        // Remembered assignments are still used here when no rule matched.
        if (память.ВспомнитьСтатью(операция) is { } спорная && доступна(спорная))
            return new СтатьяДляБота(спорная, живые[спорная].Название, "как вы относили раньше");

        // 3. Слова и целые названия статей — как вы их называете в базе.
        var статьи = живые.Values.Where(с => доступна(с.Ид)).ToList();
        // Articles that are parents of other available articles count as folders. They remain
        // candidates but lose ties to leaf articles.
        var папки = статьи.Where(с => с.РодительИд is not null)
            .Select(с => с.РодительИд!.Value).ToHashSet();
        // Words shorter than three letters are dropped. The first word, in text order, that hits
        // any article decides the result.
        foreach (string слово in текст.ToLowerInvariant().Replace('ё', 'е')
                     .Split(new[] { ' ', ',', '.' }, StringSplitOptions.RemoveEmptyEntries)
                     .Where(с => с.Length >= 3))
        {
            // A name matches when it equals the word or starts with the word's stem. For example,
            // «такси» gives the stem «такс», which matches «Такси и транспорт». Leaves come before
            // folders, then shorter names.
            var попавшая = статьи
                .Where(с => с.Название.ToLowerInvariant().Replace('ё', 'е') == слово
                            || с.Название.ToLowerInvariant().Replace('ё', 'е')
                                .StartsWith(Основа(слово), StringComparison.Ordinal))
                .OrderBy(с => папки.Contains(с.Ид) ? 1 : 0)
                .ThenBy(с => с.Название.Length).FirstOrDefault();
            if (попавшая is not null)
                return new СтатьяДляБота(попавшая.Ид, попавшая.Название, $"по слову «{слово}»");
        }
        return null;
    }

    /// <summary>Статьи, которые вы ходите (3 месяца) — кнопками при записи.</summary>
    public static List<СтатьяДляБота> ХодовыеСтатьи(
        КонтекстБазы база, ВидЗаписиБота вид, int пропустить, int сколько)
    {
        var тип = вид is ВидЗаписиБота.Доход ? ТипСтатьи.Доход : ТипСтатьи.Расход;
        // The window starts three months before today's local date.
        var с = DateOnly.FromDateTime(DateTime.Today).AddMonths(-3);
        var видОп = вид is ВидЗаписиБота.Доход ? ВидОперации.Доход : ВидОперации.Расход;
        // Counts splits per article in operations of the requested kind within the window.
        var частота = база.Разбиения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(x => x.о.Вид == видОп && x.о.Дата >= с)
            .GroupBy(x => x.р.СтатьяИд).Select(g => new { ИД = g.Key, Раз = g.Count() })
            .ToDictionary(х => х.ИД, х => х.Раз);
        var живые = база.Статьи.AsNoTracking()
            .Where(х => !х.Архивная && (х.Тип == тип || х.Тип == ТипСтатьи.Обе)).ToList();
        var папки = живые.Where(х => х.РодительИд is not null)
            .Select(х => х.РодительИд!.Value).ToHashSet();
        // Folders are excluded. Unused articles count as 0, equal counts fall back to Путь order,
        // and пропустить and сколько page through the list.
        return живые.Where(х => !папки.Contains(х.Ид))
            .OrderByDescending(х => частота.GetValueOrDefault(х.Ид)).ThenBy(х => х.Путь)
            .Skip(пропустить).Take(сколько)
            .Select(х => new СтатьяДляБота(х.Ид, х.Название, String.Empty))
            .ToList();
    }

    /// <summary>Ходовые счета — кнопками и чтобы угадать из подписи.</summary>
    public static List<СчётДляБота> ХодовыеСчета(КонтекстБазы база, int сколько)
    {
        var с = DateOnly.FromDateTime(DateTime.Today).AddMonths(-3);
        // Only income and expense operations are counted, so transfers do not raise an account's
        // rank.
        var частота = база.Движения.AsNoTracking()
            .Join(база.Операции.AsNoTracking(), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д, о })
            .Where(x => x.о.Дата >= с
                        && (x.о.Вид == ВидОперации.Расход || x.о.Вид == ВидОперации.Доход))
            .GroupBy(x => x.д.СчётИд).Select(g => new { ИД = g.Key, Раз = g.Count() })
            .ToDictionary(х => х.ИД, х => х.Раз);
        // Equal counts fall back to the account's Порядок, then to its name.
        return Деньги(база).OrderByDescending(х => частота.GetValueOrDefault(х.Ид))
            .ThenBy(х => х.Порядок).ThenBy(х => х.Название).Take(сколько)
            .Select(х => new СчётДляБота(х.Ид, х.Название)).ToList();
    }

    /// <summary>Счёт из подписи или кнопки: точно, иначе по началу любого слова.</summary>
    public static СчётДляБота? СчётПоСлову(КонтекстБазы база, string слово)
    {
        if (String.IsNullOrWhiteSpace(слово)) return null;
        string образ = слово.Trim().ToLowerInvariant().Replace('ё', 'е');
        var счета = Деньги(база);
        // An exact match of the normalised full name is tried first.
        Счёт? найден = счета.FirstOrDefault(х => х.Название.ToLowerInvariant().Replace('ё', 'е') == образ);
        string основа = Основа(образ);
        // Otherwise the first account wins if any part of its name starts with the stem. Parts are
        // split on spaces, hyphens and guillemets, so «Карты» becomes «карт» and matches «Карта
        // зарплатная».
        найден ??= счета.FirstOrDefault(х => х.Название.ToLowerInvariant().Replace('ё', 'е')
            .Split(new[] { ' ', '-', '«', '»' }, StringSplitOptions.RemoveEmptyEntries)
            .Any(ч => ч.StartsWith(основа, StringComparison.Ordinal)));
        // Returns null when neither pass finds an account.
        return найден is { } нашёл ? new СчётДляБота(нашёл.Ид, нашёл.Название) : null;
    }

    /// <summary>Краткая основа слова для сравнения форм: след → след, карта → карт.</summary>
    private static string Основа(string слово) => слово.Length <= 4
        ? слово : слово[..^1];

    /// <summary>Счета и карты — кошельки и банки в бот не суются.</summary>
    private static List<Счёт> Деньги(КонтекстБазы база) => база.Счета.AsNoTracking()
        .Where(х => !х.Архивный && !х.ЭтоГруппа
            && х.Вид == ВидСчёта.Деньги).ToList();
}
