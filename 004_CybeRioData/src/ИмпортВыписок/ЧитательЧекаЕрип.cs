/*
 * Turns one ERIP payment receipt from a PDF into at most one debit operation. One pass over the
 * trimmed non-empty lines lets each recognised label fill its own field. A later match overwrites
 * an earlier one, except for the payee, which keeps the first match. Fallbacks follow the pass:
 * the payee may come from the line after the BIK line, and the total from the charged amount. With
 * a date and an amount, a single negative operation is built whose description joins the payee,
 * the personal account and the period. Otherwise the result holds no operations and carries a
 * note.
 */
using System.Text.RegularExpressions;


namespace CybeRio.Data.ИмпортВыписок;

/// <summary>Чек ЕРИП из PDF (карт-чек Беларусбанка).</summary>
public sealed partial class ЧитательЧекаЕрип : IЧитательВыпискиPdf
{
    public string Банк => "Чек ЕРИП (Беларусбанк)";

    /// <summary>
    /// All three markers must occur, compared ordinally and so case-sensitively.
    /// </summary>
    public bool Подходит(string начало)
        => начало.Contains("ЕРИП", StringComparison.Ordinal) &&
           начало.Contains("Карт-чек", StringComparison.Ordinal) &&
           начало.Contains("Сумма всего", StringComparison.Ordinal);

    public РазобраннаяВыписка Прочитать(
        List<List<СтрокаPdf>> страницы,
        int знаков)
    {
        List<string> строки = страницы.SelectMany(с => с)
            .Select(с => с.Текст.Trim()).Where(с => с.Length > 0).ToList();
        List<string> заметки = new List<string>();

        DateOnly? дата = null;
        string время = string.Empty;
        string счёт = string.Empty;
        string продавец = string.Empty;
        string лицевой = string.Empty;
        string период = string.Empty;
        long? всего = null;
        long? списано = null;
        string операция = string.Empty;

        for (int и = 0; и < строки.Count; и++)
        {
            string строка = строки[и];
            if (строка.StartsWith("Дата платежа", StringComparison.Ordinal) &&
                ДатаВремя().Match(строка) is { Success: true } дм)
            {
                дата = ПомощникВыписок.ДатаИзСтроки(дм.Groups[1].Value);
                // The time is cut to at most five characters, so "14:05:33" becomes "14:05".
                время = дм.Groups[2].Value[..Math.Min(5, дм.Groups[2].Value.Length)];
            }
            else if (строка.StartsWith("Карта:", StringComparison.Ordinal))
            {
                // Whatever follows the label, masked or not, becomes the account of the operation
                // and of the result.
                счёт = строка["Карта:".Length..].Trim();
            }
            else if (строка.StartsWith("ФИО:", StringComparison.Ordinal) &&
                и > 0 && продавец.Length == 0)
            {
                // The payee is the line just before the first "ФИО:" line; the length check keeps
                // later "ФИО:" lines from replacing it.
                продавец = строки[и - 1];
            }
            else if (строка.StartsWith("Лицевой счет", StringComparison.Ordinal))
            {
                лицевой = строка["Лицевой счет".Length..].Trim();
            }
            else if (строка.StartsWith("Период", StringComparison.Ordinal) &&
                Регекс4().Match(строка) is { Success: true } месяц)
            {
                // The first standalone four-digit group is read as month and two-digit year, so
                // MMYY becomes MM.20YY.
                период = месяц.Value[..2] + ".20" + месяц.Value[2..];
            }
            else if (строка.StartsWith("Сумма всего", StringComparison.Ordinal))
            {
                // ЧислоВКонце strips the label and the currency before the amount is parsed.
                всего = ПомощникВыписок.Деньги(ЧислоВКонце(строка), знаков, false);
            }
            else if (строка.StartsWith("Сумма:", StringComparison.Ordinal))
            {
                списано = ПомощникВыписок.Деньги(ЧислоВКонце(строка), знаков, false);
            }
            else if (строка.StartsWith("N операции в ЕРИП", StringComparison.Ordinal))
            {
                // Takes the text after the first colon. Without a colon, IndexOf gives -1, so the
                // whole trimmed line is kept.
                операция = строка[(строка.IndexOf(':') + 1)..].Trim();
            }
        }

        if (продавец.Length == 0)
        {
            // Fallback when no "ФИО:" line gave a payee: the line right after the first line
            // containing "БИК".
            int латинский = строки.FindIndex(с => с.Contains("БИК",
                StringComparison.Ordinal));
            if (латинский >= 0 && латинский + 1 < строки.Count)
            {
                продавец = строки[латинский + 1];
            }
        }
        // The total from "Сумма всего" wins, and the charged amount is used only when the total is
        // missing or does not parse.
        всего ??= списано;

        List<ОперацияВыписки> выписка = new List<ОперацияВыписки>();
        if (дата is null || всего is null)
        {
            заметки.Add("В чеке не нашлись дата платежа или сумма — записать нечего.");
        }
        else
        {
            List<string> суть = new List<string>();
            if (лицевой.Length > 0) суть.Add("лицевой счёт " + лицевой);
            if (период.Length > 0) суть.Add("за " + период);
            string описание = "ЕРИП: " + (продавец.Length > 0 ? продавец : "платёж")
                + (суть.Count > 0 ? " (" + string.Join(", ", суть) + ")" : string.Empty);

            // The receipt amount is negated so the payment is recorded as spending. Мсс is set to
            // 4900 only when the payee mentions ЖКУ or Коммун. When the ERIP operation number is
            // known, the fingerprint uses it instead of the description, so two readings of one
            // receipt match even if their descriptions differ.
            выписка.Add(new ОперацияВыписки(дата.Value, время, -всего.Value, описание, счёт)
            {
                ИзЧека = true,
                КатегорияБанка = "ЕРИП",
                Мсс = продавец.Contains("ЖКУ", StringComparison.OrdinalIgnoreCase) ||
                    продавец.Contains("Коммун", StringComparison.OrdinalIgnoreCase) ? "4900" : string.Empty,
                Отпечаток = ПомощникВыписок.Отпечаток("ЕРИП", счёт, дата.Value, время,
                    -всего.Value, операция.Length > 0 ? операция : описание),
            });
        }

        // The single date serves as both ends of the period, and both ends are null when no date
        // was found.
        return new РазобраннаяВыписка(Банк, счёт, дата, дата, выписка,
            new[] { $"Разобрано операций: {выписка.Count}." }, заметки);
    }

    /// <summary>
    /// Keeps what follows the last colon, without "BYN", so "Сумма всего: 12,50 BYN" gives "12,50".
    /// Without a colon, the whole line is kept.
    /// </summary>
    private static string ЧислоВКонце(string строка)
        => строка[(строка.LastIndexOf(':') + 1)..].Replace("BYN", string.Empty).Trim();

    /// <summary>
    /// The hour may have one or two digits, and the seconds are optional.
    /// </summary>
    [GeneratedRegex(@"(\d{2}\.\d{2}\.\d{4})\s+(\d{1,2}:\d{2}(?::\d{2})?)")]
    private static partial Regex ДатаВремя();

    /// <summary>
    /// Any standalone group of exactly four digits; the caller tries it only on lines starting with
    /// "Период".
    /// </summary>
    [GeneratedRegex(@"\b\d{4}\b")]
    private static partial Regex Регекс4();
}
