namespace CybeRio.Data;

/// <summary>
/// Возражение по одному полю: <paramref name="Поле"/> — имя поля, <paramref name="Текст"/> —
/// пояснение для пользователя.
/// </summary>
public sealed record Возражение(string Поле, string Текст);
