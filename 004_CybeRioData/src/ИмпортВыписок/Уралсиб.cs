namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Общее для выписок и детализаций «Уралсиба»: разбор категорий и операций, расшифровка
/// дат детализации.
/// </summary>
internal static partial class Уралсиб
{
    /// <summary>
    /// Категория перевода между своими счетами — в ней есть слово «своими».
    /// </summary>
    public static bool МеждуСвоими(string категория) =>
        категория.Contains("своими", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Категория не покупки: перевод между своими счетами, СБП, перевод, пополнение или наличные.
    /// </summary>
    private static bool НеПокупка(string категория) =>
        МеждуСвоими(категория) ||
        категория.Contains("СБП", StringComparison.OrdinalIgnoreCase) ||
        категория.Contains("перевод", StringComparison.OrdinalIgnoreCase) ||
        категория.Contains("пополнен", StringComparison.OrdinalIgnoreCase) ||
        категория.Contains("наличн", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Операция из категории, mcc и валюты Уралсиба. Общее для выписок и детализаций: подпись операции
    /// и время, «свои деньги» по категории и владельцу, и отпечаток — без времени и счёта, чтобы операция
    /// детализации совпала со своей выпиской.
    /// </summary>
    public static ОперацияВыписки Операция(DateOnly дата, string время, long сумма, string описание,
        string категория, string мсс, string валюта, string счёт, IReadOnlyList<string> владелец) =>
        new(дата, время, сумма, описание, счёт)
        {
            КатегорияБанка = категория,
            Мсс = мсс,
            // Торговая точка — только у покупок; у перевода описание не имя магазина.
            ТорговаяТочка = НеПокупка(категория) ? string.Empty : описание,
            ВалютаОперации = валюта is "" or "RUB" or "RUR" ? string.Empty : валюта,
            // Свои деньги — перевод между своими счетами или СБП-перевод самому владельцу.
            ПохожеНаПеревод = МеждуСвоими(категория) ||
                              категория.Contains("СБП", StringComparison.OrdinalIgnoreCase) && ЭтоВладелец(описание, владелец),
            // Без времени и счёта: у операции детализации и её выписки отпечаток должен быть один.
            Отпечаток = ПомощникВыписок.Отпечаток("Уралсиб", string.Empty, дата, string.Empty, сумма,
                описание.Replace("\"", "")),
        };

    /// <summary>
    /// СБП-перевод себе в другой банк выписка отличает только получателем «Фамилия Имя О.»,
    /// совпадающим с владельцем.
    /// </summary>
    private static bool ЭтоВладелец(string описание, IReadOnlyList<string> владелец)
    {
        // Fewer than three name parts can never match.
        if (владелец.Count < 3) return false;
        // Dots become spaces, so «Фамилия Имя О.» splits into exactly three words. The third must
        // be one letter equal to the first letter of the owner's third part, ignoring case.
        var слова = описание.Replace(".", " ").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return слова.Length == 3 && string.Equals(слова[0], владелец[0], StringComparison.OrdinalIgnoreCase) &&
               string.Equals(слова[1], владелец[1], StringComparison.OrdinalIgnoreCase) &&
               слова[2].Length == 1 && char.ToUpperInvariant(слова[2][0]) == char.ToUpperInvariant(владелец[2][0]);
    }

    // Строка операции начинается с даты и времени.
    [System.Text.RegularExpressions.GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4})\s+(\d{2}:\d{2})")]
    private static partial System.Text.RegularExpressions.Regex ДатаВремяРегекс();

    /// <summary>
    /// Genitive forms in calendar order; index + 1 is the month number.
    /// </summary>
    private static readonly string[] Месяцы =
        ["января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря"];

    /// <summary>Дата и время в начале строки выписки Уралсиба: «05.07.2023  14:04…» — или null.</summary>
    public static (DateOnly Когда, string Время)? ДатаВремя(string текст)
    {
        var м = ДатаВремяРегекс().Match(текст.Trim());
        // The result is also null when the pattern matches but the date itself does not parse.
        return м.Success && ПомощникВыписок.ДатаИзСтроки(м.Groups[1].Value) is { } дата
            ? (дата, м.Groups[2].Value)
            : null;
    }

    /// <summary>Дата словами из детализации: «6 мая 2024» → 2024-05-06.</summary>
    public static DateOnly? ДатаСловами(string день, string месяц, string год)
    {
        // An unknown month gives IndexOf -1, so номер 0 means failure. Only lower-case genitive
        // names match after ToLowerInvariant.
        var номер = Array.IndexOf(Месяцы, месяц.ToLowerInvariant()) + 1;
        if (номер == 0 || !int.TryParse(день, System.Globalization.CultureInfo.InvariantCulture, out var д) ||
            !int.TryParse(год, System.Globalization.CultureInfo.InvariantCulture, out var г)) return null;
        // Impossible dates such as «31 июня 2024» make the constructor throw, and this returns
        // null instead.
        try { return new DateOnly(г, номер, д); } catch (ArgumentOutOfRangeException) { return null; }
    }
}
