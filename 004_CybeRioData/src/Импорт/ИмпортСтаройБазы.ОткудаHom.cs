/*
 * Helpers for moving an old program's database into the new one. Old amounts are converted between
 * currency units using the operation's own rate and the prices in СлужбаКурсов, then rounded to
 * minor units. Old unit codes and names are mapped to ISO codes, and the matching units are found
 * or created. Other helpers find tree roots, tidy text and transfer notes, and build a hash-based
 * source key. Conversion counts, warnings and skipped items are written into the shared
 * ОтчётИмпорта.
 */
using System.Collections.Immutable;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Импорт;

/// <summary>
/// Перенос базы прежней программы в новую.
/// </summary>
public static partial class ИмпортСтаройБазы
{
    /// <summary>
    /// Prefix that starts every key built by КлючИсточника.
    /// </summary>
    public const string ОткудаHom = "hom:";

    /// <summary>
    /// An unmapped old unit counts as the account's own unit, so the amount is returned as is.
    /// Otherwise the amount is multiplied by the operation's rate to get the base value, and then
    /// divided by the price of one account unit on that date. Example: 100 at rate 90 gives 9000,
    /// and with a price of 100 that becomes 90. The counter grows even when no price is found and
    /// the raw amount is returned.
    /// </summary>
    private static decimal Сумма(double величина, СтараяОперация о, Guid единицаСчёта,
        Dictionary<long, Guid> единицаПоСтарой, СлужбаКурсов курсы, DateOnly дата, ОтчётИмпорта отчёт)
    {
        if (единицаПоСтарой.GetValueOrDefault(о.ЕдиницаИд, единицаСчёта) == единицаСчёта)
            return (decimal)величина;

        // A rate of zero or below is treated as 1, so the amount passes through unscaled.
        decimal вБазовой = (decimal)величина * (о.Курс > 0d ? (decimal)о.Курс : 1m);
        ЕдиницаУчёта базовая = курсы.Базовая;
        decimal? цена = курсы.ЦенаЗаОдну(курсы.Единица(единицаСчёта), дата);
        отчёт.ПересчитаноПоКурсу++;
        if (единицаСчёта == базовая.Ид)
            return вБазовой;
        if (цена is decimal ц && ц > 0m)
            return вБазовой / ц;
        return (decimal)величина;
    }

    /// <summary>
    /// Converts through both units' prices: 50 with prices 90 and 100 gives 50 × 90 / 100 = 45. If
    /// either price is missing, or the target price is zero, the amount comes back unchanged, but
    /// it is still counted.
    /// </summary>
    private static decimal Перевести(decimal сумма, Guid из, Guid в, DateOnly дата, СлужбаКурсов курсы, ОтчётИмпорта отчёт)
    {
        if (из == в)
            return сумма;
        отчёт.ПересчитаноПоКурсу++;
        decimal? ценаИз = курсы.ЦенаЗаОдну(курсы.Единица(из), дата);
        decimal? ценаВ = курсы.ЦенаЗаОдну(курсы.Единица(в), дата);
        if (ценаИз is decimal цИз && ценаВ is decimal цВ && цВ > 0m)
            return сумма * цИз / цВ;
        return сумма;
    }

    /// <summary>
    /// Rounds halves away from zero: 12.345 with 2 places becomes 1234.5, then 1235, and −12.345
    /// becomes −1235.
    /// </summary>
    private static long ВМинорных(decimal сумма, int знаков) =>
        (long)Math.Round(сумма * Pow10(знаков), MidpointRounding.AwayFromZero);

    /// <summary>
    /// A zero or negative n yields 1.
    /// </summary>
    private static decimal Pow10(int n)
    {
        decimal результат = 1m;
        for (int i = 0; i < n; i++)
            результат *= 10m;
        return результат;
    }

