using System.Text.RegularExpressions;
using CybeRio.Data.ИмпортВыписок;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Платёжный документ начислений за жилищно-коммунальные услуги в PDF. Не фискальный
/// чек, но разбирается в тот же вид: итог и состав.
///
/// Квитанция таблична: слова шапки («Начислено», «Льготы», «оплате» и др.) стоят над
/// числами строк. Поэтому состав читается по столбцам: название — левее
/// <see cref="КрайНазвания"/>, остальное — по левым краям столбцов из шапки.
/// </summary>
public static partial class РазборПлатёжногоЖКУ
{
    /// <summary>Допуск попадания слова в колонку: расстояние от левого края слова до
    /// левого края слова шапки. Из подходящих берётся ближайшее.</summary>
    private const double Допуск = 24;

    /// <summary>Правая граница поля названия: в название идут слова, чей левый край
    /// левее этой отметки.</summary>
    private const double КрайНазвания = 200;

    /// <summary>Слова реквизитов: строка таблицы, где они встречаются, — не услуга,
    /// а получатель, телефоны, адреса.</summary>
    private static readonly string[] СловаРеквизитов =
        ["ИНН", "КПП", "р/с", "к/с", "БИК", "e-mail", "тел.", "www.", "http"];

    /// <summary>Названия месяцев в родительном падеже — для даты, записанной словами.</summary>
    private static readonly string[] МесяцыРод =
        ["января", "февраля", "марта", "апреля", "мая", "июня",
         "июля", "августа", "сентября", "октября", "ноября", "декабря"];

    /// <summary>Признаки платёжного документа ЖКУ в тексте.</summary>
    public static bool ЭтоПлатёжныйЖКУ(string текст) =>
           текст.Contains("жилищно-коммунальных услуг", StringComparison.OrdinalIgnoreCase)
        && текст.Contains("К оплате", StringComparison.OrdinalIgnoreCase)
        && (текст.Contains("Получатели платежа", StringComparison.OrdinalIgnoreCase)
            || текст.Contains("Начислено", StringComparison.OrdinalIgnoreCase));

    /// <summary>Нумерованная строка списка получателей платежа — не строка услуги.</summary>
    [GeneratedRegex(@"^\d+\.\s")]
    private static partial Regex НомерПолучателя();

