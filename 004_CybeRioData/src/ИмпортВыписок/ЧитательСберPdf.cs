/*
 * Turns the text lines of a Sber PDF statement into operations and checks them against the
 * statement's own header totals. Прочитать joins all pages into one list of strings and reads the
 * account, period, balances and totals from the first 60 lines. It then walks every line: a
 * date-time line opens an operation, the next date-plus-six-digits line fills in its description
 * and authorization code, and further ordinary lines extend that description. Deposit-style rows
 * are parsed only when no such operation is found. The summed results go through Сверка, and the
 * closing balance is returned only when the arithmetic matches the header.
 */
using System.Text.RegularExpressions;
using System.Linq;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Читает PDF-выписку Сбербанка — как обычной, так и по вкладу: колонки в ней сдвинуты,
/// поэтому разделителем служит не таблица, а начало операции — строка с датой и временем.
/// Остальное склеивается: в описании встречаются переносы, и склеимое прочитывается заново.
/// Остатки и обороты проверяются по шапке файла — это единственное, на чём можно
/// убедиться, что ничего не потеряно.
/// </summary>
public sealed partial class ЧитательСберPdf : IЧитательВыпискиPdf
{
    /// <summary>
    /// Подходит needs one of these phrases, matched case-insensitively, and also the case-sensitive
    /// text "СберБанк Онлайн".
    /// </summary>
    static readonly string[] Заголовки = ["выписка по счёту", "выписка по счету",
                                          "выписка по платёжному счёту", "выписка по платежному счету"];

    public string Банк => "Сбер (PDF)";

    public bool Подходит(string начало) =>
        Заголовки.Any(з => начало.Contains(з, StringComparison.OrdinalIgnoreCase))
        && начало.Contains("СберБанк Онлайн");

