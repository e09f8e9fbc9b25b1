/*
 * Drives the product side of the app: it reads per-product rows for the chosen period, builds them
 * into a tree, flattens that tree into the visible list, and keeps a card for the selected product
 * or a summary of all products. Перечитать is the entry point. It asks Свежесть whether the period
 * and archive flag changed, recounts in ПеречитатьВнутри if needed, then calls Разложить, which
 * rebuilds Строки, restores the selection by id and refreshes the card through ОбновитьСправку.
 * Every database access opens its own context from the session and disposes it on return. The
 * archive, delete and delete-movement commands call the product service and reread only when it
 * reports success.
 */
using System.Collections.ObjectModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Controls;
using Avalonia.Media;
using System.IO;

namespace CybeRio.App.ViewModels;

/// <summary>Сторона товара — <i>Товар</i>.</summary>
public sealed class ДелоМодель : ObservableObject
{
    /// <summary>
    /// Source of every context in this class: each method creates a short-lived context from the
    /// session and disposes it.
    /// </summary>
    private readonly CybeRio.Data.Открытие.СессияБазы _сессия;
    /// <summary>
    /// Tree roots from the last recount. Разложить flattens them into Строки, and searches and
    /// sorts walk them.
    /// </summary>
    private List<УзелТовара> _корни = [];
    /// <summary>
    /// Ids of collapsed nodes, passed into УзелТовара.Собрать so that collapsing survives a
    /// recount. Only Переключить and СвернутьВсё change it.
    /// </summary>
    private readonly HashSet<Guid> _свёрнутые = [];
    private string _поиск = string.Empty;
    /// <summary>
    /// Backing field of Выбранный. Разложить writes it directly and raises the notifications
    /// itself, so the setter's card refresh does not run at that point.
    /// </summary>
    private УзелТовара? _выбранный;
    private bool _показыватьАрхивные;
    private string _подвал = string.Empty;
    private string _итог = string.Empty;
    private string _заОтрезок = string.Empty;
    private string _единица = string.Empty;
    /// <summary>
    /// Digits after the decimal point for money, taken from the base unit. It stays 2 when no unit
    /// is flagged as base.
    /// </summary>
    private int _знаков = 2;
    /// <summary>Посчитанные строки — чтобы перечитать справку без пересчёта.</summary>
    private IReadOnlyList<CybeRio.Data.СтрокаТовара> _строки = [];
    /// <summary>Единица учёта каждого товара по его коду — чтобы подписать количества в журнале.</summary>
    private Dictionary<Guid, string> _единицыТоваров = [];
    /// <summary>
    /// The constructor sets it to the first entry of Периоды, "Этот месяц".
    /// </summary>
    private ПунктПериода _период;
    private СправкаТовара? _справка;
    /// <summary>
    /// Records which (period, archive flag) key was last counted, so Перечитать can skip a recount
    /// that would change nothing.
    /// </summary>
    private readonly Свежесть _свежесть;

    /// <summary>Сколько раз товары пересчитывались: счётчик для теста, который смотрит, что «Товар» сам не пересобирается.</summary>
    public int Подсчётов { get; private set; }
    /// <summary>
    /// True only while Разложить clears and refills Строки. Any Выбранный assignment during that
    /// window skips the card rebuild, because Разложить rebuilds the card once at its end.
    /// </summary>
    private bool _раскладываем;
    private static readonly System.Globalization.CultureInfo Русская =
        System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>Значок и снимок каждого места — по ним строится вкладка «По местам».</summary>
    private readonly Dictionary<Guid, (Значок разбивка, Avalonia.Media.Imaging.Bitmap? снимок)> _видМест = [];
    /// <summary>Ширина, до которой ужимаются снимки мест и товаров в списке.</summary>
    private const int ШиринаЗначка = 64;

    /// <summary>
    /// A place id found in _видМест gets its stored icon and picture, and the icon falls back to
    /// the "shop" contact icon when none is stored. A null id, or an id missing from _видМест, gets
    /// the main rail icon and no picture.
    /// </summary>
    private СтрокаМестаПоказ МестоПоказом(Guid? местоИд, string название, string остаток)
    {
        if (местоИд is { } ид && _видМест.TryGetValue(ид, out var вид))
            return new СтрокаМестаПоказ(название, остаток, вид.разбивка ?? Значки.Найти(Значки.Контакты, "shop"), вид.снимок);
        // Остаток без места — со значком главной.
        return new СтрокаМестаПоказ(название, остаток, Значки.Рельса.Главная, null);
    }

    /// <summary>Остатки по местам: строки без места идут первыми, остальные — по названию места.</summary>
    private List<СтрокаМестаПоказ> МестаПоказом(IEnumerable<CybeRio.Data.ОстатокВМесте> поМестам) =>
        поМестам.Where(м => м.Остаток != 0)
            .GroupBy(м => м.МестоИд ?? Guid.Empty)
            .OrderBy(г => г.Key != Guid.Empty ? 1 : 0).ThenBy(г => г.First().Место)
            .Select(г => МестоПоказом(г.Key == Guid.Empty ? null : г.Key, г.First().Место,
                УзелТовара.Словами(г.GroupBy(м => м.Единица)
                    .ToDictionary(у => у.Key, у => у.Sum(м => м.Остаток)), false)))
            .ToList();

    /// <summary>
    /// Loads nothing by itself. Перечитать must run before Строки or Справка hold anything.
    /// </summary>
    public ДелоМодель(CybeRio.Data.Открытие.СессияБазы сессия)
    {
        _сессия = сессия;
        _свежесть = new Свежесть(сессия);
        _период = Периоды[0];
    }

