namespace CybeRio.Data;

/// <summary>
/// Вторая участвующая сторона проводки, когда одной недостаточно.
/// </summary>
/// <param name="СчётИд">Счёт, в который идёт вторая ветка</param>
/// <param name="Сумма">Сумма второй ветки</param>
public sealed record ВтораяОплата(Guid СчётИд, long Сумма);
