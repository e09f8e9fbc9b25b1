/*
 * Turns the positioned text lines of a VTB account statement PDF into dated signed operations,
 * then checks them against the bank's own totals. Lines are read in two phases. Until a line
 * starting with "Операции по счету" appears, the header regexes collect the account, currency,
 * period, opening and closing balances and the bank's income and expense totals. After it, each
 * row is placed into columns by the left edges of its words. A dated row starts a new draft, and
 * undated rows add description words to that draft. The drafts become operations, and the totals
 * and ending balance are reconciled.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Выписка ВТБ по счёту в PDF. Итоги: «Баланс на начало периода», «Баланс на конец периода»,
/// «Поступления», «Расходные операции». Строки операций разбираются по координатам слов: границы
/// колонок прихода, расхода и описания задаются позицией заголовков. У операции не в валюте счёта
/// слева стоит сумма в валюте операции и курс (101,82 CYP / 1,0000 CYP = 101,82 RUB).
/// </summary>
public sealed partial class ЧитательВтбСчётPdf : IЧитательВыпискиPdf
{
    public string Банк => "ВТБ, счёт (PDF)";

    /// <summary>
    /// All three phrases must occur in the opening text, with case-sensitive ordinal matching.
    /// </summary>
    public bool Подходит(string начало) =>
        начало.Contains("Операции по счету") && начало.Contains("Период выписки")
        && начало.Contains("Информация о счете");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var счёт = string.Empty;
        var валюта = string.Empty;
        DateOnly? начало = null, конец = null;
        // Any value whose header line never matched stays null, and the check that needs it is
        // then skipped.
        long? входящий = null, выход = null, сверкаПриход = null, сверкаРасход = null;

        var геометрия = false;      // после шапки колонок
        var черновики = new List<Черновик>();
        Черновик? текущий = null;
        // Closes the open draft. It runs before each new dated row and once after the loop, so the
        // last operation is kept.
        var сброс = () => { if (текущий is not null) черновики.Add(текущий); текущий = null; };
        var замечания = new List<string>();

        // Левые границы колонок прихода и расхода.
        double границаПрихода = 252, границаРасхода = 334;
        // These defaults hold only until a row with the headings "Приход", "Расход" or "Описание"
        // moves the boundaries.
        double левоеОписание = 415;     // описание — всё, что правее

        foreach (var страница in страницы)
            foreach (var строка in страница)
            {
                var текст = ПомощникВыписок.Сжать(строка.Текст);
                if (текст.Length == 0) continue;

                if (!геометрия)
                {
                    var м = СчётРегекс().Match(текст);
                    // Only the first account match counts: group 1 is the 20-digit number, group 2
                    // the three-character code in parentheses.
                    if (м.Success && счёт.Length == 0) { счёт = м.Groups[1].Value; валюта = м.Groups[2].Value; }

                    var п = ПериодРегекс().Match(текст);
                    if (п.Success) (начало, конец) = (ПомощникВыписок.ДатаИзСтроки(п.Groups[1].Value),
                                                      ПомощникВыписок.ДатаИзСтроки(п.Groups[2].Value));

                    var б = НачалоРегекс().Match(текст);
                    // Opening balance and bank income total come from one line, and a later
                    // matching line overwrites both.
                    if (б.Success) (входящий, сверкаПриход) = (ПомощникВыписок.Деньги(б.Groups[1].Value, знаков),
                                                               ПомощникВыписок.Деньги(б.Groups[2].Value, знаков));

                    var в = КонецРегекс().Match(текст);
                    if (в.Success) (выход, сверкаРасход) = (ПомощникВыписок.Деньги(в.Groups[1].Value, знаков),
                                                            ПомощникВыписок.Деньги(в.Groups[2].Value, знаков));

                    // Header parsing stops for good here, but this line has still been run through
                    // the header regexes above.
                    if (текст.StartsWith("Операции по счету", StringComparison.Ordinal))
                        геометрия = true;
                    continue;
                }

                // Заголовки, задающие границы колонок, и прочие строки шапки таблицы пропускаются.
                var заголовки = false;
                foreach (var сл in строка.Слова)
                    switch (сл.Текст)
                    {
                        // Each boundary sits 20 units (25 for the description) left of its
                        // heading, so values starting a little left of the heading still fall in
                        // that column.
                        case "Приход": границаПрихода = сл.Лево - 20; заголовки = true; break;
                        case "Расход": границаРасхода = сл.Лево - 20; заголовки = true; break;
                        case "Описание": левоеОписание = сл.Лево - 25; заголовки = true; break;
                    }
                if (заголовки || ШапкаТаблицыРегекс().IsMatch(текст))
                    continue;

                // Строка операции: слева — дата.
                if (строка.Слова.Count > 0 && строка.Слова[0].Лево < границаПрихода
                    && ДатаРегекс().Match(строка.Слова[0].Текст) is { Success: true } дата
                    && ПомощникВыписок.ДатаИзСтроки(дата.Groups[1].Value) is { } число)
                {
                    // The previous draft is closed before the amount check. After a row skipped
                    // for having no amount, undated lines are dropped because no draft is open.
                    сброс();
                    var приход = Сумма(строка, границаПрихода, границаРасхода, знаков);
                    var расход = Сумма(строка, границаРасхода, левоеОписание, знаков);
                    // Each column contributes at most one number. Income is expected positive and
                    // expense negative, so an expense-only row gives a negative amount.
                    var сумма = (приход ?? 0) + (расход ?? 0);
                    if (сумма == 0)
                    {
                        замечания.Add($"Строка {число:dd.MM.yyyy} без суммы — пропущена.");
                        continue;
                    }

                    // The operation currency is an empty string unless a different currency code
                    // appears left of the income column.
                    текущий = new Черновик(число, сумма, ВалютаОперации(строка, границаПрихода, валюта, знаков),
                                           Слова(строка, левоеОписание));
                }
                else if (текущий is not null && Слова(строка, левоеОписание) is { Count: > 0 } хвост)
                {
                    // Описание многострочное: продолжение без даты.
                    текущий.Описание.AddRange(хвост);
                }
            }
        сброс();

        var операции = черновики.Select(ч =>
        {
            // Joins the collected description words and compresses the spacing.
            var описание = ПомощникВыписок.Сжать(string.Join(" ", ч.Описание));
            return new ОперацияВыписки(
                ч.Дата, Время: string.Empty, ч.Сумма, Описание: описание, СчётВыписки: счёт)
            {
                ВалютаОперации = ч.ВалютаОперации,
                ПохожеНаПеревод = описание.Contains("Перечисление средств")
                                  && описание.Contains("со счета"),
                Отпечаток = ПомощникВыписок.Отпечаток(Банк, счёт, ч.Дата, string.Empty, ч.Сумма, описание),
            };
        }).ToList();

        var сверки = new List<string>();
        // Income check: the sum of positive amounts against the bank's "Поступления" figure.
        Сверить(сверки, замечания, "Поступления", сверкаПриход, операции.Where(о => о.Сумма > 0).Sum(о => о.Сумма), знаков);
        // The bank's expense total is read as a negative number, so it is negated and compared
        // with the sum of the absolute values of negative amounts.
        Сверить(сверки, замечания, "Расходные операции", сверкаРасход.HasValue ? -сверкаРасход : null,
                операции.Where(о => о.Сумма < 0).Sum(о => -о.Сумма), знаков);
        if (входящий is { } вх && выход is { } вых)
        {
            // Example: opening 1000 with operations +300 and −200 gives 1100, which must equal the
            // closing balance or a note is added.
            var получилось = вх + операции.Sum(о => о.Сумма);
            if (получилось == вых)
                сверки.Add("Остаток сошёлся: " + ПомощникВыписок.Показать(вых, знаков));
            else
                замечания.Add($"Баланс на конец периода {ПомощникВыписок.Показать(вых, знаков)}, " +
                              $"по разобранному {ПомощникВыписок.Показать(получилось, знаков)}.");
        }

        return new РазобраннаяВыписка(Банк, счёт, начало, конец, операции, сверки, замечания)
        {
            ВходящийОстаток = входящий,
            ИсходящийОстаток = выход,
        };
    }

    private static void Сверить(List<string> сверки, List<string> замечания, string имя,
                                long? банк, long наше, int знаков)
    {
        // Without a bank figure nothing is recorded. Otherwise a match goes to the checks list and
        // a mismatch to the notes, showing both values.
        if (банк is not { } б) return;
        if (б == наше) сверки.Add($"{имя} сошлись: " + ПомощникВыписок.Показать(наше, знаков));
        else замечания.Add($"{имя} у банка {ПомощникВыписок.Показать(б, знаков)}, разобрано {ПомощникВыписок.Показать(наше, знаков)}.");
    }

    /// <summary>Колонка суммы по левой кромке слов, попавших между двумя границами.</summary>
    private static long? Сумма(СтрокаPdf строка, double слева, double справа, int знаков) =>
        строка.Слова.FirstOrDefault(сл => сл.Лево >= слева && сл.Лево < справа && ЧислоРегекс().IsMatch(сл.Текст))
        is { } слово ? ПомощникВыписок.Деньги(слово.Текст, знаков) : null;

    /// <summary>
    /// Операции не в валюте счёта стоят левее колонки прихода (123,0000 CYP / 1,0000 CYP = …):
    /// берётся последнее такое число и следующий за ним код валюты.
    /// </summary>
    private static string ВалютаОперации(СтрокаPdf строка, double границаПрихода, string валютаСчёта, int знаков)
    {
        // Takes the last number left of the income boundary. In "101,82 CYP / 1,0000 CYP" the rate
        // has four decimals and fails ЧислоРегекс, so 101,82 is picked.
        var число = строка.Слова
            .Where(сл => сл.Лево < границаПрихода)
            .LastOrDefault(сл => ЧислоРегекс().IsMatch(сл.Текст) && !ДатаЦеликомРегекс().IsMatch(сл.Текст));
        if (число is null) return string.Empty;
        // The currency code is the first three-capital-letter word after that number, still left
        // of the income boundary.
        var валюта = строка.Слова
            .Where(сл => сл.Лево < границаПрихода)
            .SkipWhile(сл => сл != число)
            .Skip(1)
            .FirstOrDefault(сл => ВалютаРегекс().IsMatch(сл.Текст));
        // A code equal to the account currency means the operation is in account currency, so
        // nothing is shown.
        if (валюта is null || валюта.Текст == валютаСчёта) return string.Empty;
        // The amount is shown without sign, because the sign is already carried by the operation's
        // sum.
        return ПомощникВыписок.Деньги(число.Текст, знаков) is { } с
            ? ПомощникВыписок.Показать(Math.Abs(с), знаков) + " " + валюта.Текст
            : string.Empty;
    }

    /// <summary>
    /// Every word whose left edge is at or past the boundary counts as description, in the order
    /// the row lists them.
    /// </summary>
    private static List<string> Слова(СтрокаPdf строка, double слева) =>
        [.. строка.Слова.Where(сл => сл.Лево >= слева).Select(сл => сл.Текст)];

    /// <summary>
    /// Описание is a mutable list so that continuation rows can append to it in place.
    /// </summary>
    private sealed record Черновик(DateOnly Дата, long Сумма, string ВалютаОперации, List<string> Описание);

    /// <summary>
    /// A 20-digit number followed, anywhere later on the line, by three word characters in
    /// parentheses.
    /// </summary>
    [GeneratedRegex(@"\b(\d{20})\b.*\((\w{3})\)")]
    private static partial Regex СчётРегекс();
    [GeneratedRegex(@"Период\s+выписки\s+(\d{2}\.\d{2}\.\d{4})\s*-\s*(\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex ПериодРегекс();
    /// <summary>
    /// Both captured numbers may contain minus signs, digits, commas and dots, and are converted by
    /// Деньги.
    /// </summary>
    [GeneratedRegex(@"Баланс\s+на\s+начало\s+периода\s+([-\d,.]+)\s+\w{3}\s+Поступления\s+([-\d,.]+)")]
    private static partial Regex НачалоРегекс();
    [GeneratedRegex(@"Баланс\s+на\s+конец\s+периода\s+([-\d,.]+)\s+\w{3}\s+Расходные\s+операции\s+([-\d,.]+)")]
    private static partial Regex КонецРегекс();
    /// <summary>
    /// Matches a date at the start of the first word even if more text follows in that word.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4})\b")]
    private static partial Regex ДатаРегекс();
    /// <summary>
    /// Matches a word that is nothing but a date.
    /// </summary>
    [GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4}$")]
    private static partial Regex ДатаЦеликомРегекс();
    /// <summary>
    /// Optional minus, digits or commas, then a comma or dot and exactly two digits. Four-decimal
    /// rates do not match.
    /// </summary>
    [GeneratedRegex(@"^-?[\d,]+[.,]\d{2}$")]
    private static partial Regex ЧислоРегекс();
    [GeneratedRegex(@"^[A-Z]{3}$")]
    private static partial Regex ВалютаРегекс();
    /// <summary>
    /// Rows starting with these table-heading words are skipped after the header phase.
    /// </summary>
    [GeneratedRegex(@"^(Дата|Сумма|операции|проведения|обработки|валюте|банком)\b")]
    private static partial Regex ШапкаТаблицыРегекс();
}
