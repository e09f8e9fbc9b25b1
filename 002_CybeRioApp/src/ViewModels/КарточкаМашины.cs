/*
 * Holds the edit state of one car card. The constructor loads money accounts and projects into
 * pick lists, then prefills the fields from an existing car or guesses defaults for a new one. The
 * view binds to the properties. A photo that is set or removed stays in memory with a changed flag
 * until Сохранить. Сохранить creates or updates the car through СлужбаГаража, records a starting
 * mileage for a new car, then writes the photo. Problems land in Беда, and a failed save clears
 * the context's change tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Карточка машины на экране гаража: новая или существующая.
/// </summary>
public sealed class КарточкаМашины : ObservableObject
{
    private readonly КонтекстБазы _база;
    /// <summary>
    /// Id of the car being edited, or null for a new card; ЭтоНовая depends on it.
    /// </summary>
    private readonly Guid? _правим;
    private string _название;
    private string _госномер;
    private ПунктСвязи _счёт;
    private ПунктСвязи _проект;
    private string _пробег;
    private string _примечание;
    private string? _беда;
    private string _кузов;
    private string _цвет;
    private byte[]? _фото;
    /// <summary>
    /// Set by ПоставитьФото and УбратьФото, so that Сохранить writes the photo only when the user
    /// changed it.
    /// </summary>
    private bool _фотоМенялось;
    /// <summary>
    /// Remembers which byte array _растр was decoded from, so the Фото getter decodes again only
    /// after _фото points to another array.
    /// </summary>
    private byte[]? _растрИз;
    private Bitmap? _растр;
    private string? _типФото;

    private КарточкаМашины(КонтекстБазы база, Машина? правим)
    {
        _база = база;
        _правим = правим?.Ид;
        // Placeholders to satisfy nullability; both are replaced from the lists once those are
        // built.
        _счёт = null!;
        _проект = null!;
        _название = string.Empty;
        _госномер = string.Empty;
        _пробег = string.Empty;
        _примечание = string.Empty;
        _кузов = "седан";
        _цвет = "#C5C8CB";
        {
            var свойСчёт = правим?.СчётИд;
            var свойПроект = правим?.ПроектИд;
            ПунктСвязи безСчёта = new(null, "не указан");
            // The entry with a null id comes first, so index 0 always means "not specified". Only
            // non-group money accounts that are not archived are listed, but the car's own account
            // stays in the list even if it is archived.
            Счета = [безСчёта, .. база.Счета.AsNoTracking()
                .Where(с => !с.ЭтоГруппа && с.Вид == ВидСчёта.Деньги && (!с.Архивный || с.Ид == свойСчёт))
                .OrderBy(с => с.Путь).Select(с => new ПунктСвязи(с.Ид, с.Название)).ToList()];
            ПунктСвязи безПроекта = new(null, "не указан");
            // Open projects only, plus the car's current project even if it is closed, ordered by
            // path.
            Проекты = [безПроекта, .. база.Проекты.AsNoTracking()
                .Where(п => п.Открыт || п.Ид == свойПроект)
                .OrderBy(п => п.Путь).Select(п => new ПунктСвязи(п.Ид, п.Название)).ToList()];
        }
        _счёт = Счета[0];
        _проект = Проекты[0];
        Заголовок = "Новая машина";
        if (правим is not null)
        {
            Заголовок = "Машина";
            _название = правим.Название;
            _госномер = правим.Госномер ?? string.Empty;
            // If the car's account is not in the list, the card falls back to the "not specified"
            // entry; the project works the same way.
            _счёт = Счета.FirstOrDefault(с => с.Ид == правим.СчётИд) ?? Счета[0];
            _проект = Проекты.FirstOrDefault(п => п.Ид == правим.ПроектИд) ?? Проекты[0];
            _примечание = правим.Примечание ?? string.Empty;
            // The stored body value goes through ВидыТехники.Найти, and the card keeps the code of
            // whatever kind it returns.
            _кузов = ВидыТехники.Найти(правим.Кузов).Код;
            _цвет = правим.Цвет ?? "#C5C8CB";
            _фото = new СлужбаГаража(база).Фото(правим.Ид);
        }
        else
        {
            // For a new car, the null entry is skipped and the first account whose name contains
            // "Машин", ignoring case, is preselected; an account named "Машина" would match.
            // Without a match the card uses "not specified".
            _счёт = Счета.Skip(1).FirstOrDefault(с => с.Название.Contains("Машин", StringComparison.OrdinalIgnoreCase)) ?? Счета[0];
            _проект = Проекты.Skip(1).FirstOrDefault(п => п.Название.Contains("Машин", StringComparison.OrdinalIgnoreCase)) ?? Проекты[0];
        }
    }

    public static КарточкаМашины Новая(КонтекстБазы база) => new(база, null);

    public static КарточкаМашины Правка(КонтекстБазы база, Guid ид)
        => new(база, база.Машины.AsNoTracking().FirstOrDefault(м => м.Ид == ид) ?? throw new InvalidOperationException("Машина не найдена."));

    public string Заголовок { get; }
    public bool ЭтоНовая => _правим is null;
    public System.Collections.Generic.IReadOnlyList<ПунктСвязи> Счета { get; }
    public System.Collections.Generic.IReadOnlyList<ПунктСвязи> Проекты { get; }

    public string Название
    {
        get => _название;
        set => SetProperty(ref _название, value);
    }

    public string Госномер
    {
        get => _госномер;
        set => SetProperty(ref _госномер, value);
    }

    public ПунктСвязи СчётВыбор
    {
        get => _счёт;
        // A null from the binding is ignored, so the selection never becomes null and Сохранить
        // can read its Ид.
        set { if (value is not null) SetProperty(ref _счёт, value); }
    }

    /// <summary>Проект машины; для новой по умолчанию ищется проект «Машина».</summary>
    public ПунктСвязи ПроектВыбор
    {
        get => _проект;
        set { if (value is not null) SetProperty(ref _проект, value); }
    }

    public string Пробег
    {
        get => _пробег;
        set => SetProperty(ref _пробег, value);
    }

    public string Примечание
    {
        get => _примечание;
        set => SetProperty(ref _примечание, value);
    }

    /// <summary>Виды техники для выбора кнопками на карточке.</summary>
    public System.Collections.Generic.IReadOnlyList<ВидТехники> Виды => ВидыТехники.Все;

    /// <summary>Палитра цветов кузова для выбора кружком.</summary>
    public System.Collections.Generic.IReadOnlyList<ЦветКузова> Палитра => ВидыТехники.Палитра;

    /// <summary>Выбранный вид техники, кнопок на карточке.</summary>
    public ВидТехники ВыбранныйВид
    {
        get => ВидыТехники.Найти(_кузов);
        set
        {
            // A null or the same code does nothing, which avoids extra change notifications.
            if (value is null || value.Код == _кузов)
            {
                return;
            }

            _кузов = value.Код;
            OnPropertyChanged();
            // Кузов is computed from _кузов, so it needs its own notification.
            OnPropertyChanged(nameof(Кузов));
        }
    }

    /// <summary>Код выбранного вида техники.</summary>
    public string Кузов => _кузов;

    /// <summary>Цвет кузова по строке <c>#RRGGBB</c>.</summary>
    public string Цвет => _цвет;

    /// <summary>Выбранный цвет из палитры; выбор переводится в строку цвета.</summary>
    public ЦветКузова? ВыбранныйЦвет
    {
        // Null when the stored colour string is not one of the palette codes.
        get => Палитра.FirstOrDefault(ц => string.Equals(ц.Код, _цвет, StringComparison.OrdinalIgnoreCase));
        set
        {
            // A null pick keeps the current colour; the notification makes the view re-read the
            // getter and show the selection again.
            if (value is null)
            {
                OnPropertyChanged();
                return;
            }

            _цвет = value.Код;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Цвет));
        }
    }

    /// <summary>Растр готового уменьшенного фото, или пусто, если фото у машины нет.</summary>
    public Bitmap? Фото
    {
        get
        {
            // Compares references, not contents, so the check is cheap and any new array triggers
            // one decode with the argument 600.
            if (!ReferenceEquals(_растрИз, _фото))
            {
                _растр = ФотоМашины.Открыть(_фото, 600);
                _растрИз = _фото;
            }

            return _растр;
        }
    }

    public bool ЕстьФото => _фото is { Length: > 0 };
    public bool БезФото => !ЕстьФото;

    /// <summary>
    /// Принимает перетащенный или выбранный файл и готовит его к записи.
    /// </summary>
    public void ПоставитьФото(byte[] исходник)
    {
        Беда = null;
        // When Подготовить returns no bytes, only its message is shown and the previous photo
        // stays as it was.
        var (байты, тип, беда) = ФотоМашины.Подготовить(исходник);
        if (байты is null)
        {
            Беда = беда;
            return;
        }

        _фото = байты;
        _типФото = тип;
        _фотоМенялось = true;
        ОповеститьФото();
    }

    public void УбратьФото()
    {
        _фото = null;
        _фотоМенялось = true;
        ОповеститьФото();
    }

    private void ОповеститьФото()
    {
        OnPropertyChanged(nameof(Фото));
        OnPropertyChanged(nameof(ЕстьФото));
        OnPropertyChanged(nameof(БезФото));
    }

    public string? Беда
    {
        get => _беда;
        private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); }
    }

    public bool ЕстьБеда => _беда is not null;
    public Guid? Записан { get; private set; }

    public bool Сохранить()
    {
        Беда = null;
        long? начальныйПробег = null;
        // Whitespace is stripped, so "87 450" parses as 87450.
        var пробег = new string(Пробег.Where(з => !char.IsWhiteSpace(з)).ToArray());
        // A starting mileage is taken only for a new car not yet saved. After Записан is set,
        // repeated saves skip it, and when editing an existing car Пробег is ignored.
        if (ЭтоНовая && Записан is null && пробег.Length > 0)
        {
            // Non-numeric or negative input stops the save before anything is written.
            if (!long.TryParse(пробег, out var км) || км < 0)
            {
                Беда = "Пробег — число километров с одометра: «87450».";
                return false;
            }

            начальныйПробег = км;
        }

        var данные = new ДанныеМашины(Название, Госномер, СчётВыбор.Ид, ПроектВыбор.Ид, Примечание,
            Кузов, Цвет);
        СлужбаГаража гараж = new(_база);
        // A new card that already saved once (Записан set) updates that record on the next
        // Сохранить instead of creating another.
        var итог = (_правим ?? Записан) is Guid ид ? гараж.Изменить(ид, данные) : гараж.Создать(данные);
        if (итог.Удалось && начальныйПробег is long стартовый)
        {
            // The starting reading is dated today and written only after the create or update
            // succeeded.
            гараж.ЗаписатьПробег(итог.Запись!.Value, DateOnly.FromDateTime(DateTime.Today), стартовый, null);
        }

        if (итог.Удалось && _фотоМенялось)
        {
            // Записан is set before the photo write, so if the photo step fails, the next
            // Сохранить updates the car already created.
            Записан = итог.Запись;
            // A removed photo passes a null type; a photo of unknown type is sent as image/jpeg.
            итог = гараж.ПоставитьФото(итог.Запись!.Value, _фото, _фото is null ? null : _типФото ?? "image/jpeg");
        }

        if (!итог.Удалось)
        {
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            // Drops pending tracked changes so a failed write does not linger in the shared
            // context into the next save.
            _база.ChangeTracker.Clear();
            return false;
        }

        Записан = итог.Запись;
        return true;
    }
}
