/*
 * Two Avalonia controls that draw proportional bars. ПолосаДолей fills a capsule-shaped
 * background, then lays segments from left to right with widths proportional to each weight's
 * share of the total weight. БрусСтупени draws one centred, rounded bar whose width follows a
 * fraction of the control width. In both controls, a segment or bar without a colour is hatched
 * through РомбСмыслов.Штрих with the hatch brush.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CybeRio.App.Views;

/// <summary>Горизонтальная полоса со скруглёнными краями, поделённая на доли пропорционально их весу.</summary>
public sealed class ПолосаДолей : Control
{
    /// <summary>Доли полосы: ширина каждой пропорциональна весу, без цвета доля рисуется штрихом.</summary>
    public static readonly StyledProperty<IReadOnlyList<ДоляПолосы>?> ДолиProperty =
        AvaloniaProperty.Register<ПолосаДолей, IReadOnlyList<ДоляПолосы>?>(nameof(Доли));

    public static readonly StyledProperty<IBrush?> КистьФонаProperty =
        AvaloniaProperty.Register<ПолосаДолей, IBrush?>(nameof(КистьФона));

    /// <summary>Кисть штриха для долей без цвета.</summary>
    public static readonly StyledProperty<IBrush?> КистьШтрихаProperty =
        AvaloniaProperty.Register<ПолосаДолей, IBrush?>(nameof(КистьШтриха));

    static ПолосаДолей()
    {
        // Registering these properties with AffectsRender makes any change to them redraw the
        // control.
        AffectsRender<ПолосаДолей>(ДолиProperty, КистьФонаProperty, КистьШтрихаProperty);
    }

    public IReadOnlyList<ДоляПолосы>? Доли
    {
        get => GetValue(ДолиProperty);
        set => SetValue(ДолиProperty, value);
    }

    public IBrush? КистьФона
    {
        get => GetValue(КистьФонаProperty);
        set => SetValue(КистьФонаProperty, value);
    }

    public IBrush? КистьШтриха
    {
        get => GetValue(КистьШтрихаProperty);
        set => SetValue(КистьШтрихаProperty, value);
    }

    public override void Render(DrawingContext холст)
    {
        Rect контур = new(Bounds.Size);
        // A corner radius of half the height makes both ends fully round.
        double капсула = контур.Height / 2;
        // The clip lasts until Render returns, so it also rounds the outer corners of the first
        // and last segments.
        using var восходящая = холст.PushGeometryClip(
            new RectangleGeometry(контур, капсула, капсула));
        холст.DrawRectangle(КистьФона, null, контур);

        var лепестки = Доли ?? Array.Empty<ДоляПолосы>();
        double всего = лепестки.Sum(д => д.Вес);
        // A null or empty list, or weights summing to zero or less, leaves only the background.
        if (всего <= 0)
            return;

        double х = 0;
        foreach (var д in лепестки)
        {
            // For example, a width of 200 with weights 1 and 3 gives segments of 50 and 150.
            double ширина = контур.Width * д.Вес / всего;
            // Segments with zero or negative weight are skipped and do not move х.
            if (ширина <= 0)
                continue;

            // Drawing one pixel narrower leaves a gap between segments, and Max keeps widths under
            // 1 from going negative. х still advances by the full width, so the gaps do not shift
            // later segments.
            var лепесток = new Rect(х, 0, Math.Max(0, ширина - 1), контур.Height);
            if (д.Цвет is { } цвет)
                холст.DrawRectangle(new SolidColorBrush(цвет), null, лепесток);
            else
                РомбСмыслов.Штрих(холст, лепесток, КистьШтриха);

            х += ширина;
        }
    }
}

/// <summary>Центрированный брус, ширина которого задаётся долей.</summary>
public sealed class БрусСтупени : Control
{
    /// <summary>Доля в 0..1: ширина бруса пропорциональна ей.</summary>
    public static readonly StyledProperty<double> ДоляProperty =
        AvaloniaProperty.Register<БрусСтупени, double>(nameof(Доля));

    public static readonly StyledProperty<Color?> ЦветProperty =
        AvaloniaProperty.Register<БрусСтупени, Color?>(nameof(Цвет));

    /// <summary>Кисть штриха для бруса без цвета.</summary>
    public static readonly StyledProperty<IBrush?> КистьШтрихаProperty =
        AvaloniaProperty.Register<БрусСтупени, IBrush?>(nameof(КистьШтриха));

    static БрусСтупени()
    {
        AffectsRender<БрусСтупени>(ДоляProperty, ЦветProperty, КистьШтрихаProperty);
    }

    public double Доля
    {
        get => GetValue(ДоляProperty);
        set => SetValue(ДоляProperty, value);
    }

    public Color? Цвет
    {
        get => GetValue(ЦветProperty);
        set => SetValue(ЦветProperty, value);
    }

    public IBrush? КистьШтриха
    {
        get => GetValue(КистьШтрихаProperty);
        set => SetValue(КистьШтрихаProperty, value);
    }

    public override void Render(DrawingContext холст)
    {
        const double минШирина = 2;
        // For example, a width of 100 and Доля 0.3 give a 30-wide bar starting at 35. Доля 0 or
        // below still gives a 2-pixel bar.
        double ширина = Math.Max(минШирина, Bounds.Width * Math.Clamp(Доля, 0, 1));
        var брус = new Rect((Bounds.Width - ширина) / 2, 0, ширина, Bounds.Height);
        if (Цвет is { } цвет)
            холст.DrawRectangle(new SolidColorBrush(цвет), null, брус, 3, 3);
        else
            РомбСмыслов.Штрих(холст, брус, КистьШтриха, 3);
    }
}
