using System.Globalization;

namespace CybeRio.Core;

/// <summary>Показание счётчика: дата, значение, замена счётчика (новый прибор — отсчёт заново) и заметка.
/// Т2/Т3 — значения по другим тарифам для счётчика с тарифами; старые файлы без них читаются как есть.
/// Сдана — отметка, что показание передано.</summary>
public sealed record ПоказаниеСпутника(
    Guid Ид,
    Guid СчётчикИд,
    DateOnly Дата,
    decimal Значение,
    bool Замена,
    string Примечание,
    bool Сдана = false,
    decimal? Т2 = null,
    decimal? Т3 = null);

/// <summary>Файл показаний счётчиков: текст построчно, первой строкой маркер.</summary>
public static class ФайлПоказанийСпутника
{
    /// <summary>Первая строка: что за файл.</summary>
    public const string Маркер = "Показания спутника";

    /// <summary>
    /// Strips a leading BOM and matches only the start of the text, case-insensitively. The ";1"
    /// after the marker therefore does not affect detection.
    /// </summary>
    public static bool Это(string текст) => текст.TrimStart('\uFEFF').StartsWith(Маркер, StringComparison.OrdinalIgnoreCase);

    /// <summary>Показания строкой: маркер, затем Ид;СчётчикИд;дата(ISO);значение;замена(1/0);заметка.
    /// Тарифы (Т2, Т3) пишутся в колонку значения через |. Разделитель колонок — точка с запятой.</summary>
    public static string Собрать(IEnumerable<ПоказаниеСпутника> показания)
    {
        var к = CultureInfo.InvariantCulture;
        var sb = new System.Text.StringBuilder();
        // The header line is never parsed on load; reading skips the first line whatever follows
        // the marker.
        sb.Append(Маркер).Append(";1").Append('\n');
        foreach (var п in показания)
        {
            sb.Append(п.Ид.ToString("N")).Append(';').Append(п.СчётчикИд.ToString("N")).Append(';')
              .Append(п.Дата.ToString("yyyy-MM-dd", к)).Append(';')
              .Append(Число(п, к)).Append(';')
              .Append(п.Замена ? "1" : "0").Append(';')
              // примечание последней колонкой: ; заменяем запятой, переводы строк схлопываем
              .Append((п.Примечание ?? string.Empty).Replace(';', ',').Replace('\n', ' ').Replace('\r', ' ').Trim())
              .Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Uses invariant culture, so the decimal separator is always a dot. T3 is written only when T2
    /// is present; for example, 100.5 with T2 40 gives "100.5|40".
    /// </summary>
    static string Число(ПоказаниеСпутника п, CultureInfo к) =>
        п.Т2 is not { } т2 ? п.Значение.ToString(к)
        : п.Значение.ToString(к) + "|" + т2.ToString(к) + (п.Т3 is { } т3 ? "|" + т3.ToString(к) : string.Empty);

    /// <summary>Файл показаний разбирается в показания; null — не он. Битая строка отбрасывается.
    /// Колонка значения — 1 число (без тарифов) или 2/3 через |.</summary>
    public static List<ПоказаниеСпутника>? Разобрать(string текст)
    {
        if (!Это(текст)) return null;
        var к = CultureInfo.InvariantCulture;
        var показания = new List<ПоказаниеСпутника>();
        // Skips the header and turns CRLF into LF. The empty piece after the final newline fails
        // the column check and is dropped.
        foreach (var строка in текст.TrimStart('\uFEFF').Replace("\r\n", "\n").Split('\n').Skip(1))
        {
            // With a limit of 6, any extra semicolons stay inside the note column.
            var ч = строка.Split(';', 6);
            // Five columns are enough; a missing note loads as an empty string.
            if (ч.Length < 5
                || !Guid.TryParse(ч[0], out var ид)
                || !Guid.TryParse(ч[1], out var счётчик)
                || !DateOnly.TryParseExact(ч[2].Trim(), "yyyy-MM-dd", к, DateTimeStyles.None, out var дата))
                continue;
            var тары = ч[3].Split('|');
            var чис = new List<decimal>();
            foreach (var т in тары) if (decimal.TryParse(т.Trim(), NumberStyles.Number, к, out var х)) чис.Add(х);
            // If any part of the value fails to parse, or there are more than three parts, the
            // whole line is dropped.
            if (чис.Count != тары.Length || чис.Count is 0 or > 3) continue;
            // Only an exact "1" marks a replacement; any other text reads as false.
            показания.Add(new(ид, счётчик, дата, чис[0], ч[4].Trim() == "1", ч.Length > 5 ? ч[5].Trim() : string.Empty,
                Т2: чис.Count > 1 ? чис[1] : null, Т3: чис.Count > 2 ? чис[2] : null));
        }
        return показания;
    }
}
