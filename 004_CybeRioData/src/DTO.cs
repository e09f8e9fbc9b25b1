/*
 * Immutable records hold per-item amounts and derive totals from the item sums plus Неразнесено.
 */
namespace CybeRio.Data;

using CybeRio.Core;

public sealed record ДоляСмысла(Guid Ид, string Название, string Цвет, string Значок, long Сумма);

public sealed record ДолиСмыслов(
    IReadOnlyList<ДоляСмысла> Смыслы,
    long Неразнесено,
    long Кучи,
    long ИзЗапасов,
    int ВДругихВалютах)
{
    public long Разнесено => Смыслы.Sum(с => с.Сумма);
    /// <summary>
    /// Кучи, ИзЗапасов and ВДругихВалютах are not added here.
    /// </summary>
    public long Всего => Разнесено + Неразнесено;
}
