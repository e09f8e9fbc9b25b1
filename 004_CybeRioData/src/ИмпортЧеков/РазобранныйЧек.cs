namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Результат разбора чека: позиции, сверки и замечания.
/// </summary>
public sealed record РазобранныйЧек(ВидЧека Вид, string Продавец, string ИннПродавца,
    DateOnly? Дата, string Время, long Итог,
    IReadOnlyList<ПозицияЧека> Позиции,
    IReadOnlyList<string> Сверки, IReadOnlyList<string> Замечания) {
    /// <summary>Сумма чека наличными. 0 — не указана.</summary>
    public long Наличными { get; init; }

    /// <summary>Безналичными — картой, переводом.</summary>
    public long Безналичными { get; init; }

    /// <summary>Предоплатой или кредитом.</summary>
    public long Предоплатой { get; init; }

    /// <summary>Списано бонусами.</summary>
    public long Бонусами { get; init; }

    /// <summary>Оплачено деньгами: итог без бонусов, не меньше нуля.</summary>
    public long Деньгами => Math.Max(0, Итог - Бонусами);

    /// <summary>Итог без долга. Null — не определён.</summary>
    public long? ИтогБезДолга { get; init; }

    /// <summary>Номер фискального накопителя.</summary>
    public string Фн { get; init; } = string.Empty;

    /// <summary>Фискальный документ.</summary>
    public string Фд { get; init; } = string.Empty;

    /// <summary>Фискальный признак.</summary>
    public string Фп { get; init; } = string.Empty;

    /// <summary>Место расчётов.</summary>
    public string МестоРасчётов { get; init; } = string.Empty;

    /// <summary>Адрес расчётов.</summary>
    public string АдресРасчётов { get; init; } = string.Empty;

    /// <summary>Чек по услугам.</summary>
    public bool Услуги { get; init; }

    /// <summary>Файл, из которого разобран чек. Пусто — чек разобран не из файла.</summary>
    public string Файл { get; init; } = string.Empty;

    /// <summary>
    /// Бумага, которую разбираем: чек или счёт.
    /// </summary>
    public ВидДокумента Документ { get; init; } = ВидДокумента.Чек;

    /// <summary>Счёт, который нужно оплатить, а не чек продажи.</summary>
    public bool СчётКОплате => Документ == ВидДокумента.СчётКОплате;

    /// <summary>Примечание.</summary>
    public string Примечание { get; init; } = string.Empty;

    /// <summary>
    /// Свой ключ чека. Пусто — годится отпечаток из фискальных цифр.
    /// </summary>
    public string? СвойОтпечаток { get; init; }

    /// <summary>Показания счётчиков, если чек — квитанция услуг по показаниям.</summary>
    public Счётчики.ПоказанияИзПисьма? Показания { get; init; }

    /// <summary>Позиции бесплатной раздачи.</summary>
    public IReadOnlyList<ПозицияЧека> Бесплатные { get; init; } = [];

    /// <summary>
    /// Отпечаток чека: свой ключ, если он задан, иначе рассчитанный по <see cref="ОтпечатокИз"/>.
    /// </summary>
    public string Отпечаток => СвойОтпечаток is { Length: > 0 } свой
        ? свой
        : ОтпечатокИз(Фн, Фд, Фп, Дата, Время, Итог, ИннПродавца);

    /// <summary>
    /// Отпечаток по ФН, ФД и ФП; если хоть одного нет — по дате, времени, итогу и ИНН.
    /// </summary>
    public static string ОтпечатокИз(string фн, string фд, string фп, DateOnly? дата, string время, long итог, string инн)
        => фн.Length <= 0 || фд.Length <= 0 || фп.Length <= 0
            ? $"чек:{дата:yyyy-MM-dd}|{время}|{итог}|{инн}"
            : $"чек:{фн}|{фд}|{фп}";

    /// <summary>Отпечаток, с которым чек был разобран прежде. Пусто — неизвестен.</summary>
    public string ОтпечатокРазбораПрежде { get; init; } = string.Empty;

    /// <summary>
    /// Прежний отпечаток, если он отличается от нынешнего; иначе null.
    /// </summary>
    public string? ПрежнийОтпечаток => СвойОтпечаток is { Length: > 0 }
        || ОтпечатокРазбораПрежде.Length <= 0
        || ОтпечатокРазбораПрежде == Отпечаток
            ? null
            : ОтпечатокРазбораПрежде;

    /// <summary>Возврат: полный или частичный.</summary>
    public bool ЭтоВозврат => Вид is ВидЧека.ВозвратПрихода or ВидЧека.ВозвратРасхода;
}
