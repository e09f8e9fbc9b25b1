/*
 * Builds the numbers for the user's own home-page widgets and stores the list of widgets as JSON
 * in one settings row. Прочитать and Записать load and save that list under Ключ. Посчитать is the
 * entry point for one widget: it gets the period bounds from Границы, sums the income or expense
 * of number А (optionally limited by article) through Сумма, and adds a comparison with the
 * neighbouring period, a 12-month sparkline and a ring fraction. Every calculation queries the
 * passed КонтекстБазы directly and keeps no state between calls.
 */
using System.Text.Json;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Свои вынесенные на главную страницу виджеты.</summary>
public static class СвоиВиджеты
{
    /// <summary>В какой параметр пишется их список.</summary>
    public const string Ключ = "главная.виджеты";

    /// <summary>Читает список виджетов из настроек; если его нет или он не читается —
    /// пустой список.</summary>
    public static List<ОписаниеВиджета> Прочитать(КонтекстБазы база)
    {
        // AsNoTracking is enough here because the row is only read; Записать runs its own tracked
        // query when it needs to change the row.
        string? значение = база.Настройки.AsNoTracking()
            .FirstOrDefault(н => н.Ключ == Ключ)?.Значение;
        // A missing row, an empty value and a value of only whitespace all give an empty list, the
        // same as a saved empty list.
        if (string.IsNullOrWhiteSpace(значение))
            return [];
        // Broken or incompatible JSON is swallowed and also gives an empty list, so a bad setting
        // cannot stop the home page from loading.
        try
        {
            return JsonSerializer.Deserialize<List<ОписаниеВиджета>>(значение) ?? [];
        }
        catch
        {
            return [];
        }
    }

    /// <summary>Записывает виджетов в базу.</summary>
    public static void Записать(КонтекстБазы база, List<ОписаниеВиджета> виджеты)
    {
        // An empty list is not stored as "[]": the row is deleted, and Прочитать treats the
        // missing row as an empty list.
        string? текст = виджеты.Count == 0 ? null : JsonSerializer.Serialize(виджеты);
        // A tracked query, so assigning Значение below is picked up by SaveChanges.
        var настройка = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (текст is null)
        {
            if (настройка is not null)
                база.Настройки.Remove(настройка);
        }
        else if (настройка is null)
            база.Настройки.Add(new Настройка { Ключ = Ключ, Значение = текст });
        else
            настройка.Значение = текст;
        // SaveChanges also commits any other changes already pending in the same context.
        база.SaveChanges();
    }