    /// <summary>С какого и по какое число считается сводка.</summary>
    public System.Collections.Generic.IReadOnlyList<ПунктПериода> Периоды { get; } =
    [
        new("Этот месяц", сегодня => (new(сегодня.Year, сегодня.Month, 1), сегодня)),
        new("Прошлый месяц", сегодня =>
        {
            // For a day in month M, the start is the 1st of M−1. The end is one day before the 1st
            // of M, so the real length of the month is kept, including a 29-day February.
            var начало = new System.DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(-1);
            return (начало, начало.AddMonths(1).AddDays(-1));
        }),
        new("Этот год", сегодня => (new(сегодня.Year, 1, 1), сегодня)),
        new("Всё время", сегодня => (new(1900, 1, 1), сегодня)),
    ];

    /// <summary>Все места, куда может лечь товар.</summary>
    public System.Collections.Generic.IReadOnlyList<CybeRio.Data.ПунктМеста> Места { get; private set; } = [];

    /// <summary>
    /// The same collection instance is cleared and refilled by Разложить and never replaced, so
    /// bindings stay attached to it.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<УзелТовара> Строки { get; } = new();
    public ПунктПериода Период
    {
        get => _период;
        set
        {
            // SetProperty returns false for an equal value, so picking the same period again does
            // not reread.
            if (SetProperty(ref _период, value))
            {
                Перечитать();
            }
        }
    }

    public УзелТовара? Выбранный
    {
        get => _выбранный;
        set
        {
            // On an unchanged value nothing happens: no dependent notifications and no card
            // rebuild.
            if (!SetProperty(ref _выбранный, value)) return;
            OnPropertyChanged(nameof(ЕстьВыбор));
            OnPropertyChanged(nameof(МожноУдалить));
            OnPropertyChanged(nameof(ПодписьАрхива));
            if (!_раскладываем) ОбновитьСправку();
        }
    }

    public bool ЕстьВыбор => Выбранный is not null;

    /// <summary>Удалить можно только лист без остатка и без строк, что его тронули.</summary>
    public bool МожноУдалить
    {
        get
        {
            // All of these must hold before the database is queried: the node is a leaf, it has
            // its own row, that row has zero stock and the row has no per-place entries. Otherwise
            // the answer is false at once.
            if (Выбранный is not { ЕстьДети: false, Своя: { } своя } || своя.ОстатокШт != 0 || своя.ПоМестам.Count != 0) return false;

            // Opens a new context on every read. Because Разложить and the Выбранный setter both
            // raise МожноУдалить, each selection change can cost one count query.
            using var контекст2 = СоздатьКонтекст();
            return new CybeRio.Data.СлужбаТоваров(контекст2).СтрокСТоваром(Выбранный!.Ид) == 0;
        }
    }

    public string ПодписьАрхива => Выбранный?.Архивный == true ? "Вернуть из архива" : "В архив";

    public string Поиск
    {
        get => _поиск;
        set
        {
            // Раскладка не пересчитывается — считать мелочёвку ради каждой буквы не к чему.
            if (SetProperty(ref _поиск, value ?? string.Empty)) Разложить();
        }
    }

    /// <summary>
    /// Unlike Поиск, this flag changes which rows the tree holds, so it goes through a full reread
    /// instead of only a relayout.
    /// </summary>
    public bool ПоказыватьАрхивные
    {
        get => _показыватьАрхивные;
        set { if (SetProperty(ref _показыватьАрхивные, value)) Перечитать(); }
    }

    public string Подвал { get => _подвал; private set => SetProperty(ref _подвал, value); }
    public string Итог { get => _итог; private set => SetProperty(ref _итог, value); }
    public string ЗаОтрезок { get => _заОтрезок; private set => SetProperty(ref _заОтрезок, value); }

    public string Единица { get => _единица; private set => SetProperty(ref _единица, value); }

    // ---- сортировка ---------------------------------------------------------------------------

    /// <summary>Ключ колонки, по которой отсортировано, или пусто — тогда порядок дерева.</summary>
    public string Сортировка => _сортировка;
    /// <summary>
    /// Empty means tree order. Otherwise it holds one of the keys passed by the column headers.
    /// </summary>
    private string _сортировка = string.Empty;
    /// <summary>
    /// Direction for a freshly chosen column. Сортировать sets it back to true whenever the column
    /// changes.
    /// </summary>
    private bool _сортУбыв = true;

    // Заголовок помнит направление, а не просто число колонки — иначе после переключения
    // вкладки не узнать знак, с каким его перерисовывать.
    public string ШапкаТовар => Метка("название", "ТОВАР");
    public string ШапкаОстаток => Метка("остаток", "ОСТАТОК");
    public string ШапкаВТоваре => Метка("втоваре", "В ТОВАРЕ");
    public string ШапкаПоПрайсу => Метка("попрайсу", "ПО ПРАЙСУ");
    public string ШапкаЗаработано => Метка("заработано", "ЗАРАБОТАНО");

    /// <summary>Колонка прайса есть, только пока у какого-то товара по нему что-то видно.</summary>
    public bool ЕстьПрайс
    {
        get => _естьПрайс;
        private set => SetProperty(ref _естьПрайс, value);
    }
    private bool _естьПрайс;
    /// <summary>
    /// The price column is 130 wide or collapsed to 0. It is computed from _естьПрайс, so
    /// ПеречитатьВнутри raises its notification by hand.
    /// </summary>
    public Avalonia.Controls.GridLength ШиринаПрайса =>
        _естьПрайс ? new(130) : new(0);

    /// <summary>
    /// For example, with _сортировка "остаток" and descending order, the label reads "ОСТАТОК ▾".
    /// Every other column keeps its bare label.
    /// </summary>
    private string Метка(string ключ, string подпись) =>
        _сортировка == ключ ? подпись + (_сортУбыв ? " ▾" : " ▴") : подпись;

