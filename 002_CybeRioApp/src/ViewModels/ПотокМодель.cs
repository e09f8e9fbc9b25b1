using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.App.Views;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Отчёт «Куда всё делось» по периодам: доход, расход и остаток по месяцам, кварталам или годам за выбранный охват.
/// Считает <see cref="СлужбаПотока"/>; суммы пересчитываются в выбранную валюту.
/// </summary>
public sealed class ПотокМодель : ObservableObject
{
    private readonly СессияБазы _сессия;
    private bool _активен;
    private Guid? _вЧём;
    private ШагОтчёта _шаг;
    private ОхватПотока _охват = ОхватПотока.Год;
    private IReadOnlyList<СтрокаПотока> _строки = [];
    private СтрокаПотока? _выбранная;
    private bool _потокВиден = true;
    private string _безКурса = string.Empty;
    private IReadOnlyList<МесяцПотока> _периоды = [];
    private IReadOnlyList<МесяцГрафика> _данныеГрафика = [];
    private РаскладкаПотока? _раскладка;
    private int _знаков = 2;
    private string _знакЕдиницы = string.Empty;

    public ПотокМодель(СессияБазы сессия)
    {
        _сессия = сессия;
        Отбор = new ОтборОтчётаМодель(сессия, "интерфейс.отчёт.поток.отбор", Перечитать);
    }

    /// <summary>Отбор счетов и участников.</summary>
    public ОтборОтчётаМодель Отбор { get; }

    /// <summary>Открыть период в отчёте «Куда ушли деньги».</summary>
    public Action<DateOnly, ШагОтчёта>? ПоказатьПериод { get; set; }

    /// <summary>Раскрытые ветви диаграммы потока.</summary>
    public HashSet<Guid> РаскрытыеВетви { get; } = [];

    /// <summary>Строки таблицы, новые сверху.</summary>
    public IReadOnlyList<СтрокаПотока> Строки { get => _строки; private set => SetProperty(ref _строки, value); }

    /// <summary>Выбранная строка таблицы.</summary>
    public СтрокаПотока? Выбранная
    {
        get => _выбранная;
        set
        {
            if (!SetProperty(ref _выбранная, value)) return;
            OnPropertyChanged(nameof(НомерВыбранного));
            OnPropertyChanged(nameof(ЕстьВыбранный));
            if (value is not null) ПотокВиден = true;
            Разложить();
        }
    }

    /// <summary>Номер столбика выбранной строки на графике (слева направо), −1 — ничего не выбрано.</summary>
    public int НомерВыбранного => _выбранная is null ? -1 : _строки.Count - 1 - IndexOf(_выбранная);

    /// <summary>Строка выбрана: под графиком виден её поток.</summary>
    public bool ЕстьВыбранный => _выбранная is not null;

    /// <summary>Столбики графика, от старых периодов к новым.</summary>
    public IReadOnlyList<МесяцГрафика> ДанныеГрафика { get => _данныеГрафика; private set => SetProperty(ref _данныеГрафика, value); }

    /// <summary>Поток выбранного периода: узлы и ленты диаграммы.</summary>
    public РаскладкаПотока? Раскладка { get => _раскладка; private set => SetProperty(ref _раскладка, value); }

    /// <summary>Знаков после запятой у основной единицы.</summary>
    public int Знаков { get => _знаков; private set => SetProperty(ref _знаков, value); }

    /// <summary>Символ основной единицы.</summary>
    public string ЗнакЕдиницы { get => _знакЕдиницы; private set => SetProperty(ref _знакЕдиницы, value); }

    /// <summary>Диаграмма потока показана.</summary>
    public bool ПотокВиден { get => _потокВиден; private set => SetProperty(ref _потокВиден, value); }

    /// <summary>Предупреждение: для какого месяца нет курса выбранной валюты.</summary>
    public string БезКурса { get => _безКурса; private set => SetProperty(ref _безКурса, value); }

    /// <summary>Вкладка открыта: при открытии отчёт перечитывается.</summary>
    public bool Активен
    {
        get => _активен;
        set { if (_активен == value) return; _активен = value; if (value) Перечитать(); }
    }

    /// <summary>Шаг строк: месяцы, кварталы или годы.</summary>
    public ШагОтчёта Шаг { get => _шаг; set { if (SetProperty(ref _шаг, value) && _активен) Перечитать(); } }

    /// <summary>За какой срок показывать.</summary>
    public ОхватПотока Охват { get => _охват; set { if (!SetProperty(ref _охват, value)) return;
        foreach (var имя in new[] { nameof(ПолгодаВыбрано), nameof(ГодВыбрано), nameof(ДваГодаВыбрано), nameof(ВсеВыбрано) }) OnPropertyChanged(имя);
        if (_активен) Перечитать(); } }

    /// <summary>Переключатели охвата и шага для группы кнопок раздела.</summary>
    public bool ПолгодаВыбрано { get => _охват == ОхватПотока.Полгода; set { if (value) Охват = ОхватПотока.Полгода; } }
    public bool ГодВыбрано { get => _охват == ОхватПотока.Год; set { if (value) Охват = ОхватПотока.Год; } }
    public bool ДваГодаВыбрано { get => _охват == ОхватПотока.ДваГода; set { if (value) Охват = ОхватПотока.ДваГода; } }
    public bool ВсеВыбрано { get => _охват == ОхватПотока.ВсёВремя; set { if (value) Охват = ОхватПотока.ВсёВремя; } }
    public bool ПоМесяцам { get => _шаг == ШагОтчёта.Месяцы; set { if (value) Шаг = ШагОтчёта.Месяцы; } }
    public bool ПоКварталам { get => _шаг == ШагОтчёта.Кварталы; set { if (value) Шаг = ШагОтчёта.Кварталы; } }
    public bool ПоГодам { get => _шаг == ШагОтчёта.Годы; set { if (value) Шаг = ШагОтчёта.Годы; } }

