/*
 * Parses a bank account statement from PDF pages, given as lines of positioned words, into dated,
 * signed operations and the bank's own totals. Прочитать reads every line in order. Labelled lines
 * set the account, the period, the balances and the turnover totals. Lines with column titles move
 * the x boundaries. A line that starts with a date opens a draft operation, and later lines add
 * purpose words to it. A draft is closed by the next dated line, by a totals line or by the end of
 * input. СобратьДеньги and Назначение cut a line's words by x range, and СверитьИтоги checks the
 * parsed sums against the bank's figures.
 */
namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Выписка ПСБ по счёту (PDF): строки операций из слов.
/// </summary>
public sealed partial class ЧитательПсбСчётPdf : IЧитательВыпискиPdf
{
    /// <summary>Черновик операции: дата, сумма со знаком, назначение по строкам.</summary>
    private sealed record Черновик(DateOnly Дата, long Сумма, List<string> Назначение);

    /// <summary>Банк, который узнаёт этот читатель.</summary>
    public string Банк => "ПСБ, счёт (PDF)";

    /// <summary>Узнаёт выписку ПСБ по счёту (PDF) по началу текста.</summary>
    public bool Подходит(string начало) => начало.Contains("Банк ПСБ")
        && начало.Contains("ВЫПИСКА")
        && начало.Contains("по л/с");

    /// <summary>Читает выписку ПСБ по счёту (PDF) из распознанных строк и слов.</summary>
    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        //   Счёт и период — из строк; колонки страницы — из слов заголовка каждого листа.
        string счёт = string.Empty;
        DateOnly? с = null;
        DateOnly? по = null;
        long? приход = null;
        long? расход = null;
        long? входящий = null;
        long? исходящий = null;
        // Positions of the column titles. They are never reset, so if a later page's header lacks
        // a title, the position found on an earlier page is kept.
        double? хПоручение = null, хСписано = null, хЗачислено = null, хНазначение = null, хОстаток = null;
        // Default boundaries, used until the first header line is seen. Each one is compared with
        // a word's left edge.
        var левыйКрайСумм = 141d;        // левее — номер поручения, правее — суммы
        var границаЗачисления = 243d;    // левее — списание, правее — зачисление
        var границаНазначения = 303d;    // слова правее — назначение, левее — суммы
        var границаОстатка = 482d;       // слова правее — колонка остатка
        var замечания = new List<string>();
        var черновики = new List<Черновик>();
        // The draft being filled. It is null between operations, so purpose lines seen while it is
        // null are dropped.
        Черновик? текущий = null;

        const double СмещениеГраницыДоЗачисления = 8.0;   // граница зачисления левее заголовка «Зачислено»
        const double СмещениеГраницыДоОстатка = 20.0;     // граница остатка левее заголовка «Остаток»

