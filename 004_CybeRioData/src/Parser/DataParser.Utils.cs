/*
 * Source-generated regex patterns for matching dates, date ranges, account totals and signed
 * two-decimal amounts in statement text.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.Parser;

public static partial class DataParser
{
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4})\s+(\d{2}:\d{2})")]
    internal static partial Regex DateTimeLine();

    [GeneratedRegex(@"(\d{1,2}) (\p{L}+) (\d{4}) г\. - (\d{1,2}) (\p{L}+) (\d{4}) г\.")]
    internal static partial Regex DateRange();

    /// <summary>
    /// The account number must be exactly 20 digits; Cyrillic or Latin first letter matches; named
    /// groups capture two amounts.
    /// </summary>
    [GeneratedRegex(@"^[СC]ч[её]т:\s*(\d{20})\s+(?<прих>\d[\d  ]*,\d{2})\D+(?<расх>\d[\d  ]*,\d{2})")]
    internal static partial Regex AccountLine();

    [GeneratedRegex(@"\b\d{2}\.\d{2}\.\d{4}\b")]
    internal static partial Regex DateToken();

    /// <summary>
    /// Accepts plus, hyphen, minus sign or en dash, and a comma or dot decimal separator.
    /// </summary>
    [GeneratedRegex(@"^[+\-−–]?\d[\d  ]*[.,]\d{2}$")]
    internal static partial Regex SignedAmount2();
}
