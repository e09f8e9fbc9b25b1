using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Одно правило разбора: если текст покупки содержит какое-то из <see cref="Слова"/>,
/// покупка относится к статье <see cref="СтатьяИд"/>.
/// </summary>
public sealed record ПравилоСтатьи(string Слова, Guid СтатьяИд, bool ПоМагазину = false, bool ВсемПокупкам = false, Guid? ПроектИд = null);

/// <summary>Правило, сработавшее на текст покупки, и слово, на котором оно сработало.</summary>
public sealed record СработалоПравило(ПравилоСтатьи Правило, string Слово);

/// <summary>
/// Правила отнесения магазинов к статьям при разборе выписок.
///
/// Список лежит в настройке «<see cref="Ключ"/>» единственной строкой JSON.
/// </summary>
public static class ПравилаСтатей
{
    /// <summary>
    /// The whole rule list is one JSON array in this setting row; a missing row and an empty list
    /// both read back as no rules.
    /// </summary>
    public const string Ключ = "импорт.правила-статей";

    /// <summary>
    /// Когда последний раз правили правила — время сервера в UTC.
    /// </summary>
    public const string КлючКогда = "импорт.правила-статей.когда";

    /// <summary>Когда их в последний раз меняли, или <c>null</c>, если не меняли.</summary>
    public static DateTime? Изменены(КонтекстБазы база)
    {
        string? значение = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == КлючКогда)?.Значение;
        return значение is not null
            && DateTime.TryParse(значение, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime когда)
            ? когда : null;
    }

    public static List<ПравилоСтатьи> Прочитать(КонтекстБазы база)
    {
        // Настройку могли уже поменять в этом контексте, ещё не сохранив: тогда берём её
        // значение оттуда, а удалённая там значит, что правил нет.
        Настройка? вЛотке = база.Настройки.Local.FirstOrDefault(н => н.Ключ == Ключ);
        // The unsaved change tracked in this context wins over the database, so Записать compares
        // against what is about to be saved rather than the stale stored value.
        string? значение = вЛотке is not null
            ? (база.Entry(вЛотке).State is EntityState.Deleted ? null : вЛотке.Значение)
            : база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == Ключ)?.Значение;

        if (string.IsNullOrWhiteSpace(значение))
        {
            return [];
        }

        try
        {
            return JsonSerializer.Deserialize<List<ПравилоСтатьи>>(значение, Вид) ?? [];
        }
        catch (JsonException)
        {
            // Сломанное значение не валит импорт.
            return [];
        }
    }

    /// <summary>
    /// Сохраняет правила. Пустой список убирает настройку.
    ///
    /// <para>
    /// <paramref name="отметить"/> ставит отметку времени, только если правила и вправду
    /// другие.
    /// </para>
    /// </summary>
    public static void Записать(КонтекстБазы база, IEnumerable<ПравилоСтатьи> правила, bool сохранить = true, bool отметить = true)
    {
        var список = Чистые(правила);

        // The timestamp moves only when the cleaned lists serialize differently, so re-saving the
        // same rules, or rules that differ only in spacing or duplicate words, leaves it alone.
        if (отметить && JsonSerializer.Serialize(список, Вид) != JsonSerializer.Serialize(Чистые(Прочитать(база)), Вид))
        {
            // Local is checked first so that two writes before one SaveChanges reuse the added row
            // instead of adding a second row with the same key.
            Настройка? срок = база.Настройки.Local.FirstOrDefault(н => н.Ключ == КлючКогда)
                ?? база.Настройки.FirstOrDefault(н => н.Ключ == КлючКогда);
            string сейчас = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture);
            if (срок is null)
            {
                база.Настройки.Add(new Настройка { Ключ = КлючКогда, Значение = сейчас });
            }
            else
            {
                срок.Значение = сейчас;
            }
        }

        // This query does not return a row added in this context but not yet saved, so calling
        // Записать twice before saving can take the Add branch twice.
        Настройка? существующая = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);

        if (список.Count == 0)
        {
            if (существующая is not null)
            {
                база.Настройки.Remove(существующая);
            }
        }
        else if (существующая is null)
        {
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = JsonSerializer.Serialize(список, Вид) });
        }
        else
        {
            // Удалённая в этом же контексте строка снова становится изменённой.
            if (база.Entry(существующая).State == EntityState.Deleted)
            {
                // Without this, a row removed earlier in the same unsaved context would stay
                // marked Deleted and the new value would be dropped on save.
                база.Entry(существующая).State = EntityState.Modified;
            }
            существующая.Значение = JsonSerializer.Serialize(список, Вид);
        }

        if (сохранить)
        {
            база.SaveChanges();
        }
    }

    /// <summary>
    /// Words are normalized to a ", " list, and an empty project id becomes null; rules left with
    /// no words or with an empty article id are dropped. Example: "кофе;  Кофе\nчай" becomes "кофе,
    /// чай".
    /// </summary>
    private static List<ПравилоСтатьи> Чистые(IEnumerable<ПравилоСтатьи> правила) =>
        правила
            .Select(п => п with { Слова = string.Join(", ", Слова(п.Слова)), ПроектИд = п.ПроектИд == Guid.Empty ? null : п.ПроектИд })
            .Where(п => п.Слова.Length > 0 && п.СтатьяИд != Guid.Empty)
            .ToList();

    /// <summary>Правило с первым подошедшим словом по порядку правил: текст и само слово.</summary>
    public static СработалоПравило? Подобрать(IEnumerable<ПравилоСтатьи> правила, params string[] тексты)
    {
        // All non-blank texts are joined with spaces and lowercased, so a word can match across
        // two texts.
        string т = Нормально(string.Join(" ", тексты.Where(т => !string.IsNullOrWhiteSpace(т))));
        if (т.Length == 0)
        {
            return null;
        }

        // Order matters: the first rule in list order wins, not the longest or most specific word.
        foreach (ПравилоСтатьи правило in правила)
        {
            string? слово = Слово(правило, т);
            if (слово is not null)
            {
                return new СработалоПравило(правило, слово);
            }
        }
        return null;
    }

    /// <summary>
    /// Первое правило с совпавшим словом.
    /// Правило «по магазину» ищет в тексте магазина, остальные — в тексте покупки.
    /// </summary>
    public static СработалоПравило? Подобрать(IEnumerable<ПравилоСтатьи> правила, string[] тексты, string[] магазин)
    {
        // Either text may be empty; only rules that search that text are skipped, and the others
        // still run.
        string т = Нормально(string.Join(" ", тексты.Where(т => !string.IsNullOrWhiteSpace(т))));
        string м = Нормально(string.Join(" ", магазин.Where(т => !string.IsNullOrWhiteSpace(т))));

        foreach (ПравилоСтатьи правило in правила)
        {
            string искать = правило.ПоМагазину ? м : т;
            if (искать.Length == 0)
            {
                continue;
            }
            string? слово = Слово(правило, искать);
            if (слово is not null)
            {
                return new СработалоПравило(правило, слово);
            }
        }
        return null;
    }

    /// <summary>Слово правила, найденное в тексте, или <c>null</c>. Текст вызывающие уже привели к нормальной форме.</summary>
    private static string? Слово(ПравилоСтатьи правило, string текст)
    {
        foreach (string слово in Слова(правило.Слова))
        {
            // The word is normalized the same way as the text, so case, ё/е and runs of spaces do
            // not affect the match.
            string искомое = Нормально(слово);
            if (искомое.Length == 0)
            {
                continue;
            }
            // The lookbehind anchors only the start of a word, so a prefix matches: "азс" matches
            // "азс24" but not "газс". Spaces inside the word match any run of whitespace.
            string узор = @"(?<![\p{L}\p{N}])" + Regex.Escape(искомое).Replace(@"\ ", @"\s+");
            if (Regex.IsMatch(текст, узор, RegexOptions.CultureInvariant))
            {
                // The word is returned as written in the rule, not in its normalized form.
                return слово;
            }
        }
        return null;
    }

    /// <summary>Переносит правила с одной статьи на другую: слова и режим те же.</summary>
    public static void ПеренестиСтатью(КонтекстБазы база, Guid изЧего, Guid воЧто)
    {
        List<ПравилоСтатьи> правила = Прочитать(база);
        if (правила.Any(п => п.СтатьяИд == изЧего))
        {
            // These maintenance calls neither save nor move the timestamp; the caller saves them
            // with its own change.
            Записать(база, правила.Select(п => п.СтатьяИд == изЧего ? п with { СтатьяИд = воЧто } : п), сохранить: false, отметить: false);
        }
    }

    /// <summary>Снимает проект с правил, которые на нём висели: удалили его — привязки уже нет.</summary>
    public static void СнятьПроект(КонтекстБазы база, Guid проектИд)
    {
        List<ПравилоСтатьи> правила = Прочитать(база);
        if (правила.Any(п => п.ПроектИд == проектИд))
        {
            Записать(база, правила.Select(п => п.ПроектИд == проектИд ? п with { ПроектИд = null } : п), сохранить: false, отметить: false);
        }
    }

    /// <summary>Убирает правила, которые вели на статью.</summary>
    public static void СнятьСтатью(КонтекстБазы база, Guid статьяИд)
    {
        List<ПравилоСтатьи> правила = Прочитать(база);
        if (правила.Any(п => п.СтатьяИд == статьяИд))
        {
            Записать(база, правила.Where(п => п.СтатьяИд != статьяИд), сохранить: false, отметить: false);
        }
    }

    /// <summary>Слова одного правила по разделителям: запятая, точка с запятой, перевод строки.</summary>
    public static IEnumerable<string> Слова(string слова) =>
        слова.Split([',', ';', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
             .Select(с => Regex.Replace(с, @"\s+", " "))
             .Where(с => с.Length > 0)
             .Distinct(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Example: " Ёлка\t ДОМ " becomes "елка дом".
    /// </summary>
    private static string Нормально(string т) =>
        Regex.Replace(т.ToLowerInvariant().Replace('ё', 'е'), @"\s+", " ").Trim();

    /// <summary>Кириллица в файле должна остаться кириллицей в читаемом виде, а не \u0429.</summary>
    private static readonly JsonSerializerOptions Вид = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
}
