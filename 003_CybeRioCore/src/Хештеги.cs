using System.Text;

namespace CybeRio.Core;

/// <summary>
/// Хештеги в примечании: «дельта-крем #моторика #кролик». Это не новый столбец, а особый вид текста:
/// по тегам список операций собирает картину за любой срок.
/// </summary>
public static class Хештеги
{
    /// <summary>Теги в порядке первого появления, без повторов (регистр не различается).</summary>
    public static IReadOnlyList<string> Разобрать(string? примечание)
    {
        // No '#' means no tag is possible, so the scan is skipped and a shared empty array is
        // returned.
        if (string.IsNullOrEmpty(примечание) || !примечание.Contains('#'))
            return Array.Empty<string>();

        var найдены = new List<string>();
        var видели = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int н = 0;
        while (н < примечание.Length)
        {
            // A '#' that follows a letter, digit, '_' or '-' belongs to that word, so "a#b" holds
            // no tag; the same rule is repeated in every scanner here.
            if (примечание[н] != '#' || (н > 0 && ЧастьСлова(примечание[н - 1])))
            { н++; continue; }
            int к = н + 1;
            while (к < примечание.Length && ЧастьСлова(примечание[к])) к++;
            // «# без имени», «#10К» — не теги; после `#` цифра — номер, не хештег (`#1047`)
            if (к > н + 1 && !char.IsDigit(примечание[н + 1]))
            {
                // The tag keeps the spelling of its first occurrence, '#' included; later
                // spellings that differ only in case are dropped by the set.
                string т = примечание[н..к];
                if (видели.Add(т)) найдены.Add(т);
            }
            // к is always at least н+1, so a lone '#' or "#10" still moves the scan forward.
            н = Math.Max(к, н + 1);
        }
        return найдены;
    }

    /// <summary>Ключ тега для сравнения: регистр не важен.</summary>
    public static string Ключ(string тег) => тег.ToLowerInvariant();

    /// <summary>Все теги с местом в тексте — для подсветки: (место, длина, «#тег»).</summary>
    public static IReadOnlyList<(int Место, int Длина, string Тег)> Места(string? текст)
    {
        if (string.IsNullOrEmpty(текст) || !текст.Contains('#'))
            return Array.Empty<(int, int, string)>();

        var найдены = new List<(int, int, string)>();
        int н = 0;
        while (н < текст.Length)
        {
            if (текст[н] != '#' || (н > 0 && ЧастьСлова(текст[н - 1])))
            { н++; continue; }
            int к = н + 1;
            while (к < текст.Length && ЧастьСлова(текст[к])) к++;
            if (к > н + 1 && !char.IsDigit(текст[н + 1]))
                найдены.Add((н, к - н, текст[н..к]));
            н = Math.Max(к, н + 1);
        }
        return найдены;
    }

    /// <summary>Тег, под которым стоит место в тексте, — или null, если не под тегом.</summary>
    public static string? ТегНа(string? текст, int место)
    {
        // This is a linear scan over all tags; a position just past the last character of a tag
        // returns null.
        foreach (var (нач, дл, тег) in Места(текст))
            if (место >= нач && место < нач + дл)
                return тег;
        return null;
    }

