/*
 * Turns the text lines of a Sovcombank PDF statement into statement operations plus reconciliation
 * notes. Each page is scanned line by line: a header line sets the account and period, an «Итого»
 * line sets the declared debit and credit, and a row line becomes a posting with its opening
 * balance, debit and credit. Any other non-service line is attached as purpose text to the posting
 * on the same page that is nearest by Y. Postings then become operations with amount credit minus
 * debit, and the sums and the chain of balances are checked against the file.
 */
using System.Text.RegularExpressions;
using CybeRio.Core;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Халва — Совкомбанк. В выписке вперемешку траты и внутренняя кухня банка. Суммы проводок
/// сверяются со строкой «Итого», а остатки — по цепочке от проводки к проводке.
/// </summary>
public sealed partial class ЧитательСовкомPdf : IЧитательВыпискиPdf
{
    public string Банк => "Совкомбанк (PDF)";

    public bool Подходит(string начало)
        => начало.Contains("СОВКОМБАНК") && начало.Contains("Выписка по счету");

    /// <summary>
    /// One row of the table. Y places it on the page, and each purpose fragment keeps its own Y so
    /// that fragments can be put in order later.
    /// </summary>
    private sealed class Проводка
    {
        public double Y;
        public DateOnly Дата;
        public long Входящий;
        public long Дебет;
        public long Кредит;
        public List<(string Текст, double Y)> Назначение { get; } = [];
    }

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        var счёт = string.Empty;
        DateOnly? начало = null, конец = null;
        long? объявленоДебет = null, объявленоКредит = null;
        var сверки = new List<string>();
        var замечания = new List<string>();
        var проводки = new List<Проводка>();

        foreach (var страница in страницы)
        {
            // Loose lines are held until the whole page is read, so a line above a row can still
            // find that row.
            var отделённые = new List<СтрокаPdf>();
            var этойСтраницы = new List<Проводка>();

            foreach (var строка in страница)
            {
                var текст = строка.Текст;

                var шапка = ШапкаРегекс().Match(текст);
                if (шапка.Success)
                {
                    счёт = шапка.Groups[1].Value;
                    начало = ПомощникВыписок.ДатаИзСтроки(шапка.Groups[2].Value);
                    конец = ПомощникВыписок.ДатаИзСтроки(шапка.Groups[3].Value);
                    continue;
                }

                var итог = ИтогоРегекс().Match(текст);
                if (итог.Success)
                {
                    объявленоДебет = ПомощникВыписок.Деньги(итог.Groups[1].Value, знаков);
                    объявленоКредит = ПомощникВыписок.Деньги(итог.Groups[2].Value, знаков);
                    continue;
                }

                var ряд = РядРегекс().Match(текст);
                if (ряд.Success)
                {
                    // If the date or any of the three amounts does not parse, the line is not a
                    // posting and falls through to become purpose text.
                    if (ПомощникВыписок.ДатаИзСтроки(ряд.Groups[1].Value) is { } дата
                        && ПомощникВыписок.Деньги(ряд.Groups[3].Value, знаков) is { } входящий
                        && ПомощникВыписок.Деньги(ряд.Groups[4].Value, знаков) is { } дебет
                        && ПомощникВыписок.Деньги(ряд.Groups[5].Value, знаков) is { } кредит)
                    {
                        // The first purpose fragment is the rest of the row line, group 6, at the
                        // row's own Y.
                        этойСтраницы.Add(new Проводка
                        {
                            Y = строка.Y,
                            Дата = дата,
                            Входящий = входящий,
                            Дебет = дебет,
                            Кредит = кредит,
                            Назначение = { (ряд.Groups[6].Value.Trim(), строка.Y) },
                        });
                        continue;
                    }
                }

                if (!Служебная(текст))
                    отделённые.Add(строка);
            }

            foreach (var строка in отделённые)
            {
                // Matching is by absolute Y distance within this page only. OrderBy is stable, so
                // a tie goes to the earlier posting, and on a page with no postings the line is
                // dropped.
                var ближайшая = этойСтраницы
                    .OrderBy(п => Math.Abs(п.Y - строка.Y))
                    .FirstOrDefault();
                ближайшая?.Назначение.Add((строка.Текст, строка.Y));
            }

            проводки.AddRange(этойСтраницы);
        }

        var операции = проводки
            .Select(п =>
            {
                // Fragments are joined in descending Y order, then runs of whitespace are
                // collapsed to one space.
                var назначение = string.Join(" ",
                    п.Назначение.OrderByDescending(ч => ч.Y).Select(ч => ч.Item1));
                назначение = Regex.Replace(назначение, @"\s+", " ").Trim();

                // For example, Дебет 150000 and Кредит 0 give -150000, an outflow.
                var суммаВ = п.Кредит - п.Дебет;
                // Only HH:MM is kept, so "14:05:33" in the purpose gives "14:05".
                var время = ВремяРегекс().Match(назначение) is { Success: true } м
                    ? м.Groups[1].Value
                    : string.Empty;
                // The opening balance goes into the fingerprint, so two same-day postings with
                // equal amount and text still differ.
                return new ОперацияВыписки(п.Дата, время, суммаВ, назначение, счёт)
                {
                    Отпечаток = ПомощникВыписок.Отпечаток("Совком", счёт, п.Дата,
                        время + "|" + п.Входящий.ToString(), суммаВ, назначение),
                };
            })
            .Where(о => о.Сумма != 0)
            .ToList();

