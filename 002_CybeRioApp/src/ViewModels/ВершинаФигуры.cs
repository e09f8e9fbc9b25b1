using System.Collections.Generic;
using Avalonia.Media;
using Фигура3d = CybeRio.Data.ФигураСмыслов;
using Точка3d = CybeRio.Data.ТочкаФигуры;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Вершина фигуры: имя, доля, цвет и значок.
/// </summary>
public sealed record ВершинаФигуры(string Имя, string Доля, Color Цвет, Значок Значок);

/// <summary>
/// Подготовка <see cref="Фигура3d"/> к вырисовке: вершины, след и цвет точки.
/// </summary>
public sealed record КартинаФигуры(
    Фигура3d Фигура,
    IReadOnlyList<ВершинаФигуры> Вершины,
    IReadOnlyList<Точка3d> След,
    Color ЦветТочки)
{
    /// <summary>
    /// Подписи точек следа.
    /// </summary>
    public IReadOnlyList<string> ПодписиСледа { get; init; }

    /// <summary>
    /// Точка фокуса; <c>null</c> — фокуса нет.
    /// </summary>
    public Точка3d? Фокус { get; init; }

    /// <summary>
    /// Заявленная точка; <c>null</c> — не заявлена.
    /// </summary>
    public Точка3d? Заявлено { get; init; }

    /// <summary>
    /// Заявленный след; <c>null</c> — точка не заявлена.
    /// </summary>
    public IReadOnlyList<Точка3d?> ЗаявленоСледа { get; init; }
}
