using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CybeRio.Core;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>
/// Общие мелочи разбора выписок: отпечаток строки для отсева повторов и разбор денежной суммы.
/// </summary>
public static partial class ПомощникВыписок
{
    /// <summary>
    /// Отпечаток строки выписки для отсева повторов: банк, счёт, день, время, сумма и текст —
    /// всё вместе. Из текста убраны пробелы.
    /// </summary>
    public static string Отпечаток(string банк, string счёт, DateOnly дата, string время, long сумма, string описание)
    {
        // Whitespace is dropped so the same operation exported with different spacing or line
        // breaks gets the same fingerprint.
        string суть = new(описание.Where(з => !char.IsWhiteSpace(з)).ToArray());
        byte[] хэш = SHA256.HashData(Encoding.UTF8.GetBytes(
            $"{банк}|{счёт}|{дата:yyyy-MM-dd}|{время}|{сумма}|{суть}"));
        // Only the first 16 bytes of the hash are kept, which gives 32 uppercase hex characters.
        return Convert.ToHexString(хэш.AsSpan(0, 16));
    }

    /// <summary>Денежная сумма в копейках; null, если разобрать не вышло.</summary>
    /// <param name="знаков">Сколько знаков после точки в этой выписке.</param>
    /// <param name="дробьИзТрёхЦифр">Читать ли единственную группу из трёх цифр после разделителя
    /// как дробь («9385.000 ₽»), а не как разряды тысяч.</param>
    public static long? Деньги(string текст, int знаков, bool дробьИзТрёхЦифр = false)
    {
        // This also removes non-breaking spaces used as thousand separators, so "1 234,56" becomes
        // "1234,56".
        string с = new(текст.Where(з => !char.IsWhiteSpace(з)).ToArray());
        // Unicode minus and en dash become an ASCII hyphen so decimal.TryParse accepts the sign.
        с = с.Replace("₽", "").Replace('−', '-').Replace('–', '-').Trim();
        if (с.Length == 0) return null;

        // Text such as "1,234" or "1.234.567" loses every separator and is read as a whole number.
        if (ТолькоРазряды(с, знаков, дробьИзТрёхЦифр))
        {
            с = с.Replace(",", "").Replace(".", "");
        }
        else
        {
            int последняяЗапятая = с.LastIndexOf(',');
            int последняяТочка = с.LastIndexOf('.');
            // The rightmost separator is the decimal point and the other kind is grouping, so
            // "1.234,56" and "1,234.56" both become "1234.56". With no separator at all, both
            // indices are -1 and the text is left as is.
            char разделитель = последняяЗапятая > последняяТочка ? ',' : '.';
            с = разделитель == ','
                ? с.Replace(".", "").Replace(',', '.')
                : с.Replace(",", "");
        }

        // Float style allows a sign, a dot and an exponent but no group separators, so any
        // leftover comma gives null.
        if (!decimal.TryParse(с,
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out decimal число))
            return null;

        // Halves round to even, and a value too large for long makes the cast throw
        // OverflowException rather than return null.
        return (long)Math.Round(число * CybeRio.Core.Деньги.Множитель(знаков));
    }

    private static bool ТолькоРазряды(string с, int знаков, bool дробьИзТрёхЦифр)
    {
        int запятых = с.Count(з => з == ',');
        int точек = с.Count(з => з == '.');
        // This is true when both counts are zero or both are non-zero, so exactly one kind of
        // separator must be present.
        if (запятых == 0 == (точек == 0)) return false;

        char разделитель = запятых > 0 ? ',' : '.';
        string[] части = с.TrimStart('-', '+').Split(разделитель);
        // The leading group must have 1 to 3 digits and every later group exactly 3, ignoring the
        // sign.
        if (части[0].Length is < 1 or > 3) return false;
        if (!части[0].All(char.IsAsciiDigit)) return false;
        if (части.Skip(1).Any(ч => ч.Length != 3 || !ч.All(char.IsAsciiDigit))) return false;
        if (части.Length > 2) return true;
        // A single three-digit group counts as a fraction if the statement uses three decimals, if
        // the caller asks for it, or if the number starts with 0. So "0.500" is a fraction, while
        // "1.500" with two decimals reads as 1500.
        return знаков < 3 && !дробьИзТрёхЦифр && части[0][0] != '0';
    }

