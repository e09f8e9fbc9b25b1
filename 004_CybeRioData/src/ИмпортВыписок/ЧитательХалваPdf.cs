/*
 * Turns the text lines of a PDF card statement into parsed operations, opening and closing
 * balances, and check notes. Прочитать first scans every line for a header that shows whether the
 * statement has own and borrowed balance columns. It then walks all lines once. Header fields are
 * read until the opening-balance line. After that, each operation line starts a Черновик,
 * continuation lines add a time and description pieces to the latest one, and the closing-balance
 * line stops the walk. A second pass turns the drafts into ОперацияВыписки, checks the running
 * balance chain and the closing total, and reports balances minus the credit limit.
 */
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Выписка по «Халве» Совкомбанка, выгруженная из приложения в PDF. Бывает двух видов: с колонками
/// собственных и заёмных средств (тогда «доступно» — их сумма, а остатки выдаются за вычетом лимита
/// кредитования) и с одной колонкой собственных средств. Разбор сверяется по цепочке «доступно после
/// операции» и по остатку на конец периода. У авторизаций MCC и торговая точка берутся из склеенного
/// продолжения описания.
/// </summary>
public sealed partial class ЧитательХалваPdf : IЧитательВыпискиPdf
{
    /// <summary>
    /// Matches an unsigned amount with space-separated thousands and a comma before two decimals,
    /// such as "12 345,67"; patterns that need a sign put [+-] in front of it.
    /// </summary>
    private const string Число = @"\d{1,3}(?: \d{3})*,\d{2}";

    public string Банк => "Совкомбанк, «Халва» из приложения (PDF)";

    /// <summary>
    /// All three markers must occur in the start text.
    /// </summary>
    public bool Подходит(string начало)
        => начало.Contains("Халва") && начало.Contains("Выписка по счету") &&
           начало.Contains("Доступно после");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        string владелец = string.Empty, счёт = string.Empty;
        DateOnly? с = null, по = null;
        long? лимит = null, начало = null, конец = null;
        var пояснения = new List<string>();
        var черновики = new List<Черновик>();
        Черновик? текущий = null;
        // наНачале turns true at the opening-balance line and switches from header parsing to
        // operation parsing; наКонце turns true at the closing-balance line and makes every later
        // line skipped.
        var наНачале = false;
        var наКонце = false;

        // Колонки «Собственные / Заёмные» есть только в выписке по счёту с лимитом кредитования.
        var дваВхода = страницы.SelectMany(с => с).Any(с => ДвеКолонки().IsMatch(ПомощникВыписок.Сжать(с.Текст)));

