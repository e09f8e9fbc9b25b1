/*
 * A view model for a loans tab. It keeps the list of loans, the selected loan, and display text
 * for the contract, the totals, the next payment and the payment schedule. Перечитать reloads the
 * list from a fresh database context and restores the selection. Построить then fetches the report
 * for the selected loan, and Заполнить turns it into strings and schedule rows. Posting and
 * reverting go through Изменить, which runs one service call in its own context and then reloads
 * everything. The screen is therefore rebuilt from the database after every change.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Кредиты;
using CybeRio.Data.Открытие;
using CybeRio.Data.Повторения;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Вкладка «Кредиты»: договор, сводка и график платежей выбранного кредита.
/// </summary>
public sealed class КредитыМодель : ObservableObject
{
    /// <summary>
    /// Russian culture for dates, the interest rate and the short day-month text; schedule row
    /// numbers use the invariant culture instead.
    /// </summary>
    private static readonly CultureInfo Ру = CultureInfo.GetCultureInfo("ru-RU");

    private readonly СессияБазы _сессия;
    /// <summary>
    /// Injectable clock that defaults to the local date. All overdue, today and next-payment
    /// decisions read it.
    /// </summary>
    private readonly Func<DateOnly> _сегодня;
    /// <summary>
    /// Reloads happen only while this is true; Показать called while inactive just stores the
    /// wished id.
    /// </summary>
    private bool _активен;
    private bool _сАрхивными;
    private bool _естьАрхивные;
    /// <summary>
    /// True for the whole of Перечитать. While set, writes to Выбранный only store the value and
    /// skip Построить, because Перечитать calls Построить once itself at the end.
    /// </summary>
    private bool _перечитываем;
    private КредитВСписке? _выбранный;
    /// <summary>
    /// Loan id asked for by Показать. The next Перечитать consumes it and then clears it.
    /// </summary>
    private Guid? _желанный;
    /// <summary>
    /// Last id that came from the properties panel. Unlike _желанный it survives reloads, so the
    /// filter stays in effect while that loan stays selected.
    /// </summary>
    private Guid? _изПанели;
    private СтрокаГрафикаКредита? _выбраннаяСтрока;

    public КредитыМодель(СессияБазы сессия, Func<DateOnly>? сегодня = null)
    {
        _сессия = сессия;
        _сегодня = сегодня ?? (() => DateOnly.FromDateTime(DateTime.Today));
    }

    /// <summary>Отдельный контекст базы.</summary>
    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    public bool Активен
    {
        get => _активен;
        set
        {
            if (_активен == value) return;
            _активен = value;
            // Turning the tab on reloads; turning it off keeps the current data untouched.
            if (value) Перечитать();
        }
    }

    public ObservableCollection<КредитВСписке> Кредиты { get; } = [];

    public КредитВСписке? Выбранный
    {
        get => _выбранный;
        set
        {
            // SetProperty returns false for the same value, so nothing is rebuilt then, and
            // nothing is rebuilt mid-reload either.
            if (!SetProperty(ref _выбранный, value) || _перечитываем) return;
            Построить();
        }
    }

    public bool САрхивными
    {
        get => _сАрхивными;
        set { if (SetProperty(ref _сАрхивными, value)) Перечитать(); }
    }

    public bool ЕстьАрхивные { get => _естьАрхивные; private set => SetProperty(ref _естьАрхивные, value); }

    /// <summary>
    /// ЕстьВыбор and Пусто have no backing field; Перечитать raises their change notifications
    /// after refilling Кредиты.
    /// </summary>
    public bool ЕстьВыбор => Кредиты.Count > 1;
    public bool Пусто => Кредиты.Count == 0;
    public bool ЕстьКредит => _выбранный is not null;

    /// <summary>Выбрать кредит по счёту — переход из панели свойств.</summary>
    public void Показать(Guid счётИд)
    {
        _желанный = счётИд;
        // When inactive the id waits in _желанный until Активен turns true.
        if (_активен) Перечитать();
    }

    public void Перечитать()
    {
        _перечитываем = true;
        try
        {
            Guid? прежний;
            using (var конт = _сессия.СоздатьКонтекст())
            {
                var служба = new СлужбаКредитов(конт);
                // Приехали из панели свойств по кредиту — его открываем (и он оживает, даже если
                // заархивирован).
                прежний = _желанный ?? _выбранный?.Ид;
                if (_желанный is { } из) _изПанели = из;
                // The panel id goes to the service only while it is the one being requested now or
                // is still selected. Example: the panel opened loan A, then the user picked B;
                // _изПанели is A but the selection is B, so null is passed.
                var направить = _изПанели is { } фильтр && (_желанный == фильтр || _выбранный?.Ид == фильтр) ? (Guid?)фильтр : null;
                var кредиты = служба.Кредиты(САрхивными, направить);
                ЕстьАрхивные = служба.ЕстьАрхивныеКредиты();
                // The collection is refilled in place because the view binds to this same
                // instance.
                Кредиты.Clear();
                foreach (var к in кредиты) Кредиты.Add(к);
                // Selection is restored by id because the list holds new objects; it falls back to
                // the first loan, or null on an empty list. The field is set directly, bypassing
                // the setter, so Построить does not run twice.
                _выбранный = Кредиты.FirstOrDefault(к => к.Ид == прежний) ?? Кредиты.FirstOrDefault();
                _желанный = null;
            }
        }
        finally
        {
            // Cleared even when the service throws; in that case the exception propagates and the
            // notifications and Построить below are skipped.
            _перечитываем = false;
        }

        // Needed because _выбранный was assigned without SetProperty.
        OnPropertyChanged(nameof(Выбранный));
        OnPropertyChanged(nameof(ЕстьВыбор));
        OnPropertyChanged(nameof(Пусто));
        Построить();
    }

    // ---- разделы страницы ----

    private string _название = string.Empty;
    public string Название { get => _название; private set => SetProperty(ref _название, value); }

    /// <summary>
    /// Digits after the point, overwritten from each report; ВопросПросроченных reads it together
    /// with _единица.
    /// </summary>
    private int _знаков = 2;
    private string _единица = string.Empty;
    public string Единица { get => _единица; private set => SetProperty(ref _единица, value); }

    private IReadOnlyList<ПунктДоговора> _договор = [];
    /// <summary>
    /// ЕстьДоговор is announced on every assignment, even when SetProperty saw no change.
    /// </summary>
    public IReadOnlyList<ПунктДоговора> Договор { get => _договор; private set { SetProperty(ref _договор, value); OnPropertyChanged(nameof(ЕстьДоговор)); } }
    public bool ЕстьДоговор => _договор.Count > 0;

    private string _безДоговора = string.Empty;
    public string БезДоговора { get => _безДоговора; private set => SetProperty(ref _безДоговора, value); }

    private string _выплаченоТела = string.Empty;
    public string ВыплаченоТела { get => _выплаченоТела; private set => SetProperty(ref _выплаченоТела, value); }

    private string _выплаченоПроцентов = string.Empty;
    public string ВыплаченоПроцентов { get => _выплаченоПроцентов; private set => SetProperty(ref _выплаченоПроцентов, value); }

    private string _осталосьДолга = string.Empty;
    public string ОсталосьДолга { get => _осталосьДолга; private set => SetProperty(ref _осталосьДолга, value); }

    private string _осталосьПроцентов = string.Empty;
    public string ОсталосьПроцентов { get => _осталосьПроцентов; private set => SetProperty(ref _осталосьПроцентов, value); }

    // Сводка «Следующий платёж» — итог графика, считается каждый раз заново.
    private string _следующийКогда = string.Empty;
    public string СледующийКогда { get => _следующийКогда; private set => SetProperty(ref _следующийКогда, value); }
    private string _следующийСумма = string.Empty;
    public string СледующийСумма { get => _следующийСумма; private set => SetProperty(ref _следующийСумма, value); }
    private string _проСледующий = string.Empty;
    public string ПроСледующий { get => _проСледующий; private set => SetProperty(ref _проСледующий, value); }
    private bool _следующийПросрочен;
    public bool СледующийПросрочен { get => _следующийПросрочен; private set => SetProperty(ref _следующийПросрочен, value); }
    private bool _естьСледующий;
    public bool ЕстьСледующий { get => _естьСледующий; private set => SetProperty(ref _естьСледующий, value); }
    private int _просроченоДней;
    public int ПросроченоДней { get => _просроченоДней; private set => SetProperty(ref _просроченоДней, value); }

    private double _доляПогашено;
    public double ДоляПогашено { get => _доляПогашено; private set => SetProperty(ref _доляПогашено, value); }
    private string _подписьПогашено = string.Empty;
    public string ПодписьПогашено { get => _подписьПогашено; private set => SetProperty(ref _подписьПогашено, value); }
    private bool _естьДоля;
    public bool ЕстьДоля { get => _естьДоля; private set => SetProperty(ref _естьДоля, value); }

    /// <summary>
    /// Rebuilt wholesale by Построить.
    /// </summary>
    public ObservableCollection<СтрокаГрафикаКредита> Строки { get; } = [];

    public СтрокаГрафикаКредита? ВыбраннаяСтрока
    {
        get => _выбраннаяСтрока;
        // Menu availability and captions depend on the selected row, so they are re-announced on
        // each change.
        set { if (SetProperty(ref _выбраннаяСтрока, value)) ОповеститьМеню(); }
    }

    /// <summary>Прыгнуть в ленту: запись-платёж по строке графика.</summary>
    public Action<Guid, Guid>? ПоказатьЗапись { get; init; }

    /// <summary>Кредиты изменены — окну перечитать ленту.</summary>
    public Action? ПослеИзменения { get; init; }

    /// <summary>Счёт открытого кредита.</summary>
    public Guid? СчётКредита => _выбранный?.Ид;

    /// <summary>Перечитать после пересчёта и сообщить окну.</summary>
    public void ПослеПересчёта()
    {
        // Reload first so the page is current before the window reacts.
        Перечитать();
        ПослеИзменения?.Invoke();
    }

    /// <summary>Меню строки: платёж по графику — его можно провести (даже раньше срока); обычная
    /// запись ленты — только статус и переход.</summary>
    public IReadOnlyList<ДействиеГрафика> Пункты(СтрокаГрафикаКредита? строка)
    {
        // Null or non-openable rows get no menu at all; otherwise Открыть always comes first.
        if (строка is null || !строка.МожноОткрыть) return [];
        var пункты = new List<ДействиеГрафика> { ДействиеГрафика.Открыть };
        if (строка.ЭтоПлатёж)
        {
            if (!строка.Оплачен) пункты.Add(ДействиеГрафика.Провести);
            // Bulk posting is offered on any payment row, paid or not, but only with at least two
            // overdue rows; a single one is covered by Провести.
            if (Просроченные.Count >= 2) пункты.Add(ДействиеГрафика.ПровестиПросроченные);
            if (строка.Оплачен) пункты.Add(ДействиеГрафика.ОтменитьПроведение);
        }
        if (_выбранный is not null) пункты.Add(ДействиеГрафика.ПоказатьВЛенте);
        return пункты;
    }

    /// <summary>
    /// Rebuilds the whole menu, including a fresh scan of Просроченные, on every read of the Можно…
    /// properties.
    /// </summary>
    private bool Есть(ДействиеГрафика д) => Пункты(_выбраннаяСтрока).Contains(д);

    public bool МожноОткрытьСтроку { get => Есть(ДействиеГрафика.Открыть); }
    public bool МожноПровести { get => Есть(ДействиеГрафика.Провести); }
    public bool МожноПровестиПросроченные { get => Есть(ДействиеГрафика.ПровестиПросроченные); }
    public bool МожноОтменитьПроведение { get => Есть(ДействиеГрафика.ОтменитьПроведение); }
    public bool МожноПоказатьВЛенте { get => Есть(ДействиеГрафика.ПоказатьВЛенте); }

    /// <summary>
    /// Service rows (ones that are not schedule payments) get the record wording.
    /// </summary>
    public string ПодписьОткрыть => _выбраннаяСтрока?.Служебная == true ? "Открыть запись…" : "Открыть платёж…";
    public string ПодписьПросроченных => $"Провести все просроченные ({Просроченные.Count})";

    /// <summary>Просроченные платежи графика.</summary>
    public IReadOnlyList<СтрокаГрафикаКредита> Просроченные =>
        Строки.Where(с => с.Просрочен).ToList();

    public string ВопросПросроченных
    {
        get
        {
            var просроченные = Просроченные;
            var было = просроченные.Count;
            // Sums the raw СуммаПлатежа values and formats them with the digits and unit from the
            // last Заполнить; Склонить picks one of the three word forms by count.
            var сумма = Деньги.Показать(просроченные.Sum(с => с.СуммаПлатежа), _знаков, false) +
                        (_единица.Length > 0 ? " " + _единица : string.Empty);
            return $"Провести {было} {Расписание.Склонить(было, "просроченный платёж", "просроченных платежа", "просроченных платежей")} " +
                   $"на сумму {сумма}? Каждый проведётся своей датой по графику — вместе с процентами.";
        }
    }

    /// <summary>
    /// Day and month only, without the year.
    /// </summary>
    public static string ВопросОтмены(СтрокаГрафикаКредита строка) =>
        "Вернуть платёж от " + строка.День.ToString("dd.MM", Ру) + " в план? " +
        "Остаток долга и счёта оплаты изменятся.";

    public ИтогЗаписи Провести(СтрокаГрафикаКредита строка, bool сегодняшним = false)
    {
        // Every rejected case, including a null or non-openable row, returns the same message.
        if (строка is null || !строка.ЭтоПлатёж || строка.Оплачен || !строка.МожноОткрыть)
            return ИтогЗаписи.Плохо(new Возражение("строка", "Этот платёж уже проведён."));
        var сегодня = _сегодня();
        // A past date is passed only when asked and when the planned day is still ahead. Example:
        // a row due in five days posted with сегодняшним passes today; an overdue row, or
        // сегодняшним false, passes null.
        var наДату = сегодняшним && строка.День > сегодня ? (DateOnly?)сегодня : null;
        return Изменить(служба => служба.ПровестиПлатежи([строка.ОперацияИд], наДату));
    }

    public ИтогЗаписи ПровестиПросроченные()
    {
        // Taken from the rows of the last Построить, so it reflects the day that was current then.
        var иды = Просроченные.Select(с => с.ОперацияИд).ToList();
        if (иды.Count == 0) return ИтогЗаписи.Плохо(new Возражение("Просроченные", "Просроченных платежей нет."));
        return Изменить(служба => служба.ПровестиПлатежи(иды, null));
    }

    public ИтогЗаписи ОтменитьПроведение(СтрокаГрафикаКредита строка)
    {
        if (строка is null || !строка.Оплачен || !строка.МожноОткрыть)
            return ИтогЗаписи.Плохо(new Возражение("строка", "Этот платёж и так в плане."));
        return Изменить(служба => служба.ВернутьВПлан(строка.ОперацияИд));
    }

    public void ПоказатьВЛенте(СтрокаГрафикаКредита строка)
    {
        var кредит = _выбранный;
        // Does nothing without a selected loan or for a non-openable row.
        if (кредит is not null && строка.МожноОткрыть)
            ПоказатьЗапись?.Invoke(кредит.Ид, строка.ОперацияИд);
    }

    private ИтогЗаписи Изменить(Func<СлужбаКредитов, ИтогЗаписи> что)
    {
        ИтогЗаписи итог;
        using (var конт = _сессия.СоздатьКонтекст())
            итог = что(new СлужбаКредитов(конт));
        // The page reloads even after a failed call; the window is notified only on success.
        Перечитать();
        if (итог.Удалось) ПослеИзменения?.Invoke();
        return итог;
    }

    private void ОповеститьМеню()
    {
        OnPropertyChanged(nameof(МожноОткрытьСтроку));
        OnPropertyChanged(nameof(МожноПровести));
        OnPropertyChanged(nameof(МожноПровестиПросроченные));
        OnPropertyChanged(nameof(МожноОтменитьПроведение));
        OnPropertyChanged(nameof(МожноПоказатьВЛенте));
        OnPropertyChanged(nameof(ПодписьОткрыть));
        OnPropertyChanged(nameof(ПодписьПросроченных));
    }

    private void Построить()
    {
        OnPropertyChanged(nameof(ЕстьКредит));
        // Remember the row's operation id and its position so the selection can survive the
        // rebuild.
        var былаСтрока = _выбраннаяСтрока?.ОперацияИд;
        var прежнийИндекс = _выбраннаяСтрока is not null ? Строки.IndexOf(_выбраннаяСтрока) : -1;
        Строки.Clear();
        // Going through the setter also refreshes the menu flags while the list is empty.
        ВыбраннаяСтрока = null;
        if (_выбранный is null)
        {
            Название = string.Empty;
            Договор = [];
            БезДоговора = string.Empty;
            // Without a loan every text and flag is reset, so nothing from the previous loan
            // remains on screen.
            ОсталосьДолга = ОсталосьПроцентов = ВыплаченоПроцентов = ВыплаченоТела = string.Empty;
            ПроСледующий = ПодписьПогашено = СледующийСумма = СледующийКогда = string.Empty;
            ЕстьСледующий = СледующийПросрочен = ЕстьДоля = false;
            ПросроченоДней = 0;
            return;
        }

        ОтчётКредита отчёт;
        using (var конт = _сессия.СоздатьКонтекст())
            отчёт = new СлужбаКредитов(конт).Отчёт(_выбранный.Ид);
        Заполнить(отчёт, _сегодня());
        // Same operation first, else the same position clamped to the end. Example: index 7 in a
        // new list of 5 rows selects row 4; with no previous row, nothing is selected.
        ВыбраннаяСтрока = Строки.FirstOrDefault(с => былаСтрока is { } было && с.ОперацияИд == было)
                          ?? (прежнийИндекс >= 0 && Строки.Count > 0 ? Строки[Math.Min(прежнийИндекс, Строки.Count - 1)] : null);
        ОповеститьМеню();
    }

    private void Заполнить(ОтчётКредита о, DateOnly сегодня)
    {
        // Показать gives the bare amount; ПоказатьС appends the currency symbol after a space when
        // the symbol is non-empty.
        string Показать(long с) => Деньги.Показать(с, о.Знаков, false);
        string ПоказатьС(long с) => Показать(с) + (о.Символ.Length > 0 ? " " + о.Символ : string.Empty);

        // Stored for ВопросПросроченных, which runs later, outside this method.
        _знаков = о.Знаков;
        Единица = о.Символ;
        Название = о.Название;
        var д = о.Договор;
        if (д is not null)
        {
            var пункты = new List<ПунктДоговора>
            {
                new("Сумма", ПоказатьС(д.Сумма)),
                new("Ставка", д.Ставка.ToString("0.###", Ру) + " % годовых"),
                new("Срок", $"{д.Платежей} мес."),
                new("Вид платежа", РасчётКредита.Название(д.Вид)),
                new("Выдан", д.Выдан.ToString("dd.MM.yyyy", Ру)),
            };
            if (о.СчётОплаты is { } оплата) пункты.Add(new("Платежи с", оплата));
            // События may be null; each event becomes a line labelled by its date, with the money
            // flag set.
            foreach (var событие in д.События ?? [])
                пункты.Add(new(событие.Дата.ToString("dd.MM.yyyy", Ру), событие.Что, Деньги: true));
            Договор = пункты;
            БезДоговора = string.Empty;
        }
        else
        {
            Договор = [];
            // Shown instead of the contract lines whenever the report carries no contract.
            БезДоговора = "Кредит заведён не мастером «Кредит…» — договора нет, график собран по " +
                          "записям счёта: тело — переводы на счёт, проценты — комиссии этих переводов.";
        }

        ВыплаченоТела = ПоказатьС(о.ВыплаченоТела);
        ВыплаченоПроцентов = ПоказатьС(о.ВыплаченоПроцентов);
        ОсталосьДолга = ПоказатьС(о.ОсталосьДолга);
        ОсталосьПроцентов = ПоказатьС(о.ОсталосьПроцентовПоПлану);

        // Сводка — по платёжным строкам графика.
        var строки = о.Строки.Where(с => с.Платёж is not null).ToList();
        // следующий is the first unposted row even if it is overdue. следующийПлатёж is the first
        // unposted row due today or later and marks the «Следующий» row. Example: unposted rows 40
        // and 10 days ago and 20 days ahead give the 40-day row, the 20-day row and a count of 2.
        var следующий = строки.FirstOrDefault(с => !с.Проведена);
        var следующийПлатёж = строки.FirstOrDefault(с => !с.Проведена && с.Дата >= сегодня);
        var просроченоПлановых = строки.Count(с => !с.Проведена && с.Дата < сегодня);
        if (следующий is not null)
        {
            ЕстьСледующий = true;
            СледующийКогда = следующий.Дата.ToString("d MMMM yyyy", Ру);
            СледующийСумма = ПоказатьС(следующий.Платёж ?? 0);
            // Positive means days overdue, zero means due today, negative means days still to go.
            var просрочено = сегодня.DayNumber - следующий.Дата.DayNumber;
            СледующийПросрочен = просрочено > 0;
            ПросроченоДней = Math.Max(0, просрочено);
            ПроСледующий = просрочено > 0
                ? $"просрочен {просрочено} {Расписание.Склонить(просрочено, "день", "дня", "дней")}" +
                  (просроченоПлановых > 1 ? $" · не проведено платежей: {просроченоПлановых}" : string.Empty)
                : просрочено == 0
                    ? "сегодня"
                    : $"через {-просрочено} {Расписание.Склонить(-просрочено, "день", "дня", "дней")}";
        }
        else
        {
            ЕстьСледующий = false;
            СледующийПросрочен = false;
            ПросроченоДней = 0;
            СледующийКогда = СледующийСумма = string.Empty;
            // «Кредит погашен» only when no debt remains and payment rows exist; otherwise the «no
            // planned payments» text.
            ПроСледующий = о.ОсталосьДолга <= 0 && строки.Count > 0 ? "Кредит погашен" : "Плановых платежей нет";
        }

        // Доля выплаченного тела: внесено (учёт + проведённое) против внесённого + остатка.
        var тело = о.ВыплаченоТела + о.ПогашеноДоУчёта;
        var проведённыхДоУчёта = о.ПлатежейДоУчёта;
        // A negative remaining debt counts as zero so the total never shrinks below what was paid.
        var всегоТела = тело + Math.Max(0L, о.ОсталосьДолга);
        ЕстьДоля = всегоТела > 0;
        // Clamped to 0–1 for a progress bar; it stays 0 when there is no principal at all.
        ДоляПогашено = всегоТела > 0 ? Math.Clamp((double)тело / всегоТела, 0, 1) : 0;
        ПодписьПогашено = всегоТела <= 0
            ? string.Empty
            : "Погашено " + Math.Floor(ДоляПогашено * 100).ToString("0") + " % тела — " +
              Показать(тело) + " из " + ПоказатьС(всегоТела) +
              (о.ПогашеноДоУчёта > 0 ? " (до начала учёта — " + Показать(о.ПогашеноДоУчёта) + ")" : string.Empty) +
              " · платежей проведено " + (проведённыхДоУчёта + о.ПлатежейПроведено) +
              " из " + (проведённыхДоУчёта + о.ПлатежейПроведено + о.ПлатежейВПлане);

        // План и факт — строки по порядку графика; «Следующий» — первый невнесённый не раньше сегодня.
        var номер = проведённыхДоУчёта;
        foreach (var строка in о.Строки)
        {
            // Rows without principal become unnumbered service rows and do not advance the
            // counter.
            if (строка.Тело is null)
            {
                // Строка без тела — не платёж по графику: показываем её служебной.
                Строки.Add(new СтрокаГрафикаКредита
                {
                    Номер = string.Empty, Дата = строка.Дата.ToString("dd.MM.yyyy", Ру),
                    Платёж = string.Empty, Проценты = string.Empty, Тело = string.Empty,
                    Остаток = Показать(строка.Остаток),
                    Состояние = СостояниеПлатежа.Служебная,
                    ПодписьСостояния = строка.Проведена ? "проведено" : "план",
                    Что = строка.Что + (строка.Получено is { } к ? " · " + ПоказатьС(к) : string.Empty),
                    Примечание = строка.Примечание,
                    ОперацияИд = строка.ОперацияИд, День = строка.Дата,
                });
                continue;
            }
            номер++;
            // Priority: posted first, then a past date means overdue, then the single next row,
            // otherwise plan.
            var состояние = строка.Проведена
                ? СостояниеПлатежа.Оплачен
                : строка.Дата < сегодня
                    ? СостояниеПлатежа.Просрочен
                    : строка == следующийПлатёж
                        ? СостояниеПлатежа.Следующий
                        : СостояниеПлатежа.План;
            // Used only in the overdue label, where it is always positive.
            var просрочено = сегодня.DayNumber - строка.Дата.DayNumber;
            Строки.Add(new СтрокаГрафикаКредита
            {
                Номер = номер.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Дата = строка.Дата.ToString("dd.MM.yyyy", Ру),
                Платёж = Показать(строка.Платёж ?? 0),
                Проценты = Показать(строка.Проценты ?? 0),
                Тело = Показать(строка.Тело ?? 0),
                Остаток = Показать(строка.Остаток),
                Состояние = состояние,
                ПодписьСостояния = состояние switch
                {
                    СостояниеПлатежа.Оплачен => "оплачен",
                    СостояниеПлатежа.Просрочен => "просрочен " + просрочено + " " + Расписание.Склонить(просрочено, "день", "дня", "дней"),
                    СостояниеПлатежа.Следующий => строка.Дата == сегодня ? "следующий · сегодня" : "следующий",
                    _ => "план",
                },
                Что = строка.Что,
                Примечание = строка.Примечание,
                ОперацияИд = строка.ОперацияИд,
                День = строка.Дата,
                СуммаПлатежа = строка.Платёж ?? 0,
            });
        }
    }
}
