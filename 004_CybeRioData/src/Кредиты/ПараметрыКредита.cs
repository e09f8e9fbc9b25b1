namespace CybeRio.Data.Кредиты;

/// <summary>
/// Параметры кредита, деньги в копейках. <c>Выдан</c> — день выдачи,
/// <c>ПервыйПлатёж</c> — день первого платежа, он позже дня выдачи.
/// <c>ДеньПлатежа</c> (<c>null</c> — по дню первого платежа) — число месяца
/// для платежей после первого. <c>Платёж</c> (<c>null</c> — считать): для
/// аннуитета это обычный платёж, для дифференцированного — доля тела.
/// <c>ПроцентыСверху</c> прибавляются к процентам первого платежа.
/// <c>ПереносПервого</c> — что делать, когда проценты первого платежа больше
/// обычного платежа: <c>false</c> — уплатить их целиком, долг не падает;
/// <c>true</c> — уплатить обычный платёж, а разницу перенести на следующий.
/// </summary>
public sealed record ПараметрыКредита(long Сумма, decimal Ставка, DateOnly Выдан, DateOnly ПервыйПлатёж, int Платежей, ВидПлатежа Вид,
    int? ДеньПлатежа = null, long? Платёж = null, long ПроцентыСверху = 0, bool ПереносПервого = false);

/// <summary>Одна строка графика, все деньги в копейках.</summary>
public sealed record СтрокаГрафика(int Номер, DateOnly Дата, long Платёж, long Проценты, long Тело, long Остаток);

/// <summary>График кредита: параметры и все платежи.</summary>
public sealed record ГрафикКредита(ПараметрыКредита Параметры, IReadOnlyList<СтрокаГрафика> Строки)
{
    /// <summary>Всего выплатить.</summary>
    public long ВсегоВыплатить => Строки.Sum(с => с.Платёж);

    /// <summary>Переплата, всего проценты за срок.</summary>
    public long Переплата => Строки.Sum(с => с.Проценты);

    /// <summary>Всего погашено тела кредита.</summary>
    public long ВсегоТела => Строки.Sum(с => с.Тело);

    /// <summary>Обычный платёж, в копейках.</summary>
    public long ОбычныйПлатёж { get; init; }
}

/// <summary>
/// Кредитный калькулятор. Все расчёты в копейках. Проценты считаются за дни:
/// остаток долга умножается на долю года числа дней в периоде, знаменатель
/// 365 или 366 — в зависимости от года периода.
/// </summary>
public static class РасчётКредита
{
    /// <summary>Наибольшее число платежей: 50 лет помесячно.</summary>
    public const int НаибольшееЧислоПлатежей = 600;

    /// <summary>Что не так в параметрах, по полям.</summary>
    public static IReadOnlyList<Возражение> Проверить(ПараметрыКредита п)
    {
        var в = new List<Возражение>();
        if (п.Сумма <= 0) в.Add(new Возражение(nameof(п.Сумма), "Сумма кредита — число больше нуля."));
        if (п.Ставка < 0 || п.Ставка > 100) в.Add(new Возражение(nameof(п.Ставка), "Ставка — от 0 до 100 % годовых."));
        if (п.Платежей < 1 || п.Платежей > НаибольшееЧислоПлатежей)
            в.Add(new Возражение(nameof(п.Платежей), $"Платежей — от 1 до {НаибольшееЧислоПлатежей} (50 лет)."));
        if (п.ПервыйПлатёж <= п.Выдан) в.Add(new Возражение(nameof(п.ПервыйПлатёж), "Первый платёж — позже дня выдачи кредита."));
        if (п.Платёж is <= 0) в.Add(new Возражение(nameof(п.Платёж), "Платёж — число больше нуля."));
        if (п.ДеньПлатежа is < 1 or > 31) в.Add(new Возражение(nameof(п.ДеньПлатежа), "День платежа — число месяца от 1 до 31."));
        // Otherwise the default principal share Сумма / Платежей would be zero.
        if (п.Сумма > 0 && п.Платежей >= 1 && п.Сумма < п.Платежей)
            в.Add(new Возражение(nameof(п.Сумма), "Сумма слишком мала для такого числа платежей."));
        return в;
    }