    public static РазобранныйЧек Разобрать(string путь) =>
        Разобрать(ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

    /// <summary>Состав — из столбцов, итог — из строки <c>К оплате: … руб.</c>; сумма
    /// состава сверяется с итогом. Если итога нет, им становится сумма состава.</summary>
    public static РазобранныйЧек Разобрать(List<List<СтрокаPdf>> страницы, string файл)
    {
        var позиции = new List<ПозицияЧека>();
        var пояснения = new List<string>();
        var предупреждения = new List<string>();
        foreach (var страница in страницы)
            Таблица(страница, позиции);
        // Total, date and centre are searched in the flattened text of all pages, in page order,
        // with blank lines removed.
        var строки = страницы.SelectMany(с => с).Select(с => с.Текст.Trim())
                             .Where(с => с.Length > 0).ToList();

        long итог = ИтогДокумента(строки);
        DateOnly? дата = ДатаДокумента(строки);
        string продавец = Продавец(строки);
        long сумма = позиции.Sum(п => п.Сумма);
        // The check runs only when both a total and at least one item exist. Otherwise there is
        // nothing to compare.
        if (итог > 0 && позиции.Count > 0)
        {
            if (сумма == итог)
                пояснения.Add("Сумма услуг сошлась с «к оплате»: " + ПомощникВыписок.Показать(итог, 2) + ".");
            else
                предупреждения.Add($"Сумма услуг ({ПомощникВыписок.Показать(сумма, 2)}) не сошлась с «к оплате» ({ПомощникВыписок.Показать(итог, 2)}) — проверьте состав.");
        }
        // A missing or zero «К оплате» total is replaced by the item sum, so an empty table gives
        // a total of 0.
        if (итог <= 0)
            итог = сумма;

        return new(ВидЧека.Приход, продавец, string.Empty, дата, string.Empty, итог, позиции, пояснения, предупреждения)
            {Файл = файл, Услуги = true};
    }

    /// <summary>Строки услуг одной страницы: всё, что ниже шапки с «Начислено», с
    /// названием и ненулевой суммой в колонке «оплате».</summary>
    private static void Таблица(List<СтрокаPdf> страница, List<ПозицияЧека> позиции)
    {
        // Only the first row containing «Начислено» is taken as the header. Rows above it are
        // never read as services.
        int шапка = страница.FindIndex(с => с.Слова.Any(сл => Равно(сл.Текст, "Начислено")));
        if (шапка < 0)
            return;
        double? кОплате = Колонка(страница, шапка, "оплате");
        double? льготы = Колонка(страница, шапка, "Льготы");
        double? количество = Колонка(страница, шапка, "Кол-во");
        double? тариф = Колонка(страница, шапка, "Тариф");
        double? мера = Колонка(страница, шапка, "изм.");
        // Without a payable column the page yields no items, even if the other columns were found.
        if (кОплате is not { } колонкаСуммы)
            return;

        foreach (var строка in страница.Skip(шапка + 1))
        {
            string весь = строка.Текст;
            // Recipient blocks below the table share its rows. Any row naming bank details or
            // contacts, or starting with "1. ", is dropped before name parsing.
            if (СловаРеквизитов.Any(с => весь.Contains(с, StringComparison.OrdinalIgnoreCase))
                || НомерПолучателя().IsMatch(весь.TrimStart()))
                continue;
            string название = string.Join(" ", строка.Слова.Where(с => с.Лево < КрайНазвания)
                                                            .Select(с => с.Текст)).Trim();
            // Names shorter than 3 characters are treated as fragments of a wrapped line, not as a
            // service.
            if (название.Length < 3)
                continue;
            // Rows with no amount, or a zero amount, in the payable column are not services, for
            // example subtotal captions or wrapped text.
            if (ЧислоВКолонке(строка, колонкаСуммы) is not { } сумма || сумма == 0)
                continue;

            long? льгота = льготы is { } колонкаЛьгот ? ЧислоВКолонке(строка, колонкаЛьгот) : null;
            // A non-zero benefit is shown in the item name, not subtracted. The item amount stays
            // the payable figure.
            string текст = льгота is { } л && л != 0
                ? название + " · льгота " + ПомощникВыписок.Показать(л, 2)
                : название;
            decimal кол = количество is { } колонкаКол
                ? ДробьВКолонке(строка, колонкаКол).GetValueOrDefault()
                : 0m;
            long цена = тариф is { } колонкаТарифа
                ? ЧислоВКолонке(строка, колонкаТарифа).GetValueOrDefault(сумма)
                : сумма;
            string единица = мера is { } колонкаМеры ? СловоВКолонке(строка, колонкаМеры) : string.Empty;
            // With no usable quantity the line becomes one unit priced at its own sum. The unit is
            // cleared so a stray word from the measure column is not attached to it.
            if (кол <= 0)
            {
                кол = 1;
                цена = сумма;
                единица = string.Empty;
            }
            позиции.Add(new ПозицияЧека(текст, цена, кол, сумма) { Мера = единица });
        }
    }

    /// <summary>Колонка — левый край слова шапки; ищется в двух строках выше и ниже
    /// найденной шапки, при нескольких совпадениях берётся самое правое.</summary>
    private static double? Колонка(List<СтрокаPdf> страница, int шапка, string слово)
    {
        double? центр = null;
        // Header captions can wrap across lines, so two lines on each side of the «Начислено» row
        // are searched. When a caption repeats, the rightmost copy wins.
        for (int i = System.Math.Max(0, шапка - 2);
             i <= System.Math.Min(страница.Count - 1, шапка + 2); i++)
            foreach (var сл in страница[i].Слова.Where(с => Равно(с.Текст, слово)))
                if (центр is null || сл.Лево > центр)
                    центр = сл.Лево;
        return центр;
    }

    /// <summary>Слова строки в пределах допуска от колонки, ближайшие первыми.</summary>
    private static IEnumerable<СловоPdf> ВКолонке(СтрокаPdf строка, double колонка) =>
        строка.Слова.Where(с => System.Math.Abs(с.Лево - колонка) <= Допуск)
              .OrderBy(с => System.Math.Abs(с.Лево - колонка));

    /// <summary>Денежная сумма в колонке; номер категории в скобках после числа отбрасывается.</summary>
    private static long? ЧислоВКолонке(СтрокаPdf строка, double колонка)
    {
        foreach (var сл in ВКолонке(строка, колонка))
            if (ПомощникВыписок.Деньги(Regex.Replace(сл.Текст, @"\(\d+\)$", string.Empty), 2, true) is { } руб)
                return руб;
        return null;
    }

    /// <summary>Дробное количество в колонке.</summary>
    private static decimal? ДробьВКолонке(СтрокаPdf строка, double колонка)
    {
        foreach (var сл in ВКолонке(строка, колонка))
            if (decimal.TryParse(
                    new string(System.Text.RegularExpressions.Regex
                                   .Replace(сл.Текст, @"\([^)]*\)$", string.Empty)
                                   .Replace(',', '.').Where(ч => !char.IsWhiteSpace(ч)).ToArray()),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var значение))
                return значение;
        return null;
    }

    /// <summary>Единица измерения в колонке: первое непустое слово, не прочерк и не число.</summary>
    private static string СловоВКолонке(СтрокаPdf строка, double колонка)
    {
        foreach (var сл in ВКолонке(строка, колонка))
        {
            string текст = сл.Текст.Trim();
            if (текст.Length > 0 && текст != "-" && текст != "—"
                // Одни цифры — не единица меры.
                && !текст.All(char.IsDigit))
                return текст;
        }
        return string.Empty;
    }

    /// <summary>Итог документа — из первой строки «К оплате: … руб.».</summary>
    private static long ИтогДокумента(List<string> строки)
    {
        foreach (var строка in строки)
        {
            var м = ИтогСтроки().Match(строка);
            if (м.Success && ПомощникВыписок.Деньги(м.Groups[1].Value, 2, false) is { } руб)
                return руб;
        }
        return 0;
    }

    /// <summary>Дата вида «от 20 мая 2026 г.» — месяц словом.</summary>
    private static DateOnly? ДатаДокумента(List<string> строки)
    {
        foreach (var строка in строки)
        {
            var м = ДатаСловами().Match(строка);
            if (!м.Success)
                continue;
            // FindIndex returns -1 for an unknown month word, which becomes 0 and fails the check
            // below.
            int месяц = Array.FindIndex(МесяцыРод, м2 => string.Equals(м2, м.Groups[2].Value, StringComparison.OrdinalIgnoreCase)) + 1;
            if (месяц > 0 && int.TryParse(м.Groups[1].Value, out int день)
                && int.TryParse(м.Groups[3].Value, out int год) && день is >= 1 and <= 31)
                return new DateOnly(год, месяц, System.Math.Min(день, DateTime.DaysInMonth(год, месяц)));
        }
        return null;
    }

    /// <summary>Продавец — расчётный центр, указанный в тексте квитанции.</summary>
    private static string Продавец(List<string> строки)
    {
        foreach (var строка in строки)
        {
        var м = РасчётныйЦентр().Match(строка);
        if (м is { Success: true })
                return м.Groups[1].Value.Replace("\"", string.Empty).Trim(' ', '.', ',', '«', '»');
        }
        return "Квитанция ЖКУ";
    }

    /// <summary>
    /// Header cells often carry a trailing colon or a footnote asterisk, so «Начислено:» and
    /// «Тариф*» still match.
    /// </summary>
    private static bool Равно(string слово, string образец) =>
        string.Equals(слово.Trim(' ', ':', '*'), образец, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Lazy capture up to «руб» lets the amount contain ordinary, no-break and narrow no-break
    /// spaces as group separators.
    /// </summary>
    [GeneratedRegex(@"К\s+оплате:\s*([\d\s\u00A0\u202F,\.]+?)\s*руб", RegexOptions.IgnoreCase)]
    private static partial Regex ИтогСтроки();

    [GeneratedRegex(@"от\s+(\d{1,2})\s+([А-Яа-яё]+)\s+(\d{4})\s*г", RegexOptions.IgnoreCase)]
    private static partial Regex ДатаСловами();

    /// <summary>
    /// Capture ends at the first period or at «Телефон», whichever comes first.
    /// </summary>
    [GeneratedRegex(@"расчетным\s+центром\s+(.+?)(?:\.|\s+Телефон)", RegexOptions.IgnoreCase)]
    private static partial Regex РасчётныйЦентр();
}
