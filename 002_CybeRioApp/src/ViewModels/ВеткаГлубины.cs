using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Ветка плашек: корень и его статьи.
/// </summary>
public sealed record ВеткаГлубины(ПлашкаГлубины Корень, IReadOnlyList<ПлашкаГлубины> Статьи);

/// <summary>
/// Пачка плашек: голова и товары, раскрываемые по щелчку.
/// </summary>
public sealed class КучаГлубины : ObservableObject
{
    public required ПлашкаГлубины Голова { get; init; }

    public IReadOnlyList<ПлашкаГлубины> Товары { get; init; } = [];

    public string Пояснение { get; init; } = string.Empty;

    public bool ЕстьТовары => Товары.Count > 0;

    /// <summary>
    /// Always the opposite of ЕстьТовары. Товары is fixed after init, so neither flag ever changes
    /// or raises change notifications.
    /// </summary>
    public bool ВРеестр => !ЕстьТовары;

    /// <summary>
    /// Открыть кучу или скрыть — только визуально, данные не трогает.
    /// </summary>
    private bool _раскрыта;
    /// <summary>
    /// SetProperty raises PropertyChanged only when the value actually differs.
    /// </summary>
    public bool Раскрыта { get => _раскрыта; set => SetProperty(ref _раскрыта, value); }
}
