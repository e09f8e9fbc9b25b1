/*
 * Builds the account-movement table for one period: for each account, its opening balance, inflow,
 * outflow and closing balance, with group subtotal rows and a grand total converted into the base
 * currency. Перечитать first asks Свежесть whether the current period is already computed. If it
 * is not, ПеречитатьВнутри loads the movements and a set of turnover windows from
 * СлужбаДвиженияСчетов, and Собрать turns them into Строки, the per-key history in _ряды and the
 * spreadsheet rows in _дляКниги. Selecting a row rebuilds Справка from _посчитано and _ряды,
 * adding comparisons with past periods, a twelve-month balance line and a debt payoff forecast.
 * Toggling ТолькоСДвижением reruns only Собрать on the cached data, and Книга exports whatever the
 * last Собрать produced.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Выгрузка;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Движение по счетам: по группам и по счетам — остаток на начало, пришло, ушло и остаток на конец
/// за выбранный срок. Итоги групп и «Всего» — в основной валюте.</summary>
public sealed class ДвижениеСчетовМодель : ObservableObject
{
    private readonly СессияБазы _сессия;
    private Отрезок _отрезок;
    private bool _активен;
    private bool _толькоСДвижением;
    /// <summary>
    /// Number of past periods kept per key: index 0 of the history arrays is the comparison period,
    /// and indices 1 to 6 are six periods stepped back with Назад.
    /// </summary>
    private const int Прошлых = 6;
    /// <summary>
    /// Number of past month ends for the balance line; the history keeps one more slot for the end
    /// of the selected period.
    /// </summary>
    private const int Месяцев = 12;
    /// <summary>
    /// Tracks whether the movements for a period are still current; Перечитать asks it before
    /// recomputing.
    /// </summary>
    private readonly Свежесть _свежесть;
    public ObservableCollection<СтрокаДвиженияСчёта> Строки { get; } = new();
    private СтрокаДвиженияСчёта? _выбранная;
    private СправкаДвижения? _справка;
    /// <summary>Сколько раз движения пересчитывали.</summary>
    public int Подсчётов { get; private set; }

    private string _подпись = string.Empty;

    public ДвижениеСчетовМодель(СессияБазы сессия)
    {
        _сессия = сессия;
        _свежесть = new Свежесть(сессия);
        // The initial period is the month containing today, built with Отрезок.Месяц.
        _отрезок = Отрезок.Месяц(DateOnly.FromDateTime(DateTime.Today));
    }

    /// <summary>
    /// Result of the last СлужбаДвиженияСчетов.Посчитать call. Totals, history and the account
    /// справка all read from it, including accounts hidden by ТолькоСДвижением.
    /// </summary>
    private IReadOnlyList<ДвижениеСчёта> _посчитано = Array.Empty<ДвижениеСчёта>();
    /// <summary>
    /// Turnovers per account id. Each array is indexed like _отрезкиОборотов: positions 0 to 6 are
    /// the comparison and past periods, and 7 to 18 are the tails after each month end.
    /// </summary>
    private Dictionary<Guid, Оборот[]> _обороты = new();
    /// <summary>
    /// Windows sent to СлужбаДвиженияСчетов.Обороты, in a fixed order: one comparison window, six
    /// past periods, then twelve month-end tails.
    /// </summary>
    private List<(DateOnly С, DateOnly По)> _отрезкиОборотов = new();
    /// <summary>
    /// The last day of each of the twelve months before the period's end month, oldest first.
    /// </summary>
    private List<DateOnly> _концыМесяцев = new();

    /// <summary>Ряды для справки по выбранной строке: пришло и ушло за этот и прошлые отрезки и остаток на
    /// конец каждого из прошлых месяцев. Ключ — счёт или группа, у итога — пустой.</summary>
    private readonly Dictionary<Guid, Ряды> _ряды = new();

    /// <summary>
    /// History for one account, group or the total. Account entries hold amounts in the account's
    /// own minor units; group and total entries hold base-currency minor units.
    /// </summary>
    private sealed class Ряды
    {
        public Ряды(int знаков, string символ)
        {
            Знаков = знаков;
            Символ = символ;
            // ПришлоТогда and УшлоТогда get seven slots, matching the first seven turnover
            // windows. Остатки gets thirteen: twelve month ends plus the period end.
            ПришлоТогда = new long[Прошлых + 1];
            УшлоТогда = new long[Прошлых + 1];
            Остатки = new long[Месяцев + 1];
        }
        public int Знаков { get; }
        public string Символ { get; }
        public long Пришло, Ушло;
        public readonly long[] ПришлоТогда, УшлоТогда, Остатки;

        /// <summary>
        /// Adds another history into this one, passing every value through вБазе first, so a group
        /// can sum accounts in different currencies. The arrays always have equal lengths because
        /// the constructor fixes them.
        /// </summary>
        public void Прибавить(Ряды д, Func<long, long> вБазе)
        {
            Пришло += вБазе(д.Пришло);
            Ушло += вБазе(д.Ушло);
            for (int i = 0; i < ПришлоТогда.Length; i++) { ПришлоТогда[i] += вБазе(д.ПришлоТогда[i]); УшлоТогда[i] += вБазе(д.УшлоТогда[i]); }
            for (int i = 0; i < Остатки.Length; i++) Остатки[i] += вБазе(д.Остатки[i]);
        }
    }

    /// <summary>Окно оборотов прошлого отрезка; если он не кончается до начала этого, окно пустое.</summary>
    internal static (DateOnly С, DateOnly По) ОкноОборотов(Отрезок прошлый, Отрезок этот)
        => прошлый.По < этот.С ? (прошлый.С, прошлый.По) : (DateOnly.MaxValue, DateOnly.MaxValue);

    /// <summary>
    /// Formats minor units with a true minus sign in front of the absolute value. For example,
    /// −1500 with 2 digits becomes "−" + Деньги.Показать(1500, 2, false) + " " + symbol. An empty
    /// symbol adds no trailing space.
    /// </summary>
    internal static string СуммаСтрокой(long с, int знаков, string символ)
        => (с < 0 ? "−" : string.Empty) + Деньги.Показать(Math.Abs(с), знаков, false) + (символ.Length > 0 ? " " + символ : string.Empty);
    // Из чего сложилось движение счёта: «доходы · переводы на счёт · прочее …». «Прочее» — начальный
    // остаток и переоценка валюты, такой части может не быть вовсе.
    internal static string Подробно(ДвижениеСчёта с, int знаков, string символ)
    {
        // Only nonzero parts are joined with " · ", in a fixed order with inflows first; an
        // account whose parts are all zero gets an empty string.
        var части = new List<string>();
        if (с.Доходы != 0) части.Add("доходы " + СуммаСтрокой(с.Доходы, знаков, символ));
        if (с.ПереводыНа != 0) части.Add("переводы на счёт " + СуммаСтрокой(с.ПереводыНа, знаков, символ));
        if (с.ПрочееПлюс != 0) части.Add("прочее +" + СуммаСтрокой(с.ПрочееПлюс, знаков, символ));
        if (с.Расходы != 0) части.Add("расходы " + СуммаСтрокой(с.Расходы, знаков, символ));
        if (с.ПереводыС != 0) части.Add("переводы со счёта " + СуммаСтрокой(с.ПереводыС, знаков, символ));
        if (с.ПрочееМинус != 0) части.Add("прочее −" + СуммаСтрокой(с.ПрочееМинус, знаков, символ));
        return string.Join(" · ", части);
    }

    /// <summary>Выбранная строка: её справка на странице. По строке группы — только суммы и число счетов
    /// внутри.</summary>
    public СтрокаДвиженияСчёта? Выбранная
    {
        get => _выбранная;
        // A changed selection rebuilds Справка at once; deselecting clears it.
        set { if (SetProperty(ref _выбранная, value)) Справка = value is null ? null : Собрать(value); }
    }

    public СправкаДвижения? Справка
    {
        get => _справка;
        // ЕстьСправка is derived from _справка, so it is announced on every set, even when
        // SetProperty reports no change.
        private set { SetProperty(ref _справка, value); OnPropertyChanged(nameof(ЕстьСправка)); }
    }

    public bool ЕстьСправка => _справка is not null;

    /// <summary>По выбранной строке счёта уходят к его операциям; у группы переходить не к чему.</summary>
    public void ПерейтиКСчёту()
    {
        // Goes through Показать, which does nothing for group and total rows because they carry no
        // СчётИд.
        if (Выбранная is { } с) Показать(с);
    }
    /// <summary>Справка по выбранной строке: основное и, если для строки есть ряды, сравнение с прошлым,
    /// остаток по месяцам и прогноз долга.</summary>
    private СправкаДвижения Собрать(СтрокаДвиженияСчёта строка)
    {
        // Lookup key: the account id, else the group id, else Guid.Empty, which is where Собрать
        // stores the grand total. A row with no history entry gets only the basic справка.
        СправкаДвижения справка = СобратьОсновное(строка);
        Guid корень = строка.СчётИд ?? строка.ГруппаИд ?? Guid.Empty;
        return _ряды.TryGetValue(корень, out Ряды? ряды) ? Дополнить(справка, ряды) : справка;
    }

    /// <summary>С каким отрезком сравнивать: у целой недели, месяца, квартала и года — <see cref="Отрезок.Назад"/>,
    /// у прочих — предыдущий отрезок.</summary>
    private static Отрезок ПрошлыйДляСравнения(Отрезок о) => о.Вид switch
    {
        ВидОтрезка.Неделя => о.Дней == 7,
        ВидОтрезка.Месяц => о.С.Day == 1 && о.По.Day == DateTime.DaysInMonth(о.По.Year, о.По.Month) && о.С.Month == о.По.Month,
        ВидОтрезка.Квартал => о.По == о.С.AddMonths(3).AddDays(-1),
        ВидОтрезка.Год => о.С.Month == 1 && о.С.Day == 1 && о.По.Month == 12 && о.По.Day == 31,
        _ => false,
    } ? о.Назад() : о.Предыдущий;

    /// <summary>Медиана ненулевых оборотов прошлого ряда, не среднее: редкий всплеск одного раза его задрал бы.</summary>
    private static long Обычно(IEnumerable<long> ряд)
    {
        // Zeros are dropped before the median so periods without activity do not pull the typical
        // value down. The median is rounded to whole minor units away from zero, and an all-zero
        // series yields 0.
        var положит = ряд.Where(x => x != 0).Select(x => (decimal)x).ToList();
        return положит.Count == 0 ? 0 : (long)Math.Round(СлужбаПрогноза.Медиана(положит), MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Builds the extra sections of the справка from one history entry, formatting every amount
    /// with that entry's digits and symbol. An account is therefore shown in its own currency, and
    /// a group or the total in the base currency.
    /// </summary>
    private СправкаДвижения Дополнить(СправкаДвижения справка, Ряды р)
    {
        string Разница(long сейчас, long было)
        {
            // No percentage is shown against a zero earlier value, since the formula below divides
            // by it.
            if (было == 0) return string.Empty;
            // Percent change from the earlier value, rounded away from zero. Now 150 against 100
            // gives +50 %, and now 80 against 100 gives −20 %. A change that rounds to 0 reads as
            // "столько же".
            long п = (long)Math.Round((сейчас - было) * 100m / было, MidpointRounding.AwayFromZero);
            return п != 0 ? $" · {(п > 0 ? "+" : "−")}{Math.Abs(п)} %" : " · столько же";
        }

        var ру = CultureInfo.GetCultureInfo("ru-RU");
        var прошлый = ПрошлыйДляСравнения(_отрезок);
        // Caption for the comparison period: a single day, a day range inside one month, or a
        // range across months ending with the year of its last date.
        string тогда = прошлый.С.Year == прошлый.По.Year && прошлый.С.Month == прошлый.По.Month
            ? (прошлый.С == прошлый.По
                ? прошлый.По.ToString("d MMMM", ру)
                : $"{прошлый.С.Day}–{прошлый.По.ToString("d MMMM", ру)}")
            : $"{прошлый.С.ToString("d MMM", ру)} – {прошлый.По.ToString("d MMM yyyy", ру)}";
        string обычноЗа = _отрезок.Вид switch
        {
            ВидОтрезка.Неделя => "обычно за неделю",
            ВидОтрезка.Месяц => "обычно за месяц",
            ВидОтрезка.Квартал => "обычно за квартал",
            ВидОтрезка.Год => "обычно за год",
            _ => "обычно за такой срок",
        };
        var сравнение = new List<СведениеДвижения>();
        string Д(long сумма) => (сумма < 0 ? "−" : string.Empty) + Деньги.Показать(Math.Abs(сумма), р.Знаков, false) + (р.Символ.Length > 0 ? " " + р.Символ : string.Empty);
        void Блок(string что, long сейчас, long[] тогдаРяд)
        {
            // Slot 0 is the comparison period; slots 1 to 6 feed the typical value.
            long тогдаЭтот = тогдаРяд[0];
            long обычно = Обычно(тогдаРяд.Skip(1));
            // A block whose current, comparison and typical values are all zero is left out
            // entirely.
            if (сейчас == 0 && тогдаЭтот == 0 && обычно == 0) return;
            сравнение.Add(new СведениеДвижения(что, Д(сейчас), true, false, false));
            сравнение.Add(new СведениеДвижения(тогда, Д(тогдаЭтот) + Разница(сейчас, тогдаЭтот), false, false, true));
            if (обычно != 0) сравнение.Add(new СведениеДвижения(обычноЗа, Д(обычно), false, false, true));
        }
        // Converts minor units to whole units for the chart by dividing by Деньги.Множитель for
        // the entry's digit count.
        decimal ВЦелых(long минорных) => (decimal)минорных / Деньги.Множитель(р.Знаков);
        Блок("Пришло", р.Пришло, р.ПришлоТогда);
        Блок("Ушло", р.Ушло, р.УшлоТогда);

        var остаток = new List<ТочкаЛинии>();
        // Twelve month-end points, oldest first, then the period end as the thirteenth point.
        for (int и = 0; и < Месяцев; и++) остаток.Add(new ТочкаЛинии(_концыМесяцев[и], ВЦелых(р.Остатки[и])));
        остаток.Add(new ТочкаЛинии(_отрезок.По, ВЦелых(р.Остатки[Месяцев])));
        // Change over the whole window: the balance at the period end minus the balance at the
        // oldest month end.
        long дельта = р.Остатки[Месяцев] - р.Остатки[0];
        // With every balance zero, both the chart and its caption are left empty.
        bool все0 = р.Остатки.All(о => о == 0);
        string итогОстатка = все0 ? string.Empty : дельта != 0 ? $"с {_концыМесяцев[0]:dd.MM.yyyy}: {(дельта > 0 ? "+" : "−")}{Д(Math.Abs(дельта))}" : $"с {_концыМесяцев[0]:dd.MM.yyyy} не изменился";
        string прогнозДолга = string.Empty;
        long сейчас1 = р.Остатки[Месяцев], было1 = р.Остатки[0];
        // The forecast applies only when the balance is still negative and was more negative at
        // the oldest month end, meaning the debt has shrunk. This also keeps сокращение positive,
        // so the division below never divides by zero.
        if (сейчас1 < 0 && было1 < сейчас1)
        {
            long сокращение = сейчас1 - было1;
            // Темп — в месяцах окна остатка, месяц считается в 30,4375 дня.
            decimal шаг = Math.Max(1m, (decimal)(_отрезок.По.DayNumber - _концыМесяцев[0].DayNumber) / 30.4375m);
            // The result is a count of months: the remaining debt divided by the monthly
            // reduction, rounded up. For example, −12000 then −6000 over a 365.25-day window gives
            // шаг 12, a monthly reduction of 500, and 12 months.
            decimal дней = Math.Ceiling(-сейчас1 / (сокращение / шаг));
            прогнозДолга = $"С {_концыМесяцев[0]:dd.MM.yyyy} долг уменьшился на {Д(сокращение)}";
            // Forecasts beyond 600 months are dropped, but the reduction is still reported.
            if (дней <= 600)
            {
                int месяцев = (int)дней; var когда = _отрезок.По.AddMonths(месяцев);
                // Russian plural for the month count: 1, 21 and 31 take месяц; 2 to 4 and 22 to 24
                // take месяца, except 12 to 14; all others take месяцев.
                прогнозДолга += $"; при таком темпе закроется примерно через {месяцев} {(месяцев % 10 == 1 && месяцев % 100 != 11 ? "месяц" : месяцев % 10 is >= 2 and <= 4 && месяцев % 100 is < 12 or > 14 ? "месяца" : "месяцев")} ({когда.ToString("MMMM yyyy", ру)})";
            }
            прогнозДолга += ".";
        }

        // Only the added sections change; the basic part from СобратьОсновное is carried over by
        // the with-expression.
        return справка with
        {
            Сравнение = сравнение,
            ПояснениеСравнения = сравнение.Count == 0 ? string.Empty : $"«{обычноЗа}» — середина шести прошлых, без пустых. Переводы между своими счетами входят и в «пришло», и в «ушло».",
            Остаток = все0 ? new List<ТочкаЛинии>() : остаток,
            ЗнаковОстатка = р.Знаков,
            ИтогОстатка = итогОстатка,
            ПрогнозДолга = прогнозДолга,
        };
    }

    /// <summary>Основа справки: у счёта — на начало, пришло и ушло по частям и на конец в его валюте; у группы
    /// и итога — суммы строки в основной валюте.</summary>
    private СправкаДвижения СобратьОсновное(СтрокаДвиженияСчёта строка)
    {
        string период = $"с {_отрезок.С:dd.MM.yyyy} по {_отрезок.По:dd.MM.yyyy}";
        // Account rows read their own ДвижениеСчёта so the справка can show the breakdown in the
        // account's currency. If no entry is found, the row falls through to the group branch.
        if (строка.СчётИд is { } ид && _посчитано.FirstOrDefault(х => х.СчётИд == ид) is { } с)
        {
            string Д(long сумма) => (сумма < 0 ? "−" : string.Empty) + Деньги.Показать(Math.Abs(сумма), с.Знаков, false) + (с.Символ.Length > 0 ? " " + с.Символ : string.Empty);
            var сведения = new List<СведениеДвижения> { new("На начало", Д(с.НаНачало), false, с.НаНачало < 0, false) };
            сведения.Add(new("Пришло", Д(с.Пришло), true, false, false));
            // Нулевые части пропускаются.
            void Блок(string подпись, long сумма, string знак)
            {
                if (сумма != 0) сведения.Add(new СведениеДвижения(подпись, знак + Д(сумма), false, false, true));
            }
            Блок("доходы", с.Доходы, "+");
            Блок("переводы на счёт", с.ПереводыНа, "+");
            Блок("начальный остаток, переоценка", с.ПрочееПлюс, "+");
            сведения.Add(new("Ушло", Д(с.Ушло), true, false, false));
            Блок("расходы", с.Расходы, "−");
            Блок("переводы со счёта", с.ПереводыС, "−");
            Блок("начальный остаток, переоценка", с.ПрочееМинус, "−");
            сведения.Add(new СведениеДвижения("На конец", Д(с.НаКонец), true, с.НаКонец < 0, false));
            // The last argument is true here and false for group and total rows. The note appears
            // only when nothing came in or went out.
            return new(с.Название, период + (с.Архивный ? " · счёт в архиве" : string.Empty), сведения, с.Пришло == 0 && с.Ушло == 0 ? "За этот период по счёту ничего не происходило." : string.Empty, true);
        }
        // Group and total rows reuse the texts already formatted on the row, which are in the base
        // currency.
        var строки = new List<СведениеДвижения>
        {
            new("На начало", строка.НаНачало, false, false, false),
            new("Пришло", строка.Пришло, true, false, false),
            new("Ушло", строка.Ушло, true, false, false),
            new("На конец", строка.НаКонец, true, строка.Минус, false),
        };
        string пояснение = строка.Итог ? "Все счета вместе, в основной валюте. Переводы между своими счетами входят и в «пришло», и в «ушло»." : $"Счетов в группе: {строка.Счетов}. Суммы — в основной валюте; выберите счёт, чтобы увидеть, из чего они сложились.";
        return new(строка.Название, период, строки, пояснение, false);
    }

    /// <summary>
    /// Пусто has no setter; Собрать raises its change notification after rebuilding Строки.
    /// </summary>
    public bool Пусто => Строки.Count == 0;

    /// <summary>Подпись отрезка и валюты над таблицей.</summary>
    public string Подпись
    {
        get => _подпись;
        private set => SetProperty(ref _подпись, value);
    }

    /// <summary>Переход к операциям счёта за отрезок.</summary>
    public Action<Guid, Отрезок>? ПоказатьЗаписи { get; set; }

    public Отрезок Отрезок
    {
        get => _отрезок;
        set
        {
            // A new period is reread only while the page is active; otherwise the reread waits
            // until Активен is switched on.
            if (SetProperty(ref _отрезок, value) && _активен) Перечитать();
        }
    }

    /// <summary>Пока страница активна, смена отрезка перечитывает движения; включение перечитывает сразу.</summary>
    public bool Активен
    {
        get => _активен;
        set
        {
            // Setting the same value again does nothing, so only a switch from off to on triggers
            // Перечитать.
            if (_активен != value)
            {
                _активен = value;
                if (value) Перечитать();
            }
        }
    }

    /// <summary>Только с движением — список строк собирается заново, считать заново ничего не нужно.</summary>
    public bool ТолькоСДвижением
    {
        get => _толькоСДвижением;
        // Rebuilds from the cached _посчитано and _обороты with a fresh context; the movement
        // service is not called again.
        set { if (SetProperty(ref _толькоСДвижением, value)) Собрать(); }
    }

    /// <summary>Показать операции счёта строки; у группы и итога переход не работает.</summary>
    public void Показать(СтрокаДвиженияСчёта строка)
    {
        // Passes the current period along with the account id, so the target list shows the same
        // dates.
        if (строка.СчётИд is { } ид) ПоказатьЗаписи?.Invoke(ид, _отрезок);
    }

    /// <summary>Перечитать движения, если посчитанное для отрезка устарело.</summary>
    public void Перечитать()
    {
        // Skipped when Свежесть reports the period as current. Otherwise the token from Начать is
        // taken before computing and handed back with the period afterwards.
        if (_свежесть.Свежо(_отрезок)) return;
        var привязка = _свежесть.Начать();
        ПеречитатьВнутри();
        _свежесть.Посчитано(привязка, _отрезок);
    }

    /// <summary>Сбросить то, что уже посчитано, и перечитать — кнопка «Пересчитать».</summary>
    public void ПеречитатьЗаново()
    {
        _свежесть.Сбросить();
        Перечитать();
    }

    /// <summary>
    /// Calls the service once for the period and once for all turnover windows, then builds the
    /// view from both using the same context.
    /// </summary>
    private void ПеречитатьВнутри()
    {
        // Counts every actual recomputation; calls skipped as current are not counted.
        Подсчётов++;
        using var база = _сессия.СоздатьКонтекст();
        var службаДвижений = new СлужбаДвиженияСчетов(база);
        _посчитано = службаДвижений.Посчитать(_отрезок.С, _отрезок.По);
        // Окна оборотов: отрезок для сравнения, шесть прошлых отрезков и хвосты от конца каждого из
        // двенадцати прошлых месяцев до конца выбранного отрезка.
        var прошлый = ПрошлыйДляСравнения(_отрезок);
        _отрезкиОборотов = [ОкноОборотов(прошлый, _отрезок)];
        var назад = _отрезок;
        // Each step moves one period back with Назад and pairs it with the later period, so a
        // window comes out empty wherever the earlier period does not end before the later one
        // starts.
        for (int и = 0; и < Прошлых; и++) { var окно = назад.Назад(); _отрезкиОборотов.Add(ОкноОборотов(окно, назад)); назад = окно; }
        // Range 1..12 reversed yields offsets 12 down to 1, so the earliest month end comes first.
        // A period ending 15 March gives month ends from the end of March a year earlier through
        // the end of February.
        _концыМесяцев = Enumerable.Range(1, Месяцев).Reverse().Select(и =>
        {
            var кон = _отрезок.По.AddMonths(-и);
            return new DateOnly(кон.Year, кон.Month, DateTime.DaysInMonth(кон.Year, кон.Month));
        }).ToList();
        // Each tail runs from the day after a month end to the period end; its net turnover later
        // takes the closing balance back to that month end.
        foreach (var конец in _концыМесяцев) _отрезкиОборотов.Add((конец.AddDays(1), _отрезок.По));
        _обороты = службаДвижений.Обороты(_отрезкиОборотов);
        Собрать(база);
    }

    private void Собрать()
    {
        using var база = _сессия.СоздатьКонтекст();
        Собрать(база);
    }

    private void Собрать(КонтекстБазы база)
    {
        var курсы = new СлужбаКурсов(база);
        var базовая = курсы.Базовая;
        // Without a base currency, amounts keep two digits and no symbol and are not converted.
        int знаковБазы = базовая?.ЗнаковПослеЗапятой ?? 2;
        string символБазы = базовая is null ? string.Empty : базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код;
        // Группы — счета-группы; движения входящих в них счетов сводятся по ним.
        var группы = база.Счета.AsNoTracking().Where(с => с.ЭтоГруппа).ToDictionary(с => с.Ид);
        // От группы вверх по родителям, корень — первым; на родителе, которого нет среди групп, подъём кончается.
        List<Guid> Предки(Guid? родитель)
        {
            var список = new List<Guid>();
            while (родитель is { } ид && группы.TryGetValue(ид, out var г))
            {
                список.Insert(0, ид);
                родитель = г.РодительИд;
            }
            return список;
        }
        string текст(long с, int знаков, string символ) => (с < 0 ? "−" : string.Empty) + Деньги.Показать(Math.Abs(с), знаков, false) + (символ.Length > 0 ? " " + символ : string.Empty);
        // Colours are looked up only when row tinting is switched on; otherwise every tint
        // receives null.
        var цвета = ПодкраскаСтрок.Включена(база)
            ? ПодкраскаСтрок.ЦветаСчетов(база.Счета.AsNoTracking().ToList())
            : null;
        // Only the display is filtered; the totals below still iterate all of _посчитано.
        var движения = _посчитано.Where(с => !_толькоСДвижением || с.Пришло != 0 || с.Ушло != 0).ToList();
        bool безКурса = false;
        // Converts at the rate on the period end. A missing rate sets безКурса and counts the
        // amount as 0, so totals can still be computed.
        long перевести(long сумма, ДвижениеСчёта с)
        {
            if (базовая is null || с.ЕдиницаИд == базовая.Ид) return сумма;
            if (курсы.Перевести(сумма, с.ЕдиницаИд, базовая.Ид, _отрезок.По) is { } р) return р;
            безКурса = true; return 0;
        }
        var итоги = new Dictionary<Guid, long[]>();
        var общ = new long[4];
        foreach (var д in _посчитано)
        {
            long нач = перевести(д.НаНачало, д), пр = перевести(д.Пришло, д), ух = перевести(д.Ушло, д);
            // The closing value is rebuilt in base currency as start + in − out instead of
            // converting НаКонец; for example, 1000 + 300 − 200 = 1100.
            var снимок = new[] { нач, пр, ух, нач + пр - ух };
            var предки = Предки(д.РодительИд);
            // Every ancestor group, not just the direct parent, accumulates the amount, so a
            // nested account counts in each level's subtotal.
            foreach (var в in предки)
            {
                var накопил = итоги.TryGetValue(в, out var с) ? с : итоги[в] = new long[4];
                for (int к = 0; к < 4; к++) накопил[к] += снимок[к];
            }
            for (int к = 0; к < 4; к++) общ[к] += снимок[к];
        }
        _ряды.Clear();
        var итог = new Ряды(знаковБазы, символБазы);
        _ряды[Guid.Empty] = итог;
        // Счета с оборотами, но без строки за отрезок, — только для рядов справки.
        var вТаблице = _посчитано.Select(с => с.СчётИд).ToHashSet();
        // Accounts with turnovers in some window but no row in _посчитано get zero movement here,
        // so their past turnovers and balances still enter group and total history.
        var скрытыеИд = _обороты.Keys.Where(ид => !вТаблице.Contains(ид)).ToList();
        var единицыИд = база.Единицы.AsNoTracking().ToDictionary(е => е.Ид);
        string подробно(ДвижениеСчёта с) => Подробно(с, с.Знаков, с.Символ);
        // Group accounts are excluded. Digits default to 2, and the symbol falls back to the unit
        // code, as for the base currency.
        var скрытые = база.Счета.AsNoTracking().Where(с => скрытыеИд.Contains(с.Ид) && !с.ЭтоГруппа).ToList()
            .Select(с =>
            {
                var е = единицыИд.GetValueOrDefault(с.ЕдиницаИд);
                return new ДвижениеСчёта(
                    с.Ид, с.Название, с.РодительИд, с.Путь, с.Вид, с.Архивный, с.ЕдиницаИд,
                    е?.ЗнаковПослеЗапятой ?? 2,
                    е is null ? string.Empty : е.Символ.Length > 0 ? е.Символ : е.Код,
                    0, 0, 0, 0, 0, 0, 0);
            });
        foreach (var с in _посчитано.Concat(скрытые))
        {
            var ряд = new Ряды(с.Знаков, с.Символ) { Пришло = с.Пришло, Ушло = с.Ушло };
            var обороты = _обороты.GetValueOrDefault(с.СчётИд);
            if (обороты is not null)
            {
                for (int и = 0; и <= Прошлых; и++) { ряд.ПришлоТогда[и] = обороты[и].Пришло; ряд.УшлоТогда[и] = обороты[и].Ушло; }
            }
            // A month-end balance is the closing balance minus the net turnover after that month
            // end: a closing 1000 with a tail saldo of 300 gives 700. Without turnovers, every
            // month equals the closing balance.
            for (int и = 0; и < Месяцев; и++) ряд.Остатки[и] = с.НаКонец - (обороты is not null ? обороты[Прошлых + 1 + и].Сальдо : 0);
            ряд.Остатки[Месяцев] = с.НаКонец;
            _ряды[с.СчётИд] = ряд;
            // History is converted to base at the rate on the period end, the same rate for every
            // past slot.
            Func<long, long> вБазе = сумма => перевести(сумма, с);
            foreach (var г in Предки(с.РодительИд))
            {
                // Group entries are created on first use, so only groups holding at least one
                // account get history.
                var группа = _ряды.TryGetValue(г, out var есть) ? есть : _ряды[г] = new Ряды(знаковБазы, символБазы);
                группа.Прибавить(ряд, вБазе);
            }
            итог.Прибавить(ряд, вБазе);
        }
        decimal оки(long минорных) => (decimal)минорных / Деньги.Множитель(знаковБазы);
        // The selection is remembered by account id, or by name for group rows, because the rows
        // are rebuilt as new objects.
        var был = _выбранная?.СчётИд;
        var былаГруппа = _выбранная is { СчётИд: null } ? _выбранная.Название : null;
        Строки.Clear();
        _дляКниги.Clear();
        var обход = new HashSet<Guid>();
        foreach (var д in движения)
        {
            decimal вСвоих(long минорных) => (decimal)минорных / Деньги.Множитель(д.Знаков);
            var предки = Предки(д.РодительИд);
            for (int i = 0; i < предки.Count; i++)
            {
                // обход makes each group header appear once, just before the first displayed
                // account beneath it, at its depth from the root.
                if (!обход.Add(предки[i])) continue;
                // Present for the ancestors of every displayed account, since it was filled from
                // all of _посчитано; it therefore includes accounts hidden by ТолькоСДвижением.
                var итоги_ = итоги[предки[i]];
                // Счетов counts accounts of _посчитано at any depth under the group. Group rows
                // pass 96 and account rows pass 64 to Подкраска.Кисть.
                Строки.Add(new СтрокаДвиженияСчёта(null, группы[предки[i]].Название, i, true, false,
                    текст(итоги_[0], знаковБазы, символБазы), текст(итоги_[1], знаковБазы, символБазы),
                    текст(итоги_[2], знаковБазы, символБазы), текст(итоги_[3], знаковБазы, символБазы),
                    string.Empty, итоги_[3] < 0, false)
                { Счетов = _посчитано.Count(х => Предки(х.РодительИд).Contains(предки[i])), ГруппаИд = предки[i]
                , ЗаливкаСтроки = Подкраска.Кисть(цвета?.GetValueOrDefault(предки[i]), 96) });
                // The sheet indents names by three spaces per level and stores group sums as
                // decimals in base-currency whole units, with no breakdown text.
                _дляКниги.Add((new string(' ', i * 3) + группы[предки[i]].Название, оки(итоги_[0]), оки(итоги_[1]), оки(итоги_[2]), оки(итоги_[3]), символБазы, null));
            }
            Строки.Add(new СтрокаДвиженияСчёта(д.СчётИд, д.Название + (д.Архивный ? " (в архиве)" : string.Empty), предки.Count, false, false,
                текст(д.НаНачало, д.Знаков, д.Символ), текст(д.Пришло, д.Знаков, д.Символ), текст(д.Ушло, д.Знаков, д.Символ), текст(д.НаКонец, д.Знаков, д.Символ),
                подробно(д), д.НаКонец < 0, д.Пришло == 0 && д.Ушло == 0) { ЗаливкаСтроки = Подкраска.Кисть(цвета?.GetValueOrDefault(д.СчётИд), 64) });
            // Account rows in the sheet stay in the account's currency and keep its symbol and
            // breakdown.
            _дляКниги.Add((new string(' ', предки.Count * 3) + д.Название + (д.Архивный ? " (в архиве)" : string.Empty), вСвоих(д.НаНачало), вСвоих(д.Пришло), вСвоих(д.Ушло), вСвоих(д.НаКонец), д.Символ, подробно(д)));
        }
        // The total row is added only when at least one account is shown.
        if (движения.Count > 0)
        {
            Строки.Add(new СтрокаДвиженияСчёта(null, "Всего", 0, true, true,
                текст(общ[0], знаковБазы, символБазы), текст(общ[1], знаковБазы, символБазы), текст(общ[2], знаковБазы, символБазы), текст(общ[3], знаковБазы, символБазы),
                "переводы между своими счетами входят и в «пришло», и в «ушло» — на «всего» на конец они не влияют", общ[3] < 0, false));
        }
        if (движения.Count > 0)
        {
            _дляКниги.Add(("Всего", оки(общ[0]), оки(общ[1]), оки(общ[2]), оки(общ[3]), символБазы, null));
        }
        // The currency note appears only when some displayed account is not in the base currency.
        bool безкакихСсылок = базовая is not null && движения.Any(д => д.ЕдиницаИд != базовая.Ид);
        Подпись = $"с {_отрезок.С:dd.MM.yyyy} по {_отрезок.По:dd.MM.yyyy} · только проведённое"
            + (безкакихСсылок ? $" · счета — в своей валюте, итоги — в {символБазы} по курсу на {_отрезок.По:dd.MM.yyyy}" : string.Empty)
            + (безКурса ? " · у части валют курса нет — в итогах они не учтены" : string.Empty)
            + (_толькоСДвижением && движения.Count < _посчитано.Count ? " · счета без движения скрыты, в итогах они есть" : string.Empty);
        OnPropertyChanged(nameof(Пусто));
        // Clearing the field first makes the setter treat the restored row as a change, so Справка
        // is rebuilt against the new data.
        _выбранная = null;
        Выбранная = Строки.FirstOrDefault(с => был is { } ид
            ? с.СчётИд == ид
            : былаГруппа is not null && с.СчётИд is null && с.Название == былаГруппа);
        // When nothing matches, SetProperty saw null replaced by null and did nothing, so Справка
        // is cleared and the change is announced here.
        if (_выбранная is null)
        {
            Справка = null;
            OnPropertyChanged(nameof(Выбранная));
        }
    }

    /// <summary>Строки листа — те же, что на экране, суммы числами.</summary>
    private readonly List<(string, decimal, decimal, decimal, decimal, string, string?)> _дляКниги = new();
    /// <summary>
    /// Writes the rows built by the last Собрать; before any Собрать, the sheet holds only the
    /// title and header rows.
    /// </summary>
    public КнигаXlsx Книга()
    {
        var книга = new КнигаXlsx();
        var лист = книга.ДобавитьЛист("Движение по счетам");
        лист.Ширина(1, 36).Ширина(2, 16).Ширина(3, 16).Ширина(4, 16).Ширина(5, 16).Ширина(6, 8).Ширина(7, 60);
        лист.Строка(true, "Движение по счетам " + Подпись);
        лист.Строка(true, "Счёт", "На начало", "Пришло", "Ушло", "На конец", "Валюта", "Из чего сложилось");
        лист.Закрепить(2);
        foreach (var (назв, нач, пр, ух, кон, сим, под) in _дляКниги) лист.Строка(назв, нач, пр, ух, кон, сим, под);
        return книга;
    }
}
