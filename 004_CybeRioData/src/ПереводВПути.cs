namespace CybeRio.Data;

/// <summary>
/// Перевод в пути: операция, её дата и сумма, путь перевода, свой счёт (ид и название)
/// и единица суммы.
/// </summary>
public sealed record ПереводВПути(
    Guid ОперацияИд, DateOnly Дата, long Сумма,
    Guid ПутьИд, Guid СвойСчётИд, string СвойСчёт, Guid ЕдиницаИд);