    /// <summary>
    /// Первый щелчок сортирует по убыванию, второй переворачивает,
    /// третий возвращает по порядку дерева.
    /// </summary>
    public void Сортировать(string ключ)
    {
        // Three clicks on "остаток" step through descending, then ascending, then an empty key,
        // which means tree order. A click on a different column starts that column at descending.
        if (_сортировка != ключ) { _сортировка = ключ; _сортУбыв = true; }
        else if (_сортУбыв) _сортУбыв = false;
        else _сортировка = string.Empty;

        // The header labels are computed properties, so each one is notified explicitly before the
        // rows are relaid.
        OnPropertyChanged(nameof(Сортировка));
        OnPropertyChanged(nameof(ШапкаТовар));
        OnPropertyChanged(nameof(ШапкаОстаток));
        OnPropertyChanged(nameof(ШапкаВТоваре));
        OnPropertyChanged(nameof(ШапкаПоПрайсу));
        OnPropertyChanged(nameof(ШапкаЗаработано));
        Разложить();
    }

    private IEnumerable<УзелТовара> Порядок(IEnumerable<УзелТовара> узлы)
    {
        // Any key not matched above, "заработано" included, sorts by Заработано. Each value is
        // boxed to IComparable so one comparer type fits every column.
        Func<УзелТовара, System.IComparable> ключ = _сортировка switch
        {
            "название" => у => у.Название,
            "остаток" => у => у.Остаток,
            "втоваре" => у => у.ВТоваре,
            "попрайсу" => у => у.ПоПрайсу,
            _ => у => у.Заработано,
        };
        // Handed to УзелТовара.Разложить as the ordering step. Tree order is kept by passing null
        // instead.
        return _сортУбыв ? узлы.OrderByDescending(ключ) : узлы.OrderBy(ключ);
    }

    /// <summary>Карточка выбранного товара или сводка по всем товарам.</summary>
    public СправкаТовара? Справка
    {
        get => _справка;
        private set
        {
            // ЕстьСправка is raised even when SetProperty saw no change. That is harmless, because
            // it depends only on this value.
            SetProperty(ref _справка, value);
            OnPropertyChanged(nameof(ЕстьСправка));
        }
    }

    public bool ЕстьСправка => _справка is not null;

    /// <summary>
    /// Public so that callers can work on the same database file. The caller owns and disposes the
    /// returned context.
    /// </summary>
    public CybeRio.Data.КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    public string ИмяБазы => Path.GetFileNameWithoutExtension(_сессия.Путь);

    /// <summary>Границы выбранного отрезка.</summary>
    public (DateOnly, DateOnly) ГраницыОтрезка()
    {
        return Границы();
    }

    /// <summary>
    /// Recomputed from the current day on each call, so "this month" moves forward when the date
    /// rolls over while the app is open.
    /// </summary>
    private (DateOnly, DateOnly) Границы()
    {
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        return _период.Границы(сегодня);
    }

    /// <summary>
    /// With "Прошлый месяц" the period end is before today, so the end is used. With "Этот месяц"
    /// the end already equals today. Either way the date is never later than today.
    /// </summary>
    private DateOnly НаДату()
    {
        var (_, по) = Границы();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // «Последний день месяца» задним числом смотрел бы будущее — дата отпечатка не
        // больше сегодняшней.
        return по < сегодня ? по : сегодня;
    }

    /// <summary>
    /// Passing встатьНа always forces a recount and then selects that id. Without it, the recount
    /// is skipped when Свежесть reports the current (period, archive flag) key as fresh. The token
    /// from Начать is handed back to Посчитано together with that key.
    /// </summary>
    public void Перечитать(Guid? встатьНа = null)
    {
        // Если ни отрезок, ни показ архивных не менялись и база та же — пересчитывать нечего.
        if (встатьНа is null && _свежесть.Свежо((_период, _показыватьАрхивные))) return;
        var ключ = _свежесть.Начать();
        ПеречитатьВнутри(встатьНа);
        _свежесть.Посчитано(ключ, (_период, _показыватьАрхивные));
    }

    /// <summary>
    /// Clears the freshness record first, so the recount runs even when the period and flag are
    /// unchanged.
    /// </summary>
    public void ПеречитатьЗаново(Guid? встатьНа = null)
    {
        _свежесть.Сбросить();
        Перечитать(встатьНа);
    }

