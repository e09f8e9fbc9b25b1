using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>Вклады одного банка: общая сумма, счета вкладов и признак приблизительной суммы.</summary>
public sealed record БанкВкладов(
    string Банк,
    long Сумма,
    IReadOnlyList<СчётВклада> Счета,
    bool Приблизительно,
    IReadOnlyList<string> БезКурса);
