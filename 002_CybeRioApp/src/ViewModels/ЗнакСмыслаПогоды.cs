using Avalonia.Media;

namespace CybeRio.App.ViewModels;

/// <summary>
/// As a record it compares by value, so two signs with the same fields count as equal.
/// </summary>
public sealed record ЗнакСмыслаПогоды(
    string Название, IBrush Кисть, string Слово, IBrush Рамка);

/// <summary>Клетка календаря погоды: месяц, его траты (как суммы строк) и цвет вида (как знак строки).</summary>
public sealed record ЗнакКлеткиПогоды(string Месяц, string Факт, IBrush Фон, IBrush Текст);
