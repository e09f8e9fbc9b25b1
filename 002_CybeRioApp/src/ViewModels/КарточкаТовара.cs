/*
 * Builds the form for one product, whether a new entry or an edit, and loads everything it shows
 * from the database context once in the constructor. The constructor reads the product without
 * tracking and fills the parent and unit lists. It also takes the digit count and symbol from the
 * base currency and preselects a parent and a unit. Setters only change fields and raise
 * notifications, and nothing is written until Сохранить. Сохранить checks the price text, then
 * calls the product service to create or change the record, set the price and set the picture, in
 * that order. It stops at the first failure and puts the objections into Беда.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Один лист в папке товаров — «Молоко пастеризованное 3,2%, 1 л», «Пакет линия Д», «Уголок 1,7·0,95·1,3 мм».
///
/// Заходит и новый, и правка. Родитель и единица — из своих списков, а не строкой:
/// в родители не попадает ветвь самого товара, архивные пункты не показываются,
/// кроме того, что уже стоит у товара.
///
/// Картинку ставят из файла; Сохранить записывает её вместе с карточкой.
/// </summary>
public sealed class КарточкаТовара : ObservableObject
{
    private readonly КонтекстБазы _база;
    /// <summary>
    /// Id of the product being edited; when it is null, Сохранить creates a new product instead of
    /// changing one.
    /// </summary>
    private readonly Guid? _правим;
    private readonly int _знаков;
    private readonly string _символ;
    /// <summary>
    /// Null for a new product; ПодсказкаЦены and ВзятьПоследнююЦену read it.
    /// </summary>
    private readonly long? _ценаПоследней;
    /// <summary>
    /// Price stored on the product when it was loaded, which stays null for a new one; Сохранить
    /// writes a price only when the parsed value differs from this.
    /// </summary>
    private readonly long? _ценаБыла;
    private ПунктСправочника _родитель;
    private ПунктСправочника _единица;
    private string _значок;
    private byte[] _картинка;
    /// <summary>
    /// Set only by ПоставитьКартинку and УбратьКартинку, so Сохранить leaves an untouched picture
    /// as it is.
    /// </summary>
    private bool _картинкаМенялась;
    private string _беда;
    private string _типКартинки;
    private string _название = string.Empty;
    private string _примечание = string.Empty;
    private string _ценаПродажи = string.Empty;

    public ObservableCollection<ПунктСправочника> Родители { get; } = new();
    public ObservableCollection<ПунктСправочника> Единицы { get; } = new();

    public IReadOnlyList<Значок> Значки { get; } = ViewModels.Значки.Статьи;

    private КарточкаТовара(КонтекстБазы база, Guid? правим, Guid? родительДляНового)
    {
        _база = база;
        _правим = правим;

        var товар = правим is { } ид
            ? база.Товары.AsNoTracking().FirstOrDefault(т => т.Ид == ид)
            : null;

        // Parents are gathered first so the edited product's own branch can be left out; a new
        // product passes null and is offered every active product.
        СобратьРодителей(база, товар?.Ид);

        var валюта = база.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
        // Without a base currency, two digits and an empty symbol are used; a currency whose
        // Символ is empty shows its Код instead.
        _знаков = валюта?.ЗнаковПослеЗапятой ?? 2;
        _символ = валюта == null ? string.Empty : валюта.Символ.Length > 0 ? валюта.Символ : валюта.Код;

        _ценаПоследней = товар == null ? null : new СлужбаТоваров(база).ЦенаПоследнейПродажи(товар.Ид);

        foreach (var ед in СлужбаСправочников.Упорядочить(
                     база.ЕдиницыИзмерения.AsNoTracking().Where(е => !е.Архивная).ToList()))
            Единицы.Add(new ПунктСправочника(ед.Ид, ед.Обозначение + " — " + ед.Название));

        // This is the default unit for a new product or one without a unit; if the шт record is
        // archived, its id is not in Единицы and the first listed unit is taken instead.
        var штуки = база.ЕдиницыИзмерения.AsNoTracking().Where(е => е.Обозначение == "шт")
            .Select(е => (Guid?)е.Ид).FirstOrDefault();
        // A product that still uses an archived unit gets that unit appended with an archive mark,
        // so the selection can show its current value.
        if (товар?.ЕдиницаИзмеренияИд is { } своя && Единицы.All(е => е.Ид != своя))
        {
            var старая = база.ЕдиницыИзмерения.AsNoTracking().FirstOrDefault(е => е.Ид == своя);
            if (старая != null)
                Единицы.Add(new ПунктСправочника(старая.Ид,
                    старая.Обозначение + " — " + старая.Название + " · в архиве"));
        }
        _единица = Единицы.FirstOrDefault(е => е.Ид == (товар?.ЕдиницаИзмеренияИд ?? штуки))
                ?? Единицы.FirstOrDefault();

        if (товар == null)
        {
            // Новый товар — сразу в ветке, которая была открыта.
            _родитель = Родители.FirstOrDefault(р => р.Ид == родительДляНового) ?? Родители[0];
            Заголовок = "Новый товар";
            return;
        }

        _название = товар.Название;
        _примечание = товар.Примечание ?? string.Empty;
        _ценаБыла = товар.ЦенаПродажи;
        _ценаПродажи = товар.ЦенаПродажи is { } ц ? Деньги.Показать(ц, _знаков) : string.Empty;
        _значок = товар.Значок;

        // Same rule as for units: an archived parent is not among the choices, so it is appended
        // with a mark to keep the current value selectable.
        if (товар.РодительИд is { } род && Родители.All(р => р.Ид != род))
        {
            var старыйРодитель = база.Товары.AsNoTracking().FirstOrDefault(х => х.Ид == род);
            if (старыйРодитель != null)
                Родители.Add(new ПунктСправочника(старыйРодитель.Ид, старыйРодитель.Название + " · в архиве"));
        }
        _родитель = Родители.FirstOrDefault(р => р.Ид == товар.РодительИд) ?? Родители[0];
        _картинка = new СлужбаТоваров(база).Картинка(товар.Ид);

        Заголовок = "Товар";
    }

    public static КарточкаТовара Новый(КонтекстБазы база, Guid? родитель) => new(база, null, родитель);
    public static КарточкаТовара Правка(КонтекстБазы база, Guid ид) => new(база, ид, null);

    public string Заголовок { get; }

    public string Название { get => _название; set => SetProperty(ref _название, value); }

    public ПунктСправочника Родитель { get => _родитель; set => SetProperty(ref _родитель, value); }

    public ПунктСправочника Единица
    {
        get => _единица;
        // The price label depends on the unit through Мера, so it is renamed here.
        set { if (SetProperty(ref _единица, value)) OnPropertyChanged(nameof(ПодписьЦены)); }
    }

    /// <summary>Сколько знаков цена показывает после запятой — берём из базовой валюты.</summary>
    public int Знаков => _знаков;

    public string Примечание
    {
        get => _примечание;
        set => SetProperty(ref _примечание, value);
    }

    public string ЦенаПродажи
    {
        get => _ценаПродажи;
        set => SetProperty(ref _ценаПродажи, value);
    }

    /// <summary>Подпись поля цены: за какую единицу и в какой валюте.</summary>
    public string ПодписьЦены => "Цена продажи за " + Мера + (_символ.Length > 0 ? ", " + _символ : string.Empty);

    private string Мера
    {
        get
        {
            // «шт — штука»; «пакета» звучит, «за шт» — нет
            var обозначение = _единица?.Название.Split(" — ")[0];
            return обозначение is { Length: > 0 } and not "шт" ? обозначение : "штуку";
        }
    }

    /// <summary>Подсказка у цены: последняя продажа, если она была.</summary>
    public string ПодсказкаЦены => _ценаПоследней is { } цена
        ? ("Последняя продажа по " + Деньги.Показать(цена, _знаков) + " " + _символ).TrimEnd()
        : "По прайсу считается «сколько в товаре потенциальных денег»: остаток × цена. В капитал не идёт.";

    public void ВзятьПоследнююЦену()
    {
        // Does nothing for a new product or for one that has never been sold.
        if (_ценаПоследней is { } цена) ЦенаПродажи = Деньги.Показать(цена, _знаков);
    }

    public Значок ВыбранныйЗначок
    {
        get => Значки.Найти(_значок);
        // Stores only the icon's code and notifies every property derived from it; null removes
        // the icon.
        set
        {
            _значок = value?.Код;
            OnPropertyChanged(nameof(ВыбранныйЗначок));
            OnPropertyChanged(nameof(ЕстьЗначок));
            OnPropertyChanged(nameof(ЗначокПоказа));
        }
    }

    public bool ЕстьЗначок => ВыбранныйЗначок is not null;

    public void СнятьЗначок() => ВыбранныйЗначок = null;

    /// <summary>Что рисовать в карточке: выбранный значок, а без него — пакет.</summary>
    public Значок ЗначокПоказа => ВыбранныйЗначок ?? ViewModels.Значки.Пакет;

    public bool ЕстьКартинка => _картинка is { Length: > 0 };
    public Bitmap Картинка => ФотоМашины.Открыть(_картинка, 128);

    public bool ПоставитьКартинку(byte[] байты)
    {
        Беда = null;
        // No error but no bytes still counts as a file that did not open as a picture.
        var (копия, тип, ошибка) = ФотоМашины.Подготовить(байты);
        if (ошибка != null || копия == null)
        {
            Беда = ошибка ?? "Файл не открылся как картинка. Подойдут PNG, JPEG, BMP, GIF, WebP.";
            return false;
        }

        // The size limit is checked on the prepared bytes, not on the file as it was chosen.
        if (копия.Length > СлужбаТоваров.НаибольшаяКартинка)
        {
            Беда = "Картинка и уменьшенной больше двух мегабайт — возьмите другую.";
            return false;
        }

        // Nothing reaches the database here; the bytes wait for Сохранить.
        _картинка = копия;
        _типКартинки = тип;
        _картинкаМенялась = true;
        OnPropertyChanged(nameof(Картинка));
        OnPropertyChanged(nameof(ЕстьКартинка));
        return true;
    }

    public void УбратьКартинку()
    {
        // Removal is also marked as a change, so Сохранить passes null to the service.
        _картинка = null;
        _картинкаМенялась = true;
        OnPropertyChanged(nameof(Картинка));
        OnPropertyChanged(nameof(ЕстьКартинка));
    }

    public string Беда
    {
        get => _беда;
        // ЕстьБеда is derived from this field, so it is notified with it.
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }

    public bool ЕстьБеда => !string.IsNullOrEmpty(_беда);

    public Guid? Записан { get; private set; }

    public bool Сохранить()
    {
        Беда = null;

        long? цена = null;
        // Blank text means no price (null); any other text must parse with the currency's digit
        // count and be non-negative.
        if (ЦенаПродажи.Trim().Length > 0)
        {
            if (!Деньги.Разобрать(ЦенаПродажи, _знаков, out var n) || n < 0)
            {
                Беда = "Цена продажи не прочиталась: нужно число, например 1200 или 1 200,50.";
                return false;
            }
            цена = n;
        }

        var служба = new СлужбаТоваров(_база);

        var итог = _правим is { } ид
            ? служба.Изменить(ид, Название, Примечание, Родитель?.Ид, _значок, Единица?.Ид)
            : служба.Создать(Название, Примечание, Родитель?.Ид, _значок, Единица?.Ид);

        // Each later step runs only if the one before succeeded, and it uses the id returned, so a
        // new product gets its price and picture on the record just created; a failing step
        // replaces итог.
        if (итог.Удалось && цена != _ценаБыла)
            итог = служба.ПоставитьЦену(итог.Запись!.Value, цена);

        if (итог.Удалось && _картинкаМенялась)
            итог = служба.ПоставитьКартинку(итог.Запись!.Value, _картинка, _типКартинки);

        if (!итог.Удалось)
        {
            // All the service's objections are joined into one message.
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            return false;
        }

        // Set only on success; a failed save leaves the previous value.
        Записан = итог.Запись;
        return true;
    }

    /// <summary>
    /// В родители не годятся сам товар и его ветвь — иначе узел упал бы в самого себя.
    /// Архивные товары в выбор не попадают.
    /// </summary>
    private void СобратьРодителей(КонтекстБазы база, Guid? свой)
    {
        // The branch is traced through every product, archived ones included.
        var всеПоИд = база.Товары.AsNoTracking().ToDictionary(т => т.Ид);
        // Only active products can be chosen, and their full names are built from these alone, so
        // a name stops at the first archived ancestor.
        var все = всеПоИд.Values.Where(т => !т.Архивный).ToList();
        var поИд = все.ToDictionary(т => т.Ид);

        Родители.Clear();
        // null — верхний уровень
        Родители.Add(new ПунктСправочника(null, "Верхний уровень"));

        // Sorting by full name in the current culture puts "Пакеты" before "Пакеты · Пакет линия
        // Д".
        foreach (var т in все.OrderBy(т => ПолноеИмя(т, поИд), StringComparer.CurrentCulture))
        {
            // Skips the product itself and every descendant whose parent chain reaches it.
            if (свой != null && ВВетви(т, свой.Value, всеПоИд)) continue;
            Родители.Add(new ПунктСправочника(т.Ид, ПолноеИмя(т, поИд)));
        }
    }

    private static bool ВВетви(Товар товар, Guid корень, Dictionary<Guid, Товар> поИд)
    {
        // Walks up the parent links and ends at a product without a parent or at a parent id
        // missing from the dictionary.
        Товар? т = товар;
        while (т != null)
        {
            if (т.Ид == корень) return true;
            т = т.РодительИд is { } р && поИд.TryGetValue(р, out var п) ? п : null;
        }
        return false;
    }

    private static string ПолноеИмя(Товар товар, Dictionary<Guid, Товар> поИд)
    {
        // Names are prepended while climbing, so the root comes first: parent Пакеты and product
        // Пакет линия Д give "Пакеты · Пакет линия Д".
        var звенья = new List<string> { товар.Название };
        Товар т = товар;
        while (т.РодительИд is { } р && поИд.TryGetValue(р, out var родитель))
        {
            звенья.Insert(0, родитель.Название);
            т = родитель;
        }
        return string.Join(" · ", звенья);
    }
}
