using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Data.Повторения;
using Срок = CybeRio.Data.Повторения.Срок;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Календарь регулярных платежей: список правил повторения, предстоящие сроки по ним
/// (<see cref="СлужбаПовторений.Предстоящее"/>) и карточка правки одного правила.
/// </summary>
public sealed class КалендарьМодель : ObservableObject
{
    /// <summary>На сколько месяцев вперёд показывать предстоящие сроки.</summary>
    public const int МесяцевВперёд = 3;

    private readonly СессияБазы _сессия;
    private IReadOnlyList<Повторение> _правила = [];
    private IReadOnlyList<Срок> _предстоящее = [];
    private Повторение? _карточка;
    private bool _изменено;
    private DateOnly _месяцСетки = new(DateTime.Today.Year, DateTime.Today.Month, 1);

    public КалендарьМодель(СессияБазы сессия)
    {
        _сессия = сессия;
    }

    /// <summary>Новый контекст базы раздела (для выгрузки календаря).</summary>
    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    /// <summary>Имя базы — по имени её файла.</summary>
    public string ИмяБазы => System.IO.Path.GetFileNameWithoutExtension(_сессия.Путь);

    /// <summary>Спросить, можно ли бросить несохранённую карточку; без него карточка не бросается.</summary>
    public Func<Task<bool>>? Страж { get; set; }

    /// <summary>Правила повторения по названию.</summary>
    public IReadOnlyList<Повторение> Правила { get => _правила; private set => SetProperty(ref _правила, value); }

    /// <summary>Сроки по правилам на ближайшие месяцы.</summary>
    public IReadOnlyList<Срок> Предстоящее { get => _предстоящее; private set => SetProperty(ref _предстоящее, value); }

    /// <summary>Первое число месяца, показанного сеткой.</summary>
    public DateOnly МесяцСетки { get => _месяцСетки; set => SetProperty(ref _месяцСетки, value); }

    /// <summary>Правило в карточке (копия, отвязанная от базы).</summary>
    public Повторение? Карточка
    {
        get => _карточка;
        private set
        {
            if (!SetProperty(ref _карточка, value)) return;
            _изменено = false;
            OnPropertyChanged(nameof(ЕстьКарточка));
            OnPropertyChanged(nameof(ЭтоНовое));
            OnPropertyChanged(nameof(Название));
            OnPropertyChanged(nameof(Пауза));
            OnPropertyChanged(nameof(ЕстьНесохранённое));
        }
    }

    /// <summary>Карточка открыта.</summary>
    public bool ЕстьКарточка => _карточка is not null;

    /// <summary>В карточке новое, ещё не записанное правило.</summary>
    public bool ЭтоНовое => _карточка is not null && !_правила.Any(п => п.Ид == _карточка.Ид);

    /// <summary>В карточке есть правки, не записанные в базу.</summary>
    public bool ЕстьНесохранённое => _карточка is not null && (_изменено || ЭтоНовое);

    /// <summary>Название правила в карточке.</summary>
    public string Название
    {
        get => _карточка?.Название ?? string.Empty;
        set { if (_карточка is null || _карточка.Название == value) return; _карточка.Название = value; Изменено(); }
    }

    /// <summary>Правило на паузе: сроков не даёт.</summary>
    public bool Пауза
    {
        get => _карточка is { Активно: false };
        set { if (_карточка is null || _карточка.Активно != value) return; _карточка.Активно = !value; Изменено(); }
    }

    private void Изменено()
    {
        _изменено = true;
        OnPropertyChanged(nameof(Название));
        OnPropertyChanged(nameof(Пауза));
        OnPropertyChanged(nameof(ЕстьНесохранённое));
    }

    /// <summary>Перечитать правила и сроки; если задан <paramref name="выбрать"/>, открыть это правило в карточке.</summary>
    public void Перечитать(Guid? выбрать = null)
    {
        using var база = _сессия.СоздатьКонтекст();
        Правила = база.Повторения.AsNoTracking().OrderBy(п => п.Название).ToList();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        Предстоящее = new СлужбаПовторений(база).Предстоящее(сегодня, сегодня.AddMonths(МесяцевВперёд), false);
        var ид = выбрать ?? (_изменено ? null : _карточка?.Ид);
        if (ид is not null || !_изменено) Карточка = _правила.FirstOrDefault(п => п.Ид == ид);
        else OnPropertyChanged(nameof(ЭтоНовое));
    }

    /// <summary>Записать карточку в базу.</summary>
    public void Сохранить()
    {
        if (_карточка is null) return;
        using var база = _сессия.СоздатьКонтекст();
        if (ЭтоНовое) база.Повторения.Add(_карточка); else база.Повторения.Update(_карточка);
        база.SaveChanges();
        _изменено = false;
        Перечитать(_карточка.Ид);
    }

    /// <summary>Бросить правки карточки: перечитать правило из базы.</summary>
    public void Отменить()
    {
        var ид = _карточка?.Ид;
        _изменено = false;
        Карточка = null;
        Перечитать(ид);
    }

    /// <summary>Удалить правило карточки с сегодняшнего дня.</summary>
    public ИтогЗаписи? Удалить()
    {
        if (_карточка is null) return null;
        if (ЭтоНовое) { Карточка = null; return null; }
        using var база = _сессия.СоздатьКонтекст();
        var итог = new СлужбаПовторений(база).Удалить(_карточка.Ид, DateOnly.FromDateTime(DateTime.Today));
        if (итог.Удалось) { Карточка = null; Перечитать(); }
        return итог;
    }

    /// <summary>
    /// Завести правило ежемесячного платежа по кредитной карте в день платежа на сумму долга;
    /// несохранённая карточка бросается лишь с согласия <see cref="Страж"/>.
    /// </summary>
    public async Task НовыйПлатёжПоКредиткеСоСтражем(Guid счётИд, string название, int день, long долг)
    {
        if (ЕстьНесохранённое && (Страж is null || !await Страж())) return;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        Карточка = new Повторение
        {
            Название = "Платёж по карте " + название,
            Вид = ВидОперации.Перевод,
            Расписание = ВидРасписания.Ежемесячно,
            ДеньМесяца = день,
            ДатаНачала = сегодня,
            СчётКудаИд = счётИд,
            Сумма = долг,
        };
    }

    /// <summary>
    /// Завести правило, которое проводит сценарий по расписанию: каждый месяц в сегодняшнее число;
    /// несохранённая карточка бросается лишь с согласия <see cref="Страж"/>.
    /// </summary>
    public async Task НовоеПоСценариюСоСтражем(Guid сценарийИд, string название)
    {
        if (ЕстьНесохранённое && (Страж is null || !await Страж())) return;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        Карточка = new Повторение { Название = название, СценарийИд = сценарийИд, ДеньМесяца = сегодня.Day, ДатаНачала = сегодня };
    }
}
