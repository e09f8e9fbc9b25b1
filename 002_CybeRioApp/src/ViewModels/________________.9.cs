using Avalonia.Media;

namespace CybeRio.App.ViewModels;

/// <summary>
/// As a record it compares by value, so two signs with the same fields count as equal.
/// </summary>
public sealed record ЗнакСмыслаПогоды(
    string Название, IBrush Кисть, string Слово, IBrush Рамка);
