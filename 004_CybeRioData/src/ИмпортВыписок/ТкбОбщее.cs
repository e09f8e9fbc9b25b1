/*
 * Shared helpers for parsing one bank's statements, all driven by the free-text payment purpose.
 * Когда pulls an operation date and time out of that text, or falls back to the posting date.
 * Three predicates classify the text as a card purchase, a transfer of own funds, or an СБП
 * payment. Описание compresses the text and tests these cases in a fixed order (purchase, then own
 * funds, then СБП, then counterparty) to build one readable label, so the first matching case
 * wins.
 */
namespace CybeRio.Data.ИмпортВыписок;

using System.Text.RegularExpressions;

/// <summary>
/// Общее для разбора выписок ТКБ: дата и время операции и понятное описание по назначению платежа.
/// </summary>
internal static partial class ТкбОбщее
{
    public const string Банк = "ТКБ";

    /// <summary>Дата и время операции из назначения платежа; если их там нет — дата проводки без времени.</summary>
    public static (DateOnly Дата, string Время) Когда(string назначение, DateOnly проводка)
    {
        // Group 1 is a dd/mm/yyyy date and group 2 an h:mm or hh:mm time written after "От".
        var совпало = КогдаРегекс().Match(назначение);
        if (совпало.Success && ПомощникВыписок.ДатаИзСтроки(совпало.Groups[1].Value) is { } дата)
        {
            // Padding to five characters gives the time two hour digits, e.g. "9:05" becomes
            // "09:05" while "12:30" is unchanged.
            return (дата, совпало.Groups[2].Value.PadLeft(5, '0'));
        }
        // Reached when the pattern is absent or its date does not parse; the time is then empty.
        return (проводка, string.Empty);
    }

    /// <summary>Оплата картой через терминал.</summary>
    public static bool ЭтоПокупка(string назначение) =>
        назначение.Contains("Терминал:") || назначение.Contains("устройстве POS");

    /// <summary>Перевод собственных средств между своими счетами.</summary>
    public static bool ЭтоСвоиДеньги(string назначение) =>
        назначение.Contains("собственных средств", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The match is case-sensitive, unlike ЭтоСвоиДеньги.
    /// </summary>
    public static bool ЭтоСбп(string назначение) => назначение.Contains("СБП");

    /// <summary>Понятное описание: покупка картой, перевод между своими, СБП или контрагент с назначением.</summary>
    public static string Описание(string назначение, string контрагент, string банкКонтрагента, string счётКонтрагента, bool своиДеньги = false)
    {
        // All checks run on the compressed text, and the final branch returns this compressed
        // text, not the raw purpose.
        var сухо = ПомощникВыписок.Сжать(назначение);
        if (ЭтоПокупка(сухо))
        {
            var кроме = КартаРегекс().Match(сухо);
            // Only the digits of the card group are kept, so masked characters drop out; e.g.
            // "5536 91** **** 1234" gives "5536911234".
            var номер = кроме.Success ? new string([.. кроме.Groups[1].Value.Where(char.IsDigit)]) : string.Empty;
            var устройство = ТерминалРегекс().Match(сухо);
            // The card suffix needs at least four digits, e.g. "…1234"; the terminal part is added
            // only when a terminal id was found.
            return "Покупка картой" + (номер.Length >= 4 ? " …" + номер[^4..] : string.Empty) + (устройство.Success ? ", терминал " + устройство.Groups[1].Value : string.Empty);
        }
        // An account shorter than four characters gives no account tail.
        var счёт = счётКонтрагента.Length >= 4 ? "счёт …" + счётКонтрагента[^4..] : string.Empty;
        if (своиДеньги || ЭтоСвоиДеньги(сухо))
        {
            // The bank name takes priority; the account tail is shown only when no bank is given.
            return "Перевод между своими" + (банкКонтрагента.Length > 0 ? " (" + Чисто(банкКонтрагента) + ")" : счёт.Length > 0 ? ", " + счёт : string.Empty);
        }
        // Without a counterparty name the bank is dropped and only the account tail is used.
        var кому = контрагент.Length > 0 ? контрагент + (банкКонтрагента.Length > 0 ? " (" + Чисто(банкКонтрагента) + ")" : string.Empty) : счёт;
        if (ЭтоСбп(сухо))
        {
            return "СБП" + (кому.Length > 0 ? ": " + кому : string.Empty);
        }
        // Falls back to the purpose alone when neither a counterparty nor an account is known.
        return кому.Length > 0 ? кому + " — " + сухо : сухо;
    }

    /// <summary>Название банка без кавычек.</summary>
    private static string Чисто(string банк) => банк.Replace("\"", "").Replace("«", "").Replace("»", "").Trim();

    [GeneratedRegex(@"От (\d{2}/\d{2}/\d{4}) (\d{1,2}:\d{2})")]
    private static partial Regex КогдаРегекс();

    /// <summary>
    /// Lazily captures digits, X, x, * and spaces after "Карта:", up to a period followed by a
    /// space, a final period, or the end of the text.
    /// </summary>
    [GeneratedRegex(@"Карта:\s*([\dXx*\s]+?)(?:\.\s|\.$|$)")]
    private static partial Regex КартаРегекс();

    /// <summary>
    /// Takes the non-space run after "Терминал: ", leaving out a trailing period.
    /// </summary>
    [GeneratedRegex(@"Терминал: (\S+?)\.?(?:\s|$)")]
    private static partial Regex ТерминалРегекс();
}
