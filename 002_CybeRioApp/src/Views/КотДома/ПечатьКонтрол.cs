/*
 * Draws a round victory stamp in the palette's "stamp" colour, with an outer circle, a centred
 * word, an optional date below it and an optional ring of text around the edge. The palette is
 * supplied as a function and called on every render, so a palette change takes effect on the next
 * redraw. The constructor fixes a square size and a tilt through a transform group. `Ударить`
 * hides the control and, after a delay, plays a "strike" that shrinks it from 1.8× onto its place
 * with a slight undershoot.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace CybeRio.App.Views.КотДома;

/// <summary>
/// Круглая печать победы цветом «stamp»: слово в середине, под ним дата, по кругу — кольцо
/// (здание, этаж, комната). Ставится поверх поля или двери на плане; указатель не ловит.
/// </summary>
public sealed class ПечатьКонтрол : Control
{
    /// <summary>
    /// A function rather than a fixed `Палитра`, so `Render` always picks up the current colours.
    /// </summary>
    private readonly Func<Палитра> _палитра;
    private readonly string _слово;
    private readonly string? _дата, _кольцо;
    private readonly ScaleTransform _масштаб = new();

    public ПечатьКонтрол(Func<Палитра> палитра, double размер, string слово,
        string? дата = null, string? кольцо = null, double наклон = 0)
    {
        _палитра = палитра;
        _слово = слово;
        _дата = дата;
        _кольцо = кольцо;
        Width = Height = размер;
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;
        IsHitTestVisible = false;
        // Scale comes first and the rotation second in the group. The strike animation changes
        // only `_масштаб`, so the tilt passed in stays constant throughout.
        RenderTransform = new TransformGroup { Children = { _масштаб, new RotateTransform(наклон) } };
    }

    /// <summary>Удар печати: через <paramref name="задержка"/> мс опускается с большого размера на место.</summary>
    public void Ударить(int задержка = 0)
    {
        // The control is hidden at once and becomes visible only when the timer fires, so it does
        // not show at full size before the strike.
        Opacity = 0;
        // `Math.Max(1, задержка)` keeps the interval positive. A delay of 0 or less still runs the
        // strike on the dispatcher after 1 ms rather than inline.
        DispatcherTimer.RunOnce(() =>
        {
            Opacity = 1;
            // There is no `FillMode` here because the last keyframe (scale 1, opacity 1) equals
            // the resting state, so nothing jumps when the animation ends.
            var удар = new Animation { Duration = TimeSpan.FromMilliseconds(380), Easing = new CubicEaseOut() };
            // The stamp starts at 1.8×, reaches 0.94× fully opaque at 60% of the 380 ms, then
            // settles back to 1.0×.
            удар.Children.Add(ПредметКонтрол.Кадр(0, (ScaleTransform.ScaleXProperty, 1.8), (ScaleTransform.ScaleYProperty, 1.8), (OpacityProperty, 0.0)));
            удар.Children.Add(ПредметКонтрол.Кадр(0.6, (ScaleTransform.ScaleXProperty, 0.94), (ScaleTransform.ScaleYProperty, 0.94), (OpacityProperty, 1.0)));
            удар.Children.Add(ПредметКонтрол.Кадр(1, (ScaleTransform.ScaleXProperty, 1.0), (ScaleTransform.ScaleYProperty, 1.0), (OpacityProperty, 1.0)));
            ПредметКонтрол.Запустить(удар, this);
        }, TimeSpan.FromMilliseconds(Math.Max(1, задержка)));
    }

    /// <summary>
    /// All geometry is relative to the control width. With side 200, the radius is 100, the outer
    /// circle has radius 96 and a 7-unit pen, and the text ring is bounded by an inner circle of
    /// radius 68.
    /// </summary>
    public override void Render(DrawingContext dc)
    {
        var сторона = Bounds.Width;
        var р = сторона / 2;
        var центр = new Point(р, р);
        var штамп = _палитра().Кисть("stamp");
        // The whole stamp is drawn at 0.88 opacity until the scope ends at the end of `Render`.
        using var _ = dc.PushOpacity(0.88);
        dc.DrawEllipse(null, new Pen(штамп, Math.Max(1.2, сторона * 0.035)), центр, р * 0.96, р * 0.96);
        // With no ring text, the word is sized against the outer circle (0.96 r). With ring text,
        // it is sized against the inner circle (0.68 r).
        var внутри = р * 0.96;
        if (_кольцо is { Length: > 0 } кольцо)
        {
            // Кольцо идёт по кругу целиком: буква за буквой, каждая повёрнута к центру.
            внутри = р * 0.68;
            dc.DrawEllipse(null, new Pen(штамп, Math.Max(1, сторона * 0.014)), центр, внутри, внутри);
            // Letters are spread evenly over the full circle. A 12-letter ring steps 30° per
            // letter. Each letter is drawn upright at the top (y = 0.12 r) and rotated about the
            // centre by its step.
            var шаг = 2 * Math.PI / кольцо.Length;
            for (var i = 0; i < кольцо.Length; i++)
            {
                var буква = Облик.Текст(кольцо[i].ToString(), сторона * 0.075, штамп, FontWeight.Bold);
                using (dc.PushTransform(Matrix.CreateRotation(i * шаг, центр)))
                    dc.DrawText(буква, new Point(р - буква.Width / 2, р * 0.12));
            }
        }
        // Слово — по ширине внутреннего круга, не крупнее трети печати.
        var слово = Облик.Текст(_слово, сторона * 0.2, штамп, FontWeight.Bold);
        // If the word is wider than 1.7 × the inner radius, it is rebuilt with its font size
        // scaled by that ratio. With inner radius 68, a 160-wide word at font 40 becomes font 40 ×
        // 115.6 / 160 ≈ 28.9.
        if (слово.Width > внутри * 1.7)
            слово = Облик.Текст(_слово, сторона * 0.2 * внутри * 1.7 / слово.Width, штамп, FontWeight.Bold);
        var дата = _дата is null ? null : Облик.Текст(_дата, сторона * 0.075, штамп);
        // The word and the optional date form one block that is centred vertically as a whole. The
        // date goes directly under the word.
        var высота = слово.Height + (дата?.Height ?? 0);
        dc.DrawText(слово, new Point(р - слово.Width / 2, р - высота / 2));
        if (дата is not null)
            dc.DrawText(дата, new Point(р - дата.Width / 2, р - высота / 2 + слово.Height));
    }
}
