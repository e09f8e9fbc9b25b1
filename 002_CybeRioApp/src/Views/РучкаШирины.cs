/*
 * A thin transparent strip that resizes another control by dragging. Pressing records the pointer
 * position and the target's current width. Moving sets the target's Width from the horizontal
 * offset, and releasing ends the drag.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>
/// Узкая полоса у края боковой панели: тянешь мышью — меняется ширина панели-цели
/// в пределах от наименьшей до наибольшей.
/// </summary>
public sealed class РучкаШирины : Border
{
    /// <summary>Панель, ширину которой меняет ручка.</summary>
    public static readonly StyledProperty<Control?> ЦельProperty =
        AvaloniaProperty.Register<РучкаШирины, Control?>(nameof(Цель));

    private Point? _начало;
    private double _ширинаВНачале;

    public РучкаШирины()
    {
        Width = 5;
        Background = Brushes.Transparent;
        Cursor = new Cursor(StandardCursorType.SizeWestEast);
    }

    public Control? Цель
    {
        get => GetValue(ЦельProperty);
        set => SetValue(ЦельProperty, value);
    }

    /// <summary>Ручка у левого края панели: движение влево расширяет панель.</summary>
    public bool Слева { get; set; }

    public double Наименьшая { get; set; }

    public double Наибольшая { get; set; } = double.PositiveInfinity;

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (Цель is null) return;
        // Positions are taken relative to the top-level, not to the strip, because the strip
        // itself moves as the panel resizes.
        _начало = e.GetPosition(null);
        _ширинаВНачале = Цель.Bounds.Width;
        e.Pointer.Capture(this);
        e.Handled = true;
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_начало is not { } начало || Цель is null) return;
        var сдвиг = e.GetPosition(null).X - начало.X;
        // With a start width of 300 and the pointer 40 to the left, the width becomes 340 when
        // Слева is true and 260 otherwise, then it is clamped. Наименьшая must not exceed
        // Наибольшая, because Math.Clamp throws in that case.
        Цель.Width = Math.Clamp(_ширинаВНачале + (Слева ? -сдвиг : сдвиг), Наименьшая, Наибольшая);
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        _начало = null;
        e.Pointer.Capture(null);
    }
}
