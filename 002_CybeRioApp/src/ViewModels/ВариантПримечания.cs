/*
 * Holds two strings as an immutable pair that compares by value.
 */
namespace CybeRio.App.ViewModels;

public sealed record ВариантПримечания(string Текст, string Как);
