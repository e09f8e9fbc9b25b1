namespace CybeRio.Data.Счётчики;

/// <summary>
/// Результат разбора одной строки таблицы показаний: дата, значение или ошибка.
/// </summary>
/// <param name="Строка">Номер строки в таблице.</param>
/// <param name="Что">Какой счётчик измеряет строка.</param>
/// <param name="Дата">Дата показания, или null если не определена.</param>
/// <param name="Значение">Значение показания, или null если не определено.</param>
/// <param name="Замена">Признак замены счётчика.</param>
/// <param name="Примечание">Примечание к строке.</param>
/// <param name="Ошибка">Текст ошибки разбора, или null если разбор успешен.</param>
public sealed record СтрокаТаблицыПоказаний(
    int Строка,
    string Что,
    DateOnly? Дата,
    decimal? Значение,
    bool Замена,
    string Примечание,
    string? Ошибка)
{
    /// <summary>Показание по второму тарифу.</summary>
    public decimal? Т2 { get; init; }

    /// <summary>Показание по третьему тарифу.</summary>
    public decimal? Т3 { get; init; }
}
