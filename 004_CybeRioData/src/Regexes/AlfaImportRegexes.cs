using System.Text.RegularExpressions;

namespace CybeRio.Data.Regexes;

/// <summary>
/// Скомпилированные regex-выражения для импорта выписок Alfa.
/// </summary>
public static partial class AlfaImportRegexes
{
    /// <summary>
    /// Слово из заголовка таблицы транзакций Alfa в начале строки.
    /// </summary>
    [GeneratedRegex(@"^(Дата|Сумма|операции|проведения|обработки|валюте|банком)\b")]
    public static partial Regex ColumnHeaderRegex2();

    /// <summary>
    /// Регекс для ИНН.
    /// </summary>
    [GeneratedRegex(@"^\s*ИНН\s*\d+\s*")]
    public static partial Regex TaxIdRegex();

    /// <summary>
    /// Регекс для даты и времени в начале строки транзакции.
    /// </summary>
    [GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4} \d{2}:\d{2}:\d{2} \S+ ")]
    public static partial Regex TimestampLineRegex();

    /// <summary>
    /// Номер лицевого счёта.
    /// 1 группа: номер счёта из 20 цифр.
    /// </summary>
    [GeneratedRegex(@"Номер лицевого счёта: № (\d{20})")]
    public static partial Regex AccountNumberRegex4();

    /// <summary>
    /// Номер договора.
    /// 1 группа: номер договора, без пробелов.
    /// </summary>
    [GeneratedRegex(@"Номер договора: № (\S+)")]
    public static partial Regex ContractNumberRegex();

    /// <summary>
    /// Регекс для кода "-KK-" (латиница или кириллица).
    /// </summary>
    [GeneratedRegex(@"-(?:KK|КК)-")]
    public static partial Regex KkCodeRegex();

    /// <summary>
    /// Регекс для транзакции в виде погашения кредита.
    /// Без даты и периода.
    /// </summary>
    [GeneratedRegex(@"^Погашение кредита по договору №\s?([\w\s-]+?),")]
    public static partial Regex LoanRepaymentRegex();
}
