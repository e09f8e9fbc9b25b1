/*
 * Declares ПосещениеП, a positional record that ties one Дата and Был flag to ЗанятиеИд.
 */
namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    public sealed record ПосещениеП(
        Guid Ид,
        Guid ЗанятиеИд,
        DateOnly Дата,
        bool Был,
        string? Примечание,
        DateTime Ревизия);
}
