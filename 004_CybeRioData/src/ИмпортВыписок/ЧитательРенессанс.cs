/*
 * Reads Renaissance Credit statements in two forms, CSV and PDF, and both readers pass every
 * parsed row to РенессансОбщее. РенессансОбщее builds each operation with its fingerprint and
 * builds the statement, whose period is the span of the operation dates. The CSV reader finds the
 * header record by its "Дата операции;" cell, maps columns by name prefix and reports every row it
 * cannot parse. The PDF reader flattens all pages and keeps only the lines matching one operation
 * pattern, skipping the rest without a note.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// CSV-выписка банка «Ренессанс Кредит»: строки шапки со счётом, затем таблица через «;» с
/// колонками «Дата операции», «Описание», «Сумма» (списания со знаком минус).
/// </summary>
public sealed class ЧитательРенессансCsv : IЧитательВыписки
{
    public string Банк => "Ренессанс Кредит (CSV)";

    /// <summary>
    /// Case-insensitive for the bank name, but the header cell with its semicolon must match
    /// exactly.
    /// </summary>
    public bool Подходит(string текст) =>
        текст.Contains("Ренессанс", StringComparison.OrdinalIgnoreCase) && текст.Contains("Дата операции;");

    public РазобраннаяВыписка Прочитать(string текст, int знаков)
    {
        var строки = ПомощникВыписок.ЗаписиCsv(текст);
        // The first record containing the header cell is the table header; the records before it
        // form the preamble searched for the account.
        int шапка = строки.FindIndex(с => с.Contains("Дата операции;"));
        var имена = ПомощникВыписок.ПоляCsv(строки[шапка], ';');
        // Returns the first column whose trimmed name starts with the given text, ignoring case,
        // or -1 when none does. With -1, Поле gives an empty string, so every row fails and is
        // reported.
        int к(string начало) => имена.FindIndex(и => и.Trim().StartsWith(начало, StringComparison.OrdinalIgnoreCase));
        int кДата = к("Дата операции"), кОписание = к("Описание"), кСумма = к("Сумма");
        string счёт = РенессансОбщее.Счёт(string.Join("\n", строки.Take(шапка)));

        var операции = new List<ОперацияВыписки>();
        var сбои = new List<string>();
        for (int н = шапка + 1; н < строки.Count; н++)
        {
            if (строки[н].Trim().Length == 0) continue;
            var п = ПомощникВыписок.ПоляCsv(строки[н], ';');
            string Поле(int кол) => кол >= 0 && кол < п.Count ? п[кол].Trim() : string.Empty;
            // Only the first space-separated word of the date cell is parsed, so a cell holding a
            // date and a time keeps just the date.
            var дата = ПомощникВыписок.ДатаИзСтроки(Поле(кДата).Split(' ')[0]);
            var сумма = ПомощникВыписок.Деньги(Поле(кСумма), знаков);
            if (дата is null || сумма is null)
            {
                // The reported number is the record index plus one, counting preamble records as
                // well.
                сбои.Add($"Строка {н + 1}: не разобрались дата или сумма — пропущена: «{ПомощникВыписок.Кратко(строки[н])}»");
                continue;
            }
            операции.Add(РенессансОбщее.Операция(дата.Value, сумма.Value, Поле(кОписание), счёт));
        }
        return РенессансОбщее.Выписка(Банк, счёт, операции, сбои);
    }
}

/// <summary>
/// PDF-выписка «Ренессанс Кредит»: «Номер счета: …», затем строки
/// «дата [дата списания] описание сумма», суммы вида «-1 234,56».
/// </summary>
public sealed partial class ЧитательРенессансPdf : IЧитательВыпискиPdf
{
    public string Банк => "Ренессанс Кредит (PDF)";

    public bool Подходит(string начало) =>
        начало.Contains("Ренессанс", StringComparison.OrdinalIgnoreCase) && начало.Contains("Выписка");

    /// <summary>
    /// An optional second date after the first is matched and dropped. The amount may start with a
    /// plus, a hyphen or a Unicode minus and groups thousands with single spaces, as in "-1
    /// 234,56".
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4})(?: \d{2}\.\d{2}\.\d{4})? (.+?) ([+\-−]?(?:\d{1,3} )*\d{1,3}[.,]\d{2})$")]
    private static partial Regex ОперацияРегекс();

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var строки = страницы.SelectMany(с => с).Select(с => с.Текст.Trim()).ToList();
        // The account pattern is searched over the whole document, not just a header.
        string счёт = РенессансОбщее.Счёт(string.Join("\n", строки));
        var операции = new List<ОперацияВыписки>();
        foreach (var строка in строки)
        {
            // Lines whose shape, date or amount do not parse are skipped, and the failure list
            // passed on stays empty.
            if (ОперацияРегекс().Match(строка) is not { Success: true } м) continue;
            if (ПомощникВыписок.ДатаИзСтроки(м.Groups[1].Value) is not { } дата
                || ПомощникВыписок.Деньги(м.Groups[3].Value, знаков) is not { } сумма) continue;
            операции.Add(РенессансОбщее.Операция(дата, сумма, м.Groups[2].Value, счёт));
        }
        return РенессансОбщее.Выписка(Банк, счёт, операции, []);
    }
}

/// <summary>Общее у CSV и PDF «Ренессанс Кредит»: счёт из шапки, операция, итог.</summary>
internal static partial class РенессансОбщее
{
    /// <summary>
    /// After a word beginning "счёт", "счет" or "карт", in any case, it skips non-digit characters
    /// on the same line and takes either 20 digits or a masked card: four digits, then digits or
    /// asterisks, then four digits.
    /// </summary>
    [GeneratedRegex(@"(?:сч[её]т|карт)[^\d\n]*(\d{20}|\d{4}[\d*]+\d{4})", RegexOptions.IgnoreCase)]
    private static partial Regex СчётРегекс();

    /// <summary>Номер счёта (или карты) из шапки; пусто, если его нет.</summary>
    public static string Счёт(string шапка) => СчётРегекс().Match(шапка) is { Success: true } м ? м.Groups[1].Value : string.Empty;

    /// <summary>
    /// These statements carry no time, so the time is empty both in the operation and in its
    /// "РЕНЕССАНС" fingerprint.
    /// </summary>
    public static ОперацияВыписки Операция(DateOnly дата, long сумма, string описание, string счёт) =>
        new(дата, string.Empty, сумма, описание, счёт)
        {
            Отпечаток = ПомощникВыписок.Отпечаток("РЕНЕССАНС", счёт, дата, string.Empty, сумма, описание)
        };

    /// <summary>
    /// With no operations, both period bounds are null, because Min and Max on an empty list would
    /// throw. The only reconciliation line is the count.
    /// </summary>
    public static РазобраннаяВыписка Выписка(string банк, string счёт, List<ОперацияВыписки> операции, List<string> сбои) =>
        new(банк, счёт, операции.Count == 0 ? null : операции.Min(о => о.Дата), операции.Count == 0 ? null : операции.Max(о => о.Дата),
            операции, [$"Разобрано операций: {операции.Count}."], сбои);
}
