/*
 * Turns the text lines of a receipt into a РазобранныйЧек in one pass over the trimmed, non-empty
 * lines. A flag tracks whether the pass is inside the items table, and a reference to the last
 * position lets wrapped name lines join it. Date, time, store, ИНН and payment amounts are picked
 * up along the way. The fiscal numbers are then searched in the whole joined text, the sum of the
 * positions is checked against ИТОГО, and the receipt kind is found by keywords. Every amount is
 * held as a long number of kopecks, produced by Число.
 */
namespace CybeRio.Data.ИмпортЧеков;

using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Core;

/// <summary>
/// Распознанный текст чека → позиции. Проверка по самому чеку: «ИТОГО» минус все строки
/// «за ед … на сумму» должны дать ноль. Сошлось — позиции настоящие; нет — расхождение
/// уходит в проблемы разбора.
/// </summary>
public static partial class РазборЧекаСтраницы
{
    /// <summary>Это страница чека, а не что-то случайное с этой же подписи.</summary>
    public static bool ЭтоСтраница(string текст) =>
        текст.Contains("Кассовый чек", StringComparison.OrdinalIgnoreCase) &&
        текст.Contains("За ед", StringComparison.OrdinalIgnoreCase) &&
        текст.Contains("Колич", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Reads the pages with ЧтениеPdf.Страницы and keeps only the file name, not the full path, for
    /// Файл.
    /// </summary>
    public static РазобранныйЧек Разобрать(string путь) =>
        Разобрать(ИмпортВыписок.ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

    public static РазобранныйЧек Разобрать(List<List<ИмпортВыписок.СтрокаPdf>> страницы, string файл)
    {
        // Pages are flattened into one list, and lines that are empty after trimming are dropped.
        // So строки[индекс - 1] below is the previous non-empty line, which may come from the
        // previous page.
        var строки = страницы
            .SelectMany(с => с)
            .Select(с => с.Текст.Trim())
            .Where(с => с.Length > 0)
            .ToList();
        var проблемы = new List<string>();
        var замечания = new List<string>();
        var позиции = new List<ПозицияЧека>();

        // Zero doubles as "not found" for итого, so a receipt whose total really is 0,00 is
        // reported as missing its ИТОГО.
        DateOnly? дата = null;
        string время = string.Empty;
        var магазин = string.Empty;
        string иин = string.Empty;
        long итого = 0;
        long наличными = 0;
        long безналичными = 0;
        long предоплатой = 0;
        // The table opens at the «Предмет расч» header and closes at ИТОГО or at a payment line.
        // Position lines and name continuations are read only while it is open.
        var внутриТоваров = false;
        ПозицияЧека? последняя = null;

        for (var индекс = 0; индекс < строки.Count; индекс++)
        {
            var строка = строки[индекс];

            // Only the first date that parses is kept. If a match fails to parse (for example
            // 31.02.2025), дата stays null, so a later matching line is tried again and overwrites
            // время.
            if (!дата.HasValue &&
                ДатаВремя().Match(строка) is { Success: true } датаВремя)
            {
                if (DateOnly.TryParseExact(датаВремя.Groups[1].Value, "dd.MM.yyyy",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out var деньЧека))
                {
                    дата = деньЧека;
                }

                время = датаВремя.Groups[2].Value;
                continue;
            }

            if (строка.StartsWith("Предмет расч", StringComparison.OrdinalIgnoreCase))
            {
                внутриТоваров = true;
                continue;
            }

            // Every ИТОГО line closes the table and ends name continuation. A line that mentions
            // НДС gives no total, and among the other ИТОГО lines that carry an amount the last
            // one wins.
            if (строка.StartsWith("ИТОГО", StringComparison.OrdinalIgnoreCase))
            {
                внутриТоваров = false;
                последняя = null;
                if (!строка.Contains("НДС", StringComparison.OrdinalIgnoreCase) &&
                    Сумма(строка) is { } итогоСтроки)
                {
                    итого = итогоСтроки;
                }

                continue;
            }

            // A payment line without a readable amount sets that payment to 0, overwriting any
            // earlier value.
            if (строка.StartsWith("Наличными", StringComparison.OrdinalIgnoreCase))
            {
                наличными = Сумма(строка) ?? 0;
                внутриТоваров = false;
                continue;
            }

            if (строка.StartsWith("Безналичными", StringComparison.OrdinalIgnoreCase))
            {
                безналичными = Сумма(строка) ?? 0;
                внутриТоваров = false;
                continue;
            }

            // Inside the table a prepayment line is an item attribute, so only a line outside the
            // table is read as a payment.
            if (!внутриТоваров &&
                (строка.StartsWith("Предоплат", StringComparison.OrdinalIgnoreCase) ||
                 строка.StartsWith("Аванс", StringComparison.OrdinalIgnoreCase)))
            {
                предоплатой = Сумма(строка) ?? 0;
                внутриТоваров = false;
                continue;
            }

            // Only the first ИНН is taken. Once иин is set, later ИНН lines fall through to the
            // table logic. The store name is the line just before the first ИНН, if no store is
            // known yet.
            if (СтрокаИнн().Match(строка) is { Success: true } ин && иин.Length == 0)
            {
                иин = ин.Groups[1].Value;
                if (магазин.Length == 0 && индекс > 0)
                {
                    магазин = БезХвоста(строки[индекс - 1]);
                }

                continue;
            }

            // Outside the table, any line not handled above is ignored.
            if (!внутриТоваров)
            {
                continue;
            }

            // Цена and сумма become kopecks and количество stays decimal. Сумма is taken from the
            // line, not computed as цена × количество. A quantity of zero or less is stored as 1.
            // If a number fails, a problem is logged and последняя is cleared so the next lines do
            // not extend a wrong item.
            if (Позиция().Match(строка) is { Success: true } совпадение)
            {
                var имя = совпадение.Groups["имя"].Value.Trim();
                if (Число(совпадение.Groups["цена"].Value) is { } цена &&
                    decimal.TryParse(
                        совпадение.Groups["кол"].Value.Replace(',', '.'),
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out var количество) &&
                    Число(совпадение.Groups["сумма"].Value) is { } сумма)
                {
                    последняя = new ПозицияЧека(имя, цена, количество <= 0 ? 1 : количество, сумма);
                    позиции.Add(последняя);
                }
                else
                {
                    проблемы.Add($"Строка «{имя}» не разобралась: числа непонятны.");
                    последняя = null;
                }

                continue;
            }

            // A wrapped name line is appended to the last position with a space. Because the
            // record is immutable, the list's last element is replaced with the changed copy.
            // Attribute lines and lines that start like a numbered position are not appended.
            if (последняя is not null && !Служебная(строка) && !НачалоНомера().IsMatch(строка))
            {
                последняя = последняя with { Название = последняя.Название + " " + строка };
                позиции[^1] = последняя;
            }
        }

        // Each fiscal number is the first match anywhere in the text, or empty if none is found.
        var весь = string.Join("\n", строки);
        var фн = Цифры(НомерФн(), весь);
        var фд = Цифры(НомерФд(), весь);
        var фп = Цифры(ФискальныйПризнак(), весь);

        if (позиции.Count == 0)
        {
            проблемы.Add("В чеке не нашлось ни одной позиции: ожидалась таблица «Предмет расчета».");
        }

        if (итого == 0)
        {
            проблемы.Add("Не нашлась строка «ИТОГО» с суммой чека.");
        }
        else
        {
            // The check is exact in kopecks. Example: positions 190,00 and 95,50 give 28550, and
            // ИТОГО 286,00 gives 28600, so a problem with a difference of 50 kopecks is recorded.
            var позиции_сумма = позиции.Sum(п => п.Сумма);
            if (позиции_сумма == итого)
            {
                замечания.Add("Позиции сходятся с итогом: " + Деньги.Показать(итого));
            }
            else
            {
                проблемы.Add(
                    $"Позиции дают {Деньги.Показать(позиции_сумма)}, а «ИТОГО» — {Деньги.Показать(итого)}: расхождение {Деньги.Показать(итого - позиции_сумма, 2, true)}.");
            }
        }

        if (!дата.HasValue)
        {
            проблемы.Add("Дата чека не нашлась.");
        }

        return new РазобранныйЧек(Вид(строки), магазин, иин, дата, время, итого, позиции, замечания, проблемы)
        {
            Наличными = наличными,
            Безналичными = безналичными,
            Предоплатой = предоплатой,
            Фн = фн,
            Фд = фд,
            Фп = фп,
            Файл = файл,
        };
    }

    /// <summary>
    /// The order of checks matters: «Возврат прихода», then «Возврат расхода», then a line that is
    /// exactly «Расход». Anything else counts as Приход.
    /// </summary>
    private static ВидЧека Вид(List<string> строки)
    {
        var весь = string.Join("\n", строки);
        if (весь.Contains("Возврат прихода", StringComparison.OrdinalIgnoreCase)) return ВидЧека.ВозвратПрихода;
        if (весь.Contains("Возврат расхода", StringComparison.OrdinalIgnoreCase)) return ВидЧека.ВозвратРасхода;
        return строки.Any(с => с.Trim().Equals("Расход", StringComparison.OrdinalIgnoreCase))
            ? ВидЧека.Расход
            : ВидЧека.Приход;
    }

    /// <summary>Строка перед ИНН — магазин; всё, что начинается с «Авт.», отрезается.</summary>
    private static string БезХвоста(string строка)
    {
        // The cut happens only when «Авт.» is not at the very start. Example: "Магазин 5, Авт. 12"
        // → "Магазин 5" after trimming the trailing space and comma.
        var авт = строка.IndexOf("Авт.", StringComparison.OrdinalIgnoreCase);
        return (авт > 0 ? строка[..авт] : строка).Trim(' ', ',', '—', '-');
    }

    /// <summary>
    /// Item attribute lines: НДС anywhere in the line, or one of the listed prefixes at its start.
    /// </summary>
    private static bool Служебная(string строка) =>
        строка.Contains("НДС", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Услуга", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Товар", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Работа", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Платёж", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Платеж", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Полный расч", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Частичн", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Предоплат", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Аванс", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns group 1 of the first match, or an empty string.
    /// </summary>
    private static string Цифры(Regex образец, string весь)
    {
        var совпадение = образец.Match(весь);
        return совпадение.Success ? совпадение.Groups[1].Value : string.Empty;
    }

    /// <summary>
    /// Reads the amount at the end of the line into kopecks, or returns null when the line does not
    /// end in an amount.
    /// </summary>
    private static long? Сумма(string строка) =>
        ЧислоВКонце().Match(строка) is { Success: true } совпадение
            ? Число(совпадение.Groups[1].Value)
            : null;

    /// <summary>Текст «1 234,56» (с разделителем тысяч, в том числе неразрывным) → копейки.</summary>
    private static long? Число(string текст)
    {
        // Example: "1 234,56" → "1234.56" → 123456. A negative value such as "-600,00" gives
        // -60000.
        var очищенный = текст.Replace('\u00A0', ' ').Replace('\u202F', ' ').Replace(" ", string.Empty)
            .Replace(',', '.');
        return decimal.TryParse(
            очищенный,
            NumberStyles.Float,
            CultureInfo.InvariantCulture,
            out var бссумма)
            ? (long)Math.Round(бссумма * 100, MidpointRounding.AwayFromZero)
            : null;
    }

    /// <summary>Дата и время в чеке: «15.12.2025 12:49» или «15.12.2025 в 12:49».</summary>
    [GeneratedRegex(@"(\d{2}\.\d{2}\.\d{4})\s+(?:в\s+)?(\d{1,2}:\d{2})")]
    private static partial Regex ДатаВремя();

    /// <summary>Строка позиции: номер, название, цена × количество и сумма —
    /// «1. Молоко 1 л 95.00×2 190.00» или то же через звёздочку. Перед ценой и суммой
    /// не должно стоять цифры, точки или запятой, чтобы число не слилось с соседним
    /// (например, с артикулом).</summary>
    [GeneratedRegex(@"^\s*\d+\s*[.)]\s*(?<имя>.+?)\s+(?<![\d.,])(?<цена>-?(?:\d{1,3}(?:[ \u00A0\u202F]\d{3})+|\d+)[.,]\d{2})\s*[×xX*]\s*(?<кол>\d+(?:[.,]\d+)?)\s+(?<![\d.,])(?<сумма>-?(?:\d{1,3}(?:[ \u00A0\u202F]\d{3})+|\d+)[.,]\d{2})\s*$")]
    private static partial Regex Позиция();

    /// <summary>
    /// Matches a line that starts with a number followed by "." or ")" and a space, the start of a
    /// position line.
    /// </summary>
    [GeneratedRegex(@"^\s*\d+\s*[.)]\s")]
    private static partial Regex НачалоНомера();

    /// <summary>Сумма хвостом строки — бывает и отрицательной («-600,00»). Перед ней не должно
    /// стоять цифры, точки или запятой, иначе в сумму ушёл бы хвост длинного числа.</summary>
    [GeneratedRegex(@"(?<![\d.,])(-?(?:\d{1,3}(?:[ \u00A0\u202F]\d{3})+|\d+)[.,]\d{2})\s*$")]
    private static partial Regex ЧислоВКонце();

    /// <summary>
    /// An ИНН is 10 to 12 digits. A shorter run of digits does not match.
    /// </summary>
    [GeneratedRegex(@"ИНН\s*:?\s*(\d{10,12})", RegexOptions.IgnoreCase)]
    private static partial Regex СтрокаИнн();

    /// <summary>
    /// The ФН number needs at least 10 digits.
    /// </summary>
    [GeneratedRegex(@"ФН\s*№?\s*:?\s*(\d{10,})", RegexOptions.IgnoreCase)]
    private static partial Regex НомерФн();

    /// <summary>
    /// The ФД number is any run of digits.
    /// </summary>
    [GeneratedRegex(@"ФД\s*№?\s*:?\s*(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex НомерФд();

    /// <summary>
    /// "ФПД?" accepts both «ФП» and «ФПД» before the number.
    /// </summary>
    [GeneratedRegex(@"ФПД?\s*№?\s*:?\s*(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex ФискальныйПризнак();
}
