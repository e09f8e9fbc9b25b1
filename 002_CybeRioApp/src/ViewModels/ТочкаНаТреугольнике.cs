using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Точка на треугольнике режимов: ключ, точка и подпись.
/// </summary>
/// <param name="Ключ">Ключ режима.</param>
/// <param name="Точка">На какую точку треугольника ведёт строка.</param>
/// <param name="Подпись">Подпись у точки.</param>
public sealed record ТочкаНаТреугольнике(string Ключ, ТочкаРежима Точка, string Подпись,
    bool Путь, bool Крупно, bool Квадрат);

public sealed class СтрокаРежима : ObservableObject
{
    public required string Ключ { get; init; }
    public required string Название { get; init; }

    /// <summary>
    /// Defaults to empty, never null, when not set; Доля follows the same rule.
    /// </summary>
    public string Подпись { get; init; } = string.Empty;

    public string Доля { get; init; } = string.Empty;
    public required IBrush Цвет { get; init; }
    public required IBrush Фон { get; init; }

    /// <summary>На какую точку треугольника ведёт строка.</summary>
    public required ТочкаРежима Точка { get; init; }

    private bool _выбрана;
    /// <summary>
    /// Only the selection changes after creation, so only it raises change notification through
    /// SetProperty; every other property is init-only.
    /// </summary>
    public bool Выбрана { get => _выбрана; set => SetProperty(ref _выбрана, value); }
}
