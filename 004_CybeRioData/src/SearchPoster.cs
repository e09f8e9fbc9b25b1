/*
 * Holds one search snapshot as an immutable record of dates, amounts, flags, rows, marked ids and
 * hints.
 */
namespace CybeRio.Data;

/// <summary>
/// Generated record equality compares Строки, Отмечено and Подсказки through their own Equals,
/// which for ordinary collections compares references rather than contents.
/// </summary>
public sealed record КартинаПоиска(
    DateOnly Начало,
    DateOnly День,
    long ОстатокНаНачало,
    bool НачалоИзБанка,
    bool ПрошлаяНарушена,
    long ПоЗаписям,
    IReadOnlyList<СтрокаПоиска> Строки,
    IReadOnlySet<Guid> Отмечено,
    DateOnly? Давняя,
    IReadOnlyList<string> Подсказки);