        // The totals cover every posting, including zero-amount ones that were left out of the
        // operations.
        var всегоДебет = проводки.Sum(п => п.Дебет);
        var всегоКредит = проводки.Sum(п => п.Кредит);
        Сверка(сверки, замечания, "Итого по расходу", всегоДебет, объявленоДебет, знаков);
        Сверка(сверки, замечания, "Итого по приходу", всегоКредит, объявленоКредит, знаков);

        // Проводки идут одна за другой, и каждая следующая начинается с остатка предыдущей.
        // Порванная цепочка — верный знак, что какая-то строка не разобралась.
        var порвались = 0;
        for (var і = 0; і + 1 < проводки.Count; і++)
        {
            var п = проводки[і];
            // For example, Входящий 1000, Дебет 300, Кредит 0 require the next posting to open at
            // 700. Postings from all pages are compared in file order.
            if (п.Входящий - п.Дебет + п.Кредит != проводки[і + 1].Входящий)
                порвались++;
        }

        сверки.Add(порвались == 0
            ? $"Цепочка остатков непрерывна по всем {проводки.Count} проводкам"
            : $"ЦЕПОЧКА ОСТАТКОВ РВЁТСЯ в {порвались} местах — часть проводок не разобралась.");
        if (порвались > 0)
            замечания.Add("Цепочка остатков рвётся — возможно, часть строк не разобралась.");

        замечания.Add("В выписке «Халвы» вперемешку и траты, и внутренняя кухня банка: выдача "
                      + "кредита, комиссии, погашения. Просмотрите строки и снимите галочки с того, "
                      + "что не нужно в учёте.");

        // The closing balance is given only when the chain is unbroken, and both balances are null
        // when there are no postings.
        return new РазобраннаяВыписка(Банк, счёт, начало, конец, операции, сверки, замечания)
        {
            ВходящийОстаток = проводки.Count > 0 ? проводки[0].Входящий : (long?)null,
            ИсходящийОстаток = проводки.Count > 0 && порвались == 0
                ? (long?)(проводки[^1].Входящий - проводки[^1].Дебет + проводки[^1].Кредит)
                : null,
        };
    }

    /// <summary>
    /// Does nothing when the file had no totals line. A mismatch adds both a loud reconciliation
    /// line and a remark.
    /// </summary>
    private static void Сверка(List<string> сверки, List<string> замечания, string имя,
        long поОперациям, long? изФайла, int знаков)
    {
        if (изФайла is not { } вФайле)
            return;

        сверки.Add(вФайле == поОперациям
            ? имя + " сошлось: " + Деньги.Показать(вФайле, знаков)
            : $"{имя.ToUpperInvariant()} НЕ СОШЛОСЬ: по проводкам {Деньги.Показать(поОперациям, знаков)}, в файле {Деньги.Показать(вФайле, знаков)}");
        if (вФайле != поОперациям)
            замечания.Add(имя + " не совпало с файлом — возможно, часть строк не разобралась.");
    }

    /// <summary>
    /// The last pattern drops bare numbers of one to three digits.
    /// </summary>
    private static bool Служебная(string текст)
        => текст.Contains("Дата,время")
           || текст.Contains("Входящий")
           || текст.StartsWith("остаток")
           || текст.Contains("СОВКОМБАНК")
           || текст.Contains("Данные договора")
           || текст.Contains("Продукт:")
           || текст.Contains("Лимит кредитования")
           || текст.Contains("Дата открытия")
           || текст.Contains("Дата закрытия")
           || текст.Contains("Процентная ставка")
           || текст.Contains("фин.продукта")
           || текст.Contains("Клиент:")
           || текст.Contains("Состояние счета")
           || текст.Contains("Текущий остаток")
           || Regex.IsMatch(текст, @"^\d{1,3}$");

    /// <summary>
    /// Captures a dd.MM.yy date, a 20-digit number, three amounts with comma thousand separators
    /// and a dot before the kopecks, and the rest of the line as purpose.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{2}) (\d{20}) ([\d,]+\.\d{2}) ([\d,]+\.\d{2}) ([\d,]+\.\d{2})\s*(.*)$")]
    private static partial Regex РядРегекс();

    [GeneratedRegex(@"^Итого: ([\d,]+\.\d{2}) ([\d,]+\.\d{2})")]
    private static partial Regex ИтогоРегекс();

    [GeneratedRegex(@"Выписка по счету (\d{20}) с (\d{2}\.\d{2}\.\d{4}) по (\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex ШапкаРегекс();
    
    /// <summary>
    /// Matches the first HH:MM anywhere in the text, with an optional colon and digits after it.
    /// </summary>
    [GeneratedRegex(@"(\d{2}:\d{2}):?\d*")]
    private static partial Regex ВремяРегекс();
}
