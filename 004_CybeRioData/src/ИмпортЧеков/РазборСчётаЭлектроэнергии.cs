/*
 * Recognises an electricity bill in text taken from PDF pages and turns it into a parsed receipt
 * with one service position, remarks and meter readings. Разобрать joins every page line into one
 * body for the regex-driven amounts and billing period, while Приборы walks the lines one by one
 * to find meter rows: a single-tariff row, or a run of consecutive zone rows handed to
 * ПриборПоЗонам. Amounts become whole hundredths through Сумма, and the charged, benefit and
 * payable amounts are cross-checked to pick the discount and the remark. Показания re-parses the
 * meter rows on its own, and Разобрать calls it with the same pages.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Data.Счётчики;
using CybeRio.Data.ИмпортВыписок;
using CybeRio.Core;
namespace CybeRio.Data.ИмпортЧеков;
/// <summary>Счёт за электроэнергию — Мосэнергосбыт.</summary>
public static partial class РазборСчётаЭлектроэнергии
{
    static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    static readonly string[] Месяцы = ["январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь"];

    /// <summary>
    /// Both the header and the payable phrase must be present, so a page that only mentions the
    /// header is rejected.
    /// </summary>
    public static bool ЭтоСчёт(string текст) => ЗаголовокСчёта().IsMatch(текст) && текст.Contains("ИТОГО К ОПЛАТЕ", StringComparison.OrdinalIgnoreCase);

    public static РазобранныйЧек Разобрать(string путь) => Разобрать(ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

    public static РазобранныйЧек Разобрать(IReadOnlyList<List<СтрокаPdf>> страницы, string файл)
    {
        var строки = страницы.SelectMany(с => с).Select(с => с.Текст).ToList();
        var тело = string.Join("\n", строки);
        var замечания = new List<string>();
        var внимания = new List<string>();

        var (месяц, год) = Период(тело);
        // The record date is the 10th of the month after the billing month: month 3 gives day 1 of
        // month 4, plus 9 days. A zero month means the period was not found, and the date stays
        // null.
        DateOnly? дата = месяц > 0 ? new DateOnly(год, месяц, 1).AddMonths(1).AddDays(9) : null;
        if (дата == null) замечания.Add("Не нашёлся расчётный месяц счёта — дату записи поставьте сами.");

        var кОплате = Сумма(ИтогоКОплате().Match(тело));
        // The match is repeated because Сумма returns 0 both for a missing total and for a real
        // 0,00, and only Success tells them apart.
        if (ИтогоКОплате().Match(тело) is not { Success: true }) замечания.Add("Не нашлось «ИТОГО К ОПЛАТЕ».");
        else if (кОплате <= 0L) замечания.Add("К оплате 0,00 — платить по счёту нечего, записи не будет.");

        var начислено = Сумма(Начислено().Match(тело));
        // Distinct drops a benefit amount printed more than once, so two lines of 300,00 count
        // once as 30000.
        var льгота = Льгота().Matches(тело).Select(Сумма).Distinct().Sum();
        bool авансИлиДолг = льгота == 0 && АвансИлиДолг().IsMatch(тело);
        // With no benefit line and no advance or debt wording, any shortfall is taken as the
        // discount: charged 150000 and payable 120000 give 30000. Otherwise the benefit sum is
        // used, possibly 0.
        long скидка = льгота == 0 && !авансИлиДолг && начислено > кОплате && кОплате > 0 ? начислено - кОплате : льгота;
        if (авансИлиДолг && начислено > кОплате && кОплате > 0)
            замечания.Add($"К оплате на {Деньги.Показать(начислено - кОплате)} меньше начисленного, а льготы в счёте не видно — похоже, это аванс или переплата; проверьте сумму.");
        else if (начислено > 0 && начислено - скидка == кОплате)
            внимания.Add($"Начислено {Деньги.Показать(начислено)} − льгота {Деньги.Показать(скидка)} = к оплате {Деньги.Показать(кОплате)}.");
        else if (начислено > 0 && кОплате > 0)
            замечания.Add($"Начислено {Деньги.Показать(начислено)}, льгота {Деньги.Показать(скидка)}, а к оплате {Деньги.Показать(кОплате)} — проверьте сумму.");

        var приборы = Приборы(строки);
        var расход = приборы.Sum(п => п.Расход);
        // A tariff is kept only when there is exactly one meter. With several meters it stays
        // zero.
        decimal тариф = приборы.Count == 1 ? приборы[0].Тариф : decimal.Zero;
        IReadOnlyList<decimal>? зоны = приборы.Count == 1 ? приборы[0].Зоны : null;
        // For zoned meters there is no single printed tariff, so an average is derived: 300000
        // hundredths over 500 kWh gives 3000 / 500 = 6.0000 per kWh.
        if (зоны != null && расход > 0) тариф = Math.Round((начислено > 0 ? начислено : кОплате) / 100m / расход, 4);
        if (приборы.Count == 0) замечания.Add("Не нашлась строка прибора учёта — расход и показание не взяты.");
        else if (приборы.Any(п => п.ЗоныНеРазобрались)) замечания.Add("Показания по зонам не разобрались — расход и показание внесите вручную.");
        else if (приборы.Count > 1) замечания.Add("В счёте несколько строк приборов учёта — показания в «Квартиру» не переносятся, их можно внести вручную.");

        // The discount is shown in the name and as a percentage only when charged minus discount
        // exactly equals the payable amount.
        var поМТ = скидка > 0 && начислено > скидка && начислено - скидка == кОплате;

        // Each zone name is paired with its own consumption from РасходЗон, which is filled
        // whenever Зоны is.
        var кол = зоны != null ? string.Join(" · ", ЗоныСчётчика.Названия(зоны.Count).Select((з, i) => $"{з} {приборы[0].РасходЗон![i]}")) + " кВт·ч" : string.Empty;
        var название = "Электроэнергия" + (зоны != null ? " · " + кол : string.Empty)
            + (поМТ && тариф > 0 && зоны == null ? " · тариф " + тариф.ToString("0.00##", Русская) : string.Empty)
            + (поМТ ? $" · начислено {Деньги.Показать(начислено)} · льгота −{Деньги.Показать(скидка)}" : string.Empty);
        List<ПозицияЧека> позиции = кОплате <= 0L ? [] :
        [
            new(название, (long)Math.Round(тариф * 100m, MidpointRounding.AwayFromZero), расход > 0 ? расход : 1, кОплате)
            {
                Мера = расход > 0 ? "кВт·ч" : string.Empty,
                СкидкаСотых = поМТ ? (int?)Math.Round(скидка * 10000m / начислено, MidpointRounding.AwayFromZero) : null,
            },
        ];

        // The fingerprint needs both the first meter's number and a found month, for example meter
        // 12345 and month 3 give "мэс:12345|YYYY-03" with the year.
        var свойОтпечаток = приборы.FirstOrDefault()?.Номер is { Length: > 0 } н && месяц > 0 ? $"мэс:{н}|{год:0000}-{месяц:00}" : null;
        var id = месяц > 0 ? $"{Месяцы[месяц - 1]} {год}" : string.Empty;
        return new(ВидЧека.Приход, "Мосэнергосбыт", string.Empty, дата, string.Empty, кОплате, позиции, внимания, замечания)
        {
            Безналичными = кОплате, МестоРасчётов = "Мосэнергосбыт", Файл = файл, Услуги = true, Документ = ВидДокумента.СчётКОплате,
            Примечание = id.Length > 0 ? "Электроэнергия за " + id : "Счёт за электроэнергию",
            СвойОтпечаток = свойОтпечаток, Показания = Показания(страницы, файл),
        };
    }

    public static ПоказанияИзПисьма? Показания(IReadOnlyList<List<СтрокаPdf>> страницы, string файл)
    {
        var строки = страницы.SelectMany(с => с).Select(с => с.Текст).ToList();
        var приборы = Приборы(строки);
        // Readings are returned only for exactly one meter with a parsed last reading. Multiple
        // meters give null.
        if (приборы.Count != 1 || приборы[0].Последнее is not { } последнее) return null;
        var зоны = приборы[0].Зоны;
        if (зоны is not null)
            return new ПоказанияИзПисьма(файл, последнее.Дата, "Мосэнергосбыт", [new ПоказаниеИзПисьма(приборы[0].Номер, "ЭЭ", зоны[0], 0) { Т2 = зоны[1], Т3 = зоны.Count > 2 ? зоны[2] : null }]) { ИзСчёта = true };
        // A non-zoned meter row without the single-tariff marker yields no readings.
        return !приборы[0].Однотарифный ? null : new ПоказанияИзПисьма(файл, последнее.Дата, "Мосэнергосбыт", [new ПоказаниеИзПисьма(приборы[0].Номер, "ЭЭ", последнее.Значение, 0)]) { ИзСчёта = true };
    }

    public static ПоказанияИзПисьма? Показания(string путь) => Показания(ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

    sealed record Отсчёт(decimal Значение, DateOnly Дата);
    sealed record Прибор(string Номер, Отсчёт? Последнее, long Расход, decimal Тариф, bool Однотарифный)
    {
        public IReadOnlyList<decimal>? Зоны { get; init; }
        public IReadOnlyList<long>? РасходЗон { get; init; }
        public bool ЗоныНеРазобрались { get; init; }
    }

    /// <summary>
    /// Consecutive zone lines are grouped into one meter. Other lines count only if they carry a
    /// number of five or more digits and the word "тарифн".
    /// </summary>
    static List<Прибор> Приборы(List<string> строки)
    {
        var приборы = new List<Прибор>();
        for (int i = 0; i < строки.Count; i++)
        {
            if (ЗонаСтроки().IsMatch(строки[i]))
            {
                var группа = new List<string>();
                while (i < строки.Count && ЗонаСтроки().IsMatch(строки[i])) группа.Add(строки[i++]);
                // Steps back one line, because the while loop stopped on the first non-zone line
                // and the for loop's i++ would otherwise skip it.
                i--;
                var гр = ПриборПоЗонам(группа);
                if (гр != null) приборы.Add(гр);
                continue;
            }
            var номер = НомерПрибора().Match(строки[i]);
            if (!номер.Success || !строки[i].Contains("тарифн", StringComparison.OrdinalIgnoreCase)) continue;
            // Only text after the meter number is scanned, so digits of the number itself are
            // never read as values.
            var строка = строки[i][(номер.Index + номер.Length)..];
            var даты = ДатаВСтроке().Matches(строка).Select(м => DateOnly.ParseExact(м.Value, "dd.MM.yyyy", CultureInfo.InvariantCulture)).ToList();
            var без = ДатаВСтроке().Replace(строка, " ");
            // Dates are blanked out before the numbers are collected, so their digits are not
            // taken as readings. The scan starts at "тарифн" when it follows the number, or at the
            // cut start otherwise.
            var срез = без[Math.Max(0, без.IndexOf("тарифн", StringComparison.OrdinalIgnoreCase))..];
            var числа = ЧислоВСтроке().Matches(срез).Select(м => м.Value).ToList();
            var целые = числа.Where(ч => !ч.Contains(',')).Select(long.Parse).ToList();
            var дроби = числа.Where(ч => ч.Contains(',')).Select(ч => decimal.Parse(ч.Replace(',', '.'), CultureInfo.InvariantCulture)).ToList();
            // Looks for three consecutive integers where first + third = second, that is previous
            // reading + consumption = current reading: 1200, 1350, 150 gives index 0. The result
            // is -1 if none fit.
            var разобран = Enumerable.Range(0, Math.Max(0, целые.Count - 2)).FirstOrDefault(к => целые[к] + целые[к + 2] == целые[к + 1], -1);
            // The reading is dated with the second date on the row and needs at least two dates.
            Отсчёт? отсчёт = разобран >= 0 && даты.Count >= 2 ? new Отсчёт(целые[разобран + 1], даты[1]) : null;
            long расход = разобран >= 0 ? целые[разобран + 2] : 0;
            // The first comma number after the blanked dates is taken as the tariff.
            decimal тариф = дроби.Count >= 1 ? дроби[0] : decimal.Zero;
            приборы.Add(new Прибор(номер.Groups[1].Value, отсчёт, расход, тариф, строки[i].Contains("Однотарифн", StringComparison.OrdinalIgnoreCase)));
        }

        return приборы;
    }

    static Прибор? ПриборПоЗонам(List<string> группа)
    {
        var номер = группа.Select(с => НомерПрибора().Match(с)).FirstOrDefault(м => м.Success);
        if (номер == null) return null;
        // Dates come from the first zone line carrying at least two of them. The second date is
        // the reading date.
        var даты = группа.Select(с => ДатаВСтроке().Matches(с).Select(м => DateOnly.ParseExact(м.Value, "dd.MM.yyyy", CultureInfo.InvariantCulture)).ToList()).FirstOrDefault(д => д.Count >= 2);
        var по = new SortedDictionary<int, (decimal отсчёт, long расход)>();
        foreach (var строка in группа)
        {
            var м = ЗонаСтроки().Match(строка);
            var хвост = строка[(м.Index + м.Length)..];
            var даты2 = ДатаВСтроке().Replace(хвост, " ");
            var цел = ЧислоВСтроке().Matches(даты2).Select(х => х.Value).Where(ч => !ч.Contains(',')).Select(long.Parse).ToList();
            var разобран = Enumerable.Range(0, Math.Max(0, цел.Count - 2)).FirstOrDefault(к => цел[к] + цел[к + 2] == цел[к + 1], -1);
            // The key is the zone digit. A repeated zone overwrites the earlier value, and
            // SortedDictionary keeps zones in 1, 2, 3 order.
            if (разобран >= 0) по[int.Parse(м.Groups[1].Value)] = (цел[разобран + 1], цел[разобран + 2]);
        }
        // Valid only if two or three zones were parsed, every distinct zone label in the group was
        // parsed, the zones run 1..n without a gap, and dates were found.
        bool однако = по.Count is 2 or 3 && по.Count == Enumerable.Count(группа.Select(с => ЗонаСтроки().Match(с).Groups[1].Value).Distinct()) && по.Keys.SequenceEqual(Enumerable.Range(1, по.Count)) && даты != null;
        // The reading is zone 1's value, and the consumption is the sum over all zones. On failure
        // the meter is kept but flagged for manual entry.
        return new Прибор(номер.Groups[1].Value, однако ? new Отсчёт(по[1].отсчёт, даты![1]) : null, однако ? по.Values.Sum(з => з.расход) : 0, 0, false)
        {
            ЗоныНеРазобрались = !однако,
            Зоны = однако ? по.Values.Select(з => з.отсчёт).ToList() : null,
            РасходЗон = однако ? по.Values.Select(з => з.расход).ToList() : null,
        };
    }

    static (int м, int г) Период(string текст)
    {
        var м = ПериодСчёта().Match(текст);
        if (!м.Success) return (0, 0);
        // The month word is lower-cased and looked up in Месяцы. An unknown word gives 0 and the
        // whole period is treated as not found.
        var месяц = Array.IndexOf(Месяцы, м.Groups[1].Value.ToLowerInvariant()) + 1;
        return месяц <= 0 ? (0, 0) : (месяц, int.Parse(м.Groups[2].Value));
    }

    static long Сумма(Match м)
    {
        // Every whitespace character, including the no-break spaces the amount regexes accept, is
        // removed before parsing: "1 234,56" becomes 1234.56.
        if (!м.Success || !decimal.TryParse(new string(м.Groups[1].Value.Where(ч => !char.IsWhiteSpace(ч)).ToArray()).Replace(',', '.'),
            NumberStyles.Number, CultureInfo.InvariantCulture, out var сумма)) return 0;
        // Converts to whole hundredths, rounding halves away from zero: 1234.56 gives 123456.
        return (long)Math.Round(сумма * 100m, MidpointRounding.AwayFromZero);
    }

    [GeneratedRegex(@"СЧ[ЁЕ]Т\s+ЗА\s+ЭЛЕКТРОЭНЕРГИЮ", RegexOptions.IgnoreCase)] private static partial Regex ЗаголовокСчёта();
    [GeneratedRegex(@"СЧ[ЁЕ]Т\s+ЗА\s+ЭЛЕКТРОЭНЕРГИЮ\s*/\s*([А-Яа-яЁё]+)\s+(\d{4})", RegexOptions.IgnoreCase)] private static partial Regex ПериодСчёта();
    [GeneratedRegex(@"ИТОГО\s+К\s+ОПЛАТЕ\s*:?\s*(\d[\d\s]*,\d{2})", RegexOptions.IgnoreCase)] private static partial Regex ИтогоКОплате();
    /// <summary>
    /// An optional wording of the electricity charge, then up to 40 characters without a colon,
    /// digit or line break, then a required colon before the amount.
    /// </summary>
    [GeneratedRegex(@"Начислено(?:\s+за\s+(?:электроэнергию|электрическую\s+энергию|ЭЭ|э/э))?[^:\n\d]{0,40}:\s*(\d[\d \u00A0\u202F]*,\d{2})", RegexOptions.IgnoreCase)] private static partial Regex Начислено();
    /// <summary>
    /// The colon and the leading minus, either U+2212 or a hyphen, are both optional.
    /// </summary>
    [GeneratedRegex(@"(?:Льгот[аы]|Субсиди[яи]|Компенсаци[яи])[^:\n\d]{0,40}:?[ \t\u00A0]*[−-]?[ \t\u00A0]*(\d[\d \u00A0\u202F]*,\d{2})", RegexOptions.IgnoreCase)] private static partial Regex Льгота();
    [GeneratedRegex(@"Аванс|Переплат|Задолженност|Долг\s+на\s+начало|Оплачено\s+в", RegexOptions.IgnoreCase)] private static partial Regex АвансИлиДолг();
    [GeneratedRegex(@"№\s*(\d{5,})")] private static partial Regex НомерПрибора();
    [GeneratedRegex(@"\d{2}\.\d{2}\.\d{4}")] private static partial Regex ДатаВСтроке();
    /// <summary>
    /// Matches a zone label in parentheses with either a Cyrillic or a Latin T and a digit from 1
    /// to 3.
    /// </summary>
    [GeneratedRegex(@"\([ТT]([123])\)")] private static partial Regex ЗонаСтроки();
    [GeneratedRegex(@"\d+(?:,\d+)?")] private static partial Regex ЧислоВСтроке();
}