    private void ПеречитатьВнутри(Guid? встатьНа)
    {
        // Counts actual recounts only. Calls skipped by Перечитать do not reach this line.
        Подсчётов++;
        // An explicit target wins over the current selection. The id is kept because the node
        // objects are replaced below.
        var был = встатьНа ?? Выбранный?.Ид;
        using var контекст = _сессия.СоздатьКонтекст();
        ЕдиницаУчёта? учёт = (from e in контекст.Единицы.AsNoTracking() where e.Базовая select e).AsNoTracking().FirstOrDefault();
        _знаков = учёт?.ЗнаковПослеЗапятой ?? 2;
        // The symbol is preferred, the unit code is used when the symbol is empty, and the result
        // is empty when there is no base unit. Д appends this after every money amount.
        Единица = учёт is null ? string.Empty : учёт.Символ.Length > 0 ? учёт.Символ : учёт.Код;
        var (от, по) = Границы();
        var службаТоваров = new СлужбаТоваров(контекст);
        _строки = службаТоваров.Посчитать(от, по);
        // Each ТоварИд must occur once in _строки, since ToDictionary throws on a duplicate key.
        // Показ uses this map to label quantities in the journal.
        _единицыТоваров = _строки.ToDictionary(х => х.ТоварИд, х => х.Единица);
        // Места is filled from the list returned for false. Icons are built below from the list
        // returned for true, and entries with no id are skipped.
        Места = службаТоваров.Места(false);
        // Cleared first so that places gone since the last recount do not keep stale icons or
        // pictures.
        _видМест.Clear();
        foreach (var место in службаТоваров.Места(true).Where(м => м.Ид is not null))
        {
            var вид = Значки.Найти(Значки.Контакты, место.Значок);
            // A picture is opened, scaled to ШиринаЗначка, only when the place reports having one.
            // Otherwise only the icon is kept.
            _видМест[место.Ид!.Value] = (вид, место.ЕстьКартинка
                ? ФотоМашины.Открыть(место.Ид.Value, службаТоваров.КартинкаМеста(место.Ид.Value), ШиринаЗначка) : null);
        }
        var значки = (from т in контекст.Товары.AsNoTracking() select т).AsNoTracking()
            .ToDictionary(т => т.Ид, т => т.Значок);
        var картинки = службаТоваров.Картинки();
        // Картинка открывается по узлу, а не здесь заранее: иначе каждый пересчёт
        // разбирал бы снимок каждого товара — дорого, когда их много.
        _корни = УзелТовара.Собрать(_строки,
            ид => картинки.TryGetValue(ид, out var байты) ? ФотоМашины.Открыть(ид, байты, ШиринаЗначка) : null,
            значки, _знаков, ПоказыватьАрхивные, _свёрнутые, НаДату());
        var итог = CybeRio.Data.СлужбаТоваров.Итог(_строки);
        var архивных = _строки.Count(х => х.Архивный);
        // With 10 rows of which 2 are archived, this reads "Товаров: 8   ·   В архиве: 2". The
        // archive part is omitted when the count is zero.
        Подвал = $"Товаров: {_строки.Count - архивных}" + (архивных > 0 ? $"   ·   В архиве: {архивных}" : string.Empty);
        ЕстьПрайс = итог.ЕстьПрайс;
        OnPropertyChanged(nameof(ШиринаПрайса));
        // A sort on the price column is dropped once that column disappears, so the list does not
        // stay sorted by a hidden value.
        if (!ЕстьПрайс && _сортировка == "попрайсу") { _сортировка = string.Empty; OnPropertyChanged(nameof(Сортировка)); }
        // The price and markup parts appear only when some product has a price. Markup goes
        // through Знак so that a negative value keeps a proper minus sign.
        Итог = _строки.Count == 0
            ? "Товаров пока нет"
            : "В товаре " + Д(итог.ВТоваре) + (итог.ЕстьПрайс
                ? "   ·   по прайсу " + Д(итог.ПоПрайсу) + "   ·   наценка в остатке " + Знак(итог.НаценкаВОстатке)
                : string.Empty);
        ЗаОтрезок = _строки.Count == 0
            ? string.Empty
            : _период.Название + $": продано на {Д(итог.Продажи)}, заработано {Знак(итог.Заработано)}";
        // справкуВсегда forces a card rebuild even when the selection did not change, because the
        // numbers behind the card did.
        Разложить(был, справкуВсегда: true);
    }

    /// <summary>Сумма в деньгах базы, с её единицей.</summary>
    private string Д(long сумма) =>
        Деньги.Показать(сумма, _знаков) + (Единица.Length > 0 ? " " + Единица : string.Empty);

    /// <summary>
    /// A value of −1500 is shown as "−" followed by Д(1500), so the sign sits before the amount and
    /// the unit.
    /// </summary>
    private string Знак(long сумма) => (сумма < 0 ? "−" : string.Empty) + Д(Math.Abs(сумма));

    /// <summary>Количество по-русски, с разрядами и до трёх знаков после запятой.</summary>
    private static string Ш(decimal к)
    {
        // ru-RU puts a space-like group separator and a decimal comma, keeps up to three decimals
        // and drops trailing zeros. For example, 1234.5 becomes "1 234,5".
        return к.ToString("#,0.###", Русская);
    }

    /// <summary>Единое место склейки числа и меры: штуки не подписываются.</summary>
    private static string Ш(decimal к, string единица) =>
        Ш(к)
        + (единица is "" or "шт" ? string.Empty : " " + единица);

    // ---- древо ----

    /// <summary>Сохранить выбор на месте пересборки от обновлений — если строка ещё есть.</summary>
    private void Разложить(Guid? встатьНа = null, bool справкуВсегда = false)
    {
        // Captured before Строки is cleared so that the final check can tell whether the selection
        // really changed.
        var прежний = _выбранный?.Ид;
        var встаю = встатьНа ?? прежний;

        // A non-empty trimmed query shows every matching node at any depth, ignoring collapse and
        // sort. An empty query shows the tree through УзелТовара.Разложить.
        var искомое = _поиск.Trim();
        Func<УзелТовара, bool> по = у => ПоискВДереве.Совпадает(у.Название, искомое);
        _раскладываем = true;
        try
        {
            Строки.Clear();

            Func<IEnumerable<УзелТовара>, IEnumerable<УзелТовара>>? порядок =
                _сортировка.Length == 0 ? null : Порядок;
            IEnumerable<УзелТовара> узлы = искомое.Length > 0
                ? ВсеУзлы(_корни).Where(по)
                : УзелТовара.Разложить(_корни, порядок);
            foreach (var у in узлы)
                Строки.Add(у);
        }
        finally { _раскладываем = false; }

        // The selection survives only if a row with the same id is still visible. Otherwise it
        // becomes null, for example when a search hides the selected product.
        _выбранный = встаю is null ? null : Строки.FirstOrDefault(у => у.Ид == встаю);
        OnPropertyChanged(nameof(Выбранный));
        OnPropertyChanged(nameof(ЕстьВыбор));
        OnPropertyChanged(nameof(МожноУдалить));
        OnPropertyChanged(nameof(ПодписьАрхива));
        // Typing a query that keeps the same product selected takes this exit, so no movement
        // query runs. A recount passes справкуВсегда and never exits here.
        if (!справкуВсегда && _выбранный?.Ид == прежний && Справка is not null) return;
        ОбновитьСправку();
    }

