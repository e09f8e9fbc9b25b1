using System.Text.RegularExpressions;

namespace CybeRio.Core.Services;

/// <summary>
/// Регулярные выражения для разбора реквизитов платёжки ЖКХ:
/// период, срок оплаты, итоговая сумма, лицевой счёт, ИНН и ОГРН получателя.
/// </summary>
public partial class UtilityPaymentExtractor
{
    /// <summary>«за февраль 2025 г.» — месяц и год расчётного периода.</summary>
    [GeneratedRegex(@"\bза\s+([А-Яа-яЁё]+)\s+(\d{4})\s*г", RegexOptions.IgnoreCase)]
    internal static partial Regex ForMonthYearRegex();

    /// <summary>«Оплатить до: 30.11.2025» — дата, до которой нужно оплатить.</summary>
    [GeneratedRegex(@"Оплатить\s+до:?\s+(\d{2}\.\d{2}\.\d{4})", RegexOptions.IgnoreCase)]
    internal static partial Regex PaymentDueDateRegex2();

    /// <summary>«Итого к оплате: 123.45 руб» — итоговая сумма к оплате.</summary>
    [GeneratedRegex(@"Итого\s+к\s+оплате:\s*(-?[\d ]+(?:[.,]\d{1,2})?)\s*руб", RegexOptions.IgnoreCase)]
    internal static partial Regex TotalToPayRegex2();

    /// <summary>Лицевой счёт плательщика — «л/с № N».</summary>
    [GeneratedRegex(@"л/с\s*№?\s*(\d{5,})", RegexOptions.IgnoreCase)]
    internal static partial Regex PersonalAccountRegex4();

    /// <summary>Строка вида «1 Наименование ИНН 1234567890»: наименование и ИНН.</summary>
    [GeneratedRegex(@"^\d{1,4}\s+(.+?)\s+ИНН\s*(\d{10,12})")]
    internal static partial Regex InnLineRegex();

    /// <summary>Наименование, стоящее перед меткой «ОГРН».</summary>
    [GeneratedRegex(@"^(.+?)\s+ОГРН\b")]
    internal static partial Regex OgrnLineRegex();
}
