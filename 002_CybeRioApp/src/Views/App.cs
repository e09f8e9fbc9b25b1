/*
 * Defines an immutable request record whose three inputs all default to null.
 */
namespace CybeRio.App.Views;

/// <summary>
/// Record equality compares all three members, including both strings of the pair.
/// </summary>
public sealed record ЗаданиеШифра(
    string? Зашифровать = null,
    string? Расшифровать = null,
    (string СтарыйПароль, string НовыйПароль)? СменитьПароль = null);