    /// <summary>Все узлы дерева подряд, вместе с вложенными.</summary>
    private static IEnumerable<УзелТовара> ВсеУзлы(IEnumerable<УзелТовара> узлы)
    {
        // Pre-order, depth first: each parent comes before its children. Collapsed children are
        // included, which search and СвернутьВсё rely on.
        foreach (var у in узлы)
        {
            yield return у;
            foreach (var р in ВсеУзлы(у.Дети)) yield return р;
        }
    }

    /// <summary>Свернуть или развернуть узел; свёрнутые помнятся между пересчётами.</summary>
    public void Переключить(УзелТовара узел)
    {
        // The flag is set on the live node and recorded in _свёрнутые, so the next Собрать
        // rebuilds the node in the same state.
        узел.Развёрнут = !узел.Развёрнут;
        if (узел.Развёрнут) _свёрнутые.Remove(узел.Ид);
        else _свёрнутые.Add(узел.Ид);
        Разложить();
    }

    public void СвернутьВсё(bool свернуть)
    {
        // Every node is touched, leaves included, so _свёрнутые may also hold ids of nodes without
        // children.
        foreach (var у in ВсеУзлы(_корни))
        {
            у.Развёрнут = !свернуть;
            if (свернуть) _свёрнутые.Add(у.Ид);
            else _свёрнутые.Remove(у.Ид);
        }
        Разложить();
    }

    private void ОбновитьСправку()
    {
        using var контекст = _сессия.СоздатьКонтекст();
        var службаТоваров = new СлужбаТоваров(контекст);
        var (от, по) = Границы();
        // A null id asks for movements of all products. The same list feeds both the summary card
        // and a product card.
        var движение = службаТоваров.Движение(Выбранный?.Ид, от, по).ToList();
        Dictionary<Guid, string>? цвета = null;
        Dictionary<(Guid Операция, Guid Товар), Guid>? статьиЧастей = null;
        // Coloring work runs only when the setting is on. It loads the splits of the listed
        // operations that carry a product, plus the article colors.
        if (CybeRio.Data.Настройки.ПодкраскаСтрок.Включена(контекст))
        {
            var записи = движение.Where(д => д.ОперацияИд is not null).Select(д => д.ОперацияИд!.Value).Distinct().ToList();
            var статьи = контекст.Разбиения.AsNoTracking().Where(р => записи.Contains(р.ОперацияИд) && р.ТоварИд != null)
                .Select(р => new { Операция = р.ОперацияИд, Товар = р.ТоварИд!.Value, р.СтатьяИд }).ToList();
            // When one operation has several splits for the same product, the first split's
            // article decides the color.
            статьиЧастей = статьи.GroupBy(р => (р.Операция, р.Товар)).ToDictionary(г => г.Key, г => г.First().СтатьяИд);
            цвета = CybeRio.Data.Настройки.ПодкраскаСтрок.ЦветаСтатей(контекст.Статьи.AsNoTracking().ToList());
        }
        var строки = движение.Select(д =>
        {
            var показ = Показ(д);
            // Подкраска — по статье той части записи, что относится к этому товару.
            if (цвета is null || д.ОперацияИд is not { } ид
                || статьиЧастей?.GetValueOrDefault((ид, д.ТоварИд)) is not { } статья)
                return показ;
            // If Кисть returns null for the article's color, the row gets a transparent fill
            // rather than keeping a default one.
            return показ with { ЗаливкаСтроки = Подкраска.Кисть(цвета.GetValueOrDefault(статья), ШиринаЗначка) ?? Avalonia.Media.Brushes.Transparent };
        }).ToList();
        var текущий = Выбранный;
        // No selection means the card sums over every row of _строки, stock grouped by unit.
        if (текущий is null)
        {
            var итог = CybeRio.Data.СлужбаТоваров.Итог(_строки);
            Справка = new СправкаТовара
            {
                Заголовок = "Все товары",
                Подзаголовок = _строки.Count == 0
                    ? "Заведите первый товар или запишите закупку"
                    : "остатки по местам и движение за отрезок",
                Остаток = УзелТовара.Словами(_строки.GroupBy(х => х.Единица)
                    .ToDictionary(г => г.Key, г => г.Sum(х => х.ОстатокШт)), true),
                Стоило = string.Empty,
                ВТоваре = Д(итог.ВТоваре),
                ПоПрайсу = итог.ЕстьПрайс ? Д(итог.ПоПрайсу) : string.Empty,
                ПодсказкаПоПрайсу = итог.ЕстьПрайс
                    ? ПодсказкаПрайса(итог.ПоПрайсу, итог.ВТовареСЦеной,
                        _строки.Count(х => х.ЦенаПродажи is not null && х.ОстатокШт > 0),
                        _строки.Count(х => х.ОстатокШт > 0))
                    : string.Empty,
                ЗаОтрезок = ЗаОтрезокСводкой(),
                Заработано = Знак(итог.Заработано),
                ЗаработаноМинус = итог.Заработано < 0,
                Маржа = Маржа(итог.Заработано, итог.Продажи),
                Скорость = Залежалось(),
                ЧужаяМера = ЧужаяМераСловами(_строки),
                ПоМестам = МестаПоказом(_строки.SelectMany(х => х.ПоМестам)),
                Движение = строки,
            };
            return;
        }
        var своя = текущий.Своя;
        // Путь по родителям: «Группа · Подгруппа».
        var путь = new List<string>();
        // Walks up through _строки to build "Группа · Подгруппа". The walk stops at the first
        // parent id that has no row.
        var родитель = текущий.РодительИд;
        while (родитель is { } рид)
        {
            var строка = _строки.FirstOrDefault(х => х.ТоварИд == рид);
            if (строка is null) break;
            путь.Insert(0, строка.Название);
            родитель = строка.РодительИд;
        }
        var подзаголовок = string.Join(" · ", путь);
        if (текущий.ЕстьДети)
            подзаголовок = (подзаголовок.Length > 0 ? подзаголовок + " · " : string.Empty) + "группа, числа вместе с вложенными";
        string подсказка;
        // The hint is empty when the price value is not positive. A leaf with its own sale price
        // and positive stock gets the full calculation. Groups and other cases get the general
        // explanation.
        if (текущий.ПоПрайсу <= 0)
            подсказка = string.Empty;
        else if (своя is { ЦенаПродажи: { } цена, ОстатокШт: > 0m } && !текущий.ЕстьДети)
            подсказка = $"Остаток {УзелТовара.Словами(текущий.ОстаткиПоЕдиницам, false)} × цена продажи {Д(цена)} = {Д(текущий.ПоПрайсу)}; "
                + $"наценка в остатке {Знак(текущий.ПоПрайсу - текущий.ВТоваре)} — разница с «В товаре». В капитал не идёт.";
        else
            подсказка = "Остаток по прайсу — только у товаров, где цена продажи стоит; наценка в остатке считается по ним же. В капитал не идёт.";
        // The label reads "Стоило за кг" for a non-piece unit, and "Стоило за штуку" when the unit
        // is missing, empty or "шт".
        var единицаСвоей = своя?.Единица;
        // СтоилоЗаШт is rounded half away from zero before Д, so 12.5 becomes 13. The picture is
        // opened at width 128, falling back to the node's small picture.
        Справка = new СправкаТовара
        {
            Заголовок = текущий.Название,
            Подзаголовок = подзаголовок,
            ЭтоТовар = true,
            Остаток = УзелТовара.Словами(текущий.ОстаткиПоЕдиницам, true),
            Стоило = своя is { СтоилоЗаШт: > 0m }
                ? Д((long)Math.Round(своя.СтоилоЗаШт, MidpointRounding.AwayFromZero))
                : string.Empty,
            ПодписьСтоило = "Стоило за " + (единицаСвоей is { Length: > 0 } && единицаСвоей != "шт" ? единицаСвоей : "штуку"),
            ВТоваре = Д(текущий.ВТоваре),
            ПоПрайсу = текущий.ПоПрайсу > 0 ? Д(текущий.ПоПрайсу) : string.Empty,
            ПодсказкаПоПрайсу = подсказка,
            ЗаОтрезок = своя is null ? string.Empty : ЗаОтрезокСловами(своя),
            Заработано = Знак(текущий.Заработано),
            ЗаработаноМинус = текущий.Заработано < 0,
            Маржа = Маржа(текущий.Заработано, текущий.Продажи),
            Скорость = своя is null || текущий.ЕстьДети ? string.Empty : СкоростьСловами(своя),
            ЧужаяМера = ЧужаяМераСловами(своя),
            ПоМестам = МестаПоказом(текущий.ПоМестам),
            Движение = строки,
            Картинка = текущий.ЕстьКартинка
                ? ФотоМашины.Открыть(текущий.Ид, службаТоваров.Картинка(текущий.Ид), 128) ?? текущий.Картинка
                : null,
            Значок = текущий.Значок,
        };
    }

