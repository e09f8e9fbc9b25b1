namespace CybeRio.App.Views;

/// <summary>
/// Файл, выбранный для импорта: его имя, путь на устройстве, если он есть, и способ
/// открыть его потоком.
/// </summary>
/// <param name="ЛокальныйПуть">Путь на самом устройстве или null — если источник не файл.</param>
public sealed record ВыбранныйФайл(
    string Имя,
    string? ЛокальныйПуть,
    Func<Task<Stream>> Открыть);
