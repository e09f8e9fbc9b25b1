/*
 * Turns a marketplace cash receipt into a РазобранныйЧек, working either from PDF text lines or
 * from the receipt's printable HTML page. ЭтоЧекWb and ЭтоСтраницаWb only look for marker phrases.
 * Разобрать flattens PDF pages into trimmed, non-empty lines. РазобратьHtml rebuilds lines of the
 * same shape from the page's header columns, product cells and property pairs. Both then call
 * РазобратьСтроки, which makes one pass with flags for being inside the item table and for whether
 * the lines that follow still belong to the last item. Afterwards it checks the item sums against
 * the total and records missing items, total or date as messages rather than exceptions.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using CybeRio.Core;
using CybeRio.Data.ИмпортВыписок;
using static CybeRio.Data.ИмпортВыписок.ПомощникВыписок;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>Разбор чека Wildberries: из текста PDF и из печатной страницы.</summary>
public static partial class РазборЧекаWb
{
    /// <summary>
    /// Requires the receipt heading, matched case-insensitively, and the column word Наименование.
    /// It also requires either the receipt host, or the marketplace domain together with the price
    /// column header. Apart from the heading, all checks are case-sensitive.
    /// </summary>
    public static bool ЭтоЧекWb(string начало) =>
        начало.Contains("Кассовый чек", StringComparison.OrdinalIgnoreCase) &&
        начало.Contains("Наименование") &&
        (начало.Contains("receipt.wb.ru") || (начало.Contains("wildberries.ru") && начало.Contains("Цена, RUB")));

    /// <summary>
    /// Any page with a products-item block and either domain counts; nothing else in the markup is
    /// checked.
    /// </summary>
    public static bool ЭтоСтраницаWb(string html) =>
        html.Contains("products-item") && (html.Contains("receipt.wb.ru") || html.Contains("wildberries.ru"));

    public static РазобранныйЧек Разобрать(List<List<СтрокаPdf>> страницы, string файл)
    {
        // Only each line's trimmed text is kept, in page order. Page boundaries and blank lines
        // are dropped.
        List<string> строки = страницы.SelectMany(с => с).Select(с => с.Текст.Trim()).Where(с => с.Length > 0).ToList();
        return РазобратьСтроки(строки, файл);
    }

    public static РазобранныйЧек РазобратьHtml(string html, string файл)
    {
        // Печатную страницу переводим в строки того же вида, что и текст PDF.
        List<string> строки = ["Кассовый чек"];
        // Each header column's content is split at its <br> tags, so every visual header line
        // becomes a separate text line.
        foreach (Match шапка in КолонкаШапки().Matches(html))
            строки.AddRange(Regex.Split(шапка.Groups[1].Value, @"<br\s*/?>", RegexOptions.IgnoreCase)
                .Select(Текст).Where(с => с.Length > 0));
        // This inserted table header switches РазобратьСтроки into table mode before the item
        // lines that follow.
        строки.Add("№ Наименование Цена Кол. Сумма");

        // Splitting on the class attribute and skipping the first piece gives one block per
        // product. Each block runs up to the next product, so Ячейка searches only within that
        // product.
        foreach (string блок in html.Split("class=\"products-item")[1..])
        {
            string н = Текст(Ячейка(блок, "products-cell_number"));
            // Сноска к названию лежит во вложенном блоке и идёт отдельной строкой.
            string имя = Ячейка(блок, "products-cell_name");
            // A match at index 0 is treated the same as no match.
            int позиция = имя.IndexOf("products-prop-value gray", StringComparison.Ordinal);
            // LastIndexOf('<', позиция) backs up to the start of the tag that carries the footnote
            // class. The name is everything before that tag, and the footnote is the tag onward.
            string название = Текст(позиция > 0 ? имя[..имя.LastIndexOf('<', позиция)] : имя);
            string сноска = позиция > 0 ? Текст(имя[имя.LastIndexOf('<', позиция)..]) : string.Empty;
            string цена = Текст(Ячейка(блок, "products-cell_price"));
            string количество = Текст(Ячейка(блок, "products-cell_count"));
            string сумма = Текст(Ячейка(блок, "products-cell_cost"));
            // The fields are ordered number, name, price, count, sum to fit the Позиция pattern.
            // Price and sum must come out with exactly two decimals and no spaces, or the line is
            // not read as an item.
            строки.Add($"{н} {название} {цена} {количество} {сумма}");
            if (сноска.Length > 0)
                строки.Add(сноска);
            // These cells are added as separate lines after the item, in this order. If the
            // supplier cell's text matches ИннПоставщика, the table logic attaches it to this item
            // and skips the line right after it.
            foreach (string класс in new[]
                     { "products-nds-name", "products-accounting-way", "products-supplier-inn", "products-supplier-name" })
            {
                string значение = Текст(Ячейка(блок, класс));
                if (значение is { Length: > 0 })
                    строки.Add(значение);
            }
        }

        // Each adjacent name/value pair becomes one "name value" line after the items, where the
        // total, payment and fiscal patterns can match it.
        foreach (Match пара in Свойство().Matches(html))
            строки.Add(Текст(пара.Groups[1].Value) + " " + Текст(пара.Groups[2].Value));
        return РазобратьСтроки(строки, файл);
    }

    /// <summary>Отдельные строки чека — для разбора чека из PDF и из HTML.</summary>
    private static РазобранныйЧек РазобратьСтроки(List<string> строки, string файл)
    {
        List<string> ошибки = [];
        List<string> сходства = [];
        List<ПозицияЧека> позиции = [];
        DateOnly? дата = null;
        string время = string.Empty, кассир = string.Empty, иннПродавца = string.Empty;
        string фн = string.Empty, фд = string.Empty, фп = string.Empty;
        // All amounts are in kopecks as produced by Число.
        long итого = 0, наличными = 0, безналичными = 0, предоплатой = 0;
        // Only a line starting with Возврат прихода changes the kind; nothing sets it back.
        ВидЧека вид = ВидЧека.Приход;
        // таблица is true between the table header and the Итого line. дляПоставщика lets
        // continuation lines extend the last item's name. поставщик marks that the previous line
        // was the supplier ИНН.
        bool таблица = false, поставщик = false, дляПоставщика = false;

        foreach (string строка in строки)
        {
            // Page footers, the bare receipt link and a lone currency line are dropped before any
            // other check.
            if (Колонтитул().IsMatch(строка) || строка.StartsWith("https://receipt.wb.ru") || строка == "RUB")
                continue;
            if (строка.StartsWith("Возврат прихода", StringComparison.OrdinalIgnoreCase))
                вид = ВидЧека.ВозвратПрихода;
            // Only the first yyyy-MM-dd HH:mm pair is taken, and the line still goes on to the
            // checks below.
            if (дата is null && ДатаВремя().Match(строка) is { Success: true } дв)
            {
                дата = DateOnly.ParseExact(дв.Groups[1].Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                время = дв.Groups[2].Value;
            }

            // Реквизиты и ИНН продавца ищутся только до таблицы позиций.
            if (!таблица && позиции.Count == 0)
            {
                // Only the first line starting with a legal form is stored, in the кассир field.
                if (кассир.Length == 0 && Юрлицо().IsMatch(строка))
                {
                    // Юрлицо и «Кассир …» нередко встают в одну строку подряд.
                    int хвост = строка.IndexOf(" Кассир", StringComparison.Ordinal);
                    // When " Кассир" appears after the start, only the text before it is kept.
                    кассир = (хвост > 0 ? строка[..хвост] : строка).Trim();
                }
                // Matches only "ИНН " directly followed by 10 or 12 digits, so a supplier line
                // starting "ИНН продавца" is not taken here.
                if (иннПродавца.Length == 0 && ИннПродавцаЧека().Match(строка) is { Success: true } иннП)
                    иннПродавца = иннП.Groups[1].Value;
            }

            // Either header form turns table mode on, and the header line is consumed.
            if (строка.StartsWith("№ Наименование") || (строка.StartsWith("№ ") && строка.Contains("Наименование")))
            {
                таблица = true;
                continue;
            }
            // The total closes the table, so the lines after it are no longer read as items or
            // name continuations. A later Итого line overwrites the value.
            if (ИтогоСуммой().Match(строка) is { Success: true } итог)
            {
                // The pattern guarantees a parsable number. For example, "Итого 1234.50" gives
                // 123450.
                итого = Число(итог.Groups[1].Value)!.Value;
                таблица = false;
            }
            else if (Оплата().Match(строка) is { Success: true } оплата)
            {
                long сумма = Число(оплата.Groups[2].Value)!.Value;
                // A repeated payment line replaces the earlier value rather than adding to it.
                // Предоплатой and every Аванс word land in предоплатой.
                switch (оплата.Groups[1].Value)
                {
                    case "Электронными": безналичными = сумма; break;
                    case "Наличными": наличными = сумма; break;
                    default: предоплатой = сумма; break;
                }
            }
            else if (Фискальное().Match(строка) is { Success: true } фискальный)
                switch (фискальный.Groups[1].Value)
                {
                    case "ФД": фд = фискальный.Groups[2].Value; break;
                    case "ФН": фн = фискальный.Groups[2].Value; break;
                    default: фп = фискальный.Groups[2].Value; break;
                }
            else if (таблица && Позиция().Match(строка) is { Success: true } поз
                     && Число(поз.Groups["цена"].Value) is { } цена
                     && Число(поз.Groups["сумма"].Value) is { } сумма
                     && decimal.TryParse(поз.Groups["кол"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal кол))
            {
                позиции.Add(new ПозицияЧека(поз.Groups["имя"].Value.Trim(),
                    цена, кол <= 0 ? decimal.One : кол, сумма));
                // Lines after an item may extend its name until a service line appears.
                дляПоставщика = true;
                поставщик = false;
            }
            else if (таблица && позиции.Count > 0)
            {
                // ИНН поставщика идёт после позиций: продавцов у чека может быть несколько.
                if (ИннПоставщика().Match(строка) is { Success: true } иннПоставщика)
                {
                    // The record is replaced by a with-copy that carries the supplier ИНН.
                    позиции[^1] = позиции[^1] with { ИннПоставщика = иннПоставщика.Groups[1].Value };
                    поставщик = true;
                    continue;
                }
                // The single line right after the supplier ИНН is skipped and never joined to the
                // name.
                if (поставщик)
                {
                    поставщик = false;
                    continue;
                }
                // Codes, VAT lines, settlement-sign lines and ПОВЕРЕННЫЙ stop name continuation
                // until the next item line turns it back on.
                if (Код().IsMatch(строка) || строка.StartsWith("НДС") ||
                    ПризнакРасчёта().IsMatch(строка) || строка == "ПОВЕРЕННЫЙ")
                    дляПоставщика = false;
                else if (дляПоставщика)
                    позиции[^1] = позиции[^1] with { Название = позиции[^1].Название + " " + строка };
            }
        }

        // Problems are collected as messages, and the result is returned with whatever was found.
        if (позиции.Count == 0)
            ошибки.Add("В чеке не нашлось ни одной позиции: ожидалась таблица «Наименование · Цена · Кол. · Сумма».");
        if (итого == 0)
            ошибки.Add("Не нашлась строка «Итого» с суммой чека.");
        else
        {
            // Item sums are compared with the total exactly, with no tolerance.
            long покрыто = позиции.Sum(п => п.Сумма);
            if (покрыто == итого)
                сходства.Add($"Позиции сходятся с итогом: {CybeRio.Core.Деньги.Показать(итого)}");
            else
                ошибки.Add($"Позиции дают {CybeRio.Core.Деньги.Показать(покрыто)}, а «Итого» — {CybeRio.Core.Деньги.Показать(итого)}.");
        }
        if (дата is null)
            ошибки.Add("Дата чека не нашлась.");

        // МестоРасчётов is fixed; Файл is passed through unchanged.
        return new РазобранныйЧек(вид, кассир, иннПродавца, дата, время, итого, позиции, сходства, ошибки)
        {
            Наличными = наличными,
            Безналичными = безналичными,
            Предоплатой = предоплатой,
            Фн = фн,
            Фд = фд,
            Фп = фп,
            МестоРасчётов = "wildberries.ru",
            Файл = файл,
        };
    }

    /// <summary>Содержимое ячейки с учётом вложенных блоков <c>&lt;div&gt;</c>.</summary>
    private static string Ячейка(string html, string класс)
    {
        // Takes the first occurrence of the class name anywhere in the text. Content starts after
        // the next '>'; if there is none, IndexOf gives -1 and content starts at 0.
        int старт = html.IndexOf(класс, StringComparison.Ordinal);
        if (старт < 0)
            return string.Empty;
        int начало = html.IndexOf('>', старт) + 1;
        // Depth starts at 1 for the div holding the class. Each "<div" raises it and each "</div>"
        // lowers it, so the loop stops just past the matching close tag.
        int глубина = 1, позиция = начало;
        while (глубина > 0)
        {
            int откр = html.IndexOf("<div", позиция, StringComparison.OrdinalIgnoreCase);
            int закр = html.IndexOf("</div>", позиция, StringComparison.OrdinalIgnoreCase);
            // With no closing tag left, the rest of the string is returned.
            if (закр < 0)
                return html[начало..];
            if (откр >= 0 && откр < закр)
            {
                глубина++;
                позиция = откр + 4;
            }
            else
            {
                глубина--;
                позиция = закр + 6;
            }
        }
        // позиция is just past the matching "</div>", so subtracting its 6 characters leaves the
        // inner content. For example, 'x">a<div>b</div></div>' gives "a<div>b</div>".
        return html[начало..(позиция - 6)];
    }

    /// <summary>
    /// Tags become spaces before entities are decoded, so a decoded "&amp;lt;" survives as text.
    /// The result then goes through Сжать.
    /// </summary>
    private static string Текст(string html) =>
        Сжать(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")));

    /// <summary><c>5.38</c> → 538 копеек; пробелы отбрасываются.</summary>
    private static long? Число(string текст) =>
        decimal.TryParse(текст.Replace(" ", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal рубли)
            ? (long)Math.Round(рубли * 100m)
            : null;

    /// <summary>
    /// The lazy match stops at the first "&lt;/div&gt;", so a header column with nested divs is cut
    /// at its first inner close tag.
    /// </summary>
    [GeneratedRegex(
        "class=\"check-header-column[^\"]*\"[^>]*>(.*?)</div>",
        RegexOptions.Singleline)]
    private static partial Regex КолонкаШапки();

    /// <summary>
    /// Name and value must be adjacent divs separated only by whitespace.
    /// </summary>
    [GeneratedRegex(
        "<div class=\"property-name[^\"]*\">(.*?)</div>\\s*<div class=\"property-value[^\"]*\">(.*?)</div>",
        RegexOptions.Singleline)]
    private static partial Regex Свойство();

    /// <summary>
    /// A footer starts with a dd.MM.yyyy, HH:mm stamp followed by the receipt host.
    /// </summary>
    [GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4}, \d{2}:\d{2} receipt\.wb\.ru")]
    private static partial Regex Колонтитул();

    /// <summary>
    /// Not anchored, so the first date-and-time pair anywhere in a line counts.
    /// </summary>
    [GeneratedRegex(@"(\d{4}-\d{2}-\d{2}) (\d{2}:\d{2})")]
    private static partial Regex ДатаВремя();

    /// <summary>«ООО …», «ИП …» в начале строки — реквизиты продавца в шапке чека.</summary>
    [GeneratedRegex(@"^(?:ООО|ОАО|АО|ПАО|ЗАО|ИП)\s")]
    private static partial Regex Юрлицо();

    /// <summary>
    /// The \b keeps an 11-digit run from matching as its first ten digits.
    /// </summary>
    [GeneratedRegex(@"^ИНН (\d{10}|\d{12})\b")]
    private static partial Regex ИннПродавцаЧека();

    /// <summary>ИНН поставщика — после позиции.</summary>
    [GeneratedRegex(@"^ИНН продавца (\d{10}|\d{12})")]
    private static partial Regex ИннПоставщика();

    /// <summary>
    /// Anchored at both ends. The amount may have no spaces, and either no fraction or exactly two
    /// digits.
    /// </summary>
    [GeneratedRegex(@"^Итого (\d+(?:\.\d{2})?)$")]
    private static partial Regex ИтогоСуммой();

    /// <summary>
    /// Matches only a whole line of one payment word and one amount.
    /// </summary>
    [GeneratedRegex(@"^(Электронными|Наличными|Предоплатой|Аванс[а-я]*) (\d+(?:\.\d{2})?)$")]
    private static partial Regex Оплата();

    /// <summary>
    /// An optional leading "№ " is allowed, and the value must be digits only.
    /// </summary>
    [GeneratedRegex(@"^(?:№ )?(ФД|ФН|ФПД) (\d+)$")]
    private static partial Regex Фискальное();

    /// <summary>
    /// The number has 1 to 3 digits. The lazy name leaves price, count and sum to be taken from the
    /// end of the line.
    /// </summary>
    [GeneratedRegex(@"^(?<н>\d{1,3}) (?<имя>.+?) (?<цена>\d+\.\d{2}) (?<кол>\d+(?:\.\d+)?) (?<сумма>\d+\.\d{2})$")]
    private static partial Regex Позиция();

    /// <summary>
    /// Matches up to 40 non-slash characters, then a slash and the start of a settlement-type word.
    /// </summary>
    [GeneratedRegex("^[^/]{1,40}/(?:Полный расч|Частичн|Предоплат|Аванс|Передача|Оплата кредита)")]
    private static partial Regex ПризнакРасчёта();

    /// <summary>Код товара и код поиска: одно длинное слово без пробелов, с цифрой.</summary>
    [GeneratedRegex(@"^(?=[^\s]*\d)[\w.\-]{10,}$")]
    private static partial Regex Код();
}