    /// <summary>
    /// For example, with 3 of 5 stocked products priced, the text starts "(3 из 5 с остатком)". The
    /// markup is the price value minus the cost of those same products.
    /// </summary>
    private string ПодсказкаПрайса(long поПрайсу, long вТовареСЦеной, int сЦеной, int сОстатком) =>
        $"Остаток по прайсу у товаров с ценой продажи ({сЦеной} из {сОстатком} с остатком): {Д(поПрайсу)}; по себестоимости они же — {Д(вТовареСЦеной)}, "
        + $"наценка в остатке {Знак(поПрайсу - вТовареСЦеной)}. Цена ставится в карточке товара. В капитал не идёт.";

    /// <summary>Движение всех товаров за отрезок; количества — отдельно по каждой мере.</summary>
    private string ЗаОтрезокСводкой()
    {
        // Groups rows by unit, with an empty unit counted as "шт", sums the chosen quantity and
        // drops zero totals. The result reads like "3 шт и 1,5 кг", or is empty when nothing
        // moved.
        string Сколько(Func<CybeRio.Data.СтрокаТовара, decimal> чего) =>
            string.Join(" и ", _строки
                .GroupBy(х => х.Единица.Length == 0 ? "шт" : х.Единица)
                .Select(г => (Мера: г.Key, Всего: г.Sum(чего)))
                .Where(п => п.Всего != 0)
                .Select(п => Ш(п.Всего) + " " + п.Мера));

        var части = new List<string>();
        var закупки = _строки.Sum(х => х.Закупки);
        var затраты = _строки.Sum(х => х.Затраты);
        var удержано = _строки.Sum(х => х.Удержано);
        var продажи = _строки.Sum(х => х.Продажи);
        var куплено = Сколько(х => х.КупленоШт);
        var продано = Сколько(х => х.ПроданоШт);
        var списано = Сколько(х => х.СписаноШт);
        var безДенег = Сколько(х => х.ПришлоБезДенегШт);
        // A part appears when either the quantity or the money is non-zero, so money alone still
        // shows "куплено  на …" with an empty quantity.
        if (куплено.Length > 0 || закупки != 0) части.Add("куплено " + куплено + " на " + Д(закупки));
        if (затраты != 0) части.Add("затраты " + Д(затраты));
        if (удержано != 0) части.Add("удержано площадкой " + Д(удержано));
        if (продано.Length > 0 || продажи != 0) части.Add("продано " + продано + " на " + Д(продажи));
        if (списано.Length > 0) части.Add("списано " + списано);
        if (безДенег.Length > 0) части.Add("пришло без денег " + безДенег);
        return части.Count == 0
            ? _период.Название + ": движения не было"
            : _период.Название + ": " + string.Join(", ", части);
    }

