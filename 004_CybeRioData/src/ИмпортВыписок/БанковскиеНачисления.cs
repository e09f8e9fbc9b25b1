using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Банковские начисления, которые дают стоимость расходов, но которые нельзя посчитать товаром.
/// </summary>
/// <remarks>
/// Каждый вид — своим словам: процент ни с чем не перепутается, а кэшбэк внутри процента оказался бы.
/// </remarks>
public static class БанковскиеНачисления
{
    public const string Проценты = "проценты";

    public const string Кэшбэк = "кэшбэк";

    private static readonly string[] СловаПроцентов = ["процент", "капитализ", "interest"];

    private static readonly string[] СловаКэшбэка =
        ["кэшбэк", "кешбэк", "кэш-бэк", "cashback", "cash back", "бонус", "вознаграждение по карте",
            "milesback"];

    /// <summary>
    /// Что за начисление в операции: его вид или пусто.
    /// </summary>
    public static string Узнать(ОперацияВыписки оп)
    {
        // Only credits are classified; zero and debits always yield an empty kind.
        if (оп.Сумма <= 0)
            return string.Empty;

        var текст = (оп.Описание + " " + оп.КатегорияБанка).ToLowerInvariant();
        // Cashback is checked first because its descriptions can also contain "процент" and would
        // otherwise be classed as interest.
        if (СловаКэшбэка.Any(текст.Contains))
            return Кэшбэк;
        if (СловаПроцентов.Any(текст.Contains))
            return Проценты;
        return string.Empty;
    }

    /// <summary>
    /// Only cashback counts as a return here; interest never does.
    /// </summary>
    public static bool ЭтоВозврат(ОперацияВыписки оп) => Узнать(оп) == Кэшбэк;

    /// <summary>
    /// The lookbehind rejects "возврат" preceded by a Cyrillic letter, so "невозврат" does not
    /// match.
    /// </summary>
    private static readonly Regex СловоВозврат =
        new(@"(?<![А-Яа-яЁё])возврат", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Не покупки, хоть и возвращают деньги: займы, налоги, переводы.
    /// </summary>
    private static readonly Regex НеПокупка = new(
        @"долг|займ|заём|кредит(?!н\w*\s+карт)|налог|ндфл|вычет|перевод|сообщени|сбп|вклад|депозит|залог|страхов|госпошлин|излишне|процент|кэшбэк|кешбэк|cashback|отмена\s+возврат",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public static bool ЭтоВозвратПокупки(ОперацияВыписки оп)
    {
        // Transfers and any recognised bank accrual are never purchase refunds, whatever the
        // wording.
        if (оп.Сумма <= 0 || оп.ПохожеНаПеревод || Узнать(оп).Length > 0)
            return false;
        // The credit-card exception in the exclusion pattern keeps refunds to a credit card
        // counted.
        return (СловоВозврат.IsMatch(оп.Описание) || СловоВозврат.IsMatch(оп.КатегорияБанка))
            && !НеПокупка.IsMatch(оп.Описание + " " + оп.КатегорияБанка);
    }
}
