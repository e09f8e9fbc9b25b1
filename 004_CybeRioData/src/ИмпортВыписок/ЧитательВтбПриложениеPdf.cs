/*
 * Turns the text layer of a bank's account-statement PDF into a parsed statement with a list of
 * operations. Each page arrives as a list of lines of positioned words. The header is read first
 * for the account, currency, period, balances and holder name, until the "Операции по счёту"
 * marker switches parsing to the table. Table lines are collected across all pages, and dated rows
 * become drafts. Undated rows are attached to a neighbouring draft on the same page. The drafts
 * are then built into operations and checked against the bank's totals, leaving out operations the
 * bank processed after the period end.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using CybeRio.Core;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Выписка по счёту из приложения/личного кабинета ВТБ — PDF, текстовый слой.
/// </summary>
/// <remarks>
/// Колонки таблицы операций ищутся по левому краю слов; шапка таблицы уточняет
/// границы колонок. Строки без даты дописываются к ближайшей операции на той же
/// странице. Всё после приписки «Спасибо, что Вы с нами!» или «Всегда Ваш…»
/// не разбирается.
/// </remarks>
public sealed partial class ЧитательВтбПриложениеPdf : IЧитательВыпискиPdf
{
    /// <summary>Строка таблицы операций с номером страницы и высотой на ней.</summary>
    private sealed record Линия(int Страница, double Y, СтрокаPdf Строка);

    /// <summary>
    /// Mutable operation being assembled; text fragments carry a sort key so that rows attached out
    /// of order are still joined top to bottom.
    /// </summary>
    private sealed class Черновик
    {
        public DateOnly Дата;
        /// <summary>
        /// Processing date from the row's second word, or null; a date after the period end
        /// excludes the operation from the reconciliation.
        /// </summary>
        public DateOnly? Обработка;
        /// <summary>
        /// Income plus expense column values as returned by ПомощникВыписок.Деньги; never zero,
        /// because zero-sum rows are skipped.
        /// </summary>
        public long Сумма;
        public string ВалютаОперации = string.Empty;
        public readonly List<(double Верх, string Текст)> Описание = new();
        public readonly List<(double Верх, string Текст)> Имя = new();
    }

    /// <inheritdoc />
    public string Банк => "ВТБ, счёт из приложения (PDF)";

    /// <inheritdoc />
    public bool Подходит(string начало) => ОперацииПоСчёту().IsMatch(начало)
        && начало.Contains("Период выписки", StringComparison.Ordinal)
        && начало.Contains("Наименование", StringComparison.Ordinal)
        && начало.Contains("Дата обработки", StringComparison.Ordinal);

    /// <inheritdoc />
    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        // своё is taken as the holder's name and later compared with each counterparty name to
        // flag transfers between the holder's own accounts.
        string счёт = string.Empty, валюта = string.Empty, своё = string.Empty;
        DateOnly? начало = null, конец = null;
        long? начальный = null, входящие = null, исходящие = null, конечный = null;

        // Границы колонок по умолчанию; шапка таблицы их уточняет.
        double гПрихода = 260, гРасхода = 341, гОписания = 383, гИмени = 504;
        // Stays false until the line matching ОперацииПоСчёту is seen; until then every line is
        // treated as header.
        var опись = false;
        // Once set, every remaining line on every page is ignored.
        var концеВыписки = false;
        var замечания = new List<string>();

        // Строки таблицы операций со всех страниц.
        var линии = new List<Линия>();

        // The column boundaries are read when this runs, which is after all pages have been
        // scanned, so the last table header seen anywhere applies to every page. A row counts as
        // dated when its first word is a whole dd.MM.yyyy date starting left of half the income
        // boundary, for example left of 130 with the default 260.
        bool СтрокаСДатой(СтрокаPdf строка) =>
            строка.Слова.Count > 0
            && строка.Слова[0].Лево < гПрихода / 2
            && ДатаЦеликом().IsMatch(строка.Слова[0].Текст);

        void ДобавитьТекст(Черновик ч, Линия л)
        {
            var описание = л.Строка.Слова.Where(сл => сл.Лево >= гОписания && сл.Лево < гИмени).Select(сл => сл.Текст).ToList();
            var имя = л.Строка.Слова.Where(сл => сл.Лево >= гИмени).Select(сл => сл.Текст).ToList();
            // Sort key that puts earlier pages first when ordered descending, and higher Y first
            // within a page, as long as Y stays under 10000. For example, page 0 at Y 100 gives
            // 100, and page 1 at Y 700 gives -9300.
            var верх = -л.Страница * 10000 + л.Y;
            if (описание.Count > 0) ч.Описание.Add((верх, string.Join(" ", описание)));
            if (имя.Count > 0) ч.Имя.Add((верх, string.Join(" ", имя)));
        }

        for (var номерСтраницы = 0; номерСтраницы < страницы.Count; номерСтраницы++)
        {
            foreach (var строка in страницы[номерСтраницы])
            {
                var текст = ПомощникВыписок.Сжать(строка.Текст);
                if (текст.Length == 0 || концеВыписки) continue;

                if (!опись)
                {
                    // Only the first letters/hyphen/space-only line on page 0 before the table is
                    // taken; later matches are ignored because своё is already non-empty.
                    if (своё.Length == 0 && номерСтраницы == 0 && ТолькоСлова().IsMatch(текст))
                        своё = текст;

                    if (счёт.Length == 0)
                    {
                        // Account is 20 digits followed by a three-letter code in parentheses;
                        // only the first match is kept.
                        var счётИВалюта = СчётРегекс().Match(текст);
                        if (счётИВалюта.Success)
                        {
                            счёт = счётИВалюта.Groups[1].Value;
                            валюта = счётИВалюта.Groups[2].Value;
                        }
                    }

                    // Unlike the account, a later period match before the table overwrites an
                    // earlier one.
                    var период = ПериодРегекс().Match(текст);
                    if (период.Success)
                    {
                        начало = ПомощникВыписок.ДатаИзСтроки(период.Groups[1].Value);
                        конец = ПомощникВыписок.ДатаИзСтроки(период.Groups[2].Value);
                    }

                    // The opening balance and incoming total must appear together on one
                    // compressed line for either to be captured.
                    var вход = НачалоРегекс().Match(текст);
                    if (вход.Success)
                    {
                        начальный = ПомощникВыписок.Деньги(вход.Groups[1].Value, знаков, false);
                        входящие = ПомощникВыписок.Деньги(вход.Groups[2].Value, знаков, false);
                    }

                    var выход = КонецРегекс().Match(текст);
                    if (выход.Success)
                    {
                        конечный = ПомощникВыписок.Деньги(выход.Groups[1].Value, знаков, false);
                        исходящие = ПомощникВыписок.Деньги(выход.Groups[2].Value, знаков, false);
                    }

                    // The marker line itself is not added to the table lines.
                    if (ОперацииПоСчёту().IsMatch(текст)) опись = true;
                    continue;
                }

                // Хвост выписки после приписки банка не разбираем.
                if (текст.StartsWith("Спасибо, что Вы с нами", StringComparison.Ordinal)
                    || текст.StartsWith("Всегда Ваш", StringComparison.Ordinal))
                {
                    концеВыписки = true;
                    continue;
                }

                // Шапка таблицы задаёт левые границы колонок.
                var шапка = false;
                // Header words move the boundaries a fixed distance left of the word's left edge.
                // Because amounts are matched by their right edge, this puts right-aligned numbers
                // under the heading into the column.
                foreach (var слово in строка.Слова)
                {
                    switch (слово.Текст)
                    {
                        case "Приход":
                            гПрихода = слово.Лево - 20;
                            шапка = true;
                            break;
                        case "Расход":
                            гРасхода = слово.Лево - 20;
                            шапка = true;
                            break;
                        case "Описание":
                            гОписания = слово.Лево - 25;
                            шапка = true;
                            break;
                        case "Наименование":
                            гИмени = слово.Лево - 5;
                            шапка = true;
                            break;
                    }
                }

                // Table headers, lines starting with header words, and bare 1–3 digit lines (page
                // numbers) never reach the row list.
                if (шапка || ШапкаТаблицы().IsMatch(текст) || НомерСтраницы().IsMatch(текст)) continue;
                линии.Add(new Линия(номерСтраницы, строка.Y, строка));
            }
        }

        var черновики = new List<Черновик>();
        // Index into линии → draft built from that line; used to tell dated lines apart and to
        // find neighbours in the second pass.
        var черновикЛинии = new Dictionary<int, Черновик>();
        for (var позиция = 0; позиция < линии.Count; позиция++)
        {
            var строка = линии[позиция].Строка;
            if (!СтрокаСДатой(строка)) continue;

            var дата = ПомощникВыписок.ДатаИзСтроки(строка.Слова[0].Текст);
            if (!дата.HasValue) continue;

            // A missing column counts as 0 and the two are added, so an expense has to carry its
            // sign in its own text. A row with no amount, or with amounts cancelling to zero, is
            // dropped with a remark.
            var приход = Сумма(строка, гПрихода, гРасхода, знаков) ?? 0;
            var расход = Сумма(строка, гРасхода, гОписания, знаков) ?? 0;
            var сумма = приход + расход;
            if (сумма == 0)
            {
                замечания.Add($"Строка {дата.Value:dd.MM.yyyy} без суммы — пропущена.");
                continue;
            }

            var черновик = new Черновик
            {
                Дата = дата.Value,
                Обработка = строка.Слова.Count > 1 && строка.Слова[1].Лево < гПрихода && ДатаЦеликом().IsMatch(строка.Слова[1].Текст)
                    ? ПомощникВыписок.ДатаИзСтроки(строка.Слова[1].Текст) : null,
                Сумма = сумма,
                ВалютаОперации = ВалютаОперации(строка, гПрихода, валюта, знаков),
            };
            черновики.Add(черновик);
            черновикЛинии[позиция] = черновик;
            // The dated row's own description and name text goes in before any attached
            // continuation lines.
            ДобавитьТекст(черновик, линии[позиция]);
        }

        // Строки без даты дописываются к соседней операции на той же странице;
        // между двумя операциями их делит самый большой промежуток по высоте.
        var сДатой = черновикЛинии.Keys.OrderBy(к => к).ToList();
        // Second pass: every undated table line is attached to an operation.
        for (var позиция = 0; позиция < линии.Count; позиция++)
        {
            if (черновикЛинии.ContainsKey(позиция)) continue;

            // Nearest dated line above and below on the same page, or -1; continuation text never
            // crosses a page break.
            var выше = сДатой.LastOrDefault(к => к < позиция && линии[к].Страница == линии[позиция].Страница, -1);
            var ниже = сДатой.FirstOrDefault(к => к > позиция && линии[к].Страница == линии[позиция].Страница, -1);
            Черновик? куда;
            // Text on a page with no dated row is discarded.
            if (выше < 0 && ниже < 0) куда = null;
            else if (выше < 0) куда = черновикЛинии[ниже];
            else if (ниже < 0) куда = черновикЛинии[выше];
            else
            {
                var зазор = -1d;
                var граница = выше;
                for (var к = выше; к < ниже; к++)
                {
                    var шаг = линии[к].Y - линии[к + 1].Y;
                    if (шаг > зазор)
                    {
                        зазор = шаг;
                        граница = к;
                    }
                }
                куда = позиция <= граница ? черновикЛинии[выше] : черновикЛинии[ниже];
            }

            if (куда is not null) ДобавитьТекст(куда, линии[позиция]);
        }

        // Both sides are upper-cased so the name comparison ignores case.
        своё = своё.ToUpperInvariant();
        var операции = черновики.Select(ч =>
        {
            // Descending key order gives page order, then top to bottom within a page.
            var описание = ПомощникВыписок.Сжать(string.Join(" ", ч.Описание.OrderByDescending(к => к.Верх).Select(к => к.Текст)));
            var имя = ПомощникВыписок.Сжать(string.Join(" ", ч.Имя.OrderByDescending(к => к.Верх).Select(к => к.Текст)));
            var полное = имя.Length > 0 ? описание + " — " + имя : описание;
            // A transfer is flagged when the description mentions a transfer from an account, or
            // when the counterparty equals the holder's name; && binds tighter than ||.
            return new ОперацияВыписки(ч.Дата, string.Empty, ч.Сумма, полное, счёт)
            {
                ВалютаОперации = ч.ВалютаОперации,

                // Между своими счетами через ВТБ.
                ПохожеНаПеревод =
                    описание.Contains("Перечисление средств", StringComparison.Ordinal)
                    && описание.Contains("со счета", StringComparison.Ordinal)
                    || своё.Length > 0 && имя.ToUpperInvariant() == своё,
                Отпечаток = ПомощникВыписок.Отпечаток(Банк, счёт, ч.Дата, string.Empty, ч.Сумма, полное),
            };
        }).ToList();

        // Операции, которые банк обработал после конца выписки, в его итогах не учтены:
        // сверяем без них.
        var учтённые = черновики
            .Select((ч, i) => (ч, о: операции[i]))
            .Where(п => конец is not { } по || п.ч.Обработка is not { } обработка || обработка <= по)
            .Select(п => п.о)
            .ToList();
        // сверки collects notes on what matched or was explained, and замечания collects
        // mismatches and skipped rows.
        var сверки = new List<string>();
        // Walks the same operations that were filtered out of учтённые and explains each
        // exclusion.
        foreach (var (ч, о) in черновики.Zip(операции).Where(п => конец is { } по && п.First.Обработка is { } обработка && обработка > по))
        {
            сверки.Add($"{о.Дата:dd.MM.yyyy} на {ПомощникВыписок.Показать(Math.Abs(о.Сумма), знаков)} банк обработал {ч.Обработка:dd.MM.yyyy}, после конца выписки: в итогах банка её нет, сверено без неё.");
        }

        // Incoming is compared with the positive counted amounts, and expenses by absolute value
        // on both sides, so the sign of the bank's figure does not matter.
        Сверить(сверки, замечания, "Поступления", входящие, учтённые.Where(о => о.Сумма > 0).Sum(о => о.Сумма), знаков);
        Сверить(сверки, замечания, "Расходные операции", исходящие is { } и1 ? Math.Abs(и1) : null, учтённые.Where(о => о.Сумма < 0).Sum(о => -о.Сумма), знаков);

        // Checks opening balance + counted amounts == closing balance, and only when both balances
        // were found.
        if (начальный is { } было && конечный is { } стало)
        {
            var сошлось = было + учтённые.Sum(о => о.Сумма);
            if (сошлось == стало) сверки.Add("Остаток сошёлся: " + ПомощникВыписок.Показать(стало, знаков));
            else замечания.Add($"Баланс на конец периода {ПомощникВыписок.Показать(стало, знаков)}, по разобранному {ПомощникВыписок.Показать(сошлось, знаков)}.");
        }

        // Net amount of the operations processed after the period end. Adding it to the bank's
        // closing balance makes that balance agree with all returned operations: a bank closing of
        // 1000 with an excluded -200 is reported as 800.
        var внеПериода = операции.Sum(о => о.Сумма) - учтённые.Sum(о => о.Сумма);
        return new РазобраннаяВыписка(Банк, счёт, начало, конец, операции, сверки, замечания)
        {
            ВходящийОстаток = начальный,
            ИсходящийОстаток = конечный is { } итог ? итог + внеПериода : null,
        };
    }

    /// <summary>
    /// Records nothing when the bank figure was not found in the header.
    /// </summary>
    private static void Сверить(List<string> сверки, List<string> замечания, string имя, long? банк, long наше, int знаков)
    {
        if (банк is not { } b) return;
        if (b == наше) сверки.Add(имя + " сошлись: " + ПомощникВыписок.Показать(наше, знаков));
        else замечания.Add($"{имя} у банка {ПомощникВыписок.Показать(b, знаков)}, разобрано {ПомощникВыписок.Показать(наше, знаков)}.");
    }

    /// <summary>Сумма в колонке между левой и правой границей по правому краю числа: приход или расход.</summary>
    private static long? Сумма(СтрокаPdf строка, double слева, double справа, int знаков)
    {
        // Takes the first number whose right edge lies in (слева, справа]; with the defaults,
        // income is a number ending within (260, 341].
        var слово = строка.Слова.FirstOrDefault(сл => сл.Право > слева && сл.Право <= справа && Число().IsMatch(сл.Текст));
        return слово is null ? null : ПомощникВыписок.Деньги(слово.Текст, знаков, false);
    }

    /// <summary>
    /// Сумма в валюте операции левее колонки прихода, если за ней стоит код валюты,
    /// отличный от валюты счёта.
    /// </summary>
    private static string ВалютаОперации(СтрокаPdf строка, double гПрихода, string валютаСчёта, int знаков)
    {
        // Only words left of the income boundary are searched. The first number there must be
        // followed later by a three-letter code that differs from the account currency; otherwise
        // the result is empty.
        var текст = строка.Слова.Where(сл => сл.Лево < гПрихода).ToList();
        var число = текст.FirstOrDefault(сл => Число().IsMatch(сл.Текст));
        if (число is null) return string.Empty;

        var код = текст.SkipWhile(сл => сл != число).Skip(1).FirstOrDefault(сл => Валюта().IsMatch(сл.Текст));
        if (код is null || код.Текст == валютаСчёта) return string.Empty;

        return ПомощникВыписок.Деньги(число.Текст, знаков, false) is { } сумма
            ? ПомощникВыписок.Показать(Math.Abs(сумма), знаков) + " " + код.Текст
            : string.Empty;
    }

    /// <summary>
    /// Accepts both е and ё spellings.
    /// </summary>
    [GeneratedRegex("Операции по сч[её]ту")]
    private static partial Regex ОперацииПоСчёту();

    [GeneratedRegex(@"\b(\d{20})\b\s*\((\w{3})\)")]
    private static partial Regex СчётРегекс();

    [GeneratedRegex(@"Период\s+выписки\s+(\d{2}\.\d{2}\.\d{4})\s*-\s*(\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex ПериодРегекс();

    [GeneratedRegex(@"Баланс\s+на\s+начало\s+периода\s+([-\d,.]+)\s+\w{3}\s+Поступления\s+([-\d,.]+)")]
    private static partial Regex НачалоРегекс();

    [GeneratedRegex(@"Баланс\s+на\s+конец\s+периода\s+([-\d,.]+)\s+\w{3}\s+Расходные\s+операции\s+([-\d,.]+)")]
    private static partial Regex КонецРегекс();

    [GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4}$")]
    private static partial Regex ДатаЦеликом();

    /// <summary>
    /// Optional minus, digits with comma grouping, then a dot or comma and exactly two decimals,
    /// for example 1,234.56 or -15,00.
    /// </summary>
    [GeneratedRegex(@"^-?[\d,]+[.,]\d{2}$")]
    private static partial Regex Число();

    [GeneratedRegex(@"^[A-Z]{3}$")]
    private static partial Regex Валюта();

    [GeneratedRegex(@"^[\p{L}\- ]+$")]
    private static partial Regex ТолькоСлова();

    [GeneratedRegex(@"^(Дата|Сумма|операции|Описание|Приход|Информация)\b")]
    private static partial Regex ШапкаТаблицы();

    /// <summary>
    /// A bare number of up to three digits is taken as a page number and dropped.
    /// </summary>
    [GeneratedRegex(@"^\d{1,3}$")]
    private static partial Regex НомерСтраницы();
}
