namespace CybeRio.App.Views;

/// <summary>
/// Один пузырёк верхнего графика: название, сумма, подпись и подсказка.
/// Поле <see cref="Серый"/> помечает пузырёк, который рисуется серым.
/// </summary>
public sealed record Пузырёк(
    string Название,
    long Сумма,
    string Подпись,
    string Подсказка,
    bool Серый = false);
