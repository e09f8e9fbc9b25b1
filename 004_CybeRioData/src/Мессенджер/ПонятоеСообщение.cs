using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Core;

namespace CybeRio.Data.Мессенджер;

/// <summary>Понятое сообщение: опись действия и его суммы, даты и текста.</summary>
/// <param name="Вид">Приходит, ушло или перевод.</param>
/// <param name="Дата">Дата: сегодня, вчера или позавчера (или указанная).</param>
/// <param name="Текст">Текст покупки — это всё остальное в сообщении.</param>
/// <param name="Откуда">Откуда взяли деньги (счёт/карта/наличные) — только для переводов.</param>
/// <param name="Куда">Куда положили деньги (счёт/карта/наличные) — только для переводов.</param>
public sealed record ПонятоеСообщение(ВидЗаписиБота Вид, long Сумма, DateOnly Дата, string Текст, string? Откуда = null, string? Куда = null);

/// <summary>Понимает сообщения: сумма, и «ушло / пришло / перевод», и «с карты на карту», и даты «позавчера» и «05.04».</summary>
public static class РазборСообщения
{
    private static readonly System.Globalization.CultureInfo Русская = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>Как писать боту: «кофе 250», «+85000 зарплата», «вчера такси 430», «перевод 5000 карта наличные».</summary>
    public const string КакПисать = "Напишите, например: «кофе 250», «+85000 зарплата», «вчера такси 430» или «перевод 5000 карта наличные».";

    /// <summary>Разобрать сообщение о покупке. <paramref name="почемуНет"/>, если сообщение не поняли, — почему, по-русски.</summary>
    /// <param name="знаков">Знаков после запятой в валюте счёта (0 — рубли, 2 — доллары): сумма — в её самых маленьких долях.</param>
    public static ПонятоеСообщение? Разобрать(string сообщение, DateOnly сегодня, int знаков, out string? почемуНет)
    {
        почемуНет = null;
        // Unusual space and dash characters become plain ones, quotes become spaces and whitespace
        // runs collapse, so a split on a single space gives clean words and «−250» reads as a
        // minus sign.
        var текст = Regex.Replace(Regex.Replace((сообщение ?? string.Empty)
            .Replace(' ', ' ').Replace(' ', ' ').Replace('−', '-').Replace('–', '-'), "[«»“”„\"]", " "), @"\s+", " ").Trim();
        if (текст.Length == 0)
        {
            почемуНет = "Сообщение пустое. " + КакПисать; return null;
        }

        var слова = текст.Split(' ').Select(с => с.TrimEnd(',', ';', ':', '!', '?')).Where(с => с.Length > 0).ToList();
        if (слова.Count == 0)
        {
            почемуНет = "Не нашёл сумму. " + КакПисать; return null;
        }

        // Вид — / + / «доход» / «расход» / «перевод» впереди.
        var вид = ВидЗаписиБота.Расход;
        var первое = слова[0].ToLower(Русская);
        if (первое == "перевод" || первое == "перевёл" || первое == "перевел" || первое == "перевела" || первое == "перевёла")
        {
            вид = ВидЗаписиБота.Перевод; слова.RemoveAt(0);
        }
        else if (первое == "доход" || первое == "приход" || первое == "+")
        {
            вид = ВидЗаписиБота.Доход; слова.RemoveAt(0);
        }
        else if (первое == "расход" || первое == "-")
            слова.RemoveAt(0);

        // Дата в начале или в конце: «вчера такси 430», «позавчера 120 кофе», «кофе 120 05.04», «перевод 5000 карта наличные 05.04».
        var дата = сегодня;
        // A word counts as a date only if it is «сегодня/вчера/позавчера» or another word is still
        // a number. In «кофе 05.04» the «05.04» stays and becomes the amount.
        if (слова.Count > 0 && Дата(слова[0], сегодня) is { } датавНачале && (ЭтоСловоДаты(слова[0]) || HasOtherWordMatch(0)))
        {
            дата = датавНачале;
            слова.RemoveAt(0);
        }
        else if (слова.Count > 1 && Дата(слова[^1], сегодня) is { } датавКонце && (ЭтоСловоДаты(слова[^1]) || HasOtherWordMatch(слова.Count - 1)))
        {
            дата = датавКонце; слова.RemoveAt(слова.Count - 1);
        }

        // Все числа в сообщении; тысячи, записанные через пробел («1 450 р»), — одно число.
        var суммы = new List<(int Сл, int КудаСл, long Сколько, bool Приход, bool Ушло)>();
        for (var и = 0; и < слова.Count; и++)
        {
            if (Число(слова[и], знаков) is not { } число)
                continue;
            var (неё, знак, мин, тыс) = число;

            long кусок = неё;
            bool приход = знак, мим = мин;
            var последнее = и;
            // Only a bare 1–3 digit word can start a spaced number. Each following word must be
            // exactly three digits, optionally with kopecks and a ruble mark. «1 450 р» is glued
            // into «1450р»; «2к 450» is not joined.
            if (!тыс && Regex.IsMatch(слова[и], @"^[+-]?\d{1,3}$"))
            {
                var гроша = слова[и];
                while (последнее + 1 < слова.Count && Regex.IsMatch(слова[последнее + 1], @"^\d{3}([.,]\d{1,2})?(р|руб|₽)?\.?$", RegexOptions.IgnoreCase))
                    гроша += слова[++последнее];
                if (последнее > и && Число(гроша, знаков) is { } большая)
                {
                    кусок = большая.Сумма; приход = большая.Приход; мим = большая.Вычет;
                }
            }
            суммы.Add((и, последнее, кусок, приход, мим));
            // This skips the words already glued in, and the loop's increment moves past them.
            и = последнее;
        }

        if (суммы.Count == 0)
        {
            почемуНет = "Не нашёл сумму. " + КакПисать; return null;
        }

        // Самая большая сумма в сообщении — сумма покупки.
        var сумма = суммы.OrderByDescending(ч => ч.Сколько).First();
        if (сумма.Сколько <= 0)
        {
            почемуНет = "Сумма — больше нуля. " + КакПисать; return null;
        }

        // A leading «+» makes an expense into income, but a transfer or explicit «доход» is kept
        // as it is.
        if (сумма.Приход && вид == ВидЗаписиБота.Расход)
            вид = ВидЗаписиБота.Доход; // «+85000 зарплата» — пришло, а не ушло; перевод остаётся переводом

        var конец = сумма.КудаСл;
        // A currency word right after the amount («250 руб») is removed together with it.
        if (конец + 1 < слова.Count && Regex.IsMatch(слова[конец + 1], @"^(р|руб|рублей|рубля|₽)\.?$", RegexOptions.IgnoreCase))
            конец++;
        слова.RemoveRange(сумма.Сл, конец - сумма.Сл + 1);

        // Перевод: «перевод 5000 карта наличные» — откуда и куда (предлоги «с/со/на/в/во/из» — не считаются).
        string? откуда = null, куда = null;
        if (вид == ВидЗаписиБота.Перевод)
        {
            // Prepositions are dropped, and the first two remaining words are the source and
            // target. «перевод 5000 с карты на наличные» gives «карты» and «наличные», and any
            // further words become the description.
            var реквизиты = слова.Where(с => с.ToLower(Русская) is not ("с" or "со" or "на" or "в" or "во" or "из")).ToList();
            откуда = реквизиты.ElementAtOrDefault(0);
            куда = реквизиты.ElementAtOrDefault(1);
            слова = реквизиты.Skip(2).ToList();
        }

        var описание = string.Join(' ', слова).Trim(' ', ',', '.', ';', ':', '-');
        return new ПонятоеСообщение(вид, сумма.Сколько, дата, описание, откуда, куда);

        // Есть ли в сообщении, кроме слова под номером безСлова, другое число.
        bool HasOtherWordMatch(int безСлова) =>
            слова.Where((_, i) => i != безСлова).Any(с => Число(с, знаков) is not null);
    }

