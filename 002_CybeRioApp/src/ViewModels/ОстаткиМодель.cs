/*
 * Builds the balance-history report for the checked accounts: a chart line, an optional line for
 * the same period a year earlier, an optional split into assets and debts, a table of points with
 * changes, and a text summary. Property setters, Отметить and ВыборИзменился all lead to
 * Перечитать. Перечитать skips work when the display key is already marked fresh, and otherwise
 * runs ПеречитатьВнутри. That method rebuilds the account rows, picks the unit, fetches the
 * balance series from СлужбаОстатков and adds warehouse stock. The checked set is stored in
 * settings through Сохранить, so the next rebuild can restore it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Отчёт «История остатков» — линия остатков по отмеченным счетам на каждую точку отрезка.
/// Ряд берётся у службы остатков за весь отрезок сразу, а не отдельным запросом на каждую точку.
///
/// Счета — галочками: остаток считается ровно по тем, что отмечены. «Товар» — виртуальный счёт
/// склада по себестоимости, включается отдельно.
/// </summary>
public sealed class ОстаткиМодель : ObservableObject
{
    /// <summary>
    /// Settings key for the checked set, stored as comma-separated Guids; Guid.Empty in that list
    /// marks the «Товар» row.
    /// </summary>
    public const string КлючВыбора = "отчёт.остатки.счета";

    /// <summary>
    /// Rebuilt from scratch on every recompute; checked states carry over by account id.
    /// </summary>
    public ObservableCollection<СтрокаВыбораСчёта> Счета { get; } = new();

    /// <summary>Таблица под линией — те же значения, в обратном порядке (новые сверху).</summary>
    public ObservableCollection<СтрокаРяда> Строки { get; } = new();

    /// <summary>
    /// Decimals and symbol of the current unit; they stay at 2 and empty until the first recompute.
    /// </summary>
    public int Знаков { get; private set; } = 2;
    public string Символ { get; private set; } = string.Empty;

    /// <summary>
    /// Null when СвоёДело is off; otherwise recreated on each recompute.
    /// </summary>
    public СтрокаВыбораСчёта? Товар { get; private set; }
    public bool ЕстьТовар => Товар != null;

    private List<ТочкаЛинии> _точки = new();
    public List<ТочкаЛинии> Точки { get => _точки; private set => SetProperty(ref _точки, value); }

    private List<ТочкаЛинии> _точкиГодНазад = new();
    public List<ТочкаЛинии> ТочкиГодНазад { get => _точкиГодНазад; private set => SetProperty(ref _точкиГодНазад, value); }

    private List<ТочкаЛинии> _точкиАктивов = new();
    private List<ТочкаЛинии> _точкиДолгов = new();

    /// <summary>
    /// _перечитываем is raised while rows are being rebuilt, so checkbox callbacks fired during the
    /// rebuild are ignored.
    /// </summary>
    private bool _перечитываем, _активен, _годНазад, _раскладка, _естьРаскладка, _поДням;
    private ШагОтчёта _шаг;
    private Отрезок _отрезок;
    private ПунктСправочника? _вЧём;
    private readonly Свежесть _свежесть;
    /// <summary>Сколько раз реально пересчитали, а не кликом отметили.</summary>
    public int Подсчётов { get; private set; }

    /// <summary>
    /// If the saved step is missing, unparsable or not a defined enum value, _шаг keeps its
    /// default. Passing посчитать = false skips the first computation.
    /// </summary>
    public ОстаткиМодель(СессияБазы сессия, bool посчитать = true)
    {
        _сессия = сессия;
        _свежесть = new Свежесть(сессия);
        using (var tx = сессия.СоздатьКонтекст())
            if (Enum.TryParse<ШагОтчёта>(ВидОтчётов.Прочитать(tx, ВидОтчётов.КлючШагаОстатков), out var шаг)
                && Enum.IsDefined(шаг))
                _шаг = шаг;
        if (посчитать) Перечитать();
    }

    /// <summary>
    /// Freshness is judged by period, unit id, year-back flag, breakdown flag and step; the checked
    /// accounts are not part of this key.
    /// </summary>
    private object КлючПоказа() => (Отрезок, _вЧём?.Ид, _годНазад, _раскладка, _шаг);

    /// <summary>
    /// Unlike Отрезок, Шаг and the unit, these two toggles recompute even when the report is not
    /// active.
    /// </summary>
    public bool ГодНазад { get => _годНазад; set { if (SetProperty(ref _годНазад, value)) Перечитать(); } }

    public bool Раскладка { get => _раскладка; set { if (SetProperty(ref _раскладка, value)) Перечитать(); } }
    public List<ТочкаЛинии> ТочкиАктивов { get => _точкиАктивов; private set => SetProperty(ref _точкиАктивов, value); }
    public List<ТочкаЛинии> ТочкиДолгов { get => _точкиДолгов; private set => SetProperty(ref _точкиДолгов, value); }

    /// <summary>Есть и обычные, и долговые счета одновременно — только тогда раскладка что-то
    /// меняет.</summary>
    public bool ЕстьРаскладка { get => _естьРаскладка; private set => SetProperty(ref _естьРаскладка, value); }

    public string Сводка { get => _сводка; private set => SetProperty(ref _сводка, value); }
    private string _сводка = string.Empty;

    /// <summary>
    /// Raises ЕстьСреднее as well, because that flag is computed from the backing field.
    /// </summary>
    public string Среднее { get => _среднее; private set { SetProperty(ref _среднее, value); OnPropertyChanged(nameof(ЕстьСреднее)); } }
    public bool ЕстьСреднее => _среднее.Length > 0;
    private string _среднее = string.Empty;

    public string БезЦены { get => _безЦены; private set { SetProperty(ref _безЦены, value); OnPropertyChanged(nameof(ЕстьБезЦены)); } }
    public bool ЕстьБезЦены => _безЦены.Length > 0;
    private string _безЦены = string.Empty;

    /// <summary>Настоящая линия — хотя бы две точки: из одной линии не получится.</summary>
    public bool ЕстьЛиния => _точки.Count >= 2;

    /// <summary>
    /// Turning the report on triggers a recompute, while turning it off only stops later changes
    /// from recomputing.
    /// </summary>
    public bool Активен
    {
        get => _активен;
        set { if (_активен != value) { _активен = value; if (value) Перечитать(); } }
    }

    public Отрезок Отрезок
    {
        get => _отрезок;
        set { if (SetProperty(ref _отрезок, value) && _активен) Перечитать(); }
    }

    public ШагОтчёта Шаг
    {
        get => _шаг;
        set
        {
            // Undefined values are ignored, and so is setting the same value, which neither
            // notifies nor saves.
            if (!Enum.IsDefined(value) || !SetProperty(ref _шаг, value)) return;
            OnPropertyChanged(nameof(ЭтоМесяцы));
            OnPropertyChanged(nameof(ЭтоКварталы));
            OnPropertyChanged(nameof(ЭтоГоды));
            // Months is stored as null and any other step as its enum name.
            using (var tx = _сессия.СоздатьКонтекст())
                ВидОтчётов.Записать(tx, "интерфейс.отчёт.остатки.шаг", value == ШагОтчёта.Месяцы ? null : value.ToString());
            if (_активен) Перечитать();
        }
    }

    /// <summary>
    /// Radio-button bindings: only a true value selects a step, so unchecking one button does not
    /// change anything.
    /// </summary>
    public bool ЭтоМесяцы { get => _шаг == ШагОтчёта.Месяцы; set { if (value) Шаг = ШагОтчёта.Месяцы; } }
    public bool ЭтоКварталы { get => _шаг == ШагОтчёта.Кварталы; set { if (value) Шаг = ШагОтчёта.Кварталы; } }
    public bool ЭтоГоды { get => _шаг == ШагОтчёта.Годы; set { if (value) Шаг = ШагОтчёта.Годы; } }

    public bool ПоДням
    {
        get => _поДням;
        private set { if (SetProperty(ref _поДням, value)) OnPropertyChanged(nameof(ШагДоступен)); }
    }

    public bool ШагДоступен => !_поДням;

    private readonly СессияБазы _сессия;

    public void ВыбратьЕдиницуПоИд(Guid? ид)
    {
        if (_вЧём?.Ид == ид) return;
        // Only Ид of this entry is ever read here, so the other constructor arguments are
        // placeholders.
        _вЧём = ид is { } г ? new ПунктСправочника(г, string.Empty, null, 0, null) : null;
        if (_активен) Перечитать();
    }

    /// <summary>
    /// "всё" checks everything, "деньги" checks only ВидСчёта.Деньги accounts, and any other word
    /// unchecks everything. Rows are set through Тихо, then the set is saved and recomputed once.
    /// </summary>
    public void Отметить(string что)
    {
        foreach (var с in Счета)
        {
            с.Тихо(что switch
            {
                "всё" => true,
                "деньги" => с.Вид is ВидСчёта.Деньги,
                _ => false
            });
        }
        // With "деньги" the «Товар» row keeps its state; otherwise it is checked only for "всё".
        if (Товар is { } т && что != "деньги") т.Тихо(что == "всё");
        Сохранить();
        Перечитать();
    }

    public void Перечитать()
    {
        // Returns when a recompute is already under way or the current key is already fresh.
        if (_перечитываем || _свежесть.Свежо(КлючПоказа())) return;
        var позначка = _свежесть.Начать();
        // The result is recorded as computed only if the computation finishes without throwing,
        // and the finally block clears the re-entry flag in either case.
        try { ПеречитатьВнутри(); _свежесть.Посчитано(позначка, КлючПоказа()); }
        finally { _перечитываем = false; }
    }

    /// <summary>Тоже, но как будто раньше не считали — для кнопки «Обновить».</summary>
    public void ПеречитатьЗаново()
    {
        _свежесть.Сбросить();
        Перечитать();
    }

    private void ПеречитатьВнутри()
    {
        Подсчётов++;
        _перечитываем = true;
        using var tx = _сессия.СоздатьКонтекст();
        // Checks made in this session take priority over the saved set while the rows are rebuilt.
        var были = Счета.ToDictionary(с => с.Ид, с => с.Вкл);
        // Tokens that are not Guids turn into Guid.Empty, which is the same value as the «Товар»
        // marker.
        var сохранённые = (tx.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == КлючВыбора)?.Значение ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(т => Guid.TryParse(т, out var ид) ? ид : Guid.Empty)
            .ToHashSet();
        Счета.Clear();
        var все = tx.Счета.AsNoTracking().Where(с => !с.Архивный).ToList();
        var цветаПодкраски = ПодкраскаСтрок.Включена(tx)
            ? ПодкраскаСтрок.ЦветаСчетов(все) : null;
        // If the saved set names real accounts but none of them is still unarchived, it is dropped
        // and the defaults apply.
        if (сохранённые.Count > 0 && сохранённые.Any(ид => ид != Guid.Empty)
            && !все.Any(с => сохранённые.Contains(с.Ид)))
            сохранённые.Clear();

        // Walks the tree from the roots in Порядок order. Groups get no row of their own; their
        // children are added with the same уровень value that was passed in.
        void Добавить(Guid? родитель, int уровень)
        {
            foreach (var с in все.Where(с => с.РодительИд == родитель).OrderBy(с => с.Порядок))
            {
                if (с.ЭтоГруппа) { Добавить(с.Ид, уровень); continue; }
                var строка = new СтрокаВыбораСчёта(this, с.Ид, с.Название, уровень, с.Вид)
                {
                    ЗаливкаСтроки = Подкраска.Кисть(цветаПодкраски?.GetValueOrDefault(с.Ид), 52)
                };
                // Priority: the state the row had before the rebuild, then the saved set, then the
                // default of money accounts that are not ВнеИтогов.
                строка.Тихо(были.TryGetValue(с.Ид, out var был) ? был
                    : сохранённые.Count > 0 ? сохранённые.Contains(с.Ид)
                    : с.Вид is ВидСчёта.Деньги && !с.ВнеИтогов);
                Счета.Add(строка);
            }
        }
        Добавить(null, 0);
        if (СвоёДело.Включено(tx))
        {
            // Keeps the previous «Товар» state. On the first build it is checked when nothing was
            // saved or when the saved set holds Guid.Empty.
            var вВидимыйЕдиницу = Товар?.Вкл ?? (сохранённые.Count == 0 || сохранённые.Contains(Guid.Empty));
            Товар = new СтрокаВыбораСчёта(this, Guid.Empty, "Товар — по себестоимости", 0, ВидСчёта.Имущество) { ЗаливкаСтроки = Подкраска.Кисть(null, 52) };
            Товар.Тихо(вВидимыйЕдиницу);
        }
        else Товар = null;
        OnPropertyChanged(nameof(Товар));
        OnPropertyChanged(nameof(ЕстьТовар));

        var базовая = tx.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
        // The chosen unit wins, then the base unit. An id with no matching unit falls back to the
        // base unit, and with no unit at all the report uses 2 decimals and an empty symbol.
        var единицаИд = (_вЧём?.Ид) ?? базовая?.Ид ?? Guid.Empty;
        var единица = tx.Единицы.AsNoTracking().FirstOrDefault(е => е.Ид == единицаИд) ?? базовая;
        Знаков = единица?.ЗнаковПослеЗапятой ?? 2;
        Символ = единица?.Символ is { Length: > 0 } сим ? сим : единица?.Код ?? string.Empty;
        OnPropertyChanged(nameof(Знаков));
        OnPropertyChanged(nameof(Символ));

        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // With no period set, the report uses the current month.
        var отрезок = Отрезок ?? Отрезок.Месяц(сегодня);
        var шаг = _шаг;
        ПоДням = СлужбаОстатков.ПоДням(отрезок.С, отрезок.По);
        // Stock is added only in the base unit, so choosing any other unit hides it.
        var товарВидим = Товар?.Вкл == true && базовая != null && единицаИд == базовая.Ид;
        var ящики = Счета.Where(с => с.Вкл).Select(с => с.Ид).ToList();

        РядОстатков ряд;
        // With only «Товар» checked, a zero series over the period's dates is built, so the line
        // shows stock alone.
        if (ящики.Count == 0 && товарВидим)
        {
            var пустые = СлужбаОстатков.ДатыОтрезка(отрезок.С, отрезок.По, шаг)
                .Select(д => new ТочкаОстатка(д, 0)).ToList();
            ряд = new РядОстатков(пустые, new(), 0);
        }
        else ряд = new СлужбаОстатков(tx).Ряд(ящики, отрезок.С, отрезок.По, единицаИд, шаг);
        // The day before the period supplies the opening stock; it is null for an open start,
        // where AddDays(-1) on MinValue would throw.
        var дёнОтрезка = отрезок.С == DateOnly.MinValue ? null : (DateOnly?)отрезок.С.AddDays(-1);
        Dictionary<DateOnly, long> запас;
        if (!товарВидим) запас = new();
        else
        {
            var склад = new СлужбаТоваров(tx);
            запас = склад.ВТовареПоДатам(
                ряд.Точки.Select(т => т.Дата).Concat(дёнОтрезка is { } д ? new[] { д } : []).Distinct().ToList());
        }
        long было = ряд.Было + (дёнОтрезка is { } ди ? запас.GetValueOrDefault(ди) : 0);

        var сПрав = Счета.Where(с => с.Вкл && с.Вид == ВидСчёта.Долг).Select(с => с.Ид).ToList();
        // A split is offered only when some, but not all, checked accounts are debts; for example,
        // 3 checked with 1 debt gives true, and 2 checked that are both debts gives false.
        ЕстьРаскладка = сПрав.Count > 0 && сПрав.Count < ящики.Count;
        if (Раскладка && ЕстьРаскладка)
        {
            var самое = ящики.Except(сПрав).ToList();
            // The asset line includes stock, while the debt line does not.
            ТочкиАктивов = new СлужбаОстатков(tx)
                .Ряд(самое, отрезок.С, отрезок.По, единицаИд, шаг)
                .Точки.Select(т => new ТочкаЛинии(т.Дата, (decimal)(т.Остаток + запас.GetValueOrDefault(т.Дата)) / (decimal)Деньги.Множитель(Знаков))).ToList();
            ТочкиДолгов = new СлужбаОстатков(tx)
                .Ряд(сПрав, отрезок.С, отрезок.По, единицаИд, шаг)
                .Точки.Select(т => new ТочкаЛинии(т.Дата, (decimal)т.Остаток / (decimal)Деньги.Множитель(Знаков))).ToList();
        }
        else { ТочкиАктивов = new(); ТочкиДолгов = new(); }

        // Chart values are integer balances plus stock, divided by Деньги.Множитель for the unit's
        // decimals.
        Точки = ряд.Точки.Select(т => new ТочкаЛинии(т.Дата, (decimal)(т.Остаток + запас.GetValueOrDefault(т.Дата)) / (decimal)Деньги.Множитель(Знаков))).ToList();
        OnPropertyChanged(nameof(ЕстьЛиния));

        // The year-earlier series is shifted forward one year to overlay the current line and
        // leaves out stock. It is skipped for year 1, because AddYears(-1) cannot go below year 1.
        var годТочки = ГодНазад && отрезок.С.Year > 1
            ? new СлужбаОстатков(tx).Ряд(ящики, отрезок.С.AddYears(-1), отрезок.По.AddYears(-1), единицаИд, шаг).Точки
                .Select(т => new ТочкаЛинии(т.Дата.AddYears(1), (decimal)т.Остаток / (decimal)Деньги.Множитель(Знаков))).ToList()
            : new List<ТочкаЛинии>();
        ТочкиГодНазад = годТочки;

        БезЦены = ряд.БезЦены.Count == 0 ? string.Empty
            : "Не вошли в итог — нет цены на дату: " + string.Join(", ", ряд.БезЦены);

        Строки.Clear();
        var RU = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

        // Rows run newest first, and each change is measured against the previous point or the
        // opening balance. With an opening of 100 and points 120 and 90, the rows read 90 (−30)
        // and then 120 (+20).
        for (var и = ряд.Точки.Count - 1; и >= 0; и--)
        {
            var т = ряд.Точки[и];
            var предыдущий = и > 0 ? ряд.Точки[и - 1].Остаток + запас.GetValueOrDefault(ряд.Точки[и - 1].Дата) : было;
            var итог = т.Остаток + запас.GetValueOrDefault(т.Дата);
            var дельта = итог - предыдущий;
            // Days show date and weekday, and months show month and year. Quarters and years show
            // the period caption, plus ", на date" when the point is not the period's last day.
            Строки.Add(new СтрокаРяда(
                ПоДням
                ? т.Дата.ToString("d MMMM, ddd", RU)
                : шаг == ШагОтчёта.Месяцы || ПоДням ? т.Дата.ToString("MMMM yyyy", RU)
                    : $"{ПериодыШага.Подпись(шаг, т.Дата)}" + (т.Дата == ПериодыШага.КонецПериода(шаг, т.Дата) ? "" : $", на {т.Дата.ToString("d MMMM", RU)}"),
                Деньги.Показать(итог, Знаков),
                дельта == 0 ? "—" : (дельта > 0 ? "+" : "") + Деньги.Показать(дельта, Знаков),
                дельта < 0,
                дельта > 0));
        }

        if (ряд.Точки.Count >= 1 && (ящики.Count > 0 || товарВидим))
        {
            var начало = было;
            var конец = ряд.Точки[^1].Остаток + запас.GetValueOrDefault(ряд.Точки[^1].Дата);
            var дельта = конец - начало;
            Сводка = дельта >= 0
                ? "Стало больше на " + Деньги.Показать(дельта, Знаков) + " " + Символ
                : "Стало меньше на " + Деньги.Показать(-дельта, Знаков) + " " + Символ;
            // Months are whole 30-day blocks with a minimum of 1. For 1 January to 30 June, 31
            // December to 30 June is 181 days, giving 6 months, and the average is shown only from
            // 2 months up.
            var месяцев = Math.Max(1, (ряд.Точки[^1].Дата.DayNumber - (дёнОтрезка ?? отрезок.С).DayNumber) / 30);
            Среднее = месяцев >= 2
                ? $"Было {Деньги.Показать(начало, Знаков)}, стало {Деньги.Показать(конец, Знаков)} {Символ}   ·   в среднем {(дельта >= 0 ? "+" : "−")}{Деньги.Показать(Math.Abs(дельта) / месяцев, Знаков)} в месяц"
                : $"Было {Деньги.Показать(начало, Знаков)}, стало {Деньги.Показать(конец, Знаков)} {Символ}";
        }
        else
        {
            // Tells the user when «Товар» is checked but a non-base unit keeps it hidden.
            Сводка = ящики.Count == 0 && !товарВидим
                ? (Товар?.Вкл == true ? "Товар считается только в базовой единице — выберите её, чтобы увидеть линию." : "Отметьте счета слева — линия появится здесь.")
                : string.Empty;
            Среднее = string.Empty;
        }
        _перечитываем = false;
    }

    internal void ВыборИзменился()
    {
        // Ignored during a rebuild, so restoring checks neither saves nor recurses.
        if (_перечитываем) return;
        Сохранить();
        Перечитать();
    }

    private void Сохранить()
    {
        using var tx = _сессия.СоздатьКонтекст();
        // Checked account ids plus Guid.Empty when «Товар» is checked; an empty selection saves an
        // empty string.
        var выбраны = string.Join(",", Счета.Where(с => с.Вкл).Select(с => с.Ид)
            .Concat(Товар?.Вкл == true ? new[] { Guid.Empty } : []));
        // The query is tracked, so changing Значение is written by SaveChanges; a new setting is
        // added when none exists yet.
        var настройка = tx.Настройки.FirstOrDefault(н => н.Ключ == КлючВыбора);
        if (настройка == null) tx.Настройки.Add(new Настройка { Ключ = КлючВыбора, Значение = выбраны });
        else настройка.Значение = выбраны;
        tx.SaveChanges();
    }
}
