/*
 * Turns a saved OFD receipt, either a mail file or an HTML page, into a РазобранныйЧек with all
 * money held as long kopecks. Тело first recovers the HTML text: a page is decoded with its meta
 * charset, while a mail file has its first text/html MIME part cut out and decoded by its transfer
 * encoding and charset. That HTML is then read two ways: Ячейки gives rows of cell texts for
 * keyword lookups, and БезРазметки gives one flat string for patterns that cross cells. Items come
 * from the five-cell table or, when that finds none, from numbered blocks. Totals, payments, date,
 * seller and fiscal numbers are then added, and each gap or mismatch becomes a note instead of an
 * exception.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using CybeRio.Core;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Разбирает ОФД-чек из письма (.eml / .mhtml) или сохранённой страницы (.html).
/// Позиции берутся из таблицы «Наименование · Цена за ед. · Кол. · Сумма»
/// или, если её нет, из блоков «N: наименование». Сумма позиций сверяется
/// с «ИТОГО».
/// </summary>
public static partial class РазборЧекаПисьма
{
    /// <summary>
    /// Only the extension is checked, ignoring case, so any file with one of these extensions
    /// passes; ЭтоЧекПоТексту is the check that looks at the content.
    /// </summary>
    public static bool ПохожНаПисьмо(string путь) =>
        Path.GetExtension(путь).ToLowerInvariant() is ".eml" or ".html" or ".htm" or ".mhtml" or ".mht";

    /// <summary>
    /// Лежит ли в письме кассовый чек ОФД: слова «Кассовый чек» и фискальный
    /// признак или номер ФН.
    /// </summary>
    internal static bool ЭтоЧекПоТексту(string html)
    {
        if (html.Length == 0)
            return false;
        // Tags are stripped and whitespace collapsed first, so a phrase broken across tags or
        // lines still matches as one string.
        var текст = БезРазметки(html);
        return текст.Contains("Кассовый чек", StringComparison.OrdinalIgnoreCase)
               && (ФискальныйПризнак().IsMatch(текст) || НомерФн().IsMatch(текст));
    }

    /// <summary>
    /// Reads and decodes the file through Тело, then parses the text with the overload below, which
    /// takes the HTML directly.
    /// </summary>
    public static РазобранныйЧек Разобрать(string путь) =>
        Разобрать(путь, Тело(путь));

    internal static РазобранныйЧек Разобрать(string путь, string html)
    {
        var имя = Path.GetFileName(путь);
        // An empty body, including a mail file with no text/html part, gives a receipt whose only
        // content is this note.
        if (html.Length == 0)
            return Пустой(имя, "Письмо пустое.");

        // Both views are built up front: the cell rows feed the item, total and seller lookups,
        // and the flat text feeds the regex searches for date, fiscal numbers and site.
        var строки = Ячейки(html);
        var текст = БезРазметки(html);

        // Problems go into замечания and confirmations into понялось; both lists pass straight
        // into the result.
        var замечания = new List<string>();
        var понялось = new List<string>();

        var позиции = new List<ПозицияЧека>();
        /*
         Табличный вариант: строка = номер, наименование, цена за единицу,
         количество, сумма. Если в пятой ячейке не число, сумма берётся из
         первой числовой ячейки дальше.
        */
        foreach (var ячейки in строки)
        {
            // A data row needs at least five cells and a first cell of one to three digits with an
            // optional dot, such as «3» or «3.», so header and total rows are skipped.
            if (ячейки.Length < 5 || !НомерПозиции().IsMatch(ячейки[0]))
                continue;
            var название = БезСлужебного(ячейки[1]);
            if (название.Length == 0)
                continue;
            // Cell 2 and cell 4 go into the second and fourth constructor arguments, the same
            // places where ПозицииБлоками passes the unit price and the line total.
            var сумма = Сумма(ячейки[2]);
            // If cell 4 is not a number, the first numeric cell after it is used; for example,
            // cells «…, 200.00, 1, ␠, 200.00» take the last one.
            var цена = Сумма(ячейки[4]) ?? ячейки.Skip(5).Select(Сумма).FirstOrDefault(с => с.HasValue);
            // The quantity cell is parsed with the invariant culture after commas become dots, so
            // «0,5» reads as 0.5.
            if (сумма == null || цена == null ||
                !decimal.TryParse(ячейки[3].Replace(',', '.'), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var коли))
            {
                // An unreadable row is noted and skipped; the remaining rows are still parsed.
                замечания.Add($"Строка «{название}» не разобралась: числа непонятны.");
                continue;
            }

            // A zero or negative quantity is stored as 1.
            позиции.Add(new ПозицияЧека(название, сумма.Value, коли > 0 ? коли : 1, цена.Value));
        }

        /*
         Другой вариант ОФД: одна ячейка — позиция целиком:
           «4: ОБУВЬ ДЛЯ ВОЛЕЙБОЛА БЕЛАЯ, Артикул 150079
             1 шт x 200 =200
             Общая стоимость позиции (с учётом скидок и наценок) 200»
        */
        var безТаблицы = позиции.Count == 0;
        // The block format is tried only when the table gave no items at all, so a table with even
        // one row takes priority.
        if (безТаблицы)
            ПозицииБлоками(строки, позиции, замечания);

        // A row starting with «ИТОГО» takes priority over «ВСЕГО»; if neither exists the total is
        // 0, which produces the missing-total note below.
        long итог = ПоСтроке(строки, "ИТОГО") ?? ПоСтроке(строки, "ВСЕГО") ?? 0L;
        var наличными = ПоСтроке(строки, "Наличные") ?? 0L;
        var безналично = ПоСтроке(строки, "Электронные") ?? 0L;
        // Первое skips both missing and zero values, so a «Предоплата 0.00» row does not hide a
        // non-zero «Платежная карта» row.
        var предоплатой = Первое(ПоСтроке(строки, "Предоплата"), ПоСтроке(строки, "Платежи"),
            ПоСтроке(строки, "Платежная карта"), ПоСтроке(строки, "Оплата картой"));
        var бонусами = Первое(ПоСтроке(строки, "Бонусы"), ПоСтроке(строки, "Подарки"),
            ПоСтроке(строки, "Списание бонусов"));

        var вид = Вид(строки, текст);
        var (дата, время) = ДатаИВремя(строки, текст);

        var (продавец, инн) = Продавец(строки);
        // The text fallback is used only when no cell held an INN at all; an INN found with an
        // empty name still blocks it.
        if (инн.Length == 0) (продавец, инн) = ПродавецТекстом(текст);

        // Only the block format looks for a payment site; Цифры returns the captured domain here,
        // which is then lowercased.
        var местоРасчётов = безТаблицы
            ? Цифры(МестоСайт(), текст).ToLowerInvariant()
            : string.Empty;
        // Each number is the first match anywhere in the flat text, or empty when nothing matches.
        var фн = Цифры(НомерФн(), текст);
        var фд = Цифры(НомерФд(), текст);
        var фп = Цифры(ФискальныйПризнак(), текст);

        if (позиции.Count == 0)
            замечания.Add("В письме не нашлось ни одной позиции чека: ожидалась таблица «Наименование · Цена за ед. · Кол. · Сумма».");
        if (итог == 0)
            замечания.Add("Не нашлась строка «ИТОГО» с суммой чека.");
        else
        {
            // The check is exact and in kopecks, with no tolerance: items of 199.90 and 100.10
            // give 30000, which equals an «ИТОГО» of 300.00.
            var свели = позиции.Sum(п => п.Сумма);
            if (свели == итог)
                понялось.Add($"Позиции сходятся с итогом: {Деньги.Показать(итог)}");
            else
                замечания.Add($"Позиции дают {Деньги.Показать(свели)}, а «ИТОГО» — {Деньги.Показать(итог)}: расхождение {Деньги.Показать(итог - свели, 2, true)}.");
        }
        if (дата == null)
            замечания.Add("Дата чека не нашлась.");
        if (фн.Length == 0 || фд.Length == 0 || фп.Length == 0)
            замечания.Add("В письме не нашлось ФН, ФД или ФПД — чек узнаётся по дате, сумме и продавцу.");

        return new РазобранныйЧек(вид, продавец, инн, дата, время, итог, позиции, понялось, замечания)
        {
            Наличными = наличными,
            Безналичными = безналично,
            Предоплатой = предоплатой,
            Бонусами = бонусами,
            Фн = фн,
            Фд = фд,
            Фп = фп,
            Файл = имя,
            МестоРасчётов = местоРасчётов,
        };
    }

    /// <summary>
    /// ОФД без таблицы: позиция — ячейка «4: наименование», затем
    /// «1 шт x 200 =200» и «Общая стоимость позиции … 200».
    /// </summary>
    private static void ПозицииБлоками(List<string[]> строки,
        List<ПозицияЧека> позиции, List<string> замечания)
    {
        // Only the first cell of each row is examined; Ячейки never keeps a row without cells, so
        // index 0 always exists.
        for (int р = 0; р < строки.Count; р++)
        {
            // The header must contain a letter after the colon, so a cell like «1: 200» does not
            // start an item.
            var заголовок = ПозицияБлоком().Match(строки[р][0]);
            if (!заголовок.Success)
                continue;
            var название = заголовок.Groups[2].Value.Trim();

            decimal? коли = null;
            long? цена = null;
            long? сумма = null;
            var мера = string.Empty;

            // The item's details run until the next item header or a row starting with «ИТОГ»,
            // which also covers «ИТОГО».
            for (int д = р + 1; д < строки.Count; д++)
            {
                var строка = строки[д][0];
                if (ПозицияБлоком().IsMatch(строка) ||
                    строка.StartsWith("ИТОГ", StringComparison.OrdinalIgnoreCase))
                    break;

                // Only the first quantity-times-price line of an item is used.
                if (коли == null)
                {
                    // Example: «1 шт x 200 =200» gives quantity 1, unit «шт» and price 20000
                    // kopecks; Latin x, Cyrillic х, X, × and * are all accepted as the multiplier.
                    var п = КолХЦена().Match(строка);
                    if (п.Success &&
                        decimal.TryParse(п.Groups[1].Value.Replace(',', '.'), NumberStyles.Float,
                            CultureInfo.InvariantCulture, out var к))
                    {
                        коли = к;
                        // Trailing dots are removed from the unit, so «шт.» becomes «шт».
                        мера = п.Groups[2].Value.TrimEnd('.');
                        цена = Сумма(п.Groups[3].Value);
                        // This skips the total-line test for a row that was already read as the
                        // quantity line.
                        continue;
                    }
                }
                if (сумма == null && строка.StartsWith("Общая стоимость позиции", StringComparison.OrdinalIgnoreCase))
                    сумма = строки[д].Skip(1).Select(Сумма).LastOrDefault(с => с.HasValue);
            }

            // An item with neither price nor total is dropped; it is noted only when a quantity
            // line matched but its price could not be parsed.
            if (цена == null && сумма == null)
            {
                if (коли != null)
                    замечания.Add($"Строка «{название}» не разобралась: числа непонятны.");
                continue;
            }
            var количество = коли is > 0 ? коли.Value : 1m;
            // Without a stated total, the line total is quantity times price rounded away from
            // zero: 1.5 × 3333 = 4999.5, which rounds to 5000. At least one of the two values is
            // set at this point, so the null-forgiving operator is reached only with a price.
            var итогПозиции = сумма ?? (long)Math.Round(количество * цена!.Value, MidpointRounding.AwayFromZero);
            // When there was no quantity line, the unit price falls back to the line total.
            позиции.Add(new ПозицияЧека(название, цена ?? итогПозиции, количество, итогПозиции) { Мера = мера });
        }
    }

    /// <summary>
    /// В строке наименования ОФД бывают служебные хвосты («ИНН поставщика»,
    /// «Признак способа/предмета расчёта»): их отрезают; агентское «… АГЕНТ»
    /// тоже обрезается, чтобы совпадал ключ сопоставления.
    /// </summary>
    internal static string БезСлужебного(string название)
    {
        // A tail counts only when whitespace comes before it, and the name is cut at the first
        // such tail: «Молоко ИНН поставщика 7700…» becomes «Молоко».
        var служебное = СлужебноеВНазвании().Match(название);
        var н = (служебное.Success ? название[..служебное.Index] : название).Trim();
        // The agent suffix is matched case-sensitively and must have a space before it.
        return н.EndsWith(" АГЕНТ", StringComparison.Ordinal)
            ? н[..^" АГЕНТ".Length].Trim()
            : н;
    }

    /// <summary>
    /// The kind is Непонятно, the total is zero, and the given text is the only note.
    /// </summary>
    private static РазобранныйЧек Пустой(string имя, string замечание) =>
        new(ВидЧека.Непонятно, string.Empty, string.Empty, null, string.Empty, 0,
            Array.Empty<ПозицияЧека>(), Array.Empty<string>(), [замечание]) { Файл = имя };

    /// <summary>
    /// Return receipts are checked first; a «Расход» sentence or a row whose first cell is exactly
    /// «Расход» means Расход; anything else is reported as Приход.
    /// </summary>
    private static ВидЧека Вид(List<string[]> строки, string весь)
    {
        if (весь.Contains("Возврат прихода", StringComparison.OrdinalIgnoreCase))
            return ВидЧека.ВозвратПрихода;
        if (весь.Contains("Возврат расхода", StringComparison.OrdinalIgnoreCase))
            return ВидЧека.ВозвратРасхода;
        if (весь.Contains("чек. Расход", StringComparison.OrdinalIgnoreCase) ||
            строки.Any(с => с.Length >= 2 && с[0].Equals("Расход", StringComparison.OrdinalIgnoreCase)))
            return ВидЧека.Расход;
        return ВидЧека.Приход;
    }

    /// <summary>
    /// Дата и время чека: сначала из ячейки со «Сменой» или «Чек №», затем из
    /// строки таблицы со сменой или видом расчёта, в конце — первая дата во
    /// всём тексте.
    /// </summary>
    private static (DateOnly? дата, string время) ДатаИВремя(List<string[]> строки, string весь)
    {
        // Cells from all rows are flattened, and the first cell mentioning a shift or a receipt
        // number that also holds a date and time wins.
        foreach (var строка in строки.SelectMany(с => с))
            if (строка.Contains("Смена", StringComparison.OrdinalIgnoreCase)
                || строка.Contains("Чек №", StringComparison.OrdinalIgnoreCase))
            {
                var (дата, время) = ParseDateTime(строка);
                if (дата != null)
                    return (дата, время);
            }
        foreach (var ячейки in строки)
        {
            if (ячейки.Any(я => я.StartsWith("Смена", StringComparison.OrdinalIgnoreCase)))
            {
                // The row's cells are joined with spaces, so a date and a time in neighbouring
                // cells can still match together.
                var (дата, время) = ParseDateTime(string.Join(" ", ячейки));
                if (дата != null)
                    return (дата, время);
            }
        }
        foreach (var ячейки in строки)
        {
            if (ячейки.Length >= 2 && ячейки[0] is { } название &&
                (название.StartsWith("Приход", StringComparison.OrdinalIgnoreCase) ||
                 название.StartsWith("Расход", StringComparison.OrdinalIgnoreCase) ||
                 название.StartsWith("Возврат", StringComparison.OrdinalIgnoreCase)))
            {
                var (дата, время) = ParseDateTime(string.Join(" ", ячейки));
                if (дата != null)
                    return (дата, время);
            }
        }
        // The last resort is the first date-time pair in the whole text, and it may return no
        // date.
        return ParseDateTime(весь);
    }

    /// <summary>«31.10.2025 15:59» → дата и время; без даты — пусто.</summary>
    internal static (DateOnly? дата, string время) ParseDateTime(string текст)
    {
        // The pattern needs a date, then whitespace, then a time, so a date without a time finds
        // nothing.
        var совпало = ДатаВремя().Match(текст);
        if (!совпало.Success)
            return (null, string.Empty);
        // Two-digit years are accepted, so «31.10.25 9:05» gives the date 31 October 2025 and the
        // time «9:05» as written. An impossible date such as «31.02.2025» keeps the time but has
        // no date.
        if (!DateOnly.TryParseExact(совпало.Groups[1].Value, new[] { "dd.MM.yyyy", "dd.MM.yy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var дата))
            return (null, совпало.Groups[2].Value);
        return (дата, совпало.Groups[2].Value);
    }

    private static (string продавец, string инн) Продавец(List<string[]> строки)
    {
        // The first cell in row order that contains an INN of 10–12 digits decides the result,
        // even if no name is found.
        for (int р = 0; р < строки.Count; р++)
            foreach (var ячейка in строки[р])
            {
                var совпало = СтрокаИнн().Match(ячейка);
                if (!совпало.Success)
                    continue;
                // Text before «ИНН», trimmed of separator characters, is taken as the seller name.
                var префикс = ячейка[..совпало.Index].Trim(' ', ',', '·', '—', '-');
                // Название с формой юрлица может стоять в ячейке слева.
                if (префикс.Length == 0 && Array.IndexOf(строки[р], ячейка) is > 0 and var слева && ФормаЮрлица().IsMatch(строки[р][слева - 1]))
                    префикс = строки[р][слева - 1].Trim();
                if (префикс.Length == 0)
                {
                    // Название с формой юрлица может стоять в одной из трёх строк выше.
                    for (int д = р - 1; префикс.Length == 0 && д >= Math.Max(0, р - 3); д--)
                        if (ФормаЮрлица().IsMatch(строки[д][0]))
                            префикс = строки[д][0].Trim();
                }
                return (префикс, совпало.Groups[1].Value);
            }
        return (string.Empty, string.Empty);
    }

    /// <summary>
    /// Продавец из сплошного текста: форма юрлица с названием прямо перед «ИНН».
    /// </summary>
    private static (string, string) ПродавецТекстом(string весь)
    {
        // Unlike ФормаЮрлица, this pattern is case-sensitive; the name is at most 160 characters
        // without angle brackets and is matched lazily up to «ИНН».
        var совпало = ПродавецПередИнн().Match(весь);
        return совпало.Success
            ? (совпало.Groups[1].Value.Trim(' ', ',', '·'), совпало.Groups[2].Value)
            : (string.Empty, string.Empty);
    }

    /// <summary>
    /// Сумма из строки, чья первая ячейка начинается со слова (строки про НДС
    /// пропускаются). Ищем с правого края: берётся самая правая ячейка,
    /// которая разбирается числом.
    /// </summary>
    private static long? ПоСтроке(List<string[]> строки, string слово)
    {
        // The first row whose first cell starts with the word wins, ignoring case, and rows that
        // mention НДС are skipped; example: «ИТОГО | ␠ | =3 580.00» gives 358000.
        foreach (var ячейки in строки)
        {
            if (ячейки.Length < 2 || !ячейки[0].StartsWith(слово, StringComparison.OrdinalIgnoreCase)
                                  || ячейки[0].Contains("НДС", StringComparison.OrdinalIgnoreCase))
                continue;
            for (int к = ячейки.Length - 1; к >= 1; к--)
                if (Сумма(ячейки[к]) is { } с)
                    return с;
        }
        return null;
    }

    /// <summary>
    /// All candidates missing or zero gives 0.
    /// </summary>
    private static long Первое(params long?[] варианты) => варианты.FirstOrDefault(в => в is not null and not 0) ?? 0;

    private static string Цифры(Regex образец, string весь)
    {
        var совпало = образец.Match(весь);
        // Берётся первая непустая группа: у образца может быть несколько вариантов.
        if (!совпало.Success)
            return string.Empty;
        // ФискальныйПризнак has two alternatives, and «ФП: 123» fills only the second group, so
        // the first group with a value is returned.
        for (int к = 1; к < совпало.Groups.Count; к++)
            if (совпало.Groups[к].Success && совпало.Groups[к].Value.Length > 0)
                return совпало.Groups[к].Value;
        return string.Empty;
    }

    /// <summary>«3 580.00», «1,599.50», «-500.00» → копейки.</summary>
    private static long? Сумма(string текст)
    {
        // Leading «=», non-breaking and narrow non-breaking spaces and ordinary spaces are removed
        // before parsing.
        var чисто = текст.Trim().TrimStart('=').Replace('\u00A0', ' ').Replace('\u202F', ' ')
            .Replace(" ", string.Empty);
        // Запятая перед точкой — разделитель тысяч («1,599.50»), иначе — дробная часть.
        чисто = чисто.IndexOf(',') < чисто.IndexOf('.') ? чисто.Replace(",", string.Empty) : чисто.Replace(',', '.');
        // This guard allows only an optional minus sign, digits and an optional fraction; it
        // rejects the exponents and units that NumberStyles.Float alone would not fully screen
        // out.
        if (чисто.Length == 0 || !ЧислоЦеликом().IsMatch(чисто))
            return null;
        // Rounding is away from zero: 1.005 roubles gives 100.5, which becomes 101 kopecks.
        return decimal.TryParse(чисто, NumberStyles.Float, CultureInfo.InvariantCulture, out var рубли)
            ? (long)Math.Round(рубли * 100, MidpointRounding.AwayFromZero)
            : null;
    }

    /// <summary>Ячейки таблицы чека: строка на &lt;tr&gt;, фрагмент на &lt;td&gt;/&lt;th&gt;.</summary>
    internal static List<string[]> Ячейки(string html)
    {
        var результат = new List<string[]>();
        // Splitting on «<tr» without case leaves the text before the first row as piece zero,
        // which Skip(1) drops.
        foreach (var строка in Regex.Split(html, "<tr", RegexOptions.IgnoreCase).Skip(1))
        {
            // Any tag starting with «<td» or «<th» opens a new fragment.
            var фрагменты = Regex.Split(строка, "<t[dh]", RegexOptions.IgnoreCase)
                .Skip(1).Select(ЯчейкаТекстом).ToArray();
            // Rows with no cells are dropped; later code that reads the first cell of every row
            // depends on this.
            if (фрагменты.Length > 0)
                результат.Add(фрагменты);
        }
        return результат;
    }

    private static string ЯчейкаТекстом(string кусок)
    {
        // Everything up to the end of the opening tag, including attributes, is removed, and the
        // text is cut at the first «</t».
        var начало = кусок.IndexOf('>');
        if (начало >= 0)
            кусок = кусок[(начало + 1)..];
        var конец = кусок.IndexOf("</t", StringComparison.OrdinalIgnoreCase);
        return БезРазметки(конец >= 0 ? кусок[..конец] : кусок);
    }

    /// <summary>Текст без тегов и HTML-сущностей, пробелы схлопнуты.</summary>
    private static string БезРазметки(string html)
    {
        // Line-level tags become spaces before all tags are removed, so words from neighbouring
        // blocks do not run together.
        var текст = Перенос().Replace(html, " ");
        текст = Тег().Replace(текст, string.Empty);
        // Entities are decoded after tags are removed, so an encoded «&lt;b&gt;» stays as text.
        текст = WebUtility.HtmlDecode(текст);
        return Пробелы().Replace(текст.Replace('\u00A0', ' '), " ").Trim();
    }

    /// <summary>Текст письма без разметки.</summary>
    internal static string ТекстПисьма(string путь)
        => БезРазметки(Тело(путь));

    /// <summary>
    /// HTML-текст письма в нужной кодировке: у .html/.htm она берётся из
    /// meta-тега, у писем — из заголовков HTML-части
    /// («Content-Type: text/html; charset="windows-1251"»).
    /// </summary>
    internal static string Тело(string путь)
    {
        // Latin1 maps each byte to one character from 0 to 255 without loss, so Раскодировать can
        // get the exact bytes back before applying the real charset.
        var сырое = Латиница.GetString(File.ReadAllBytes(путь));
        var расширение = Path.GetExtension(путь).ToLowerInvariant();
        if (расширение is ".html" or ".htm")
        {
            var метаКодировка = КодировкаИзМеты(сырое);
            return Раскодировать(сырое, "8bit", метаКодировка);
        }
        // Every extension other than .html or .htm, including unknown ones, is treated as a MIME
        // message.
        return HtmlЧасть(сырое);
    }

    private static string HtmlЧасть(string сырое)
    {
        /*
         Границы собираются из всех boundary=… письма, в том числе вложенных:
         тело HTML-части читается до первой встреченной границы.
        */
        var границы = Граница().Matches(сырое)
            .Select(м => "--" + м.Groups[1].Value.Trim())
            .Where(г => г.Length > 2).ToHashSet(StringComparer.Ordinal);

        var строки = сырое.Split('\n');
        for (int р = 0; р < строки.Length; р++)
        {
            // Only the first text/html part is used, because the method returns from inside the
            // loop.
            if (!строки[р].StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase)
                || !строки[р].Contains("text/html", StringComparison.OrdinalIgnoreCase))
                continue;

            string кодировка = "8bit", имяКодировки = "utf-8";
            int д = р;
            // The header block runs from the Content-Type line to the first blank line, so a
            // charset or transfer encoding written on later header lines is also found.
            for (;
                 д < строки.Length && строки[д].Trim('\r', ' ').Length > 0;
                 д++)
            {
                var кодировкаЧасти = Charset().Match(строки[д]);
                if (кодировкаЧасти.Success)
                    имяКодировки = кодировкаЧасти.Groups[1].Value;
                if (строки[д].StartsWith("Content-Transfer-Encoding:", StringComparison.OrdinalIgnoreCase))
                    кодировка = строки[д][26..].Trim('\r', ' ').ToLowerInvariant();
            }

            var тело = new StringBuilder();
            // The body starts after the blank line and ends at the next known boundary or at the
            // end of the file; carriage returns are removed.
            for (int к = д + 1; к < строки.Length; к++)
            {
                var строка = строки[к].TrimEnd('\r');
                if (ЭтоГраница(строка, границы))
                    break;
                тело.Append(строка).Append('\n');
            }
            return Раскодировать(тело.ToString(), кодировка, имяКодировки);
        }
        return string.Empty;
    }

    /// <summary>
    /// Строка-граница: «--» + boundary либо закрывающая, с «--» на конце.
    /// </summary>
    private static bool ЭтоГраница(string строка, HashSet<string> границы)
    {
        if (!строка.StartsWith("--", StringComparison.Ordinal))
            return false;
        // Trailing whitespace is ignored, and a closing boundary is recognised by removing its
        // final «--».
        var по = строка.TrimEnd();
        return границы.Contains(по)
               || по.EndsWith("--", StringComparison.Ordinal) && границы.Contains(по[..^2]);
    }

    /// <summary>Тело части письма по Content-Transfer-Encoding и charset.</summary>
    private static string Раскодировать(string тело, string кодировка, string charset)
    {
        // Any other transfer encoding, such as 7bit, 8bit or binary, returns the raw bytes through
        // Latin1.
        byte[] исходное = кодировка switch
        {
            "base64" => Base64(тело),
            "quoted-printable" => Квоты(тело),
            _ => Латиница.GetBytes(тело),
        };
        return Кодировка(charset).GetString(исходное);
    }

    private static byte[] Base64(string тело)
    {
        // Whitespace is removed first because base64 lines in mail are wrapped.
        var чисто = new StringBuilder(тело.Length);
        foreach (var знак in тело)
            if (!char.IsWhiteSpace(знак))
                чисто.Append(знак);
        try
        {
            return Convert.FromBase64String(чисто.ToString());
        }
        catch (FormatException)
        {
            return Латиница.GetBytes(тело); // битый блок — хоть что-то разберётся
        }
    }

    private static byte[] Квоты(string тело)
    {
        var результат = new List<byte>(тело.Length);
        foreach (var строка in тело.Split('\n'))
        {
            var текст = строка.TrimEnd('\r');
            // Мягкий перенос: строка обрывается на «=».
            bool мягкийПеренос = текст.EndsWith('=');
            if (мягкийПеренос)
                текст = текст[..^1];

            for (int и = 0; и < текст.Length; и++)
            {
                // «=» followed by two hex digits becomes one byte, and anything else is copied as
                // its Latin1 byte.
                if (текст[и] == '=' && и + 2 < текст.Length &&
                    byte.TryParse(текст.AsSpan(и + 1, 2), NumberStyles.HexNumber,
                        CultureInfo.InvariantCulture, out var байт))
                {
                    результат.Add(байт);
                    // Together with the loop's increment, this moves past the two hex digits.
                    и += 2;
                }
                else
                    результат.Add((byte)текст[и]);
            }
            // A hard line ends with CRLF; a soft break joins the next line directly.
            if (!мягкийПеренос)
            {
                результат.Add((byte)'\r');
                результат.Add((byte)'\n');
            }
        }
        return результат.ToArray();
    }

    private static string КодировкаИзМеты(string html)
    {
        // The first charset= anywhere in the page is used, and utf-8 when there is none.
        var совпало = Charset().Match(html);
        return совпало.Success
            ? совпало.Groups[1].Value
            : "utf-8";
    }

    private static Encoding Латиница { get; } = Encoding.Latin1;

    /// <summary>
    /// Имя берётся из письма: «windows-1251», «koi8-r», «iso-8859-5» — всё это
    /// .NET знает, нужен лишь провайдер кодовых страниц.
    /// </summary>
    private static Encoding Кодировка(string имя)
    {
        // Without the code-pages provider, .NET Core cannot find windows-1251 or koi8-r.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        try
        {
            return Encoding.GetEncoding(имя);
        }
        catch (ArgumentException)
        {
            return Encoding.UTF8; // неизвестное имя кодировки
        }
    }

    /// <summary>Служебные хвосты наименования: «ИНН поставщика», «Признак способа/предмета расчёта».</summary>
    [GeneratedRegex(@"\s+(?:ИНН поставщика|Признак способа расч[её]та|Признак предмета расч[её]та)", RegexOptions.IgnoreCase)]
    private static partial Regex СлужебноеВНазвании();

    /// <summary>
    /// Captures the seller name from a legal-form word through the text before «ИНН» as group 1,
    /// and the 10–12-digit INN as group 2.
    /// </summary>
    [GeneratedRegex(@"((?:ООО|АО|ПАО|ЗАО|ИП|ОБЩЕСТВО|АКЦИОНЕРНОЕ|ПУБЛИЧНОЕ|ИНДИВИДУАЛЬНЫЙ)(?!\p{L})[^<>]{0,160}?)\s*ИНН:?\s*(\d{10,12})")]
    private static partial Regex ПродавецПередИнн();

    [GeneratedRegex(@"<br[^>]*>|</p>|</div>|</tr>", RegexOptions.IgnoreCase)]
    private static partial Regex Перенос();

    [GeneratedRegex(@"<[^>]+>")]
    private static partial Regex Тег();

    [GeneratedRegex(@"\s+")]
    private static partial Regex Пробелы();

    /// <summary>
    /// Group 1 is the date with a four- or two-digit year; group 2 is the time.
    /// </summary>
    [GeneratedRegex(@"(\d{2}\.\d{2}\.(?:\d{4}|\d{2}))\s+(\d{1,2}:\d{2})")]
    private static partial Regex ДатаВремя();

    [GeneratedRegex(@"^\d{1,3}\.?$")]
    private static partial Regex НомерПозиции();

    [GeneratedRegex(@"^-?\d+(\.\d+)?$")]
    private static partial Regex ЧислоЦеликом();

    [GeneratedRegex(@"ИНН:?\s*(\d{10,12})", RegexOptions.IgnoreCase)]
    private static partial Regex СтрокаИнн();

    /// <summary>
    /// A ФН number must have at least 10 digits; the «№» is optional and case is ignored.
    /// </summary>
    [GeneratedRegex(@"№?\s*ФН:?\s*(\d{10,})", RegexOptions.IgnoreCase)]
    private static partial Regex НомерФн();

    [GeneratedRegex(@"№?\s*ФД:?\s*(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex НомерФд();

    [GeneratedRegex(@"ФПД:?\s*(\d+)|ФП:?\s*(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex ФискальныйПризнак();

    /// <summary>
    /// Example: «4: ОБУВЬ БЕЛАЯ» gives 4 and «ОБУВЬ БЕЛАЯ»; the name must contain a letter.
    /// </summary>
    [GeneratedRegex(@"^(\d{1,3}):\s*(.*\p{L}.*)$")]
    private static partial Regex ПозицияБлоком();

    /// <summary>
    /// The groups are quantity, unit and unit price; a trailing «=sum» is allowed but not captured.
    /// </summary>
    [GeneratedRegex(@"^(\d+(?:[.,]\d+)?)\s*([^\d\s]*)\s*[xхX×*]\s*(\d[\d\s,]*(?:[.,]\d+)?)(?:\s*=\s*[\d\s.,]+)?$")]
    private static partial Regex КолХЦена();

    [GeneratedRegex(@"^(ООО|АО|ПАО|ЗАО|ИП|ОБЩЕСТВО|АКЦИОНЕРНОЕ|ПУБЛИЧНОЕ|ИНДИВИДУАЛЬНЫЙ)(?!\p{L})", RegexOptions.IgnoreCase)]
    private static partial Regex ФормаЮрлица();

    [GeneratedRegex(@"Место расч[её]тов:?\s*(?:https?://)?(?:www\.)?([a-z0-9\-]+(?:\.[a-z0-9\-]+)*\.[a-z]{2,})\b", RegexOptions.IgnoreCase)]
    private static partial Regex МестоСайт();
    /// <summary>
    /// The boundary value ends at a quote, a semicolon or the end of the line.
    /// </summary>
    [GeneratedRegex(@"boundary=""?([^"";\r\n]+)""?", RegexOptions.IgnoreCase)]
    private static partial Regex Граница();

    [GeneratedRegex(@"charset=""?([\w\-]+)""?", RegexOptions.IgnoreCase)]
    private static partial Regex Charset();
}