    /// <summary>
    /// Дата платежа с номером: месяц отсчитывается от первого платежа, день —
    /// заданный или день первого платежа, но не позже конца месяца.
    /// </summary>
    public static DateOnly ДатаПлатежа(DateOnly первый, int номер, int? день = null)
    {
        // Months are counted from the 1st so a short month does not shift later dates: Jan 31
        // gives Feb 28 or 29, then Mar 31.
        var месяц = new DateOnly(первый.Year, первый.Month, 1).AddMonths(номер - 1);
        var д = Math.Min(день ?? первый.Day, DateTime.DaysInMonth(месяц.Year, месяц.Month));
        return new DateOnly(месяц.Year, месяц.Month, д);
    }

    /// <summary>День платежа, если он не задан.</summary>
    public static int ДеньПлатежа(DateOnly выдан, DateOnly первый)
    {
        var последний = DateTime.DaysInMonth(первый.Year, первый.Month);
        // Issued Jan 31 with the first payment on Feb 28 gives day 31, so later payments fall on
        // each month's last day.
        return первый.Day == последний && выдан.Day > первый.Day ? выдан.Day : первый.Day;
    }

    /// <summary>Число платежей от первого до последнего.</summary>
    public static int ЧислоПлатежей(DateOnly первый, DateOnly последний)
    {
        // Both ends count: January to December of one year gives 12, and a last date before the
        // first gives 0.
        var месяцев = (последний.Year - первый.Year) * 12 + последний.Month - первый.Month + 1;
        return Math.Max(0, месяцев);
    }

    /// <summary>Проценты за период (с, по): остаток умножается на долю года и ставку.</summary>
    public static decimal ПроцентыЗаПериод(long остаток, decimal ставка, DateOnly с, DateOnly по)
    {
        if (остаток <= 0 || ставка <= 0 || по <= с) return 0m;
        var проценты = 0m;
        // The start day is excluded and the end day included, so a period covers по minus с days,
        // and periods sharing a date never count a day twice.
        var первый = с.DayNumber + 1;
        var последний = по.DayNumber;
        // Each calendar year's days use that year's length: Dec 30, 2023 to Jan 2, 2024 gives
        // 1/365 plus 2/366 of the yearly rate.
        for (var г = DateOnly.FromDayNumber(первый).Year; г <= по.Year; г++)
        {
            var начало = Math.Max(первый, new DateOnly(г, 1, 1).DayNumber);
            var конец = Math.Min(последний, new DateOnly(г, 12, 31).DayNumber);
            if (конец < начало) continue;
            var дней = конец - начало + 1;
            // Example: 100000 kopecks at 12 % for 31 days of 2023 is 12000 × 31 / 365 ≈ 1019.18,
            // rounded later to 1019.
            проценты += остаток * ставка / 100m * дней / (DateTime.IsLeapYear(г) ? 366m : 365m);
        }
        return проценты;
    }

