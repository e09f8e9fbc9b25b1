/*
 * Turns the text lines of a VTB card statement PDF into operations and balances, page by page.
 * Header lines set the card number, the period, the opening and closing balances and the file's
 * own totals for incoming and outgoing money. Each row line becomes an operation, with its date,
 * time and extra description taken from the lines just above and below it. Running sums of the
 * parsed rows are then checked against the file's totals. The closing balance is returned only
 * when it agrees with the opening balance plus the operations.
 */
using System.Text.RegularExpressions;
using CybeRio.Core;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Читает выписку по карте ВТБ в PDF.
/// </summary>
public sealed partial class ЧитательВтбPdf : IЧитательВыпискиPdf
{
    public string Банк => "ВТБ (PDF)";

    /// <summary>
    /// The format is accepted only when all four headings occur in the given text.
    /// </summary>
    public bool Подходит(string начало) =>
        начало.Contains("Операции по карте")
        && начало.Contains("Период выписки")
        && начало.Contains("Дата обработки")
        && начало.Contains("Информация о балансе карты");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var карта = ""; DateOnly? с = null, по = null;
        long? начало = null, конец = null, прочитанныеПоступления = null, прочитанныеРасходы = null;
        var предупреждения = new List<string>();
        var операции = new List<ОперацияВыписки>();
        long сПоступлениями = 0, сРасходами = 0;

        foreach (var страница in страницы)
            for (int n = 0; n < страница.Count; n++)
            {
                var текст = страница[n].Текст;
                // The card number is kept across lines and pages, so every operation stores
                // whatever number was read before it, or an empty string if none was.
                if (КартаРегекс().Match(текст) is { Success: true } к) карта = к.Groups[1].Value;
                else if (ПериодРегекс().Match(текст) is { Success: true } п)
                { с = ПомощникВыписок.ДатаИзСтроки(п.Groups[1].Value); по = ПомощникВыписок.ДатаИзСтроки(п.Groups[2].Value); }
                else if (НачалоРегекс().Match(текст) is { Success: true } нч) начало = Сумма(нч.Groups[1].Value, знаков);
                else
                {
                    // This is not part of the else-if chain, so the same line is still tested for
                    // totals and rows.
                    if (КонецРегекс().Match(текст) is { Success: true } кн) конец = Сумма(кн.Groups[1].Value, знаков);
                    if (РасходыРегекс().Match(текст) is { Success: true } рс) прочитанныеРасходы = Сумма(рс.Groups[1].Value, знаков);
                    else if (ПоступленияРегекс().Match(текст) is { Success: true } пс) прочитанныеПоступления = Сумма(пс.Groups[1].Value, знаков);
                    else if (РядРегекс().Match(текст) is { Success: true } ряд
                        && Сумма(ряд.Groups[4].Value, знаков) is long сумма && Сумма(ряд.Groups[5].Value, знаков) is long учтённая)
                    {
                        // A date-only line just above the row wins over the row's own date, and a
                        // time-only line just below gives the approval time, else an empty string.
                        DateOnly? датаПеречисленияСтроки = n > 0 ? ТолькоДата(страница[n - 1]) : null;
                        var времяОдобрения = n + 1 < страница.Count ? ТолькоВремя(страница[n + 1]) : "";
                        DateOnly? дата = датаПеречисленияСтроки ?? ПомощникВыписок.ДатаИзСтроки(ряд.Groups[1].Value);
                        // Rows whose date cannot be parsed are dropped without a warning.
                        if (дата is null) continue;

                        var описание = ряд.Groups[7].Value.Trim();
                        // Neighbouring lines that are not rows themselves add their right-hand
                        // words to the description.
                        if (n > 0) описание = Дописать(описание, страница[n - 1]);
                        if (n + 1 < страница.Count) описание = Дописать(описание, страница[n + 1]);
                        // Collapses runs of whitespace and strips trailing dots, so "Оплата
                        // услуг." becomes "Оплата услуг".
                        описание = Regex.Replace(описание, @"\s+", " ").Trim().TrimEnd('.');

                        // The change is the fourth group minus the fifth: for 300 and 0 it is +300
                        // and adds 300 to incoming; for -1000 and 15 it is -1015 and adds 1015 to
                        // outgoing. Rows whose change is zero are skipped and count in neither
                        // sum.
                        long изменение = сумма - учтённая;
                        if (изменение == 0) continue;
                        if (сумма > 0) сПоступлениями += сумма; else сРасходами += -сумма;
                        сРасходами += учтённая;

                        // Foreign amounts are shown only for non-RUB rows with a nonzero original
                        // amount, as its absolute value followed by the currency code.
                        var валюта = ряд.Groups[3].Value != "RUB" && Сумма(ряд.Groups[2].Value, знаков) is long исходная && исходная != 0
                            ? Деньги.Показать(Math.Abs(исходная), знаков) + " " + ряд.Groups[3].Value : "";

                        операции.Add(new ОперацияВыписки(
                            дата.Value, времяОдобрения, изменение, описание, карта)
                        {
                            ВалютаОперации = валюта,
                            ПохожеНаПеревод = описание.Contains("перевод", StringComparison.CurrentCultureIgnoreCase)
                                && описание.Contains("карту", StringComparison.CurrentCultureIgnoreCase),
                            Отпечаток = ПомощникВыписок.Отпечаток("ВТБ", карта, дата.Value, времяОдобрения, изменение, описание)
                        });
                    }
                }
            }

