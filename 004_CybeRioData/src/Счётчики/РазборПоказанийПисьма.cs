/*
 * Recognises .eml mailings that carry meter readings and turns them into a ПоказанияИзПисьма. The
 * message text comes from РазборЧекаПисьма.ТекстПисьма, and the Строка pattern pulls a serial
 * number, meter type and current reading from each block. The raw headers supply the date and
 * sender; ДатаПисьма and ОтКого each reread the file through Заголовки.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CybeRio.Core.Сущности;
using CybeRio.Data.ИмпортЧеков;
using UglyToad.PdfPig;

namespace CybeRio.Data.Счётчики;

/// <summary>
/// Разбор писем с показаниями счётчиков.
/// </summary>
public static partial class РазборПоказанийПисьма
{
    /// <summary>
    /// Одно показание: заводской номер, тип счётчика и текущее значение.
    /// </summary>
    [GeneratedRegex(@"Заводской\s+номер\s+сч[её]тчика:\s*(?<номер>[\w\-]+)\s+Тип\s+сч[её]тчика:\s*(?<тип>\S+)\s+Текущие\s+показания:\s*(?<число>\d[\d \u00A0\u202F]*(?:[.,]\d+)?)", RegexOptions.IgnoreCase)]
    private static partial Regex Строка();

    /// <summary>Дата из заголовка письма.</summary>
    [GeneratedRegex(@"(\d{1,2})\s+([A-Za-z]{3})\s+(\d{4})")]
    private static partial Regex ДатаЗаголовка();

    /// <summary>
    /// Lowercase three-letter month names; index plus one gives the month number, so an unknown
    /// name yields zero.
    /// </summary>
    private static readonly string[] Месяцы =
        ["jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec"];

    /// Файл — письмо рассылки о показаниях?
    public static bool ЭтоПисьмоПоказаний(string путь)
    {
        if (!Path.GetExtension(путь).Equals(".eml", StringComparison.OrdinalIgnoreCase)
            || !File.Exists(путь))
            return false;

        // A file that cannot be read counts as not being a readings letter, instead of the
        // IOException propagating.
        try { return Строка().IsMatch(РазборЧекаПисьма.ТекстПисьма(путь)); }
        catch (IOException) { return false; }
    }

    /// Показания из письма — текст тот же, что у письма со счётом.
    public static ПоказанияИзПисьма? Разобрать(string путь)
    {
        var текст = РазборЧекаПисьма.ТекстПисьма(путь);

        var показания = new List<ПоказаниеИзПисьма>();
        foreach (Match m in Строка().Matches(текст))
        {
            // Strips whitespace, including the no-break and narrow spaces the pattern allows, and
            // turns a decimal comma into a point, so "1 234,56" becomes "1234.56".
            var число = Regex.Replace(m.Groups["число"].Value, @"\s", string.Empty).Replace(',', '.');
            if (!decimal.TryParse(
                    число, NumberStyles.Number, CultureInfo.InvariantCulture, out var значение))
                continue;

            // Keeps the number of digits written after the point: "1234.560" gives 3 and "1234"
            // gives 0.
            var знаков = число.Contains('.') ? число.Length - число.IndexOf('.') - 1 : 0;
            показания.Add(new ПоказаниеИзПисьма(
                m.Groups["номер"].Value.Trim(), m.Groups["тип"].Value.Trim(), значение, знаков));
        }

        // A letter without a single parsable reading yields null rather than an empty list.
        if (показания.Count == 0)
            return null;

        // Falls back to the file's last write time when the Date header is absent, does not match,
        // or names an unknown month.
        var дата = ДатаПисьма(путь) ?? DateOnly.FromDateTime(File.GetLastWriteTime(путь));
        var откуда = текст.Contains("СКИПП", StringComparison.OrdinalIgnoreCase)
                     || ОтКого(путь).Contains("skeepp", StringComparison.OrdinalIgnoreCase)
            ? "СКИПП"
            : "письмо";
        return new ПоказанияИзПисьма(Path.GetFileName(путь), дата, откуда, показания);
    }

    /// Номер с точностью до цифр — «0072» и «072» в разных письмах лежат одинаково.
    public static string Ключ(string номер)
        => new string([.. (номер ?? string.Empty).Where(char.IsLetterOrDigit)])
            .TrimStart('0')
            .ToUpperInvariant();

    private static DateOnly? ДатаПисьма(string путь)
    {
        foreach (var строка in Заголовки(путь))
            if (строка.StartsWith("Date:", StringComparison.OrdinalIgnoreCase))
            {
                var совпадение = ДатаЗаголовка().Match(строка);
                if (!совпадение.Success)
                    return null;

                // Only the first Date header is used, and the method returns from it; "mar" sits
                // at index 2, giving month 3.
                var месяц = Array.IndexOf(Месяцы, совпадение.Groups[2].Value.ToLowerInvariant()) + 1;
                return месяц == 0
                    ? null
                    : new DateOnly(
                        int.Parse(совпадение.Groups[3].Value), месяц, int.Parse(совпадение.Groups[1].Value));
            }

        return null;
    }

    private static string ОтКого(string путь)
        => Заголовки(путь).FirstOrDefault(с => с.StartsWith("From:", StringComparison.OrdinalIgnoreCase))
           ?? string.Empty;

    private static IEnumerable<string> Заголовки(string путь)
    {
        // Latin1 maps every byte to a character, so header lines read without decoding failures;
        // the blank line ending the header block stops the loop.
        foreach (var строка in File.ReadLines(путь, Encoding.Latin1))
        {
            if (строка.Length == 0)
                break;

            yield return строка;
        }
    }
}
