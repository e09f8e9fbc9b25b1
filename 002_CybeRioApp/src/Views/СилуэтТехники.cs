using Avalonia;
using Avalonia.Controls;

namespace CybeRio.App.Views;

/// <summary>
/// Силуэт машины по виду техники и цвету кузова, пока у неё нет фото.
/// Рисунка силуэтов нет: место под картинку остаётся пустым.
/// </summary>
public sealed class СилуэтТехники : Control
{
    /// <summary>Код вида техники, например «седан».</summary>
    public static readonly StyledProperty<string?> ВидProperty =
        AvaloniaProperty.Register<СилуэтТехники, string?>(nameof(Вид));

    /// <summary>Цвет кузова строкой <c>#RRGGBB</c>.</summary>
    public static readonly StyledProperty<string?> ЦветProperty =
        AvaloniaProperty.Register<СилуэтТехники, string?>(nameof(Цвет));

    public string? Вид
    {
        get => GetValue(ВидProperty);
        set => SetValue(ВидProperty, value);
    }

    public string? Цвет
    {
        get => GetValue(ЦветProperty);
        set => SetValue(ЦветProperty, value);
    }
}