        var сверки = new List<string>();
        Сверка(сверки, предупреждения, "Поступления", сПоступлениями, прочитанныеПоступления, знаков);
        Сверка(сверки, предупреждения, "Расходные операции", сРасходами, прочитанныеРасходы, знаков);
        сверки.Add($"Операций разобрано: {операции.Count}");
        if (операции.Count == 0) предупреждения.Add("В файле не нашлось ни одной операции — возможно, выписка пустая или формат изменился.");
        // The closing balance stays null unless both balances were read and the opening balance
        // plus the sum of all operations equals the closing one exactly.
        long? итог = начало is { } н && конец is { } кон && н + операции.Sum(о => о.Сумма) == кон ? кон : null;

        return new РазобраннаяВыписка(Банк, карта, с, по, операции, сверки, предупреждения)
        { ВходящийОстаток = начало, ИсходящийОстаток = итог };
    }

    /// <summary>
    /// Commas become dots first, so "1 234,56" reaches the money parser as "1 234.56".
    /// </summary>
    private static long? Сумма(string текст, int знаков) => ПомощникВыписок.Деньги(текст.Replace(",", "."), знаков);
    /// <summary>
    /// The first word must start left of 60 and be a bare date, and the line must not be a row
    /// itself, so a row above is never mistaken for a date line.
    /// </summary>
    private static DateOnly? ТолькоДата(СтрокаPdf строка) => строка.Слова is [{ Лево: < 60 } д, ..] && ДатаРегекс().IsMatch(д.Текст) && !РядРегекс().IsMatch(строка.Текст) ? ПомощникВыписок.ДатаИзСтроки(д.Текст) : null;
    private static string ТолькоВремя(СтрокаPdf строка) => строка.Слова is [{ Лево: < 60 } д, ..] && ВремяРегекс().IsMatch(д.Текст) ? д.Текст : "";
    private static string Дописать(string описание, СтрокаPdf соседняя)
    {
        if (РядРегекс().IsMatch(соседняя.Текст)) return описание;
        // Only words whose left edge is at 300 or more are appended, in their line order.
        var холодные = соседняя.Слова.Where(с => с.Лево >= 300).Select(с => с.Текст).ToList();
        return холодные.Count > 0 ? описание + " " + string.Join(" ", холодные) : описание;
    }
    private static void Сверка(List<string> сверки, List<string> замечания, string имя, long поОперациям, long? изФайла, int знаков)
    {
        // Without a total read from the file nothing is reported for that name.
        if (изФайла is not { } had) return;
        сверки.Add(had == поОперациям ? имя + " сошлись: " + Деньги.Показать(had, знаков)
            : $"{имя.ToUpperInvariant()} НЕ СОШЛИСЬ: по операциям {Деньги.Показать(поОперациям, знаков)}, в файле {Деньги.Показать(had, знаков)}");
        // A mismatch yields both an upper-case line in the reconciliation list and a warning.
        if (had != поОперациям) замечания.Add(имя + " не совпали с файлом — возможно, часть строк не разобралась.");
    }

    /// <summary>
    /// Groups: 1 date, 2 original amount, 3 its currency, 4 and 5 the two amounts used for the
    /// change, 6 a currency code, 7 the rest of the line as description.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4}) (-?[\d.,]+) ([A-Z]{3}) (-?[\d.,]+) (-?[\d.,]+) ([A-Z]{3})\s*(.*)$")] private static partial Regex РядРегекс();
    [GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4}$")] private static partial Regex ДатаРегекс();
    [GeneratedRegex(@"^\d{2}:\d{2}:\d{2}$")] private static partial Regex ВремяРегекс();
    [GeneratedRegex(@"^Номер карты (\S+)")] private static partial Regex КартаРегекс();
    [GeneratedRegex(@"^Период выписки (\d{2}\.\d{2}\.\d{4}) - (\d{2}\.\d{2}\.\d{4})")] private static partial Regex ПериодРегекс();
    [GeneratedRegex(@"^Баланс на начало периода (-?[\d.,]+) [A-Z]{3}")] private static partial Regex НачалоРегекс();
    [GeneratedRegex(@"^Баланс на конец периода (-?[\d.,]+) [A-Z]{3}")] private static partial Regex КонецРегекс();
    [GeneratedRegex(@"Расходные операции (-?[\d.,]+) [A-Z]{3}")] private static partial Regex РасходыРегекс();
    [GeneratedRegex(@"^Поступления (-?[\d.,]+) [A-Z]{3}")] private static partial Regex ПоступленияРегекс();
    [GeneratedRegex(@"Комиссия банка (-?[\d.,]+) [A-Z]{3}")] private static partial Regex КомиссияИтогоРегекс();
}