    /// <summary>Текст CSV на части по записям, не обрезая запятые и переносы внутри кавычек.</summary>
    public static List<string> ЗаписиCsv(string текст)
    {
        var записи = new List<string>();
        var запись = new StringBuilder();
        bool внутриКавычек = false;
        string сжатый = текст.Replace("\r\n", "\n");
        for (int и = 0; и < сжатый.Length; и++)
        {
            char ч = сжатый[и];
            if (ч == '"') внутриКавычек = !внутриКавычек;
            // Only \r\n is normalised, so a lone \r stays inside the record. An unbalanced quote
            // turns the rest of the text into one record.
            if (ч == '\n' && !внутриКавычек)
            {
                записи.Add(запись.ToString());
                запись.Clear();
            }
            else
            {
                запись.Append(ч);
            }
        }
        // A trailing newline adds no empty record, but blank lines in the middle give empty
        // strings.
        if (запись.Length > 0) записи.Add(запись.ToString());
        return записи;
    }

    /// <summary>Сумма в виде текста.</summary>
    public static string Показать(long сумма, int знаков) =>
        CybeRio.Core.Деньги.Показать(сумма, знаков);

    /// <summary>Число и слово в нужной форме: «1 операция», «3 операции», «5 операций».</summary>
    public static string Сколько(int число, string одна, string две, string пять)
    {
        int остаток = Math.Abs(число) % 100;
        int единицы = остаток % 10;
        // 11 to 19 always take the third form: 11 and 112 take пять, 21 takes одна, 22 takes две.
        string слово = остаток is >= 11 and <= 19 ? пять
            : единицы == 1 ? одна
            : единицы is >= 2 and <= 4 ? две
            : пять;
        return $"{число} {слово}";
    }

    /// <summary>Начало текста операции, не длиннее 60 знаков, чтобы влезло в строку отчёта.</summary>
    public static string Кратко(string описание) =>
        описание.Length <= 60 ? описание : описание[..60] + "…";

    /// <summary>Сжать любые пробелы в один, как для строки таблицы.</summary>
    public static string Сжать(string текст) => ПробелыПодряд().Replace(текст, " ").Trim();

    /// <summary>
    /// Похоже ли, что расход и приход — один перевод между своими картами, а не покупка:
    /// одна из операций помечена как перевод, описание говорит о переводе между своими,
    /// оба описания говорят «с карты на карту» или в описаниях названы разные карты.
    /// </summary>
    public static bool ПохожеНаПереводМеждуКартами(ОперацияВыписки расход, ОперацияВыписки приход)
    {
        // Any single sign is enough. The text checks run only when neither operation is flagged.
        if (расход.ПохожеНаПеревод || приход.ПохожеНаПеревод) return true;
        if (МеждуСвоимиПоСловам(расход.Описание) || МеждуСвоимиПоСловам(приход.Описание)) return true;
        if (СКартыНаКарту(расход.Описание) && СКартыНаКарту(приход.Описание)) return true;
        return РазныеКарты(расход.Описание, приход.Описание);
    }

    private static bool МеждуСвоимиПоСловам(string описание) =>
        описание.Contains("между своими", StringComparison.OrdinalIgnoreCase)
        || описание.Contains("перевод себе", StringComparison.OrdinalIgnoreCase);

