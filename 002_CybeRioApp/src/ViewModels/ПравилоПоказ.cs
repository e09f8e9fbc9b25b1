/*
 * View-model data for the screens: rule rows, calendar rows, month-grid day cells, picker items
 * and day checkboxes. Calendar rows decide whether posting, skipping or returning is allowed from
 * the state of their attached Срок. Grid day cells build their label, hint and icon from their
 * list of СрокДня, recomputed on every read. Day checkboxes report each real change through a
 * callback given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CybeRio.App.ViewModels;

public sealed record ПравилоПоказ(Guid Ид, string Название, string Когда,
    string Ближайшая, string Сумма, bool Тускло, string Пометка)
{
    /// <summary>
    /// Computed on each read; an empty Пометка means no mark is shown.
    /// </summary>
    public bool ЕстьПометка => Пометка.Length > 0;
}

public sealed class СтрокаКалендаря
{
    public bool ЭтоГруппа { get; init; }
    public string Заголовок { get; init; } = string.Empty;
    public string Подзаголовок { get; init; } = string.Empty;
    public string Остаток { get; init; } = string.Empty;
    public bool ОстатокМинус { get; init; }
    public Data.Повторения.Срок? Срок { get; init; }
    public bool Зачёркнуто { get; init; }
    public bool Просрочено { get; init; }
    public bool Проведено { get; init; }
    public bool Уточняется { get; init; }
    public bool Выходной { get; init; }
    public bool Сценарий { get; init; }
    public string День { get; init; } = string.Empty;
    public string ДеньНедели { get; init; } = string.Empty;
    public string Название { get; init; } = string.Empty;
    public string Что { get; init; } = string.Empty;
    public string Сумма { get; init; } = string.Empty;
    public string Состояние { get; init; } = string.Empty;

    /// <summary>
    /// Posting needs a linked operation id as well as a waiting or expected state, so a
    /// НеЗаведено item (no record yet) can be skipped but not posted.
    /// </summary>
    public bool МожноПровести => Срок is { ОперацияИд: not null } s
        && s.Состояние is Data.СостояниеСрока.Ждёт
            or Data.СостояниеСрока.Ожидается;

    /// <summary>
    /// Unlike posting, skipping has no operation id check and also accepts НеЗаведено.
    /// </summary>
    public bool МожноПропустить => Срок is { } s and ({ Состояние: Data.СостояниеСрока.Ждёт }
        or { Состояние: Data.СостояниеСрока.Ожидается }
        or { Состояние: Data.СостояниеСрока.НеЗаведено });

    /// <summary>
    /// Only a Пропущено item can be returned; a row without a Срок gives false for all three
    /// checks.
    /// </summary>
    public bool МожноВернуть => Срок is { Состояние: Data.СостояниеСрока.Пропущено };

    public bool ЕстьОстаток => Остаток.Length > 0;
    public bool ЕстьЧто => Что.Length > 0;
}

public sealed class ДеньСетки
{
    public string Число { get; init; } = string.Empty;
    public DateOnly Дата { get; init; }
    public bool Чужой { get; init; }
    public bool Сегодня { get; init; }
    public bool Выходной { get; init; }
    public bool ЕстьПриход => Приход.Length > 0;
    public bool ЕстьРасход => Расход.Length > 0;
    public bool ЕстьПлан { get; init; }
    public bool ПланПросрочен { get; init; }
    public string Приход { get; init; } = string.Empty;
    public string Расход { get; init; } = string.Empty;
    public string ПланПодсказка { get; init; } = string.Empty;
    public IReadOnlyList<СрокДня> Сроки { get; init; } = Array.Empty<СрокДня>();
    public bool ЕстьСрок => Сроки.Count > 0;
    public bool СрокПора => Сроки.Any(с => с.Пора);
    /// <summary>
    /// Shows the first item's name plus a count of the rest: three items with the first named
    /// "Аренда" give "Аренда +2", one gives just the name, none gives an empty string.
    /// </summary>
    public string СрокПодпись => Сроки.Count == 0 ? string.Empty
        : Сроки[0].Название + (Сроки.Count > 1 ? $" +{Сроки.Count - 1}" : string.Empty);
    /// <summary>
    /// Each item's hint goes on its own line, followed by the click hint; with no items the text
    /// starts with a newline.
    /// </summary>
    public string СрокПодсказка => string.Join("\n", Сроки.Select(с => с.Подсказка)) + "\nЩелчок — открыть";
    /// <summary>
    /// Only the first item decides the icon, so a Платёж listed second still gets the general icon.
    /// </summary>
    public Значок СрокЗначок => Сроки.Count > 0 && Сроки[0].Вид == Core.Сущности.ВидСрока.Платёж
        ? Значки.Сроки.Платёж : Значки.Рельса.Сроки;
}

public sealed record СрокДня(Guid Ид, string Название, Core.Сущности.ВидСрока Вид, bool Пора, bool Повтор)
{
    /// <summary>
    /// Пора wins over Повтор: a Платёж named "Свет" with Пора set gives "Оплатить «Свет» — пора",
    /// whatever Повтор is.
    /// </summary>
    public string Подсказка => (Вид == Core.Сущности.ВидСрока.Платёж ? "Оплатить «" + Название + "»" : Название)
        + (Пора ? " — пора" : Повтор ? " — следующий раз" : string.Empty);
}

public sealed record ПунктРасписания(Core.ВидРасписания Вид, string Название);
public sealed record ПунктПереноса(Core.ПереносСВыходного Перенос, string Название);
public sealed record ПунктГоризонта(Data.Горизонт? Горизонт, string Название);
public sealed record ПунктМесяца(int Номер, string Название);

public sealed class ДеньГалочкой : ObservableObject
{
    /// <summary>
    /// Called only after Включён actually changes value, not on construction.
    /// </summary>
    private Action изменилось;
    private bool _включён;

    /// <summary>
    /// Бит is stored as given; nothing here checks its range.
    /// </summary>
    public ДеньГалочкой(string название, int бит, Action изменилось)
    {
        this.изменилось = изменилось;
        Название = название;
        Бит = бит;
    }

    public string Название { get; }
    public int Бит { get; }

    public bool Включён
    {
        get => _включён;
        // SetProperty returns true only when the value differs, so assigning the current value
        // raises neither PropertyChanged nor the callback.
        set { if (SetProperty(ref _включён, value)) изменилось(); }
    }
}
