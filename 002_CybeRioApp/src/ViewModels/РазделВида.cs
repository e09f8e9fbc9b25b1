/*
 * Wizard state for which sections stay on the left rail, whether all reports show, which optional
 * blocks are on and whether Главная opens first. The constructor reads its start state from
 * ГлавнаяМодель and Применить writes it back. Each РазделВида row wraps one section and calls back
 * into the wizard when the user toggles it, which turns the level into Свой. Every change goes
 * through Изменилось, which raises notices for the derived properties and applies at once when
 * СразуПрименять is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// One row of the section list: holds the visibility flag and tells the owning wizard only about
/// changes made through Виден.
/// </summary>
public sealed class РазделВида : ObservableObject
{
    public РазделВида(Раздел раздел, string название, string пояснение, bool виден, Action изменился)
    {
        Раздел = раздел;
        Название = название;
        Пояснение = пояснение;
        _виден = виден;
        // The callback is stored rather than raised here, so building a row never reports a
        // change.
        this.изменился = изменился;
    }

    public Раздел Раздел { get; }

    public string Название { get; }

    /// <summary>3.27 — по просьбе: рядом с названием раздела подписано, зачем он.</summary>
    public string Пояснение { get; }
    private readonly Action изменился;
    private bool _виден;

    public bool Виден
    {
        get => _виден;
        // SetProperty returns false for an unchanged value, so re-setting the same flag never
        // calls the owner.
        set { if (SetProperty(ref _виден, value)) изменился(); }
    }

    /// <summary>Поставить, не считая перемену своей.</summary>
    internal void Поставить(bool виден) => SetProperty(ref _виден, виден, nameof(Виден));
}

public sealed class МастерВида : ObservableObject
{
    private readonly ГлавнаяМодель _главная;
    private УровеньВида _уровень;
    private bool _всеОтчёты;
    private bool _главнаяПервой;
    private bool _гараж;
    private bool _семья;
    private bool _питомцы;
    private bool _дело;
    private bool _сроки;

    public МастерВида(ГлавнаяМодель главная, bool сразуПрименять = false, bool сБлоками = true)
    {
        _главная = главная;
        СразуПрименять = сразуПрименять;
        СБлоками = сБлоками;
        // Rows follow the order of ГлавнаяМодель.УбираютсяВидом; a section starts visible unless
        // it is already in УбраныВидом.
        Разделы = new ObservableCollection<РазделВида>(
            ГлавнаяМодель.УбираютсяВидом.Select(р => new РазделВида(
                р, Имя(р), Зачем(р),
                виден: !главная.УбраныВидом.Contains(р), РазделИзменён)));
        _всеОтчёты = !главная.ТолькоОсновныеОтчёты;
        // Priority order: ТолькоКвартира wins over ВидПросто, and Полностью needs both no removed
        // sections and all reports. For example, ВидПросто false with one section removed gives
        // Свой.
        _уровень = главная.ТолькоКвартира ? УровеньВида.ТолькоКвартира
                 : главная.ВидПросто ? УровеньВида.Просто
                 : главная.УбраныВидом.Count == 0 && _всеОтчёты ? УровеньВида.Полностью
                 : УровеньВида.Свой;
        var (г, с, п, к, д, с2) = (главная.РежимГаража, главная.РежимСемьи, главная.РежимПитомцев,
                                   главная.РежимКвартиры, главная.СвоёДело, главная.РежимСроков);
        // Fields are assigned directly, bypassing the setters, so construction raises no notices
        // and never triggers Применить.
        _гараж = г; _семья = с; _питомцы = п; _квартира = к; _дело = д; _сроки = с2;
        _главнаяПервой = главная.Доска.Стартовая;
    }

    /// <summary>Применять, не дожидаясь кнопки: на экране первого входа много флажков сразу, и оно и задумано для новичка.</summary>
    public bool СразуПрименять { get; }

    /// <summary>С блоками — флажки «есть гараж / семья / питомцы / своё дело» и «следить за сроками». Без блоков мастер их не применяет.</summary>
    public bool СБлоками { get; }

    public ObservableCollection<РазделВида> Разделы { get; }

    /// <summary>
    /// Any section not listed falls back to its enum name.
    /// </summary>
    public static string Имя(Раздел р) => р switch
    {
        Раздел.Главная => "Главная",
        Раздел.Счета => "Счета",
        Раздел.Статьи => "Статьи",
        Раздел.Проекты => "Проекты",
        Раздел.Справочники => "Справочники",
        Раздел.Бюджет => "Бюджет",
        Раздел.Сценарии => "Сценарии",
        Раздел.Календарь => "Календарь",
        Раздел.Реестр => "Реестр",
        Раздел.Отчёты => "Отчёты",
        Раздел.Квартира => "Квартира",
        Раздел.Гараж => "Гараж",
        Раздел.Семья => "Семья",
        Раздел.Питомцы => "Питомцы",
        Раздел.Дело => "Своё дело",
        Раздел.Сроки => "Сроки",
        _ => р.ToString(),
    };

    /// <summary>Зачем нужен раздел — для мастера вида (3.27); для остальных разделов пусто.</summary>
    private static string Зачем(Раздел р) => р switch
    {
        Раздел.Главная => "всё сразу: что скоро, напоминания, бюджет, цели",
        Раздел.Счета => "карты, наличные, вклады, долги — остатки и сверка с банком",
        Раздел.Статьи => "на что тратите и откуда доходы — дерево статей; статью можно завести и прямо из записи",
        Раздел.Проекты => "ремонт, отпуск, машина — сколько ушло на дело целиком",
        Раздел.Справочники => "магазины, люди, товары, валюты",
        Раздел.Бюджет => "план трат на месяц и сколько осталось",
        Раздел.Сценарии => "цепочки записей одним действием — зарплата с налогом, перевод с комиссией",
        Раздел.Календарь => "регулярные платежи и доходы: что повторяется и когда",
        _ => string.Empty,
    };

    public УровеньВида Уровень
    {
        get => _уровень;
        set
        {
            // Re-selecting the current level is ignored, except Свой, which always falls through
            // to Изменилось and so still notifies and, with СразуПрименять, applies.
            if (_уровень == value && value != УровеньВида.Свой) return;
            _уровень = value;
            // Under Просто a row stays visible only when its enum name is absent from
            // Настройки.ВидПрограммы.Просто, and reports drop to the main ones. Свой and
            // ТолькоКвартира leave the rows as they are.
            if (value == УровеньВида.Просто)
                Поставить(р => !Настройки.ВидПрограммы.Просто.Contains(р.ToString()), всеОтчёты: false);
            else if (value == УровеньВида.Полностью)
                Поставить(_ => true, всеОтчёты: true);
            Изменилось();
        }
    }

    public bool ЭтоПросто
    {
        get => _уровень == УровеньВида.Просто;
        set { if (value) Уровень = УровеньВида.Просто; }
    }

    public bool ЭтоПолностью
    {
        get => _уровень == УровеньВида.Полностью;
        set { if (value) Уровень = УровеньВида.Полностью; }
    }

    public bool ЭтоСвой
    {
        get => _уровень == УровеньВида.Свой;
        set { if (value) Уровень = УровеньВида.Свой; }
    }

    /// <summary>3.35 — вид «только квартира»: слева квартира, реестр, статьи, отчёты и календарь.</summary>
    public bool ЭтоКвартира
    {
        get => _уровень == УровеньВида.ТолькоКвартира;
        set { if (value) Уровень = УровеньВида.ТолькоКвартира; }
    }

    /// <summary>Разделы можно выбирать, пока вид — не «только квартира».</summary>
    public bool МожноВыбирать => _уровень != УровеньВида.ТолькоКвартира;

    /// <summary>Все отчёты — или четыре основных («Куда всё делось», «Сколько есть», «Что дальше», «Доходы и расходы»; 3.25). Перемена делает вид своим.</summary>
    public bool ВсеОтчёты
    {
        get => _всеОтчёты;
        set
        {
            if (!SetProperty(ref _всеОтчёты, value)) return;
            // The field is set directly, so the level notice comes from Изменилось rather than the
            // Уровень setter.
            _уровень = УровеньВида.Свой;
            Изменилось();
        }
    }

    private void Поставить(Func<Раздел, bool> виден, bool всеОтчёты)
    {
        // The row's internal Поставить is used so bulk changes do not fire РазделИзменён and flip
        // the level back to Свой.
        foreach (var п in Разделы) п.Поставить(виден(п.Раздел));
        // The explicit name raises the ВсеОтчёты notice here, because Изменилось does not include
        // ВсеОтчёты in its list.
        SetProperty(ref _всеОтчёты, всеОтчёты, nameof(ВсеОтчёты));
    }

    private void РазделИзменён()
    {
        // Any manual row toggle means the set no longer matches a preset.
        _уровень = УровеньВида.Свой;
        Изменилось();
    }

    public bool Гараж { get => _гараж; set { if (SetProperty(ref _гараж, value)) Изменилось(); } }
    public bool Семья { get => _семья; set { if (SetProperty(ref _семья, value)) Изменилось(); } }
    public bool Питомцы { get => _питомцы; set { if (SetProperty(ref _питомцы, value)) Изменилось(); } }

    private bool _квартира;
    /// <summary>В «только квартире» флажок стоит всегда, а свой ответ при этом не меняется.</summary>
    public bool Квартира
    {
        // The getter returns the effective value; the stored answer in _квартира survives a switch
        // to ТолькоКвартира and back.
        get => _квартира || _уровень == УровеньВида.ТолькоКвартира;
        set { if (SetProperty(ref _квартира, value)) Изменилось(); }
    }
    public bool Дело { get => _дело; set { if (SetProperty(ref _дело, value)) Изменилось(); } }

    /// <summary>Сроки нужны, когда включены гараж, семья или питомцы: тогда флажок стоит сам и снять его нельзя.</summary>
    public bool Сроки { get => _сроки || СрокиНужны; set { if (SetProperty(ref _сроки, value)) Изменилось(); } }

    public bool СрокиНужны => _гараж || _семья || _питомцы;

    public bool СрокиМожноСнять => !СрокиНужны;

    /// <summary>«Главная» на рельсе — когда вид не «только квартира» и раздел «Главная» виден.</summary>
    public bool ГлавнаяНаРельсе => _уровень != УровеньВида.ТолькоКвартира && Разделы.First(п => п.Раздел == Раздел.Главная).Виден;

    public bool ГлавнаяПервой
    {
        // The stored preference is kept, but it reads false while Главная is off the rail.
        get => _главнаяПервой && ГлавнаяНаРельсе;
        set { if (SetProperty(ref _главнаяПервой, value)) Изменилось(); }
    }

    /// <summary>
    /// РеестрПервым is just the complement; setting it to false does nothing.
    /// </summary>
    public bool РеестрПервым { get => !ГлавнаяПервой; set { if (value) ГлавнаяПервой = false; } }

    /// <summary>Что останется слева, — чтобы не угадывать по пунктам мастера.</summary>
    public string Предпросмотр
    {
        get
        {
            // A section with no row counts as visible.
            bool виден(Раздел р) => Разделы.FirstOrDefault(п => п.Раздел == р)?.Виден ?? true;
            var была = new List<Раздел>();
            // ТолькоКвартира shows a fixed list and ignores the rows and the block flags except
            // Сроки.
            if (_уровень == УровеньВида.ТолькоКвартира)
            {
                была.AddRange(new[] { Раздел.Квартира, Раздел.Реестр, Раздел.Статьи, Раздел.Отчёты, Раздел.Календарь });
                if (Сроки) была.Add(Раздел.Сроки);
                return "Слева: " + string.Join(" · ", была.Select(Имя)) + ". Отчёты — «Куда всё делось» и «Личная инфляция».";
            }
            // Core sections are listed in this fixed order, then the optional blocks in the order
            // below, each through its effective getter.
            foreach (var р in new[] { Раздел.Главная, Раздел.Реестр, Раздел.Счета, Раздел.Статьи, Раздел.Проекты,
                                       Раздел.Справочники, Раздел.Отчёты, Раздел.Бюджет, Раздел.Сценарии, Раздел.Календарь })
                if (виден(р)) была.Add(р);
            if (Дело) была.Add(Раздел.Дело);
            if (Квартира) была.Add(Раздел.Квартира);
            if (Гараж) была.Add(Раздел.Гараж);
            if (Семья) была.Add(Раздел.Семья);
            if (Питомцы) была.Add(Раздел.Питомцы);
            if (Сроки) была.Add(Раздел.Сроки);
            return "Слева: " + string.Join(" · ", была.Select(Имя)) + "."
                 + (ВсеОтчёты ? " Отчёты — все." : " Отчёты — четыре основных: «Куда всё делось», «Сколько есть», «Что дальше», «Доходы и расходы».");
        }
    }

    private void Изменилось()
    {
        // Предпросмотр and the effective getters are re-announced on every change, since they
        // depend on several fields at once.
        foreach (var имя in new[] { nameof(Уровень), nameof(ЭтоПросто), nameof(ЭтоПолностью), nameof(ЭтоСвой),
                                     nameof(ЭтоКвартира), nameof(МожноВыбирать),
                                     nameof(Квартира), nameof(Сроки), nameof(СрокиНужны), nameof(СрокиМожноСнять), nameof(ГлавнаяНаРельсе), nameof(ГлавнаяПервой), nameof(РеестрПервым), nameof(Предпросмотр) })
            OnPropertyChanged(имя);
        // With СразуПрименять, every single toggle is pushed to ГлавнаяМодель immediately.
        if (СразуПрименять) Применить();
    }

    public void Применить()
    {
        // In ТолькоКвартира only that flag is written; row visibility and the reports choice are
        // not pushed.
        if (_уровень == УровеньВида.ТолькоКвартира)
            _главная.ТолькоКвартира = true;
        else
        {
            _главная.ТолькоКвартира = false;
            // Hidden rows go over as the removed set, and the main-reports-only flag is the
            // inverse of ВсеОтчёты.
            _главная.ПрименитьВид(Разделы.Where(п => !п.Виден).Select(п => п.Раздел), !ВсеОтчёты);
        }

        if (СБлоками)
        {
            _главная.РежимГаража = _гараж;
            _главная.РежимСемьи = _семья;
            _главная.РежимПитомцев = _питомцы;
            _главная.СвоёДело = _дело;
            // In ТолькоКвартира the user's own Квартира answer is not written, so ГлавнаяМодель
            // keeps its current value.
            if (_уровень != УровеньВида.ТолькоКвартира)
                _главная.РежимКвартиры = _квартира;
            // The effective Сроки is written, so it is forced on whenever Гараж, Семья or Питомцы
            // is on.
            _главная.РежимСроков = Сроки;
        }
        // The start page is written even without blocks, using the effective value that is false
        // when Главная is hidden.
        _главная.Доска.Стартовая = ГлавнаяПервой;
    }
}

/// <summary>Вид программы: просто, полностью, свой набор разделов или только квартира.</summary>
public enum УровеньВида { Просто, Полностью, Свой, ТолькоКвартира }