    /// <summary>
    /// A catalog currency not yet in the database is added from the catalog. Any other code is cut
    /// down to letters and digits (or "ЕД" plus the old id), trimmed to 8 characters, and created
    /// as a currency with 2 decimals. The result is the new record's id, or null once the failure
    /// has been logged in Пропущено.
    /// </summary>
    private static Guid? ЗавестиЕдиницу(СлужбаЕдиниц единицы, КонтекстБазы база, СтараяЕдиница е, ОтчётИмпорта отчёт)
    {
        string код = КодISO(е.Код, е.Название);
        ИтогЗаписи итог;
        if (КаталогВалют.Найти(код) != null && !база.Единицы.Any(x => x.Код == код))
        {
            итог = единицы.ДобавитьИзКаталога(код);
        }
        else
        {
            string свой = new string(код.Where(char.IsLetterOrDigit).ToArray());
            if (свой.Length == 0)
                свой = "ЕД" + е.Ид.ToString();
            if (свой.Length > 8)
                свой = свой.Substring(0, 8);

            string к = свой;
            int номер = 2;
            // Codes are compared in upper case, and suffixes 2 to 99 are tried: "ABC" becomes
            // "ABC2", then "ABC3". After 99 the last candidate is used even if it is taken.
            while (база.Единицы.Any(x => x.Код == к.ToUpperInvariant()) && номер < 100)
            {
                к = свой + номер.ToString();
                номер++;
            }

            string название = е.Название.Length > 0 ? е.Название : е.Код;
            итог = единицы.Создать(к, название, е.Код, 2, ВидЕдиницы.Валюта);
            // The warning is raised only when a suffix was needed and an existing unit holds the
            // bare code; it tells the user how to merge the two.
            if (итог.Удалось && !к.Equals(свой, StringComparison.OrdinalIgnoreCase))
            {
                ЕдиницаУчёта? занятая = база.Единицы.AsNoTracking().FirstOrDefault(x => x.Код == свой.ToUpperInvariant());
                if (занятая != null)
                {
                    отчёт.Предупреждения.Add(
                        $"Валюта «{название}» заведена с кодом «{к.ToUpperInvariant()}»: код «{занятая.Код}» " +
                        $"уже у «{занятая.Название}». Если это одни и те же деньги — объедините их: «Справочники» → «Валюты и единицы» → " +
                        $"«{к.ToUpperInvariant()}» → «Объединить…».");
                }
            }
        }

        if (!итог.Удалось)
        {
            отчёт.Пропущено.Add("Единица «" + е.Код + "»: " + Текст(итог));
            return null;
        }
        return итог.Запись;
    }

