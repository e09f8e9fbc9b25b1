/*
 * Immutable record holding a Срок with its Машина, remaining days and km, tone and display text.
 */
namespace CybeRio.Data;

using CybeRio.Core.Сущности;

public sealed record ПоложениеСрока(
    Срок Срок,
    string Машина,
    int? ДнейОсталось,
    long? КмОсталось,
    ТонСрока Тон,
    string Когда,
    DateOnly? ПримерноК = null)
{
    public int? ДнейДоСрока { get; init; }

    /// <summary>
    /// Sort key: Пора maps to 0, Скоро to 1, Спокойно to 2 and any other tone to 3, so ascending
    /// order lists Пора first.
    /// </summary>
    public int Очередь => Тон switch
    {
        ТонСрока.Пора => 0,
        ТонСрока.Скоро => 1,
        ТонСрока.Спокойно => 2,
        _ => 3,
    };
}
