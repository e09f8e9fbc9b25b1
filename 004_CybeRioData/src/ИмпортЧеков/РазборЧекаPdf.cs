/*
 * Parses a cash receipt taken from PDF text into a РазобранныйЧек. The result holds the receipt
 * kind, seller name and INN, date and time, amounts by payment type, the ФН/ФД/ФП fields, the
 * place of settlement and the item list. Pages are flattened into trimmed, non-empty lines. A
 * layout recognised by РазборЧекаКассир is handed over whole; otherwise one pass walks the lines
 * through an else-if chain in which the first matching check wins. Flags carried between lines let
 * a name on one line be joined with quantity and price from a later line. After the pass, the item
 * sums are compared with ИТОГО, and the outcome is recorded either as a confirmation or as
 * remarks.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Core;
using CybeRio.Data.ИмпортВыписок;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>Разбор кассового чека из PDF: позиции, итог, оплаты и реквизиты.</summary>
public static partial class РазборЧекаPdf
{
    /// <summary>
    /// Whole-line labels from the items table, compared case-insensitively after trimming;
    /// СлужебнаяВТаблице uses them so that such lines are never glued onto the current item's name.
    /// </summary>
    private static readonly HashSet<string> СлужебныеСлова = new(["Товар", "Услуга", "Работа", "Платеж", "Платёж",
        "Подакцизный товар", "Полный расчет", "Полный расчёт", "Частичный расчет и кредит", "Предоплата 100%",
        "Частичная предоплата", "Передача в кредит", "Оплата кредита", "[M+]", "[М+]", "ТМ"], StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Only the extension is checked, case-insensitively; the file contents are not read here.
    /// </summary>
    public static bool ПохожНаPdf(string путь) => Path.GetExtension(путь).Equals(".pdf", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Needs the phrase «Кассовый чек» and also either «ФД» (case-sensitive) or a «Предмет
    /// расчёта/расчета» heading; the phrase alone is not enough.
    /// </summary>
    public static bool ПохожНаЧек(string текст) =>
        текст.Contains("Кассовый чек", StringComparison.OrdinalIgnoreCase)
        && (текст.Contains("ФД", StringComparison.Ordinal) || текст.Contains("Предмет расчёта", StringComparison.OrdinalIgnoreCase)
                                                           || текст.Contains("Предмет расчета", StringComparison.OrdinalIgnoreCase));

    public static bool ЭтоЧек(string путь)
    {
        if (!ПохожНаPdf(путь))
            return false;
        // Any exception while reading the PDF is turned into false, so an unreadable file counts
        // as "not a receipt" instead of throwing.
        try
        {
            return ПохожНаЧек(ЧтениеPdf.Начало(ЧтениеPdf.Страницы(путь), 1));
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Only the file name without its directory is passed on and ends up in the result's Файл.
    /// </summary>
    public static РазобранныйЧек Разобрать(string путь) => Разобрать(ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

    public static РазобранныйЧек Разобрать(List<List<СтрокаPdf>> страницы, string файл)
    {
        // After this, строки[0] is the first non-empty line of the first page that has text, which
        // the seller-name and browser-header checks below rely on.
        var строки = страницы.SelectMany(с => с).Select(с => с.Текст.Trim()).Where(с => с.Length > 0).ToList();
        // The delegated layout is tested before anything else, and its result is returned
        // unchanged, with none of the checks below.
        if (РазборЧекаКассир.Эта(строки))
            return РазборЧекаКассир.Разобрать(строки, файл);
        // замечания collects problems found, сходится collects confirmations; both are passed into
        // the result.
        var замечания = new List<string>();
        var сходится = new List<string>();

        // Чек, напечатанный из браузера: колонтитулы с датой и адресом страницы убираем.
        var изБраузера = строки.Count > 0 && КолонтитулБраузера().IsMatch(строки[0]);
        // The header is detected from the first line only, but once detected, every header line
        // and every page-address line (URL ending in a counter such as «1/2») is removed
        // throughout.
        if (изБраузера)
            строки.RemoveAll(с => КолонтитулБраузера().IsMatch(с) || АдресСтраницы().IsMatch(с));

        // Наименование продавца: первая строка чека, а у напечатанного из браузера —
        // последняя строка с формой юрлица перед строкой ИНН.
        var наимЮрлица = !изБраузера
            ? строки.Count > 0 && !строки[0].StartsWith("Кассовый чек", StringComparison.OrdinalIgnoreCase) ? строки[0] : string.Empty
            : строки.TakeWhile(с => !с.StartsWith("ИНН", StringComparison.OrdinalIgnoreCase)).LastOrDefault(с => ФормаЮрлица().IsMatch(с)) ?? string.Empty;

        var вид = ВидЧека.Непонятно;
        DateOnly? дата = null;
        var время = string.Empty;
        var место = string.Empty;
        var адресРасчётов = string.Empty;
        var инн = string.Empty;
        long итого = 0, наличными = 0, безналичными = 0, предоплатой = 0, бонусами = 0;
        var фн = string.Empty;
        var фд = string.Empty;
        var фп = string.Empty;
        var позиции = new List<ПозицияЧека>();

        // True between a table heading and an ИТОГ line; the one-line row format (Позиция) is only
        // tried while it is set.
        var вТаблице = false;
        // The item that a following «= сумма» line or a name-continuation line will amend; it is
        // reset whenever a layout leaves nothing to amend.
        ПозицияЧека? текущая = null;
        // A name seen on its own line, waiting for a ЦенаКол or КолЦена line that carries its
        // numbers.
        string? отложенноеИмя = null;
        // Set by the first ЦенаКол line and never cleared, so the name-then-numbers layout then
        // keeps capturing names even inside the table.
        var парами = false;
        // Set when a «Кассовый чек» line named no kind, so that the next line is tried as a
        // whole-line kind word.
        var видНаСледующей = false;
        // Set after a КолЦена item, so that a following «ИНН продавца» line attaches to that item.
        var ждётИннПродавца = false;
        // Name from an «N: name» line, waiting for a «количество × цена» line.
        string? имяБлока = null;
        // Set after a block item, so that a following «Общая стоимость позиции» line can replace
        // the computed sum.
        var ждётСтоимость = false;
        foreach (var исходная in строки)
        {
            // A leading «N» or «№» directly before «Ф» is dropped, so «№ФД 123» reaches the ФД
            // branch as «ФД 123».
            var с = НомерПередФ().Replace(исходная, string.Empty);

            // A line like «Приход 12.03.2024 …» fixes the kind, but only while it is still
            // unknown.
            if (вид == ВидЧека.Непонятно && ВидСДатой().Match(с) is { Success: true } сДатой)
            {
                вид = Вид(сДатой.Groups[1].Value, целиком: true);
                видНаСледующей = false;
            }
            // While the kind is unknown, each line is compared as a whole with the kind words; a
            // hit consumes the line through continue.
            if (видНаСледующей || вид == ВидЧека.Непонятно)
            {
                видНаСледующей = false;
                if (Вид(с, целиком: true) is { } подошёл and not ВидЧека.Непонятно)
                {
                    вид = подошёл;
                    continue;
                }
            }

            // Место расчётов электронного чека — адрес сайта.
            if (место.Length == 0 && АдресСайта().Match(с) is { Success: true } адрСайт)
            {
                место = адрСайт.Groups[1].Value;
                continue;
            }

            // Replaces the last item with a copy carrying the digits of this line; the flag is
            // only set right after an Add, so позиции is not empty here.
            if (ждётИннПродавца && с.StartsWith("ИНН продавца", StringComparison.OrdinalIgnoreCase))
            {
                позиции[^1] = позиции[^1] with { ИннПоставщика = Цифры(с) };
                ждётИннПродавца = false;
            }
            else if (с.StartsWith("Место расч", StringComparison.OrdinalIgnoreCase))
            {
                // The labels are tried in order and the first one found is cut off; if none is
                // present, the whole line is kept, and leading colons and spaces are trimmed.
                var значение = ПослеПодписи(с, "Место расчётов", "Место расчетов", "Место расчёта", "Место расчета").TrimStart(':', ' ');
                var сайт = АдресСайта().Match(значение);
                if (сайт.Success)
                    место = сайт.Groups[1].Value.ToLowerInvariant();
                else
                {
                    // Six digits followed by a comma mark the postal index: «Магазин 5 123456, г.
                    // Н» gives место «Магазин 5» and адресРасчётов «123456, г. Н».
                    var регион = ИндексРегион().Match(значение);
                    if (регион.Success)
                    {
                        место = значение[..регион.Index].Trim();
                        адресРасчётов = значение[регион.Index..].Trim();
                    }
                    else
                        место = значение;
                    // Strips a leading point code such as «МГ 0123-», so «МГ 0123-Магазин» becomes
                    // «Магазин».
                    место = КодТочки().Replace(место, string.Empty);
                }
            }
            else if (с.StartsWith("ИНН", StringComparison.OrdinalIgnoreCase) && инн.Length == 0)
            {
                // Only the first plain ИНН line sets the seller INN; later ИНН lines fall through
                // to the checks below.
                инн = Цифры(ПослеПодписи(с, "ИНН"));
            }
            else if (с.StartsWith("Кассовый чек", StringComparison.OrdinalIgnoreCase))
            {
                // Substring match on the heading line. If no kind word is on it, видНаСледующей
                // lets the next line supply the kind.
                вид = Вид(с, целиком: false);
                видНаСледующей = вид == ВидЧека.Непонятно;    // вид может стоять на следующей строке
            }
            else if (ДатаВремя().Match(с) is var match && !дата.HasValue && match.Success)
            {
                // Only the first date/time line counts, because !дата.HasValue guards it. Time is
                // stored even when the date fails to parse.
                if (DateOnly.TryParseExact(match.Groups[1].Value, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var д))
                    дата = д;
                время = match.Groups[2].Value;
            }
            else if (!дата.HasValue && ДатаВыдачи().Match(с) is { Success: true } сВыдачи)
            {
                // Two-digit years go through the invariant calendar's century window, so
                // «26.05.24» becomes 26 May 2024.
                if (DateOnly.TryParseExact(сВыдачи.Groups[1].Value, "dd.MM.yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var дв))
                    дата = дв;
                время = сВыдачи.Groups[2].Value;
            }
            else if (с.StartsWith("Предмет расч", StringComparison.OrdinalIgnoreCase) || ШапкаПервогоОфд().IsMatch(с))
            {
                // The table heading discards any pending name so that text above the table cannot
                // prefix the first item.
                вТаблице = true;
                отложенноеИмя = null;
            }
            else if (с.StartsWith("ИТОГ", StringComparison.OrdinalIgnoreCase))
            {
                // Any ИТОГ line ends the table. Lines mentioning НДС do not change итого;
                // otherwise the last parseable ИТОГ amount wins, and a line without a number keeps
                // the previous value.
                вТаблице = false;
                if (!с.Contains("НДС", StringComparison.OrdinalIgnoreCase))
                    итого = ПоследнееЧисло(с) ?? итого;
            }
            else if (с.StartsWith("Наличн", StringComparison.OrdinalIgnoreCase)) наличными = ПоследнееЧисло(с) ?? 0;
            else if (с.StartsWith("Безналичн", StringComparison.OrdinalIgnoreCase)) безналичными = ПоследнееЧисло(с) ?? 0;
            else if (с.StartsWith("Предоплата", StringComparison.OrdinalIgnoreCase)
                     || с.StartsWith("Аванс", StringComparison.OrdinalIgnoreCase)
                     || с.StartsWith("Зачет предварительной", StringComparison.OrdinalIgnoreCase)
                     || с.StartsWith("Зачёт предварительной", StringComparison.OrdinalIgnoreCase)
                     || с.StartsWith("Зачет предоплаты", StringComparison.OrdinalIgnoreCase)
                     || с.StartsWith("Зачёт предоплаты", StringComparison.OrdinalIgnoreCase))
                предоплатой = ПоследнееЧисло(с) ?? 0;
            else if (с.Contains("встречным предоставлением", StringComparison.OrdinalIgnoreCase)) бонусами = ПоследнееЧисло(с) ?? 0;
            else if (с.StartsWith("ФН", StringComparison.Ordinal)) фн = Цифры(с);
            else if (с.StartsWith("ФД", StringComparison.Ordinal)) фд = Цифры(с);
            else if (с.StartsWith("ФП", StringComparison.Ordinal)) фп = Цифры(с);
            else if (ПозицияБлоком().Match(с) is { Success: true } блок)
            {
                // «N: имя» — дальше ждём строку «количество × цена»
                имяБлока = блок.Groups[2].Value.Trim();
                // A new «N: name» block drops pending names and an unfinished stated-cost wait
                // from the previous block.
                отложенноеИмя = null;
                ждётСтоимость = false;
            }
            else if (имяБлока is not null && КолХЦена().Match(с) is { Success: true } кхц &&
                     decimal.TryParse(кхц.Groups[1].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var кол0) &&
                     Сумма(кхц.Groups[3].Value) is { } цена0)
            {
                // A quantity of zero becomes 1. The sum is rounded away from zero: «2 × 115» gives
                // quantity 2 and a sum of 2 × Сумма("115").
                var количество0 = кол0 > 0 ? кол0 : 1;
                // The unit is taken between the number and the multiplication sign, with a
                // trailing dot trimmed, so «30,20 шт. X 11» gives «шт».
                позиции.Add(new ПозицияЧека(имяБлока, цена0, количество0, (long)Math.Round(количество0 * цена0, MidpointRounding.AwayFromZero)) { Мера = кхц.Groups[2].Value.TrimEnd('.') });
                имяБлока = null;
                // The computed sum stands until an «Общая стоимость позиции» line replaces it with
                // the printed amount.
                ждётСтоимость = true;
            }
            else if (ждётСтоимость && с.StartsWith("Общая стоимость позиции", StringComparison.OrdinalIgnoreCase))
            {
                // If that line has no number with two decimals, the computed sum is kept, and the
                // wait still ends.
                if (ПоследнееЧисло(с) is { } сСт)
                    позиции[^1] = позиции[^1] with { Сумма = сСт };
                ждётСтоимость = false;
            }
            else if (ПозицияОфд().Match(с) is { Success: true } офд &&
                     Сумма(офд.Groups["цена"].Value) is { } цФл && decimal.TryParse(офд.Groups["кол"].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var кол1))
            {
                // «имя кол × цена», сумма придёт следующей строкой «= сумма»
                текущая = new ПозицияЧека(офд.Groups["имя"].Value.Trim(), цФл, кол1, (long)Math.Round((decimal)цФл * кол1, MidpointRounding.AwayFromZero));
                // Kept in текущая so that a following «= 90.00» line (СуммаОфд) overwrites the
                // computed sum with the printed one.
                позиции.Add(текущая);
            }
            else if (текущая is not null && СуммаОфд().Match(с) is { Success: true } сумОфд &&
                     Сумма(сумОфд.Groups[1].Value) is { } сум)
            {
                // Items are records, so the updated copy is stored both in текущая and back into
                // the list.
                текущая = текущая with { Сумма = сум };
                позиции[^1] = текущая;
            }
            else if (ЦенаКол().Match(с) is { Success: true } цк &&
                     Сумма(цк.Groups["цена"].Value) is { } цена2 &&
                     decimal.TryParse(цк.Groups["кол"].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var кол2) &&
                     Сумма(цк.Groups["сумма"].Value) is { } сумма2)
            {
                // From here on, numbered-name lines are read as pending names even inside the
                // table.
                парами = true;
                // Without a pending name, the item is named from its position in the list: the
                // third item becomes «Позиция 3».
                позиции.Add(new ПозицияЧека(отложенноеИмя ?? $"Позиция {позиции.Count + 1}", цена2, кол2, сумма2) { Мера = цк.Groups["мера"].Value.Trim().TrimEnd('.') });
                отложенноеИмя = null;
                текущая = null;
            }
            else if (отложенноеИмя is not null && КолЦена().Match(с) is { Success: true } кц &&
                     Сумма(кц.Groups["цена"].Value) is { } цену &&
                     decimal.TryParse(кц.Groups["кол"].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var колич) &&
                     Сумма(кц.Groups["сумма"].Value) is { } сумму)
            {
                // This form is accepted only after a pending name: «2 x 45.00 ≡ 90.00» gives
                // quantity 2, price 45.00 and sum 90.00.
                позиции.Add(new ПозицияЧека(отложенноеИмя, цену, колич, сумму));
                отложенноеИмя = null;
                текущая = null;
                ждётИннПродавца = true;
            }
            else if ((!вТаблице || парами) && !Позиция().IsMatch(с) && НомерИмя().Match(с) is { Success: true } номИмя)
                отложенноеИмя = Метка().Replace(номИмя.Groups["имя"].Value.Trim(), string.Empty);
            else if ((!вТаблице || парами) && отложенноеИмя is not null)
                отложенноеИмя = отложенноеИмя + " " + с;   // наименование тянется на несколько строк
            else if (вТаблице && !парами)
            {
                // One-line row: «1. Хлеб 45.00 2 90.00» gives name «Хлеб», price 45.00, quantity 2
                // and sum 90.00.
                var поз = Позиция().Match(с);
                if (поз.Success)
                {
                    var имя = поз.Groups["имя"].Value.Trim();
                    if (Сумма(поз.Groups["цена"].Value) is { } цена &&
                        decimal.TryParse(поз.Groups["кол"].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var количество) &&
                        Сумма(поз.Groups["сумма"].Value) is { } сс)
                    {
                        текущая = new ПозицияЧека(имя, цена, количество, сс);
                        позиции.Add(текущая);
                    }
                    else
                    {
                        // The row shape matched but a number failed to parse. Clearing текущая
                        // stops later lines from being appended to an earlier item.
                        замечания.Add($"Строка «{имя}» не разобралась: числа непонятны.");
                        текущая = null;
                    }
                }
                else if (!СлужебнаяВТаблице(с) && текущая is not null && !НачалоНомера().IsMatch(с))
                {
                    // продолжение наименования текущей позиции
                    var дополненная = текущая with { Название = текущая.Название + " " + с };
                    // A line that is not a table label and does not start a numbered row is
                    // treated as more of the name: «Молоко» plus «3,2%» gives «Молоко 3,2%».
                    позиции[^1] = дополненная;
                    текущая = дополненная;
                }
            }
        }

        if (позиции.Count == 0)
            замечания.Add("В чеке не нашлось ни одной позиции: ожидалась таблица «Предмет расчёта».");

        // An ИТОГО of exactly zero is reported as missing, the same as having no ИТОГО line.
        if (итого == 0)
            замечания.Add("Не нашлась строка «ИТОГО» с суммой чека.");
        else
        {
            // The comparison is exact; any difference, even one minor unit, becomes a remark
            // showing both sums and the gap.
            var сумма = позиции.Sum(п => п.Сумма);
            if (сумма == итого)
                сходится.Add($"Позиции сходятся с итогом: {Деньги.Показать(итого, 2, false)}");
            else
                замечания.Add($"Позиции дают {Деньги.Показать(сумма, 2, false)}, а «ИТОГО» — {Деньги.Показать(итого, 2, false)}: расхождение {Деньги.Показать(итого - сумма, 2, true)}.");
        }
        if (!дата.HasValue)
            замечания.Add("Дата чека не нашлась.");

        // The optional fields are set through the initializer; the place fields stay empty when no
        // place line was found.
        return new РазобранныйЧек(вид, наимЮрлица, инн, дата, время, итого, позиции, сходится, замечания)
        {
            Наличными = наличными,
            Безналичными = безналичными,
            Предоплатой = предоплатой,
            Бонусами = бонусами,
            Фн = фн,
            Фд = фд,
            Фп = фп,
            МестоРасчётов = место,
            АдресРасчётов = адресРасчётов,
            Файл = файл,
        };
    }

    /// <summary>
    /// The order matters in substring mode: «Возврат прихода» also contains «приход», so the return
    /// kinds must be checked before Приход and Расход.
    /// </summary>
    private static ВидЧека Вид(string строка, bool целиком)
    {
        bool Есть(string слово) => целиком ? строка.Trim().Equals(слово, StringComparison.OrdinalIgnoreCase) : строка.Contains(слово, StringComparison.OrdinalIgnoreCase);
        if (Есть("Возврат прихода")) return ВидЧека.ВозвратПрихода;
        if (Есть("Возврат расхода")) return ВидЧека.ВозвратРасхода;
        if (Есть("Расход")) return ВидЧека.Расход;
        return Есть("Приход") ? ВидЧека.Приход : ВидЧека.Непонятно;
    }

    private static bool СлужебнаяВТаблице(string строка)
    {
        var с = строка.Trim();
        // «НДС » needs the trailing space, so a word merely starting with those letters is not
        // treated as a tax line.
        return СлужебныеСлова.Contains(с) || с.StartsWith("НДС ", StringComparison.OrdinalIgnoreCase) || с.StartsWith("СУММА НДС", StringComparison.OrdinalIgnoreCase) || с.StartsWith("Код товара", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The first label found, in argument order, is cut off together with everything before it; if
    /// no label is found, the line is returned unchanged and untrimmed.
    /// </summary>
    private static string ПослеПодписи(string строка, params string[] подписи)
    {
        foreach (var подпись in подписи)
        {
            var индекс = строка.IndexOf(подпись, StringComparison.OrdinalIgnoreCase);
            if (индекс >= 0)
                return строка[(индекс + подпись.Length)..].Trim();
        }
        return строка;
    }

    /// <summary>
    /// Keeps every digit and drops the rest: «ФН 1234 5678» gives «12345678».
    /// </summary>
    private static string Цифры(string текст) => new(текст.Where(char.IsDigit).ToArray());

    /// <summary>
    /// Dots become commas before Деньги.Разобрать with two decimals, so «12.50» and «12,50» read
    /// the same; a parse failure gives null.
    /// </summary>
    private static long? Сумма(string текст) => Деньги.Разобрать(текст.Replace('.', ','), 2, out var д) ? д : null;

    /// <summary>
    /// Only a number with exactly two decimals at the very end is taken, so «ИТОГО: 350.00» gives
    /// 350.00 and «ИТОГО: 350» gives null.
    /// </summary>
    private static long? ПоследнееЧисло(string строка) => ЧислоВКонце().Match(строка) is { Success: true } м ? Сумма(м.Groups[1].Value) : null;

    /// <summary>«1. имя цена кол сумма» — позиция одной строкой.</summary>
    [GeneratedRegex(@"^\s*\d+\s*[.)]\s*(?<имя>.+?)\s+(?<цена>-?\d+[.,]\d{2})\s+(?<кол>\d+(?:[.,]\d+)?)\s+(?<сумма>-?\d+[.,]\d{2})\s*$")]
    private static partial Regex Позиция();

    /// <summary>
    /// Start of a numbered row such as «1. » or «2) »; such lines are never glued onto the previous
    /// item's name.
    /// </summary>
    [GeneratedRegex(@"^\s*\d+\s*[.)]\s")]
    private static partial Regex НачалоНомера();

    /// <summary>
    /// An alternative table heading: a line starting «№ Наименование» and ending in «Сумма».
    /// </summary>
    [GeneratedRegex(@"^№\s+Наименование\b.*\bСумма$", RegexOptions.IgnoreCase)]
    private static partial Regex ШапкаПервогоОфд();

    /// <summary>
    /// «Хлеб 2 x 45.00» gives name «Хлеб», quantity 2 and price 45.00; Latin and Cyrillic x are
    /// both accepted.
    /// </summary>
    [GeneratedRegex(@"^(?<имя>.*?\S)\s+(?<кол>\d+(?:[.,]\d+)?)\s*[XxХх×]\s*(?<цена>-?\d+[.,]\d{2})$")]
    private static partial Regex ПозицияОфд();

    /// <summary>
    /// The sum line that follows a ПозицияОфд item, such as «= 90.00».
    /// </summary>
    [GeneratedRegex(@"^=\s*(-?\d+[.,]\d{2})$")]
    private static partial Regex СуммаОфд();

    /// <summary>«Дата выдачи 26.05.24 17:04».</summary>
    [GeneratedRegex(@"ДАТА\s+ВЫДАЧИ\s+(\d{2}\.\d{2}\.\d{2})\s+(\d{1,2}:\d{2})", RegexOptions.IgnoreCase)]
    private static partial Regex ДатаВыдачи();

    /// <summary>Дата, потом время — через пробел или «|».</summary>
    [GeneratedRegex(@"(\d{2}\.\d{2}\.\d{4})(?:\s+|\s*\|\s*)(\d{1,2}:\d{2})")]
    private static partial Regex ДатаВремя();

    /// <summary>Код точки перед адресом места расчётов.</summary>
    [GeneratedRegex(@"^[0-9A-ZА-Я]{2,8}\s+\d{2,8}-(?=\S)")]
    private static partial Regex КодТочки();

    /// <summary>
    /// Removes a leading «[M]» or «[M+]» mark, in Latin or Cyrillic letters, from a pending name.
    /// </summary>
    [GeneratedRegex(@"^\[[МM]\+?\]\s*")]
    private static partial Regex Метка();

    [GeneratedRegex(@"(-?\d+[.,]\d{2})\s*$")]
    private static partial Regex ЧислоВКонце();

    /// <summary>
    /// The whole line must be a bare URL with at most a trailing slash, so links with paths are not
    /// taken as the place.
    /// </summary>
    [GeneratedRegex(@"^https?://(?:www\.)?([^/\s]+)/?$", RegexOptions.IgnoreCase)]
    private static partial Regex АдресСайта();

    /// <summary>
    /// «3: Молоко» starts a block item; the name must contain a letter, which keeps lines such as
    /// «12:30» out.
    /// </summary>
    [GeneratedRegex(@"^(\d{1,3}):\s*(.*\p{L}.*)$")]
    private static partial Regex ПозицияБлоком();

    /// <summary>«1 × 115» / «30,20 шт X 11».</summary>
    [GeneratedRegex(@"^(\d+(?:[.,]\d+)?)\s*([^\d\s]*)\s*[xхX×*]\s*(\d+(?:[.,]\d+)?)$")]
    private static partial Regex КолХЦена();

    /// <summary>
    /// The kind word must be followed by a full date, as in «Приход 12.03.2024 14:05».
    /// </summary>
    [GeneratedRegex(@"^(Возврат прихода|Возврат расхода|Приход|Расход)\s+\d{2}\.\d{2}\.\d{4}", RegexOptions.IgnoreCase)]
    private static partial Regex ВидСДатой();

    [GeneratedRegex(@"^[N№]\s*(?=Ф)")]
    private static partial Regex НомерПередФ();

    /// <summary>
    /// Browser print header, for example «12.03.2024, 14:05 » followed by the page title.
    /// </summary>
    [GeneratedRegex(@"^\d{2}\.\d{2}\.\d{4}, \d{1,2}:\d{2}\s")]
    private static partial Regex КолонтитулБраузера();

    [GeneratedRegex(@"^https?://\S+.*\s\d+/\d+$")]
    private static partial Regex АдресСтраницы();

    /// <summary>
    /// The negative lookahead stops a match on longer words that merely begin with these letters,
    /// such as «ИПОТЕКА».
    /// </summary>
    [GeneratedRegex(@"^(ООО|АО|ПАО|ЗАО|ИП|ОБЩЕСТВО|АКЦИОНЕРНОЕ|ПУБЛИЧНОЕ|ИНДИВИДУАЛЬНЫЙ)(?!\p{L})", RegexOptions.IgnoreCase)]
    private static partial Regex ФормаЮрлица();

    /// <summary>
    /// Six digits followed by a comma, as in «123456,», mark where the address begins.
    /// </summary>
    [GeneratedRegex(@"\b\d{6},")]
    private static partial Regex ИндексРегион();

    /// <summary>«Цена*Кол 100.00*2 шт = 200.00» — цена, количество и сумма одной строкой.</summary>
    [GeneratedRegex(@"^Цена\s*\*\s*Кол[^\d\s]*\s*(?<цена>-?\d+[.,]\d{2})\s*\*\s*(?<кол>\d+(?:[.,]\d+)?)\s*(?<мера>[^=]*?)\s*=\s*(?<сумма>-?\d+[.,]\d{2})$", RegexOptions.IgnoreCase)]
    private static partial Regex ЦенаКол();

    /// <summary>Номер позиции с точкой и наименование.</summary>
    [GeneratedRegex(@"^\d{1,3}\.(?:\s+(?<имя>\S.*)|(?<имя>[^\d\s].*))$")]
    private static partial Regex НомерИмя();

    /// <summary>«кол × цена ≡ сумма».</summary>
    [GeneratedRegex(@"^(?<кол>\d+(?:[.,]\d+)?)\s*[xXхХ×]\s*(?<цена>-?\d+[.,]\d{2})\s*≡\s*(?<сумма>-?\d+[.,]\d{2})$")]
    private static partial Regex КолЦена();
}
