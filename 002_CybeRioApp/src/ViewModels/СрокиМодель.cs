/*
 * Builds the deadline list shown to the user and keeps its selection and details in step.
 * Перечитать opens a fresh context and asks СлужбаСроков for each deadline's position as of today.
 * It sorts active deadlines before archived ones, then by Очередь and by days left, and turns each
 * into a display row through Строка. The rows fill Строки and, when Картинки is on, are split
 * between НаНосу and Ниже. The toolbar reminder comes from the same list. One selection field
 * serves both split lists, and every real selection change rebuilds Справка with its own
 * short-lived context.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Раздел «Сроки»: что истекает и что давно не делалось. СлужбаСроков по сегодняшней дате отдаёт
/// положение каждого срока в тоне; в списке сначала действующие по очереди, за ними архивные.
/// Архивные в список включаются по переключателю; справка по выбранному собирается из файла.
/// После перечитывания модель встаёт на ту же запись.
/// </summary>
public sealed class СрокиМодель : ObservableObject
{
    /// <summary>
    /// Плоский список: по нему восстанавливается выбор. При картинках действующие просроченные и
    /// подходящие сроки идут наверх («на носу»), остальные — ниже.
    /// </summary>
    public ObservableCollection<СтрокаСрока> Строки { get; } = [];

    public ObservableCollection<СтрокаСрока> НаНосу { get; } = [];

    public ObservableCollection<СтрокаСрока> Ниже { get; } = [];

    public bool Картинки { get; private set; } = true;

    private readonly СессияБазы _сессия;
    private СтрокаСрока? _выбранный;
    private СправкаСрока? _справка;
    private bool _показыватьАрхивные;
    private string _напоминание = string.Empty;

    public СрокиМодель(СессияБазы сессия) => _сессия = сессия;

    public bool ЕстьНаНосу => НаНосу.Count > 0;
    public bool Списком => !Картинки;

    public СтрокаСрока? ВыбранныйНаНосу
    {
        // Returns the shared selection only while it sits in НаНосу, so the other list sees null.
        // A null set is ignored, so a list clearing its own selection does not wipe out a choice
        // made in the other list.
        get => _выбранный is { } с && НаНосу.Contains(с) ? с : null;
        set { if (value is not null) Выбранный = value; }
    }

    public СтрокаСрока? ВыбранныйНиже
    {
        get => _выбранный is { } с && Ниже.Contains(с) ? с : null;
        set { if (value is not null) Выбранный = value; }
    }

    public СтрокаСрока? Выбранный
    {
        get => _выбранный;
        set
        {
            // SetProperty returns false when the value is unchanged, so the dependent
            // notifications and the Справка rebuild run only on a real change.
            if (!SetProperty(ref _выбранный, value))
                return;
            OnPropertyChanged(nameof(ЕстьВыбор));
            OnPropertyChanged(nameof(ПодписьАрхива));
            OnPropertyChanged(nameof(ВыбранныйНаНосу));
            OnPropertyChanged(nameof(ВыбранныйНиже));
            ОбновитьСправку();
        }
    }

    public bool ЕстьВыбор => _выбранный is not null;
    public bool Пусто => Строки.Count == 0;

    public string ПодписьАрхива => _выбранный?.Архивный == true ? "Вернуть" : "В архив";

    public СправкаСрока? Справка
    {
        get => _справка;
        private set { SetProperty(ref _справка, value); OnPropertyChanged(nameof(ЕстьСправка)); }
    }

    public bool ЕстьСправка => _справка is not null;

    public bool ПоказыватьАрхивные
    {
        get => _показыватьАрхивные;
        // Changing the switch rereads at once, and Перечитать keeps the current record selected if
        // it still appears.
        set { if (SetProperty(ref _показыватьАрхивные, value)) Перечитать(); }
    }

    /// <summary>Одна строка для тулбара: всё просроченное и подходящее. ЕстьНапоминание —
    /// показывать ли её.</summary>
    public string Напоминание
    {
        get => _напоминание;
        private set { SetProperty(ref _напоминание, value); OnPropertyChanged(nameof(ЕстьНапоминание)); }
    }

    public bool ЕстьНапоминание => _напоминание.Length > 0;

    /// <summary>Новый контекст; закрывает его вызывающий.</summary>
    public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();

    /// <summary>
    /// Shows the database file name without its folder or extension.
    /// </summary>
    public string ИмяБазы => Path.GetFileNameWithoutExtension(_сессия.Путь);

    /// <summary>
    /// Перечитывает список по сегодняшней дате и встаёт на запись со встатьНа (или на тот же срок,
    /// если выбран). Не нашёл — первый в списке, справка — по нему.
    /// </summary>
    public void Перечитать(Guid? встатьНа = null)
    {
        // An explicit встатьНа wins over the current selection, and its Ид is captured before the
        // rows are cleared.
        var стояли = встатьНа ?? _выбранный?.Ид;
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        using var контекст = _сессия.СоздатьКонтекст();
        var списком = new СлужбаСроков(контекст)
            .Список(сегодня, _показыватьАрхивные)
            .OrderBy(с => с.Срок.Архивный)
            .ThenBy(с => с.Очередь)
            .ThenBy(с => с.ДнейДоСрока ?? int.MaxValue)
            .ToList();
        Картинки = Настройки.КартинкиВРазделах.Включены(контекст);
        // Последняя отметка по каждому сроку — у всех разом, одним запросом.
        var последние = контекст.ОтметкиСроков.AsNoTracking()
            .GroupBy(о => о.СрокИд)
            .Select(г => new { СрокИд = г.Key, Дата = г.Max(о => о.Дата) })
            .ToDictionary(г => г.СрокИд, г => г.Дата);
        Строки.Clear();
        foreach (var с in списком)
            Строки.Add(Строка(с, сегодня, последние.TryGetValue(с.Срок.Ид, out var дата) ? дата : null));
        НаНосу.Clear();
        Ниже.Clear();
        foreach (var с in Строки)
            (Картинки && !с.Архивный && (с.Пора || с.Скоро) ? НаНосу : Ниже).Add(с);
        OnPropertyChanged(nameof(ЕстьНаНосу));
        OnPropertyChanged(nameof(Картинки));
        OnPropertyChanged(nameof(Списком));
        // For two overdue deadlines and one coming up, the reminder reads "Пора: A, B. Скоро: C."
        // With neither, it is empty and ЕстьНапоминание hides it.
        var просроченные = списком.Where(с => !с.Срок.Архивный && с.Тон == ТонСрока.Пора).Select(Имя).ToList();
        var скоро = списком.Where(с => !с.Срок.Архивный && с.Тон == ТонСрока.Скоро).Select(Имя).ToList();
        var части = new List<string>();
        if (просроченные.Count > 0)
            части.Add($"Пора: {string.Join(", ", просроченные)}.");
        if (скоро.Count > 0)
            части.Add($"Скоро: {string.Join(", ", скоро)}.");
        Напоминание = string.Join(" ", части);
        OnPropertyChanged(nameof(Пусто));
        // Поле сбрасывается в обход свойства, чтобы новый выбор всегда поднял уведомление;
        // если строк нет, справка сбрасывается отдельно.
        _выбранный = null;
        // Falls back to the first row when the remembered Ид is gone.
        Выбранный = Строки.FirstOrDefault(с => с.Ид == стояли) ?? Строки.FirstOrDefault();
        // With no rows the setter receives null over a field already nulled, SetProperty reports
        // no change, and the stale Справка would remain without this call.
        if (Выбранный is null)
            ОбновитьСправку();

        // Adds the car in parentheses when the deadline belongs to one.
        static string Имя(ПоложениеСрока с) => с.Машина is { } машина
            ? $"{с.Срок.Название} ({машина})"
            : с.Срок.Название;
    }

    public static СтрокаСрока Строка(ПоложениеСрока с, DateOnly сегодня, DateOnly? последняяОтметка)
    {
        var срок = с.Срок;
        var число = string.Empty;
        var подЧислом = string.Empty;
        var капсула = string.Empty;
        // A fixed ДействуетДо date is shown by default, and the service's Когда text is used
        // otherwise.
        var доКогда = срок.ДействуетДо is { } дата ? $"до {дата:dd.MM.yyyy}" : с.Когда;
        double? доля = null;
        var культура = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
        // Used-up mileage takes priority over days. For example, КмОсталось = -1200 gives "1 200"
        // in ru-RU grouping, "км сверх срока" and a full bar. Exactly 0 reads as mileage reached.
        if (с.КмОсталось is { } км && км <= 0)
        {
            (число, подЧислом, капсула) = км != 0
                ? ((-км).ToString("N0", культура), "км сверх срока", "превышен на " + СлужбаСроков.Км(-км))
                : ("0", "км — пробег подошёл", "пробег подошёл");
            доля = 1;
        }
        else if (с.ДнейДоСрока is { } дней)
        {
            // The date text is replaced by the mileage estimate when ПримерноК exists and either
            // ДнейОсталось is absent or ДнейДоСрока is smaller than it.
            if (с.ПримерноК is { } к && (с.ДнейОсталось is not { } днейИз || дней < днейИз))
                доКогда = $"примерно к {к:dd.MM.yyyy} — по пробегу";
            // Keeps only the text after the first space in Дни's result, reusing its word form
            // next to the bare number.
            var слово = СлужбаСроков.Дни(Math.Abs(дней)).Split(' ', 2)[1];
            (число, подЧислом, капсула) = дней switch
            {
                > 0 => (дней.ToString(), слово + " осталось", СлужбаСроков.Дни(дней)),
                0 => ("0", "дней — срок сегодня", "сегодня"),
                _ => ((-дней).ToString(), слово + " просрочено", "просрочено " + СлужбаСроков.Дни(-дней)),
            };
            // The period starts at the last mark. Failing that, it starts at ДействуетДо minus
            // КаждыеМесяцев, and failing that, at the record's creation date in local time.
            var от = последняяОтметка
                ?? (срок.ДействуетДо is { } до && срок.КаждыеМесяцев is > 0 and var м
                    ? до.AddMonths(-м)
                    : (DateOnly?)null) // без отметки и без повтора — от создания записи
                ?? DateOnly.FromDateTime(срок.СозданоUtc.ToLocalTime());
            var всего = сегодня.AddDays(дней).DayNumber - от.DayNumber;
            // Example: from 1 March, today 11 March, 20 days left gives всего = 30 and доля =
            // 10/30 ≈ 0.33. A deadline that is overdue, due today or has a non-positive span fills
            // the bar.
            доля = всего <= 0 || дней <= 0 ? 1 : Math.Clamp((double)(сегодня.DayNumber - от.DayNumber) / всего, 0, 1);
        }
        else if (с.КмОсталось is { } км2)
        {
            // Only remaining mileage is known here, so Доля stays null and no progress bar is
            // drawn.
            число = км2.ToString("N0", культура);
            подЧислом = "км осталось";
            капсула = СлужбаСроков.Км(км2);
        }
        return new СтрокаСрока(срок.Ид, срок.Название, СправкаСрока.Значок(срок.Вид), с.Машина ?? string.Empty, с.Когда, с.Тон, срок.Архивный)
        {
            Число = число,
            ПодЧислом = подЧислом,
            Капсула = капсула,
            ДоКогда = доКогда,
            Доля = доля,
            ЕстьМашина = срок.Машина is not null,
            Кузов = срок.Машина?.Кузов,
            Цвет = срок.Машина?.Цвет,
            ЕстьПитомец = срок.Питомец is not null,
            ВидПитомца = срок.Питомец?.Вид,
            ОкрасПитомца = срок.Питомец?.Окрас,
        };
    }

    private void ОбновитьСправку()
    {
        if (_выбранный is null)
        {
            Справка = null;
            return;
        }

        using var контекст = _сессия.СоздатьКонтекст();
        // Details are assembled from the database for today's date, in a context disposed right
        // after.
        Справка = СправкаСрока.Собрать(контекст, _выбранный.Ид, DateOnly.FromDateTime(DateTime.Today));
    }
}