    /// <summary>В какой валюте показывать суммы.</summary>
    public void ВыбратьЕдиницуПоИд(Guid? ид)
    {
        if (_вЧём == ид) return;
        _вЧём = ид;
        if (_активен) Перечитать();
    }

    /// <summary>Перечитать строки за охват.</summary>
    public void Перечитать()
    {
        Отбор.Перечитать();
        using var база = _сессия.СоздатьКонтекст();
        var служба = new СлужбаПотока(база);
        var основная = new СлужбаКурсов(база).Базовая;
        Знаков = основная?.ЗнаковПослеЗапятой ?? 2;
        ЗнакЕдиницы = основная is null ? string.Empty : основная.Символ.Length > 0 ? основная.Символ : основная.Код;
        var по = DateOnly.FromDateTime(DateTime.Today);
        var с = _охват switch
        {
            ОхватПотока.Полгода => по.AddMonths(-5),
            ОхватПотока.Год => по.AddMonths(-11),
            ОхватПотока.ДваГода => по.AddMonths(-23),
            _ => служба.ПерваяЗапись() ?? по,
        };
        с = new DateOnly(с.Year, с.Month, 1);
        IReadOnlyList<МесяцПотока>? месяцы = служба.ПоМесяцам(с, по, Отбор.Отбор).Месяцы;
        DateOnly? безКурса = null;
        if (_вЧём is Guid ид) (месяцы, безКурса) = служба.ВЕдинице(месяцы, ид);
        БезКурса = безКурса is DateOnly д ? "Нет курса валюты на " + д.ToString("dd.MM.yyyy") : string.Empty;
        var период = _шаг switch { ШагОтчёта.Кварталы => "квартал", ШагОтчёта.Годы => "год", _ => "месяц" };
        _периоды = СлужбаПотока.ПоПериодам(месяцы ?? [], _шаг);
        ДанныеГрафика = _периоды.Select(м => new МесяцГрафика(
            _шаг == ШагОтчёта.Месяцы ? м.Начало.ToString("MMM", new System.Globalization.CultureInfo("ru-RU")) : Подпись(м.Начало),
            м.Начало.Year.ToString(), Подпись(м.Начало), м.Доход, м.Расход, м.Конец >= по, период, м.Начало.Month == 1)).ToList();
        _выбранная = null;
        Строки = _периоды.Reverse().Select(м => new СтрокаПотока(
            м.Начало, Подпись(м.Начало), Деньги.Показать(м.Доход), Деньги.Показать(м.Расход),
            Деньги.Показать(м.Осталось), м.Осталось < 0,
            м.Доход > 0 ? Math.Round(100m * м.Осталось / м.Доход) + "%" : string.Empty,
            м.Конец >= по, string.Empty, период)).ToList();
        Выбранная = _строки.FirstOrDefault();
    }

    private int IndexOf(СтрокаПотока строка)
    {
        for (var i = 0; i < _строки.Count; i++) if (ReferenceEquals(_строки[i], строка)) return i;
        return -1;
    }

    /// <summary>Раскладывает поток по статьям за период выбранной строки.</summary>
    private void Разложить()
    {
        var номер = НомерВыбранного;
        if (номер < 0 || номер >= _периоды.Count) { Раскладка = null; return; }
        var период = _периоды[номер];
        using var база = _сессия.СоздатьКонтекст();
        var поток = new СлужбаОтчётаКуда(база).ПотокПоСтатьям(new Отрезок(период.Начало, период.Конец, ВидОтрезка.Свой), Отбор.Отбор);
        Раскладка = РаскладкаПотока.Разложить(поток, РаскрытыеВетви.Count > 0 ? РаскрытыеВетви.First() : null);
    }

    private string Подпись(DateOnly начало) => _шаг switch
    {
        ШагОтчёта.Кварталы => (начало.Month + 2) / 3 + " кв. " + начало.Year,
        ШагОтчёта.Годы => начало.Year.ToString(),
        _ => начало.ToString("MMMM yyyy", new System.Globalization.CultureInfo("ru-RU")),
    };

    /// <summary>Открыть период строки в отчёте «Куда ушли деньги».</summary>
    public void Открыть(СтрокаПотока строка)
    {
        if (строка.Начало is DateOnly начало) ПоказатьПериод?.Invoke(начало, _шаг);
    }

    /// <summary>Выбрать строку по номеру столбика графика (слева направо, от старых к новым).</summary>
    public bool ВыбратьНаГрафике(int номер)
    {
        var индекс = _строки.Count - 1 - номер;
        if (индекс < 0 || индекс >= _строки.Count) return false;
        Выбранная = _строки[индекс];
        return true;
    }

    /// <summary>Открыть период столбика графика.</summary>
    public void ОткрытьНаГрафике(int номер)
    {
        if (ВыбратьНаГрафике(номер)) Открыть(_выбранная!);
    }

    /// <summary>Раскрыть или свернуть ветвь диаграммы.</summary>
    public void ПереключитьВетку(Guid ветка)
    {
        // Раскладка раскрывает одну ветку: щелчок по другой закрывает прежнюю.
        var была = РаскрытыеВетви.Contains(ветка);
        РаскрытыеВетви.Clear();
        if (!была) РаскрытыеВетви.Add(ветка);
        OnPropertyChanged(nameof(РаскрытыеВетви));
        Разложить();
    }

    /// <summary>Скрыть диаграмму потока.</summary>
    public void СкрытьПоток() => ПотокВиден = false;
}
