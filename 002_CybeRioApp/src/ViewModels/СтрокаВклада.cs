namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка таблицы открытых вкладов: окончание, сколько осталось, название,
/// банк, ставка и сумма строкой с символом валюты.
/// </summary>
public sealed record СтрокаВклада(
    Guid Ид,
    string Окончание,
    string Осталось,
    bool Прошёл,
    bool Скоро,
    string Название,
    string? Банк,
    string Ставка,
    string Сумма);
