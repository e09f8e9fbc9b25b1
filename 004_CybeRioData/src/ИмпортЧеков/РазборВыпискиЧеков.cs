/*
 * Recognises a PDF statement of receipts and turns it into a list of parsed receipts. Text lines
 * from all pages are flattened, then grouped into blocks. Each block starts at a line holding only
 * "№" and a number. Each block is split into sections at asterisk lines. Each section is handled
 * by what it contains: totals and items, date and operation kind, the ФН/ФД/ФП values, or header
 * lines giving organisation, number and address. Remarks and confirmations are collected per
 * receipt, so a receipt that parses badly is still returned with its problems listed.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Core;
using CybeRio.Data.ИмпортВыписок;

namespace CybeRio.Data.ИмпортЧеков;

public static partial class РазборВыпискиЧеков
{
    // ── Распознавание ────────────────────────────────────────────────────────
    public static bool ПохожНаВыпискуЧеков(string начало) =>
        начало.Contains("Выписка по чекам", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks the cheap PDF test first, then looks for the marker phrase in the text of the first
    /// page.
    /// </summary>
    public static bool ЭтоВыпискаЧеков(string путь)
    {
        if (!РазборЧекаPdf.ПохожНаPdf(путь))
        {
            return false;
        }
        // Any exception while reading pages counts as "not a receipt statement", so a damaged PDF
        // is rejected instead of thrown.
        try
        {
            return ПохожНаВыпискуЧеков(ЧтениеPdf.Начало(ЧтениеPdf.Страницы(путь), 1));
        }
        catch
        {
            return false;
        }
    }

    // ── Разбор ───────────────────────────────────────────────────────────────
    /// <summary>Чеки из выписки; их столько, сколько блоков «№N, …, *****».</summary>
    public static List<РазобранныйЧек> Разобрать(string путь) =>
        Разобрать(ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

    public static List<РазобранныйЧек> Разобрать(List<List<СтрокаPdf>> страницы, string файл)
    {
        // Page boundaries and blank lines are dropped, so a receipt that spans two pages is still
        // read as one block.
        List<string> строки = страницы.SelectMany(с => с).Select(с => с.Текст.Trim())
            .Where(с => с.Length > 0).ToList();
        List<РазобранныйЧек> чеки = [];
        List<string> блок = [];
        int номерБлока = 0;
        foreach (string строка in строки)
        {
            // The receipt number comes from the marker itself, not from a counter, so gaps or
            // repeats in the numbering are kept as they are.
            if (НомерЧека().IsMatch(строка))
            {
                // Nothing is emitted before the first marker, because номерБлока is still 0. A
                // marker followed directly by another marker gives no receipt, because its block
                // is empty. A "№0" marker leaves номерБлока at 0, so its lines are dropped.
                if (блок.Count > 0 && номерБлока > 0)
                {
                    чеки.Add(РазобратьБлок(блок, номерБлока, файл));
                }
                блок = [];
                номерБлока = int.Parse(НомерЧека().Match(строка).Groups[1].Value, CultureInfo.InvariantCulture);
            }
            else if (номерБлока > 0)
            {
                блок.Add(строка);
            }
        }
        // The last block has no following marker to close it, so it is flushed here.
        if (блок.Count > 0 && номерБлока > 0)
        {
            чеки.Add(РазобратьБлок(блок, номерБлока, файл));
        }
        if (чеки.Count == 0)
        {
            // Пустой перечень ничего не скажет поверх «непонятно» в списке выписок.
            чеки.Add(new РазобранныйЧек(ВидЧека.Непонятно, string.Empty, string.Empty, null, string.Empty, 0,
                [], [],
                ["В выписке по чекам не нашлось ни одного чека: ожидались блоки «№1», «№2»…"])
            { Файл = файл });
        }
        return чеки;
    }

    private static РазобранныйЧек РазобратьБлок(List<string> строки, int номер, string файл)
    {
        // Starts with one empty section, so lines before the first separator have somewhere to go.
        // A leading separator or two separators in a row leave empty sections, which are removed
        // after the loop.
        List<List<string>> секции = [new()];
        foreach (string строка in строки)
        {
            if (Разделитель().IsMatch(строка))
            {
                секции.Add(new List<string>());
            }
            else
            {
                секции[^1].Add(строка);
            }
        }
        секции.RemoveAll(с => с.Count == 0);

        string организация = string.Empty, иннНомер = string.Empty, адрес = string.Empty,
            фн = string.Empty, фд = string.Empty, фп = string.Empty;
        ВидЧека вид = ВидЧека.Непонятно;
        DateOnly? дата = null;
        string время = string.Empty;
        long итог = 0, наличными = 0, безналичными = 0;
        List<ПозицияЧека> позиции = [];
        List<string> замечания = [], проверки = [];
        bool секцияИтога = false;

        // Test order matters. A section with both "ИТОГО" and "Дата:" lines counts only as a
        // totals section. Header sections that come after the totals are skipped, so organisation
        // and address come only from sections before it.
        foreach (List<string> секция in секции)
        {
            if (секция.Any(с => с.StartsWith("ИТОГО", StringComparison.OrdinalIgnoreCase)))
            {
                секцияИтога = true;
                РазобратьПозиции(секция, позиции, ref итог, ref наличными, ref безналичными, замечания);
                continue;
            }
            if (секция.Any(с => с.StartsWith("Дата:", StringComparison.OrdinalIgnoreCase)))
            {
                foreach (string строка in секция)
                {
                    Match дт = ДатаВремя().Match(строка);
                    if (дт.Success)
                    {
                        // A date that matches the pattern but does not exist, such as 2024-13-01,
                        // becomes null and triggers the date remark below.
                        дата = DateOnly.TryParseExact(дт.Groups[1].Value, "yyyy-MM-dd",
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly день) ? день : null;
                        // Only hours and minutes are captured, so seconds are never kept.
                        время = дт.Groups[2].Value;
                    }
                    else if (строка.StartsWith("Тип операции:", StringComparison.OrdinalIgnoreCase))
                    {
                        string вТипе = строка["Тип операции:".Length..].Trim();
                        // The return kinds are tested first because their text contains "ПРИХОД"
                        // or "РАСХОД". Otherwise "ВОЗВРАТ РАСХОДА" would be classified as Расход.
                        вид = вТипе.Contains("ВОЗВРАТ ПРИХОДА", StringComparison.OrdinalIgnoreCase) ? ВидЧека.ВозвратПрихода
                            : вТипе.Contains("ВОЗВРАТ РАСХОДА", StringComparison.OrdinalIgnoreCase) ? ВидЧека.ВозвратРасхода
                            : вТипе.Contains("ПРИХОД", StringComparison.OrdinalIgnoreCase) ? ВидЧека.Приход
                            : вТипе.Contains("РАСХОД", StringComparison.OrdinalIgnoreCase) ? ВидЧека.Расход
                            : ВидЧека.Непонятно;
                    }
                }
                continue;
            }
            if (секция.Any(с => с.StartsWith("ФН:", StringComparison.OrdinalIgnoreCase)))
            {
                foreach (string строка in секция)
                {
                    // Each prefix is three characters long, so the value is the rest of the line,
                    // trimmed.
                    if (строка.StartsWith("ФН:", StringComparison.OrdinalIgnoreCase)) фн = строка[3..].Trim();
                    else if (строка.StartsWith("ФД:", StringComparison.OrdinalIgnoreCase)) фд = строка[3..].Trim();
                    else if (строка.StartsWith("ФП:", StringComparison.OrdinalIgnoreCase)) фп = строка[3..].Trim();
                }
                continue;
            }
            if (секцияИтога)
            {
                continue;
            }
            // A line of 10 or 12 digits sets иннНомер. Lines starting with a listed regime word
            // are skipped. A line with a postcode-like start or ", г." sets the address. The first
            // remaining line is the organisation. For number and address, later matches overwrite
            // earlier ones.
            foreach (string строка in секция)
            {
                if (Инн().IsMatch(строка))
                {
                    иннНомер = строка;
                }
                else if (!РежимНалога().IsMatch(строка))
                {
                    if (Адрес().IsMatch(строка) || строка.Contains(", г.", StringComparison.Ordinal))
                    {
                        адрес = строка;
                    }
                    else if (организация.Length == 0)
                    {
                        организация = строка;
                    }
                }
            }
        }
        if (!секцияИтога)
        {
            замечания.Add("В чеке не нашлось позиций: ожидались строки «название цена * количество = сумма» и «ИТОГО:».");
        }
        if (дата is null)
        {
            замечания.Add("В чеке не разобралась дата («Дата: гггг-мм-дд чч:мм:сс»).");
        }
        // Runs only when there are items and a positive total. For example, items summing to
        // 150.50 against an "ИТОГО" of 150.00 give a remark with a discrepancy of итог minus the
        // sum, that is −0.50.
        if (позиции.Count > 0 && итог > 0)
        {
            long суммойПозиций = позиции.Sum(п => п.Сумма);
            if (суммойПозиций == итог)
            {
                проверки.Add("Позиции сходятся с «ИТОГО»: " + Деньги.Показать(итог));
            }
            else
            {
                замечания.Add($"Позиции дают {Деньги.Показать(суммойПозиций)}, а «ИТОГО» — {Деньги.Показать(итог)}: расхождение {Деньги.Показать(итог - суммойПозиций, 2, true)}.");
            }
            // A payment match only adds a confirmation; a mismatch adds no remark.
            if (наличными + безналичными == итог)
            {
                проверки.Add("Оплаты сходятся с итогом");
            }
        }
        // Added for every receipt, so проверки is never empty.
        проверки.Add($"Чек № {номер} в выписке");
        return new РазобранныйЧек(вид, организация, иннНомер, дата, время, итог, позиции, проверки, замечания)
        {
            Наличными = наличными,
            Безналичными = безналичными,
            Фн = фн,
            Фд = фд,
            Фп = фп,
            АдресРасчётов = адрес,
            Файл = файл,
        };
    }

    /// <summary>
    /// Item text may wrap over several lines. Lines are joined in незавершённая until the joined
    /// text matches the item pattern. "Н:" and "Э:" lines set the cash and non-cash amounts without
    /// touching the pending text. The "ИТОГО" line sets the total and reports any unmatched pending
    /// text as a remark.
    /// </summary>
    private static void РазобратьПозиции(List<string> секция, List<ПозицияЧека> позиции,
        ref long итог, ref long наличными, ref long безналичными, List<string> замечания)
    {
        string незавершённая = string.Empty;
        // A local function, so it can clear the captured незавершённая. Remarks are cut to 60
        // characters plus an ellipsis.
        void Сброс(string хвост)
        {
            if (хвост.Length > 0)
            {
                замечания.Add("Строка не разобралась как позиция: «" + (хвост.Length > 60 ? хвост[..60] + "…" : хвост) + "»");
            }
            незавершённая = string.Empty;
        }
        foreach (string строка in секция)
        {
            if (строка.StartsWith("ИТОГО", StringComparison.OrdinalIgnoreCase))
            {
                итог = Сумма(ПослеДвоеточия(строка));
                Сброс(незавершённая);
                continue;
            }
            // These prefixes are matched case-sensitively, unlike "ИТОГО".
            if (строка.StartsWith("Н:", StringComparison.Ordinal))
            {
                наличными = Сумма(строка[2..]);
                continue;
            }
            if (строка.StartsWith("Э:", StringComparison.Ordinal))
            {
                безналичными = Сумма(строка[2..]);
                continue;
            }
            // Example: "Хлеб ржаной" followed by "45.00 * 2 = 90.00" joins into "Хлеб ржаной 45.00
            // * 2 = 90.00". That gives name "Хлеб ржаной", price 45.00, quantity 2 and sum 90.00.
            незавершённая = (незавершённая + " " + строка).Trim();
            Match поз = Позиция().Match(незавершённая);
            if (поз.Success)
            {
                // Runs of whitespace left by the joining are collapsed to single spaces in the
                // name.
                позиции.Add(new ПозицияЧека(
                    Regex.Replace(поз.Groups["имя"].Value, @"\s+", " ").Trim(),
                    Сумма(поз.Groups["цена"].Value),
                    decimal.Parse(поз.Groups["кол"].Value, NumberStyles.Number, CultureInfo.InvariantCulture),
                    Сумма(поз.Groups["сумма"].Value)));
                незавершённая = string.Empty;
            }
        }
    }

    /// <summary>Текст после первого двоеточия; без двоеточия — строка целиком.</summary>
    private static string ПослеДвоеточия(string строка)
    {
        if (!строка.Contains(':'))
        {
            return строка;
        }
        return строка[(строка.IndexOf(':') + 1)..];
    }

    /// <summary>
    /// Text that does not parse as money counts as 0, so a malformed total looks like a missing one
    /// and skips the sum checks.
    /// </summary>
    private static long Сумма(string текст) =>
        ПомощникВыписок.Деньги(текст.Trim(), 2) ?? 0;

    /// <summary>
    /// The marker must be the whole line, so "№" inside other text never starts a block.
    /// </summary>
    [GeneratedRegex(@"^№\s*(\d+)$")]
    private static partial Regex НомерЧека();

    /// <summary>
    /// Only a line made entirely of five or more asterisks separates sections.
    /// </summary>
    [GeneratedRegex(@"^\*{5,}$")]
    private static partial Regex Разделитель();

    // «рис. комплекс «Царский рис»…» — название может содержать цифры и «кол * цена», поэтому
    // якорь — последовательность из трёх сумм: цена, «*», количество, «=», сумма.
    [GeneratedRegex(@"^(?<имя>.+?)\s+(?<цена>\d+\.\d{2})\s*\*\s*(?<кол>\d+(?:\.\d+)?)\s*=\s*(?<сумма>\d+\.\d{2})$")]
    private static partial Regex Позиция();

    [GeneratedRegex(@"^Дата:\s*(\d{4}-\d{2}-\d{2})\s+(\d{2}:\d{2})")]
    private static partial Regex ДатаВремя();

    /// <summary>
    /// Matches a line of exactly ten or twelve digits and nothing else.
    /// </summary>
    [GeneratedRegex(@"^\d{10}(\d{2})?$")]
    private static partial Regex Инн();

    [GeneratedRegex(@"^(ОСН|УСН|ЕНВД|ЕСХН|ПСН|АУСН)\b", RegexOptions.IgnoreCase)]
    private static partial Regex РежимНалога();

    /// <summary>
    /// A line starting with six digits and a comma is taken as an address.
    /// </summary>
    [GeneratedRegex(@"^\d{6},")]
    private static partial Regex Адрес();
}
