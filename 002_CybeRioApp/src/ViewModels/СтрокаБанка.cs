namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка «Где живут счета» — один банк с его суммой, счетами и полосой доли.
/// </summary>
public sealed record СтрокаБанка(
    string Банк,
    string Сумма,
    string Счета,
    double Доля,
    string Порог,
    bool Сверх,
    bool Близко,
    IReadOnlyList<Guid> СчетаИд);
