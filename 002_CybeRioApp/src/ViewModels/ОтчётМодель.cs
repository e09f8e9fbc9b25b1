using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Отчёт «Куда ушли деньги»: доходы, расходы и переводы по дереву статей за отрезок из шапки.
/// Считает <see cref="СлужбаОтчётаКуда"/>; отбор по счетам и участникам задаёт <see cref="ОтборОтчётаМодель"/>.
/// </summary>
public sealed class ОтчётМодель : ObservableObject
{
    private readonly СессияБазы _сессия;
    private bool _активен;
    private Отрезок _отрезок = Отрезок.Месяц(DateOnly.FromDateTime(DateTime.Today));
    private ПунктСправочника? _вЧём;
    private ПотокПоСтатьям _поток = ПотокПоСтатьям.Пусто;

    public ОтчётМодель(СессияБазы сессия)
    {
        _сессия = сессия;
        Отбор = new ОтборОтчётаМодель(сессия, "интерфейс.отчёт.куда.отбор", Перечитать);
    }

    /// <summary>Отбор счетов и участников отчёта.</summary>
    public ОтборОтчётаМодель Отбор { get; }

    /// <summary>Валюты, в которых можно показать суммы.</summary>
    public ObservableCollection<ПунктСправочника> Единицы { get; } = [];

    /// <summary>Поток по статьям за отрезок.</summary>
    public ПотокПоСтатьям Поток { get => _поток; private set => SetProperty(ref _поток, value); }

    /// <summary>Вкладка открыта: при открытии отчёт перечитывается.</summary>
    public bool Активен
    {
        get => _активен;
        set { if (_активен == value) return; _активен = value; if (value) Перечитать(); }
    }

    /// <summary>Отрезок отчёта; при смене отчёт перечитывается, если вкладка открыта.</summary>
    public Отрезок Отрезок
    {
        get => _отрезок;
        set
        {
            if (!SetProperty(ref _отрезок, value)) return;
            OnPropertyChanged(nameof(Шаг));
            OnPropertyChanged(nameof(ЭтоМесяц));
            OnPropertyChanged(nameof(ЭтоКвартал));
            OnPropertyChanged(nameof(ЭтоГод));
            if (_активен) Перечитать();
        }
    }

    /// <summary>Шаг отчёта: вид отрезка (месяц, квартал, год).</summary>
    public ВидОтрезка Шаг => _отрезок.Вид;

    /// <summary>Отчёт за текущий месяц.</summary>
    public bool ЭтоМесяц { get => Шаг == ВидОтрезка.Месяц; set { if (value) Отрезок = Отрезок.Месяц(Сегодня); } }

    /// <summary>Отчёт за текущий квартал.</summary>
    public bool ЭтоКвартал { get => Шаг == ВидОтрезка.Квартал; set { if (value) Отрезок = Отрезок.Квартал(Сегодня); } }

    /// <summary>Отчёт за текущий год.</summary>
    public bool ЭтоГод { get => Шаг == ВидОтрезка.Год; set { if (value) Отрезок = Отрезок.Год(Сегодня); } }

    /// <summary>В какой валюте показывать суммы.</summary>
    public ПунктСправочника? ВЧём { get => _вЧём; set => SetProperty(ref _вЧём, value); }

    /// <summary>Записи статьи строки за отрезок отчёта — в ленте (двойной щелчок по строке).</summary>
    public Action<Guid, Отрезок, bool>? ПоказатьСтатью { get; set; }

    private static DateOnly Сегодня => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>Показать месяц, в который входит дата.</summary>
    public void ПоказатьМесяц(DateOnly месяц)
    {
        var начало = new DateOnly(месяц.Year, месяц.Month, 1);
        var конец = начало.AddMonths(1).AddDays(-1);
        Отрезок = new Отрезок(начало, конец < Сегодня ? конец : Сегодня, ВидОтрезка.Месяц);
    }

    /// <summary>Шаг на отрезок назад.</summary>
    public void Назад() => Отрезок = _отрезок.Назад();

    /// <summary>Шаг на отрезок вперёд, не дальше сегодняшнего дня.</summary>
    public void Вперёд() => Отрезок = _отрезок.Вперёд(Сегодня);

    /// <summary>Перечитать валюты и поток по статьям.</summary>
    public void Перечитать()
    {
        Отбор.Перечитать();
        using var база = _сессия.СоздатьКонтекст();
        var ид = _вЧём?.Ид ?? new СлужбаКурсов(база).Базовая?.Ид;
        Единицы.Clear();
        foreach (var е in база.Единицы.AsNoTracking().Where(е => !е.Архивная && е.Вид == ВидЕдиницы.Валюта).OrderBy(е => е.Код).ToList())
            Единицы.Add(new ПунктСправочника(е.Ид, е.Код + " — " + е.Название));
        _вЧём = Единицы.FirstOrDefault(е => е.Ид == ид) ?? Единицы.FirstOrDefault();
        OnPropertyChanged(nameof(ВЧём));
        Поток = new СлужбаОтчётаКуда(база).ПотокПоСтатьям(_отрезок, Отбор.Отбор);
    }
}
