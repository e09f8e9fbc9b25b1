/*
 * Holds what-if entries in the database (one-off or monthly incomes and expenses, loans, and
 * percentage shifts of spending or income) and works out their effect on a year. Проверить gates
 * both Записать and Посчитать, so an entry that fails it is neither saved nor counted.
 * ПлатёжКредита gives the rounded monthly loan payment, and График builds the loan schedule from
 * it. Посчитать uses no database: from the year's months, the entries and today's date it fills
 * per-month arrays, then running cash balances with and without the entries.
 */
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Примерки — каждая примерка даётся ровно одним видом: <see cref="ВидПримерки"/>.
/// То, что человек себе придумал в своё удовольствие, в его картину жизни не входит — только подсвечивает.
/// </summary>
public sealed class СлужбаПримерки(КонтекстБазы база)
{
    /// <summary>Название длиннее — не записываем.</summary>
    public const int НазваниеНеДлиннее = 200;

    /// <summary>Все примерки, по дате создания — старые выше.</summary>
    public IReadOnlyList<Примерка> Список() =>
        [.. база.Примерки.AsNoTracking().OrderBy(п => п.СозданоUtc).ThenBy(п => п.Ид)];

    /// <summary>
    /// Что не так в примерке — словами для человека. <c>null</c> — всё годится.
    /// У разового расхода и дохода нужна сумма, у кредита — сумма, ставка и срок, у сдвига — процент.
    /// </summary>
    public static string? Проверить(Примерка п)
    {
        // Checks run in a fixed order and only the first failure is returned. The name is measured
        // after trimming, which matches what Записать stores.
        if (string.IsNullOrWhiteSpace(п.Название)) return "Назовите примерку: «Ремонт ванной», «Машина в кредит».";
        if (п.Название.Trim().Length > НазваниеНеДлиннее) return $"Название длиннее {НазваниеНеДлиннее} знаков — сократите.";

        // Rejects a number cast to the enum that names no kind; otherwise every kind-specific
        // check below would be skipped.
        if (!Enum.IsDefined(п.Вид)) return "Не понять, что примеряется.";
        // Shifts skip the amount check because Записать zeroes their amount.
        if ((п.Вид is ВидПримерки.ЕдиничныйРасход or ВидПримерки.ЕдиничныйДоход or ВидПримерки.Кредит) && п.Сумма <= 0)
            return п.Вид == ВидПримерки.Кредит ? "Сколько берёте в кредит — суммой больше нуля." : "Сумма — больше нуля.";

        if (п.Вид == ВидПримерки.Кредит)
        {
            // The negated range pattern also fails on null, so a loan without a rate or a term is
            // rejected rather than given a default.
            if (п.Ставка is not (>= 0 and <= 100)) return "Ставка — процентов годовых, от 0 до 100: «18», «0» — рассрочка.";
            if (п.Месяцев is not (>= 1 and <= 600)) return "Срок — месяцев, от 1 до 600: «60» — пять лет.";
        }
        if (п.Вид is ВидПримерки.СдвигТрат or ВидПримерки.СдвигДоходов)
        {
            // Zero is refused because the shift would change nothing. Null fails too. The range
            // allows a cut of up to 100 percent or a tenfold rise.
            if (п.Процент is not (not 0 and >= -100 and <= 1000))
                return п.Вид == ВидПримерки.СдвигТрат
                    ? "На сколько процентов изменятся траты: «+15», «−10»."
                    : "На сколько процентов изменятся доходы: «−20», «−100» — дохода не будет, «+10».";
        }

        // A null end date means no end and passes.
        if (п.По is { } по && по < п.С) return "«По» раньше «с» — поменяйте местами.";
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // Limits are taken from the local current date, so a saved entry can later fail and
        // Посчитать will skip it.
        if (п.С.Year < 1900 || п.С > сегодня.AddYears(50) || (п.По is { } end && end > сегодня.AddYears(50)))
            return "Дата — не раньше 1900 года и не дальше чем на 50 лет вперёд.";
        return null;
    }

