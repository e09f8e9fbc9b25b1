/*
 * Parses a ЮМани history export in semicolon-separated CSV into a РазобраннаяВыписка. Подходит
 * recognises the file by its title line and column header. Прочитать reads the wallet number and
 * period from header lines until the row starting with "+/-;", then turns each later row into a
 * signed ОперацияВыписки. Cancelled, rejected and failed rows are skipped, and unreadable rows are
 * reported. The export has no totals, so nothing is reconciled.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>Выгрузка операций ЮМани из «Истории»: «+/-;дата;сумма;валюта;статус;название».</summary>
public sealed partial class ЧитательЮманиCsv : IЧитательВыписки
{
    public string Банк => "ЮМани (CSV)";

    /// <summary>
    /// A leading byte-order mark is stripped before the title check, while the column header may
    /// appear anywhere in the text.
    /// </summary>
    public bool Подходит(string текст) =>
        текст.TrimStart('\uFEFF').StartsWith("Список операций по счету", StringComparison.Ordinal)
        && текст.Contains("+/-;дата;сумма;валюта;статус;название", StringComparison.Ordinal);

    public РазобраннаяВыписка Прочитать(string текст, int знаков)
    {
        // CRLF and LF endings yield the same lines. The n + 1 used in messages is the 1-based line
        // number in the file.
        string[] строки = текст.TrimStart('\uFEFF').Replace("\r\n", "\n").Split('\n');
        string счёт = string.Empty;
        DateOnly? начало = null, конец = null;
        List<ОперацияВыписки> операции = [];
        List<string> проблемы = [];
        int отменённых = 0;
        bool табличнаяЧасть = false;

        for (int n = 0; n < строки.Length; n++)
        {
            string строка = строки[n].Trim();
            if (строка.Length == 0) continue;

            if (!табличнаяЧасть)
            {
                if (КошелёкРегекс().Match(строка) is { Success: true } кош) { счёт = кош.Groups[1].Value; continue; }
                if (ПериодРегекс().Match(строка) is { Success: true } пер) { начало = ПомощникВыписок.ДатаИзСтроки(пер.Groups[1].Value); конец = ПомощникВыписок.ДатаИзСтроки(пер.Groups[2].Value); continue; }
                // The column header row itself is consumed. From the next line on, every non-blank
                // line is a table row and the header patterns are no longer tried.
                if (строка.StartsWith("+/-;", StringComparison.Ordinal)) табличнаяЧасть = true;
                continue;
            }

            // Fields come from the original, untrimmed line. Fewer than six fields means the row
            // is reported and skipped.
            List<string> поля = ПомощникВыписок.ПоляCsv(строки[n], ';');
            if (поля.Count < 6) { проблемы.Add($"Строка {n + 1} не похожа на операцию — пропущена: «{ПомощникВыписок.Кратко(строки[n])}»"); continue; }

            string знак = поля[0].Trim();
            string[] датаВремя = поля[1].Trim().Split(' ', 2);
            DateOnly? дата = ПомощникВыписок.ДатаИзСтроки(датаВремя[0]);
            long? сумма = ПомощникВыписок.Деньги(поля[2], знаков);
            if (дата is null || сумма is null || знак is not ("+" or "-")) { проблемы.Add($"Строка {n + 1} не разобралась — пропущена: «{ПомощникВыписок.Кратко(строки[n])}»"); continue; }

            string статус = поля[4].Trim();
            // A status containing any of these stems, compared case-insensitively in the current
            // culture, is counted and dropped instead of loaded.
            if (статус.Length > 0 && (статус.Contains("отмен", StringComparison.CurrentCultureIgnoreCase) || статус.Contains("отклон", StringComparison.CurrentCultureIgnoreCase) || статус.Contains("ошиб", StringComparison.CurrentCultureIgnoreCase)))
            { отменённых++; continue; }

            string время = датаВремя.Length > 1 ? датаВремя[1] : string.Empty;
            // The operation keeps only HH:mm while the fingerprint gets the full time text, so
            // "14:22:10" displays as "14:22" but its seconds still enter the fingerprint.
            string времяЧм = время.Length >= 5 ? время[..5] : время;
            string название = Regex.Replace(поля[5].Trim(), @"\s+", " ");
            string валюта = поля[3].Trim();
            // The sign column sets the direction: "-" with 350 gives −350.
            long сВзносом = знак == "-" ? -сумма.Value : сумма.Value;

            операции.Add(new ОперацияВыписки(дата.Value, времяЧм, сВзносом, название.Length > 0 ? название : "Операция ЮМани", счёт)
            {
                ВалютаОперации = валюта.Length > 0 && валюта != "RUB" ? валюта : string.Empty,
                ПохожеНаПеревод = название.StartsWith("Перевод", StringComparison.CurrentCultureIgnoreCase),
                Отпечаток = ОтпечатокЮмани(счёт, дата.Value, время, сВзносом)
            });
        }

        // The operation count and the no-totals note are always added; a file with no operations
        // also gets a problem entry.
        List<string> замечания = [$"Операций разобрано: {операции.Count}"];
        if (отменённых > 0) замечания.Add($"Отменённых и отклонённых пропущено: {отменённых}");
        замечания.Add("Контрольных итогов в выгрузке нет — сверить не с чем.");
        if (операции.Count == 0) проблемы.Add("В файле не нашлось ни одной операции — возможно, выгрузка пустая или формат изменился.");

        return new РазобраннаяВыписка(Банк, счёт, начало, конец, операции, замечания, проблемы);
    }

    /// <summary>
    /// The description is left empty, so fingerprints differ only by wallet, date, time text and
    /// signed amount.
    /// </summary>
    public static string ОтпечатокЮмани(string кошелёк, DateOnly дата, string времяСекунды, long сумма) =>
        ПомощникВыписок.Отпечаток("ЮМани", кошелёк, дата, времяСекунды, сумма, string.Empty);

    [GeneratedRegex(@"Список операций по счету\s*№\s*(\d{6,})")] private static partial Regex КошелёкРегекс();
    [GeneratedRegex(@"За период:\s*с\s*(\d{2}\.\d{2}\.\d{4})\s*по\s*(\d{2}\.\d{2}\.\d{4})")] private static partial Regex ПериодРегекс();
}