        foreach (var страница in страницы)
        {
            foreach (var строка in страница)
            {
                var текст = ПомощникВыписок.Сжать(строка.Текст);
                if (текст.Length == 0)
                    continue;

                // The account is taken from the first matching line only. There is no continue
                // here, so the same line is still checked by the rules below.
                if (счёт.Length == 0 && СчётРегекс().Match(текст) is { Success: true } м1)
                    счёт = м1.Groups[1].Value;

                // The period line continues, so its dates are never read as the start of an
                // operation.
                if (ПериодРегекс().Match(текст) is { Success: true } м2)
                {
                    с = ПомощникВыписок.ДатаИзСтроки(м2.Groups[1].Value);
                    по = ПомощникВыписок.ДатаИзСтроки(м2.Groups[2].Value);
                    continue;
                }
                if (ВходящийРегекс().Match(текст) is { Success: true } м3)
                {
                    входящий = ПомощникВыписок.Деньги(м3.Groups[1].Value, знаков);
                    continue;
                }
                if (ИсходящийРегекс().Match(текст) is { Success: true } м4)
                {
                    // Closing the open draft before the totals keeps trailing lines out of the
                    // last operation's purpose.
                    Собрать();
                    исходящий = ПомощникВыписок.Деньги(м4.Groups[1].Value, знаков);
                    continue;
                }
                if (текст.StartsWith("ИТОГО", StringComparison.Ordinal))
                {
                    Собрать();
                    continue;
                }
                if (ПриходРегекс().Match(текст) is { Success: true } мВход)
                {
                    Собрать();
                    приход = ПомощникВыписок.Деньги(мВход.Groups[1].Value, знаков);
                    continue;
                }
                if (РасходРегекс().Match(текст) is { Success: true } мРасход)
                {
                    Собрать();
                    расход = ПомощникВыписок.Деньги(мРасход.Groups[1].Value, знаков);
                    continue;
                }
                //   Строка заголовка колонок: слова «Поручение», «Списано», «Зачислено», «Назначение»,
                //   «Остаток» дают x-координаты колонок
                var шапка = false;
                // A single exact column title marks the whole line as a header. Such a line is
                // never read as an operation, even if it starts with a date.
                foreach (var слово in строка.Слова)
                {
                    switch (слово.Текст)
                    {
                        case "Поручение":
                            хПоручение = слово.Лево;
                            шапка = true;
                            break;
                        case "Списано":
                            хСписано = слово.Лево;
                            шапка = true;
                            break;
                        case "Зачислено":
                            хЗачислено = слово.Лево;
                            шапка = true;
                            break;
                        case "Назначение":
                            хНазначение = слово.Лево;
                            шапка = true;
                            break;
                        case "Остаток":
                            хОстаток = слово.Лево;
                            шапка = true;
                            break;
                    }
                }
                if (шапка)
                {
                    // Recomputed on each header line. For example, titles Поручение at 100,
                    // Списано 180, Зачислено 250, Назначение 310 and Остаток 500 give boundaries
                    // 140, 242, 280 and 480.
                    пересчитатьСмещения();
                    continue;
                }
                if (ДатаРегекс().Match(текст) is { Success: true } мДата)
                {
                    var дата = ПомощникВыписок.ДатаИзСтроки(мДата.Groups[1].Value);
                    if (дата is { } найденная)
                    {
                        // The draft is flushed before the sums are checked. A dated line with no
                        // sum therefore still ends the previous operation and leaves no draft
                        // open.
                        Собрать();
                        // Sums are searched from the left edge of the sum columns up to the
                        // purpose boundary, which covers the order number, debit and credit
                        // columns. Order numbers without kopecks are filtered out inside
                        // СобратьДеньги.
                        var денег = СобратьДеньги(строка, левыйКрайСумм, границаНазначения, знаков);
                        if (денег.Count == 0)
                        {
                            замечания.Add($"Строка {найденная:dd.MM.yyyy} без суммы — пропущена.");
                            continue;
                        }
                        //   Первая сумма строки: левее границы зачисления — списание, иначе — зачисление
                        var (якорь, правыйКрай) = денег[0];
                        // With the default boundaries, a first sum starting at x 200 lies left of
                        // 243 and is stored as a negative debit, while one at 260 is a positive
                        // credit. Only the first sum decides; any others are ignored.
                        var знак = правыйКрай < границаЗачисления ? -якорь : якорь;
                        текущий = new Черновик(найденная, знак, Назначение(строка, границаНазначения, границаОстатка));
                        continue;
                    }
                }
                // Dated lines whose date fails to parse also reach this point, and they are
                // treated as purpose continuation.
                if (текущий is not null)
                {
                    var назначение = Назначение(строка, границаНазначения, границаОстатка);
                    if (назначение is { Count: > 0 })
                        текущий.Назначение.AddRange(назначение);
                }
            }
        }
        // Final flush for a last draft that no totals line closed.
        Собрать();

