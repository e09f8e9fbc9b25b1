/*
 * Turns the positioned text lines of a wallet statement PDF, grouped by page, into a parsed
 * statement. The wallet number, period and closing balance come from the first page whose joined
 * text matches each header pattern. Table rows are found by the left coordinates of words: a row
 * starts with a line that has an integer in the number column and a date in the date column, and
 * the lines that follow are added to it. Разобрать then sorts each row's words into columns by
 * position. The row numbers it collects are checked for gaps in the final reconciliation.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

public sealed partial class ЧитательЮманиPdf : IЧитательВыпискиPdf
{
    /// <summary>
    /// Left-edge thresholds for the columns. Each one is the exclusive upper bound of a column, so
    /// a word at Лево 140 falls in the band between ДоДаты and ДоРасхода.
    /// </summary>
    private const double ДоНомера = 60;
    private const double ДоДаты = 130;
    private const double ДоРасхода = 185;
    private const double ДоПрихода = 250;
    private const double ДоКомиссии = 315;
    private const double ДоКорреспондента = 375;
    private const double ДоПримечания = 455;

    public string Банк => "ЮМани (PDF)";

    public bool Подходит(string начало) =>
        начало.Contains("ЮМани")
        && начало.Contains("Выписка по операциям")
        && начало.Contains("Электронное средство платежа");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        string кошелёк = string.Empty;
        DateOnly? начало = null, конец = null;
        long? остаток = null;
        List<string> замечания = [];
        List<ОперацияВыписки> операции = [];
        var видимые = new List<int>();
        long оборот = 0;
        foreach (var страница in страницы)
        {
            // Lines are joined so that a header pattern split across several lines can still
            // match.
            string весьТекст = string.Join(" ", страница.Select(л => л.Текст));
            // Only the first match counts; later pages are not searched once a value is found.
            if (кошелёк.Length == 0)
            {
                var м = КошелёкРегекс().Match(весьТекст);
                if (м.Success) кошелёк = м.Groups[1].Value;
            }

            if (начало is null)
            {
                var м = ПериодРегекс().Match(весьТекст);
                if (м.Success)
                {
                    начало = ПомощникВыписок.ДатаИзСтроки(м.Groups[1].Value);
                    конец = ПомощникВыписок.ДатаИзСтроки(м.Groups[2].Value);
                }
            }

            if (остаток is null)
            {
                var м = ОстатокРегекс().Match(весьТекст);
                if (м.Success) остаток = ПомощникВыписок.Деньги(м.Groups[1].Value, знаков);
            }

            var ряды = new List<List<СтрокаPdf>>();
            // A continuation line is accepted only right after a row start or another continuation
            // line. Any other line ends the run, so text after the table is not absorbed into the
            // last row.
            bool внутриТаблицы = false;
            foreach (var строка in страница)
            {
                if (ЭтоНачалоРяда(строка))
                {
                    ряды.Add([строка]);
                    внутриТаблицы = true;
                }
                else if (внутриТаблицы && ЭтоПродолжение(строка))
                {
                    ряды[^1].Add(строка);
                }
                else
                {
                    внутриТаблицы = false;
                }
            }
            foreach (var ряд in ряды)
            {
                // On failure Разобрать returns null and adds a note, but номер is still set.
                var операция = Разобрать(ряд, знаков, кошелёк, замечания, out int номер);
                if (операция is null) continue;
                // Only parsed rows record their number, so a failed row leaves a gap for the
                // numbering check below.
                видимые.Add(номер);
                оборот += операция.Сумма;
                операции.Add(операция);
            }
        }

        List<string> сверки = [$"Операций разобрано: {операции.Count}"];
        if (видимые.Count > 0)
        {
            // Visible numbers 3, 4, 6 give an expected list of 3, 4, 5, 6, which fails. Because
            // SequenceEqual checks order, duplicates or out-of-order numbers also fail.
            var ожидались = Enumerable.Range(видимые.Min(), видимые.Max() - видимые.Min() + 1).ToList();
            if (видимые.SequenceEqual(ожидались))
                сверки.Add($"Нумерация сплошная: {видимые.Min()}–{видимые.Max()}");
            else
                замечания.Add("Нумерация операций с пропусками — часть строк не разобралась.");
        }
        // The signed sum of operations is shown beside the closing balance but is not compared
        // with it.
        if (остаток is long остатокКонцаПериода)
            сверки.Add($"Остаток на конец периода по выписке: {Core.Деньги.Показать(остатокКонцаПериода, знаков)}; "
                       + $"движение по операциям за период: {Core.Деньги.Показать(оборот, знаков, true)}");
        if (операции.Count == 0)
            замечания.Add("В файле не нашлось ни одной операции — возможно, выписка пустая или формат изменился.");

        return new РазобраннаяВыписка(Банк, кошелёк, начало, конец, операции, сверки, замечания);
    }

    /// <summary>
    /// The first word must sit in the number column and parse as an integer. Another word in the
    /// date column must be a full dd.MM.yyyy date.
    /// </summary>
    private static bool ЭтоНачалоРяда(СтрокаPdf строка) =>
        строка.Слова.Count >= 2
        && строка.Слова[0].Лево < ДоНомера
        && int.TryParse(строка.Слова[0].Текст, out _)
        && строка.Слова.Any(сл => сл.Лево >= ДоНомера && сл.Лево < ДоДаты && ДатаРегекс().IsMatch(сл.Текст));

    /// <summary>
    /// A line whose first word is in the number column is never a continuation. In the amount
    /// columns, the first word must be "RUB" or contain a digit.
    /// </summary>
    private static bool ЭтоПродолжение(СтрокаPdf строка)
    {
        if (строка.Слова.Count == 0) return false;
        var первое = строка.Слова[0];
        if (первое.Лево < ДоНомера) return false;
        if (первое.Лево < ДоРасхода) return true;
        if (первое.Лево < ДоКорреспондента)
            return первое.Текст == "RUB" || первое.Текст.Any(char.IsDigit);
        return true;
    }

    private ОперацияВыписки? Разобрать(List<СтрокаPdf> ряд, int знаков, string кошелёк, List<string> замечания, out int номер)
    {
        // This cannot throw, because the first line passed ЭтоНачалоРяда, which checked that its
        // first word parses as an int.
        номер = int.Parse(ряд[0].Слова[0].Текст);
        DateOnly? дата = null;
        string время = string.Empty, вЭтомЧасу = string.Empty;
        List<string> расход = [], приход = [], комиссия = [], корр = [], прим = [];
        foreach (var строка in ряд)
            foreach (var слово in строка.Слова)
            {
                double л = слово.Лево;
                if (л < ДоНомера) continue;
                if (л < ДоДаты)
                {
                    // The first date in the date column is kept. For the first HH:MM:SS word,
                    // "14:05:33" keeps the full value for the fingerprint and "14:05" for the
                    // record.
                    if (дата is null && ДатаРегекс().IsMatch(слово.Текст)) дата = ПомощникВыписок.ДатаИзСтроки(слово.Текст);
                    else if (время.Length == 0 && ВремяРегекс().IsMatch(слово.Текст))
                    { вЭтомЧасу = слово.Текст; время = слово.Текст[..5]; }
                }
                else if (л < ДоРасхода) continue;
                else if (л < ДоПрихода) Число(расход, слово.Текст);
                else if (л < ДоКомиссии) Число(приход, слово.Текст);
                else if (л < ДоКорреспондента) Число(комиссия, слово.Текст);
                else if (л < ДоПримечания) корр.Add(слово.Текст);
                else прим.Add(слово.Текст);
            }

        if (дата is null)
        {
            замечания.Add($"Операция № {номер}: не разобралась дата.");
            return null;
        }
        // The pieces of a column are concatenated without spaces, so "1" and "250,00" become
        // "1250,00".
        long? сумРасход = Деньги(расход, знаков);
        long? сумПриход = Деньги(приход, знаков);
        long сумКомиссия = Деньги(комиссия, знаков) is long к ? к : 0;
        long сумма;
        // Income wins when it is positive. Otherwise an expense of 100,00 with a commission of
        // 1,00 gives −101,00. When neither amount is positive, the row is dropped with a note.
        if (сумПриход is long п and > 0) сумма = п;
        else if (сумРасход is long р and > 0) сумма = -(р + сумКомиссия);
        else
        {
            замечания.Add($"Операция № {номер} от {дата:dd.MM.yyyy}: не разобралась сумма.");
            return null;
        }

        // INN numbers are removed from the correspondent text.
        string банк = Regex.Replace(string.Join(" ", корр), @"ИНН:\s*\d+", string.Empty).Trim();
        if (банк.Contains("Информация отсутствует")) банк = string.Empty;

        string остальное = string.Join(" ", прим);
        // Only the first operation identifier, including its spaced hex digits, is cut from the
        // note.
        var м = ИдентификаторРегекс().Match(остальное);
        if (м.Success)
        {
            остальное = остальное.Remove(м.Index, м.Length);
        }
        остальное = Regex.Replace(остальное, @"\s+", " ").Trim();

        // The description prefers "bank · note", then whichever part is non-empty, then a fixed
        // label.
        string описание = банк.Length > 0 && остальное.Length > 0 ? банк + " · " + остальное
                          : банк.Length > 0 ? банк
                          : остальное.Length > 0 ? остальное
                          : "Операция ЮМани";
        bool похоже = остальное.Contains("Перевод", StringComparison.CurrentCultureIgnoreCase)
                      || остальное.Contains("Маска карты получателя", StringComparison.CurrentCultureIgnoreCase);

        // The fingerprint uses the full seconds time and the same function as ЧитательЮманиCsv.
        return new ОперацияВыписки(дата.Value, время, сумма, описание, кошелёк)
        {
            ПохожеНаПеревод = похоже,
            Отпечаток = ЧитательЮманиCsv.ОтпечатокЮмани(кошелёк, дата.Value, вЭтомЧасу, сумма)
        };
    }

    private static void Число(List<string> куда, string слово)
    {
        // Only tokens containing a digit are kept, so currency labels in the amount columns are
        // dropped.
        if (слово.Any(char.IsDigit)) куда.Add(слово);
    }

    /// <summary>
    /// Returns null for an empty column, which lets Разобрать tell a missing amount apart from a
    /// parsed one.
    /// </summary>
    private static long? Деньги(List<string> куски, int знаков) =>
        куски.Count == 0 ? null : ПомощникВыписок.Деньги(string.Concat(куски), знаков);

    [GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4}$")] private static partial Regex ДатаРегекс();
    [GeneratedRegex(@"^\d{2}:\d{2}:\d{2}$")] private static partial Regex ВремяРегекс();
    [GeneratedRegex(@"средства платежа\s*№\s*(\d{6,})")] private static partial Regex КошелёкРегекс();
    [GeneratedRegex(@"за период с\s*(\d{2}\.\d{2}\.\d{4})\s*по\s*(\d{2}\.\d{2}\.\d{4})")] private static partial Regex ПериодРегекс();
    /// <summary>
    /// The balance may use spaces, no-break spaces or narrow no-break spaces as thousands
    /// separators.
    /// </summary>
    [GeneratedRegex(@"на рублевом счете:\s*([\d\s\u00A0\u202F]+,\d{2})")] private static partial Regex ОстатокРегекс();
    [GeneratedRegex(@"Идентификатор\s+операции:\s*([0-9a-fA-F][0-9a-fA-F\s]*)")] private static partial Regex ИдентификаторРегекс();
}
