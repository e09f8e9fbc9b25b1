/*
 * Holds the state of the car section: the car rows, the selected car, the archive filter, the
 * chosen period and the summary for the selected car. Перечитать reads the picture setting, photo
 * ids, deadlines and cars, then refills Строки and selects a row again. Changing the selection or
 * the period rebuilds the summary through ОбновитьСправку. Each operation opens its own database
 * context from the session and disposes it when done.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;
using CybeRio.Core.Сущности;
using System.Collections.ObjectModel;
using Avalonia.Media.Imaging;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Что показываем в строке машины.</summary>
public sealed record СтрокаМашины(
    Guid Ид, string Название, string Госномер, string Пробег,
    string Срок, ТонСрока Тон, bool Архивная,
    string? Кузов = null, string? Цвет = null, Bitmap? Фото = null)
{
    public bool Пора => Тон == ТонСрока.Пора;
    public bool Скоро => Тон == ТонСрока.Скоро;
    /// <summary>
    /// Срок is an empty string when the car has no nearest deadline, so this is false for such
    /// rows.
    /// </summary>
    public bool ЕстьСрок => Срок.Length > 0;
    public bool ЕстьГосномер => Госномер.Length > 0;
    public bool ЕстьФото => Фото != null;
    public bool БезФото => Фото == null;
}

/// <summary>Что показываем в строке истории пробега.</summary>
public sealed record СтрокаПробега(Guid Ид, string Дата, string Км, string Проехала);

/// <summary>Что показываем в строке разбивки трат по машине.</summary>
public sealed record СтрокаТратМашины(string Название, string Сумма, string Доля);

/// <summary>Раздел «Автомобиль» — список машин и справка по выбранной.</summary>
public sealed class ГаражМодель : ObservableObject
{
    private readonly Открытие.СессияБазы _сессия;
    public ObservableCollection<СтрокаМашины> Строки { get; } = new();
    /// <summary>
    /// Starts true and is reread from the settings on each Перечитать.
    /// </summary>
    public bool Картинки { get; private set; } = true;
    private СтрокаМашины? _выбранная;
    private СправкаМашины? _справка;
    private bool _показыватьАрхивные;
    /// <summary>
    /// Index into Отрезки; the default 1 means 12 months.
    /// </summary>
    private int _отрезок = 1;

    public ГаражМодель(Открытие.СессияБазы сессия) => _сессия = сессия;

    public СтрокаМашины? Выбранная
    {
        get => _выбранная;
        set
        {
            // SetProperty returns false for an equal value, so assigning an equal row raises
            // nothing and leaves the summary as it is.
            if (!SetProperty(ref _выбранная, value)) return;
            OnPropertyChanged(nameof(ЕстьВыбор));
            OnPropertyChanged(nameof(ПодписьАрхива));
            ОбновитьСправку();
        }
    }

    public bool ЕстьВыбор => _выбранная != null;

    /// <summary>Зеркала для кнопки картинок и для плиток — одна из сеток всегда пуста.</summary>
    public bool Списком => !Картинки;
    public bool Пусто => Строки.Count == 0;
    public string ПодписьАрхива => _выбранная?.Архивная == true ? "Вернуть" : "В архив";

    public СправкаМашины? Справка
    {
        get => _справка;
        private set { SetProperty(ref _справка, value); OnPropertyChanged(nameof(ЕстьСправка)); }
    }
    public bool ЕстьСправка => _справка != null;

    public bool ПоказыватьАрхивные
    {
        get => _показыватьАрхивные;
        set { if (SetProperty(ref _показыватьАрхивные, value)) Перечитать(); }
    }

    /// <summary>0 — 3 месяца, 1 — 12 месяцев, 2 — всё время.</summary>
    public static IReadOnlyList<string> Отрезки { get; } =
        ["за 3 месяца", "за 12 месяцев", "за всё время"];

    public int Отрезок
    {
        get => _отрезок;
        // The value is clamped before it is stored. For example, 5 becomes 2 and -1 becomes 0. If
        // the period is already 2, setting 7 makes no change and does not rebuild the summary.
        set { if (SetProperty(ref _отрезок, Math.Clamp(value, 0, Отрезки.Count - 1))) ОбновитьСправку(); }
    }

    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    /// <summary>
    /// Удаление машины вместе с её историей. Перед удалением снимается копия базы,
    /// если её ещё не сняли.
    /// </summary>
    public ИтогЗаписи УдалитьСИсторией(Guid ид, bool копияСнята = false)
    {
        // Callers that already took a copy pass true, so a second copy is not made.
        if (!копияСнята)
        {
            try { _сессия.СнятьКопию(); }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Any failure except OutOfMemoryException stops the deletion and returns a failed
                // result with the message, so nothing is deleted without a copy.
                return ИтогЗаписи.Плохо(new Возражение(string.Empty,
                    $"Перед удалением не удалось снять копию базы: {ex.Message}"));
            }
        }
        using КонтекстБазы контекст = _сессия.СоздатьКонтекст();
        return new СлужбаГаража(контекст).УдалитьСИсторией(ид);
    }

    public void Перечитать(Guid? встатьНа = null)
    {
        // An explicit id takes priority over the current selection, so the caller can choose which
        // car is selected after the reload.
        var стояли = встатьНа ?? _выбранная?.Ид;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        using var контекст = _сессия.СоздатьКонтекст();
        var служба = new СлужбаГаража(контекст);

        Картинки = Настройки.КартинкиВРазделах.Включены(контекст);
        OnPropertyChanged(nameof(Картинки));
        OnPropertyChanged(nameof(Списком));
        // Photo ids are only queried when pictures are on; otherwise every row gets a null Фото.
        var сФото = Картинки ? служба.СФото() : new HashSet<Guid>();
        var срокиМашин = new СлужбаСроков(контекст).Список(сегодня)
            .Where(с => с.Срок.МашинаИд != null && с.Тон != ТонСрока.НетСроков).ToList();

        var машины = контекст.Машины.AsNoTracking()
            .Where(м => ПоказыватьАрхивные || !м.Архивная)
            .OrderBy(м => м.Архивная).ThenBy(м => м.Порядок).ThenBy(м => м.Название)
            .ToList();

        Строки.Clear();
        foreach (var м in машины)
        {
            var последний = служба.ПоследнийПробег(м.Ид, сегодня);
            // Picks the lowest Очередь first, then the fewest days left. A missing day count sorts
            // last: with equal Очередь, 10 days wins over null.
            var ближайший = срокиМашин.Where(с => с.Срок.МашинаИд == м.Ид && с.Тон != ТонСрока.НетСроков)
                .OrderBy(с => с.Очередь).ThenBy(с => с.ДнейДоСрока ?? int.MaxValue)
                .FirstOrDefault();
            Строки.Add(new СтрокаМашины(
                м.Ид, м.Название, м.Госномер ?? string.Empty,
                последний is null
                    ? "пробег не внесён"
                    : $"{СлужбаСроков.Км(последний.Км)} · {последний.Дата:dd.MM.yyyy}",
                ближайший is null ? string.Empty : $"{ближайший.Срок.Название}: {ближайший.Когда}",
                ближайший?.Тон ?? ТонСрока.НетСроков, м.Архивная, м.Кузов, м.Цвет,
                сФото.Contains(м.Ид) ? ФотоМашины.Открыть(м.Ид, служба.Фото(м.Ид), 560) : null));
        }
        OnPropertyChanged(nameof(Пусто));
        // The field is reset without notification so that the setter below sees a change whenever
        // a row exists. This forces the notifications and a summary rebuild.
        _выбранная = null;
        // Uses the previous id if its row is still listed, otherwise the first row, otherwise
        // null.
        var ид = Строки.FirstOrDefault(с => с.Ид == стояли)?.Ид ?? Строки.FirstOrDefault()?.Ид;
        Выбранная = Строки.FirstOrDefault(с => с.Ид == ид);
        // With no rows, null equals the reset field, so the setter does nothing and the summary
        // must be cleared here.
        if (Выбранная == null) ОбновитьСправку();
    }

    private void ОбновитьСправку()
    {
        if (_выбранная == null) { Справка = null; return; }
        using var контекст = _сессия.СоздатьКонтекст();
        // Built from the selected car, today's date and the current period index.
        Справка = СправкаМашины.Собрать(контекст, _выбранная.Ид,
            DateOnly.FromDateTime(DateTime.Today), _отрезок);
    }
}
