/*
 * Draws two short-lived effects on top of a cell grid when an item's properties change.
 * `Гало.Создать` builds a ring at cell (x, y) that grows and fades in the "pass" or "deny" palette
 * colour. `Ярлычок` is a pill-shaped label in the same colours that floats up and fades when
 * `Всплыть` is called. Both size themselves from `поле.Клетка` and read colours from
 * `поле.Палитра`. Both ignore the pointer and sit above other content by `ZIndex`. Each builds an
 * Avalonia `Animation` whose keyframes come from `ПредметКонтрол.Кадр` and starts it with
 * `ПредметКонтрол.Запустить`.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views.КотДома;

/// <summary>Гало — расходящийся круг у предмета, чьи свойства изменились: «pass», если что-то прибавилось, иначе «deny».</summary>
public static class Гало
{
    /// <summary>
    /// Returns the ring already animating; the caller still has to place it in a panel, since only
    /// the margin positions it.
    /// </summary>
    public static Control Создать(ПолеКонтрол поле, int x, int y, bool прибавилось)
    {
        // The cell size drives the ring's size, its top-left offset and its stroke width. With a
        // 40-unit cell at x = 2, y = 3, the margin is (80, 120) and the stroke is max(1.5, 2.4) =
        // 2.4.
        var к = поле.Клетка;
        // A new `ScaleTransform` is needed as the render transform because the keyframes animate
        // `ScaleX` and `ScaleY`, and those properties resolve against this transform.
        var круг = new Ellipse
        {
            Width = к, Height = к, Margin = new Thickness(x * к, y * к, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top,
            Stroke = поле.Палитра.Кисть(прибавилось ? "pass" : "deny"), StrokeThickness = Math.Max(1.5, к * 0.06),
            IsHitTestVisible = false, ZIndex = 7, RenderTransform = new ScaleTransform(),
        };
        // `FillMode.Forward` keeps the last frame after 850 ms, so the ring stays at scale 1.6 and
        // opacity 0 instead of snapping back to a visible state.
        var анимация = new Animation { Duration = TimeSpan.FromMilliseconds(850), Easing = new CubicEaseOut(), FillMode = FillMode.Forward };
        // At the start the ring is at 0.6 of a cell and nearly opaque. By the end it spreads to
        // 1.6 cells and is fully transparent, and the cubic ease-out makes most of that growth
        // happen early.
        анимация.Children.Add(ПредметКонтрол.Кадр(0, (ScaleTransform.ScaleXProperty, 0.6), (ScaleTransform.ScaleYProperty, 0.6), (Visual.OpacityProperty, 0.9)));
        анимация.Children.Add(ПредметКонтрол.Кадр(1, (ScaleTransform.ScaleXProperty, 1.6), (ScaleTransform.ScaleYProperty, 1.6), (Visual.OpacityProperty, 0.0)));
        ПредметКонтрол.Запустить(анимация, круг);
        return круг;
    }
}

/// <summary>Ярлычок над предметом: слово свойства, которое появилось, или зачёркнутое — которое пропало.</summary>
public sealed class Ярлычок : Control
{
    /// <summary>
    /// The field supplies both the cell size, used for layout and the rise distance, and the
    /// palette, read on every render so colours follow the current palette.
    /// </summary>
    private readonly ПолеКонтрол _поле;
    private readonly string _текст;
    /// <summary>
    /// When true, the label shows a property that disappeared: it is drawn in "deny" with a
    /// strike-through line. When false, it is drawn in "pass".
    /// </summary>
    private readonly bool _убирает;
    /// <summary>
    /// Shared with the rise animation, which moves its `Y`; the constructor installs it as the
    /// render transform.
    /// </summary>
    private readonly TranslateTransform _сдвиг = new();

    public Ярлычок(ПолеКонтрол поле, string текст, bool убирает)
    {
        _поле = поле;
        _текст = текст;
        _убирает = убирает;
        // The text is measured here only to fix the control's size, so the black brush is
        // irrelevant. The font size is a fifth of a cell, and the padding adds another fifth of a
        // cell to the width and 0.04 cell to the height.
        var надпись = Облик.Текст(текст, поле.Клетка * 0.2, Brushes.Black, FontWeight.SemiBold);
        Width = надпись.Width + поле.Клетка * 0.2;
        Height = надпись.Height + поле.Клетка * 0.04;
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;
        IsHitTestVisible = false;
        ZIndex = 8;
        RenderTransform = _сдвиг;
    }

    /// <summary>Всплыть на треть клетки и растаять к концу.</summary>
    public void Всплыть()
    {
        // Three keyframes: the label stays fully opaque while it rises a quarter cell over the
        // first 60%, then climbs to 0.35 cell while fading to zero. `FillMode.Forward` keeps it
        // invisible afterwards.
        var подъём = new Animation { Duration = TimeSpan.FromMilliseconds(1400), Easing = new CubicEaseOut(), FillMode = FillMode.Forward };
        подъём.Children.Add(ПредметКонтрол.Кадр(0, (TranslateTransform.YProperty, 0.0), (OpacityProperty, 1.0)));
        подъём.Children.Add(ПредметКонтрол.Кадр(0.6, (TranslateTransform.YProperty, -_поле.Клетка * 0.25), (OpacityProperty, 1.0)));
        подъём.Children.Add(ПредметКонтрол.Кадр(1, (TranslateTransform.YProperty, -_поле.Клетка * 0.35), (OpacityProperty, 0.0)));
        ПредметКонтрол.Запустить(подъём, this);
    }

    /// <summary>
    /// Draws the outline and the text in one colour: a rounded rectangle with corner radius equal
    /// to half the height, so the ends are semicircular, filled with the "paper" brush.
    /// </summary>
    public override void Render(DrawingContext dc)
    {
        var п = _поле.Палитра;
        var чернила = п.Кисть(_убирает ? "deny" : "pass");
        var рамка = new Rect(Bounds.Size);
        dc.DrawRectangle(п.Кисть("paper"), new Pen(чернила, 1), new RoundedRect(рамка, рамка.Height / 2));
        var надпись = Облик.Текст(_текст, _поле.Клетка * 0.2, чернила, FontWeight.SemiBold);
        // Centres the text in the pill. The strike-through then runs across exactly the text width
        // at the pill's vertical middle.
        var место = new Point((рамка.Width - надпись.Width) / 2, (рамка.Height - надпись.Height) / 2);
        dc.DrawText(надпись, место);
        if (_убирает)
            dc.DrawLine(new Pen(чернила, 1.2), new Point(место.X, рамка.Height / 2), new Point(место.X + надпись.Width, рамка.Height / 2));
    }
}