        // The second argument of ОперацияВыписки is always empty here. The fingerprint uses the
        // same empty value, so it depends on the bank, account, date, signed amount and joined
        // purpose.
        var операции = черновики.Select(ч =>
        {
            var назначение = ПомощникВыписок.Сжать(string.Join(" ", ч.Назначение));
            return new ОперацияВыписки(ч.Дата, string.Empty, ч.Сумма, назначение, счёт)
            {
                Отпечаток = ПомощникВыписок.Отпечаток(Банк, счёт, ч.Дата, string.Empty, ч.Сумма, назначение),
                ПохожеНаПеревод = назначение.StartsWith("Перевод денежных средств", StringComparison.Ordinal),
            };
        }).ToList();

        // Matches go to сверки and mismatches go to замечания, next to the parse notes.
        СверитьИтоги(операции, приход, расход, входящий, исходящий, знаков, замечания, out var сверки);
        return new РазобраннаяВыписка(Банк, счёт, с, по, операции, сверки, замечания)
        {
            ВходящийОстаток = входящий,
            ИсходящийОстаток = исходящий,
        };

        //   Границы колонок от x-координат слов заголовка; поля без найденного слова остаются прежними
        void пересчитатьСмещения()
        {
            //   Левый край колонки сумм — середина между «Поручение» и «Списано»
            левыйКрайСумм = хПоручение is { } p && хСписано is { } сп
                ? (p + сп) / 2
                : левыйКрайСумм;
            //   Граница зачисления — чуть левее заголовка «Зачислено»
            границаЗачисления = хЗачислено is { } з ? з - СмещениеГраницыДоЗачисления : границаЗачисления;
            //   Граница назначения — середина между «Зачислено» и «Назначение»
            if (хЗачислено is { } з2 && хНазначение is { } н)
                границаНазначения = (з2 + н) / 2;
            границаОстатка = хОстаток is { } ст ? ст - СмещениеГраницыДоОстатка : границаОстатка;
        }