    public РазобраннаяВыписка Прочитать(List<List<СтрокаPdf>> страницы, int знаков)
    {
        // Page boundaries are lost here, so a description that breaks across pages is stitched
        // back together further down unless a service line sits in between.
        var всеСтроки = страницы.SelectMany(с => с).Select(с => с.Текст).ToList();

        string счёт = string.Empty;
        DateOnly? период1 = null, период2 = null;
        long? началоШапка = null, конецШапка = null, пополнениеШапка = null, списаниеШапка = null;

        var замечания = new List<string>();

        // The else-if chain lets one line give at most one of account, period or balance, while
        // the totals check below still runs on every header line.
        foreach (string было in всеСтроки.Take(60))
        {
            if (было.StartsWith("Номер счёта"))
            {
                // После номера счёта идёт слово «Пополнение», потому что ячейки объединены.
                int конец = было.IndexOf("Пополнение", StringComparison.Ordinal);
                // The digits before "Пополнение" are kept. When that word is missing or starts the
                // line, the digits of the whole line are used.
                счёт = new string((конец > 0 ? было[..конец] : было).Where(char.IsDigit).ToArray());
            }
            else if (ПериодРегекс().Match(было) is { Success: true } период)
            {
                период1 = ПомощникВыписок.ДатаИзСтроки(период.Groups[1].Value);
                период2 = ПомощникВыписок.ДатаИзСтроки(период.Groups[2].Value);
            }
            else if (ОстатокРегекс().Match(было) is { Success: true } остаток)
            {
                var на = ПомощникВыписок.ДатаИзСтроки(остаток.Groups[1].Value);
                var сум = ПомощникВыписок.Деньги(остаток.Groups[2].Value, знаков);
                // A balance is kept only when its date equals a period date already read. A dated
                // balance line met before the period line matches neither date and is dropped.
                if (на == период1) началоШапка = сум;
                else if (на == период2) конецШапка = сум;
            }

            var итог = ИтогРегекс().Match(было);
            if (итог is { Success: true })
            {
                // A later matching line overwrites an earlier one, so the last total seen in the
                // first 60 lines wins.
                if (итог.Groups[1].Value == "Пополнение") пополнениеШапка = ПомощникВыписок.Деньги(итог.Groups[2].Value, знаков);
                else списаниеШапка = ПомощникВыписок.Деньги(итог.Groups[2].Value, знаков);
            }
        }

        // Операции. Описание тянется, пока не встретится новое начало или служебная строка.
        var операции = new List<(DateOnly дата, string время, string код, long сумма, string описание, string кодАвторизации)>();
        // This is the index of the operation that takes continuation lines, and -1 means none
        // does. It is set only once a description line has been attached.
        int текущая = -1;
        foreach (string было in всеСтроки)
        {
            // The groups are date, time, category, an optional "+", the amount and the running
            // balance. With no "+" the amount is treated as a debit and stored negated.
            var начало = ОперацияРегекс().Match(было);
            if (начало.Success)
            {
                var дата = ПомощникВыписок.ДатаИзСтроки(начало.Groups[1].Value);
                var сумма = ПомощникВыписок.Деньги(начало.Groups[5].Value, знаков);
                if (дата is not null && сумма is not null)
                {
                    long со = начало.Groups[4].Value == "+" ? сумма.Value : -сумма.Value;
                    операции.Add((дата.Value, начало.Groups[2].Value, начало.Groups[3].Value.Trim(), со, string.Empty, string.Empty));
                    текущая = -1;
                }
                // A start line whose date or amount fails to parse is skipped entirely, and
                // continuation stays off until the next description line.
                continue;
            }

            var подпись = ОписаниеРегекс().Match(было);
            // Only the first description line after a start line is taken as the description. Any
            // later line of the same shape is treated as an ordinary continuation line.
            if (подпись.Success && операции.Count > 0 && операции[^1].описание.Length == 0)
            {
                // Сразу после начала операции идёт её полное описание: «SBOL. Операция по счету».
                операции[^1] = операции[^1] with { описание = подпись.Groups[3].Value.Trim(), кодАвторизации = подпись.Groups[2].Value };
                текущая = операции.Count - 1;
                continue;
            }

            // A service line, such as a page header or a bare page number, ends the continuation.
            // Text after it is not attached until a new description line appears.
            if (текущая >= 0 && !Служебная(было))
                операции[текущая] = операции[текущая] with { описание = операции[текущая].описание + " " + было.Trim() };
            else
                текущая = -1;
        }

        // На вкладном счёте движений кот наплакал, и у них своя строка без времени и кода —
        // иначе обороты не сходились бы и проверку потеряли.
        var вклад = операции.Count == 0 ? ОперацииВклада(всеСтроки, знаков) : [];

        var итоговые = операции.Select(о =>
        {
            string торговаяТочка = МерчантИзОписания(о.описание);
            // The description is passed through Почистить, so it reads as "category: merchant"
            // without the trailing ". Операция по …".
            var операция = new ОперацияВыписки(о.дата, о.время, о.сумма, Почистить(о.описание, о.код), счёт)
            {
                КатегорияБанка = о.код,
                ТорговаяТочка = торговаяТочка,
                ПохожеНаПеревод = о.описание.Contains("VKLAD-KARTA"),
                Отпечаток = о.кодАвторизации.Length > 0
                    ? ПомощникВыписок.Отпечаток("Сбер", счёт, о.дата, о.время, о.сумма, "код " + о.кодАвторизации)
                    : ПомощникВыписок.Отпечаток("Сбер", счёт, о.дата, о.время, о.сумма, о.описание),
                // У одной покупки может быть две строки (по карте и по счёту) — пропускается
                // только вторая, остатки учитывают обе.
                ПрежниеОтпечатки = о.кодАвторизации.Length > 0
                    ? [ПомощникВыписок.Отпечаток("Сбер", счёт, о.дата, о.время, о.сумма, о.описание)]
                    : [],
            };
            return операция;
        }).ToList();
        // Deposit rows have no time. The fingerprint is built from the category and document
        // number, and a correspondent account starting with "408" marks the row as a likely
        // transfer.
        итоговые.AddRange(вклад.Select(о => new ОперацияВыписки(о.дата, string.Empty, о.сумма, о.код, счёт)
        {
            КатегорияБанка = о.код,
            ПохожеНаПеревод = о.корСчёт.StartsWith("408", StringComparison.Ordinal),
            Отпечаток = ПомощникВыписок.Отпечаток("Сбер", счёт, о.дата, string.Empty, о.сумма, о.код + " " + о.номер),
        }));

        var сверки = new List<string>();
        // Both totals are positive numbers, because withdrawals are negated back after summing.
        long поОперациямПопол = итоговые.Where(о => о.Сумма > 0).Sum(о => о.Сумма);
        long поОперациямСпис = -итоговые.Where(о => о.Сумма < 0).Sum(о => о.Сумма);
        Сверка(сверки, замечания, "Пополнения", поОперациямПопол, пополнениеШапка, знаков);
        Сверка(сверки, замечания, "Списания", поОперациямСпис, списаниеШапка, знаков);

        long? исход = null;
        if (началоШапка is { } началоЗначение && конецШапка is { } конецЗначение)
        {
            // Expected closing balance is opening plus deposits minus withdrawals, for example
            // 1000 + 500 − 300 = 1200, compared with the header's closing figure.
            long итог = началоЗначение + поОперациямПопол - поОперациямСпис;
            // This works because only the success message has lowercase "сошлись". The mismatch
            // text is upper-cased and the ordinal Contains does not match it, and both totals must
            // have been present in the header.
            bool обаБьются = сверки.Count == 2 && сверки.All(с => с.Contains("сошлись"));

            if (итог == конецЗначение)
            {
                // ИсходящийОстаток is set only in this branch. In every other case it stays null,
                // while ВходящийОстаток still carries the header value.
                исход = конецЗначение;
                сверки.Add($"Остатки сходятся: {ПомощникВыписок.Показать(началоЗначение, знаков)} на начало, {ПомощникВыписок.Показать(конецЗначение, знаков)} на конец");
            }
            else if (обаБьются)
            {
                сверки.Add("Остатки в шапке банка не бьются с его же оборотами — на разбор это не влияет: пополнения и списания сошлись полностью");
            }
            else
            {
                сверки.Add($"ОСТАТКИ НЕ СХОДЯТСЯ: по операциям выходит {ПомощникВыписок.Показать(итог, знаков)}, в шапке {ПомощникВыписок.Показать(конецЗначение, знаков)}");
                замечания.Add("Итог по операциям не совпал с шапкой — возможно, часть строк не разобралась.");
            }
        }

        return new РазобраннаяВыписка(Банк, счёт, период1, период2, итоговые, сверки, замечания)
        {
            ВходящийОстаток = началоШапка,
            ИсходящийОстаток = исход,
        };
    }

