using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Семья, сдавшая взнос в сбор кассы: сумма, дата и операция взноса.
/// </summary>
public sealed record СдалВСбор(
    Guid СемьяИд,
    string Семья,
    long Сумма,
    DateOnly Дата,
    Guid ОперацияИд);

/// <summary>Полное состояние сбора: кто сдал, кто нет, сколько собрано и сколько потрачено и на что.</summary>
public sealed record СостояниеСбора(
    СборКассы Сбор,
    int Семей,
    long Нужно,
    long Собрано,
    IReadOnlyList<СдалВСбор> Сдали,
    IReadOnlyList<СемьяКласса> НеСдали,
    long Потрачено,
    IReadOnlyList<СтатьяТратМашины> ПоСтатьям,
    IReadOnlyList<(DateOnly Дата, string Категория, long Сумма, Guid ОперацияИд)> Траты)
{
    /// <summary>
    /// Balance left in the fund: collected minus spent, in the same units as the sums. Goes
    /// negative when spending exceeds what families paid; e.g. 50000 collected, 62000 spent gives
    /// -12000.
    /// </summary>
    public long Осталось => Собрано - Потрачено;
}
