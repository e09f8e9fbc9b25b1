/*
 * Reads a PSB contract statement from PDF text lines into operations, then checks the parsed sums
 * against the statement's own summary. Прочитать makes one pass over every line of every page and
 * keeps a small state. Header lines give the account and the period. The opening-balance line
 * switches to the summary section, and the "Транзакции Заблокировано" line switches to the blocked
 * section, whose rows are only counted. In any other line, a row match opens a new operation, and
 * the lines after it add its time and description until a service line or the next row closes it.
 * After the pass, the rows become ОперацияВыписки records, and their credit and debit sums are
 * compared with the declared totals and balances, which produces the reconciliation lines and
 * warnings.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок
{
    /// <summary>
    /// Выписка по Контракту ПСБ (PDF). Операция начинается строкой с датами и суммами,
    /// за ней идут строка со временем и строки продолжения описания.
    /// </summary>
    public sealed partial class ЧитательПсбPdf : IЧитательВыпискиPdf
    {
        /// <summary>
        /// Passed as the bank name of every РазобраннаяВыписка this reader returns.
        /// </summary>
        public string Банк => "ПСБ (PDF)";

        /// <summary>
        /// Both phrases must occur in the opening text; either one alone gives false.
        /// </summary>
        public bool Подходит(string начало) =>
            начало.Contains("Выписка по Контракту клиента") && начало.Contains("Банк ПСБ");

        /// <summary>
        /// Group 2, the second date, becomes the operation date, and group 6, the only amount
        /// allowed a minus, becomes its signed amount; groups 1, 4 and 5 only pin the layout. The
        /// lazy description stops at the first point where the three amounts can still fill the
        /// rest of the line, and amounts may contain spaces and a dot or comma before two decimals.
        /// </summary>
        [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4}) (\d{2}\.\d{2}\.\d{4}) (.+?) ([\d\s]+[.,]\d{2}) RUR ([\d\s]+[.,]\d{2}) (-?[\d\s]+[.,]\d{2})$")]
        private static partial Regex РядРегекс();
        /// <summary>
        /// Keeps hours and minutes and drops the seconds, so "14:05:33 Оплата" gives "14:05" and
        /// the tail "Оплата".
        /// </summary>
        [GeneratedRegex(@"^(\d{2}:\d{2}):\d{2}\s*(.*)$")]
        private static partial Regex ВремяРегекс();
        /// <summary>
        /// A date, a full time and a space at the start mark one blocked row, which is counted but
        /// never parsed.
        /// </summary>
        [GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4} \d{2}:\d{2}:\d{2} ")]
        private static partial Regex ЗаблокированныйРегекс();
        /// <summary>
        /// Searched in the joined description, so an MCC split across continuation lines is not
        /// found.
        /// </summary>
        [GeneratedRegex(@"MCC (\d{4})")]
        private static partial Regex МссРегекс();
        /// <summary>
        /// Twenty digits right after the label at the start of the line.
        /// </summary>
        [GeneratedRegex(@"^Номер счета (\d{20})")]
        private static partial Regex СчётРегекс();
        [GeneratedRegex(@"Период с (\d{2}\.\d{2}\.\d{4}) г\. по (\d{2}\.\d{2}\.\d{4}) г\.")]
        private static partial Regex ПериодРегекс();
        /// <summary>
        /// The opening balance may be negative and must be followed by RUR to match.
        /// </summary>
        [GeneratedRegex(@"Баланс на начало периода: (-?[\d\s]+[.,]\d{2}) RUR")]
        private static partial Regex БалансРегекс();
        /// <summary>
        /// Group 1 picks which declared total is set, and group 2 is its amount, which may be
        /// signed.
        /// </summary>
        [GeneratedRegex(@"^(Зачисления|Списания|Баланс на конец периода): (-?[\d\s]+[.,]\d{2}) RUR")]
        private static partial Regex ИтогРегекс();

        /// <summary>
        /// Mutable accumulator for one operation while its continuation lines are still arriving.
        /// </summary>
        private sealed class Строчка
        {
            public DateOnly Дата;
            /// <summary>
            /// Empty until a time line arrives; only the first time line after the row is taken.
            /// </summary>
            public string Время = string.Empty;
            public long Сумма;
            public List<string> Описание = new List<string>();
        }

        /// <summary>
        /// знаков goes unchanged into every ПомощникВыписок.Деньги and Показать call, so parsed
        /// amounts, declared totals and messages share one scale.
        /// </summary>
        public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
        {
            string счёт = string.Empty; DateOnly? начало = null, конец = null;
            // Assigned only after the loop. AddCheck captures it, so C# definite assignment
            // rejects any AddCheck call placed before that assignment.
            List<string> сверки;
            var замечания = new List<string>();
            var операции = new List<Строчка>();
            Строчка? текущая = null;
            // Moves the open operation, if any, into the list and clears it. It is called before
            // every section switch and new row, so no operation is lost or added twice, and a call
            // with nothing open does nothing.
            void FlushCurrent() { if (текущая != null) { операции.Add(текущая); } текущая = null; }

            // The summary flag is cleared only by the blocked header, and the blocked flag is
            // never cleared. Operation rows are therefore read only before the opening-balance
            // line, and every line after the blocked header is only counted.
            bool вЗаблокированных = false, вСводке = false;
            int заблокировано = 0;
            // A total stays null when its line is missing or its amount does not parse, and
            // AddCheck then skips that check.
            long? зачислено = null, списано = null, исходящий = null;
            long? входящий = null;

            // Runs only after the whole pass, so every operation gets the final account even when
            // the account line appears late. The fingerprint combines the "ПСБ" tag, the account,
            // the date, the hh:mm time, the amount and the joined description, so identical rows
            // give identical fingerprints.
            ОперацияВыписки ToOperation(Строчка о)
            {
                string описание = string.Join(" ", о.Описание).Trim();
                string время = о.Время.Length >= 5 ? о.Время.Substring(0, 5) : о.Время;
                var х = new ОперацияВыписки(о.Дата, время, о.Сумма, описание, счёт)
                {
                Мсс = МссРегекс().Match(описание) is { Success: true } гэ ? гэ.Groups[1].Value : string.Empty,
                ПохожеНаПеревод = описание.Contains("Зачисление PSBRETAIL") || описание.Contains("Перевод PSBRETAIL"),
                Отпечаток = ПомощникВыписок.Отпечаток("ПСБ", счёт, о.Дата, время, о.Сумма, описание),
                };
                return х;
            }

            // Does nothing for a null declared total. Otherwise it adds one reconciliation line,
            // plain when the totals match and upper-cased with both figures when they differ, and
            // on a mismatch it also adds a warning.
            void AddCheck(string что, long? заявлено, long поОперациям)
            {
                if (заявлено is not { } з) { return; }
                сверки.Add(з == поОперациям
                    ? что + " сошлись: " + ПомощникВыписок.Показать(з, знаков)
                    : $"{что.ToUpperInvariant()} НЕ СОШЛИСЬ: по операциям {ПомощникВыписок.Показать(поОперациям, знаков)}, в выписке {ПомощникВыписок.Показать(з, знаков)}");
                if (з != поОперациям) { замечания.Add(что + " не совпали с выпиской — возможно, часть строк не разобралась."); }
            }

            foreach (var страница in страницы)
            {
                foreach (var с in страница)
                {
                    string т = с.Текст;
                    // The first line matching the account pattern wins, and later matches are not
                    // even tried.
                    if (счёт.Length == 0)
                    {
                        var мс = СчётРегекс().Match(т);
                        if (мс is { Success: true }) { счёт = мс.Groups[1].Value; }
                    }
                    // Checked on every line, so if several lines carry a period, the last one
                    // wins.
                    var мп = ПериодРегекс().Match(т);
                    if (мп is { Success: true })
                    {
                        начало = ПомощникВыписок.ДатаИзСтроки(мп.Groups[1].Value);
                        конец = ПомощникВыписок.ДатаИзСтроки(мп.Groups[2].Value);
                    }

                    // Closes the open operation and enters the summary section; continue keeps
                    // this line from being read as a row.
                    if (т.StartsWith("Баланс на начало периода", StringComparison.Ordinal))
                    {
                        FlushCurrent();
                        вСводке = true;
                        var м = БалансРегекс().Match(т);
                        if (м is { Success: true }) { входящий = ПомощникВыписок.Деньги(м.Groups[1].Value, знаков); }
                        continue;
                    }
                    // Closes the open operation and switches from the summary to the blocked
                    // section for the rest of the document.
                    if (т.StartsWith("Транзакции Заблокировано", StringComparison.Ordinal))
                    {
                        FlushCurrent();
                        вЗаблокированных = true;
                        вСводке = false;
                        continue;
                    }
                    // In the summary only total lines count; every other line is dropped. Debits
                    // are stored as an absolute value, so "Списания: -1 500,00 RUR" and "Списания:
                    // 1 500,00 RUR" give the same positive total for comparison with the positive
                    // debit sum.
                    if (вСводке)
                    {
                        var мс = ИтогРегекс().Match(т);
                        if (мс is { Success: true } && ПомощникВыписок.Деньги(мс.Groups[2].Value, знаков) is { } сумма)
                        {
                            switch (мс.Groups[1].Value)
                            {
                                case "Зачисления": зачислено = сумма; break;
                                case "Списания": списано = Math.Abs(сумма); break;
                                case "Баланс на конец периода": исходящий = сумма; break;
                            }
                        }
                        continue;
                    }
                    if (вЗаблокированных)
                    {
                        // Lines in this section that do not start like a blocked row, such as
                        // wrapped descriptions, are skipped without being counted.
                        if (ЗаблокированныйРегекс().IsMatch(т))
                        {
                            заблокировано++;   // ещё не проведены банком — вернутся в следующей выписке
                        }
                        continue;
                    }
                    // A row must have both a parseable second date and a parseable signed amount.
                    // A line failing either test falls through to the continuation handling below.
                    var мо = РядРегекс().Match(т);
                    if (мо.Success && ПомощникВыписок.ДатаИзСтроки(мо.Groups[2].Value) is { } дата
                        && ПомощникВыписок.Деньги(мо.Groups[6].Value, знаков) is { } суммаОпер)
                    {
                        FlushCurrent();
                        текущая = new Строчка { Дата = дата, Сумма = суммаОпер };
                        текущая.Описание.Add(мо.Groups[3].Value.Trim());
                        continue;
                    }
                    // Lines that arrive while no operation is open, such as the page header, are
                    // dropped. A time line fills the time once, and its tail joins the
                    // description. Any other line joins the description unless Служебная marks it
                    // as page furniture, which closes the operation so that footers and the next
                    // page's headings cannot leak in.
                    if (текущая != null)
                    {
                        var вр = ВремяРегекс().Match(т);
                        if (вр.Success && текущая.Время.Length == 0)
                        {
                            текущая.Время = вр.Groups[1].Value;
                            string хвост = вр.Groups[2].Value.Trim();
                            if (хвост.Length > 0) { текущая.Описание.Add(хвост); }
                        }
                        else if (!Служебная(т)) { текущая.Описание.Add(т.Trim()); }
                        else { FlushCurrent(); }
                    }
                }
            }
            // Closes the last operation, which no following row or section switch would otherwise
            // close.
            FlushCurrent();

            var операции2 = операции.Select(ToOperation).ToList();

            сверки = new List<string>();
            // Credits are the sum of the positive amounts, and debits are the negated sum of the
            // negative ones. Amounts of +1000, -300 and -200 give 1000 and 500.
            long итогЗачислений = операции2.Where(о => о.Сумма > 0).Sum(о => о.Сумма);
            long итогСписаний = -операции2.Where(о => о.Сумма < 0).Sum(о => о.Сумма);

            // When none of the three declared totals was found, only the operation count and a
            // hint are reported; the opening balance alone triggers no check.
            if (зачислено == null && списано == null && исходящий == null)
            {
                сверки.Add($"Разобрано операций: {операции2.Count}. Контрольных итогов в этой PDF-выписке нет — " +
                    "если есть выбор, CSV из того же кабинета надёжнее.");
            }
            else
            {
                сверки.Add($"Разобрано операций: {операции2.Count}.");
                AddCheck("", зачислено, итогЗачислений);
                AddCheck("", списано, итогСписаний);
                // The balance check needs both balances. An opening balance of 10000 with credits
                // of 1000 and debits of 500 expects 10500; a statement showing 10400 gives the
                // mismatch line and a warning.
                if (входящий is { } вх && исходящий is { } исх)
                {
                    long ожидался = вх + итогЗачислений - итогСписаний;
                    сверки.Add(ожидался == исх
                        ? $"Остатки сходятся: {ПомощникВыписок.Показать(вх, знаков)} на начало, {ПомощникВыписок.Показать(исх, знаков)} на конец"
                        : "ОСТАТКИ НЕ СХОДЯТСЯ: по операциям выходит " + ПомощникВыписок.Показать(ожидался, знаков) + ", в выписке " + ПомощникВыписок.Показать(исх, знаков));
                    if (ожидался != исх) { замечания.Add("Итог по операциям не совпал с балансом на конец — возможно, часть строк не разобралась."); }
                }
            }
            // Blocked rows are never turned into operations; this note is the only trace of them.
            if (заблокировано > 0)
            {
                замечания.Add($"Заблокированных (ещё не проведённых банком) операций пропущено: {заблокировано} — " +
                    "они придут в следующей выписке.");
            }

            // The period comes only from the header and stays null when no period line matched.
            return new РазобраннаяВыписка(Банк, счёт, начало, конец, операции2, сверки, замечания) { ВходящийОстаток = входящий, ИсходящийОстаток = исходящий };
        }

        /// <summary>
        /// Marks page furniture: table headings, bank and branch headers, contact lines and page
        /// counters such as "2 из 5". A true result closes the open operation instead of extending
        /// its description.
        /// </summary>
        private static bool Служебная(string текст) =>
               текст.StartsWith("Транзакции ") || текст.StartsWith("Дата Время") || текст.StartsWith("проведения ")
            || текст.StartsWith("по счету ") || текст == "Комиссия" || текст == "RUR"
            || текст.Contains("Банк ПСБ") || текст.Contains("Выписка по Контракту") || текст.Contains("Номер контракта")
            || текст.StartsWith("Карта ") || текст.Contains("Отделение Банка") || текст.Contains("Основная валюта")
            || текст.Contains("Московского филиала") || текст.Contains("Дополнительный офис") || текст.Contains("Контакт-Центр")
            || текст.Contains("московский номер") || текст.Contains("psbank.ru") || текст.Contains("Вице-президент")
            || Regex.IsMatch(текст, @"^\d+ из \d+$");
    }
}
