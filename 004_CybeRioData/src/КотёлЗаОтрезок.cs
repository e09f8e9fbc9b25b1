using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Что перелили в котёл за отрезок: кто вложил, сколько ушло и на что,
/// сколько осталось. Модель — та же, что у «Машины» (вклад − расходы = остаток).
/// </summary>
public sealed record КотёлЗаОтрезок(
    string Котёл,
    IReadOnlyList<(string Кто, long Сумма)> Вложили,
    long Ушло,
    IReadOnlyList<СтатьяТратМашины> ПоСтатьям,
    long ВКотле);