        foreach (var страница in страницы)
        foreach (var строка in страница)
        {
            var текст = ПомощникВыписок.Сжать(строка.Текст);
            // Once the closing balance is seen, the rest of the document, later pages included, is
            // ignored.
            if (текст.Length == 0 || наКонце) continue;

            if (!наНачале)
            {
                // Only the first owner-and-account match is kept, because the test requires счёт
                // to still be empty.
                if (счёт.Length == 0 && ВладелецИСчёт().Match(текст) is { Success: true } вл)
                {
                    владелец = вл.Groups[1].Value.Trim();
                    счёт     = вл.Groups[2].Value;
                }
                // Лимит нужен, чтобы остатки на начало и на конец показать без заёмных средств.
                if (дваВхода && лимит is null &&
                    Лимиты().Match(текст) is { Success: true } лим)
                    лимит = ПомощникВыписок.Деньги(лим.Groups[1].Value, знаков)!.Value;
                // Any header line before the opening balance that carries "за период с … по …"
                // overwrites both dates.
                if (Период().Match(текст) is { Success: true } п)
                {
                    с = ПомощникВыписок.ДатаИзСтроки(п.Groups[1].Value);
                    по = ПомощникВыписок.ДатаИзСтроки(п.Groups[2].Value);
                }
            }

            // In the two-column layout the closing balance is own plus borrowed from Сумма2, which
            // yields null if either figure does not parse.
            if (дваВхода && ОстатокНаКонец().Match(текст) is { Success: true } конКонец)
            {
                конец  = Сумма2(конКонец, знаков);
                наКонце = true;
                continue;
            }
            // In the single-column layout a closing-balance line only counts after the opening
            // balance has been seen.
            if (!дваВхода && наНачале &&
                ОстатокНаКонецСвои().Match(текст) is { Success: true } конец2)
            {
                конец  = ПомощникВыписок.Деньги(конец2.Groups[1].Value, знаков)!.Value;
                наКонце = true;
                continue;
            }
            if (дваВхода && ОстатокНаНачало().Match(текст) is { Success: true } нач2)
            {
                начало  = Сумма2(нач2, знаков);
                наНачале = true;
                continue;
            }
            if (!дваВхода && ОстатокНаНачалоСвои().Match(текст) is { Success: true } нач3)
            {
                начало  = ПомощникВыписок.Деньги(нач3.Groups[1].Value, знаков)!.Value;
                наНачале = true;
                continue;
            }
            // Before the opening balance nothing is an operation, and table-header fragments and
            // page numbers never reach the operation or continuation logic, so they cannot leak
            // into descriptions.
            if (!наНачале || Служебная(текст)) continue;

            // A line that matches but whose date or any figure fails to parse is not dropped: it
            // falls through and becomes description text of the previous operation.
            if ((дваВхода ? Операция() : ОперацияСвои()).Match(текст) is { Success: true } оп)
            {
                if (ПомощникВыписок.ДатаИзСтроки(оп.Groups["дата"].Value) is { } д &&
                    ПомощникВыписок.Деньги(оп.Groups["сумма"].Value, знаков) is { } сумма &&
                    ПомощникВыписок.Деньги(оп.Groups["свои"].Value, знаков) is { } сво &&
                    (дваВхода
                         ? ПомощникВыписок.Деньги(оп.Groups["заём"].Value, знаков)
                         : 0) is { } заём)
                {
                    // Доступно is the balance the chain check needs: own plus borrowed, or own
                    // only with заём 0 for one column; a trailing "*1234"-style card suffix is cut
                    // from the first description part.
                    текущий = new Черновик
                    {
                        Дата     = д,
                        Сумма    = сумма,
                        Доступно = сво + заём,
                        Начало   = Карта().Replace(оп.Groups["описание"].Value, string.Empty).Trim()
                    };
                    черновики.Add(текущий);
                    continue;
                }
            }

            // Продолжение описания текущей операции: время в начале первой такой строки
            // отделяется, остальное копится кусками.
            if (текущий is null) continue;
            // The time is taken only from the first continuation line that starts with one; the
            // rest of that line stays as a piece, and a line holding only the time adds nothing.
            if (текущий.Время.Length == 0 && Время().Match(текст) is { Success: true } время)
            {
                текущий.Время = время.Groups[1].Value;
                текст         = текст[время.Length..].Trim();
                if (текст.Length == 0) continue;
            }
            текущий.Куски.Add(текст);
        }

        // счёт20 joins the second and third space-separated words of владелец, so "A B C D" gives
        // "BC"; with fewer than three words it stays empty and its transfer test below is off.
        var хвост    = владелец.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var счёт20 = хвост.Length >= 3 ? хвост[1] + хвост[2] : string.Empty;

        var операции = new List<ОперацияВыписки>();
        // ожидаем starts at the opening balance; if that is missing, the first operation goes
        // unchecked and the chain starts from its Доступно.
        long? ожидаем = начало;
        var разрывов = 0;