        // Moves the open draft, if any, into the result list and clears it. Calling it with no
        // draft open does nothing.
        void Собрать()
        {
            if (текущий is not null)
                черновики.Add(текущий);
            текущий = null;
        }
    }

    /// <summary>
    /// Суммы в колонках поручения/списания/зачисления этой строки вместе с левым краем
    /// первого слова каждой суммы.
    /// </summary>
    private static List<(long Сумма, double Справа)> СобратьДеньги(СтрокаPdf строка, double слева, double справа, int знаков)
    {
        var суммы = new List<(long Сумма, double Справа)>();
        // Words keep the order the line gives them. A word belongs here if its left edge lies in
        // the half-open range from слева up to, but not including, справа.
        var колонка = строка.Слова.Where(сл => сл.Лево >= слева && сл.Лево < справа).ToList();
        for (var к = 0; к < колонка.Count; к++)
        {
            if (!ЧислоРегекс().IsMatch(колонка[к].Текст))
                continue;
            //   Сумма может быть разбита на несколько слов подряд — они склеиваются
            var текст = колонка[к].Текст;
            // The second item records the left edge of the sum's first word, and the caller
            // compares it with the credit boundary.
            var справаСуммы = колонка[к].Лево;
            // Adjacent numeric words are joined without a space, so "1" and "234,56" become
            // "1234,56". The inner к++ makes the outer loop resume after the joined group.
            while (к + 1 < колонка.Count && ЧислоРегекс().IsMatch(колонка[к + 1].Текст))
            {
                текст += колонка[к + 1].Текст;
                к++;
            }
            // Only text ending in two digits after a point or comma counts, and only a positive
            // parsed value. An order number such as "15" or a zero sum is therefore dropped.
            if (КопейкиРегекс().IsMatch(текст) && ПомощникВыписок.Деньги(текст, знаков) is { } денег && денег > 0)
                суммы.Add((денег, справаСуммы));
        }
        return суммы;
    }

    /// <summary>Слова строки между границами колонок, текстом — назначение.</summary>
    private static List<string> Назначение(СтрокаPdf строка, double слева, double справа) =>
        строка.Слова
            .Where(сл => сл.Лево >= слева && сл.Лево < справа)
            .Select(сл => сл.Текст)
            .ToList();

    /// <summary>Сверяет разобранные операции с приходом, расходом и остатками банка.</summary>
    private static void СверитьИтоги(List<ОперацияВыписки> операции, long? приход, long? расход, long? входящий, long? исходящий, int знаков, List<string> замечания, out List<string> сверки)
    {
        сверки = [];
        // Credits and debits are totalled separately, and both totals are positive.
        var зачислено = операции.Where(о => о.Сумма > 0).Sum(о => о.Сумма);
        var списано = операции.Where(о => о.Сумма < 0).Sum(о => -о.Сумма);
        if (приход is { } п)
        {
            if (п == зачислено)
                сверки.Add("Приход сошёлся: " + ПомощникВыписок.Показать(зачислено, знаков));
            else
                замечания.Add($"Приход банка {ПомощникВыписок.Показать(п, знаков)}, разобрано {ПомощникВыписок.Показать(зачислено, знаков)}.");
        }
        if (расход is { } рсх)
        {
            if (рсх == списано)
                сверки.Add("Расход сошёлся: " + ПомощникВыписок.Показать(списано, знаков));
            else
                замечания.Add($"Расход банка {ПомощникВыписок.Показать(рсх, знаков)}, разобрано {ПомощникВыписок.Показать(списано, знаков)}.");
        }
        // The balance check needs both balances. A missing total or balance skips its check and
        // adds no note.
        if (входящий is { } вход && исходящий is { } исх)
        {
            // For example, incoming 1000 plus 500 credited minus 300 debited gives 1200, which is
            // compared with the outgoing balance.
            var рассчитанный = вход + зачислено - списано;
            if (рассчитанный == исх)
                сверки.Add("Остаток сошёлся: " + ПомощникВыписок.Показать(исх, знаков));
            else
                замечания.Add($"Исходящий остаток банка {ПомощникВыписок.Показать(исх, знаков)}, по разобранному {ПомощникВыписок.Показать(рассчитанный, знаков)}.");
        }
    }

    [System.Text.RegularExpressions.GeneratedRegex(@"по\s+л/с\s+(\d{20})")]
    private static partial System.Text.RegularExpressions.Regex СчётРегекс();

    /// <summary>
    /// The period accepts an optional "г." after the first date, and both dates must be in
    /// dd.MM.yyyy form.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"за\s+период:\s*(\d{2}\.\d{2}\.\d{4})\s*г?\.?\s*-\s*(\d{2}\.\d{2}\.\d{4})")]
    private static partial System.Text.RegularExpressions.Regex ПериодРегекс();

    /// <summary>
    /// The balance amounts must run to the end of the compressed line. Unlike Приход and Расход,
    /// these two patterns are not anchored at the start.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"Входящий\s+остаток:\s*([\d\s.,]+)$")]
    private static partial System.Text.RegularExpressions.Regex ВходящийРегекс();

    [System.Text.RegularExpressions.GeneratedRegex(@"Исходящий\s+остаток:\s*([\d\s.,]+)$")]
    private static partial System.Text.RegularExpressions.Regex ИсходящийРегекс();

    [System.Text.RegularExpressions.GeneratedRegex(@"^Приход:\s*([\d\s.,]+)$")]
    private static partial System.Text.RegularExpressions.Regex ПриходРегекс();

    [System.Text.RegularExpressions.GeneratedRegex(@"^Расход:\s*([\d\s.,]+)$")]
    private static partial System.Text.RegularExpressions.Regex РасходРегекс();

    /// <summary>
    /// Only a date at the very start of a line opens an operation.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4})\b")]
    private static partial System.Text.RegularExpressions.Regex ДатаРегекс();

    //   Слово из цифр, пробелов, точек и запятых — часть суммы
    [System.Text.RegularExpressions.GeneratedRegex(@"^[\d\s.,]+$")]
    private static partial System.Text.RegularExpressions.Regex ЧислоРегекс();

    //   Сумма с копейками: две последние цифры после точки или запятой
    [System.Text.RegularExpressions.GeneratedRegex(@"[.,]\d{2}$")]
    private static partial System.Text.RegularExpressions.Regex КопейкиРегекс();
}
