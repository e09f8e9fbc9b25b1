/*
 * Turns a report step of months, quarters or years into calendar periods and Russian labels.
 * Месяцев gives the period length, НачалоПериода rounds a day down to its period's first day, and
 * КонецПериода builds on that start. The label methods share the ru-RU culture and the Roman
 * numeral table.
 */
using System.Globalization;

namespace CybeRio.Core;

/// <summary>
/// Месяцы отчётного периода: месяц — по одному, квартал — тройками с января, год — двенадцатками.
/// </summary>
public static class ПериодыШага
{
    public static int Месяцев(this ШагОтчёта шаг) => шаг switch
    {
        ШагОтчёта.Кварталы => 3,
        ШагОтчёта.Годы => 12,
        _ => 1,
    };

    public static DateOnly НачалоПериода(this ШагОтчёта шаг, DateOnly день)
    {
        int ш = шаг.Месяцев();
        // Integer division floors the month to its period. For example, a quarter with May gives
        // (5-1)/3*3+1 = 4, so the period starts on April 1.
        return new(день.Year, (день.Month - 1) / ш * ш + 1, 1);
    }

    public static DateOnly КонецПериода(this ШагОтчёта шаг, DateOnly день)
    {
        var с = шаг.НачалоПериода(день);
        // In the last representable year, stepping past December cannot be added, so the end is
        // clamped to December 31. Otherwise, for example, a quarter starting April 1 gives July 1
        // minus one day, which is June 30.
        return с.Year == DateOnly.MaxValue.Year && с.Month + шаг.Месяцев() > 12
            ? new(с.Year, 12, 31)
            : с.AddMonths(шаг.Месяцев()).AddDays(-1);
    }

    /// <summary>Квартал дня, 1–4.</summary>
    public static int Квартал(DateOnly день) => (день.Month - 1) / 3 + 1;

    /// <summary>«Июнь 2026», «II кв. 2026», «2026».</summary>
    public static string Подпись(this ШагОтчёта шаг, DateOnly день) => шаг switch
    {
        ШагОтчёта.Кварталы => Римские[Квартал(день) - 1] + " кв. " + день.Year.ToString(Русская),
        ШагОтчёта.Годы => день.Year.ToString(Русская),
        _ => Заглавная(день.ToString("MMMM yyyy", Русская)),
    };

    /// <summary>«Июн», «II кв.», «2026» — в ряд над столбцами, где «Июнь 2026» уже тесно.</summary>
    public static string Коротко(this ШагОтчёта шаг, DateOnly день) => шаг switch
    {
        ШагОтчёта.Кварталы => Римские[Квартал(день) - 1] + " кв.",
        ШагОтчёта.Годы => день.Year.ToString(Русская),
        _ => день.ToString("MMM", Русская).TrimEnd('.'),
    };

    /// <summary>«за месяц/квартал/год»: предлог ставит тот, кто говорит.</summary>
    public static string Чего(this ШагОтчёта шаг) => шаг switch
    {
        ШагОтчёта.Кварталы => "квартал",
        ШагОтчёта.Годы => "год",
        _ => "месяц",
    };

    /// <summary>«по 1 году», «по 3 месяцам»: слово согласуется с числом шагов.</summary>
    public static string ПоСкольким(this ШагОтчёта шаг, int н)
    {
        // 1, 21 and 101 take the singular form, while 11 and 111 do not.
        bool един = н % 10 == 1 && н % 100 != 11;
        string слово = шаг switch
        {
            ШагОтчёта.Кварталы => един ? "кварталу" : "кварталам",
            ШагОтчёта.Годы => един ? "году" : "годам",
            _ => един ? "месяцу" : "месяцам",
        };
        return $"по {н} {слово}";
    }

    /// <summary>
    /// Empty text is returned unchanged, and only the first character is uppercased.
    /// </summary>
    static string Заглавная(string текст) => текст.Length == 0 ? текст : char.ToUpper(текст[0], Русская) + текст[1..];

    static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");
    /// <summary>
    /// Indexed by quarter minus one, so entries 0–3 cover quarters 1–4.
    /// </summary>
    static readonly string[] Римские = { "I", "II", "III", "IV" };
}
