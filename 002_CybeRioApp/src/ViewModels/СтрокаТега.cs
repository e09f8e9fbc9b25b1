/*
 * Builds the view models for the tag window and for the cleanup list. Switching the window on,
 * changing the period or calling Встать leads to Перечитать. Перечитать reads a tag slice for the
 * period in a short-lived database context and turns it into rows with bar shares. It then
 * restores the selection, and a selection change rebuilds the detail (СправкаТега) from the cached
 * slice. The field _ждётКлюч carries a tag key across reloads, period switches, renames and merges
 * until a reload consumes it.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// Строка списка тегов. Полоса показывает долю тега от самого крупного тега
/// списка — по большей из двух сумм, потраченной или принесённой.
public sealed class СтрокаТега
{
    public СтрокаТега(string ключ, string подпись, string сумма, string подробно, double доля)
    {
        Ключ = ключ;
        Подпись = подпись;
        Сумма = сумма;
        Подробно = подробно;
        Доля = доля;
    }

    public string Ключ { get; }
    public string Подпись { get; }
    public string Сумма { get; }
    public string Подробно { get; }
    public double Доля { get; }
    /// <summary>
    /// The bar is the share times 120, rounded, but never narrower than 2. A share of 0.004 gives
    /// 0.48, which rounds to 0 and becomes 2; a share of 1 gives 120.
    /// </summary>
    public double ШиринаПолосы => Math.Max(2, Math.Round(Доля * 120));
}

/// Окно «Теги»: список хештегов из примечаний записей за выбранное время и
/// справка по выбранному тегу. Ключ тега считается общей формулой
/// (Core/Хештеги), так что переименование и слияние попадают в тот же тег.
public sealed class ТегиМодель : ObservableObject
{
    /// <summary>
    /// Used for Russian month abbreviations in every date label below.
    /// </summary>
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    private readonly СессияБазы _сессия;
    /// <summary>
    /// Gives the "today" date for period bounds and year labels; when the constructor gets no
    /// delegate, it is DateTime.Today.
    /// </summary>
    private readonly Func<DateOnly> _сегодня;

    private bool _активен;
    private ВремяТегов _время;
    private СтрокаТега? _выбранный;
    private СправкаТега? _справка;
    /// <summary>
    /// Holds the key to select after the next reload. Встать sets it while the window is hidden or
    /// when the tag is absent, ПослеСмены sets it after a rename or merge, and Перечитать clears it
    /// once it has chosen the rows.
    /// </summary>
    private string? _ждётКлюч;
    /// <summary>
    /// Holds the last slice read by Перечитать, so the detail can be built without a second query;
    /// it stays null only until the first reload.
    /// </summary>
    private СрезТегов? _срез;
    private List<СтрокаТега> _теги = new();
    private string _сообщение = string.Empty;

    public ТегиМодель(СессияБазы сессия, Func<DateOnly>? сегодня = null)
    {
        _сессия = сессия;
        _сегодня = сегодня ?? (() => DateOnly.FromDateTime(DateTime.Today));
    }

    /// Показать записи тега в ленте за отрезок справки.
    public Action<string, Отрезок>? ПоказатьВЛенте { get; set; }

    /// Вызывается после переименования или слияния тега.
    public Action? ПослеИзменения { get; set; }

    /// Пока окно не видно, список не перечитывается; при показе — перечитать разом.
    public bool Активен
    {
        get => _активен;
        set
        {
            // Only a switch from hidden to shown reloads; hiding keeps the current list as it is.
            if (_активен == value)
            {
                return;
            }
            _активен = value;
            if (value)
            {
                Перечитать();
            }
        }
    }

    /// <summary>
    /// These act as radio buttons: setting one to false is ignored, so only the button being
    /// checked changes the period.
    /// </summary>
    public bool ЗаВсёВремя { get => _время == ВремяТегов.ВсёВремя; set { if (value) Время = ВремяТегов.ВсёВремя; } }
    public bool ЗаЭтотГод { get => _время == ВремяТегов.ЭтотГод; set { if (value) Время = ВремяТегов.ЭтотГод; } }
    public bool ЗаПрошлыйГод { get => _время == ВремяТегов.ПрошлыйГод; set { if (value) Время = ВремяТегов.ПрошлыйГод; } }

    public ВремяТегов Время
    {
        get => _время;
        set
        {
            if (_время == value)
            {
                return;
            }
            _время = value;
            // A period change flips two of the three flags, so all three are raised before the
            // reload.
            OnPropertyChanged(nameof(ЗаВсёВремя));
            OnPropertyChanged(nameof(ЗаЭтотГод));
            OnPropertyChanged(nameof(ЗаПрошлыйГод));
            Перечитать();
        }
    }

    public List<СтрокаТега> Теги
    {
        get => _теги;
        private set
        {
            // The derived flags are raised on every assignment, even if SetProperty saw no change.
            SetProperty(ref _теги, value);
            OnPropertyChanged(nameof(ЕстьТеги));
            OnPropertyChanged(nameof(НетТегов));
        }
    }

    public bool ЕстьТеги => _теги.Count > 0;
    public bool НетТегов => _теги.Count == 0;

    /// <summary>
    /// With five tags over all time this reads "5 тегов · всё время"; an empty list gives an empty
    /// summary.
    /// </summary>
    public string Сводка => _теги.Count == 0
        ? string.Empty
        : $"{Тегов(_теги.Count)} · {ПодписьВремени}";

    /// Пустой список не молчит: подсказывает, как завести тег.
    public string Пусто => _время switch
    {
        ВремяТегов.ЭтотГод or ВремяТегов.ПрошлыйГод =>
            $"За {ПодписьВремени} записей с тегами нет. Посмотрите «за всё время».",
        _ =>
        "Тегов пока нет. Допишите в примечание записи слово с «#» — " +
        "#отпуск, #дача, #Крым2026: тег соберёт траты из разных статей и " +
        "проектов, а здесь появится всё о нём — сколько ушло, на что, где и " +
        "по месяцам. «#» в поле примечания сам подскажет уже знакомые теги.",
    };

    /// <summary>
    /// Year labels come from the injected today, so they follow a replaced clock.
    /// </summary>
    private string ПодписьВремени => _время switch
    {
        ВремяТегов.ЭтотГод => $"{_сегодня().Year} год",
        ВремяТегов.ПрошлыйГод => $"{_сегодня().Year - 1} год",
        _ => "всё время",
    };

    public СтрокаТега? Выбранный
    {
        get => _выбранный;
        set
        {
            // SetProperty returns false when the same row is set again, so the detail is not
            // rebuilt for nothing.
            if (!SetProperty(ref _выбранный, value))
            {
                return;
            }
            ПеречитатьСправку();
        }
    }

    public СправкаТега? Справка
    {
        get => _справка;
        private set
        {
            SetProperty(ref _справка, value);
            OnPropertyChanged(nameof(ЕстьСправка));
        }
    }

    public bool ЕстьСправка => _справка != null;

    public string Сообщение
    {
        get => _сообщение;
        private set
        {
            SetProperty(ref _сообщение, value);
            OnPropertyChanged(nameof(ЕстьСообщение));
        }
    }

    public bool ЕстьСообщение => _сообщение.Length > 0;

    private (DateOnly? с, DateOnly? по) ГраницыВремени()
    {
        // This year runs from 1 January to today inclusive, and last year covers its full calendar
        // span. All time returns nulls, which mean no bound at all.
        int год = _сегодня().Year;
        return _время switch
        {
            ВремяТегов.ЭтотГод => (new DateOnly(год, 1, 1), _сегодня()),
            ВремяТегов.ПрошлыйГод => (new DateOnly(год - 1, 1, 1), new DateOnly(год - 1, 12, 31)),
            _ => (null, null),
        };
    }

    /// Встать на тег. Если окно ещё не видно, тег запоминается до показа;
    /// если тега нет за выбранное время — переключиться на всё время.
    public void Встать(string тег)
    {
        // Adds a leading '#' if missing, so "отпуск" and "#отпуск" give the same key.
        var ключ = Хештеги.Ключ(тег.StartsWith('#') ? тег : "#" + тег);
        // While hidden, the key waits; setting Активен to true calls Перечитать, which then
        // selects it.
        if (!_активен)
        {
            _ждётКлюч = ключ;
            return;
        }
        // If the tag is absent in this period, the Время setter reloads by itself. When the period
        // is already all time, nothing would trigger a reload, so Перечитать is called directly so
        // the missing-tag message can appear.
        if (_теги.All(т => т.Ключ != ключ))
        {
            // Тег точно есть — из него пришли. Показать один год и сказать «а
            // у вас больше нет» было бы враньём ради приличия.
            _ждётКлюч = ключ;
            if (_время != ВремяТегов.ВсёВремя)
            {
                Время = ВремяТегов.ВсёВремя;
            }
            else
            {
                Перечитать();
            }
            return;
        }
        // Clears a message left by an earlier missing tag before selecting a present one.
        Сообщение = string.Empty;
        Выбранный = _теги.FirstOrDefault(т => т.Ключ == ключ) ?? Выбранный;
    }

    public void Перечитать()
    {
        // The slice is read once per reload and kept in _срез, which ПеречитатьСправку then uses
        // for the selected tag.
        var (с, по) = ГраницыВремени();
        IReadOnlyList<ТегБазы> список;
        using (var контекст = _сессия.СоздатьКонтекст())
        {
            _срез = new СлужбаТегов(контекст).Срез(с, по);
        }
        список = _срез.Список();

        // The pending key survives this return, so the Время setter's own reload handles it over
        // all time. Building rows here from the shorter period would only be thrown away.
        if (_ждётКлюч != null && список.All(т => т.Ключ != _ждётКлюч) && _время != ВремяТегов.ВсёВремя)
        {
            Время = ВремяТегов.ВсёВремя;
            return;
        }
        // Reaching this with a pending key still absent means it is missing even over all time;
        // selection then falls back to the first row.
        Сообщение = _ждётКлюч != null && список.All(т => т.Ключ != _ждётКлюч)
            ? $"Тега «{_ждётКлюч}» в учтённых тратах и доходах нет: он стоит только у переводов, запланированных записей или помеченных #неучитывать."
            : string.Empty;

        var (знаков, ед) = Валюта();
        // The largest of the two sums across all tags, clamped to 1, so an empty list or all-zero
        // tags cannot divide by zero. For tags (spent 500, earned 0) and (0, 2000) it is 2000,
        // giving shares 0.25 and 1.0.
        long наибольшее = Math.Max(1, список.Select(т => Math.Max(т.Потрачено, т.Принесло)).DefaultIfEmpty(0).Max());
        // The row to restore: the pending key first, then the current selection; an empty key
        // matches no row, so the first row is taken.
        var был = _ждётКлюч ?? _выбранный?.Ключ ?? string.Empty;
        _ждётКлюч = null;

        // Each row's second line joins the record count with the date span from Когда.
        Теги = список.Select(т =>
        {
            // Сумма расхода, а в теге без расходов — доход со знаком «+».
            var сумма = (т.Потрачено != 0 || т.Принесло == 0
                    ? Деньги.Показать(т.Потрачено, знаков)
                    : $"+{Деньги.Показать(т.Принесло, знаков)}")
                + ед;
            // Доля полосы — от большей из двух сумм: в теге без расходов
            // полоса иначе была бы нулевой.
            return new СтрокаТега(
                т.Ключ,
                т.Подпись,
                сумма,
                $"{Записей(т.Записей)} · {Когда(т.Первая, т.Последняя)}",
                (double)Math.Max(т.Потрачено, т.Принесло) / наибольшее);
        }).ToList();
        // Сводка and Пусто depend on _теги and _время but are not raised by the Теги setter, so
        // they are raised here.
        OnPropertyChanged(nameof(Сводка));
        OnPropertyChanged(nameof(Пусто));

        // Null when the list is empty, which clears the selection and, through it, the detail.
        var новый = Теги.FirstOrDefault(т => т.Ключ == был) ?? Теги.FirstOrDefault();
        // Rows are new objects on every reload, so the two match only when both are null. In that
        // case the setter would see no change, so the detail is cleared explicitly.
        if (ReferenceEquals(новый, _выбранный))
        {
            ПеречитатьСправку();
        }
        else
        {
            Выбранный = новый;
        }
    }

    private void ПеречитатьСправку()
    {
        var выбран = _выбранный;
        if (выбран == null)
        {
            Справка = null;
            return;
        }
        РазборТега? р;
        // Before the first reload there is no slice, so the detail is queried directly with the
        // current bounds.
        if (_срез != null)
        {
            // Список только что перечитан по тем же границам: справка берёт
            // итоги из него же, а не идёт в базу ещё раз.
            р = _срез.Разобрать(выбран.Ключ);
        }
        else
        {
            var (с, по) = ГраницыВремени();
            using var контекст = _сессия.СоздатьКонтекст();
            р = new СлужбаТегов(контекст).Разобрать(выбран.Ключ, с, по);
        }
        var (знаков, ед) = Валюта();
        Справка = р == null ? null : new СправкаТега(р, знаков, ед);
    }

    public void ВЛенту()
    {
        var справка = _справка;
        if (справка == null)
        {
            return;
        }
        // A detail without bounds carries DateOnly.MinValue and MaxValue, so the feed gets an
        // unbounded segment.
        ПоказатьВЛенте?.Invoke(справка.Ключ, new Отрезок(справка.С, справка.По, ВидОтрезка.Свой));
    }

    /// После переименования список перечитывается и встаёт на новое имя.
    public (int записей, string? ошибка) Переименовать(string новый)
    {
        // With nothing selected, this reports zero changed records and no error.
        var вы = _выбранный;
        if (вы == null)
        {
            return (0, null);
        }
        (int, string?) итог;
        using (var контекст = _сессия.СоздатьКонтекст())
        {
            // The service gets the selected tag's display label, not its key, and returns the
            // changed record count and an optional error.
            итог = new СлужбаХештегов(контекст).Переименовать(вы.Подпись, новый);
        }
        // Only a change that touched records reloads, selects the new name and notifies listeners;
        // a zero result leaves the list as it is.
        if (итог.Item1 > 0)
        {
            ПослеСмены(новый);
        }
        return итог;
    }

    public (int записей, string? ошибка) Слить(string вТег)
    {
        var вы = _выбранный;
        if (вы == null)
        {
            return (0, null);
        }
        (int, string?) итог;
        using (var контекст = _сессия.СоздатьКонтекст())
        {
            итог = new СлужбаХештегов(контекст).Слить(вы.Подпись, вТег);
        }
        if (итог.Item1 > 0)
        {
            ПослеСмены(вТег);
        }
        return итог;
    }

    /// <summary>
    /// The labels of all tags except the selected one; with no selection, every label.
    /// </summary>
    public IReadOnlyList<string> ДругиеТеги => _теги
        .Where(т => т.Ключ != _выбранный?.Ключ)
        .Select(т => т.Подпись)
        .ToList();

    private void ПослеСмены(string новый)
    {
        // Set before the reload so Перечитать selects the renamed or merged tag, switching to all
        // time if needed, before listeners run.
        _ждётКлюч = Хештеги.Ключ(новый.StartsWith('#') ? новый : "#" + новый);
        Перечитать();
        ПослеИзменения?.Invoke();
    }

    /// Знаков после запятой и обозначение базовой единицы учёта.
    private (int знаков, string ед) Валюта()
    {
        // Each call opens its own context. Without a base unit there are 2 decimals and no suffix;
        // otherwise the suffix is a space plus the symbol, or the code when the symbol is empty.
        using var контекст = _сессия.СоздатьКонтекст();
        var ед = new СлужбаКурсов(контекст).Базовая;
        return (ед?.ЗнаковПослеЗапятой ?? 2, ед == null ? string.Empty : $" {(ед.Символ.Length > 0 ? ед.Символ : ед.Код)}");
    }

    /// <summary>
    /// One date when both ends match. Within one year the start omits its year, giving "3 мар — 5
    /// июн" plus the end's year; across years both dates are full. Dots in abbreviations are
    /// removed.
    /// </summary>
    private static string Когда(DateOnly с, DateOnly по) => с == по
        ? Дата(с)
        : с.Year == по.Year
            ? $"{с.ToString("d MMM", Русская).Replace(".", "")} — {Дата(по)}"
            : $"{Дата(с)} — {Дата(по)}";

    internal static string Дата(DateOnly д) => д.ToString("d MMM yyyy", Русская).Replace(".", "");

    /// <summary>
    /// Russian plural by the last digits. A number ending in 11–14 gets "записей" (112 → "112
    /// записей"); one ending in 1 gets "запись" (21). Endings 2–4 give "записи" (22), and the rest
    /// "записей".
    /// </summary>
    internal static string Записей(int n)
    {
        var последниеДве = n % 100;
        return последниеДве is >= 11 and <= 14
            ? $"{n} записей"
            : n % 10 == 1
                ? $"{n} запись"
                : n % 10 is >= 2 and <= 4
                    ? $"{n} записи"
                    : $"{n} записей";
    }

    /// <summary>
    /// The same plural rule as Записей, applied to "тег".
    /// </summary>
    private static string Тегов(int n)
    {
        var последниеДве = n % 100;
        return последниеДве is >= 11 and <= 14
            ? $"{n} тегов"
            : n % 10 == 1
                ? $"{n} тег"
                : n % 10 is >= 2 and <= 4
                    ? $"{n} тега"
                    : $"{n} тегов";
    }
}

/// Справка по одному тегу, уже в тех строках, которые показывает окно.
public sealed class СправкаТега
{
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// Turns one tag analysis into ready display strings, with the digit count and unit suffix from
    /// ТегиМодель.Валюта.
    /// </summary>
    public СправкаТега(РазборТега р, int знаков, string ед)
    {
        Ключ = р.Ключ;
        Знаков = знаков;
        // Missing bounds become the extreme dates, so ВЛенту always has a segment to pass on.
        С = р.С ?? DateOnly.MinValue;
        По = р.По ?? DateOnly.MaxValue;
        // The income series of the month bars is filled only when the tag has any income;
        // otherwise it is null.
        var сДоходом = р.Принесло > 0;
        string Деньга(long сумма) => Деньги.Показать(сумма, знаков) + ед;
        Заголовок = р.Подпись;
        // The record count, followed by a single date or a "с … по …" range; nothing is appended
        // unless both bounds exist.
        Подзаголовок = ТегиМодель.Записей(р.Записей)
            + (р.С is { } си && р.По is { } пи
                ? си == пи ? $" · {ТегиМодель.Дата(си)}" : $" · с {ТегиМодель.Дата(си)} по {ТегиМодель.Дата(пи)}"
                : string.Empty);
        Потрачено = Деньга(р.Потрачено);
        Принесло = Деньга(р.Принесло);
        ЕстьПринесло = р.Принесло > 0;
        // The sign is added by hand (U+2212 for negative) to the absolute amount: a total of −1200
        // shows as "−" followed by the formatted 1200.
        Итог = (р.Итог < 0 ? "−" : р.Итог > 0 ? "+" : string.Empty) + Деньга(Math.Abs(р.Итог));
        ИтогМинус = р.Итог < 0;
        БезКурса = р.БезКурса > 0
            ? $"Ещё {ТегиМодель.Записей(р.БезКурса)} без курса на день записи — в суммах их нет."
            : string.Empty;
        // Год подписан у января, только если месяцев больше двенадцати;
        // один месяц — не график.
        Столбики = р.ПоМесяцам
            .Select(м =>
            {
                // The month abbreviation has its trailing dot removed.
                var ярлык = м.Начало.ToString("MMM", Русская).TrimEnd('.');
                var подпись = р.ПоМесяцам.Count > 12 && м.Начало.Month == 1
                    ? " " + м.Начало.ToString("yy")
                    : string.Empty;
                return new Столбик(
                    ярлык + подпись,
                    м.Расход,
                    сДоходом ? м.Доход : null);
            })
            .ToList();
        // The chart is shown only with at least two months.
        ЕстьСтолбики = Столбики.Count > 1;
        // Totals are clamped to 1 to avoid division by zero. A share is part over total, floored
        // at 0: spending 4000 with a category of 1000 gives 0.25. Income sources are measured
        // against income, and everything else against spending.
        long всего = Math.Max(1, р.Потрачено);
        long всегоДоход = Math.Max(1, р.Принесло);
        ДоляПоказ Строка(ДоляРазбора д, long из) => new(
            д.Ид, д.Название, Деньга(д.Сумма), ТегиМодель.Записей(д.Записей),
            Math.Max(0, (double)д.Сумма / из), false, null);

        НаЧто = р.НаЧто.Select(д => Строка(д, всего)).ToList();
        ОткудаПришло = р.ОткудаПришло.Select(д => Строка(д, всегоДоход)).ToList();
        Места = р.Места.Select(д => Строка(д, всего)).ToList();
        Участники = р.Участники.Select(д => Строка(д, всего)).ToList();
        Рядом = р.Рядом.Select(д => Строка(д, всего)).ToList();
        // Each large record shows the date, the amount, and the category joined to its note by " ·
        // " when the note is not empty.
        Крупнейшие = р.Крупнейшие.Select(з => new КрупнаяЗаписьПоказ(
            ТегиМодель.Дата(з.Дата), Деньга(з.Сумма), з.Статья + (з.Примечание.Length > 0 ? " · " + з.Примечание : string.Empty), з.Где)).ToList();
    }

    public string Ключ { get; }
    public int Знаков { get; }
    public DateOnly С { get; }
    public DateOnly По { get; }
    public string Заголовок { get; }
    public string Подзаголовок { get; }
    public string Потрачено { get; }
    public string Принесло { get; }
    public bool ЕстьПринесло { get; }
    public string Итог { get; }
    public bool ИтогМинус { get; }
    public string БезКурса { get; }
    public bool ЕстьБезКурса => БезКурса.Length > 0;
    public IReadOnlyList<Столбик> Столбики { get; }
    public bool ЕстьСтолбики { get; }
    public IReadOnlyList<ДоляПоказ> НаЧто { get; }
    public bool ЕстьНаЧто => НаЧто.Count > 0;
    public IReadOnlyList<ДоляПоказ> ОткудаПришло { get; }
    public bool ЕстьОткуда => ОткудаПришло.Count > 0;
    public IReadOnlyList<ДоляПоказ> Места { get; }
    public bool ЕстьМеста => Места.Count > 0;
    public IReadOnlyList<ДоляПоказ> Участники { get; }
    public bool ЕстьУчастники => Участники.Count > 0;
    public IReadOnlyList<ДоляПоказ> Рядом { get; }
    public bool ЕстьРядом => Рядом.Count > 0;
    public IReadOnlyList<КрупнаяЗаписьПоказ> Крупнейшие { get; }
    public bool ЕстьКрупнейшие => Крупнейшие.Count > 0;
}

/// Одна строка в окне очистки: что уйдёт в архив — название, где, когда
/// и остаток.
public sealed partial class СтрокаУборки : ObservableObject
{
    /// <summary>
    /// The generated Отмечен property wraps this field. The constructor writes the field directly,
    /// so the candidate's default raises no change notification.
    /// </summary>
    [ObservableProperty] private bool _отмечен;

    public СтрокаУборки(КандидатВАрхив кандидат, string остаток, string когда)
    {
        Кандидат = кандидат;
        Остаток = остаток;
        Когда = когда;
        _отмечен = кандидат.ПоУмолчанию;
    }

    public КандидатВАрхив Кандидат { get; }
    public string Название => Кандидат.Название;
    public string Где => Кандидат.Где;
    public bool ЕстьГде => Кандидат.Где.Length > 0;
    public string Когда { get; }
    public string Остаток { get; }
    /// <summary>
    /// Checks the raw balance of the candidate, not the formatted Остаток text.
    /// </summary>
    public bool ЕстьОстаток => Кандидат.Остаток != 0;
}
