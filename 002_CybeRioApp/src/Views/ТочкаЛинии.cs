namespace CybeRio.App.Views;

/// <summary>Точка линии графика (<see cref="Линия"/>): день и значение в целых единицах валюты.</summary>
public sealed record ТочкаЛинии(DateOnly Дата, decimal Значение);

/// <summary>
/// Группа столбиков (<see cref="Столбики"/>): подпись, сумма за выбранный отрезок, за прошлый
/// (null — второго столбика нет) и надставки по плану к каждому, всё в копейках.
/// </summary>
public sealed record Столбик(string Подпись, long Сейчас, long? Тогда, long План = 0, long ПланТогда = 0);
