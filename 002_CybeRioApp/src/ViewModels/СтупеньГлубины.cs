using Avalonia.Media;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Ступень лестницы глубин: имя, ширина полоски, цвет, сумма и доля.
/// <see cref="Штрих"/> — у ступени нет цвета.
/// </summary>
public sealed record СтупеньГлубины(
    string Имя,
    double Ширина,
    Color? Цвет,
    string Сумма,
    string Доля)
{
    /// <summary>
    /// Computed from Цвет, so it cannot disagree with it: true exactly when there is no colour.
    /// </summary>
    public bool Штрих => Цвет is null;
}

/// <summary>
/// Одна доля полосы: вес и цвет.
/// </summary>
public sealed record ДоляПолосы(double Вес, Color? Цвет);
