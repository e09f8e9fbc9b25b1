namespace CybeRio.Data;

/// <summary>Результат проверки возможности удаления статьи.</summary>
/// <param name="Отказ">Причина отказа в удалении или <c>null</c>.</param>
/// <param name="АрхивныеВнутри">Архивные записи, связанные со статьёй.</param>
/// <param name="САрхивнымиМожно">Можно ли удалить статью при наличии архивных записей.</param>
public sealed record ПроверкаУдаленияСтатьи(
    string? Отказ,
    IReadOnlyList<string> АрхивныеВнутри,
    bool САрхивнымиМожно);