    /// <summary>Новая примерка или правка — найдём по Ид. <c>null</c> — записали, иначе словами.</summary>
    public string? Записать(Примерка данные)
    {
        // Validation comes before the lookup, so an invalid edit leaves the stored row untouched.
        if (Проверить(данные) is { } плохо) return плохо;
        var п = база.Примерки.FirstOrDefault(х => х.Ид == данные.Ид);
        if (п is null)
        {
            // An unknown Ид creates a row with the caller's Ид, so one call serves both insert and
            // edit.
            п = new Примерка { Ид = данные.Ид };
            база.Примерки.Add(п);
        }
        п.Название = данные.Название.Trim();
        п.Вид = данные.Вид;
        п.Включена = данные.Включена;
        // Fields that do not fit the kind are reset here: shifts keep no amount, and only loans
        // keep a rate and a term.
        п.Сумма = данные.Вид is ВидПримерки.СдвигТрат or ВидПримерки.СдвигДоходов ? 0 : данные.Сумма;
        // Only one-off incomes and expenses may repeat monthly.
        п.Ежемесячно = данные.Вид is ВидПримерки.ЕдиничныйРасход or ВидПримерки.ЕдиничныйДоход && данные.Ежемесячно;
        п.С = данные.С;
        // An end date is kept only for monthly repeats and shifts. A one-off item happens once, on
        // its start date.
        п.По = п.Ежемесячно || данные.Вид is ВидПримерки.СдвигТрат or ВидПримерки.СдвигДоходов ? данные.По : null;
        п.Процент = данные.Вид is ВидПримерки.СдвигТрат or ВидПримерки.СдвигДоходов ? данные.Процент : null;
        п.Ставка = данные.Вид == ВидПримерки.Кредит ? данные.Ставка : null;
        п.Месяцев = данные.Вид == ВидПримерки.Кредит ? данные.Месяцев : null;
        // Entries that are not loans always carry the purchase flag.
        п.НаПокупку = данные.Вид != ВидПримерки.Кредит || данные.НаПокупку;
        п.ВещьОстаётся = данные.Вид == ВидПримерки.Кредит && данные.НаПокупку && данные.ВещьОстаётся;
        база.SaveChanges();
        return null;
    }

    public void Включить(Guid ид, bool включена)
    {
        var п = база.Примерки.FirstOrDefault(х => х.Ид == ид);
        // A missing Ид, or a state that is already set, returns without calling SaveChanges.
        if (п is null || п.Включена == включена) return;
        п.Включена = включена;
        база.SaveChanges();
    }

    public void Удалить(Guid ид)
    {
        var п = база.Примерки.FirstOrDefault(х => х.Ид == ид);
        if (п is null) return;
        база.Примерки.Remove(п);
        база.SaveChanges();
    }

    /// <summary>Ежемесячный платёж по кредиту: аннуитет по ставке годовых, округлено; без процентов — сумма на срок с округлением вверх.</summary>
    public static long ПлатёжКредита(long сумма, decimal ставкаГодовых, int месяцев)
    {
        // A non-positive amount or term gives a payment of zero, which avoids dividing by zero.
        if (сумма <= 0 || месяцев <= 0) return 0;
        // Ceiling division: 1000 over 3 months gives (1000+2)/3 = 334, so the payments cover the
        // whole amount.
        if (ставкаГодовых <= 0) return (сумма + месяцев - 1) / месяцев;
        double r = (double)ставкаГодовых / 1200;
        // Annuity S·r/(1−(1+r)^−n), rounded half away from zero. For 12000 at 12% over 12 months,
        // r = 0.01 and the payment is 120/0.112551 ≈ 1066.19, so 1066.
        return (long)Math.Round(сумма * r / (1 - Math.Pow(1 + r, -месяцев)), MidpointRounding.AwayFromZero);
    }

    /// <summary>График платежей по кредиту помесячно от даты выдачи: аннуитет с округлением, в последний месяц — остаток.</summary>
    public static IReadOnlyList<ПлатёжПримерки> График(Примерка кредит)
    {
        // Посчитать depends on this empty schedule when it reads the first payment.
        if (кредит.Вид != ВидПримерки.Кредит || кредит.Месяцев is not > 0 || кредит.Сумма <= 0)
            return [];
        int n = кредит.Месяцев!.Value;
        decimal ставка = кредит.Ставка ?? 0;
        long платёж = ПлатёжКредита(кредит.Сумма, ставка, n);
        decimal r = ставка / 1200;
        long долг = кредит.Сумма;
        var график = new List<ПлатёжПримерки>(n);
        for (var k = 1; k <= n && долг > 0; k++)
        {
            // In the same example, month 1 has interest of 120, principal of 1066−120 = 946, and
            // debt left of 11054.
            long пр = (long)Math.Round(долг * r, MidpointRounding.AwayFromZero);
            // The last month takes whatever debt remains, which absorbs rounding drift and leaves
            // the debt at zero.
            long осн = k == n ? долг : Math.Min(долг, платёж - пр);
            долг -= осн;
            // The first payment is dated one month after the issue date.
            график.Add(new ПлатёжПримерки(кредит.С.AddMonths(k), осн + пр, пр, долг));
        }
        return график;
    }

