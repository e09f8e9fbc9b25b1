/*
 * Builds a twelve-month deposit yield report. It covers interest per deposit and per month,
 * day-weighted average balances, annualised yield, rate averages, expected unconfirmed interest
 * and, when the base currency code is RUB, the yearly tax on interest. Посчитать runs the whole
 * pipeline and keeps its intermediate results in instance fields. Запиши reads those fields
 * (accounts, window, tax start, currency flag), so it must only be called after Посчитать has set
 * them. Interest is gathered in this order: accruals by deposit recurrence rules, confirmed income
 * on interest categories, then unconfirmed future income. Amounts are converted to the base
 * currency, summed per month and set against key rate and inflation figures from БольшойМир.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Доходность вкладов за двенадцать месяцев. Проценты — приходы по статьям процентов
/// и начисления по правилам вкладов. Средний остаток — из службы начислений.
/// Налог на проценты — за календарные годы.
/// Деньги — в минорных единицах счёта.
/// </summary>
public sealed partial class ДоходностьВкладов
{
    public const int ДнейВГоду = 365;

    private КонтекстБазы _база;
    /// <summary>
    /// Lower bound of the report window: the first day of the month eleven months before the
    /// reporting month.
    /// </summary>
    private DateOnly с = default!;
    /// <summary>
    /// Upper bound of the report window: the reporting date itself, so the last month is usually
    /// partial.
    /// </summary>
    private DateOnly по = default!;
    /// <summary>
    /// Eligible money accounts by Ид; Запиши ignores any amount whose account is not in this map.
    /// </summary>
    private Dictionary<Guid, Счёт> счета = default!;
    private СлужбаКурсов курсы = default!;
    private Guid? базовая;
    private bool рубли;
    /// <summary>
    /// Start of the tax period: 1 January of the year before по, so that both the previous and the
    /// current calendar year can be taxed.
    /// </summary>
    private DateOnly налогС;
    private Dictionary<int, decimal> процентыГода = [];      // год → проценты за год
    private Dictionary<int, decimal> процентыГодаВОкне = []; // год → проценты за год внутри окна
    /// <summary>
    /// Interest per account and per (year, month), in the account's minor units; it only holds
    /// dates inside с..по.
    /// </summary>
    private Dictionary<Guid, Dictionary<(int Год, int Месяц), long>> проценты = [];
    private List<Guid> идыПравил = [];
    /// <summary>
    /// The rule accrual query runs from от to до, which is 45 days wider than the tax period and
    /// the window at each end.
    /// </summary>
    private DateOnly от = default!;
    private DateOnly до = default!;
    private List<Guid> статьи = [];
    /// <summary>
    /// Unconfirmed future interest per account, in the account's minor units.
    /// </summary>
    private Dictionary<Guid, long> ожидается = [];

    public ДоходностьВкладов(КонтекстБазы база) => _база = база;

    public ДоходностьЗаГод Посчитать(DateOnly сегодня)
    {
        var месяц = new DateOnly(сегодня.Year, сегодня.Month, 1);
        // For example, on 2024-05-15 the window runs from 2023-06-01 to 2024-05-15.
        с = месяц.AddMonths(-11);                           // двенадцать месяцев, включая текущий
        по = сегодня;                                       // отчётная дата — за год «до сегодня»
        курсы = new СлужбаКурсов(_база);                      // суммы — к базовой валюте
        базовая = курсы.Базовая?.Ид;
        // Groups, off-total accounts, portfolios and non-money accounts are dropped in memory
        // after ToList.
        счета = _база.Счета.AsNoTracking().ToList()
                         .Where(х => !х.ЭтоГруппа && !х.ВнеИтогов
                                     && !х.Портфель
                                     && х.Вид is ВидСчёта.Деньги)
                         .ToDictionary(х => х.Ид);
        // Maps each recurrence rule that has a rate account to that account; the accruals it
        // generates count as that deposit's interest.
        var правила = _база.Повторения.AsNoTracking()         // начисления идут по правилу
            .Where(п => п.СтавкаСчётаИд != null)
            .Select(п => new { п.Ид, СчётИд = п.СтавкаСчётаИд!.Value })
            .ToList()
            .ToDictionary(п => п.Ид, п => п.СчётИд);
        идыПравил = правила.Keys.ToList();
        // The name test is a C# method, so it runs in memory after ToList; only income categories
        // qualify.
        var статьиПроцентов = _база.Статьи.AsNoTracking().Where(х => х.Тип == ТипСтатьи.Доход)
                        .Select(х => new { х.Ид, х.Название })
                        .ToList().Where(х => СтатьяПроцентовВклада(х.Название)).Select(х => х.Ид).ToHashSet();
        foreach (var счёт in счета.Values)                  // статьи начисления вкладов — тоже проценты
            if (счёт.СтатьяНачисленияИд is { } статья)
                статьиПроцентов.Add(статья);
        // проценты, приходящие на другой счёт, — тому вкладу, который один туда начисляет
        var назначения = счета.Values
            .Where(х => х.СчётНачисленияИд is { } с́тт && с́тт != х.Ид)
            .GroupBy(х => х.СчётНачисленияИд!.Value)
            .Where(г => г.Count() == 1)
            .ToDictionary(г => г.Key, г => г.First().Ид);
        // The receiving-account map built above keeps only targets fed by exactly one deposit, so
        // a payout account shared by several deposits stays credited to itself.
        налогС = new DateOnly(по.Year - 1, 1, 1);           // лимит — календарный год
        рубли = string.Equals(курсы.Базовая?.Код, "RUB", StringComparison.OrdinalIgnoreCase);
        // процентный доход налоговых резидентов за год — необлагаемый (ст. 214.2 НК)
        процентыГода = [];
        процентыГодаВОкне = [];
        // Each accrual is filed under its recurrence date (ДатаПовторения), while its posting date
        // can differ. The query therefore reaches 45 days past both ends, and Запиши checks each
        // date against its own range.
        от = налогС.AddDays(-45);
        до = по.AddDays(45);
        проценты = [];
        var начисленияПоПравилам = _база.Операции.AsNoTracking()
            .Join(_база.Разбиения.AsNoTracking(), о => о.Ид, р => р.ОперацияИд, (о, р) => new { о, р })
            .Where(h => h.о.Подтверждена && h.о.Вид == ВидОперации.Доход
                                         && h.о.ПовторениеИд != null
                                         && идыПравил.Contains(h.о.ПовторениеИд!.Value)
                                         && h.о.Дата >= от && h.о.Дата <= до)
            .Select(h => new { h.о.ПовторениеИд, h.о.Дата, h.о.ДатаПовторения, h.р.Сумма });
        // The rule's account gets the full absolute split sum; the month comes from the recurrence
        // date and the tax year from the posting date.
        foreach (var п in начисленияПоПравилам.ToList())               // начисления по правилам вкладов
            Запиши(правила[п.ПовторениеИд!.Value],
                   п.ДатаПовторения ?? п.Дата, Math.Abs(п.Сумма), п.Дата);
        статьи = статьиПроцентов.ToList();
        // Operations generated by deposit rules are excluded here because the loop above already
        // counted them.
        var приходыОпераций = _база.Операции.AsNoTracking()
            .Join(_база.Разбиения.AsNoTracking(), о => о.Ид, р => р.ОперацияИд,
                  (о, р) => new { о, р })
            .Where(h => h.о.Подтверждена && h.о.Вид == ВидОперации.Доход
                                         && статьи.Contains(h.р.СтатьяИд)
                                         && (h.о.ПовторениеИд == null
                                             || !идыПравил.Contains(h.о.ПовторениеИд!.Value))
                                         && h.о.Дата >= налогС && h.о.Дата <= по)
            .Select(h => new { h.о.Ид, h.о.Дата, h.р.Сумма })
            .ToList();
        // Only operations with a positive movement have a target; the others are skipped below.
        var приходы = ПриходыОпераций(приходыОпераций.Select(п => п.Ид).Distinct().ToList());
        foreach (var о in приходыОпераций)
            if (приходы.TryGetValue(о.Ид, out var куда))
                foreach (var (счётИд, сумма) in Поделить(Math.Abs(о.Сумма), куда))
                {
                    // A payout account that receives interest for exactly one deposit passes the
                    // amount to that deposit, unless it has a rate of its own and so counts as a
                    // deposit itself.
                    var идСчёта = назначения.TryGetValue(счётИд, out var л)
                                  && !ЕстьСтавка(счета.GetValueOrDefault(счётИд)) ? л : счётИд;
                    Запиши(идСчёта, о.Дата, сумма);
                }
        ожидается = [];                                     // ожидаемые приходы, ещё не подтверждённые
        // Unconfirmed income dated after по, on an interest category or generated by a deposit
        // rule.
        var ожидаютсяОпераций = _база.Операции.AsNoTracking()
            .Join(_база.Разбиения.AsNoTracking(), о => о.Ид, р => р.ОперацияИд,
                  (о, р) => new { о, р })
            .Where(h => !h.о.Подтверждена && h.о.Вид == ВидОперации.Доход && h.о.Дата > по
                        && (статьи.Contains(h.р.СтатьяИд)
                            || (h.о.ПовторениеИд != null
                                && идыПравил.Contains(h.о.ПовторениеИд!.Value))))
            .Select(h => new { h.о.Ид, ПовторениеИд = h.о.ПовторениеИд, h.р.Сумма })
            .ToList();
        var ожидаютсяПриходы = ПриходыОпераций(ожидаютсяОпераций.Select(п => п.Ид).Distinct().ToList());
        foreach (var о in ожидаютсяОпераций)
        {
            if (ожидаютсяПриходы.TryGetValue(о.Ид, out var куда))
            {
                // Rule-generated operations go whole to the rule's account and are not split
                // across movements.
                if (о.ПовторениеИд is { } ид && правила.TryGetValue(ид, out var идПравила))
                {
                    if (счета.ContainsKey(идПравила))
                        ожидается[идПравила] = ожидается.GetValueOrDefault(идПравила) + Math.Abs(о.Сумма);
                    continue;
                }
                // Other operations are split in proportion to their positive movements; only
                // tracked accounts keep a share.
                foreach (var (сч, су) in Поделить(Math.Abs(о.Сумма), куда))
                    if (счета.ContainsKey(сч))
                        ожидается[сч] = ожидается.GetValueOrDefault(сч) + су;
            }
        }
        var начисления = new СлужбаНачислений(_база);
        // Only accounts with a rate, an end date, recorded interest or expected interest are
        // reported.
        var вклады = счета.Values.Where(ЕстьКого).ToList();
        var месяцы = new List<(int Год, int Месяц, DateOnly С, DateOnly По)>();
        // Each month is clipped at по; with по = 2024-05-15 the last entry runs from 1 May to 15
        // May.
        for (var к = с; к <= по; к = к.AddMonths(1))
        {
            var конец = к.AddMonths(1).AddDays(-1);
            месяцы.Add((к.Year, к.Month, к, конец < по ? конец : по));
        }
        // Inclusive day count of the window; in the 2024-05-15 example it is 350.
        var дней = по.DayNumber - с.DayNumber + 1;
        var списки = new List<ВкладДоходности>();
        var биты = new List<string>();
        var остатки = new decimal[месяцы.Count];
        var процентыМесяцев = new decimal[месяцы.Count];
        var сумС = new decimal[месяцы.Count];               // для средней месячной ставки
        var сумЧ = new decimal[месяцы.Count];
        decimal ожидаетсяВсего = 0;   // в базовой валюте
        var ожидаетсяВкладов = 0;
        foreach (var счёт in вклады)
        {
            // Average balance per month from СлужбаНачислений, in the account's minor units.
            var средние = месяцы.Select(м => начисления.СреднийОстаток(счёт.Ид, м.С, м.По)).ToArray();
            var поМесяцам = проценты.GetValueOrDefault(счёт.Ид);
            var процентыСумма = поМесяцам != null ? поМесяцам.Values.Sum() : 0L;
            var дожидается = ожидается.GetValueOrDefault(счёт.Ид);
            // A deposit with no positive balance, no interest and nothing expected is left out
            // entirely.
            if (средние.All(х => х <= 0) && процентыСумма == 0 && дожидается == 0)
                continue;
            // Each month's average is weighted by its days. Averages of 1000 over 30 days and 2000
            // over 15 days, with дней 45, give (30000 + 30000) / 45 ≈ 1333.
            var средний = (long)Math.Round(месяцы.Select((м, и) => (decimal)средние[и] * (м.По.DayNumber - м.С.DayNumber + 1)).Sum() / дней, MidpointRounding.AwayFromZero);
            // Without a positive stored rate, the rate is parsed from the name and the entry is
            // flagged as such.
            var ставка = счёт.СтавкаСотых is > 0 ? счёт.СтавкаСотых : ОбзорВкладов.СтавкаИзТекста(счёт.Название);
            var единица = курсы.Единица(счёт.ЕдиницаИд);
            списки.Add(new ВкладДоходности(счёт.Ид, счёт.Название, счёт.Банк,
                                            единица?.Символ is { Length: > 0 } символ ? символ : единица?.Код ?? string.Empty,
                                            единица?.ЗнаковПослеЗапятой ?? 2,
                                            средний, процентыСумма,
                                            ВГодовых(процентыСумма, средний, дней),
                                            ставка, счёт.СтавкаСотых is not > 0 && ставка != null,
                                            дожидается, счёт.ДатаОкончания));
            // If a foreign-currency deposit has no rate to the base currency at по, it stays in
            // the list but is named in биты and kept out of all base totals.
            if (базовая is { } гдеБаза && (счёт.ЕдиницаИд != гдеБаза)
                && курсы.ВБазовой(100, счёт.ЕдиницаИд, по) == null)
            {
                биты.Add(счёт.Название);
                continue;
            }
            // Converts minor units to the base currency at по. Zero and same-currency amounts pass
            // unchanged; a failed conversion gives null, which callers treat as 0.
            decimal? В(long вМинорных) => вМинорных switch
            {
                0 => 0m,
                _ when базовая == null || счёт.ЕдиницаИд == базовая => вМинорных,
                var сумма => курсы.ВБазовой(сумма, счёт.ЕдиницаИд, по),
            };
            for (var и = 0; и < месяцы.Count; и++)
            {
                var остатокМесяца = В(средние[и]) ?? 0;
                остатки[и] += остатокМесяца;
                процентыМесяцев[и] += В(поМесяцам != null ? поМесяцам.GetValueOrDefault((месяцы[и].Год, месяцы[и].Месяц)) : 0) ?? 0;
                // The rate is weighted by the month's converted average balance; months with no
                // positive balance add no weight.
                if (ставка is { } значение)
                {	// месячная ставка — средневзвешенная по среднему остатку
                    if (остатокМесяца > 0) { сумС[и] += остатокМесяца * значение; сумЧ[и] += остатокМесяца; }
                }
            }
            if (дожидается > 0) { ожидаетсяВсего += В(дожидается) ?? 0; ожидаетсяВкладов++; }
        }
        var итоги = new List<МесяцДоходности>();
        for (var и = 0; и < месяцы.Count; и++)
        {
            var м = месяцы[и];
            var днейМесяца = м.По.DayNumber - м.С.DayNumber + 1;
            var остатокМесяца = Деньги.ДоМинорной(остатки[и]);
            var процентыМесяца = Деньги.ДоМинорной(процентыМесяцев[и]);
            // The month is partial when По falls before its last day. Rates are stored in
            // hundredths, so dividing by 100 gives percent.
            итоги.Add(new МесяцДоходности(м.Год, м.Месяц, днейМесяца,
                                           м.По < м.С.AddMonths(1).AddDays(-1),
                                           остатокМесяца, процентыМесяца,
                                           ВГодовых(процентыМесяца, остатокМесяца, днейМесяца),
                                           сумЧ[и] > 0 ? (double)(сумС[и] / сумЧ[и]) / 100 : null,
                                           КлючеваяВСреднем(м.С, м.По)));
        }
        // The overall average weights each month's base-currency balance by its days, like the
        // per-deposit average.
        var среднийОстаток = (long)Math.Round(итоги.Sum(м => (decimal)м.СреднийОстаток * м.Дней) / дней, MidpointRounding.AwayFromZero);
        var процентыВсего = итоги.Sum(м => м.Проценты);
        decimal взвешено = 0;
        decimal весов = 0;
        // The yearly weighted rate multiplies each month's balance-weighted sums by its day count
        // before dividing.
        for (var и = 0; и < месяцы.Count; и++)
        {
            var днейМесяца = итоги[и].Дней;
            взвешено += сумС[и] * днейМесяца;
            весов += сумЧ[и] * днейМесяца;
        }
        var налоги = new List<НалогЗаГод>();
        long налогВОкне = 0;
        // Tax is only computed when the base currency is RUB, because Запиши only fills the yearly
        // totals in that case.
        if (рубли)
        {
            foreach (var год in new[] { по.Year - 1, по.Year })
            {
                // A year without a tax-free limit from НеОблагается is skipped.
                if (НалогНаПроценты.НеОблагается(год) is not { } лимит)
                    continue;
                var доход = Деньги.ДоМинорной(процентыГода.GetValueOrDefault(год));
                var доходВОкне = Деньги.ДоМинорной(процентыГодаВОкне.GetValueOrDefault(год));
                var налог = НалогНаПроценты.Налог(год, доход, лимит.Item1);
                // Only the tax share of in-window interest counts against the window. A tax of
                // 5200 on 100000, of which 40000 came in the window, gives 2080.
                if (доход > 0)   // налог — в доле процентов, пришедших в окне
                    налогВОкне += (long)Math.Round((decimal)налог * доходВОкне / доход, MidpointRounding.AwayFromZero);
                // Payments are looked up only for the previous year, from 1 January of the
                // following year up to по.
                long? уплачено = год < по.Year ? УплаченоНалога(new DateOnly(год + 1, 1, 1), по) : null;
                // A year is listed when it has interest or a recorded payment; its due date is 1
                // December of the following year.
                if (доход != 0 || уплачено > 0)
                    налоги.Add(new НалогЗаГод(год, доход, лимит.Item1, лимит.Item2, лимит.Item3, налог,
                                              new DateOnly(год + 1, 12, 1), год == по.Year,
                                              уплачено > 0 ? уплачено : null));
            }
        }
        // After-tax yield exists only when a tax year is listed and interest is positive; the net
        // interest is floored at 0.
        double? послеНалога = налоги.Count != 0 && процентыВсего > 0
                                  ? ВГодовых(Math.Max(0L, процентыВсего - налогВОкне), среднийОстаток, дней)
                                  : null;
        // Inflation covers the twelve months ending at the reporting month, or earlier if data
        // stops sooner.
        var (инфляция, инфляцияС, инфляцияПо) = ИнфляцияЗаГод(по);
        // Deposits are sorted by average balance, largest first, then by name.
        return new ДоходностьЗаГод(с, по, итоги,
                                   списки.OrderByDescending(в => в.СреднийОстаток).ThenBy(в => в.Название).ToList(),
                                   среднийОстаток, процентыВсего,
                                   ВГодовых(процентыВсего, среднийОстаток, дней),
                                   весов > 0 ? (double)(взвешено / весов) / 100 : null,
                                   КлючеваяВСреднем(с, по), инфляция, инфляцияС, инфляцияПо,
                                   биты, Деньги.ДоМинорной(ожидаетсяВсего), ожидаетсяВкладов,
                                   налоги, налоги.Count == 0 ? 0 : налогВОкне, послеНалога);

        // A deposit qualifies if any one of these holds.
        bool ЕстьКого(Счёт с́чёт) =>
    ЕстьСтавка(с́чёт)
    || с́чёт.ДатаОкончания != null
    || проценты.ContainsKey(с́чёт.Ид)
    || ожидается.ContainsKey(с́чёт.Ид);
    }

    /// <summary>У вклада есть ставка: своя или в названии.</summary>
    private static bool ЕстьСтавка(Счёт? с́чёт) =>
        с́чёт is not null && (с́чёт.СтавкаСотых is > 0 || ОбзорВкладов.СтавкаИзТекста(с́чёт.Название) != null);

    /// <summary>
    /// Adds one interest amount. дата places it in a window month, and пришли, when given, is the
    /// arrival date used for the tax year.
    /// </summary>
    private void Запиши(Guid счётИд, DateOnly дата, long сумма, DateOnly? пришли = null)
    {
        // Zero amounts and amounts for accounts outside the eligible map are dropped.
        if (сумма == 0 || !счета.TryGetValue(счётИд, out var с́чёт))
            return;
        // Without an arrival date, the accrual date serves both purposes.
        var день = пришли ?? дата;
        // налог — по дате фактического прихода, даже вне окна вкладов
        if (рубли && день >= налогС && день <= по && с́чёт.СтавкаСотых is not <= 100
                && курсы.ВБазовой(сумма, с́чёт.ЕдиницаИд, день) is { } рубль)
        {
            // Accounts whose СтавкаСотых is 100 or less do not count toward tax, and neither does
            // an amount that cannot be converted on its day; a null rate does count.
            процентыГода[день.Year] = процентыГода.GetValueOrDefault(день.Year) + рубль;
            if (день >= с)
                процентыГодаВОкне[день.Year] = процентыГодаВОкне.GetValueOrDefault(день.Year) + рубль;
        }
        // The per-month totals only take dates inside с..по, even when the tax totals took the
        // amount.
        if (дата < с || дата > по)
            return;
        if (!проценты.TryGetValue(счётИд, out var месяцы))
            проценты[счётИд] = месяцы = [];
        // Amounts for the same account and month are added together.
        месяцы[(дата.Year, дата.Month)] = месяцы.GetValueOrDefault((дата.Year, дата.Month)) + сумма;
    }

    /// <summary>Налог, уплаченный с по по статьям налогов или с пометкой об уплате налога.</summary>
    private long УплаченоНалога(DateOnly с, DateOnly по)
    {
        // Expense categories by Ид with their names; an operation whose category is not in this
        // map is never counted.
        var статьи = _база.Статьи.AsNoTracking().Where(х => х.Тип == ТипСтатьи.Расход)
                        .Select(х => new { х.Ид, х.Название })
                        .ToList()
                        .ToDictionary(х => х.Ид, х => х.Название);
        var налоговые = статьи.Where(х => НалогНаПроценты.СтатьяНалогов(х.Value)).Select(х => х.Key).ToList();
        // The database query pre-selects confirmed expenses in the period that are on a tax
        // category or carry any note. Then УплатаНалога decides in memory from the category name
        // and both notes joined by a space.
        return _база.Операции.AsNoTracking()
            .Join(_база.Разбиения.AsNoTracking(), о => о.Ид, р => р.ОперацияИд,
                  (о, р) => new { о, р })
            .Where(h => h.о.Подтверждена && h.о.Вид == ВидОперации.Расход
                        && h.о.Дата >= с && h.о.Дата <= по
                        && (налоговые.Contains(h.р.СтатьяИд)
                            || h.р.Примечание != null || h.о.Примечание != null))
            .Select(h => new { h.р.СтатьяИд, h.р.Сумма, Строки = h.р.Примечание, Записи = h.о.Примечание })
            .ToList()
            .Where(х => статьи.TryGetValue(х.СтатьяИд, out var название)
                        && НалогНаПроценты.УплатаНалога(название, х.Строки + " " + х.Записи))
            .Sum(х => х.Сумма);
    }

    /// <summary>Приходы операций по счетам: ид операции → счета и суммы.</summary>
    private Dictionary<Guid, List<(Guid СчётИд, long Сумма)>> ПриходыОпераций(List<Guid> иды) =>
        _база.Движения.AsNoTracking()
            .Where(д => иды.Contains(д.ОперацияИд) && д.Сумма > 0)
            .Select(д => new { д.ОперацияИд, д.СчётИд, д.Сумма })
            .ToList()
            .GroupBy(д => д.ОперацияИд)
            .ToDictionary(г => г.Key, г => г.Select(д => (д.СчётИд, д.Сумма)).ToList());

    /// <summary>
    /// Splits an amount across targets in proportion to their movement sums. 1000 over movements of
    /// 1 and 2 gives round(333.33) = 333 and a remainder of 667.
    /// </summary>
    private static IEnumerable<(Guid СчётИд, long Сумма)> Поделить(long сумма,
        List<(Guid СчётИд, long Сумма)> куда)
    {
        // A single target takes the whole amount, with no rounding.
        if (куда.Count == 1)
        {
            yield return (куда[0].СчётИд, сумма);
            yield break;
        }
        // Movements are filtered to positive sums, so the total is positive here.
        var всего = куда.Sum(д => д.Сумма);
        long роздано = 0;
        for (var и = 0; и < куда.Count; и++)
        {
            // The last target takes what is left, so the shares always add up to the exact amount.
            var доля = и == куда.Count - 1
                           ? сумма - роздано
                           : (long)Math.Round(сумма * (decimal)куда[и].Сумма / всего, MidpointRounding.AwayFromZero);
            роздано += доля;
            yield return (куда[и].СчётИд, доля);
        }
    }

    /// <summary>Слова в названии статьи, при которых проценты — не доход вклада: кредиты, вычеты, налоги.</summary>
    private static readonly string[] ЧужиеПроценты =
    [
        "ипотек", "кредит", "займ", "заем", "вычет", "долг",
        "возврат", "рассрочк", "налог", "ндфл"
    ];
    /// <summary>Статья процентов по вкладу: в названии есть «процент» и нет чужих слов.</summary>
    public static bool СтатьяПроцентовВклада(string название)
    {
        // Lower-casing and replacing ё with е let the stems match either spelling in any case.
        var имя = название.ToLowerInvariant().Replace('ё', 'е');
        return имя.Contains("процент") && !ЧужиеПроценты.Any(имя.Contains);
    }

    /// <summary>Проценты к среднему остатку — в годовых процентах.</summary>
    public static double? ВГодовых(long проценты, long средний, int дней) =>
        средний > 0 && дней > 0 ? (double)проценты / средний * 365 / дней * 100 : null;

    /// <summary>Среднедневная ключевая ставка за период; дни без данных не учитываются.</summary>
    public static double? КлючеваяВСреднем(DateOnly с, DateOnly по)
    {
        // Only days for which КлючеваяСтавка returns a value count toward the sum and the divisor;
        // with no such days the result is null.
        double сумма = 0;
        var дней = 0;
        for (var д = с; д <= по; д = д.AddDays(1))
            if (БольшойМир.КлючеваяСтавка(д) is { } ставка)
            {
                сумма += ставка;
                дней++;
            }
        return дней == 0 ? null : сумма / дней;
    }

    /// <summary>Инфляция (ИПЦ) за окно из двенадцати месяцев — из месячных данных «большого мира».</summary>
    public static (double? Процент, DateOnly? С, DateOnly? По) ИнфляцияЗаГод(DateOnly по)
    {
        // The last month is the month of по, but no later than the last month with data.
        var последний = new DateOnly(по.Year, по.Month, 1);
        if (последний > БольшойМир.МесяцыПо)
            последний = БольшойМир.МесяцыПо;   // не дальше последнего месяца с данными
        // Twelve months ending at the last month, both included.
        var первый = последний.AddMonths(-11);
        double множитель = 1;
        // Monthly changes in percent are compounded; a rise of 1% every month gives about 12.68%.
        // If any month has no data, all three results are null.
        for (var м = первый; м <= последний; м = м.AddMonths(1))
            if (БольшойМир.ЦеныЗаМесяц(м.Year, м.Month) is { } изменение)
                множитель *= 1 + изменение / 100;
            else
                return (null, null, null);
        return ((множитель - 1) * 100, первый, последний);
    }
}
