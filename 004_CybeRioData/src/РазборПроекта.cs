namespace CybeRio.Data;

/// <summary>
/// Разбор проекта: во что он обошёлся, по месяцам, долям и крупным записям.
/// </summary>
/// <param name="ПроектИд">Идентификатор проекта.</param>
/// <param name="Название">Название.</param>
/// <param name="Открыт">Ещё ведётся.</param>
/// <param name="С">Дата первой траты, либо <c>null</c> если записей нет.</param>
/// <param name="По">Дата последней траты.</param>
/// <param name="Записей">Записей в проекте.</param>
/// <param name="Потрачено">Расход.</param>
/// <param name="Принесло">Доход.</param>
/// <param name="ПоМесяцам">Доходы и расходы по месяцам.</param>
/// <param name="НаЧто">Расход по категориям.</param>
/// <param name="ОткудаПришло">То же по доходу.</param>
/// <param name="Места">По меткам группы «Места».</param>
/// <param name="Участники">По меткам группы «Участники».</param>
/// <param name="Теги">По меткам без группы.</param>
/// <param name="Крупнейшие">Самые крупные записи.</param>
/// <param name="БезКурса">Записей без рублёвой суммы.</param>
/// <param name="Вложенных">Вложенных подпроектов.</param>
/// <param name="ДалиВДолг">Сколько дали в долг.</param>
/// <param name="Вернули">Сколько вернули.</param>
/// <param name="Долговых">Записей о долге.</param>
public sealed record РазборПроекта(
    Guid ПроектИд, string Название, bool Открыт,
    DateOnly? С, DateOnly? По,
    int Записей, long Потрачено, long Принесло,
    IReadOnlyList<МесяцПроекта> ПоМесяцам,
    IReadOnlyList<ДоляРазбора> НаЧто,
    IReadOnlyList<ДоляРазбора> ОткудаПришло,
    IReadOnlyList<ДоляРазбора> Места,
    IReadOnlyList<ДоляРазбора> Участники,
    IReadOnlyList<ДоляРазбора> Теги,
    IReadOnlyList<КрупнаяЗапись> Крупнейшие,
    int БезКурса, int Вложенных,
    long ДалиВДолг = 0, long Вернули = 0, int Долговых = 0)
{
    /// <summary>Чем проект кончился, в копейках; со знаком.</summary>
    public long Итог => Принесло - Потрачено - ДалиВДолг + Вернули;

    /// <summary>Дали взаймы и до сих пор не вернули.</summary>
    public long НеВернули => Math.Max(0, ДалиВДолг - Вернули);

    /// <summary>Вернули больше чем дали.</summary>
    public long ВернулиСверх => Math.Max(0, Вернули - ДалиВДолг);

    /// <summary>Дата начала проекта.</summary>
    public DateOnly? ДатаНачала { get; init; }

    /// <summary>Дата, к которой проект должен быть готов.</summary>
    public DateOnly? ДатаОкончания { get; init; }

    /// <summary>Сколько готов платить.</summary>
    public long? Смета { get; init; }

    /// <summary>Когда закончился; <c>null</c> если не указано.</summary>
    public DateOnly? ДатаЗакрытия { get; init; }

    /// <summary>Что осталось заплатить.</summary>
    public long ВпередиРасход { get; init; }

    /// <summary>То же по доходу.</summary>
    public long ВпередиДоход { get; init; }

    /// <summary>Плановых записей.</summary>
    public int Плановых { get; init; }

    /// <summary>Из них в чужой валюте.</summary>
    public int ПлановыхБезКурса { get; init; }

    /// <summary>Вехи проекта.</summary>
    public IReadOnlyList<ВехаПроекта> Вехи { get; init; } =
        Array.Empty<ВехаПроекта>();

    /// <summary>Плановые доходы и расходы по месяцам.</summary>
    public IReadOnlyList<МесяцПроекта> ПланПоМесяцам { get; init; } = Array.Empty<МесяцПроекта>();

    /// <summary>Потрачено вместе с тем, что осталось заплатить.</summary>
    public long ПрогнозРасход => Потрачено + ВпередиРасход;

    /// <summary>План на будущее заведён: хоть что-то, помимо чистых фактов.</summary>
    public bool ЕстьПлан =>
        ДатаНачала != null || ДатаОкончания != null || Смета != null ||
        Плановых > 0;
}