    /// <summary>Описание говорит о переводе «с карты на карту».</summary>
    private static bool СКартыНаКарту(string описание) =>
        описание.Contains("с карты на карту", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Оба описания называют карты, и ни одна карта у них не общая.
    /// </summary>
    private static bool РазныеКарты(string одно, string другое)
    {
        IReadOnlyList<string> хвостыОдного = ХвостыКарт(одно);
        IReadOnlyList<string> хвостыДругого = ХвостыКарт(другое);
        // A card tail seen in both descriptions means the same card, so the result is false.
        return хвостыОдного.Count > 0 && хвостыДругого.Count > 0
            && !хвостыДругого.Intersect(хвостыОдного).Any();
    }

    /// <summary>Четыре последние цифры карт, в порядке первого появления, без повторов.</summary>
    public static IReadOnlyList<string> ХвостыКарт(string описание) =>
        ХвостКарты().Matches(описание).Select(м => м.Groups[1].Value).Distinct().ToList();

    /// <summary>Хвост карты в маске вида «4.......3276», «1234**5678» или «**0662».</summary>
    [GeneratedRegex(@"(?:\d{4,6}(?:\.{2,}|[*•Xx+]{2,})|[*•]+ ?)(\d{4})(?!\d)")]
    private static partial Regex ХвостКарты();

    /// <summary>Поля строки CSV: значения могут стоять в кавычках, удвоенная кавычка внутри — сама кавычка.</summary>
    public static List<string> ПоляCsv(string строка, char разделитель = ';')
    {
        var поля = new List<string>();
        var поле = new StringBuilder();
        bool внутриКавычек = false;
        for (int и = 0; и < строка.Length; и++)
        {
            char ч = строка[и];
            if (внутриКавычек)
            {
                if (ч == '"' && и + 1 < строка.Length && строка[и + 1] == '"')
                {
                    поле.Append('"');
                    и++;
                }
                else if (ч == '"') внутриКавычек = false;
                else поле.Append(ч);
            }
            else if (ч == '"') внутриКавычек = true;
            else if (ч == разделитель)
            {
                поля.Add(поле.ToString());
                поле.Clear();
            }
            else поле.Append(ч);
        }
        // The last field is always added: an empty line gives one empty field, and a trailing
        // separator gives an empty last field. Fields are not trimmed.
        поля.Add(поле.ToString());
        return поля;
    }

    /// <summary>
    /// Название категории по коду MCC; null, если код незнаком.
    /// </summary>
    public static string? ИмяПоМсс(string мсс) => мсс switch
    {
        "5411" or "5412" or "5422" or "5441" or "5451" or "5462" or "5499" or "5297" or "5298" => "Продукты",
        "5541" or "5542" or "5983" => "Топливо",
        "4111" or "4112" or "4131" or "4784" => "Транспорт",
        "4121" => "Такси",
        "5812" or "5813" or "5814" => "Кафе и рестораны",
        "5912" => "Аптеки",
        "8011" or "8021" or "8041" or "8042" or "8043" or "8049" or "8062" or "8099" => "Здоровье",
        "4814" or "4812" or "4813" or "4899" => "Связь и интернет",
        "4900" => "Коммунальные платежи",
        "6010" or "6011" => "Наличные",
        "6012" or "6051" or "6536" or "6537" or "6538" or "6540" => "Переводы и финансы",
        "5311" or "5331" or "5399" or "5999" or "5200" or "5211" or "5261" or "5719" or "5712" => "Магазины",
        "5651" or "5661" or "5691" or "5621" or "5699" or "5137" or "5139" => "Одежда и обувь",
        "5732" or "5734" or "5045" or "5946" or "5722" => "Техника",
        "7994" or "7995" or "7832" or "7922" or "7999" or "7841" or "5816" => "Развлечения",
        "5942" or "5943" or "5192" or "5111" => "Книги и канцтовары",
        "8211" or "8220" or "8299" or "8351" => "Образование",
        "5977" or "7230" or "7297" or "7298" => "Красота и уход",
        "5995" or "0742" => "Животные",
        "5992" or "5193" => "Цветы",
        _ => null,
    };

    /// <summary>Дата из текста в одном из привычных видов; null, если это не дата.</summary>
    public static DateOnly? ДатаИзСтроки(string текст)
    {
        // The whole trimmed text must match one format, so a date followed by a time gives null.
        string начало = текст.Trim();
        string[] форматы = ["dd.MM.yyyy", "dd.MM.yy", "yyyy-MM-dd", "yyyy/MM/dd", "dd/MM/yyyy"];
        return DateOnly.TryParseExact(начало, форматы,
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out DateOnly дата)
            ? дата : null;
    }

    [GeneratedRegex(@"\s+")]
    private static partial Regex ПробелыПодряд();
}
