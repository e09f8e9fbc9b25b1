/*
 * Parses a cash receipt whose item table is headed "Товар или услуга" from text lines into a
 * РазобранныйЧек. Эта decides whether the lines look like such a receipt. Разобрать walks them
 * once, with a таблица flag that turns on at the header and off at a payment line or a closing
 * service line. Lines outside the table feed the payment sums, the receipt kind, the fiscal
 * fields, the seller and the address. Amounts go through Core.Деньги.Разобрать into kopecks, and
 * missing data becomes messages in the result.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Разбор кассового чека с таблицей «Товар или услуга»: позиции, итог, оплаты,
/// реквизиты продавца, фискальные признаки и адрес расчётов.
/// </summary>
public static partial class РазборЧекаКассир
{
    /// <summary>Чек узнаётся по заголовку таблицы позиций или по упоминанию cloudkassir.</summary>
    public static bool Эта(IReadOnlyList<string> строки) =>
        строки.Any(с => с.StartsWith("Товар или услуга", StringComparison.OrdinalIgnoreCase) &&
                        с.Contains("Количество", StringComparison.OrdinalIgnoreCase)) ||
        строки.Any(с => с.Contains("cloudkassir", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Each line goes through an ordered chain: date, total, table header, table handling,
    /// payments, kind, fiscal fields, seller and address. Most steps end the line with continue
    /// once they match.
    /// </summary>
    public static РазобранныйЧек Разобрать(IReadOnlyList<string> строки, string файл)
    {
        List<string> ошибки = [];
        List<string> сходства = [];
        List<ПозицияЧека> позиции = [];
        // Starting at Непонятно lets only the first kind phrase set the kind. If none is found,
        // Приход is used and a message is added.
        ВидЧека вид = ВидЧека.Непонятно;
        DateOnly? дата = null;
        string время = string.Empty, продавец = string.Empty, иннПродавца = string.Empty,
               фн = string.Empty, фд = string.Empty, фп = string.Empty, адрес = string.Empty;
        // Payments accumulate across lines, in kopecks.
        long итог = 0, наличными = 0, безналичными = 0;

        bool таблица = false;
        foreach (string строка in строки)
        {
            // Only the first date-time line is used, and it is consumed without any other check.
            if (!дата.HasValue && ДатаВремя().Match(строка) is { Success: true } дв)
            {
                // Groups are day, month and year, while DateOnly takes year, month, day. A value
                // such as month 13 matches the pattern but makes the constructor throw.
                дата = new DateOnly(int.Parse(дв.Groups[3].Value), int.Parse(дв.Groups[2].Value), int.Parse(дв.Groups[1].Value));
                время = дв.Groups[4].Value;
                continue;
            }
            // Only the first Итого line with a trailing amount counts; for example, "Итого 250.00"
            // hands "250,00" to Core.Деньги.Разобрать. This check runs before table handling, so
            // the total line never closes the table.
            if (итог == 0 && строка.StartsWith("Итого", StringComparison.OrdinalIgnoreCase) && Число(строка) is { } число)
            {
                итог = число;
                continue;
            }
            // Only the header prefix is checked here; Эта's extra Количество test is not repeated.
            if (строка.StartsWith("Товар или услуга", StringComparison.OrdinalIgnoreCase))
            {
                таблица = true;
                continue;
            }
            if (таблица)
            {
                // Подробности под позицией в таблицу не относим.
                if (строка.StartsWith("в т.ч.", StringComparison.OrdinalIgnoreCase) ||
                    строка.StartsWith("Полный расч", StringComparison.OrdinalIgnoreCase) ||
                    строка.StartsWith("Предоплата", StringComparison.OrdinalIgnoreCase) ||
                    строка.StartsWith("Аванс", StringComparison.OrdinalIgnoreCase))
                    continue;
                // The lazy name leaves count, price and sum to be taken from the end of the line,
                // with a comma or dot before the decimals. For example, "Хлеб 2 45.50 91.00" gives
                // count 2 and price and sum strings for Сумма. A count of 0 is stored as 1.
                if (СтрокаПозиции().Match(строка) is { Success: true } строкаПозиции &&
                    decimal.TryParse(строкаПозиции.Groups["кол"].Value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal кол) &&
                    Сумма(строкаПозиции.Groups["цена"].Value) is { } цена &&
                    Сумма(строкаПозиции.Groups["сумма"].Value) is { } сумма)
                {
                    // A trailing comma on the name is dropped.
                    позиции.Add(new ПозицияЧека(строкаПозиции.Groups["имя"].Value.Trim().TrimEnd(','),
                        цена, кол <= 0 ? decimal.One : кол, сумма));
                    continue;
                }
                // Строка оплаты обрывает таблицу; прочая не служебная строка дописывается к названию,
                // служебная до «Итого» (НДС, признак расчёта под позицией) пропускается.
                if (Оплата(строка, "Электронными") is { } электронными)
                {
                    безналичными += электронными;
                    // Closing the table here also stops later lines from joining the last item's
                    // name.
                    таблица = false;
                    continue;
                }
                if (Оплата(строка, "Наличными") is { } наличные)
                {
                    наличными += наличные;
                    таблица = false;
                    continue;
                }
                // Any non-service line is joined to the last item's name while the table is open,
                // including a line after the total.
                if (позиции.Count > 0 && !Служебная(строка))
                {
                    позиции[^1] = позиции[^1] with { Название = (позиции[^1].Название + " " + строка).Trim() };
                    continue;
                }
                // Service lines before the total are skipped with the table still open. After the
                // total, or with no items yet, such a line closes the table and falls through to
                // the checks below.
                if (позиции.Count > 0 && итог == 0)
                    continue;
                таблица = false;
            }
            // Outside the table, a payment line adds to its sum; the line that just closed the
            // table is checked here too.
            if (Оплата(строка, "Электронными") is { } безнал)
                безналичными += безнал;
            else if (Оплата(строка, "Наличными") is { } нал)
                наличными += нал;
            else
            {
                // Only the first line starting with one of the four kind phrases sets the kind.
                if (вид == ВидЧека.Непонятно)
                {
                    if (строка.StartsWith("Возврат прихода", StringComparison.OrdinalIgnoreCase))
                        вид = ВидЧека.ВозвратПрихода;
                    else if (строка.StartsWith("Возврат расхода", StringComparison.OrdinalIgnoreCase))
                        вид = ВидЧека.ВозвратРасхода;
                    else if (строка.StartsWith("Приход", StringComparison.OrdinalIgnoreCase))
                        вид = ВидЧека.Приход;
                    else if (строка.StartsWith("Расход", StringComparison.OrdinalIgnoreCase))
                        вид = ВидЧека.Расход;
                }

                // Each fiscal field keeps its first value. Several can come from one line, since
                // none of these checks ends it.
                if (Реквизит(строка, "ФН") is { } фНн && фн.Length == 0) фн = фНн;
                if (Реквизит(строка, "ФД") is { } фДд && фд.Length == 0) фд = фДд;
                if (Реквизит(строка, "ФПД") is { } фПд && фп.Length == 0) фп = фПд;

                // The first line with a legal form and ИНН gives both the seller name and the ИНН,
                // and that line is not considered as an address.
                if (продавец.Length == 0 && ПродавецИнн().Match(строка) is { Success: true } реквизит)
                {
                    продавец = реквизит.Groups["имя"].Value.Trim();
                    иннПродавца = реквизит.Groups["инн"].Value;
                    continue;
                }
                // The first line starting with six digits and a comma is kept whole as the
                // address.
                if (адрес.Length == 0 && Индекс().IsMatch(строка))
                    адрес = строка;
            }
        }

        // Missing pieces only add messages; the result is returned anyway.
        if (вид == ВидЧека.Непонятно)
        {
            вид = ВидЧека.Приход;
            ошибки.Add("Вид чека не назван — считается приходом.");
        }
        if (позиции.Count == 0)
            ошибки.Add("В чеке не нашлось ни одной позиции: ожидалась таблица «Товар или услуга».");
        if (итог == 0)
            ошибки.Add("Не нашлась строка «Итого» с суммой чека.");
        else
        {
            // Summed item kopecks must equal the total exactly.
            long покрыто = позиции.Sum(п => п.Сумма);
            if (покрыто == итог)
                сходства.Add($"Позиции сходятся с итогом: {Core.Деньги.Показать(итог)}");
            else
                ошибки.Add($"Позиции дают {Core.Деньги.Показать(покрыто)}, а «Итого» — {Core.Деньги.Показать(итог)}.");
        }
        if (!дата.HasValue)
            ошибки.Add("Дата чека не нашлась.");

        return new РазобранныйЧек(вид, продавец, иннПродавца, дата, время, итог, позиции, сходства, ошибки)
        {
            Наличными = наличными,
            Безналичными = безналичными,
            Фн = фн,
            Фд = фд,
            Фп = фп,
            АдресРасчётов = адрес,
            Файл = файл,
        };
    }

    /// <summary>Сумма в копейках; точка перед копейками заменяется запятой.</summary>
    private static long? Сумма(string текст) =>
        Core.Деньги.Разобрать(текст.Replace('.', ','), 2, out long коп) ? коп : null;

    /// <summary>
    /// Takes the last amount on the line, optionally followed by ₽, and converts it with Сумма; a
    /// line without one gives null.
    /// </summary>
    private static long? Число(string строка) =>
        ЧислоВКонце().Match(строка) is { Success: true } совпадение ? Сумма(совпадение.Groups[1].Value) : null;

    /// <summary>
    /// A case-insensitive prefix test; a payment word with no trailing amount gives null and is not
    /// counted as a payment.
    /// </summary>
    private static long? Оплата(string строка, string слово) =>
        строка.StartsWith(слово, StringComparison.OrdinalIgnoreCase) ? Число(строка) : null;

    /// <summary>
    /// The pattern is built at call time from the field name. The lookbehind rejects a name glued
    /// to a preceding capital letter, and only the digits after the colon are returned.
    /// </summary>
    private static string? Реквизит(string строка, string имя) =>
        Regex.Match(строка, "(?<![А-ЯЁA-Z])" + имя + @":\s*(\d+)") is { Success: true } совпадение
            ? совпадение.Groups[1].Value : null;

    /// <summary>Дата «дд.мм.гггг» и время в одной строке.</summary>
    [GeneratedRegex(@"(\d{2})\.(\d{2})\.(\d{4})\s+(\d{1,2}:\d{2}(?::\d{2})?)")]
    private static partial Regex ДатаВремя();

    /// <summary>Название, количество, цена и сумма позиции в одной строке.</summary>
    [GeneratedRegex(@"^(?<имя>.+?)\s+(?<кол>\d+(?:[.,]\d+)?)\s+(?<цена>\d[\d ]*[.,]\d{2})\s+(?<сумма>\d[\d ]*[.,]\d{2})$")]
    private static partial Regex СтрокаПозиции();

    /// <summary>Сумма в самом конце строки, возможно со знаком ₽.</summary>
    [GeneratedRegex(@"(\d[\d ]*[.,]\d{2})\s*₽?\s*$")]
    private static partial Regex ЧислоВКонце();

    /// <summary>Юрлицо или ИП плюс ИНН на одной строке — реквизит продавца.</summary>
    [GeneratedRegex(@"^(?<имя>(?:ООО|ОАО|АО|ПАО|ЗАО|ИП|МУП|ГУП|ГБУ|НКО|ТСЖ)\b.*?)\s+ИНН\s+(?<инн>\d{10,12})")]
    private static partial Regex ПродавецИнн();

    /// <summary>Индекс открывает адрес расчётов.</summary>
    [GeneratedRegex(@"^\d{6},")]
    private static partial Regex Индекс();

    /// <summary>
    /// Case-insensitive prefix tests for detail lines under an item; both spellings of Способ
    /// расчёта are covered.
    /// </summary>
    private static bool Служебная(string строка) =>
        строка.StartsWith("Реквизиты", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("НДС", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Без НДС", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Признак", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Предмет", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Способ расчёта", StringComparison.OrdinalIgnoreCase) ||
        строка.StartsWith("Способ расчета", StringComparison.OrdinalIgnoreCase);
}
