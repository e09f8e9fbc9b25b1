/*
 * Helpers shared by both statement parsers for this bank: a fingerprint from date, amount and
 * document number, a combined description, and a test for transfer-like rows.
 */
namespace CybeRio.Data.ИмпортВыписок;

/// <summary>Общее для выписки из PDF и для CSV из онлайн-банка.</summary>
internal static class БыстроБанкОбщее
{
    public const string Банк = "БыстроБанк";

    /// <summary>«Актив» — операция проведена по счёту; остальные статусы в запись не идут.</summary>
    public const string Проведена = "Актив";

    /// <summary>
    /// Account and counterparty are passed empty, so two rows get the same fingerprint whenever
    /// their date, amount and document match.
    /// </summary>
    public static string Отпечаток(DateOnly дата, long сумма, string документ)
        => ПомощникВыписок.Отпечаток(Банк, string.Empty, дата, string.Empty, сумма,
            "док " + документ);

    public static string Описание(string операция, string комментарий)
    {
        string вид = ПомощникВыписок.Сжать(операция).TrimEnd('.', ' ');
        string слова = ПомощникВыписок.Сжать(комментарий);

        // For example, operation "Оплата." with an empty comment yields "Оплата", and with a
        // comment it yields "Оплата: " plus the comment.
        return вид.Length > 0
            ? слова.Length > 0 ? вид + ": " + слова : вид
            : слова;
    }

    public static bool ПохожеНаПеревод(string операция, string комментарий)
    {
        string всё = операция + " " + комментарий;
        return всё.Contains("ко вкладу", StringComparison.OrdinalIgnoreCase) ||
            комментарий.Contains("заявления клиента", StringComparison.OrdinalIgnoreCase);
    }
}
