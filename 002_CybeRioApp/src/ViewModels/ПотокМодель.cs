using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;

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
    public СтрокаПотока? Выбранная { get => _выбранная; set => SetProperty(ref _выбранная, value); }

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
    public ОхватПотока Охват { get => _охват; set { if (SetProperty(ref _охват, value) && _активен) Перечитать(); } }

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
        using var база = _сессия.СоздатьКонтекст();
        var служба = new СлужбаПотока(база);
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
        Строки = СлужбаПотока.ПоПериодам(месяцы ?? [], _шаг).Reverse().Select(м => new СтрокаПотока(
            м.Начало, Подпись(м.Начало), Деньги.Показать(м.Доход), Деньги.Показать(м.Расход),
            Деньги.Показать(м.Осталось), м.Осталось < 0,
            м.Доход > 0 ? Math.Round(100m * м.Осталось / м.Доход) + "%" : string.Empty,
            м.Конец >= по, string.Empty, период)).ToList();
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
        if (!РаскрытыеВетви.Remove(ветка)) РаскрытыеВетви.Add(ветка);
        OnPropertyChanged(nameof(РаскрытыеВетви));
    }

    /// <summary>Скрыть диаграмму потока.</summary>
    public void СкрытьПоток() => ПотокВиден = false;
}