    /// <summary>
    /// На вкладном счёте строки без времени: дата, описание, номер документа, сумма со знаком и остаток;
    /// корреспондентский счёт стоит на следующей строке.
    /// </summary>
    static List<(DateOnly дата, string код, string номер, long сумма, string корСчёт)> ОперацииВклада(List<string> строки, int знаков)
    {
        var результат = new List<(DateOnly дата, string код, string номер, long сумма, string корСчёт)>();
        for (int пересчёт = 0; пересчёт < строки.Count; пересчёт++)
        {
            var сумма1 = ОперацияВкладаРегекс().Match(строки[пересчёт]);
            if (!сумма1.Success) continue;

            var дата = ПомощникВыписок.ДатаИзСтроки(сумма1.Groups[1].Value);
            // The sign is removed before Деньги parses the amount and is read again from the raw
            // group. The regex allows a space after "+" or "-".
            var сумма = ПомощникВыписок.Деньги(сумма1.Groups[4].Value.TrimStart('+', '-'), знаков);
            if (дата is null || сумма is null) continue;

            long знак = сумма1.Groups[4].Value.TrimStart().StartsWith('-') ? -сумма.Value : сумма.Value;
            // The correspondent account is looked for only on the line right after the row, and
            // only its digits are kept. If that line does not match, the account is empty.
            string корСчёт = пересчёт + 1 < строки.Count && КорСчётРегекс().Match(строки[пересчёт + 1]) is { Success: true } к
                ? new string(к.Groups[1].Value.Where(char.IsDigit).ToArray()) : string.Empty;
            результат.Add((дата.Value, сумма1.Groups[2].Value.Trim(), сумма1.Groups[3].Value.Trim(), знак, корСчёт));
        }
        return результат;
    }

    static void Сверка(List<string> сверки, List<string> замечания, string имя, long поОперациям, long? изШапки, int знаков)
    {
        // When the header has no such total, nothing is reported and no remark is added.
        if (изШапки is not { } факт) return;
        сверки.Add(факт == поОперациям
            ? $"{имя} сошлись: {ПомощникВыписок.Показать(факт, знаков)}"
            : $"{имя.ToUpperInvariant()} НЕ СОШЛИСЬ: по операциям {ПомощникВыписок.Показать(поОперациям, знаков)}, в шапке {ПомощникВыписок.Показать(факт, знаков)}");
        if (факт != поОперациям)
            замечания.Add($"{имя} не совпали с шапкой файла — возможно, часть строк не разобралась.");
    }