    /// <summary>
    /// The code is trimmed, lower-cased and stripped of trailing dots; the name is lower-cased. The
    /// checks run in order, so rubles skip names containing "бел", and dollars skip other
    /// countries' dollars.
    /// </summary>
    internal static string КодISO(string код, string название)
    {
        string к = код.Trim().TrimEnd('.').ToLowerInvariant();
        string н = название.Trim().ToLowerInvariant();

        if (к is "руб" or "р" or "rur" or "rub" or "₽" or "руб." || н.StartsWith("рубл") && !н.Contains("бел"))
            return "RUB";

        bool чужойДоллар = н.Contains("австрал") || н.Contains("канад") || н.Contains("гонконг")
            || н.Contains("сингапур") || н.Contains("новозел") || н.Contains("тайван");
        if (к is "usd" or "дол" or "у.е" or "долл" or "у.е." or "уе" or "$" or "s" || н.StartsWith("доллар") && !чужойДоллар)
            return "USD";

        if (к is "eur" or "€" or "евро" || н.StartsWith("евро"))
            return "EUR";

        if (к is "uah" or "грн" or "гривн" or "₴" || н.StartsWith("гривн"))
            return "UAH";

        if (к is "kzt" or "тг" or "тенге" or "₸" || н.StartsWith("тенге"))
            return "KZT";

        if (к == "byr")
            return "BYR";
        if (к == "byn")
            return "BYN";

        if (к is "бел. руб" or "бел.руб" or "бр" || н.Contains("белорус"))
        {
            // A Belarusian name gives BYN unless it mentions denomination without "после", or
            // contains "стар". So "белорусский рубль (старый)" becomes BYR.
            if ((!н.Contains("деномин") || н.Contains("после")) && !н.Contains("стар"))
                return "BYN";
            return "BYR";
        }

        if (к is "gbp" or "£" || н.StartsWith("фунт"))
            return "GBP";

        if (к == "chf" || н.Contains("франк"))
            return "CHF";

        if (к is "jpy" or "¥" || н.Contains("иен"))
            return "JPY";

        if (к is "cny" or "юань" || н.Contains("юан"))
            return "CNY";

        // Any unrecognised three ASCII letters are taken as an ISO code; anything else is returned
        // as the trimmed original code in upper case.
        if (к.Length == 3 && к.All(char.IsAsciiLetter))
            return к.ToUpperInvariant();

        return код.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// A root is a node with no parent, or whose parent is not among the given ids; duplicate ids
    /// collapse in the set.
    /// </summary>
    private static HashSet<long> Корни(IEnumerable<(long Ид, long? РодительИд, bool Папка)> узлы)
    {
        var список = узлы.ToList();
        var иды = список.Select(у => у.Ид).ToHashSet();
        return список
            .Where(у => !у.РодительИд.HasValue || !иды.Contains(у.РодительИд.Value))
            .Select(у => у.Ид)
            .ToHashSet();
    }

    private static string Имя(string название, string запасное)
    {
        string имя = название.Trim();
        return имя.Length > 0 ? имя : запасное;
    }

    private static string? Почистить(string? текст) =>
        string.IsNullOrWhiteSpace(текст) ? null : текст.Trim();

    /// <summary>
    /// For each text, the part before " &gt;&gt;(" is kept; a text starting with "Перевод" or
    /// "Конвертация" and lacking that marker counts as empty. The first non-empty result wins, and
    /// blank gives null.
    /// </summary>
    private static string? ЗаметкаПеревода(string а, string б)
    {
        string Чел(string т)
        {
            int конец = т.IndexOf(" >>(", StringComparison.Ordinal);
            if (конец > 0)
                return т.Substring(0, конец).Trim();
            if (!т.StartsWith("Перевод", StringComparison.OrdinalIgnoreCase)
                && !т.StartsWith("Конвертация", StringComparison.OrdinalIgnoreCase))
                return т.Trim();
            return string.Empty;
        }

        string первая = Чел(а);
        string вторая = Чел(б);
        return Почистить(первая.Length > 0 ? первая : вторая);
    }

    /// <summary>
    /// Family name, first operation id and date (yyyyMMdd), and first account id are joined with
    /// '|' and hashed with SHA-256 over UTF-8. The first 8 hex digits are kept, giving
    /// "hom:xxxxxxxx:", and the same old base always yields the same key.
    /// </summary>
    public static string КлючИсточника(СтараяБаза старая)
    {
        СтараяОперация? перваяОперация = старая.Операции.OrderBy(о => о.Ид).FirstOrDefault();
        СтарыйСчёт? первыйСчёт = старая.Счета.OrderBy(с => с.Ид).FirstOrDefault();

        string семья = старая.Семья?.Название ?? string.Empty;
        string ид = перваяОперация?.Ид.ToString(CultureInfo.InvariantCulture) ?? "0";
        string дата = перваяОперация?.Дата?.ToString("yyyyMMdd") ?? "0";
        string счёт = первыйСчёт?.Ид.ToString(CultureInfo.InvariantCulture) ?? "0";

        string строка = string.Join('|', семья, ид, дата, счёт);
        byte[] хэш = SHA256.HashData(Encoding.UTF8.GetBytes(строка));
        return ОткудаHom + Convert.ToHexString(хэш).Substring(0, 8).ToLowerInvariant() + ":";
    }

    /// <summary>
    /// Five names give «a», «b», «c» и ещё 2.
    /// </summary>
    private static string Перечень(List<string> имена)
    {
        if (имена.Count > 3)
            return string.Join(", ", имена.Take(3).Select(и => "«" + и + "»")) + $" и ещё {имена.Count - 3}";
        return string.Join(", ", имена.Select(и => "«" + и + "»"));
    }

    private static string Текст(ИтогЗаписи итог) =>
        string.Join(" ", итог.Возражения.Select(в => в.Текст));

    /// <summary>
    /// Uses the same rate rule as Сумма, but in double.
    /// </summary>
    internal static double ScaleByRate(double величина, СтараяОперация о) =>
        величина * (о.Курс > 0d ? о.Курс : 1d);

    private readonly record struct СтараяВетка(long? Ид);
}
