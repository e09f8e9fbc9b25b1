namespace CybeRio.Data;

/// <summary>
/// Итог оплат: всего и за занятия.
/// </summary>
public sealed record РасчётЗанятия(long Оплачено, int Был, int Пропустил,
    long Оплачено12, int Был12, int? Вперёд, long Долг, bool? МесяцОплачен)
{
    /// <summary>
    /// Цена посещения — <see cref="Оплачено12"/> / <see cref="Был12"/> с округлением;
    /// <c>null</c>, если нет посещений или оплат.
    /// </summary>
    public long? ЦенаПосещения => Был12 > 0 && Оплачено12 > 0
        ? (long)Math.Round((decimal)Оплачено12 / Был12, MidpointRounding.AwayFromZero)
        : null;
}