    /// <summary>
    /// The single-product version of the period summary, in the product's own unit. A zero quantity
    /// is still printed when the money is non-zero.
    /// </summary>
    private string ЗаОтрезокСловами(CybeRio.Data.СтрокаТовара с)
    {
        var части = new List<string>();
        var мера = с.Единица.Length == 0 ? "шт" : с.Единица;
        if (с.КупленоШт != 0 || с.Закупки != 0) части.Add($"куплено {Ш(с.КупленоШт)} {мера} на {Д(с.Закупки)}");
        if (с.Затраты != 0) части.Add("затраты " + Д(с.Затраты));
        if (с.Удержано != 0) части.Add("удержано площадкой " + Д(с.Удержано));
        if (с.ПроданоШт != 0 || с.Продажи != 0) части.Add($"продано {Ш(с.ПроданоШт)} {мера} на {Д(с.Продажи)}");
        if (с.СписаноШт != 0) части.Add("списано " + Ш(с.СписаноШт) + " " + мера);
        if (с.ПришлоБезДенегШт != 0) части.Add("пришло без денег " + Ш(с.ПришлоБезДенегШт) + " " + мера);
        return части.Count == 0
            ? _период.Название + ": движения не было"
            : _период.Название + ": " + string.Join(", ", части);
    }

    /// <summary>
    /// 250 earned on 1000 sold gives "25%", rounded by the "0" format. With no positive sales the
    /// result is empty rather than a division by zero.
    /// </summary>
    private static string Маржа(long заработано, long продажи) =>
        продажи <= 0 ? string.Empty : $"{заработано * 100d / продажи:0}%";

    /// <summary>
    /// Three cases in order: sold within the last eight weeks gives the weekly rate plus how long
    /// the stock lasts; otherwise, if it was ever sold, the last sale date; otherwise, if it is in
    /// stock, how long it has lain since first purchase.
    /// </summary>
    private string СкоростьСловами(CybeRio.Data.СтрокаТовара с)
    {
        var дней = с.ДнейБезПродаж(НаДату());
        if (с.ПроданоЗаВосемьНедель > 0)
        {
            var части = new List<string>
            {
                $"продаётся {с.ВНеделю.ToString("0.#", Русская)} {(с.Единица.Length == 0 ? "шт" : с.Единица)} в неделю",
            };
            if (с.НедельХватит is { } недель)
                части.Add(недель < 1 ? "остатка меньше чем на неделю" : "остатка на " + Недель((int)Math.Round(недель)));
            if (дней is { } безПродаж && безПродаж > 0)
                части.Add("последняя продажа " + Дней(безПродаж) + " назад");
            return Заглавная(string.Join(" · ", части));
        }
        // ru-RU with "d MMMM yyyy" yields the month name in the genitive form used in Russian
        // dates.
        if (с.ПоследняяПродажа is { } последняя)
            return "Последняя продажа " + последняя.ToString("d MMMM yyyy", Русская)
                + (дней is { } сколько ? " — " + Дней(сколько) + " без продаж" : string.Empty);
        if (с.ОстатокШт > 0 && дней is { } лежит)
            return "Ни разу не продавался — лежит " + Дней(лежит) + " с первой закупки";
        return string.Empty;
    }

    private static string ЧужаяМераСловами(CybeRio.Data.СтрокаТовара? с) =>
        с is not null && с.СтрокиЧужойМеры != 0
            ? $"В остаток не вошли записи в мере «{с.ЧужиеМеры}»: их не перевести в «{с.Единица}». "
              + $"Таких строк {с.СтрокиЧужойМеры} — поправьте меру в записи или заведите отдельный товар."
            : string.Empty;

    /// <summary>
    /// Names at most three products and counts the rest, e.g. five affected rows give three names
    /// and "и ещё 2".
    /// </summary>
    private static string ЧужаяМераСловами(IReadOnlyList<CybeRio.Data.СтрокаТовара> строки)
    {
        var чужие = строки.Where(с => с.СтрокиЧужойМеры > 0).ToList();
        if (чужие.Count == 0) return string.Empty;
        var имена = чужие.Take(3).Select(с => с.Название).ToList();
        return "Есть записи в мере, которую не сложить с мерой товара: " + string.Join(", ", имена)
            + (чужие.Count > имена.Count ? $" и ещё {чужие.Count - имена.Count}" : string.Empty)
            + " — в остаток они не вошли.";
    }

    /// <summary>Товары, что залежались: дольше всех без продаж — первыми, три из них по имени.</summary>
    private string Залежалось()
    {
        // Relies on each node's Залежалось flag and sorts longest-unsold first. At most three
        // names are listed, plus a count of the rest.
        var залежалось = ВсеУзлы(_корни)
            .Where(у => у.Залежалось)
            .OrderByDescending(у => у.ДнейБезПродаж)
            .ToList();
        if (залежалось.Count == 0) return string.Empty;
        var две = залежалось.Take(3).Select(у => $"{у.Название} ({у.ДнейБезПродаж} дн.)");
        return "Залежалось — без продаж дольше двух месяцев: " + string.Join(", ", две)
            + (залежалось.Count > 3 ? $" и ещё {залежалось.Count - 3}" : string.Empty);
    }

    private static string Заглавная(string с) => с.Length == 0 ? с : char.ToUpper(с[0], Русская) + с[1..];

