/*
 * Drives the receipt-import wizard in a fixed order of calls. Открыть parses the files and marks
 * receipts already written, by fingerprint, on a worker thread; ЗавершитьОткрытие publishes the
 * list on the window thread. ПроверкаПередЗагрузкой then requires an account and a fallback
 * category, and Загрузить writes the new receipts and logs them. Each step opens its own database
 * context from the shared session. ЧекМастера wraps one parsed receipt with display strings and
 * the reason it would be refused. Загрузить also keeps the last written record with its date and
 * the oldest dates written or found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.ИмпортЧеков;
using CybeRio.Data.ИмпортВыписок;
using CybeRio.Data.Открытие;
using CybeRio.Data.Счётчики;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Чек в мастере: магазин, дата, сумма и позиции; уже загруженный помечен.</summary>
public sealed record ЧекМастера(РазобранныйЧек Чек, bool УжеЕсть)
{
    public string Магазин => СлужбаИмпортаЧеков.Вывеска(Чек);
    public string Дата => Чек.Дата?.ToString("dd.MM.yyyy") ?? "без даты";
    public string Сумма => Деньги.Показать(Чек.Итог);
    public string Позиции => string.Join("\n", Чек.Позиции.Select(п => п.Название + " — " + Деньги.Показать(п.Сумма)));
    /// <summary>Чек без позиций, но с замечанием разбора не грузится — как и в карточку (ЧекВКарточку): причина — первое замечание.</summary>
    public string? Отказ => Чек.Позиции.Count == 0 && Чек.Замечания.Count > 0 ? Чек.Замечания[0] : null;
    /// <summary>
    /// Three display states: "already present" wins over a refusal, and a receipt that is neither
    /// shows nothing.
    /// </summary>
    public string Отметка => УжеЕсть ? "уже загружен" : Отказ is not null ? "не загрузится — причина ниже" : string.Empty;
    /// <summary>Сверки и замечания разбора.</summary>
    public string Замечания => string.Join("\n", Чек.Сверки.Concat(Чек.Замечания));
}

/// <summary>
/// Мастер загрузки чеков и квитанций: читает файлы, показывает чеки, пишет новые на выбранный счёт
/// (позиции — на запомненные статьи, иначе на выбранную) и отмечает загрузку в журнале.
/// </summary>
public sealed class МастерЧеков : ObservableObject
{
    private readonly СессияБазы _сессия;
    private List<РазобранныйЧек> _разобраны = [];
    private bool _идёт, _готово, _братьНечего;
    private string _беда = string.Empty, _отчёт = string.Empty;

    public МастерЧеков(СессияБазы сессия)
    {
        _сессия = сессия;
        // The context is only needed to fill the pickers and is disposed as soon as the
        // constructor returns.
        using var б = сессия.СоздатьКонтекст();
        Счёт = new ВыборСчёта(б, true, false, null);
        Статья = new ВыборСтатьи(б, ТипСтатьи.Расход);
        Проект = new ВыборПроекта(б);
    }

    public ВыборСчёта Счёт { get; }
    /// <summary>Статья для позиций, которых программа ещё не помнит.</summary>
    public ВыборСтатьи Статья { get; }
    public ВыборПроекта Проект { get; }
    public List<ЧекМастера> Чеки { get; private set; } = [];
    public IReadOnlyList<ПоказанияИзПисьма> ПоказанияСчетов { get; private set; } = [];

    public string Заголовок => Чеки.Count == 1 ? "Загрузка чека" : $"Загрузка чеков ({Чеки.Count})";
    /// <summary>Все чеки — дубли уже записанных: новых брать нечего.</summary>
    public bool БратьНечего { get => _братьНечего; private set => SetProperty(ref _братьНечего, value); }
    public bool Идёт { get => _идёт; set => SetProperty(ref _идёт, value); }
    public bool Готово { get => _готово; private set => SetProperty(ref _готово, value); }
    public string Беда { get => _беда; private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); } }
    public bool ЕстьБеда => Беда.Length > 0;
    public string Отчёт { get => _отчёт; private set => SetProperty(ref _отчёт, value); }

    public Guid? ПоследняяЗагруженная { get; private set; }
    public DateOnly? ДатаПоследней { get; private set; }
    /// <summary>Последняя запись датирована будущим — лента держит её в «Запланировано».</summary>
    public bool ПоследняяПланом => ДатаПоследней > DateOnly.FromDateTime(DateTime.Today);
    public DateOnly? СтарейшаяЗагруженная { get; private set; }
    public DateOnly? СтарейшаяУжеЗагруженная { get; private set; }

    /// <summary>Читает файлы (рабочий поток): чеки, их показания счётчиков и какие уже записаны.</summary>
    public void Открыть(IReadOnlyList<string> пути)
    {
        using (var распознаватель = new ЛенивыйРаспознаватель())
            _разобраны = РазборЧека.РазобратьФайлы(пути, распознаватель);
        // Only receipts that carried meter readings contribute, because OfType drops the nulls.
        ПоказанияСчетов = _разобраны.Select(ч => ч.Показания).OfType<ПоказанияИзПисьма>().ToList();
        using var б = _сессия.СоздатьКонтекст();
        var отпечатки = _разобраны.Select(ч => ч.Отпечаток).ToList();
        // Matches all fingerprints in one query; the set then marks each receipt as already
        // present in constant time.
        var записанные = б.Операции.AsNoTracking().Where(о => о.ОтпечатокЧека != null && отпечатки.Contains(о.ОтпечатокЧека))
            .Select(о => о.ОтпечатокЧека!).ToHashSet();
        Чеки = _разобраны.Select(ч => new ЧекМастера(ч, записанные.Contains(ч.Отпечаток))).ToList();
        // Min over nullable dates gives null when no receipt was already present or none of those
        // has a date.
        СтарейшаяУжеЗагруженная = Чеки.Where(ч => ч.УжеЕсть).Min(ч => ч.Чек.Дата);
    }

    /// <summary>После чтения — в потоке окна: список и «брать нечего» показываются.</summary>
    public void ЗавершитьОткрытие()
    {
        OnPropertyChanged(nameof(Чеки));
        OnPropertyChanged(nameof(Заголовок));
        // True when every receipt is either a duplicate or will be refused, and also when the list
        // is empty.
        БратьНечего = Чеки.All(ч => ч.УжеЕсть || ч.Отказ is not null);
    }

    public bool ПроверкаПередЗагрузкой()
    {
        // Checks the account first, then the category; an empty message means ready. The non-null
        // assertions in Загрузить rely on this check having passed.
        Беда = Счёт.Счёт is null ? "Сначала выберите счёт, с которого платили."
            : Статья.Статья is null ? "Выберите статью для позиций, которых программа ещё не помнит."
            : string.Empty;
        return Беда.Length == 0;
    }

    /// <summary>Пишет новые чеки (рабочий поток); отдаёт отчёт о загрузке.</summary>
    public string Загрузить()
    {
        var началоUtc = DateTime.UtcNow;
        // Null when the selected project item is not a ПунктПроекта, and then records are left
        // without a project.
        var проект = (Проект.Выбранная as ПунктПроекта)?.Ид;
        using var б = _сессия.СоздатьКонтекст();
        var служба = new СлужбаИмпортаЧеков(б);
        var записи = new List<Guid>();
        var отказы = new List<string>();
        int повторов = 0, дополнено = 0;
        foreach (var строка in Чеки)
        {
            // Duplicates are only counted and refused receipts only reported; neither reaches the
            // import service.
            if (строка.УжеЕсть) { повторов++; continue; }
            if (строка.Отказ is { } отказ) { отказы.Add(строка.Магазин + ": " + отказ); continue; }
            var итог = служба.Записать(строка.Чек, Счёт.Счёт!.Ид, Статья.Статья!.Ид);
            if (!итог.Удалось)
            {
                отказы.Add(строка.Магазин + ": " + string.Join(" ", итог.Возражения.Select(в => в.Текст)));
                continue;
            }
            var ид = итог.Запись!.Value;
            // Дополненная запись остаётся в журнале своей загрузки: отмена чеков её не уберёт.
            if (служба.Дополнил) дополнено++;
            else записи.Add(ид);
            // The project is assigned after the write and saved separately for each record.
            if (проект is not null && б.Операции.FirstOrDefault(о => о.Ид == ид) is { } запись)
            {
                запись.ПроектИд = проект;
                б.SaveChanges();
            }
            // A receipt without a date is stamped with today for the last and oldest dates.
            var дата = строка.Чек.Дата ?? DateOnly.FromDateTime(DateTime.Today);
            (ПоследняяЗагруженная, ДатаПоследней) = (ид, дата);
            if (СтарейшаяЗагруженная is null || дата < СтарейшаяЗагруженная) СтарейшаяЗагруженная = дата;
        }
        // Only fully new records go into the journal entry, under a deduplicated list of the
        // source files.
        ЖурналЗагрузок.Записать(б, "Чеки", string.Join(", ", Чеки.Select(ч => ч.Чек.Файл).Distinct()), записи, началоUtc);
        // Example: two new records and one expanded record give «Записано чеков: 3.», followed by
        // the expanded count.
        var отчёт = $"Записано чеков: {записи.Count + дополнено}." + (дополнено > 0 ? $" Из них развернули по строкам найденные записи того же дня и суммы: {дополнено}." : string.Empty)
                    + (повторов > 0 ? $" Уже были в базе: {повторов}." : string.Empty);
        return отказы.Count == 0 ? отчёт : отчёт + "\nНе записаны:\n" + string.Join("\n", отказы);
    }

    /// <summary>
    /// Receipts already written stay in the database; reopening the files marks them as already
    /// present.
    /// </summary>
    public void ПрерватьЗагрузку(string причина) =>
        ЗавершитьЗагрузку("Загрузка прервалась: " + причина + "\nЧасть чеков могла записаться — откройте файлы снова: записанные узнаются.");

    public void ЗавершитьЗагрузку(string отчёт)
    {
        Отчёт = отчёт;
        Готово = true;
    }
}
