using System;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Один год шкалы: подпись и границы дат; <see cref="Все"/> — отметка склейки всех лет.
/// </summary>
public sealed record ГодГлубины(string Подпись, DateOnly С, DateOnly По, bool Все)
{
    /// <summary>
    /// Lets controls that show the record without a template display its label.
    /// </summary>
    public override string ToString() => Подпись;
}
