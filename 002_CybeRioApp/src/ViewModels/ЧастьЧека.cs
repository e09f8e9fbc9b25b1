/*
 * Models one line of a receipt: an amount, with optional quantity, unit, price per unit, discount
 * and note, plus the article, project and product pickers. Amount and price are kept in step in
 * both directions. While `_ценаГлавная` is set, edits to quantity, unit or discount recompute the
 * amount from the price; otherwise they recompute the price from the amount. `_пересчёт` marks a
 * write that the code made itself, so the other setter does not react and switch the direction.
 * The dense layout flags (`Плотно`, `Развёрнута`) and the product's unit only decide which hints
 * and rows are shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Одна часть чека: сколько легло на неё, разнесённое по кусочкам.</summary>
public sealed class ЧастьЧека : ObservableObject
{
    /// <summary>
    /// Raw amount text as typed or as written by `ПересчитатьСумму`; read through `СуммаЧислом`.
    /// </summary>
    private string _сколько = string.Empty;
    /// <summary>
    /// Digits after the decimal point for money; every amount parse and format uses it, and
    /// `СменитьТочность` can change it later.
    /// </summary>
    private int _знаков;

    public КонтекстБазы База { get; }

    public string ПодписьСтатьи =>
        (Статья.Статья is null ? "нужна статья" : Статья.ПодписьВыбранной)
        + (Товар?.Товар is { } элемент ? " · " + элемент.Название : string.Empty);

    /// <summary>Статью ещё не выбрали.</summary>
    public bool СтатьяНеВыбрана => Статья.Статья is null;
    /// <summary>
    /// Settable flag with no logic in this class.
    /// </summary>
    public bool ВыделитьПриОткрытии { get; set; }

    /// <summary>Место покупки, на котором записали чек.</summary>
    public Guid? МестоИд { get; set; }

    /// <summary><paramref name="справочники"/> — общие с остальными частями чека.</summary>
    public ЧастьЧека(КонтекстБазы база, ТипСтатьи тип, int знаков, СправочникиСостава справочники = null)
    {
        База = база;
        // Loaded article lists are shared only when they were built for the same article type;
        // otherwise the picker gets null. Project lists are shared whenever lookups are given.
        Статья = new ВыборСтатьи(
            база, тип,
            справочники?.Тип == тип ? (справочники.Статьи, справочники.СвёрткаСтатей) : null);
        Проект = new ВыборПроекта(
            база,
            справочники is null ? null : (справочники.Проекты, справочники.СвёрткаПроектов));

        Товар = new ВыборТовара(база, справочники?.Товары);

        // Must be set before any amount or price is parsed, since the product handler below can
        // already change the unit.
        _знаков = знаков;

        // The lookups' units, or a fresh database read, are copied into a new collection, so the
        // insertions below do not touch the shared list.
        Меры = new ObservableCollection<ПунктМеры>(справочники?.Меры ?? ПрочитатьМеры(база));
        // The "no unit" item goes first and the new-unit prompt goes last; `ЭтоПриглашение` and
        // `Пустая` filter these out later.
        Меры.Insert(0, НоваяМера.БезМеры);
        Меры.Add(НоваяМера.Пункт);

        // Re-raises the article caption and the "no article" flag only when the selected article
        // changes.
        Статья.PropertyChanged += (_, е) =>
        {
            if (е.PropertyName == nameof(ВыборСтатьи.Выбранная))
            {
                OnPropertyChanged(nameof(ПодписьСтатьи));
                OnPropertyChanged(nameof(СтатьяНеВыбрана));
            }
        };

        // Reacts only to a change of the selected product. Choosing a product turns on the
        // quantity row and resolves the product's unit.
        Товар.PropertyChanged += (_, е) =>
        {
            if (е.PropertyName != nameof(ВыборТовара.Выбранная))
            {
                return;
            }

            OnPropertyChanged(nameof(ПодписьСтатьи));
            // A cleared product only refreshes the caption; the last resolved `_мераТовара` is
            // kept.
            if (Товар.Товар is null)
            {
                return;
            }

            СКоличеством = true;    // товар — почти всегда по весу: строка раскрывается на количество
            // Reads the product's unit id from the database without tracking and finds it among
            // `Меры`. The result is null when the product has no unit or its unit is archived and
            // so absent from the list.
            _мераТовара = база.Товары.AsNoTracking().Where(т => т.Ид == Товар.Товар.Ид)
                .Select(т => т.ЕдиницаИзмеренияИд).FirstOrDefault() is { } еди
                ? Меры.FirstOrDefault(м => м.Ид == еди)
                : null;
            // A unit is filled in only on a fresh line: no unit chosen and no quantity typed. The
            // fallback is the "шт" item, never the prompt item.
            if (Мера is null && string.IsNullOrWhiteSpace(КоличествоВвод))
            {
                Мера = _мераТовара
                       ?? Меры.FirstOrDefault(м => м.Обозначение == "шт" && !НоваяМера.ЭтоПриглашение(м));
            }

            // Called even when no unit was assigned, because `_мераТовара` may have changed.
            ОбновитьМеруТовара();
        };
    }

    /// <summary>Действующие меры из справочника, по порядку.</summary>
    internal static List<ПунктМеры> ПрочитатьМеры(КонтекстБазы база) =>
        СлужбаСправочников.Упорядочить(база.ЕдиницыИзмерения.AsNoTracking().Where(е => !е.Архивная).ToList())
            .Select(е => new ПунктМеры(е.Ид, е.Название, е.Обозначение, е.ЗнаковПослеЗапятой))
            .ToList();

    /// <summary>
    /// Строку количества видно, когда строка с количеством; в плотном виде — только
    /// развёрнутой или с подсказкой меры.
    /// </summary>
    public bool ПоказатьСтрокуКоличества => СКоличеством && (!_плотно || _развёрнута || ЕстьПодсказкаМеры);

    /// <summary>
    /// Комментарий — дополнение, его в плотном виде можно спрятать.
    /// </summary>
    public bool ПоказатьКомментарий => ПоказатьПримечание && (!_плотно || _развёрнута);

    /// <summary>
    /// Одна строка за свёрнутое: цена за единицу и примечание.
    /// </summary>
    public string Сводка
    {
        // Takes the price hint up to its first "=" or "≈" and appends the note. For example, "1,5
        // кг × 120,50 = 180,75" with note "рынок" gives "1,5 кг × 120,50 · рынок". With a discount
        // the hint is cut before "≈", which keeps the "− 5 %" part.
        get
        {
            string ед = ПодсказкаЦеныЧасти;
            int т = ед.IndexOfAny(['=', '≈']);
            // Index 0 is excluded, so the whole hint is kept when it begins with a separator.
            if (т > 0)
            {
                ед = ед[..т].Trim();
            }

            string прим = Примечание.Trim();
            // The separator is used only when both parts are non-empty; an empty result hides the
            // summary through `ЕстьСводка`.
            return ед.Length == 0 || прим.Length == 0
                ? ед + прим
                : ед + " · " + прим;
        }
    }

    /// <summary>Сводка уместна: строка свёрнута и есть о чём сказать.</summary>
    public bool ЕстьСводка => _плотно && !_развёрнута && Сводка.Length > 0;

    /// <summary>
    /// Raises every property whose value depends on the dense layout, the expanded state or the
    /// summary inputs.
    /// </summary>
    private void ОповеститьПлотность()
    {
        OnPropertyChanged(nameof(ПоказатьСтрокуКоличества));
        OnPropertyChanged(nameof(ПоказатьКомментарий));
        OnPropertyChanged(nameof(Сводка));
        OnPropertyChanged(nameof(ЕстьСводка));
    }

    /// <summary>
    /// Свойства, от которых зависит плотный вид, тянут за собой <see cref="ОповеститьПлотность"/>.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs е)
    {
        // All property notifications pass through here, including those raised by `SetProperty`.
        // Any change to the listed inputs therefore also refreshes the dense-layout properties.
        base.OnPropertyChanged(е);
        if (е.PropertyName is nameof(ПодсказкаЦеныЧасти) or nameof(Примечание)
            or nameof(СКоличеством) or nameof(ПоказатьПримечание) or nameof(ЕстьПодсказкаМеры))
        {
            ОповеститьПлотность();
        }
    }

    /// <summary>Переключает строку количества; плотную строку сначала раскрывает.</summary>
    public void ПереключитьКоличество()
    {
        // In the dense layout the first press only expands the line when it already has something
        // to show. When expanded with a quantity row, a press collapses it without hiding the
        // quantity.
        if (_плотно)
        {
            if (!Развёрнута)
            {
                Развёрнута = true;
                if (СКоличеством || ПоказатьПримечание)
                {
                    return;
                }
            }
            else if (СКоличеством)
            {
                Развёрнута = false;
                return;
            }
        }

        // Outside the dense layout, or in the remaining dense cases, the quantity row itself is
        // toggled.
        СКоличеством = !СКоличеством;
        if (СКоличеством)
        {
            // Turning the row on fills "1" when the quantity is empty and notifies subscribers
            // that it was opened by hand.
            ПодставитьЕдиницу();
            РаскрылиРукой?.Invoke();
        }
    }

    /// <summary>Количество раскрыли рукой.</summary>
    public event Action РаскрылиРукой;

    /// <summary>
    /// Количества ещё нет — кладём «1».
    /// </summary>
    public void ПодставитьЕдиницу()
    {
        if (!string.IsNullOrWhiteSpace(КоличествоВвод))
        {
            return;
        }

        // The flag must be set after this assignment, because the `КоличествоВвод` setter resets
        // it to false.
        КоличествоВвод = "1";
        _количествоСамо = true;     // проставлено само, не пользователем
    }

    /// <summary>
    /// Количество, которое кладётся в базу: проставленное само без строки количества не пишется.
    /// </summary>
    public string КоличествоКЗаписи => СКоличеством || !_количествоСамо ? КоличествоВвод : string.Empty;


    private bool _сКоличеством;

    public bool СКоличеством
    {
        get => _сКоличеством;
        set
        {
            // The price hint and the note visibility both depend on this flag.
            if (!SetProperty(ref _сКоличеством, value))
            {
                return;
            }

            OnPropertyChanged(nameof(ПодсказкаЦеныЧасти));
            OnPropertyChanged(nameof(ПоказатьПримечание));
        }
    }

    /// <summary>Плотный макет строки.</summary>
    private bool _плотно;
    public bool Плотно
    {
        get => _плотно;
        set
        {
            if (SetProperty(ref _плотно, value))
            {
                ОповеститьПлотность();
            }
        }
    }

    /// <summary>Плотная видна сводка, а поля — по запросу.</summary>
    private bool _развёрнута;
    public bool Развёрнута
    {
        get => _развёрнута;
        set
        {
            if (SetProperty(ref _развёрнута, value))
            {
                ОповеститьПлотность();
            }
        }
    }

    /// <summary>Количество проставилось само, а не руками.</summary>
    private bool _количествоСамо;

    public ObservableCollection<ПунктМеры> Меры { get; }

    private string _количествоВвод = string.Empty;
    /// <summary>Количество строкой, можно и выражением.</summary>
    public string КоличествоВвод
    {
        get => _количествоВвод;
        set
        {
            if (!SetProperty(ref _количествоВвод, value))
            {
                return;
            }

            // Any real edit marks the quantity as typed by hand, including a write from
            // `ПодставитьЕдиницу`, which restores the flag after the write.
            _количествоСамо = false;
            // With a main price the amount is recomputed; otherwise the price is derived from the
            // current amount.
            if (_ценаГлавная)
            {
                ПересчитатьСумму();
            }
            else
            {
                ПоказатьЦену();
            }

            OnPropertyChanged(nameof(ПодсказкаЦеныЧасти));
            OnPropertyChanged(nameof(КоличествоПоказом));
            ОбновитьМеруТовара();
            // Notifies listeners that the amount or quantity changed.
            Изменилась?.Invoke();
        }
    }

    /// <summary>К количеству приписана мера — строка свёрнута видит, что за число.</summary>
    public string КоличествоПоказом =>
        !string.IsNullOrWhiteSpace(КоличествоВвод) && СвояМера is { } м
            ? КоличествоВвод + " " + м.Обозначение
            : КоличествоВвод;

    private ПунктМеры _мера;
    /// <summary>Единица количества и цены строки.</summary>
    public ПунктМеры Мера
    {
        get => _мера;
        set
        {
            if (!SetProperty(ref _мера, value))
            {
                return;
            }

            // A unit change alters how the quantity is scaled (`ЗнаковМеры`), so the same
            // direction rule as for the quantity applies.
            if (_ценаГлавная)
            {
                ПересчитатьСумму();
            }
            else
            {
                ПоказатьЦену();
            }

            OnPropertyChanged(nameof(ПодсказкаЦеныЧасти));
            OnPropertyChanged(nameof(КоличествоПоказом));
            ОбновитьМеруТовара();
        }
    }

    private string _ценаВвод = string.Empty;
    /// <summary>
    /// True when the user typed a non-empty price; the amount then follows the price. A hand-typed
    /// amount clears it.
    /// </summary>
    private bool _ценаГлавная;
    /// <summary>
    /// Set while this class writes `Сколько` or `ЦенаВвод` itself, so those setters skip the logic
    /// meant for user input.
    /// </summary>
    private bool _пересчёт;
    /// <summary>
    /// Unit of the selected product as an item of `Меры`, or null; the unit hints compare against
    /// it.
    /// </summary>
    private ПунктМеры _мераТовара;

    /// <summary>Цена за единицу, введённая руками: сумма считается от неё.</summary>
    public string ЦенаВвод
    {
        get => _ценаВвод;
        set
        {
            if (!SetProperty(ref _ценаВвод, value))
            {
                return;
            }

            // A price written by `ПоказатьЦену` only updates the text; it does not make the price
            // main or recompute the amount.
            if (_пересчёт)
            {
                return;
            }

            _ценаГлавная = value.Trim().Length > 0;
            // A price with an empty quantity gets "1", so the amount can be computed at once.
            if (_ценаГлавная && СКоличеством)
            {
                ПодставитьЕдиницу();
            }

            ПересчитатьСумму();
            OnPropertyChanged(nameof(ПодсказкаЦеныЧасти));
        }
    }

    /// <summary>Цена разбирается и из выражения.</summary>
    private bool РазобратьЦену(out decimal цена)
    {
        // An expression such as "300/2" is evaluated with the price digit count and accepted only
        // when positive. Anything else falls back to the plain price parser with the money digits.
        int точность = Деньги.ЗнаковВводаЦены(_знаков);
        if (Калькулятор.ЭтоВыражение(_ценаВвод) && Калькулятор.Вычислить(_ценаВвод, точность, out long число) && число > 0)
        {
            цена = (decimal)число / Деньги.Множитель(точность);
            return true;
        }

        return Деньги.РазобратьЦену(_ценаВвод, _знаков, out цена);
    }

    private void ПересчитатьСумму()
    {
        // Does nothing unless the price is main and parses; the amount is then left as it was.
        if (!_ценаГлавная || !РазобратьЦену(out decimal цена))
        {
            return;
        }

        long по;
        if (string.IsNullOrWhiteSpace(КоличествоВвод))
        {
            // An empty quantity counts as one whole unit at the unit's scale.
            по = Деньги.Множитель(ЗнаковМеры); // не ввели — считаем как за целую единицу
        }
        else if (!РазобратьКоличество(out по) || по <= 0)
        {
            return; // количество есть, но не разбирается — не трогаем
        }

        decimal количество = (decimal)по / Деньги.Множитель(ЗнаковМеры);
        // Amount in minor units is price × quantity × remaining share, rounded half away from
        // zero. Example with unit multiplier 1000 and money multiplier 100: quantity "1,5" gives
        // 1500 → 1.5; price 120.50 with a 5 % discount gives 120.5 × 1.5 × 0.95 × 100 = 17171.25 →
        // 17171.
        long сумма = (long)Math.Round(цена * количество * ОстаётсяПослеСкидки * Деньги.Множитель(_знаков), MidpointRounding.AwayFromZero);
        // Guards the `Сколько` write so the setter does not treat it as hand input and flip the
        // price back to derived; reset in finally even if formatting throws.
        _пересчёт = true;
        try
        {
            Сколько = Деньги.Показать(сумма, _знаков);
        }
        finally
        {
            _пересчёт = false;
        }
    }

    /// <summary>Доля после скидки — из ввода или 1, если её нет.</summary>
    private decimal ОстаётсяПослеСкидки => РазобратьСкидку(out int? сотых) && сотых is > 0 and < 10000
        ? 1m - сотых.Value / 10000m
        : 1m;

    /// <summary>
    /// Строка открылась с количеством и ценой — главной считается цена.
    /// </summary>
    public void ЦенуГлавнойПриОткрытии()
    {
        // Used when an existing line is opened. The price becomes main only when the quantity row
        // is on and both quantity and price parse as positive. Nothing is recomputed; only the
        // hint is refreshed.
        if (!СКоличеством || !РазобратьКоличество(out long по) || по <= 0 || !РазобратьЦену(out decimal цена) || цена <= 0)
        {
            return;
        }

        _ценаГлавная = true;
        OnPropertyChanged(nameof(ПодсказкаЦеныЧасти));
    }

    /// <summary>
    /// Цена за единицу из суммы и количества.
    /// </summary>
    private void ПоказатьЦену()
    {
        // Needs a positive quantity and a positive, parsable amount; otherwise the price text
        // stays as it was.
        if (!РазобратьКоличество(out long по) || по <= 0 || !СуммаПонятна || СуммаЧислом <= 0)
        {
            return;
        }

        _пересчёт = true;
        try
        {
            decimal количество = (decimal)по / Деньги.Множитель(ЗнаковМеры);
            // With a discount the shown price is the one before the discount, so price × quantity
            // × share gives back the amount.
            ЦенаВвод = ОстаётсяПослеСкидки < 1m
                ? Деньги.ПоказатьЦенуДоСкидки(СуммаЧислом, количество, ОстаётсяПослеСкидки, _знаков)
                : Деньги.ПоказатьПосчитаннуюЦену(СуммаЧислом, количество, _знаков);
        }
        finally
        {
            _пересчёт = false;
        }
    }

    /// <summary>
    /// Формула цены за единицу одной строкой: «=», если цена делится ровно, иначе «≈».
    /// </summary>
    public string ПодсказкаЦеныЧасти
    {
        get
        {
            // Empty unless the quantity row is on with a positive quantity and a positive amount.
            if (!СКоличеством || !РазобратьКоличество(out long по) || по <= 0 || !СуммаПонятна || СуммаЧислом <= 0)
            {
                return string.Empty;
            }

            var культура = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
            decimal количество = (decimal)по / Деньги.Множитель(ЗнаковМеры);
            decimal назначенная = 0m;
            // A main price is shown as typed and always gets "="; `влезла` stays true on that
            // path.
            bool точно = _ценаГлавная && РазобратьЦену(out назначенная) && назначенная > 0;
            bool влезла = true;
            decimal доля = ОстаётсяПослеСкидки;
            string цена = точно
                ? Деньги.ПоказатьЦену(назначенная, _знаков)
                : доля < 1m
                    ? Деньги.ПоказатьЦенуДоСкидки(СуммаЧислом, количество, доля, _знаков)
                    : Деньги.ПоказатьПосчитаннуюЦену(СуммаЧислом, количество, _знаков, out влезла);
            string мера = СвояМера is { } я ? " " + я.Обозначение : string.Empty;

            // A discounted formula always uses "≈" and shows the discount as a percent, for
            // example "2 кг × 100,00 − 5 % ≈ 190,00".
            if (доля < 1m && РазобратьСкидку(out int? сотых) && сотых is { } с)
            {
                return $"{количество.ToString("0.###", культура)}{мера} × {цена} − {(с / 100m).ToString("0.##", культура)} % ≈ {Деньги.Показать(СуммаЧислом, _знаков)}";
            }

            string знак = влезла ? "=" : "≈";
            return $"{количество.ToString("0.###", культура)}{мера} × {цена} {знак} {Деньги.Показать(СуммаЧислом, _знаков)}";
        }
    }

    /// <summary>Своя мера строки, без пункта «без меры».</summary>
    private ПунктМеры СвояМера => Мера is { Пустая: false } м ? м : null;

    /// <summary>
    /// Подсказка, когда мера строки не та, что у товара.
    /// </summary>
    public string ПодсказкаМеры
    {
        get
        {
            // Empty when there is no product unit, no real line unit, or the two are the same
            // unit.
            ПунктМеры товара = _мераТовара;
            if (товара is null || СвояМера is not { } своя || своя.Ид == товара.Ид)
            {
                return string.Empty;
            }

            // Только родственные меры переводятся: «шт» у товара — это не «г».
            if (РодствоМер.Перевести(1, своя.Обозначение, товара.Обозначение) is not { } коэффициент)
            {
                return $"у товара мера «{товара.Обозначение}» — «{своя.Обозначение}» в остаток не войдёт";
            }

            // With a positive quantity, shows it converted into the product's unit. For example, a
            // quantity of 500 in a unit whose coefficient is 0.001 is shown as "= 0,5" with the
            // product's symbol.
            return РазобратьКоличество(out long количество) && количество > 0
                ? $"= {((decimal)количество / Деньги.Множитель(своя.Знаков) * коэффициент).ToString("0.####", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"))} {товара.Обозначение} по товару"
                : $"у товара мера «{товара.Обозначение}» — пересчитаем сами";
        }
    }

    /// <summary>Есть что подсказать о мере.</summary>
    public bool ЕстьПодсказкаМеры => ПодсказкаМеры.Length > 0;

    /// <summary>
    /// Мера строки не та, что у товара, и в меру товара не переводится.
    /// </summary>
    public bool МераЧужая
    {
        get
        {
            ПунктМеры товара = _мераТовара;
            // True only when the units differ and `РодствоМер.Множитель` finds no relation between
            // them; `МожноПеревестиМеру` is the related case.
            return товара is not null && СвояМера is { } своя && своя.Ид != товара.Ид
                && РодствоМер.Множитель(своя.Обозначение, товара.Обозначение) is null;
        }
    }

    /// <summary>Меру строки можно перевести в меру товара.</summary>
    public bool МожноПеревестиМеру
    {
        get
        {
            ПунктМеры товара = _мераТовара;
            return товара is not null && СвояМера is { } своя && своя.Ид != товара.Ид
                && РодствоМер.Множитель(своя.Обозначение, товара.Обозначение) is not null;
        }
    }

    /// <summary>
    /// Caption for the convert action; empty when the product has no unit.
    /// </summary>
    public string ПодписьПереводаМеры => _мераТовара is { } я ? $"в {я.Обозначение}" : string.Empty;

    /// <summary>Пересчёт количества из своей меры в товарную.</summary>
    public void ПеревестиВМеруТовара()
    {
        ПунктМеры товара = _мераТовара;
        // Does nothing without a product unit, without a real line unit, or when the units cannot
        // be related.
        if (товара is null || СвояМера is not { } своя
            || РодствоМер.Перевести(1, своя.Обозначение, товара.Обозначение) is not { } коэффициент)
        {
            return;
        }

        decimal? ценаТовара = null;
        // A zero or unparsable quantity is left unchanged; only the unit is switched below.
        if (РазобратьКоличество(out long количество) && количество != 0)
        {
            decimal число = (decimal)количество / Деньги.Множитель(своя.Знаков) * коэффициент;
            if (_ценаГлавная && РазобратьЦену(out decimal цена))
            {
                // The price per line unit is divided by the coefficient, so the total stays the
                // same. For example, 0.12 per unit with coefficient 0.001 becomes 120 per product
                // unit.
                ценаТовара = цена / коэффициент;
            }

            // The new quantity is written before the unit changes; its setter may still recompute
            // with the old unit, and the next steps correct that.
            КоличествоВвод = число.ToString("0.####", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));
        }

        Мера = товара;
        if (ценаТовара is { } ц)
        {
            // Written last so that, as a hand-typed price, it recomputes the amount from the
            // converted quantity and the new unit.
            ЦенаВвод = Деньги.ПоказатьЦену(ц, _знаков);
        }
    }

    /// <summary>
    /// Подсказка и кнопка зависят и от товара, и от своей меры — обновляем вместе,
    /// иначе кнопка «перевести» пропадала до набора следующей буквы.
    /// </summary>
    private void ОбновитьМеруТовара()
    {
        // Raises every hint and convert-button property together, since each depends on both the
        // product unit and the line unit.
        OnPropertyChanged(nameof(ПодсказкаМеры));
        OnPropertyChanged(nameof(ЕстьПодсказкаМеры));
        OnPropertyChanged(nameof(МераЧужая));
        OnPropertyChanged(nameof(МожноПеревестиМеру));
        OnPropertyChanged(nameof(ПодписьПереводаМеры));
    }

    public const int ЗнаковБезМеры = 3;

    /// <summary>Знаков у меры; без меры — три.</summary>
    public int ЗнаковМеры => Мера?.Знаков ?? 3;

    /// <summary>
    /// Parses the quantity text into a scaled integer at `ЗнаковМеры` digits, either through the
    /// calculator for expressions or through the plain parser. Empty text returns false with 0.
    /// </summary>
    public bool РазобратьКоличество(out long количество)
    {
        количество = 0;
        int точность = ЗнаковМеры;
        if (string.IsNullOrWhiteSpace(КоличествоВвод))
        {
            return false;
        }

        return Калькулятор.ЭтоВыражение(КоличествоВвод)
            ? Калькулятор.Вычислить(КоличествоВвод, точность, out количество)
            : Деньги.Разобрать(КоличествоВвод, точность, out количество);
    }

    /// <summary>Статья части.</summary>
    public ВыборСтатьи Статья { get; }

    /// <summary>Проект части.</summary>
    public ВыборПроекта Проект { get; }

    /// <summary>
    /// The project picker is shown only when the picker reports something to choose.
    /// </summary>
    public bool ПоказатьПроект => Проект.ЕстьЧтоВыбирать;

    /// <summary>Товар строки — необязательный.</summary>
    public ВыборТовара Товар { get; }

    private bool _показатьТовар;
    public bool ПоказатьТовар
    {
        get => _показатьТовар;
        set => SetProperty(ref _показатьТовар, value);
    }


    private string _примечание = string.Empty;

    /// <summary>Примечание строки.</summary>
    public string Примечание
    {
        get => _примечание;
        set
        {
            if (!SetProperty(ref _примечание, value))
            {
                return;
            }

            // Note visibility depends on whether the note is empty.
            OnPropertyChanged(nameof(ПоказатьПримечание));
        }
    }

    /// <summary>Есть за что показать: ввели или заранее поставили «с количеством».</summary>
    public bool ПоказатьПримечание => СКоличеством || _примечание.Length > 0;

    /// <summary>Подписи строк для подсказок.</summary>
    public IReadOnlyList<string> ПодписиСтрок { get; set; } = [];

    /// <summary>Память строки по подписи.</summary>
    public Func<string, ПамятьСтроки> ПамятьПоПодписи { get; set; }

    /// <summary>Незаполненные поля подставляются из памяти по подписи.</summary>
    public void ПодставитьПоПодписи()
    {
        // Looks up memory by the trimmed note; a missing callback or no match leaves the line
        // unchanged.
        if (ПамятьПоПодписи?.Invoke(Примечание.Trim()) is not { } память)
        {
            return;
        }

        // Fills only what is still empty: article, then unit (only if it is in `Меры`), then
        // price.
        СКоличеством = true;
        if (Статья.Статья is null && память.СтатьяИд is { } ст)
        {
            Статья.ВстатьНа(ст, false);
        }

        if (Мера is null && память.ЕдиницаИд is { } ед)
        {
            if (Меры.FirstOrDefault(м => м.Ид == ед) is { } своя)
            {
                Мера = своя;
            }
        }

        // The price is filled only when neither price nor amount was typed; setting it makes the
        // price main and computes the amount.
        if (память.Цена > 0 && ЦенаВвод.Trim().Length == 0 && Сколько.Trim().Length == 0)
        {
            ЦенаВвод = Деньги.ПоказатьЦену(память.Цена, _знаков);
        }
    }

    /// <summary>Количество и его единица — уходят с частью чека.</summary>
    public long? Количество { get; set; }
    /// <summary>
    /// Carried with the line; this class never reads or writes it.
    /// </summary>
    public Guid? ЕдиницаИзмеренияИд { get; set; }

    /// <summary>
    /// Скидка строки в сотых процента (500 = 5%).
    /// </summary>
    public int? СкидкаСотых { get; set; }

    /// <summary>Скидку вписали руками.</summary>
    public bool СкидкаВписана { get; private set; }

    private string _скидка = string.Empty;
    public string Скидка
    {
        get => _скидка;
        set
        {
            if (!SetProperty(ref _скидка, value))
            {
                return;
            }

            // Marks the discount as typed once it first becomes non-empty. Clearing the field
            // later does not reset the flag.
            if (!СкидкаВписана && value.Trim().Length > 0)
            {
                СкидкаВписана = true;
                OnPropertyChanged(nameof(СкидкаВписана));
            }

            // A discount change follows the same direction rule as quantity and unit.
            if (_ценаГлавная)
            {
                ПересчитатьСумму();
            }
            else
            {
                ПоказатьЦену();
            }

            OnPropertyChanged(nameof(ПодсказкаЦеныЧасти));
        }
    }

    /// <summary>
    /// Скидка — неотрицательные сотые процента, не больше 100 %; пустая — без скидки.
    /// </summary>
    public bool РазобратьСкидку(out int? сотых)
    {
        сотых = null;
        // The percent sign is stripped, and empty text means "no discount" and still counts as
        // valid. Otherwise the text is parsed at two digits, so "5" or "5 %" should yield 500, and
        // it must fall in 0–10000.
        string сырой = Скидка.Replace("%", string.Empty).Trim();
        if (сырой.Length == 0)
        {
            return true;
        }

        return Деньги.Разобрать(сырой, 2, out long число) && число >= 0 && число <= 10000
            ? (сотых = (int)число) is var _
            : false;
    }

    public string Сколько
    {
        get => _сколько;
        set
        {
            if (!SetProperty(ref _сколько, value))
            {
                return;
            }
            // The over-long fraction warning depends only on the amount text.
            OnPropertyChanged(nameof(ДробьДлиннееЕдиницы));

            // Сумму набрали руками — главной становится она, цена считается от неё.
            if (!_пересчёт)
            {
                // A hand-typed amount makes the amount main: the price is derived from it. Writes
                // made during `ПересчитатьСумму` skip this.
                _ценаГлавная = false;
                ПоказатьЦену();
                OnPropertyChanged(nameof(ПодсказкаЦеныЧасти));
            }

            // Raised for every amount change, including recomputed ones.
            Изменилась?.Invoke();
        }
    }

    /// <summary>Сумма или количество изменились.</summary>
    public event Action Изменилась;

    /// <summary>
    /// Only stores the new money digit count; existing texts are not reformatted, and later parses
    /// use the new count.
    /// </summary>
    public void СменитьТочность(int знаков) => _знаков = знаков;

    public long СуммаЧислом
    {
        get
        {
            // An empty or unparsable amount counts as 0, so the derived-price and hint paths treat
            // it as "no amount".
            if (string.IsNullOrWhiteSpace(_сколько))
            {
                return 0;
            }

            // "100-50" — выражение, его считает калькулятор.
            return Калькулятор.ЭтоВыражение(_сколько)
                ? Калькулятор.Вычислить(_сколько, _знаков, out long sum) ? sum : 0
                : Деньги.Разобрать(_сколько, _знаков, out long n) ? n : 0;
        }
    }

    /// <summary>
    /// После запятой в сумме больше знаков, чем у денег.
    /// </summary>
    public bool ДробьДлиннееЕдиницы
    {
        get
        {
            // Expressions are skipped; only a plain number with a separator is checked.
            if (string.IsNullOrWhiteSpace(_сколько) || Калькулятор.ЭтоВыражение(_сколько))
            {
                return false;
            }

            // Counts the digits after the last comma or dot. For example, "12,345" with 2 money
            // digits has 3 digits after the separator, so the fraction is too long.
            int позиция = _сколько.TrimEnd().LastIndexOfAny([',', '.']);
            return позиция >= 0 && _сколько.TrimEnd().Length - позиция - 1 > _знаков;
        }
    }

    /// <summary>Сумма пуста или разбирается.</summary>
    public bool СуммаПонятна => string.IsNullOrWhiteSpace(_сколько)
        || (Калькулятор.ЭтоВыражение(_сколько)
            ? Калькулятор.Вычислить(_сколько, _знаков, out _)
            : Деньги.Разобрать(_сколько, _знаков, out _));

    /// <summary>Кладём сумму, посчитанную программой; ноль и меньше — пустая строка.</summary>
    public void Взять(long сумма) => Сколько = сумма <= 0 ? string.Empty : Деньги.Показать(сумма, _знаков);
}
