/*
 * A positional record with value equality holding a Guid key, a Guid МашинаИд, a DateOnly date, a
 * long Км, an optional note and a DateTime Ревизия.
 */
namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    public sealed record ПробегП(Guid Ид,
                                 Guid МашинаИд,
                                 DateOnly Дата,
                                 long Км,
                                 string? Примечание,
                                 DateTime Ревизия);
}