    /// <summary>Границы периода виджета.</summary>
    public static (DateOnly с, DateOnly по) Границы(ПериодВиджета период, DateOnly сегодня) =>
        период switch
        {
            ПериодВиджета.ПрошлыйМесяц =>
                (new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-1),
                    new DateOnly(сегодня.Year, сегодня.Month, 1).AddDays(-1)),
            ПериодВиджета.ЭтотГод => (new DateOnly(сегодня.Year, 1, 1), сегодня),
            ПериодВиджета.Последние12Месяцев => (сегодня.AddYears(-1).AddDays(1), сегодня),
            _ => (new DateOnly(сегодня.Year, сегодня.Month, 1), сегодня),
        };

    /// <summary>Сколько число набрало за период — без курсовой службы.</summary>
    public static long Сумма(КонтекстБазы база, ОписаниеЧисла число, DateOnly с, DateOnly по)
    {
        // ПоДням gives null when the chosen article no longer exists, and the widget then shows 0.
        var дни = ПоДням(база, число, с, по);
        if (дни is null)
            return 0;
        return Из(дни, число, с, по);
    }

    private static ДоходРасходПоДням? ПоДням(
        КонтекстБазы база, ОписаниеЧисла число, DateOnly с, DateOnly по)
    {
        var подсчёт = new ПодсчётДоходаРасхода(база);
        // With no article id, the total is taken over all money (Деньгами); otherwise it is
        // limited to the set of article ids built below.
        if (число.СтатьяИд is not { } статьяИд)
            return подсчёт.Деньгами(с, по);
        string? путь = база.Статьи.AsNoTracking()
            .FirstOrDefault(x => x.Ид == статьяИд)?.Путь;
        if (путь is null) return null;
        // All article ids and paths are loaded first. The ToList makes the Путь.ВходитВ filter run
        // in memory, and it keeps every article whose path matches the chosen article's path.
        var ветвь = база.Статьи.AsNoTracking()
            .Select(x => new { x.Ид, x.Путь })
            .ToList()
            .Where(x => Путь.ВходитВ(x.Путь, путь))
            .Select(x => x.Ид)
            .ToHashSet();
        return подсчёт.ПоСтатьям(с, по, ветвь);
    }

    /// <summary>
    /// Chooses the income or the expense total of the daily data for the range, depending on the
    /// number's Вид.
    /// </summary>
    private static long Из(
        ДоходРасходПоДням дни, ОписаниеЧисла число, DateOnly с, DateOnly по) =>
        число.Вид == ТипСтатьи.Доход ? дни.Доход(с, по) : дни.Расход(с, по);

    /// <summary>Соседний период того же вида: месяц к месяцу, год к году, а «Последние
    /// 12 месяцев» — к прошлым 12-ти, без зазора и нахлёста.</summary>
    public static (DateOnly с, DateOnly по) ГраницыСравнения(
        ПериодВиджета период, DateOnly сегодня)
    {
        // ЭтотМесяц maps to the same days of the previous month, and AddMonths clamps the end date
        // to shorter months. ПрошлыйМесяц maps to the whole month before it. The last 12 months
        // start one day after today minus a year, so the year shift ends the comparison on the day
        // before the current range starts.
        var (с, по) = Границы(период, сегодня);
        return период switch
        {
            ПериодВиджета.ЭтотМесяц => (с.AddMonths(-1), по.AddMonths(-1)),
            ПериодВиджета.ПрошлыйМесяц => (с.AddMonths(-1), с.AddDays(-1)),
            _ => (с.AddYears(-1), по.AddYears(-1)),
        };
    }

    /// <summary>На сколько число отличается от того же периода прошлого периода.
    /// Третье — знак беспокойства.</summary>
    private static (string изменение, bool видно, bool тревога) Дельта(
        КонтекстБазы база, ОписаниеВиджета в, DateOnly сегодня)
    {
        var (с, по) = Границы(в.Период, сегодня);
        var (пСтарта, пКона) = ГраницыСравнения(в.Период, сегодня);
        long текущее = Сумма(база, в.А, с, по);
        long прошлое = Сумма(база, в.А, пСтарта, пКона);
        // With nothing to compare against, the delta is hidden, because a percentage of zero
        // cannot be taken.
        if (прошлое == 0)
            return (string.Empty, false, false);
        // Example: current 1100 and previous 1000 give 0.1, shown as "↗ 10% больше". A change
        // under half a percent is shown as "about the same".
        double процент = (текущее - прошлое) / (double)прошлое;
        if (Math.Abs(процент) < 0.005)
            return ("≈ как " + ПодписьПрошлого(в.Период), false, false);
        string стрелка = процент > 0 ? "↗" : "↘";
        string текст =
            $"{стрелка} {Math.Abs(процент):P0} {(процент > 0 ? "больше" : "меньше")}, чем {ПодписьПрошлого(в.Период)}"
            .Replace(" %", "%");
        // A change is treated as alarming when expense grows or income falls.
        bool тревога = процент > 0 && в.А.Вид == ТипСтатьи.Расход
            || процент < 0 && в.А.Вид == ТипСтатьи.Доход;
        return (текст, !тревога, тревога);
    }

    /// <summary>
    /// Fixed Russian culture, so the percentage in Значение is formatted the same way on any system
    /// locale.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Русская =
        System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    private static string ПодписьПрошлого(ПериодВиджета период) => период switch
    {
        ПериодВиджета.ПрошлыйМесяц => "месяцем раньше",
        ПериодВиджета.ЭтотГод => "тогда же в прошлом году",
        ПериодВиджета.Последние12Месяцев => "в прошлые 12 месяцев",
        _ => "тогда же в прошлом месяце",
    };

    /// <summary>Число помесячно за последние 12 месяцев до сегодня: конец месяца
    /// и сумма за него.</summary>
    private static List<(DateOnly конец, long сумма)> ИскраПоМесяцам(
        КонтекстБазы база, ОписаниеЧисла число, DateOnly сегодня)
    {
        var список = new List<(DateOnly, long)>();
        // The start is the first day of the month eleven months back, so the window covers twelve
        // calendar months including the current one.
        DateOnly старт = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-11);
        // The daily data for the whole window is fetched once, and each month is then cut out of
        // it in the loop.
        var дни = ПоДням(база, число, старт, сегодня);
        for (int i = 0; i < 12; i++)
        {
            DateOnly конец = старт.AddMonths(1).AddDays(-1);
            // The last month ends today rather than at month end.
            if (конец > сегодня) конец = сегодня;
            // If the article is missing, every point is 0, but the sparkline still has twelve
            // entries.
            long сумма = дни is null ? 0 : Из(дни, число, старт, конец);
            список.Add((конец, сумма));
            старт = старт.AddMonths(1);
        }
        return список;
    }

    private static string ИмяРодительное(КонтекстБазы база, ОписаниеЧисла число)
    {
        string слово = число.Вид == ТипСтатьи.Доход ? "доходов" : "расходов";
        if (число.СтатьяИд is { } ид
            && база.Статьи.AsNoTracking().FirstOrDefault(x => x.Ид == ид) is { } статья)
            return слово + " «" + статья.Название + "»";
        return слово;
    }

    private static string ИмяЧисла(КонтекстБазы база, ОписаниеЧисла число)
    {
        string слово = число.Вид == ТипСтатьи.Доход ? "Доходы" : "Расходы";
        if (число.СтатьяИд is { } ид
            && база.Статьи.AsNoTracking().FirstOrDefault(x => x.Ид == ид) is { } статья)
            return слово + " «" + статья.Название + "»";
        return слово;
    }

    /// <summary>Подпись периода.</summary>
    public static string Подпись(ПериодВиджета период) => период switch
    {
        ПериодВиджета.ПрошлыйМесяц => "прошлый месяц",
        ПериодВиджета.ЭтотГод => "этот год",
        ПериодВиджета.Последние12Месяцев => "последние 12 месяцев",
        _ => "этот месяц",
    };

    /// <summary>Число, что виджет показывает и сравнивает, — о деньгах, с процентом
    /// или без. Посчитанное и сравнение.</summary>
    public static ИтогВиджета Посчитать(
        КонтекстБазы база, ОписаниеВиджета в, DateOnly сегодня, int знаков, string символ)
    {
        var (число, подпись, тревога) = Значение(база, в, сегодня, знаков, символ);
        var (дельта, дельтаВидно, дельтаТревога) = в.Сравнение
            ? Дельта(база, в, сегодня)
            : (string.Empty, false, false);
        var искра = в.Искра || в.Вид == ВидПлитки.График
            ? ИскраПоМесяцам(база, в.А, сегодня)
            : [];
        return new ИтогВиджета(
            число, подпись, тревога, дельта, дельтаВидно, дельтаТревога, искра,
            ДоляКольца(база, в, сегодня));
    }

    /// <summary>Доля кольца — от 0 до 1: первое число ко второму или к цели
    /// от его доли.</summary>
    private static double ДоляКольца(
        КонтекстБазы база, ОписаниеВиджета в, DateOnly сегодня)
    {
        // Only ring tiles get a fraction, and every other kind gets 0.
        if (в.Вид != ВидПлитки.Кольцо) return 0;
        var (с, по) = Границы(в.Период, сегодня);
        long число = Сумма(база, в.А, с, по);
        long целое = Сумма(база, в.Б, с, по);
        // Example: Б = 50000 and Доля = 20 give a target of 10000. With А = 4000 the ring shows
        // 0.4. The value is clamped to 0..1, and it is 0 when the denominator is not positive.
        if (в.Показ == ПоказВиджета.ОсталосьОтДоли)
            целое = (long)Math.Round(целое * (decimal)в.Доля / 100m);
        return целое > 0 ? Math.Clamp(число / (double)целое, 0, 1) : 0;
    }

    private static (string, string, bool) Значение(
        КонтекстБазы база, ОписаниеВиджета в, DateOnly сегодня, int знаков, string символ)
    {
        var (с, по) = Границы(в.Период, сегодня);
        long число = Сумма(база, в.А, с, по);
        string имя = ИмяЧисла(база, в.А);
        switch (в.Показ)
        {
            case ПоказВиджета.ПроцентОтВторого:
                long второе = Сумма(база, в.Б, с, по);
                // A zero second number shows a dash and a sentence that starts with the genitive
                // name, with its first letter made capital.
                if (второе == 0)
                {
                    string ёмко = ИмяРодительное(база, в.Б);
                    return ("—", ёмко.ToUpperInvariant()[..1] + ёмко[1..] + " за "
                        + Подпись(в.Период) + " пока нет — сравнивать не с чем.", false);
                }
                double процент = число / (double)второе;
                return (процент.ToString("P0", Русская).Replace(" %", "%"),
                    $"{имя} {Деньги.Показать(число, знаков, true)} из {ИмяРодительное(база, в.Б)}"
                    + $" {Деньги.Показать(второе, знаков, true)} за {Подпись(в.Период)}",
                    процент > 1);
            case ПоказВиджета.ОсталосьОтДоли:
                // The target is the given percentage of the second number, rounded to a whole
                // amount, and a negative remainder means the target is overspent.
                long цель = (long)Math.Round(
                    Сумма(база, в.Б, с, по) * (decimal)в.Доля / 100m);
                long остаток = цель - число;
                return (Деньги.Показать(остаток, знаков, true) + " " + символ,
                    $"{имя}: {Деньги.Показать(число, знаков, true)} из цели"
                    + $" {Деньги.Показать(цель, знаков, true)} — {в.Доля}%"
                    + $" от {ИмяРодительное(база, в.Б)} за {Подпись(в.Период)}",
                    остаток < 0);
            default:
                return (Деньги.Показать(число, знаков, true) + " " + символ,
                    имя + " за " + Подпись(в.Период), false);
        }
    }
}