    /// <summary>
    /// Заменить тег в тексте — по всем вхождениям, без учёта регистра: «#Моторика» и «#моторика»
    /// — один тег. Границы те же, что у разбора: нашлось подстрокой в чужом слове — не тег.
    /// </summary>
    public static string? Переименовать(string? примечание, string старыйКлюч, string новыйТег)
    {
        // If the note is unchanged, the same reference is returned, so callers can use reference
        // equality to detect "no change".
        if (string.IsNullOrEmpty(примечание) || !примечание.Contains('#')) return примечание;

        var sb = new StringBuilder(примечание.Length + 8);
        bool заменено = false;
        int н = 0;
        while (н < примечание.Length)
        {
            if (примечание[н] != '#' || (н > 0 && ЧастьСлова(примечание[н - 1])))
            { sb.Append(примечание[н]); н++; continue; }
            int к = н + 1;
            while (к < примечание.Length && ЧастьСлова(примечание[к])) к++;
            // старыйКлюч is compared ordinally against the lowercased tag, so it must already be
            // in key form (see Ключ); a mixed-case key never matches.
            if (к > н + 1 && !char.IsDigit(примечание[н + 1])
                          && string.Equals(Ключ(примечание[н..к]), старыйКлюч, StringComparison.Ordinal))
            {
                sb.Append(новыйТег);
                // Replacing "#Тег" with the identical "#Тег" does not count as a change, so the
                // original string is returned.
                заменено |= !string.Equals(примечание[н..к], новыйТег, StringComparison.Ordinal);
                // On a skipped '#' the loop appends one character and rescans, so the tag's name
                // is copied character by character without re-entering tag logic.
                н = к; continue;
            }
            sb.Append(примечание[н]); н++;
        }
        return заменено ? sb.ToString() : примечание;
    }

    /// <summary>Строка — ровно один тег («#моторика») и ничего больше.</summary>
    public static bool ЭтоТег(string? текст)
    {
        if (string.IsNullOrWhiteSpace(текст)) return false;
        var т = Разобрать(текст.Trim());
        // A length check rules out extra text: " #а б" trims to "#а б", which parses to one tag of
        // length 2 against a length of 4, so it is not a tag.
        return т.Count == 1 && т[0].Length == текст.Trim().Length;
    }

    /// <summary>
    /// В конце набора строки стоит незавершённый тег — «дельта-крем #мот». Возвращает
    /// (всё до решётки, сам тег со знаком «#»); без тега — (строка без изменений, null).
    /// </summary>
    public static (string ДоТега, string? Тег) ПоследнийТег(string? текст)
    {
        if (string.IsNullOrEmpty(текст)) return (string.Empty, null);
        int н = текст.Length - 1;
        while (н >= 0 && ЧастьСлова(текст[н])) н--;   // теги идут вплотную: ни пробела, ни запятой
        // A run of word characters that does not start at a standalone '#' means the user is
        // typing a plain word, not a tag.
        if (н < 0 || текст[н] != '#' || (н > 0 && ЧастьСлова(текст[н - 1])))
            return (текст, null);
        // For "дельта-крем #мот", н = 12, giving ("дельта-крем ", "#мот"); a bare trailing "#"
        // gives (…, "#").
        return (текст[..н], текст[н..]);
    }

