/*
 * Source-generated patterns for pulling a tax number, a bill header and period, and the total due
 * out of payment PDF text.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.Parsing;

public static partial class PaymentPdfParser
{
    [GeneratedRegex(@"^ИНН\s*(\d{10,12})")]
    internal static partial Regex TaxIdPattern { get; }

    [GeneratedRegex(@"СЧ[ЁЕ]Т\s+ЗА\s+ЭЛЕКТРОЭНЕРГИЮ", RegexOptions.IgnoreCase)]
    internal static partial Regex ElectricityBillHeader { get; }

    [GeneratedRegex(@"СЧ[ЁЕ]Т\s+ЗА\s+ЭЛЕКТРОЭНЕРГИЮ\s*/\s*([А-Яа-яЁё]+)\s+(\d{4})", RegexOptions.IgnoreCase)]
    internal static partial Regex ElectricityBillPeriod { get; }

    /// <summary>
    /// Captures an amount like 1 234,56: digits grouped by spaces, then a comma and exactly two
    /// decimals.
    /// </summary>
    [GeneratedRegex(@"ИТОГО\s+К\s+ОПЛАТЕ\s*:?\s*(\d[\d\s]*,\d{2})", RegexOptions.IgnoreCase)]
    internal static partial Regex TotalAmountDue { get; }
}