        foreach (var ч in черновики)
        {
            // Example: ожидаем 100000 and Сумма -2500 need Доступно 97500; any other value counts
            // one break, and ожидаем then resyncs to the printed Доступно, so one bad line is
            // counted once and does not cascade.
            if (ожидаем is { } о && о + ч.Сумма != ч.Доступно)
                разрывов++;
            ожидаем = ч.Доступно;

            string описание;
            var мсс = string.Empty;
            var терминал = string.Empty;
            // Authorization tails are split across lines at arbitrary points, so the pieces are
            // glued without spaces before the MCC match; if a point of sale is found the
            // description is just "Оплата" plus its name without the acquiring prefix, otherwise
            // the glued text follows the first part.
            if (ч.Начало.Contains("АВТОРИЗАЦИЯ", StringComparison.Ordinal))
            {
                var склейка = string.Concat(ч.Куски);
                var авт = Авторизация().Match(склейка);
                if (авт.Success)
                {
                    мсс       = авт.Groups[1].Value;
                    терминал = ПрефиксЭквайера().Replace(авт.Groups[2].Value.Trim(), string.Empty);
                }
                описание = терминал.Length > 0 ? "Оплата " + терминал : ПомощникВыписок.Сжать(ч.Начало + " " + склейка);
            }
            else
                описание = ПомощникВыписок.Сжать(ч.Начало + " " + string.Join(" ", ч.Куски));

            // The operation is flagged as a likely transfer if its description starts with
            // interest credit, contains счёт20 once spaces are removed, or mentions "между своими"
            // or "на счет Копилки".
            var похожеНаПеревод = описание
                .StartsWith("Зачисление процентов", StringComparison.OrdinalIgnoreCase) ||
                                   (счёт20.Length > 0 &&
                                    описание.Replace(" ", string.Empty)
                                        .Contains(счёт20, StringComparison.OrdinalIgnoreCase)) ||
                                   описание.Contains("между своими", StringComparison.OrdinalIgnoreCase) ||
                                   описание.Contains("на счет Копилки", StringComparison.OrdinalIgnoreCase);
            // Отпечаток is built from bank name, owner, date, time, amount and final description,
            // so operations equal in all of these share it.
            операции.Add(new ОперацияВыписки(ч.Дата, ч.Время, ч.Сумма, описание, владелец)
            {
                Мсс             = мсс,
                ТорговаяТочка  = терминал,
                ПохожеНаПеревод = похожеНаПеревод,
                Отпечаток       = ПомощникВыписок.Отпечаток(Банк, владелец, ч.Дата, ч.Время, ч.Сумма, описание)
            });
        }

        // пояснения2 collects confirmations and пояснения collects problems; both go into
        // РазобраннаяВыписка.
        var пояснения2 = new List<string>();
        if (начало is null) пояснения.Add(@"Не нашёлся «Остаток на начало периода» — цепочку доступного проверить не с чего.");
        // The chain is reported as matched only with an opening balance, at least one operation
        // and no breaks.
        if (разрывов == 0 && операции.Count > 0 && начало is not null)
            пояснения2.Add($"Цепочка «доступно после операции» сошлась по всем {операции.Count} операциям");
        else if (разрывов > 0)
            пояснения.Add($"Цепочка «доступно после операции» рвётся в {ПомощникВыписок.Сколько(разрывов, "месте", "местах", "местах")} — часть операций могла не разобраться.");

        if (начало is { } нач && конец is { } кон)
        {
            // Example: 100000 + (-2500) + 10000 = 107500 must equal the bank's closing figure;
            // both figures are shown minus the limit, taken as 0 when unknown.
            var расчёт = нач + операции.Sum(о => о.Сумма);
            if (расчёт == кон)
                пояснения2.Add($"Остаток на конец периода сошёлся: {ПомощникВыписок.Показать(кон - лимит.GetValueOrDefault(), знаков)}");
            else пояснения.Add($"Остаток на конец периода у банка {ПомощникВыписок.Показать(кон - лимит.GetValueOrDefault(), знаков)}, по разобранному {ПомощникВыписок.Показать(расчёт - лимит.GetValueOrDefault(), знаков)}.");
        }
        // A single-column statement has no borrowed part, so its limit is 0 and balances pass
        // through unchanged; only a two-column statement without a found limit leaves it null.
        if (!дваВхода) лимит ??= 0L;
        if (лимит is null && (начало is not null || конец is not null))
            пояснения.Add("Не нашёлся установленный лимит кредитования — остаток на начало и на конец не взяты: операции загрузятся, остаток на начало при надобности впишите сами.");

