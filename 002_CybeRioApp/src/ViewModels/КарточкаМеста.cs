/*
 * Holds the edit state of one storage place: a name, an optional icon code and an optional
 * picture. The constructor prefills these from the stored place when the id is found; otherwise
 * the card shows the new-place title. A chosen picture is prepared in memory and marked as
 * changed. Сохранить writes it only after the place itself is created or updated through
 * СлужбаТоваров, and any objections end up in Беда.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Место хранения товара — карточка со значком и картинкой, чтобы список мест
/// читался глазами, а не только по именам. Новое или правимое.
/// </summary>
public sealed class КарточкаМеста : ObservableObject
{
    /// <summary>Палитра значков на выбор.</summary>
    public System.Collections.Generic.IReadOnlyList<Значок> Значки { get; } = ViewModels.Значки.Контакты;

    private readonly КонтекстБазы _база;
    private readonly Guid? _правим;
    private string _название = string.Empty;
    private string? _значок;
    private byte[]? _картинка;
    private bool _картинкаМенялась;
    private string? _беда;
    private string? _типКартинки;

    private КарточкаМеста(КонтекстБазы база, Guid? правим)
    {
        _база = база;
        _правим = правим;
        // When the id is not found, the card shows the new-place title, but _правим still holds
        // that id, so Сохранить calls ИзменитьМесто with it.
        if (правим is Guid ид
            && база.МестаТовара.AsNoTracking().FirstOrDefault(м => м.Ид == ид) is { } было)
        {
            _название = было.Название;
            _значок = было.Значок;
            _картинка = new СлужбаТоваров(база).КартинкаМеста(ид);
            Заголовок = "Место";
        }
        else
        {
            Заголовок = "Новое место";
        }
    }

    public static КарточкаМеста Новое(КонтекстБазы база) => new(база, null);
    public static КарточкаМеста Правка(КонтекстБазы база, Guid ид) => new(база, ид);

    public string Заголовок { get; }

    public string Название
    {
        get => _название;
        set => SetProperty(ref _название, value);
    }

    /// <summary>
    /// Выбранный значок — «нет выбора» возможен, тогда в карточке показывается запасной.
    /// </summary>
    public Значок? ВыбранныйЗначок
    {
        // Looks up the stored code in the palette; null when nothing is chosen.
        get => ViewModels.Значки.Найти(Значки, _значок);
        set
        {
            // Clearing stores a null code; the extra notifications refresh ЕстьЗначок and
            // ЗначокПоказа, which derive from it.
            _значок = value?.Код;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ЕстьЗначок));
            OnPropertyChanged(nameof(ЗначокПоказа));
        }
    }

    public bool ЕстьЗначок => ВыбранныйЗначок is not null;

    public void СнятьЗначок() => ВыбранныйЗначок = null;

    /// <summary>Значок для показа в карточке: выбранный, а без выбора — магазин.</summary>
    public Значок ЗначокПоказа => ВыбранныйЗначок ?? ViewModels.Значки.Найти(Значки, "shop") ?? Значки[0];

    public bool ЕстьКартинка => _картинка is { Length: > 0 };

    public byte[]? БайтыКартинки => _картинка;

    public bool КартинкаМенялась => _картинкаМенялась;

    /// <summary>
    /// Decoded again on every read with the argument 128; unlike the car card's photo, there is no
    /// cache.
    /// </summary>
    public Bitmap? Картинка => ФотоМашины.Открыть(_картинка, 128);

    /// <summary>
    /// Перетащенный или выбранный файл: картинка готовится и принимается,
    /// если подготовленная не больше двух мегабайт.
    /// </summary>
    public bool ПоставитьКартинку(byte[] байты)
    {
        Беда = null;
        var (готовый, тип, проблема) = ФотоМашины.Подготовить(байты);
        // Any problem message rejects the file, even if prepared bytes came back.
        if (проблема is not null || готовый is null)
        {
            Беда = проблема ?? "Файл не открылся как картинка. Подойдут PNG, JPEG, BMP, GIF, WebP.";
            return false;
        }

        // The size is checked after preparation against СлужбаТоваров.НаибольшаяКартинка; a
        // rejected file leaves the previous picture in place.
        if (готовый.Length > СлужбаТоваров.НаибольшаяКартинка)
        {
            Беда = "Картинка и уменьшенной больше двух мегабайт — возьмите другую.";
            return false;
        }

        _картинка = готовый;
        _типКартинки = тип;
        _картинкаМенялась = true;
        OnPropertyChanged(nameof(Картинка));
        OnPropertyChanged(nameof(ЕстьКартинка));
        return true;
    }

    public void УбратьКартинку()
    {
        _картинка = null;
        // The type is cleared as well, so saving a removal passes null bytes and a null type.
        _типКартинки = null;
        _картинкаМенялась = true;
        OnPropertyChanged(nameof(Картинка));
        OnPropertyChanged(nameof(ЕстьКартинка));
    }

    public string? Беда
    {
        get => _беда;
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }

    /// <summary>
    /// An empty string also counts as no problem here.
    /// </summary>
    public bool ЕстьБеда => !string.IsNullOrEmpty(_беда);
    public Guid? Записано { get; private set; }

    /// <summary>
    /// Сначала место — без его ид картинку поставить некуда — потом картинка:
    /// если она откажется, место уже есть, беда это и показывает.
    /// </summary>
    public bool Сохранить()
    {
        Беда = null;
        СлужбаТоваров службаТоваров = new(_база);
        var итог = _правим is Guid ид
            ? службаТоваров.ИзменитьМесто(ид, Название, _значок)
            : службаТоваров.СоздатьМесто(Название, _значок);
        // The picture is written only if it changed, using the id returned by the place write.
        if (итог.Удалось && _картинкаМенялась)
        {
            итог = службаТоваров.ПоставитьКартинкуМеста(итог.Запись!.Value, _картинка, _типКартинки);
        }

        // Objections from either step are joined with spaces into one message.
        if (!итог.Удалось)
        {
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            return false;
        }

        Записано = итог.Запись;
        return true;
    }
}
