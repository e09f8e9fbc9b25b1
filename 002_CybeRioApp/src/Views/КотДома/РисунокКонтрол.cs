using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CybeRio.Головоломка;
using System;

namespace CybeRio.App.Views.КотДома;

// Рисунок темы по имени. Контрол не перехватывает курсор и щелчки —
// только иллюстрация.
public sealed class РисунокКонтрол : Control
{
    private readonly Тема _тема;
    private readonly Func<Палитра> _палитра;
    private readonly string _имя;

    public РисунокКонтрол(Тема тема, Func<Палитра> палитра, string имя, double сторона)
    {
        _тема = тема;
        _палитра = палитра;
        _имя = имя;
        Width = Height = сторона;
        IsHitTestVisible = false;
    }

    public override void Render(DrawingContext dc)
    {
        // An unknown name draws nothing.
        if (!_тема.Рисунки.TryGetValue(_имя, out var рисунок))
            return;
        // Слои кладутся в квадрат стороны контрола
        using var квадрат = dc.PushTransform(Рисовальщик.ВКвадрат(0, 0, Bounds.Width));
        // The palette is read at each render, so a redraw picks up the current colours.
        Рисовальщик.Слои(dc, рисунок.Слои, _палитра(), null);
    }
}
