/*
 * Turns colour codes into translucent brushes and wraps search rows into observable objects with
 * check marks, grouped into days whose three-state check box can set all of their rows. A row
 * tells the owning ПоискРасхожденияМодель about each real change of its mark through
 * ГалкаСменилась. A day's bulk toggle runs inside that window's Пачкой call. A day does not watch
 * its rows, so Обновить has to be called from outside before its Отмечен and Итог are shown again.
 * Amount text comes from the window's Сумма, which gets a sign.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

// Прозрачности подкраски и кисть из кода цвета с заданной прозрачностью.
public static class Подкраска
{
    public const byte Строка = 64;

    public const byte Ветвь = 96;

    public const byte Панель = 52;

    public const byte ПанельВетвь = 80;

    /// <summary>
    /// Null comes back for a blank code or one that Avalonia's Color.Parse rejects with
    /// FormatException. For a valid code the alpha it carries is dropped. For example, "#FF8800"
    /// with 64 gives ARGB(64, 255, 136, 0).
    /// </summary>
    public static Avalonia.Media.IBrush? Кисть(string код, byte прозрачность)
    {
        if (string.IsNullOrWhiteSpace(код)) return null;
        try
        {
            var цвет = Avalonia.Media.Color.Parse(код);
            return new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromArgb(прозрачность, цвет.R, цвет.G, цвет.B));
        }
        catch (FormatException)
        {
            return null;
        }
    }
}

// Строка поиска расхождения с отметкой.
public sealed class СтрокаПоискаМодель : ObservableObject
{
    private readonly ПоискРасхожденияМодель _окно;
    private bool _отмечена;
    private bool _спрашиваемУдалить;

    public СтрокаПоискаМодель(ПоискРасхожденияМодель окно, СтрокаПоиска с, bool отмечена)
    {
        _окно = окно;
        С = с;
        _отмечена = отмечена;
    }

    public СтрокаПоиска С { get; }

    public string Имя => С.Имя;
    public string Подробно => С.Подробно;
    public bool ЕстьПодробно => С.Подробно.Length > 0;
    public string Метка => С.Метка;
    public bool ЕстьМетка => С.Метка.Length > 0;

    public string СуммаТекст => _окно.Сумма(С.Сумма, сЗнаком: true);
    public bool Минус => С.Сумма < 0;

    public bool Отмечена
    {
        get => _отмечена;
        set
        {
            // SetProperty returns false when the value is unchanged, so the window hears only
            // about real flips.
            if (SetProperty(ref _отмечена, value))
                _окно.ГалкаСменилась();
        }
    }

    public bool СпрашиваемУдалить
    {
        get => _спрашиваемУдалить;
        set
        {
            // НеСпрашиваем is raised on every set, even when SetProperty found no change.
            SetProperty(ref _спрашиваемУдалить, value);
            OnPropertyChanged(nameof(НеСпрашиваем));
        }
    }

    public bool НеСпрашиваем => !_спрашиваемУдалить;
}

// День со своими галками — галка дня отмечает все его строки.
public sealed class ДеньПоиска : ObservableObject
{
    private readonly ПоискРасхожденияМодель _окно;

    public ДеньПоиска(ПоискРасхожденияМодель окно, DateOnly дата,
        IEnumerable<СтрокаПоискаМодель> строки)
    {
        _окно = окно;
        Дата = дата;
        // The rows are copied into a new collection, so later changes to the source sequence do
        // not reach this day.
        Строки = [.. строки];
    }

    public DateOnly Дата { get; }
    public ObservableCollection<СтрокаПоискаМодель> Строки { get; }

    private static readonly CultureInfo Ру = CultureInfo.GetCultureInfo("ru-RU");

    public string Заголовок
    {
        get
        {
            // In ru-RU the abbreviated weekday comes out in lower case, and only its first letter
            // is raised. The "dd.MM" part stays as it is.
            var буквы = Дата.ToString("ddd dd.MM", Ру);
            return char.ToUpper(буквы[0], Ру) + буквы[1..];
        }
    }

    public string Итог
    {
        get
        {
            var сумма = Строки.Sum(с => с.С.Сумма);
            var число = Строки.Count;
            // Russian plural forms: 1 and 21 give "запись", 2 to 4 and 23 give "записи", and 0, 5
            // and 11 to 14 (and 111) give "записей".
            var слово = (число % 100) switch
            {
                >= 11 and <= 14 => "записей",
                _ => (число % 10) switch { 1 => "запись", 2 or 3 or 4 => "записи", _ => "записей" },
            };
            return $"{_окно.Сумма(сумма, сЗнаком: true)} · {число} {слово}";
        }
    }

    // Три состояния: отмечены все строки дня, ни одной или часть. Установка отмечает все,
    // если хоть одна не отмечена, иначе снимает все.
    public bool? Отмечен
    {
        get
        {
            // An empty day counts as fully checked, because All holds on no items.
            if (Строки.All(с => с.Отмечена)) return true;
            if (Строки.Any(с => с.Отмечена)) return null;
            return false;
        }
        set
        {
            // The new value is ignored. Any unchecked row makes the day check all rows, and
            // otherwise it clears them. On an empty day it clears nothing.
            var поставить = !Строки.All(с => с.Отмечена);
            _окно.Пачкой(() =>
            {
                // Each row's Отмечена setter calls ГалкаСменилась in turn, inside the window's
                // Пачкой call.
                foreach (var с in Строки) с.Отмечена = поставить;
            });
            // Raised here because the day does not listen to its rows' changes.
            OnPropertyChanged(nameof(Отмечен));
        }
    }

    public void Обновить()
    {
        OnPropertyChanged(nameof(Отмечен));
        OnPropertyChanged(nameof(Итог));
    }
}