    internal static long Копейки(decimal значение) => (long)Math.Round(значение, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Тело в платеже: платёж минус проценты за период от <c>с</c> до
    /// <c>первый</c> и минус <c>процентыСверху</c>. <c>null</c>, если тело
    /// не больше нуля.
    /// </summary>
    /// <param name="процентыСверху">Проценты сверх начисленных за период, в копейках.</param>
    public static long? ТелоИзПлатежа(long платёж, long долг, decimal ставка, DateOnly с, DateOnly первый,
        long процентыСверху = 0)
    {
        var тело = платёж - Копейки(ПроцентыЗаПериод(долг, ставка, с, первый)) - процентыСверху;
        return тело > 0 ? тело : null;
    }

    /// <summary>Обычный аннуитетный платёж, кредитная формула.</summary>
    public static long АннуитетныйПлатёж(long сумма, decimal ставка, int платежей)
    {
        if (платежей <= 0) return 0;
        // With no interest the sum is split evenly: 100000 over 3 gives 33333.
        if (ставка <= 0) return Копейки((decimal)сумма / платежей);
        var месячная = ставка / 12m / 100m;
        var множитель = 1m;
        for (var м = 0; м < платежей; м++) множитель *= 1m + месячная;
        // Example: 12 % a year is 0.01 a month; over 12 payments the factor is about 1.1268, and
        // 1000000 kopecks give 88849. Interest is actually charged per day, so this payment only
        // approximates full repayment.
        var платёж = сумма * (месячная * множитель / (множитель - 1m));
        return Копейки(платёж);
    }

    /// <summary>График кредита по параметрам; при ошибках в параметрах — <see cref="ArgumentException"/>.</summary>
    public static ГрафикКредита Построить(ПараметрыКредита п)
    {
        var ошибки = Проверить(п);
        if (ошибки.Count > 0) throw new ArgumentException(string.Join(" ", ошибки.Select(в => в.Текст)), nameof(п));

        var обычный = п.Вид == ВидПлатежа.Аннуитетный ? п.Платёж ?? АннуитетныйПлатёж(п.Сумма, п.Ставка, п.Платежей) : 0L;
        // Integer division: 100000 over 3 payments gives 33333, and the leftover kopeck goes into
        // the last payment.
        var доляТела = п.Вид == ВидПлатежа.Дифференцированный ? п.Платёж ?? п.Сумма / п.Платежей : (long?)null;
        var день = п.ДеньПлатежа ?? ДеньПлатежа(п.Выдан, п.ПервыйПлатёж);

        var строки = new List<СтрокаГрафика>(п.Платежей);
        var остаток = п.Сумма;
        long перенос = 0;
        var с = п.Выдан;
        // Ends early once the debt is paid, so a large Платёж gives fewer rows than Платежей.
        for (var номер = 1; номер <= п.Платежей && остаток > 0; номер++)
        {
            var по = номер == 1 ? п.ПервыйПлатёж : ДатаПлатежа(п.ПервыйПлатёж, номер, день);
            // ПроцентыСверху go only into the first row; перенос is the excess carried from the
            // previous row.
            var проценты = Копейки(ПроцентыЗаПериод(остаток, п.Ставка, с, по)) + перенос + (номер == 1 ? п.ПроцентыСверху : 0);
            перенос = 0;
            long тело;
            // The last payment takes the whole remainder, so it can exceed the regular payment.
            // When interest tops the regular payment, the first payment without ПереносПервого
            // pays it all with no principal. Any other such payment pays the regular amount and
            // carries the excess into the next row's interest.
            if (номер == п.Платежей) тело = остаток;
            else if (п.Вид == ВидПлатежа.Дифференцированный) тело = Math.Min(доляТела!.Value, остаток);
            else if (проценты <= обычный) тело = Math.Min(обычный - проценты, остаток);
            else if (номер == 1 && !п.ПереносПервого) тело = 0;
            else { перенос = проценты - обычный; проценты = обычный; тело = 0; }
            остаток -= тело;
            строки.Add(new СтрокаГрафика(номер, по, тело + проценты, проценты, тело, остаток));
            с = по;
        }

        return new ГрафикКредита(п, строки)
        {
            ОбычныйПлатёж = п.Вид == ВидПлатежа.Аннуитетный ? обычный : (строки.Count > 0 ? строки[0].Платёж : 0),
        };
    }

    /// <summary>
    /// График с наименьшим обычным платежом, при котором последний платёж не
    /// больше обычного; поиск делением пополам, начиная с <c>отФормулы</c>.
    /// Если платёж перерос четыре суммы кредита, возвращается последний
    /// проверенный график.
    /// </summary>
    public static ГрафикКредита РовныйПлатёж(ПараметрыКредита п, long отФормулы)
    {
        var низ = Math.Max(1L, отФормулы);
        var верх = Math.Max(низ * 2, 1L);
        ГрафикКредита график;
        while (!Хватает(верх, out график))
        {
            низ = верх;
            верх *= 2;
            // Past four loan sums the search stops and returns the last graph that failed the
            // check.
            if (верх > п.Сумма * 4) return график;
        }
        // верх always passes and график is built for it; the search ends when верх is one above
        // низ.
        while (верх - низ > 1)
        {
            var середина = низ + (верх - низ) / 2;
            if (Хватает(середина, out var г)) { верх = середина; график = г; }
            else низ = середина;
        }
        return график;

        bool Хватает(long платёж, out ГрафикКредита г)
        {
            г = Построить(п with { Платёж = платёж });
            // Enough when the final payment, which absorbs the remainder, does not exceed the
            // tried payment.
            return г.Строки[^1].Платёж <= платёж;
        }
    }

    /// <summary>Название вида платежа.</summary>
    public static string Название(ВидПлатежа вид) => вид == ВидПлатежа.Дифференцированный ? "дифференцированный" : "аннуитетный";
}
