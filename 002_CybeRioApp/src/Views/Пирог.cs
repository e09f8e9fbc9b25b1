/*
 * Draws a ring chart of shares as a custom Avalonia control and maps pointer positions back to
 * shares. Render and ДоляВТочке both get the ring from Круг and lay shares clockwise from the top
 * in list order, each spanning its fraction of the summed Доля, so drawing and hit-testing use the
 * same angles. Setting Данные to a list that differs in names or shares starts the animation
 * object, whose Доля caps the total sweep. Sectors whose indexes are in Выдвинутые are drawn
 * pushed outward along their middle angle, and the middle label shrinks to fit the hole. A left
 * click raises ДоляНажата with the share index, or СерединаНажата for the hole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Rendering;

namespace CybeRio.App.Views;

/// <summary>
/// Пирог расходов: кольцо из долей, выдвинутые сектора и подпись посередине.
/// </summary>
public sealed partial class Пирог : Control, ICustomHitTest
{
    /// <summary>
    /// Shares to draw, clockwise from the top; each Доля is a relative weight divided by the sum of
    /// all weights, so 1, 1, 2 gives a quarter, a quarter and a half.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<ДоляПирога>?> ДанныеProperty =
        AvaloniaProperty.Register<Пирог, IReadOnlyList<ДоляПирога>?>(nameof(Данные));

    /// <summary>
    /// Indexes into Данные of the sectors to push outward by Выдвиг; an index outside the list
    /// matches no sector.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<int>?> ВыдвинутыеProperty =
        AvaloniaProperty.Register<Пирог, IReadOnlyList<int>?>(nameof(Выдвинутые));

    public static readonly StyledProperty<string?> СерединаProperty =
        AvaloniaProperty.Register<Пирог, string?>(nameof(Середина));

    public static readonly StyledProperty<string?> ПодписьСерединыProperty =
        AvaloniaProperty.Register<Пирог, string?>(nameof(ПодписьСередины));

    public static readonly StyledProperty<IBrush?> КистьТекстаProperty =
        AvaloniaProperty.Register<Пирог, IBrush?>(nameof(КистьТекста));

    public static readonly StyledProperty<IBrush?> КистьПодписиProperty =
        AvaloniaProperty.Register<Пирог, IBrush?>(nameof(КистьПодписи));

    /// <summary>
    /// Each of these properties changes only the picture, so a change to any of them schedules a
    /// redraw without touching layout.
    /// </summary>
    static Пирог() => AffectsRender<Пирог>(
        ДанныеProperty, ВыдвинутыеProperty, СерединаProperty, ПодписьСерединыProperty,
        КистьТекстаProperty, КистьПодписиProperty);

    public IReadOnlyList<ДоляПирога>? Данные
    {
        get => GetValue(ДанныеProperty);
        set => SetValue(ДанныеProperty, value);
    }

    public IReadOnlyList<int>? Выдвинутые
    {
        get => GetValue(ВыдвинутыеProperty);
        set => SetValue(ВыдвинутыеProperty, value);
    }

    public string? Середина
    {
        get => GetValue(СерединаProperty);
        set => SetValue(СерединаProperty, value);
    }

    public string? ПодписьСередины
    {
        get => GetValue(ПодписьСерединыProperty);
        set => SetValue(ПодписьСерединыProperty, value);
    }

    public IBrush? КистьТекста
    {
        get => GetValue(КистьТекстаProperty);
        set => SetValue(КистьТекстаProperty, value);
    }

    public IBrush? КистьПодписи
    {
        get => GetValue(КистьПодписиProperty);
        set => SetValue(КистьПодписиProperty, value);
    }

    /// <summary>Нажата доля: номер доли и зажат ли Ctrl (или Meta).</summary>
    public event Action<int, bool>? ДоляНажата;

    /// <summary>Нажата дырка посередине.</summary>
    public event Action? СерединаНажата;

    /// <summary>На сколько выдвигается сектор.</summary>
    private const double Выдвиг = 7;
    /// <summary>Внутренний радиус кольца в долях наружного: дырка, где подпись.</summary>
    private const double Дырка = 0.6;

    /// <summary>
    /// Created on the first content change and reused afterwards; while it is null, Render draws
    /// the full circle.
    /// </summary>
    private ХодАнимации? _ход;

    /// <summary>Анимация запускается только когда данные изменились по содержимому.</summary>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs изменение)
    {
        // Reassigning an equal list (same count, and the same names and shares within 1e-9 in the
        // same order) does not restart the animation; a change from or to null always does.
        if (изменение.Property == ДанныеProperty
            && !ТеЖеДоли(изменение.OldValue as IReadOnlyList<ДоляПирога>,
                изменение.NewValue as IReadOnlyList<ДоляПирога>))
        {
            (_ход ??= new ХодАнимации(this)).Пуск();
        }
        base.OnPropertyChanged(изменение);
    }

    /// <summary>«Те же» здесь значит «те же по названию и доле», а не тот же экземпляр.</summary>
    private static bool ТеЖеДоли(IReadOnlyList<ДоляПирога>? было, IReadOnlyList<ДоляПирога>? стало) =>
        было != null && стало != null && было.Count == стало.Count
        && было.Zip(стало, (а, б) => а.Название == б.Название
            && Math.Abs(а.Доля - б.Доля) < 1e-9).All(п => п);

    /// <summary>Центр кольца и наружный радиус, считаются заново: от них и рисование, и проверка ТЫКА.</summary>
    private (Point Центр, double Наружный) Круг()
    {
        // The ring fits the smaller side, minus a 2-pixel margin and room for a pushed-out sector:
        // a 200×150 control gives center (100, 75), outer radius 75 − 2 − 7 = 66 and inner radius
        // 39.6.
        var поле = Math.Min(Bounds.Width, Bounds.Height);
        const double отступ = 2;
        return (new Point(Bounds.Width / 2, Bounds.Height / 2), поле / 2 - отступ - Выдвиг);
    }

    public override void Render(DrawingContext холст)
    {
        var доли = Данные;
        if (доли is null || доли.Count == 0) return;
        var (центр, наружный) = Круг();
        // Below an outer radius of 18 nothing is drawn; ДоляВТочке uses the same threshold, so an
        // undrawn chart registers no clicks.
        if (наружный < 18) return;
        var внутренний = наружный * Дырка;
        var всего = доли.Sum(д => д.Доля);
        // Made into a set so each sector's Contains check is cheap; it is null when nothing is
        // pushed out.
        var выдвинут = Выдвинутые is { Count: > 0 } в ? в.ToHashSet() : null;

        Point Точка(Point ц, double р, double а) =>
            new(ц.X + р * Math.Cos(а), ц.Y + р * Math.Sin(а));

        // A zero or negative total would leave every span undefined, so the chart stays empty.
        if (всего <= 0) return;

        // The full sweep is 2π; with the animation at a Доля of 0.5, only the first half-turn of
        // the ring is drawn.
        var уголОхвата = 2 * Math.PI * (_ход?.Доля ?? 1);

        /// <summary>Одна доля на полный круг рисуется кольцом, а не дугой.</summary>
        if (доли.Count == 1 && уголОхвата >= 2 * Math.PI)
        {
            // The pen is as wide as the ring and runs along the mid radius, so the stroke fills
            // exactly from the inner radius to the outer one.
            холст.DrawEllipse(null, new Pen(доли[0].Кисть, наружный - внутренний),
                центр, (наружный + внутренний) / 2, (наружный + внутренний) / 2);
            Середину(холст, центр, внутренний);
            return;
        }

        /// <summary>Начало — наверху.</summary>
        var угол = -Math.PI / 2;
        for (var i = 0; i < доли.Count; i++)
        {
            // The span is the share's angle capped by what is left of the sweep, because угол +
            // π/2 is how far the loop has already turned. With a sweep of π and a first share of
            // 3/4, that sector gets π, and later sectors get 0 and are skipped.
            var д = доли[i];
            /// <summary>Доля режется об оставшийся путь хода анимации.</summary>
            var размах = Math.Min(2 * Math.PI * д.Доля / всего, уголОхвата - (угол + Math.PI / 2));
            if (размах <= 0) continue;
            /// <summary>Дуга в полный круг не строится: чуть меньше 360.</summary>
            if (размах >= 2 * Math.PI - 1e-6) размах = 2 * Math.PI - 1e-4;
            // The middle angle gives the direction of the push, so a pushed-out sector slides
            // straight outward from the center.
            var середина = угол + размах / 2;
            var сдвиг = выдвинут?.Contains(i) == true
                ? new Point(центр.X + Выдвиг * Math.Cos(середина), центр.Y + Выдвиг * Math.Sin(середина))
                : центр;
            var круг = new StreamGeometry();
            using (var путь = круг.Open())
            {
                // Each sector is an annular wedge: an outer arc clockwise, a line inward, then the
                // inner arc back counter-clockwise before closing; every point is offset from the
                // shifted center.
                путь.BeginFigure(Точка(сдвиг, наружный, угол), isFilled: true);
                // The large-arc flag has to be set for spans over π, otherwise the arc would take
                // the shorter way between the same endpoints.
                путь.ArcTo(Точка(сдвиг, наружный, угол + размах),
                    new Size(наружный, наружный), 0, размах > Math.PI,
                    SweepDirection.Clockwise);
                путь.LineTo(Точка(сдвиг, внутренний, угол + размах));
                путь.ArcTo(Точка(сдвиг, внутренний, угол),
                    new Size(внутренний, внутренний), 0, размах > Math.PI,
                    SweepDirection.CounterClockwise);
                путь.EndFigure(isClosed: true);
            }
            холст.DrawGeometry(д.Кисть, null, круг);
            угол += размах;
        }
        // The label is drawn after all sectors, so no sector covers it.
        Середину(холст, центр, внутренний);
    }

    /// <summary>Подпись посередине пирога: кегль уменьшается, пока подпись не влезет в дырку.</summary>
    private void Середину(DrawingContext холст, Point центр, double внутри)
    {
        // Without label text or a text brush, nothing is written in the hole.
        if (Середина is not { Length: > 0 } подпись || КистьТекста is not { } кисть) return;
        // Available width is the hole diameter minus 10 pixels, for example 69.2 for an inner
        // radius of 39.6.
        var место = внутри * 2 - 10;
        var гарнитура = new Typeface(FontFamily.Default, weight: FontWeight.SemiBold);
        var слово = Надпись(подпись, 14, гарнитура, кисть);
        // Size starts at 14 and steps down by one to 8; text that still does not fit at 8 is drawn
        // at that size anyway.
        for (var кегль = 13.0; слово.Width > место && кегль >= 8; кегль--)
            слово = Надпись(подпись, кегль, гарнитура, кисть);
        var под = ПодписьСередины is { Length: > 0 } д
            ? Надпись(д, 10.5, new Typeface(FontFamily.Default), КистьПодписи ?? кисть)
            : null;
        // Both lines are centred vertically as one block, and the small line's height counts even
        // when its width later keeps it from being drawn.
        var всего = слово.Height + (под?.Height ?? 0);
        var наверху = центр.Y - всего / 2;
        холст.DrawText(слово, new Point(центр.X - слово.Width / 2, наверху));
        /// <summary>Малая подпись под крупной, если влезает в просвет кольца.</summary>
        if (под != null && под.Width <= место + 6)
            холст.DrawText(под, new Point(центр.X - под.Width / 2, наверху + слово.Height));
    }

    /// <summary>Номер доли под точкой; -1 — дырка посередине, null — мимо кольца.</summary>
    public int? ДоляВТочке(Point точка)
    {
        var доли = Данные;
        var (центр, наружный) = Круг();
        // These are the same guards as in Render, so a chart that draws nothing reports no hit.
        if (доли == null || доли.Count == 0 || наружный < 18) return null;
        var дх = точка.X - центр.X;
        var ду = точка.Y - центр.Y;
        var расстояние = Math.Sqrt(дх * дх + ду * ду);
        // The hole returns -1 whether or not a label is shown there.
        if (расстояние < наружный * Дырка) return -1;
        // Allowing Выдвиг beyond the outer radius keeps the outer edge of pushed-out sectors
        // clickable.
        if (расстояние > наружный + Выдвиг) return null;
        var всего = доли.Sum(д => д.Доля);
        if (всего <= 0) return null;
        /// <summary>Угол от верхней точки по часовой стрелке, как при рисовании.</summary>
        var угол = Math.Atan2(ду, дх) + Math.PI / 2;
        // Atan2 gives −π..π, and adding π/2 makes that −π/2..3π/2, so wrapping negatives yields
        // 0..2π measured clockwise from the top.
        if (угол < 0) угол += 2 * Math.PI;
        var долей = 0d;
        for (var i = 0; i < доли.Count; i++)
        {
            // Boundaries accumulate: for shares 1, 1, 2 they fall at π/2, π and 2π, so a point
            // straight to the right of the center (angle π/2) is share 0.
            долей += 2 * Math.PI * доли[i].Доля / всего;
            if (угол <= долей) return i;
        }
        // Reached only if rounding leaves the angle just past the last boundary; the last share
        // takes it.
        return доли.Count - 1;
    }

    /// <summary>Тык засчитывается только по кольцу и дырке: мимо кольца он проходит к тому, что под пирогом.</summary>
    public bool HitTest(Point точка) => ДоляВТочке(точка) != null;

    protected override void OnPointerPressed(Avalonia.Input.PointerPressedEventArgs событие)
    {
        base.OnPointerPressed(событие);
        // Only a left press on the ring or the hole is acted on; such a press is marked handled so
        // it does not bubble further.
        if (событие.GetCurrentPoint(this).Properties.IsLeftButtonPressed
            && ДоляВТочке(событие.GetPosition(this)) is { } д)
        {
            if (д < 0) СерединаНажата?.Invoke();
            else ДоляНажата?.Invoke(д,
                событие.KeyModifiers.HasFlag(Avalonia.Input.KeyModifiers.Control)
                || событие.KeyModifiers.HasFlag(Avalonia.Input.KeyModifiers.Meta));
            событие.Handled = true;
        }
    }

    /// <summary>Надпись заданным кеглем, гарнитурой и кистью.</summary>
    internal static FormattedText Надпись(string с, double кегль, Typeface т, IBrush к) =>
        new(с, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, т, кегль, к);
}
