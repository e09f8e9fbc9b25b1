/*
 * Immutable label and value pair, with an optional explanation and a minus flag.
 */
namespace CybeRio.App.ViewModels;

public sealed record ЦифраПрогноза(string Подпись, string Значение,
    string Пояснение = null, bool Минус = false);