        // Each balance is null when it or the limit is missing; e.g. opening own plus borrowed
        // 7500000 with лимит 5000000 gives ВходящийОстаток 2500000.
        return new РазобраннаяВыписка(Банк, владелец, с, по, операции, пояснения2, пояснения)
        {
            ВходящийОстаток  = начало is not null && лимит is not null
                                   ? начало.Value - лимит.Value
                                   : (long?)null,
            ИсходящийОстаток = конец is not null && лимит is not null
                                   ? конец.Value - лимит.Value
                                   : (long?)null
        };
    }

    /// <summary>
    /// Adds the own and borrowed figures from groups 1 and 2, or returns null if either does not
    /// parse.
    /// </summary>
    private static long? Сумма2(Match м, int знаков)
    {
        if (ПомощникВыписок.Деньги(м.Groups[1].Value, знаков) is not { } собственные ||
            ПомощникВыписок.Деньги(м.Groups[2].Value, знаков) is not { } заём)
            return null;
        return собственные + заём;
    }

    private static bool Служебная(string текст)
        => ШапкаТаблицы().IsMatch(текст) || НомерСтраницы().IsMatch(текст);

    /// <summary>
    /// Mutable draft of one operation while its continuation lines are still being read.
    /// </summary>
    private sealed class Черновик
    {
        public DateOnly    Дата;
        public long        Сумма;
        public long        Доступно;
        public string      Время = string.Empty;
        public string      Начало = string.Empty;
        public readonly List<string> Куски = new();
    }

    /// <summary>
    /// Captures date, signed amount, own funds and borrowed funds; a further signed figure may
    /// follow and is matched but not captured, then the optional description.
    /// </summary>
    [GeneratedRegex(@"^(?<дата>\d{2}\.\d{2}\.\d{4}) (?<сумма>[+-]" + Число + @") (?<свои>" + Число + @") (?<заём>" + Число + @")(?: [+-]" + Число + @")?(?: (?<описание>.*))?$")]
    private static partial Regex Операция();

    [GeneratedRegex("^Остаток (" + Число + ") (" + Число + ")$")]
    private static partial Regex ОстатокНаНачало();

    [GeneratedRegex("^Остаток на (" + Число + ") (" + Число + ")")]
    private static partial Regex ОстатокНаКонец();

    /// <summary>
    /// Same as Операция without the borrowed column.
    /// </summary>
    [GeneratedRegex(@"^(?<дата>\d{2}\.\d{2}\.\d{4}) (?<сумма>[+-]" + Число + @") (?<свои>" + Число + @")(?: [+-]" + Число + @")?(?: (?<описание>.*))?$")]
    private static partial Regex ОперацияСвои();

    [GeneratedRegex("^Остаток (" + Число + ")$")]
    private static partial Regex ОстатокНаНачалоСвои();

    /// <summary>
    /// Accepts both "Остаток на X" and "Остаток на конец X", followed by a space or the line end.
    /// </summary>
    [GeneratedRegex("^Остаток на(?: конец)? (" + Число + ")(?: |$)")]
    private static partial Regex ОстатокНаКонецСвои();

    [GeneratedRegex(@"^Собственные За[её]мные")]
    private static partial Regex ДвеКолонки();

    /// <summary>
    /// Non-digit owner text, a date, then exactly 20 digits; group 1 is владелец and group 2 is
    /// счёт.
    /// </summary>
    [GeneratedRegex(@"^(\D+?)\s+\d{2}\.\d{2}\.\d{4}\s+(\d{20})\b")]
    private static partial Regex ВладелецИСчёт();

    /// <summary>
    /// Two ₽ amounts at line start; only the first becomes лимит.
    /// </summary>
    [GeneratedRegex(@"^(" + Число + @") ₽ (" + Число + @") ₽")]
    private static partial Regex Лимиты();

    [GeneratedRegex(@"за период с (\d{2}\.\d{2}\.\d{4}) по (\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex Период();

    [GeneratedRegex(@"^(\d{1,2}:\d{2})\b")]
    private static partial Regex Время();

    [GeneratedRegex(@"\s*\*\d{4}$")]
    private static partial Regex Карта();

    // Хвост авторизации: после MCC поля разделены обратной косой, торговая точка — после кода страны
    // и следующего поля.
    [GeneratedRegex(@"MCC\s*(\d{4}),[^\\]*\\[A-Z]{2}\\[^\\]*\\([^\\]+)\\")]
    private static partial Regex Авторизация();

    // Эквайринговый префикс перед названием торговой точки.
    [GeneratedRegex(@"^(?:PMP|3DI2|3DS)\s*")]
    private static partial Regex ПрефиксЭквайера();

    /// <summary>
    /// Lines starting with any of these table-header or footnote fragments count as service lines.
    /// </summary>
    [GeneratedRegex(@"^(Дата, время|операции совершения|\(МСК\)|\(руб\.\)|рубли\)|Собственные|средства средства|средств средств|на начало|периода:|конец$|\* При использовании|\*\* Кешбэк|лояльности)")]
    private static partial Regex ШапкаТаблицы();

    /// <summary>
    /// A line of exactly two digits is taken as a page number.
    /// </summary>
    [GeneratedRegex(@"^\d{2}$")]
    private static partial Regex НомерСтраницы();
}
