/*
 * Builds a read-only view of one unit of account for the screen. The constructor reads the unit,
 * the base unit, the unit's accounts and, for non-base units only, its price list, all within one
 * short-lived context. Пересобрать turns those prices into display strings and a set of line
 * points. The four period flags each set _отрезокМесяцев and rebuild. Загрузить fetches rates from
 * the last known price up to today, merges them by date with the stored prices, writes them
 * through СлужбаЕдиниц, reloads and rebuilds, and then calls Изменилась.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Курсы;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Одна единица учёта для экрана: кто она, как укладывается в базовую и
/// как менялась. Отдельно от карточки: здесь только смотрят и подгружают
/// курсы, править нечего.
/// </summary>
public sealed class СправкаЕдиницы : ObservableObject
{
    /// <summary>
    /// Kept so that Загрузить can open its own context later, because the constructor's context is
    /// disposed when the constructor ends.
    /// </summary>
    private readonly СессияБазы _сессия;
    private readonly Guid _ид;
    private readonly string _код;
    private readonly string _кодБазовой;
    /// <summary>
    /// Falls back to 2 when there is no base unit. It is used both as the number of decimals for
    /// formatting and as the argument to Деньги.Множитель when converting stored ЗаОдну values.
    /// </summary>
    private readonly int _знаковБазовой;
    private readonly string _знакБазовой;
    private readonly ВидЕдиницы _вид;

    public СправкаЕдиницы(СессияБазы сессия, Guid ид)
    {
        _сессия = сессия;
        _ид = ид;
        using var контекст = сессия.СоздатьКонтекст();
        var единица = контекст.Единицы.AsNoTracking().Single(е => е.Ид == ид);
        СлужбаЕдиниц служба = new(контекст);
        var базовая = служба.Базовая();

        Название = единица.Название;
        _код = единица.Код;
        // The symbol is appended after " · " only when it is non-empty; otherwise Код is just the
        // bare code.
        Код = единица.Код + (единица.Символ.Length > 0 ? " · " + единица.Символ : string.Empty);
        Базовая = единица.Базовая;
        _вид = единица.Вид;
        _кодБазовой = базовая?.Код ?? string.Empty;
        _знаковБазовой = базовая?.ЗнаковПослеЗапятой ?? 2;
        // The base unit's sign is its symbol, or its code when the symbol is empty, or an empty
        // string when no base unit exists.
        _знакБазовой = базовая is null ? string.Empty :
            (базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код);

        // Group accounts and archived accounts are left out of both the count and the list of
        // names.
        var счета = контекст.Счета.AsNoTracking()
            .Where(с => с.ЕдиницаИд == ид && !с.ЭтоГруппа && !с.Архивный).ToList();
        Счетов = счета.Count == 0
            ? "Счетов в этой единице нет"
            : Слов(счета.Count, "счёт", "счёта", "счетов") + ": " +
              string.Join(", ", счета.Select(с => с.Название));

        // Prices are loaded only for non-base units; a base unit keeps the empty list, and
        // Пересобрать returns before reading it.
        if (!Базовая) _цены = служба.Цены(ид);
        Пересобрать();
    }

    public string Название { get; }
    public string Код { get; }
    public bool Базовая { get; }
    public bool НеБазовая => !Базовая;
    public string Счетов { get; }

    /// <summary>
    /// Линия есть, когда в отрезке две точки и больше.
    /// </summary>
    public bool ЕстьЛиния => Точки.Count >= 2;

    public bool МожноЗагрузить
        => !Базовая && ЗагрузкаКурсов.Можно(_вид, _код);

    public string КнопкаЗагрузки
        => _вид == ВидЕдиницы.Криптовалюта ? "Обновить курс с сервиса курсов" : "Обновить курс с сайта банка";

    public string ПодсказкаЗагрузки
        => "От последней известной цены по сегодня. Программа обратится к " +
           ЗагрузкаКурсов.Куда(_вид) + " один раз, сейчас.";

    /// <summary>
    /// Последняя известная цена в базовой единице.
    /// </summary>
    private string _последний = string.Empty;
    public string Последний
    {
        get => _последний;
        private set => SetProperty(ref _последний, value);
    }

    /// <summary>
    /// На сколько цена выросла или подешевела к той, что была месяц назад.
    /// Пустая строка — когда сравнивать не с чем: цена одна или месяца ещё нет.
    /// </summary>
    private string _изменение = string.Empty;
    public string Изменение
    {
        get => _изменение;
        private set => SetProperty(ref _изменение, value);
    }

    /// <summary>
    /// Падение цены — свой флаг, чтобы шаблон красил его, не разбирая текст.
    /// </summary>
    private bool _изменениеМинус;
    public bool ИзменениеМинус
    {
        get => _изменениеМинус;
        private set => SetProperty(ref _изменениеМинус, value);
    }

    private string _цен = string.Empty;
    public string Цен
    {
        get => _цен;
        private set => SetProperty(ref _цен, value);
    }

    private IReadOnlyList<ТочкаЛинии> _точки = Array.Empty<ТочкаЛинии>();
    public IReadOnlyList<ТочкаЛинии> Точки
    {
        get => _точки;
        private set => SetProperty(ref _точки, value);
    }

    private string _подписьОтрезка = string.Empty;
    public string ПодписьОтрезка
    {
        get => _подписьОтрезка;
        private set => SetProperty(ref _подписьОтрезка, value);
    }

    public int Знаков => _знаковБазовой;

    /// <summary>
    /// Only a true value switches the period; false is ignored. Пересобрать raises all four flags,
    /// so the previously chosen flag reads false afterwards.
    /// </summary>
    public bool Месяц { get => _отрезокМесяцев == 1; set { if (value) { _отрезокМесяцев = 1; Пересобрать(); } } }
    public bool Квартал { get => _отрезокМесяцев == 3; set { if (value) { _отрезокМесяцев = 3; Пересобрать(); } } }
    public bool Год { get => _отрезокМесяцев == 12; set { if (value) { _отрезокМесяцев = 12; Пересобрать(); } } }
    public bool ВсёВремя { get => _отрезокМесяцев == 0; set { if (value) { _отрезокМесяцев = 0; Пересобрать(); } } }

    private string _состояние = string.Empty;
    public string Состояние
    {
        get => _состояние;
        // ЕстьСостояние is computed from _состояние, so it must be raised here by hand.
        private set { SetProperty(ref _состояние, value); OnPropertyChanged(nameof(ЕстьСостояние)); }
    }

    public bool ЕстьСостояние => _состояние.Length > 0;

    private bool _грузим;
    public bool Грузим
    {
        get => _грузим;
        private set { SetProperty(ref _грузим, value); OnPropertyChanged(nameof(НеГрузим)); }
    }

    public bool НеГрузим => !_грузим;

    public Action? Изменилась { init; get; }

    /// <summary>
    /// Отрезок для линии в месяцах; 0 — всё время.
    /// </summary>
    private int _отрезокМесяцев = 12;
    /// <summary>
    /// Пересобрать treats this list as ordered by date: the last element counts as the newest
    /// price, and LastOrDefault finds the latest price on or before the month mark.
    /// </summary>
    private List<ЦенаЕдиницы> _цены = new();

    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// Rebuilds every derived display value from _цены and _отрезокМесяцев. The base unit and an
    /// empty price list each return early with fixed texts and no points.
    /// </summary>
    private void Пересобрать()
    {
        OnPropertyChanged(nameof(Месяц));
        OnPropertyChanged(nameof(Квартал));
        OnPropertyChanged(nameof(Год));
        OnPropertyChanged(nameof(ВсёВремя));

        if (Базовая)
        {
            Последний = "Базовая единица — в ней считается всё";
            Изменение = string.Empty;
            Цен = string.Empty;
            Точки = Array.Empty<ТочкаЛинии>();
            OnPropertyChanged(nameof(ЕстьЛиния));
            return;
        }
        if (_цены.Count == 0)
        {
            Последний = "Цены нет";
            Изменение = МожноЗагрузить
                ? "Загрузите курсы с сайта банка или впишите в карточке."
                : "Впишите цену в карточке единицы.";
            ИзменениеМинус = false;
            Цен = string.Empty;
            Точки = Array.Empty<ТочкаЛинии>();
            OnPropertyChanged(nameof(ЕстьЛиния));
            return;
        }

        // Converts a stored ЗаОдну into a decimal price for one unit by dividing it by the
        // multiplier for the base unit's decimal places.
        decimal за(ЦенаЕдиницы ц) => ц.ЗаОдну / Деньги.Множитель(_знаковБазовой);

        var последняя = _цены[^1];
        // The headline price is for the quoted nominal, not for one unit. For example, a price of
        // 0,25 with Номинал 100 is shown as 25 for 100 of this code.
        decimal заПоследнюю = за(последняя) * последняя.Номинал;
        // A nominal of 1 or less is shown as "1 "; larger nominals get group separators in the
        // ru-RU format.
        string номинал = последняя.Номинал <= 1 ? "1 " : последняя.Номинал.ToString("N0", Русская) + " ";
        Последний = заПоследнюю.ToString("N" + _знаковБазовой, Русская) + " " +
                    _знакБазовой + " за " + номинал + _код;
        Цен = "на " + последняя.Дата.ToString("d MMMM yyyy", Русская) +
              " · всего цен: " + _цены.Count;

        // Самую позднюю цену не позже месяца назад: в тот самый день курса
        // могло и не быть.
        var месяцНазад = последняя.Дата.AddMonths(-1);
        var вМесяц = _цены.LastOrDefault(ц => ц.Дата <= месяцНазад);
        // A zero price a month back would make the percentage divide by zero, so it is treated the
        // same as having nothing to compare with.
        if (вМесяц is not null && вМесяц.ЗаОдну > 0)
        {
            decimal было = за(вМесяц);
            decimal разница = за(последняя) - было;
            // For example, a price of 80 a month ago and 84 now gives разница 4 and процент 5,
            // shown as "+4… (+5%)". The number of decimals in the difference comes from
            // Деньги.ЗнаковДляЦены. The "0.#" format gives 4,8 for 4,76.
            decimal процент = разница / было * 100;
            int знаков = Деньги.ЗнаковДляЦены(разница, _знаковБазовой);
            Изменение = "За месяц " + (разница >= 0 ? "+" : "−") +
                        Math.Abs(разница).ToString("N" + знаков, Русская) + " (" +
                        (разница >= 0 ? "+" : "−") + Math.Abs(процент).ToString("0.#", Русская) + "%)";
            ИзменениеМинус = разница < 0;
        }
        else Изменение = string.Empty;

        // The window is counted back from the newest price's date, not from today. AddMonths
        // clamps the day, so the 31st minus one month lands on the last day of a shorter month. A
        // value of 0 takes every price.
        DateOnly с = _отрезокМесяцев == 0 ? DateOnly.MinValue : последняя.Дата.AddMonths(-_отрезокМесяцев);
        var взятые = _цены.Where(ц => ц.Дата >= с).ToList();
        Точки = взятые.Select(ц => new ТочкаЛинии(ц.Дата, за(ц))).ToList();
        OnPropertyChanged(nameof(ЕстьЛиния));
        // Fewer than two prices in the window yields a warning instead of a count, matching
        // ЕстьЛиния.
        ПодписьОтрезка = (_отрезокМесяцев switch
        {
            1 => "за месяц",
            3 => "за квартал",
            12 => "за год",
            _ => "за всё время",
        }) + (взятые.Count < 2 ? " — цен мало, линии не выйдет" : $" · {взятые.Count} цен");
    }

    /// <summary>
    /// Runs on the caller's context. Грузим blocks repeated starts, and the finally block always
    /// clears it, including on early returns.
    /// </summary>
    public async Task Загрузить()
    {
        if (Грузим || !МожноЗагрузить) return;
        Грузим = true;
        Состояние = "Обращаюсь к " + ЗагрузкаКурсов.Куда(_вид) + "…";
        try
        {
            DateOnly сегодня = DateOnly.FromDateTime(DateTime.Today);
            // With no prices, the fetch starts a year back. Otherwise it starts the day after the
            // last price, except for cryptocurrency, where it starts on that same day so that
            // day's rate is fetched again.
            DateOnly с = _цены.Count == 0 ? сегодня.AddYears(-1) : _цены[^1].Дата.AddDays(_вид == ВидЕдиницы.Криптовалюта ? 0 : 1);
            // Reached when the last stored price is already dated today for a non-crypto unit.
            if (с > сегодня) { Состояние = "Курс уже на сегодня."; return; }

            // Сервер курсов держит историю за год: запрос на больший срок он
            // отвергает целиком, так что отрезаем сами — остальное можно
            // ввести вручную.
            if (_вид == ВидЕдиницы.Криптовалюта && с < сегодня.AddDays(-364))
                с = сегодня.AddDays(-364);

            var итог = await ЗагрузкаКурсов.Загрузить(_вид, _код, _кодБазовой, с, сегодня);
            if (!итог.Удалось) { Состояние = итог.Сообщение; return; }

            // Opens a fresh context, because the one from the constructor no longer exists.
            using var контекст = _сессия.СоздатьКонтекст();
            СлужбаЕдиниц служба = new(контекст);
            // Хранимые цены делим на множитель — к тому же виду, в каком
            // пришли загруженные.
            var старые = _цены.Where(ц => ц.ЗаОдну > 0).Select(ц =>
                (ц.Дата, ц.ЗаОдну / Деньги.Множитель(_знаковБазовой), ц.Источник))
                .ToList().ToDictionary(ц => ц.Дата);
            // A fetched rate replaces a stored price on the same date, and takes the source
            // reported for this kind of unit. Stored prices with ЗаОдну of 0 or less are not in
            // the list passed to ЗаписатьЦены.
            foreach (var (дата, курс) in итог.Курсы)
                старые[дата] = (дата, курс, ЗагрузкаКурсов.Источник(_вид));

            var итогЗаписи = служба.ЗаписатьЦены(_ид,
                старые.Values.OrderBy(ц => ц.Дата).ToList());
            if (!итогЗаписи.Удалось)
            {
                Состояние = string.Join(" ", итогЗаписи.Возражения.Select(в => в.Текст));
                return;
            }

            // Prices are reread from the database rather than taken from the merged list, so _цены
            // holds the stored form that the function за expects.
            _цены = служба.Цены(_ид);
            Пересобрать();
            Состояние = итог.Сообщение;
            // Raised only after a successful write, so the owner can refresh its own view.
            Изменилась?.Invoke();
        }
        catch (Exception ex) { Состояние = "Не получилось: " + ex.Message; }
        finally { Грузим = false; }
    }

    /// <summary>
    /// Picks the Russian plural form. Endings 11–14 take the third form, an ending of 1 takes the
    /// first, and endings 2–4 take the second. For example, 21 gives "21 счёт", 12 gives "12
    /// счетов" and 23 gives "23 счёта".
    /// </summary>
    private static string Слов(int n, string один, string два, string пять)
        => n % 100 is >= 11 and <= 14 ? $"{n} {пять}" :
           n % 10 == 1 ? $"{n} {один}" :
           n % 10 is >= 2 and <= 4 ? $"{n} {два}" : $"{n} {пять}";
}
