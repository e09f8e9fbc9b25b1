namespace CybeRio.Data;

/// <summary>
/// Устойчивое место потока: статья расхода или дохода, смысл целиком или
/// его куча.
/// </summary>
public sealed record ЕдиницаПогоды(
    Guid Ид, string Название, string ПутьИмён, Guid? Смысл, bool Куча);