    // У торговой точки «SBOL» место покупки не восстанавливается — записывать его смысла нет.
    static string МерчантИзОписания(string описание)
    {
        string чистое = БезХвоста(описание);
        // For these two merchant values no place of purchase can be recovered, so an empty string
        // is returned.
        return чистое is "SBOL" or "SBERBANK ONL@IN VKLAD-KARTA" ? string.Empty : чистое;
    }

    // Код авторизации и следующее описание у одной покупки идут следом;
    // после него приписывается «Операция по карте» — и всё это уже есть отдельными полями.
    static string Почистить(string описание, string категория)
    {
        string чистое = БезХвоста(описание);
        // An empty description leaves just the category. For example, category "Супермаркеты" with
        // "PYATEROCHKA. Операция по карте" becomes "Супермаркеты: PYATEROCHKA".
        return чистое.Length > 0 ? категория + ": " + чистое : категория;
    }

    static string БезХвоста(string описание)
    {
        foreach (string хвост in (string[])[". Операция по карте", ". Операция по счету"])
        {
            int конец = описание.IndexOf(хвост, StringComparison.Ordinal);
            // The first suffix found in list order wins. A suffix at position 0 is not cut,
            // because конец must be above zero.
            if (конец > 0) return описание[..конец].Trim();
        }
        return описание.Trim();
    }

    /// <summary>
    /// These are page headers, column titles, footers and lines made only of digits, such as page
    /// numbers. Any of them breaks the description continuation.
    /// </summary>
    static bool Служебная(string строка) =>
        строка.Contains("Продолжение на следующей") || строка.Contains("Расшифровка операций")
        || строка.StartsWith("Выписка по") || строка.StartsWith("Индивидуальная выписка", StringComparison.OrdinalIgnoreCase)
        || строка.Contains("ИТОГО ПО ОПЕРАЦИЯМ") || строка.Contains("ДАТА ОПЕРАЦИИ")
        || строка.Contains("и код авторизации") || строка.Contains("Сумма в валюте")
        || строка.Contains("В валюте счёта") || строка.Contains("www.sberbank.ru")
        || строка.Contains("Действителен") || Regex.IsMatch(строка, @"^\d+$");

    /// <summary>
    /// The amount group accepts spaces as thousand separators and needs exactly two decimals after
    /// a comma, and the line must end with the balance.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4}) (\d{2}:\d{2})\s+(.*?)\s+(\+?)([\d\s]+,\d{2})\s+(-?[\d\s]+,\d{2})$")]
    private static partial Regex ОперацияРегекс();

    /// <summary>
    /// The six digits after the date are read as the authorization code, which then feeds the
    /// fingerprint.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4}) (\d{6})\s+(.+)$")]
    private static partial Regex ОписаниеРегекс();

    /// <summary>
    /// The groups are date, description, document number after "№", signed amount and balance, and
    /// the two digits with a comma before "№" are skipped.
    /// </summary>
    [GeneratedRegex(@"^(\d{2}\.\d{2}\.\d{4})\s+(.+?)\s+\d{2},\s*№\s*(\S+)\s+([+-]\s?[\d\s]*\d,\d{2})\s+(-?[\d\s]+,\d{2})$")]
    private static partial Regex ОперацияВкладаРегекс();

    [GeneratedRegex(@"^к/с\s+([\d\s]+)$")]
    private static partial Regex КорСчётРегекс();

    /// <summary>
    /// The period line must use an em dash between the two dates, or the period is not found.
    /// </summary>
    [GeneratedRegex(@"За период (\d{2}\.\d{2}\.\d{4}) — (\d{2}\.\d{2}\.\d{4})")]
    private static partial Regex ПериодРегекс();

    [GeneratedRegex(@"Остаток на (\d{2}\.\d{2}\.\d{4})\s+(-?[\d\s]+,\d{2})")]
    private static partial Regex ОстатокРегекс();

    /// <summary>
    /// The amount must end the line, so a total followed by any other text is not picked up.
    /// </summary>
    [GeneratedRegex(@"(Пополнение|Списание)\s+([\d\s]+,\d{2})$")]
    private static partial Regex ИтогРегекс();
}