    /// <summary>
    /// Подходит ли подсказка к набранному. Если набор идёт тегом (после последней решётки
    /// пошли буквы) — только подсказка-тег того же начала.
    /// В остальных случаях каждое слово набора есть в подсказке без учёта регистра.
    /// </summary>
    public static bool Подходит(string? набрано, string? подсказка)
    {
        if (string.IsNullOrEmpty(подсказка)) return false;
        if (string.IsNullOrEmpty(набрано)) return true;

        // A trailing "#" alone already counts as an unfinished tag, so only tag suggestions match
        // it.
        var (_, незаконченный) = ПоследнийТег(набрано);
        if (незаконченный is not null)
            return подсказка.StartsWith("#")
                   && подсказка.StartsWith(незаконченный, StringComparison.OrdinalIgnoreCase);

        // A null separator splits on any whitespace; every word must occur somewhere in the
        // suggestion, in any order.
        return набрано.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
                      .All(слово => подсказка.Contains(слово, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Подстановка варианта в поле: незаконченный тег в конце заменяется подсказкой-тегом, иначе — подсказка целиком.
    /// </summary>
    public static string Подставить(string? набрано, string? подсказка)
    {
        var (доТега, тег) = ПоследнийТег(набрано);
        // A non-tag suggestion replaces the whole field, even when an unfinished tag was being
        // typed.
        return тег is not null && подсказка is not null && подсказка.StartsWith('#')
            ? доТега + подсказка
            : подсказка ?? string.Empty;
    }

    /// <summary>
    /// Дописать теги в запись, не повторяя уже написанное. Каждый новый — со знаком «#», через
    /// пробел. Места уже стоящих тегов не трогаются — человек расположил сам.
    /// Возвращает запись без изменений, если приписывать нечего.
    /// </summary>
    public static string? Добавить(string? примечание, IEnumerable<string> теги)
    {
        // The set holds the keys already present, so case variants of an existing tag are not
        // appended again, and duplicates inside теги are skipped too.
        var есть = new HashSet<string>(Разобрать(примечание).Select(Ключ), StringComparer.Ordinal);
        var sb = new StringBuilder(примечание ?? string.Empty);
        bool приписано = false;
        foreach (var в in теги)
        {
            var т = (в ?? string.Empty).Trim();
            if (т.Length == 0) continue;
            if (!т.StartsWith('#')) т = "#" + т;
            // Input like "#а б" or "#1" fails ЭтоТег and is silently skipped.
            if (!ЭтоТег(т) || !есть.Add(Ключ(т))) continue;
            // A space is added only when the text so far does not already end in whitespace.
            if (sb.Length > 0 && !char.IsWhiteSpace(sb[^1])) sb.Append(' ');
            sb.Append(т);
            приписано = true;
        }
        return приписано ? sb.ToString() : примечание;
    }

    /// <summary>
    /// Убрать теги из записи: и сами слова «#тег», и пробел, где он стоял, — без лишнего пробела
    /// в середине и на конце. Записи без наших тегов возвращаются без изменений.
    /// </summary>
    public static string? Убрать(string? примечание, IEnumerable<string> теги)
    {
        if (string.IsNullOrEmpty(примечание) || !примечание.Contains('#')) return примечание;
        var убрать = new HashSet<string>(StringComparer.Ordinal);
        foreach (var х in теги)
        {
            var т = (х ?? string.Empty).Trim();
            // Names may be given with or without '#'; both are reduced to the same key.
            if (т.Length > 0) убрать.Add(Ключ(т.StartsWith('#') ? т : "#" + т));
        }

        var sb = new StringBuilder(примечание.Length);
        bool тронуто = false;
        int н = 0;
        while (н < примечание.Length)
        {
            if (примечание[н] != '#' || (н > 0 && ЧастьСлова(примечание[н - 1])))
            { sb.Append(примечание[н]); н++; continue; }
            int к = н + 1;
            while (к < примечание.Length && ЧастьСлова(примечание[к])) к++;
            if (к > н + 1 && !char.IsDigit(примечание[н + 1])
                          && убрать.Contains(Ключ(примечание[н..к])))
            {
                тронуто = true;
                н = к;
                // дальше пробел → лишний пробел внутри: «сено #тег мёд» → «сено мёд»;
                // нет → убирается пробел перед тегом: «остаток #тег» → «остаток»
                if (н < примечание.Length && примечание[н] == ' ') { н++; continue; }
                // With no following space, the space before the tag is dropped instead, so
                // "остаток #тег" becomes "остаток".
                if (sb.Length > 0 && sb[^1] == ' ') sb.Length--;
                continue;
            }
            sb.Append(примечание[н]); н++;
        }
        // Trim runs only on a changed note, removing an edge space left when a tag stood at the
        // start.
        return тронуто ? sb.ToString().Trim() : примечание;
    }

    /// <summary>Склеить запись и строку через пробел; пустая половина пробела не добавляет.</summary>
    public static string? Вместе(string? записи, string? строки)
    {
        // Only an empty or null строки returns записи unchanged, which may be null.
        if (string.IsNullOrEmpty(строки)) return записи;
        return string.IsNullOrEmpty(записи) ? строки : записи + " " + строки;
    }

    // буква, цифра, `_` и `-` — часть имени тега
    static bool ЧастьСлова(char с) => char.IsLetterOrDigit(с) || с == '_' || с == '-';
}