    /// <summary>
    /// Russian plural agreement: 1 and 21 take "день", 2–4 and 22–24 take "дня", while 11–14 and
    /// 5–20 take "дней". For example, 112 becomes "112 дней".
    /// </summary>
    private static string Дней(int n) =>
        n % 10 == 1 && n % 100 != 11 ? $"{n} день"
        : n % 10 is >= 2 and <= 4 && n % 100 is not (>= 12 and <= 14) ? $"{n} дня"
        : $"{n} дней";

    /// <summary>
    /// Same agreement rules in the accusative: 1 → "неделю", 3 → "недели", 11 → "недель".
    /// </summary>
    private static string Недель(int n) =>
        n % 10 == 1 && n % 100 != 11 ? $"{n} неделю"
        : n % 10 is >= 2 and <= 4 && n % 100 is not (>= 12 and <= 14) ? $"{n} недели"
        : $"{n} недель";

    private СтрокаДвиженияПоказ Показ(СтрокаДвиженияТовара д)
    {
        var что = д.Что switch
        {
            ЧтоСТоваром.Закупка => "Закупка",
            ЧтоСТоваром.Затраты => "Затраты на товар",
            ЧтоСТоваром.Продажа => "Продажа",
            ЧтоСТоваром.Перемещение => "Перемещение",
            ЧтоСТоваром.Списание => "Списание",
            ЧтоСТоваром.Удержание => "Удержано площадкой",
            _ => "Пришло без денег",
        };
        // Distinct collapses a repeated name, so a purchase where the counterpart and the place
        // share a name shows it once. Empty names are dropped before joining.
        var куда = д.Что switch
        {
            ЧтоСТоваром.Перемещение => д.Откуда + " → " + д.Куда,
            ЧтоСТоваром.Закупка => string.Join(" → ", new[] { д.Кто, д.Куда }.Where(х => !string.IsNullOrEmpty(х)).Distinct()),
            ЧтоСТоваром.Продажа => string.Join(" → ", new[] { д.Откуда, д.Кто }.Where(х => !string.IsNullOrEmpty(х)).Distinct()),
            ЧтоСТоваром.Списание => д.Откуда ?? string.Empty,
            ЧтоСТоваром.ПришлоБезДенег => д.Куда ?? string.Empty,
            _ => д.Кто ?? string.Empty,
        };
        // Количество меняет сторону знаком — закупка и приход без денег приводят, продажа
        // и списание уводят; у остального знака нет.
        var колич = д.Количество != 0
            ? (д.Что is ЧтоСТоваром.Закупка or ЧтоСТоваром.ПришлоБезДенег ? "+"
               : д.Что is ЧтоСТоваром.Продажа or ЧтоСТоваром.Списание ? "−" : string.Empty)
              + Ш(д.Количество, _единицыТоваров.GetValueOrDefault(д.ТоварИд, string.Empty))
            : string.Empty;
        // The four trailing flags, in order, are set for purchase, costs or withholding; for sale;
        // for incoming quantity (purchase or arrival without money); and for outgoing quantity
        // (sale or write-off). Both quantity flags require a non-zero quantity.
        return new СтрокаДвиженияПоказ(
            д.Дата.ToString("dd.MM.yy", Русская),
            что,
            д.Товар,
            колич,
            д.Сумма == 0 ? string.Empty : Д(д.Сумма),
            куда,
            д.Примечание ?? string.Empty,
            д.ОперацияИд,
            д.ДвижениеИд,
            д.План,
            д.Что is ЧтоСТоваром.Закупка or ЧтоСТоваром.Затраты or ЧтоСТоваром.Удержание,
            д.Что == ЧтоСТоваром.Продажа,
            д.Количество != 0
                && д.Что is ЧтоСТоваром.Закупка or ЧтоСТоваром.ПришлоБезДенег,
            д.Количество != 0
                && д.Что is ЧтоСТоваром.Продажа or ЧтоСТоваром.Списание);
    }

    /// <summary>
    /// Flips the archive state of the selected product. On success, passing встатьНа forces a
    /// recount and keeps that product selected.
    /// </summary>
    public CybeRio.Data.ИтогЗаписи Архивировать()
    {
        // With nothing selected, a failure result is returned without opening a context.
        if (Выбранный is not { } у) return CybeRio.Data.ИтогЗаписи.Плохо(new Возражение(string.Empty, "Ничего не выбрано."));

        using var контекст = _сессия.СоздатьКонтекст();
        var итог = new CybeRio.Data.СлужбаТоваров(контекст).Архивировать(у.Ид, !у.Архивный);
        if (итог.Удалось) Перечитать(встатьНа: у.Ид);
        return итог;
    }

    public CybeRio.Data.ИтогЗаписи Удалить()
    {
        if (Выбранный is not { } у) return CybeRio.Data.ИтогЗаписи.Плохо(new Возражение(string.Empty, "Ничего не выбрано."));

        using var контекст = _сессия.СоздатьКонтекст();
        var итог = new CybeRio.Data.СлужбаТоваров(контекст).Удалить(у.Ид);
        // The selection is cleared before rereading, so the card falls back to the all-products
        // summary.
        if (итог.Удалось) { Выбранный = null; Перечитать(); }
        return итог;
    }

    /// <summary>Удаляет строку движения из журнала товара и пересчитывает товары.</summary>
    public CybeRio.Data.ИтогЗаписи УдалитьДвижение(Guid ид)
    {
        // Only a successful service result triggers the reread. A failure is returned unchanged
        // for the caller to show.
        using var контекст = _сессия.СоздатьКонтекст();
        var итог = new CybeRio.Data.СлужбаТоваров(контекст).УдалитьДвижение(ид);
        if (итог.Удалось) Перечитать();
        return итог;
    }
}
