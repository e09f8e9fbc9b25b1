/*
 * Immutable record for one dated change; every positional value except the date has a default, so
 * callers pass only the values that change.
 */
namespace CybeRio.Data;

/// <summary>
/// Изменение условий кредита/счёта одной строкой.
/// </summary>
public sealed record ИзменениеКредита(
    DateOnly Дата,
    long Досрочно = 0,
    decimal? НоваяСтавка = null,
    bool КорочеСрок = false,
    Guid? СоСчёта = null,
    bool ТолькоПересчитать = false,
    long? ДолгПоБанку = null,
    long? ПлатёжПоБанку = null,
    bool РаньшеСрока = false,
    long? ПроцентыПоБанку = null)
{
    /// <summary>
    /// Init-only and outside the positional constructor, so it is set through an object
    /// initializer, defaults to false, and still counts in record equality and with-copies.
    /// </summary>
    public bool ЗапомнитьРаньшеСрока { get; init; }
}
