/*
 * Turns a bank funds-movement statement, supplied as pages of positioned text lines, into a parsed
 * statement with operations, reconciliation messages and remarks. Прочитать walks every line once.
 * Header fields and the period are read from each line joined with the previous one. Totals lines
 * close the open row, and a line starting with date, time and document opens a new Строчка. Lines
 * after that are split by word position into document and purpose columns. Finished rows then get
 * fingerprints and a purpose cleaned by Прибрать, and Сверка checks the summed credits and debits
 * against the statement's totals. Column bounds, prev and the open row carry across page breaks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Справка о движении средств Ozon за период — тот же формат, что в выписке
/// по кредитной карте за любой месяц, так что подходит не по имени файла.
/// </summary>
public sealed partial class ЧитательОзонPdf : IЧитательВыпискиPdf
{
    public string Банк => "Озон Банк (PDF)";

    /// <summary>
    /// Both markers must appear in the opening text, so a document from the same bank in another
    /// layout is rejected.
    /// </summary>
    public bool Подходит(string начало) =>
        начало.Contains("ОЗОН Банк") && начало.Contains("Справка о движении средств");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var счёт = string.Empty;                      // номер лицевого счёта из шапки
        var договор = string.Empty;
        var имяВладельца = string.Empty;
        DateOnly? с = null, по = null;
        long? входящий = null, исходящий = null, зачислено = null, списано = null;
        var замечания = new List<string>();
        var операции = new List<Строчка>();
        Строчка? текущая = null;
        // Words left of this x go to the document number on continuation lines; it starts at 0, so
        // nothing goes there until the table header is seen.
        var колонкаДокумента = 0.0;            // где кончается номер документа
        // Right edge of the purpose column, taken from the leftmost sign word seen so far; words
        // beyond it belong to the amount column and are dropped.
        var колонкаНазначения = double.MaxValue;   // где кончается назначение
        var prev = string.Empty;               // строка могла расклеиться на начале страницы
        var счётИзСклейки = false;             // номер, собранный из двух случайно встретившихся строк

        // Flushes the row being built; called before every new row, at each totals line and once
        // after the loop, so the last row is not lost.
        void Закрыть()
        {
            if (текущая is not null)
                операции.Add(текущая);
            текущая = null;
        }

        foreach (var страница in страницы)
        foreach (var строка in страница)
        {
            var текст = строка.Текст;
            // A header field split across two lines still matches, for example a line ending
            // "счёта:" followed by one starting "№" and twenty digits.
            var склейка = prev + " " + текст;
            prev = текст;
            if (счёт.Length == 0)
            {
                var m = СчётРегекс().Match(склейка);
                if (m.Success)
                {
                    счёт = m.Groups[1].Value;
                    счётИзСклейки = !СчётРегекс().IsMatch(текст);   // склейка дала то, что в строке не было
                }
            }
            if (договор.Length == 0)
            {
                var m = ДоговорРегекс().Match(склейка);
                if (m.Success) договор = m.Groups[1].Value;
            }
            if (имяВладельца.Length == 0)
            {
                // «Номер договора/лицевого счёта» кончает ряд — дальше другие данные
                var m = ВладелецРегекс().Match(Regex.Replace(текст, @"Номер (?:договора|лицевого сч[её]та).*$", string.Empty).TrimEnd());
                // The pattern takes the last two of the three tokens after "Владелец:", once the
                // text from the contract/account label onward has been stripped.
                if (m.Success) имяВладельца = m.Groups[1].Value;
            }
            var период = ПериодРегекс().Match(склейка);
            if (период.Success)
            {
                var начало = ПомощникВыписок.ДатаИзСтроки(период.Groups[1].Value);
                var конец  = ПомощникВыписок.ДатаИзСтроки(период.Groups[2].Value);
                // Headers repeat on every page; the period is widened to the earliest start and
                // the latest end found.
                if (с is null || (начало is not null && начало < с)) с = начало;
                if (по is null || (конец is not null && конец > по)) по = конец;
            }

            if (текст.StartsWith("Входящий остаток:"))     входящий  = СуммаВСтроке(текст, знаков);
            // Only the first closing balance is kept, while the credit and debit totals are summed
            // over every totals line.
            if (текст.StartsWith("Исходящий остаток:"))     { Закрыть(); исходящий = исходящий ?? СуммаВСтроке(текст, знаков); }
            else if (текст.StartsWith("Итого зачислений"))  { Закрыть(); зачислено = (зачислено ?? 0) + (СуммаВСтроке(текст, знаков) ?? 0); }
            else if (текст.StartsWith("Итого списаний"))    { Закрыть(); списано   = (списано   ?? 0) + (СуммаВСтроке(текст, знаков) ?? 0); }
            else if (текст.Contains("Назначение платежа"))
            {
                // по координатам: назначение всегда правее «операция»/«документа»
                var словоНазначения = строка.Слова.FirstOrDefault(сл => сл.Текст == "Назначение");
                // The header word's left edge minus 5 points gives the document/purpose boundary
                // for continuation lines.
                if (словоНазначения is not null) колонкаДокумента = словоНазначения.Лево - 5;
            }
            else if (РядРегекс().IsMatch(текст) && ПомощникВыписок.ДатаИзСтроки(строка.Слова[0].Текст) is { } ок)
            {
                Закрыть();
                var номерСуммы = -1;
                // The search starts at index 3 because words 0 to 2 are date, time and document;
                // the first "-" or "+" marks the amount.
                for (var i = 3; i < строка.Слова.Count; i++)
                    if (строка.Слова[i].Текст is "-" or "+") { номерСуммы = i; break; }
                if (номерСуммы < 0)
                {
                    // дальше по строке нечего читать — иначе следующая достанется чужому назначению
                    замечания.Add("Строка без суммы пропущена: «" + ПомощникВыписок.Кратко(текст) + "»");
                    // The row stays closed, so following continuation lines are not added to the
                    // previous row's purpose.
                    continue;
                }
                // For example a sign word at x = 400 makes the bound 395 unless an earlier row
                // gave a smaller one.
                колонкаНазначения = Math.Min(колонкаНазначения, строка.Слова[номерСуммы].Лево - 5);
                var кусок = new List<string>();
                // The amount is every word after the sign up to the currency mark, joined with
                // spaces, so "1 234.56" split into two words still parses.
                for (var i = номерСуммы + 1; i < строка.Слова.Count && строка.Слова[i].Текст != "₽"; i++)
                    кусок.Add(строка.Слова[i].Текст);
                // сумма может набраться из нескольких кусков
                var сумма = ПомощникВыписок.Деньги(string.Join(" ", кусок), знаков, дробьИзТрёхЦифр: false);
                if (сумма is null)
                {
                    замечания.Add("Сумма не разобралась — строка пропущена: «" + ПомощникВыписок.Кратко(текст) + "»");
                    continue;
                }
                текущая = new Строчка
                {
                    Дата = ок,
                    Время = строка.Слова[1].Текст,
                    Документ = строка.Слова[2].Текст,
                    Сумма = строка.Слова[номерСуммы].Текст == "-" ? -сумма.Value : сумма.Value,
                    Назначение = [.. строка.Слова.Skip(3).Take(номерСуммы - 3).Select(сл => сл.Текст)],
                };
            }
            else if (текущая is not null && !Служебная(текст))
                // номер документа и колонка «операция» держат слово правее своей колонки назначения
                foreach (var сл in строка.Слова)
                    if (сл.Лево < колонкаДокумента)   текущая.Документ += сл.Текст;
                    else if (сл.Лево < колонкаНазначения) текущая.Назначение.Add(сл.Текст);
        }
        Закрыть();

        // The card case applies only when no 20-digit account was found and the contract number
        // contains "-KK-" in either Latin or Cyrillic letters.
        var кредиткаПоНомеру = счёт.Length == 0 && КредиткаРегекс().IsMatch(договор);
        // The fingerprint takes the account before the fallback, so for card statements it is
        // built with an empty account.
        var отпечаток = счёт;
        if (счёт.Length == 0) счёт = договор;   // условного счёта нет — шапка кредитки не идёт в отпечатки
        // на кредитке остаток — это долг
        if (кредиткаПоНомеру) { входящий = -входящий; исходящий = -исходящий; }

        var операцииВыписки = операции.Select(о =>
        {
            var полныйТекст = Regex.Replace(string.Join(" ", о.Назначение), @"\s+", " ").Trim();
            // Seconds are dropped: "14:32:07" becomes "14:32"; shorter values pass unchanged.
            var время = о.Время.Length >= 5 ? о.Время[..5] : о.Время;
            var op = ПомощникВыписок.Отпечаток("Озон", отпечаток, о.Дата,
                $"{время}|{о.Документ}", о.Сумма, полныйТекст);
            var (назначение, точка) = Прибрать(полныйТекст);
            return new ОперацияВыписки(о.Дата, время, о.Сумма, назначение, счёт)
            {
                ПохожеНаПеревод = (полныйТекст.Contains("СБП") || полныйТекст.StartsWith("Погашение кредита по договору"))
                                  && имяВладельца.Length > 0
                                  && полныйТекст.Contains(имяВладельца),
                ТорговаяТочка = точка,
                Отпечаток = op,
                ПрежниеОтпечатки = счётИзСклейки
                    ? [ПомощникВыписок.Отпечаток("Озон", string.Empty, о.Дата, $"{время}|{о.Документ}", о.Сумма, полныйТекст)]
                    : [],
            };
        }).ToList();

        var сверки = new List<string>();
        // Both sums are positive numbers; debits are negated so they can be compared with the
        // statement's debit total.
        var суммаПоОперациям = операцииВыписки.Where(о => о.Сумма > 0).Sum(о => о.Сумма);
        var расходыПоОперациям = -операцииВыписки.Where(о => о.Сумма < 0).Sum(о => о.Сумма);
        Сверка(сверки, замечания, "Зачисления", суммаПоОперациям, зачислено, знаков);
        Сверка(сверки, замечания, "Списания",   расходыПоОперациям, списано, знаков);

        // The balance check runs only when both balances were read; in the card case both already
        // carry the minus sign.
        if (входящий is { } нач && исходящий is { } кон)
        {
            // Example: opening 1000, credits 500, debits 300 gives 1200, which must equal the
            // closing balance exactly.
            var получилось = нач + суммаПоОперациям - расходыПоОперациям;
            if (кредиткаПоНомеру)
                сверки.Add("Справка по кредитной карте: остаток в ней — долг, здесь он со знаком минус");
            сверки.Add(получилось == кон
                ? $"Остатки сходятся: {ПомощникВыписок.Показать(нач, знаков)} на начало, {ПомощникВыписок.Показать(кон, знаков)} на конец"
                : $"ОСТАТКИ НЕ СХОДЯТСЯ: по операциям выходит {ПомощникВыписок.Показать(получилось, знаков)}, в справке {ПомощникВыписок.Показать(кон, знаков)}");
            if (получилось != кон)
                замечания.Add("Итог по операциям не совпал со справкой — возможно, часть строк не разобралась.");
        }

        return new РазобраннаяВыписка(Банк, счёт, с, по, операцииВыписки, сверки, замечания)
        { ВходящийОстаток = входящий, ИсходящийОстаток = исходящий };
    }

    /// <summary>Назначение → чистое назначение и название торговой точки (для Загрузить).</summary>
    internal static (string Назначение, string ТорговаяТочка) Прибрать(string назначение)
    {
        // The tax note is removed with and without its trailing dot before the patterns, which are
        // anchored to the end of the text.
        var x = назначение.Replace(" Без НДС.", string.Empty).Replace(" Без НДС", string.Empty).Trim();

        // «Оплата по карте NNNN сумма NN.NN в <ТОРГОВАЯ ТОЧКА> дата …»
        var m = КартаРегекс().Match(Regex.Replace(Regex.Replace(x, @"(?<=\d)время", " время"), @"время(?=\d)", "время "));
        if (m.Success)
        {
            // The merchant part is split into words so a trailing city and a country code can be
            // separated off.
            var части = m.Groups["где"].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            // For ["ШОП","МОСКВА","RU"] the code is dropped, the city is "МОСКВА" and the name is
            // "ШОП"; a glued tail such as "MOSCOWRU" becomes "MOSCOW".
            if (части.Count > 1 && части[^1].Length == 2 && части[^1].All(char.IsUpper))
                части.RemoveAt(части.Count - 1);                       // код страны отдельным словом: «RU»
            // или приклеенный к концу названия заглавными буквами
            else if (части.Count > 1 && части[^1].Length > 4 && части[^1].EndsWith("RU")
                && части[^1].All(char.IsUpper))
                части[^1] = части[^1][..^2];
            // With a single word left there is no city and that word is the whole name.
            var город = части.Count > 1 ? части[^1] : string.Empty;
            var наименование = string.Join(" ", части.Count > 1 ? части.Take(части.Count - 1) : части);
            var что = m.Groups["что"].Value.StartsWith("Возврат") ? "Возврат по карте" : "Оплата по карте";
            return ($"{что} *{m.Groups["карта"].Value}: {наименование}" +
                    (город.Length > 0 ? ", " + город : string.Empty), наименование);
        }

        // покупка на Ozon: «…, заказ № NNNNNNNN-NNNN N.»
        var заказ = ЗаказРегекс().Match(x);
        if (заказ.Success)
        {
            // пробел в номере — от переноса строки
            var номер = заказ.Groups["номер"].Value.Replace(" ", string.Empty);
            var что = заказ.Groups["что"].Value.StartsWith("Возврат") ? "Ozon, возврат по заказу № " : "Ozon, заказ № ";
            return (что + номер, "Ozon");
        }
        // чаевые к заказу: «Чаевые по заказу № NNNNNNNN-NNNN от ДД.ММ.ГГГГ.»
        var чаевые = ЧаевыеРегекс().Match(x);
        if (чаевые.Success)
            return ("Чаевые по заказу Ozon № " + чаевые.Groups[1].Value, "Ozon");

        // погашение кредитной карты
        var погашение = ПогашениеРегекс().Match(x);
        if (погашение.Success)
            return ("Погашение кредитной карты, договор № " + погашение.Groups[1].Value.Replace(" ", string.Empty), string.Empty);

        // «Перевод … через СБП. Отправитель: …»
        var сбп = СбпРегекс().Match(x);
        if (сбп.Success)
            return ("Перевод через СБП, отправитель: " + сбп.Groups[1].Value.Trim(), string.Empty);

        // «Займ в Озон Кредит. Для заказа N …» / «… погашения займа …»
        if (x.Contains("Озон Кредит"))
        {
            var заказКредита = System.Text.RegularExpressions.Regex.Match(x, @"заказ N (\S+)");
            // Any text mentioning repayment is labelled a repayment; otherwise the order number is
            // added when "заказ N" is present.
            var займ = x.Contains("погашения") ? "Озон Кредит: погашение займа"
                                               : "Озон Кредит: займ" + (заказКредита.Success ? " на заказ № " + заказКредита.Groups[1].Value : string.Empty);
            return (займ, "Озон Кредит");
        }

        // прочее — текст как есть, без магазина
        return (x, string.Empty);
    }

    /// <summary>
    /// Adds a "matched" or "DID NOT MATCH" line for one total and a remark on mismatch; it adds
    /// nothing when the statement has no such total.
    /// </summary>
    private static void Сверка(List<string> сверки, List<string> замечания, string имя,
                               long поОперациям, long? изФайла, int знаков)
    {
        if (изФайла is not { } f) return;
        сверки.Add(f == поОперациям
            ? имя + " сошлись: " + ПомощникВыписок.Показать(f, знаков)
            : $"{имя.ToUpperInvariant()} НЕ СОШЛИСЬ: по операциям {ПомощникВыписок.Показать(поОперациям, знаков)}, в справке {ПомощникВыписок.Показать(f, знаков)}");
        if (f != поОперациям)
            замечания.Add(имя + " не совпали со справкой — возможно, часть строк не разобралась.");
    }

    private static long? СуммаВСтроке(string текст, int знаков)
    {
        // Captures a signed number with space-grouped digits and two decimals before the currency
        // mark, as in "1 234.56 ₽".
        var m = System.Text.RegularExpressions.Regex.Match(текст, @"(-?[\d\s]+\.\d{2}) ₽");
        return m.Success ? ПомощникВыписок.Деньги(m.Groups[1].Value, знаков, дробьИзТрёхЦифр: false) : null;
    }

    /// <summary>
    /// Header, footer and signature lines, plus bare page numbers of up to four digits, are kept
    /// out of an open row's purpose.
    /// </summary>
    private static bool Служебная(string текст) =>
        текст.Contains("ОЗОН Банк") || текст.Contains("Пресненск") || текст.Contains("ИНН/КПП") ||
        текст.Contains("Лицензия Банка") || текст.Contains("Справка о движении") ||
        текст.Contains("Владелец:") || текст.Contains("лицевого счёта") ||
        текст.Contains("Номер договора") || текст.Contains("формирования документа") ||
        текст.Contains("Период выписки") || текст.StartsWith("Валюта") ||
        текст.Contains("Сумма операции") || текст.Contains("Дата операции") ||
        текст.Contains("Российские рубли") || текст.Contains("С уважением") ||
        текст.Contains("Руководитель") || текст.Contains("клиентского сервиса") ||
        текст.Contains("Муниципальный Округ") || Regex.IsMatch(текст, @"^\d{1,4}$");

    /// <summary>
    /// A new operation row: date, time with seconds, then a non-space document token followed by a
    /// space.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4} \d{2}:\d{2}:\d{2} \S+ ")]
    private static partial System.Text.RegularExpressions.Regex РядРегекс();

    [System.Text.RegularExpressions.GeneratedRegex(@"Номер лицевого счёта: № (\d{20})")]
    private static partial System.Text.RegularExpressions.Regex СчётРегекс();

    [System.Text.RegularExpressions.GeneratedRegex(@"Номер договора: № (\S+)")]
    private static partial System.Text.RegularExpressions.Regex ДоговорРегекс();

    [System.Text.RegularExpressions.GeneratedRegex(@"-(?:KK|КК)-")]
    private static partial System.Text.RegularExpressions.Regex КредиткаРегекс();

    /// <summary>
    /// The lazy group stops at the first comma, so a contract number broken by spaces or hyphens is
    /// still captured whole.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^Погашение кредита по договору №\s?([\w\s-]+?),")]
    private static partial System.Text.RegularExpressions.Regex ПогашениеРегекс();

    /// <summary>
    /// Dates and times allow a space after separators, which appears where a line wrapped inside
    /// them.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^(?<что>Оплата|Возврат оплаты) ?товаров по (?:кредитной ?)?карте (?<карта>\d{4}) сумма [\d.]+ ?в (?<где>.+?) дата \d{4}-\s?\d{2}-\s?\d{2} время \d{2}:\d{2}(?::\s?(?:\d{2})?)?$")]
    private static partial System.Text.RegularExpressions.Regex КартаРегекс();

    /// <summary>
    /// The order number may hold one inner space from a wrap; Прибрать removes it.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^(?<что>Оплата товаров/услуг|Возврат оплаты за товары/услуги, купленные) на Платформе (?:Ozon|OZON), заказ № (?<номер>[\d-]+(?: [\d-]+)?)\.?$")]
    private static partial System.Text.RegularExpressions.Regex ЗаказРегекс();

    [System.Text.RegularExpressions.GeneratedRegex(@"^Чаевые по заказу № (\S+?) от \d{2}\.\d{2}\.\d{4}\.?$")]
    private static partial System.Text.RegularExpressions.Regex ЧаевыеРегекс();

    [System.Text.RegularExpressions.GeneratedRegex(@"^Перевод \S+(?: \S+)? через СБП\. Отправитель: (.+?)\.?$")]
    private static partial System.Text.RegularExpressions.Regex СбпРегекс();

    [System.Text.RegularExpressions.GeneratedRegex(@"Владелец: \S+ (\S+ \S+)$")]
    private static partial System.Text.RegularExpressions.Regex ВладелецРегекс();

    /// <summary>
    /// Any single character is accepted between the two dates.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"Период выписки: (\d{2}\.\d{2}\.\d{4}) . (\d{2}\.\d{2}\.\d{4})")]
    private static partial System.Text.RegularExpressions.Regex ПериодРегекс();

    /// <summary>
    /// A mutable row built up while lines are read: continuation lines extend Документ and
    /// Назначение until Закрыть adds it to the list.
    /// </summary>
    private sealed class Строчка
    {
        public DateOnly Дата;
        public string Время = string.Empty;
        public string Документ = string.Empty;
        public long Сумма;
        public List<string> Назначение = [];
    }
}
