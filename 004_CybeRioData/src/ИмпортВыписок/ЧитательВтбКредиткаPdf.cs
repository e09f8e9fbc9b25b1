/*
 * Parses a VTB credit-card PDF statement in two phases over all lines of all pages. Before the
 * line starting "Операции по сч", header lines supply the account, owner, period, opening and
 * closing balances and the two totals. After it, a dated row opens a draft operation, and later
 * undated rows add time, currency and description to the most recent draft. At the end the drafts
 * become ОперацияВыписки records, and the totals and balances are checked against them, with any
 * mismatch added to the notes.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Выписка ВТБ по кредитной карте, .pdf: по две строки операции — основная и пояснительная под
/// ней (время датой не идёт, поясняет «Обработана <дата>», точный курс списания и описание) —
/// и строки под разбивку «зачисление от госучреждения» в расходах, которые датой не идут и
/// относятся к последней из разобранных операций. Ни дата, ни сумма за границы столбцов не
/// выходят.
/// </summary>
public sealed partial class ЧитательВтбКредиткаPdf : IЧитательВыпискиPdf
{
    /// <summary>
    /// Money pattern: an optional minus, a group of one to three digits, any number of
    /// space-separated three-digit groups, then a dot or comma and two decimals, e.g. "-12 345,67".
    /// </summary>
    private const string Деньги = @"-?\d{1,3}(?: \d{3})*[.,]\d{2}";

    public string Банк => "ВТБ, кредитная карта (PDF)";

    /// <summary>
    /// All four markers must appear, so a statement that lacks either "Проведена" or "Обработана"
    /// is not claimed.
    /// </summary>
    public bool Подходит(string начало) =>
        начало.Contains("Информация о задолженности")
        && начало.Contains("Номер договора")
        && начало.Contains("Проведена")
        && начало.Contains("Обработана");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var счёт = string.Empty;
        var владелец = string.Empty;
        var валютаСчёта = string.Empty;
        DateOnly? с = null, по = null;
        long? начало = null, конец = null, поступления = null, расходы = null;
        // Default column edges in PDF units, used until a table header row starting with
        // "Проведена" replaces them. Numeric columns are located by their right edge and the
        // description by its left edge.
        var правоВалюты = 234.0;
        var правоПоступление = 303.0;
        var правоСписано = 372.0;
        var правоКомиссия = 440.0;
        var левоОписания = 509.0;
        // This flag switches once and never goes back, so header regexes are not tried on
        // operation lines.
        var вОперациях = false;
        // Set only by the statement title line, so the owner can only be the very next non-empty
        // line, and only if it is three capitalised words.
        var ждёмОтправителя = false;
        var замечания = new List<string>();
        var операции = new List<Черновик>();
        Черновик? текущая = null;

        foreach (var строки in страницы)
        foreach (var строка in строки)
        {
            var текст = ПомощникВыписок.Сжать(строка.Текст);
            if (текст.Length == 0) continue;

            if (!вОперациях)
            {
                if (текст.StartsWith("Выписка по сч", StringComparison.Ordinal))
                {
                    ждёмОтправителя = true;
                    continue;
                }
                if (ждёмОтправителя && владелец.Length == 0 && ФиоРегекс().IsMatch(текст))
                    владелец = текст;
                // Cleared on every header line, so a name further down is never taken as the
                // owner.
                ждёмОтправителя = false;

                if (счёт.Length == 0)
                {
                    var м = СчётРегекс().Match(текст);
                    if (м.Success) счёт = м.Groups[1].Value;
                }
                var период = ПериодРегекс().Match(текст);
                if (период.Success)
                {
                    с = ПомощникВыписок.ДатаИзСтроки(период.Groups[1].Value);
                    по = ПомощникВыписок.ДатаИзСтроки(период.Groups[2].Value);
                }
                var баланс = БалансРегекс().Match(текст);
                if (баланс.Success)
                {
                    var сумма = ПомощникВыписок.Деньги(баланс.Groups[2].Value, знаков);
                    if (баланс.Groups[1].Value == "начало") начало = сумма;
                    else конец = сумма;
                    // The account currency comes from the first balance line matched, whichever of
                    // the two comes first.
                    if (валютаСчёта.Length == 0) валютаСчёта = баланс.Groups[3].Value;
                }
                var пост = ПоступленияРегекс().Match(текст);
                if (пост.Success) поступления = ПомощникВыписок.Деньги(пост.Groups[1].Value, знаков);
                var расх = РасходыРегекс().Match(текст);
                if (расх.Success) расходы = ПомощникВыписок.Деньги(расх.Groups[1].Value, знаков);

                if (текст.StartsWith("Операции по сч", StringComparison.Ordinal))
                    вОперациях = true;
                continue;
            }

            // В операциях: датированная строка, продолжение под ней, строки без даты под разбивку
            // списания не по курсу — их датами не размечает.
            if (текст.StartsWith("Проведена", StringComparison.Ordinal))
            {
                foreach (var слово in строка.Слова)
                    switch (слово.Текст)
                    {
                        case "валюте": правоВалюты = слово.Право; break;
                        case "Поступление": правоПоступление = слово.Право; break;
                        case "Расход": правоСписано = слово.Право; break;
                        case "Комиссия": правоКомиссия = слово.Право; break;
                        // The description edge is placed 14 units left of the header word, so
                        // description words that start slightly left of the heading still count.
                        case "Описание": левоОписания = слово.Лево - 14; break;
                    }
                continue;
            }
            // Without this skip, such a line would fall through and be appended to the current
            // operation's description.
            if (текст.StartsWith("ность", StringComparison.Ordinal)) continue;
            if (НомерСтраницы(строка)) continue;

            // A dated row needs more than one word, and its first word must lie left of the
            // description and be exactly dd.mm.yyyy. If ДатаИзСтроки returns null, the row falls
            // through to continuation handling.
            if (строка.Слова.Count > 1 && строка.Слова[0].Лево < левоОписания
                && ДатаРегекс().IsMatch(строка.Слова[0].Текст))
            {
                var дата = ПомощникВыписок.ДатаИзСтроки(строка.Слова[0].Текст);
                if (дата is { } д)
                {
                    var числа = Числа(строка, строка.Слова[0].Право + 40, левоОписания, знаков);
                    // Amounts are right-aligned, so a number belongs to a column when its right
                    // edge is within 12 units of that column's edge. With the default 372, a
                    // number ending at 365 counts as Расход, while one ending at 385 does not.
                    long? Колонка(double право) =>
                        числа.Where(ч => Math.Abs(ч.Право - право) < 12).Select(ч => (long?)ч.Значение)
                            .FirstOrDefault();

                    var поступило = Колонка(правоПоступление) ?? 0;
                    var списано = Колонка(правоСписано) ?? 0;
                    var комиссия = Колонка(правоКомиссия) ?? 0;
                    var вВалюте = Колонка(правоВалюты);
                    // Printed signs are ignored: income adds, and the debit and fee both subtract.
                    // For example, empty income, a 1 500.00 debit and a 15.00 fee give −1 515.00
                    // in the units returned by ПомощникВыписок.Деньги.
                    var сумма = Math.Abs(поступило) - Math.Abs(списано) - Math.Abs(комиссия);
                    // A zero amount drops the row and clears текущая, so the time and description
                    // lines under it are discarded by the null check below instead of being
                    // attached to the previous operation.
                    if (сумма == 0)
                    {
                        замечания.Add(вВалюте is not (null or 0)
                            ? $"Строка {д:dd.MM.yyyy}: сумма есть только в валюте операции, в валюте счёта пусто — пропущена, впишите её сами."
                            : $"Строка {д:dd.MM.yyyy} без суммы — пропущена.");
                        текущая = null;
                        continue;
                    }
                    текущая = new Черновик { Дата = д, Сумма = сумма, ВВалюте = вВалюте };
                    операции.Add(текущая);
                    Описание(текущая, строка, левоОписания);
                    continue;
                }
            }

            if (текущая is null) continue;
            // Only the first undated row whose first word is a time sets Время, keeping hh:mm and
            // dropping any seconds. The currency code is searched only in words that start 40
            // units right of the time and end no further right than the currency column plus 6.
            if (текущая.Время.Length == 0 && строка.Слова.Count > 0 && строка.Слова[0].Лево < левоОписания)
            {
                var время = ВремяРегекс().Match(строка.Слова[0].Текст);
                if (время.Success)
                {
                    текущая.Время = время.Groups[1].Value;
                    var валюта = строка.Слова.FirstOrDefault(сл =>
                        сл.Право <= правоВалюты + 6 && сл.Лево > строка.Слова[0].Право + 40 && ВалютаРегекс().IsMatch(сл.Текст));
                    if (валюта is not null) текущая.Валюта = валюта.Текст;
                }
            }
            // Every undated row under an operation contributes its description-area words,
            // including the time row and rows that are not dated in the table.
            Описание(текущая, строка, левоОписания);
        }

        // Second and third words of the owner's name are joined without a space, e.g. "A Bb Cc"
        // gives "BbCc". It is matched against the description with spaces removed, so a name
        // wrapped across lines still matches.
        var части = владелец.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var своё = части.Length >= 3 ? части[1] + части[2] : string.Empty;
        var ops = операции.Select<Черновик, ОперацияВыписки>(ч =>
        {
            var описание = ПомощникВыписок.Сжать(string.Join(" ", ч.Описание));
            var плотное = описание.Replace(" ", string.Empty);
            // The currency note is filled only when the operation currency is known, differs from
            // the account currency, and the two are not a RUB/RUR pair. It then shows the absolute
            // operation-currency amount followed by the code, or stays empty if that amount is
            // null.
            var пояснение = ч.Валюта.Length > 0 && валютаСчёта.Length > 0 && ч.Валюта != валютаСчёта
                && !(ч.Валюта is "RUB" or "RUR" && валютаСчёта is "RUB" or "RUR")
                ? (ч.ВВалюте is { } п ? ПомощникВыписок.Показать(Math.Abs(п), знаков) + " " + ч.Валюта : string.Empty)
                : string.Empty;
            var наСвой = описание.Contains("между своими", StringComparison.OrdinalIgnoreCase)
                || (своё.Length > 0 && плотное.Contains(своё, StringComparison.OrdinalIgnoreCase));
            return new ОперацияВыписки(ч.Дата, ч.Время, ч.Сумма, описание, счёт)
            {
                ВалютаОперации = пояснение,
                ПохожеНаПеревод = наСвой,
                Отпечаток = ПомощникВыписок.Отпечаток(Банк, счёт, ч.Дата, ч.Время, ч.Сумма, описание),
            };
        }).ToList();

        // По двум независимым колонкам таблицы итогов — что подали, то их и считаем; разбивка
        // «зачисление от госучреждения» и строка комиссии там не дублируются.
        var сверки = new List<string>();
        // Fees are already included in each negative amount. The bank's expense total is compared
        // as an absolute value against the sum of the negated negative amounts.
        Сверить(сверки, замечания, "Поступления", поступления, ops.Where(о => о.Сумма > 0).Sum(о => о.Сумма), знаков);
        Сверить(сверки, замечания, "Расходные операции", расходы is { } р ? Math.Abs(р) : null,
            ops.Where(о => о.Сумма < 0).Sum(о => -о.Сумма), знаков);
        if (начало is { } н && конец is { } к)
        {
            // The opening balance plus the sum of all parsed amounts must equal the closing
            // balance exactly.
            var разобрано = н + ops.Sum(о => о.Сумма);
            if (разобрано == к) сверки.Add("Баланс на конец периода сошёлся: " + ПомощникВыписок.Показать(к, знаков));
            else замечания.Add($"Баланс на конец периода у банка {ПомощникВыписок.Показать(к, знаков)}, по разобранному {ПомощникВыписок.Показать(разобрано, знаков)}.");
        }
        // If only one of the two balances was found, neither the balance check nor this note is
        // produced.
        if (начало is null && конец is null)
            замечания.Add("Не нашёлся баланс на начало и конец периода — остаток на начало при надобности впишите сами.");

        return new РазобраннаяВыписка(Банк, счёт, с, по, ops, сверки, замечания)
        {
            ВходящийОстаток = начало,
            ИсходящийОстаток = конец,
        };
    }

    // Все строки описания операции собираются в одно; слово, оборванное дефисом в конце
    // («Гелиос-\nТакси»), срастается со следующим без пробела.
    private static void Описание(Черновик ч, СтрокаPdf строка, double левоОписания)
    {
        // Words from the description edge onward are appended. Joining happens only when the
        // previous word ends with '-' and is longer than a lone hyphen. The hyphen is kept, and
        // this also works within a single line.
        foreach (var слово in строка.Слова.Where(сл => сл.Лево >= левоОписания))
            if (ч.Описание.Count > 0 && ч.Описание[^1].EndsWith('-') && ч.Описание[^1].Length > 1)
                ч.Описание[^1] += слово.Текст;
            else
                ч.Описание.Add(слово.Текст);
    }

    /// <summary>
    /// Returns the money values found among the words whose left edge lies in [слева, справа), each
    /// with the left and right edge of the merged text.
    /// </summary>
    private static List<Число> Числа(СтрокаPdf строка, double слева, double справа, int знаков)
    {
        var найдено = new List<Число>();
        var подряд = строка.Слова.Where(сл => сл.Лево >= слева && сл.Лево < справа).ToList();
        for (var и = 0; и < подряд.Count; и++)
        {
            if (!ЧислоРегекс().IsMatch(подряд[и].Текст)) continue;
            var текст = подряд[и].Текст;
            var лево = подряд[и].Лево;
            var право = подряд[и].Право;
            // Разрядка суммы через пробел («8 000.00»): три цифры подряд возле своей колонки.
            var разряды = РазрядыРегекс().IsMatch(текст);
            // A one-to-three-digit token is merged with the next word when that word starts less
            // than 6 units away and is three digits with optional decimals. For example, "8" and
            // "000.00" become "8 000.00", and the right edge moves to the tail. Repeated passes
            // handle "1", "234", "567,89".
            while (разряды && !текст.Contains(',') && !текст.Contains('.')
                && и + 1 < подряд.Count && подряд[и + 1].Лево - право < 6
                && ХвостРегекс().IsMatch(подряд[и + 1].Текст))
            {
                текст += " " + подряд[++и].Текст;
                право = подряд[и].Право;
            }
            // Tokens that still have no decimal separator are not treated as amounts.
            if (!текст.Contains(',') && !текст.Contains('.')) continue;
            var сумма = ПомощникВыписок.Деньги(текст, знаков);
            if (сумма is { } з) найдено.Add(new Число(з, лево, право));
        }
        return найдено;
    }

    // На последней странице выписки внизу стоит бегущий номер страницы — «1» по центру, одним
    // словом; он не должен обрезать операцию, тянущуюся со страницы выше.
    private static bool НомерСтраницы(СтрокаPdf строка) =>
        строка.Слова.Count == 1 && строка.Y < 60 && Regex.IsMatch(строка.Слова[0].Текст, @"^\d{1,3}$");

    private static void Сверить(List<string> сверки, List<string> замечания, string имя, long? банк, long наше, int знаков)
    {
        // A missing bank figure produces neither a confirmation nor a note.
        if (банк is not { } б) return;
        if (б == наше) сверки.Add(имя + " сошлись: " + ПомощникВыписок.Показать(наше, знаков));
        else замечания.Add($"{имя} у банка {ПомощникВыписок.Показать(б, знаков)}, разобрано {ПомощникВыписок.Показать(наше, знаков)}.");
    }

    /// <summary>
    /// Mutable draft that is built up over several PDF lines and converted to ОперацияВыписки once
    /// all pages are read.
    /// </summary>
    private sealed class Черновик
    {
        public DateOnly Дата;
        public string Время = string.Empty;
        public long Сумма;
        public string Валюта = string.Empty;
        /// <summary>
        /// Amount from the operation-currency column. It is null when that column is empty and is
        /// only used for the currency note.
        /// </summary>
        public long? ВВалюте;
        public readonly List<string> Описание = [];
    }

    private sealed record Число(long Значение, double Лево, double Право);

    [GeneratedRegex(@"^[А-ЯЁ][а-яё-]+ [А-ЯЁ][а-яё-]+ [А-ЯЁ][а-яё-]+$")]
    private static partial Regex ФиоРегекс(); // одна строка, целиком ФИО
    [GeneratedRegex(@"Номер сч[её]та (\d{20})")]
    private static partial Regex СчётРегекс();
    [GeneratedRegex(@"Период выписки (\d{2}\.\d{2}\.\d{4}) ?- ?(\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex ПериодРегекс();
    [GeneratedRegex(@"Баланс на (начало|конец) периода (" + Деньги + @") ([A-Z]{3})")]
    private static partial Regex БалансРегекс();
    [GeneratedRegex(@"^Поступления (" + Деньги + @")")]
    private static partial Regex ПоступленияРегекс();
    [GeneratedRegex(@"Расходные операции (" + Деньги + @")")]
    private static partial Regex РасходыРегекс();
    [GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4}$")]
    private static partial Regex ДатаРегекс();
    /// <summary>
    /// Group 1 captures only hh:mm; an optional seconds part is matched but not kept.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}:\d{2})(?::\d{2})?$")]
    private static partial Regex ВремяРегекс();
    [GeneratedRegex(@"^[A-Z]{3}$")]
    private static partial Regex ВалютаРегекс();
    [GeneratedRegex(@"^[+-]?\d[\d,.]*$")]
    private static partial Regex ЧислоРегекс();
    [GeneratedRegex(@"^[+-]?\d{1,3}$")]
    private static partial Regex РазрядыРегекс();
    /// <summary>
    /// Tail of a space-grouped amount: exactly three digits, optionally followed by a separator and
    /// two decimals.
    /// </summary>
    [GeneratedRegex(@"^\d{3}(?:[.,]\d{2})?$")]
    private static partial Regex ХвостРегекс();
}