    /// <summary>Число из одного слова: «250», «250.50», «1450р», «2к» (тысячи), со знаком впереди или без — Приход со знаком «+», Вычет со знаком «-», Тыс — «2к».</summary>
    private static (long Сумма, bool Приход, bool Вычет, bool Тыс)? Число(string слово, int знаков)
    {
        var m = Regex.Match(слово, @"^(?<знак>[+-])?(?<ч>\d+(?:[.,]\d{1,2})?)(?<к>к|тыс\.?)?(?:р|руб|₽)?\.?$", RegexOptions.IgnoreCase);
        if (!m.Success || !Деньги.Разобрать(m.Groups["ч"].Value.Replace('.', ','), знаков, out var сумма))
            return null;
        var тыс = m.Groups["к"].Success;
        // The multiplier applies to smallest units. With 2 decimals, «2к» gives 200 × 1000 =
        // 200000, which is 2000.00.
        if (тыс)
            сумма *= 1000;
        return (сумма, m.Groups["знак"].Value == "+", m.Groups["знак"].Value == "-", тыс);
    }

    private static bool ЭтоСловоДаты(string слово)
    {
        var с = слово.ToLower(Русская).TrimEnd(',', '.');
        return с is "сегодня" or "вчера" or "позавчера";
    }

    /// <summary>Дата из одного слова: «сегодня», «вчера», «позавчера», «05.04», «05.04.2025» (год по умолчанию — текущий, а если дата ещё не наступила — то предыдущий).</summary>
    private static DateOnly? Дата(string слово, DateOnly сегодня)
    {
        var с = слово.ToLower(Русская).TrimEnd(',', '.');
        if (с == "сегодня") return сегодня;
        if (с == "вчера") return сегодня.AddDays(-1);
        if (с == "позавчера") return сегодня.AddDays(-2);

        if (Regex.Match(слово, @"^(?<д>\d{1,2})[./](?<м>\d{1,2})(?:[./](?<г>\d{2}|\d{4}))?\.?$") is not { Success: true } м)
            return null;
        var д = int.Parse(м.Groups["д"].Value);
        var мес = int.Parse(м.Groups["м"].Value);
        var год = м.Groups["г"].Success ? int.Parse(м.Groups["г"].Value) : сегодня.Year;
        // A two-digit year is read in the 2000s, so «05.04.25» falls in 2025.
        if (год < 100) год += 2000;
        // The day is checked against the month length first, because the DateOnly constructor
        // throws for «31.04» or «29.02» in a non-leap year.
        if (мес is < 1 or > 12 || д < 1 || д > DateTime.DaysInMonth(год, мес))
            return null;
        var результат = new DateOnly(год, мес, д);
        // «05.04» в марте — это прошлый апрель, а не будущий.
        if (!м.Groups["г"].Success && результат > сегодня)
            результат = результат.AddYears(-1);
        return результат;
    }
}
