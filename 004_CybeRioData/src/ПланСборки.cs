namespace CybeRio.Data;

/// <summary>Что получится при попытке сохранить выбранные строки (число записей, сумма,
/// даты, и что может помешать).</summary>
public sealed record ПланСборки(
    Guid Основа,
    int Записей,
    int Строк,
    long Сумма,
    DateOnly Дата,
    string? Счёт,
    IReadOnlyList<string> Оговорки);
