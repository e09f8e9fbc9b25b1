using System;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Одна тема смысла: знак, название, кисти и итог.
/// </summary>
public sealed class ПлиткаСмысла : ObservableObject
{
    /// <summary>
    /// Required init members must be set in the object initializer, or the code will not compile.
    /// </summary>
    public required Guid Ид { get; init; }
    public required string Название { get; init; }
    public required Значок Значок { get; init; }
    public required IBrush Кисть { get; init; }
    public required IBrush ФонКруга { get; init; }

    /// <summary>
    /// The only mutable property on the tile, and the only one that notifies bindings. All others
    /// are set once at creation.
    /// </summary>
    public bool ЭтоКисть
    {
        get => _кисть;
        set => SetProperty(ref _кисть, value);
    }
    private bool _кисть;

    /// <summary>
    /// Текст итога плитки; пусто, если итога нет.
    /// </summary>
    public string Итог { get; init; } = string.Empty;
}