    /// <summary>
    /// Все примерки на один выбранный год: поправка в каждый месяц этого года и итог — что изменилось.
    /// Считает только включённые и верные примерки; уже прошедшие и те, что позже года, отмечаются в итоге.
    /// </summary>
    public static ПримеркаГода Посчитать(ГодЦеликом год, IEnumerable<Примерка> примерки, DateOnly сегодня)
    {
        var месяцы = год.Месяцы;
        int MonthCount = месяцы.Count;
        var доход = new long[MonthCount]; var расход = new long[MonthCount];
        var деньги = new long[MonthCount]; var долг = new long[MonthCount]; var капитал = new long[MonthCount];
        var итоги = new List<ИтогПримерки>();
        long вПолгода = 0;
        long[] платежиПоГоду = new long[MonthCount];
        if (MonthCount == 0)
            return new ПримеркаГода([], [], [], [], 0, [], []);

        var конец = месяцы[^1].Начало.AddMonths(1).AddDays(-1);
        // Disabled or invalid entries are skipped and get no итог.
        foreach (var п in примерки.Where(п => п.Включена && Проверить(п) is null))
        {
            long? расходДо = null, доходДо = null;
            bool учтена = false, прошла = false, позже = false;
            // Counts events that fall after the year; −1 marks an open-ended repeat.
            int нетУпал = 0;
            switch (п.Вид)
            {
                case ВидПримерки.ЕдиничныйРасход or ВидПримерки.ЕдиничныйДоход:
                {
                    bool этоРасход = п.Вид == ВидПримерки.ЕдиничныйРасход;
                    var по = п.Ежемесячно ? п.По ?? DateOnly.MaxValue : п.С;
                    bool впереди = false;
                    // Each date is computed from С rather than from the previous date, so the day
                    // of the month comes back after a short month. The 1201-step cap bounds
                    // open-ended repeats.
                    for (var k = 0; k <= 1200; k++)
                    {
                        var день = п.С.AddMonths(k);
                        if (день > по) break;
                        // Past dates are skipped without stopping the loop.
                        if (день < сегодня) continue;
                        впереди = true;
                        if (день > конец)
                        {
                            // For an open-ended repeat, the first date past the year sets −1 and
                            // ends the loop. A bounded repeat keeps counting until По.
                            нетУпал = п.Ежемесячно && п.По is null ? -1 : нетУпал + 1;
                            if (нетУпал < 0) break;
                            continue;
                        }
                        // A date in a past month gives null and adds nothing.
                        if (MonthIndexOf(день) is { } j)
                        {
                            if (этоРасход) { расход[j] += п.Сумма; деньги[j] -= п.Сумма; капитал[j] -= п.Сумма; }
                            else { доход[j] += п.Сумма; деньги[j] += п.Сумма; капитал[j] += п.Сумма; }
                            учтена = true;
                            if (!п.Ежемесячно) break;
                        }
                    }
                    // прошла means no date on or after today; позже means some dates lie ahead but
                    // none inside the year.
                    прошла = !впереди;
                    позже = впереди && !учтена;
                    break;
                }
                case ВидПримерки.Кредит:
                {
                    var график = График(п);
                    // The first payment and the total interest go into the итог.
                    расходДо = график.Count > 0 ? график[0].Платёж : 0;
                    доходДо = график.Sum(г => г.Проценты);
                    if (п.С < сегодня) { прошла = true; break; }
                    if (п.С > конец) { позже = true; нетУпал = график.Count; break; }
                    if (MonthIndexOf(п.С) is { } st)     // выдача в границах года: деньги на карту или на вещь
                    {
                        // A cash loan raises money. A purchase whose item does not stay lowers
                        // capital by the amount. If the item stays, neither changes.
                        if (!п.НаПокупку) деньги[st] += п.Сумма;
                        else if (!п.ВещьОстаётся) капитал[st] -= п.Сумма;
                        учтена = true;
                    }
                    // A payment lowers money by its full amount but capital only by its interest,
                    // because the principal also reduces the debt.
                    foreach (var ст in график)   // платежи за границей года — только счётом для итога
                        if (ст.Дата > конец) нетУпал++;
                        else if (MonthIndexOf(ст.Дата) is { } j) { расход[j] += ст.Платёж; деньги[j] -= ст.Платёж; платежиПоГоду[j] += ст.Платёж; капитал[j] -= ст.Проценты; }
                    // For each non-past month ending on or after the issue date, this adds the
                    // debt left after the last payment due by that month's end. If no payment is
                    // due yet, it adds the full amount.
                    for (int a = 0; a < MonthCount; a++)
                    {
                        var конецМесяца = месяцы[a].Начало.AddMonths(1).AddDays(-1);
                        if (месяцы[a].Вид == ВидМесяцаГода.Прошлый || конецМесяца < п.С) continue;
                        долг[a] += график.LastOrDefault(г => г.Дата <= конецМесяца)?.Долг ?? п.Сумма;
                    }
                    break;
                }
                case ВидПримерки.СдвигТрат or ВидПримерки.СдвигДоходов:
                {
                    bool трат = п.Вид == ВидПримерки.СдвигТрат;
                    var по = п.По ?? DateOnly.MaxValue;
                    if (по < сегодня) { прошла = true; break; }
                    for (int a = 0; a < MonthCount; a++)
                    {
                        var v = месяцы[a];
                        var конецМесяца = v.Начало.AddMonths(1).AddDays(-1);
                        if (v.Вид == ВидМесяцаГода.Прошлый || п.С > конецМесяца || по < v.Начало) continue;
                        // The base is the part of the month's planned flow still to come. For the
                        // current month the amounts already spent or received and the advance
                        // amount are removed; for later months the debt-related amount is removed.
                        long пул = трат
                            ? v.Вид == ВидМесяцаГода.Текущий ? v.Расход - v.РасходУже - v.ОтданоВпереди : v.Расход - v.ОтданоПоДолгам
                            : v.Вид == ВидМесяцаГода.Текущий ? v.Доход - v.ДоходУже - v.ВзятоВпереди : v.Доход - v.ВзятоВДолг;
                        // A negative base counts as zero. A base of 33333 at +15 gives 4999.95,
                        // which rounds to 5000.
                        long сдвиг = (long)Math.Round((decimal)(Math.Max(0, пул) * (п.Процент ?? 0)) / 100, MidpointRounding.AwayFromZero);
                        if (трат) { расход[a] += сдвиг; деньги[a] -= сдвиг; капитал[a] -= сдвиг; }
                        else { доход[a] += сдвиг; деньги[a] += сдвиг; капитал[a] += сдвиг; }
                        учтена = true;
                    }
                    // A shift running past the year sets −1 when it has no end date, and 1
                    // otherwise.
                    if (по > конец) нетУпал = п.По is null ? -1 : 1;
                    позже = !учтена && п.С > конец;
                    break;
                }
            }
            итоги.Add(new ИтогПримерки(п.Ид, учтена, прошла, нетУпал, позже, расходДо, доходДо));
        }

        var деньгиМесяца = new long?[MonthCount]; var деньгиГода = new long?[MonthCount]; var долгМесяца = new long?[MonthCount]; var доМесяца = new long?[MonthCount];
        // Both balances start from the same money. The second one also carries the entries' money
        // changes.
        long деньгиВместе = год.ДеньгиСейчас, деньгиРаздельно = год.ДеньгиСейчас;
        for (int a = 0; a < MonthCount; a++)
        {
            var v = месяцы[a];
            // Past months leave null in all four arrays.
            if (v.Вид == ВидМесяцаГода.Прошлый) continue;
            // Start 100000, a month's remaining net of 20000 and entry changes of −5000 give
            // balances of 120000 and 115000.
            деньгиВместе += v.Доход - v.ДоходУже - (v.Расход - v.РасходУже);
            деньгиРаздельно += v.Доход - v.ДоходУже - (v.Расход - v.РасходУже) + деньги[a];
            деньгиМесяца[a] = деньгиВместе;
            деньгиГода[a] = деньгиРаздельно;
            долгМесяца[a] = v.Осталось;
            // The month's Осталось is kept as it is and also adjusted by the entries' income minus
            // expense.
            доМесяца[a] = v.Осталось + доход[a] - расход[a];
        }
        var дни = Enumerable.Range(0, MonthCount).Select(CreateMonth).ToList();
        // The fifth value is the largest monthly total of loan payments within the year.
        return new ПримеркаГода(дни, итоги, деньгиМесяца, деньгиГода,
            платежиПоГоду.Length == 0 ? вПолгода : платежиПоГоду.Max(),
            долгМесяца, доМесяца);

        int? MonthIndexOf(DateOnly день)   // порядковый месяц внутри года; вне года или прошлый месяц — null
        {
            // Month offset from the first month: if the first month is March, a date in the next
            // January gives 12 + 1 − 3 = 10.
            int k = (день.Year - месяцы[0].Начало.Year) * 12 + день.Month - месяцы[0].Начало.Month;
            return k is >= 0 && k < MonthCount && месяцы[k].Вид != ВидМесяцаГода.Прошлый ? k : null;
        }

        МесяцПримерки CreateMonth(int i) => new(доход[i], расход[i], деньги[i], долг[i], капитал[i]);
    }
}
