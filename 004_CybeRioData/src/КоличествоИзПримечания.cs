using System.Globalization;
using System.Text.RegularExpressions;

namespace CybeRio.Data;

/// <summary>
/// Количество из примечания: число перед обозначением или названием меры («молоко 2 л», «сок 1,5 литр», «2кг»).
/// </summary>
public static class КоличествоИзПримечания
{
    /// <summary>
    /// Первое число перед мерой (с пробелом или без, без учёта регистра, запятая или точка в дробной части),
    /// умноженное на 10^знаков; null — такого числа в примечании нет.
    /// </summary>
    public static long? Найти(string примечание, string обозначение, string название, int знаков)
    {
        var меры = new[] { обозначение, название }.Where(м => !string.IsNullOrWhiteSpace(м))
            .Select(м => Regex.Escape(м.Trim())).ToList();
        if (меры.Count == 0 || string.IsNullOrEmpty(примечание))
            return null;
        // Число не продолжает другое число, а мера не продолжается буквой: «2 лимона» — не литры.
        var найдено = Regex.Match(примечание, @"(?<![\d.,])(?<число>\d{1,12}(?:[.,]\d+)?)\s*(?:" + string.Join("|", меры) + @")(?!\p{L})",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        if (!найдено.Success)
            return null;
        var число = decimal.Parse(найдено.Groups["число"].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
        for (var i = 0; i < знаков; i++) число *= 10m;
        return (long)Math.Round(число, MidpointRounding.AwayFromZero);
    }
}
