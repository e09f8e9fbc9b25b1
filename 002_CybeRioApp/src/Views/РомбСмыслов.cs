/*
 * Draws a figure of meanings as an Avalonia control: a polygon whose vertices are the meanings, a
 * current point, a spot, a trace of earlier points with labels and claimed positions, and
 * per-vertex badges with name and share. Render scales a fixed 360×336 design space uniformly into
 * the control's bounds. The local Экран function maps figure coordinates into that space, applying
 * the zoom (лупа) and panning to the focus point. Zoom-dependent layers are clipped to a circle
 * around the centre, vertex badges sit at a fixed radius outside it, and a corner inset shows the
 * whole figure when zoomed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Фигура смыслов: смыслы — вершины многоугольника, текущее положение — его точка;
/// рядом с вершинами — имя и доля смысла. При увеличении (лупа) целая фигура показана в углу.</summary>
public sealed class РомбСмыслов : Control
{
    /// <summary>
    /// A null picture, or one whose figure reports Есть as false, renders only a centred hint
    /// message.
    /// </summary>
    public static readonly StyledProperty<КартинаФигуры?> КартинаProperty =
        AvaloniaProperty.Register<РомбСмыслов, КартинаФигуры?>(nameof(Картина));
    public static readonly StyledProperty<IBrush?> КистьФонаProperty =
        AvaloniaProperty.Register<РомбСмыслов, IBrush?>(nameof(КистьФона));
    public static readonly StyledProperty<IBrush?> КистьЧертыProperty =
        AvaloniaProperty.Register<РомбСмыслов, IBrush?>(nameof(КистьЧерты));
    public static readonly StyledProperty<IBrush?> КистьТекстаProperty =
        AvaloniaProperty.Register<РомбСмыслов, IBrush?>(nameof(КистьТекста));
    public static readonly StyledProperty<IBrush?> КистьТусклаяProperty =
        AvaloniaProperty.Register<РомбСмыслов, IBrush?>(nameof(КистьТусклая));
    public static readonly StyledProperty<IBrush?> КистьСлабаяProperty =
        AvaloniaProperty.Register<РомбСмыслов, IBrush?>(nameof(КистьСлабая));
    /// <summary>
    /// КистьПанели fills vertex badges and trace diamonds and paints the light halo strokes under
    /// the current and claimed points; for those halos a null value falls back to white.
    /// </summary>
    public static readonly StyledProperty<IBrush?> КистьПанелиProperty =
        AvaloniaProperty.Register<РомбСмыслов, IBrush?>(nameof(КистьПанели));

    public КартинаФигуры? Картина
    {
        get => GetValue(КартинаProperty);
        set => SetValue(КартинаProperty, value);
    }

    public IBrush? КистьФона { get => GetValue(КистьФонаProperty); set => SetValue(КистьФонаProperty, value); }
    public IBrush? КистьЧерты { get => GetValue(КистьЧертыProperty); set => SetValue(КистьЧертыProperty, value); }
    public IBrush? КистьТекста { get => GetValue(КистьТекстаProperty); set => SetValue(КистьТекстаProperty, value); }
    public IBrush? КистьТусклая { get => GetValue(КистьТусклаяProperty); set => SetValue(КистьТусклаяProperty, value); }
    public IBrush? КистьСлабая { get => GetValue(КистьСлабаяProperty); set => SetValue(КистьСлабаяProperty, value); }
    public IBrush? КистьПанели { get => GetValue(КистьПанелиProperty); set => SetValue(КистьПанелиProperty, value); }

    /// <summary>
    /// Every coordinate in Render lives in this 360×336 box before scaling. A figure unit spans
    /// R=96 design units around (180,166), so an unzoomed vertex at (1,0) lands at (276,166);
    /// vertex badges use a fixed radius of 120 instead.
    /// </summary>
    private const double Ш = 360, В = 336;
    private const double ЦX = 180, ЦY = 166, R = 96;
    /// <summary>
    /// The family string is a comma-separated fallback list, so the first installed font in it is
    /// used.
    /// </summary>
    private static readonly Typeface Шрифт = new("Segoe UI Variable Text, Segoe UI, Inter");
    private static readonly Typeface ШрифтЖирный = new("Segoe UI Variable Text, Segoe UI, Inter", default, FontWeight.SemiBold);

    static РомбСмыслов()
    {
        // Registering every styled property here makes any change of picture or brush invalidate
        // the visual and call Render again.
        AffectsRender<РомбСмыслов>(КартинаProperty, КистьФонаProperty, КистьЧертыProperty, КистьТекстаProperty,
            КистьТусклаяProperty, КистьСлабаяProperty, КистьПанелиProperty);
    }

    protected override Size MeasureOverride(Size доступно)
    {
        // With unbounded width the control asks for the design width 360; otherwise it takes the
        // available width but no more than 414 (360×1.15). The height keeps the 360:336 aspect, so
        // a width of 300 yields 280.
        var ш = double.IsInfinity(доступно.Width) ? Ш : Math.Min(доступно.Width, Ш * 1.15);
        return new Size(ш, ш * В / Ш);
    }

    /// <summary>
    /// Only solid brushes carry a single colour; gradients, image brushes and null fall back to the
    /// given colour, which is then reused with different alpha values.
    /// </summary>
    private static Color ЦветКисти(IBrush? кисть, Color запас) => кисть is ISolidColorBrush s ? s.Color : запас;

    /// <summary>
    /// Text falls back to a gray brush when the given one is null, so labels stay visible before
    /// brushes are bound.
    /// </summary>
    private FormattedText Текст(string текст, double размер, IBrush? кисть, bool жирно = false)
        => new(текст, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            жирно ? ШрифтЖирный : Шрифт, размер, кисть ?? Brushes.Gray);

    public override void Render(DrawingContext холст)
    {
        // The smaller ratio keeps the whole design box visible: bounds of 720×336 give scale 1,
        // and the horizontal offset (720−360)/2 = 180 centres it; there is no vertical centring.
        var масштаб = Math.Min(Bounds.Width / Ш, Bounds.Height / В);
        if (масштаб <= 0) return;
        using var viewport = холст.PushTransform(Matrix.CreateScale(масштаб, масштаб)
                                                 * Matrix.CreateTranslation((Bounds.Width - Ш * масштаб) / 2, 0));

        var картина = Картина;
        if (картина is null || !картина.Фигура.Есть)
        {
            var пусто = Текст("Для фигуры нужно хотя бы два смысла.", 12.5, КистьСлабая);
            холст.DrawText(пусто, new Point(ЦX - пусто.Width / 2, ЦY - пусто.Height / 2));
            return;
        }
        var фигура = картина.Фигура;
        var n = фигура.Вершины.Count;
        var лупа = фигура.Лупа;
        // Without a focus the view is centred on the figure origin, so Экран reduces to plain
        // scaling by R·k.
        var фокус = картина.Фокус ?? new ТочкаФигуры(0, 0);
        var черта = КистьЧерты ?? Brushes.LightGray;
        // This colour, taken from КистьСлабая, drives the spot outline, its translucent fill and
        // the inset polygon outline.
        var метка = ЦветКисти(КистьСлабая, Colors.Gray);

        // Example with zoom 2 and focus (0.5, 0): the point (1, 0) maps to 180 + 0.5·96·2 = 276,
        // the same spot the unzoomed vertex would take, so the view pans to the focus.
        Point Экран(ТочкаФигуры т, double k) => new(ЦX + (т.X - фокус.X) * R * k, ЦY + (т.Y - фокус.Y) * R * k);

        // — фигура обрезана кругом лупы —
        using (холст.PushGeometryClip(new EllipseGeometry(new Rect(ЦX - R - 6, ЦY - R - 6, 2 * R + 12, 2 * R + 12))))
        {
        // Everything until the matching brace is clipped to a circle of radius R+6 = 102. With
        // exactly two meanings there is no area, so the figure is a thick rounded segment drawn
        // with the background brush.
        if (n == 2) // два смысла — отрезок
        {
            холст.DrawLine(new Pen(КистьФона ?? черта, 10, null, PenLineCap.Round) { LineCap = PenLineCap.Round },
                Экран(фигура.Вершины[0], лупа), Экран(фигура.Вершины[1], лупа));
        }
        else
        {
            // Three or more vertices form a closed polygon filled with the background brush and
            // outlined with the line brush.
            холст.DrawGeometry(КистьФона, new Pen(черта, 1.5), Многоугольник(фигура.Вершины.Select(в => Экран(в, лупа))));
        }

        // Spokes start at the figure origin, not the focus. Above zoom 1 they end at the zoomed
        // vertices; otherwise they use scale 1.
        foreach (var в in фигура.Вершины) // радиусы к вершинам
            холст.DrawLine(new Pen(черта, 1), Экран(new ТочкаФигуры(0, 0), лупа),
                лупа > 1 ? Экран(в, лупа) : Экран(в, 1));

        // — пятно, след, заявленная точка, точка —
        if (фигура.Пятно.Count >= 2)
        {
            // Alpha 44 makes the spot a faint wash. For two meanings it becomes a 6-wide band
            // between its first two points; otherwise it is a dashed closed polygon.
            var заливка = new SolidColorBrush(Color.FromArgb(44, метка.R, метка.G, метка.B));
            var карандаш = new Pen(new SolidColorBrush(метка), 1.2) { DashStyle = new DashStyle([4, 3], 0) };
            if (n == 2)
                холст.DrawLine(new Pen(заливка, 6),
                    Экран(фигура.Пятно[0], лупа), Экран(фигура.Пятно[1], лупа));
            else
                холст.DrawGeometry(заливка, карандаш, Многоугольник(фигура.Пятно.Select(п => Экран(п, лупа))));
        }

        // A trace needs at least two points to form a polyline; it is stroked with the dim colour
        // at alpha 140 and rounded joins.
        if (картина.След.Count > 1)
        {
            var цветТусклый = ЦветКисти(КистьТусклая, Colors.Gray);
            var путь = new StreamGeometry();
            using (var dc = путь.Open())
            {
                dc.BeginFigure(Экран(картина.След[0], лупа), false);
                foreach (var т in картина.След.Skip(1)) dc.LineTo(Экран(т, лупа));
                dc.EndFigure(false);
            }
            холст.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(140, цветТусклый.R, цветТусклый.G, цветТусклый.B)), 1.6,
                null, PenLineCap.Round) { LineJoin = PenLineJoin.Round }, путь);
            for (var i = 0; i < картина.След.Count - 1; i++)
            {
                // Dots exclude the last trace point and fade in by age using integer division:
                // with 5 points, i=0 gives 64 and i=3 gives 64 + 432/5 = 150. The largest value
                // stays below 208, so the byte cast cannot wrap.
                var a = (byte)(64 + 144 * i / Math.Max(1, картина.След.Count));
                холст.DrawEllipse(new SolidColorBrush(Color.FromArgb(a, цветТусклый.R, цветТусклый.G, цветТусклый.B)), null,
                    Экран(картина.След[i], лупа), 2.2, 2.2);
            }
            // — заявленный след: ромбик и пунктир к соответствующему шагу следа —
            if (картина.ЗаявленоСледа is { } там)
            {
                var цветТекста = ЦветКисти(КистьТекста, Colors.Black);
                // Claimed entries pair with trace points by index; null entries are skipped, and
                // extra entries beyond the trace length are ignored.
                for (var i = 0; i < там.Count && i < картина.След.Count; i++)
                {
                    if (там[i] is not { } т) continue;
                    // Opacity rises with the step: i=count−1 reaches 96+128 = 224, the earliest
                    // step starts just above 96.
                    var перо = new SolidColorBrush(Color.FromArgb((byte)(96 + 128 * (i + 1) / картина.След.Count), цветТекста.R, цветТекста.G, цветТекста.B));
                    var з = Экран(т, лупа); var ш = Экран(картина.След[i], лупа);
                    var dx = ш.X - з.X; var dy = ш.Y - з.Y;
                    var длина = Math.Sqrt(dx * dx + dy * dy);
                    if (длина > 9) // пунктир между точками
                    {
                        // The dash is trimmed 5 units at the diamond and 3 at the trace dot so it
                        // does not overdraw either marker; under 9 units apart only the diamond is
                        // drawn.
                        var (ex, ey) = (dx / длина, dy / длина);
                        холст.DrawLine(new Pen(перо, 1) { DashStyle = new DashStyle([3, 3], 0) },
                            new Point(з.X + ex * 5, з.Y + ey * 5), new Point(ш.X - ex * 3, ш.Y - ey * 3));
                    }
                    // Each claimed step is a small diamond of half-size 5 filled with the panel
                    // brush, drawn after its dash so it sits on top.
                    холст.DrawGeometry(КистьПанели, new Pen(перо, 1.3),
                        Многоугольник(new[] { new Point(з.X, з.Y - 5), new Point(з.X + 5, з.Y), new Point(з.X, з.Y + 5), new Point(з.X - 5, з.Y) }));
                }
            }
            if (картина.ПодписиСледа is { } подписи) // подписи следа; при длинном следе — через одну
                for (var i = 0; i < картина.След.Count && i < подписи.Count; i++)
                {
                    // Traces longer than 8 points label only even steps, but the final step is
                    // always labelled. That last label is bold and uses the text brush; earlier
                    // ones use the dim brush.
                    if (картина.След.Count > 8 && i % 2 == 1 && i != картина.След.Count - 1) continue;
                    var предмет = Текст(подписи[i], 10.5, i == картина.След.Count - 1 ? КистьТекста : КистьТусклая,
                        i == картина.След.Count - 1);
                    var z = Экран(картина.След[i], лупа);
                    холст.DrawText(предмет, new Point(z.X + 6, z.Y - предмет.Height - 1));
                }
        }

        // The claimed position is only recorded here; its diamond is drawn after the current point
        // so it stays on top.
        Point? заявлено = null;
        if (картина.Заявлено is { } ф)
        {
            var цветТекста = ЦветКисти(КистьТекста, Colors.Black);
            var замёрзший = new SolidColorBrush(Color.FromArgb(176, цветТекста.R, цветТекста.G, цветТекста.B));
            var з = Экран(ф, лупа);
            if (фигура.Точка is { } точка)
            {
                var т = Экран(точка, лупа);
                var dx = т.X - з.X; var dy = т.Y - з.Y;
                var длина = Math.Sqrt(dx * dx + dy * dy);
                if (длина > 20) // шаг от заявленной точки к текущей: пунктир со стрелкой
                {
                    // The arrow starts 9 units past the claimed point and ends 12 short of the
                    // current point, clearing the 9-unit diamond and the 11-unit halo.
                    var (ex, ey) = (dx / длина, dy / длина);
                    var от = new Point(з.X + ex * 9, з.Y + ey * 9);
                    var до = new Point(т.X - ex * 12, т.Y - ey * 12);
                    холст.DrawLine(new Pen(замёрзший, 1.4) { DashStyle = new DashStyle([4, 3], 0), LineCap = PenLineCap.Round }, от, до);
                    var метка2 = new Pen(замёрзший, 1.4) { LineCap = PenLineCap.Round };
                    // Each barb steps 7 back along the direction (ex, ey) and 4 sideways along its
                    // perpendicular; the two signs give the two sides of the head.
                    холст.DrawLine(метка2, до, new Point(до.X - ex * 7 - ey * 4, до.Y - ey * 7 + ex * 4));
                    холст.DrawLine(метка2, до, new Point(до.X - ex * 7 + ey * 4, до.Y - ey * 7 - ex * 4));
                }
            }
            заявлено = з;
        }

        if (фигура.Точка is { } точкаФигуры)
        {
            // The current point is a translucent ring of radius 11 around a dot of radius 7 in the
            // picture's point colour, edged by a 2-wide panel stroke.
            var мо = Экран(точкаФигуры, лупа);
            var цветТекста = ЦветКисти(КистьТекста, Colors.Black);
            холст.DrawEllipse(null, new Pen(new SolidColorBrush(Color.FromArgb(90, цветТекста.R, цветТекста.G, цветТекста.B)), 1.2), мо, 11, 11);
            холст.DrawEllipse(new SolidColorBrush(картина.ЦветТочки), new Pen(КистьПанели ?? Brushes.White, 2), мо, 7, 7);
        }
        // заявленная точка — ромб с тёмной обводкой
        if (заявлено is { } заявленная)
        {
            // A 4-wide panel-coloured stroke under a 1.8-wide dark stroke gives the diamond a halo
            // that keeps it readable over lines and fill.
            var fa = заявленная;
            var цветТекста = ЦветКисти(КистьТекста, Colors.Black);
            var ромб = Многоугольник(new[] { new Point(fa.X, fa.Y - 9), new Point(fa.X + 9, fa.Y), new Point(fa.X, fa.Y + 9), new Point(fa.X - 9, fa.Y) });
            холст.DrawGeometry(null, new Pen(КистьПанели ?? Brushes.White, 4), ромб);
            холст.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(224, цветТекста.R, цветТекста.G, цветТекста.B)), 1.8), ромб);
        }
        } // конец фигуры, обрезанной кругом лупы

        // The loop is bounded by both the figure's vertex count and the picture's vertex
        // descriptions, so a shorter list limits how many badges are drawn.
        for (var i = 0; i < n && i < картина.Вершины.Count; i++) // вершины — значок, имя и доля смысла
        {
            var в = фигура.Вершины[i]; var вершина = картина.Вершины[i];
            var цвет = new SolidColorBrush(вершина.Цвет);
            // The small vertex dot appears only unzoomed, where it coincides with the polygon
            // corner; zoomed corners may lie outside the clip circle.
            if (лупа == 1)
                холст.DrawEllipse(цвет, null, Экран(в, 1), 3.5, 3.5);
            // Badges ignore zoom and focus: they sit at radius 120, outside the 102-unit clip
            // circle, so they stay put while the figure pans.
            var ц = new Point(ЦX + в.X * 120, ЦY + в.Y * 120);
            холст.DrawEllipse(КистьПанели, new Pen(цвет, 1.5), ц, 12, 12);
            // — значок смысла —
            var знак = вершина.Значок;
            // The offset 8.4 equals half of 24×0.7, so an icon drawn in a 24-unit box is scaled to
            // about 17 units and centred on the 12-radius badge.
            using (холст.PushTransform(Matrix.CreateScale(0.7, 0.7)
                                       * Matrix.CreateTranslation(ц.X - 8.4, ц.Y - 8.4)))
                холст.DrawGeometry(null, new Pen(цвет, 2.3, null, PenLineCap.Round, PenLineJoin.Round), знак.Рисунок);
            var имя = Текст(вершина.Имя, 12.5, КистьТекста, true);
            var доли = Текст(вершина.Доля, 11.5, КистьТусклая);
            // Vertices in the upper part (Y below −0.2, screen Y grows downward) get their name
            // and share stacked above the badge; the others get them 14 units below its centre.
            // The share overlaps the name by 1 unit.
            var верх = в.Y < -0.2 ? ц.Y - 12 - 3 - доли.Height - имя.Height : ц.Y + 12 + 2;
            холст.DrawText(имя, new Point(ц.X - имя.Width / 2, верх));
            холст.DrawText(доли, new Point(ц.X - доли.Width / 2, верх + имя.Height - 1));
        }

        // — лупа: крупный вид, целая фигура — в углу —
        if (лупа > 1)
        {
            // The zoom factor is formatted without decimals, so 2.5 shows as ×3 under the usual
            // rounding.
            холст.DrawText(Текст($"крупнее ×{лупа:0}", 11, КистьСлабая), new Point(6, 2));
            холст.DrawText(Текст("целая — в углу", 11, КистьСлабая), new Point(6, 16));
            // The inset draws the whole figure at 22 units per figure unit around (330,30) inside
            // a 27-radius panel circle; the polygon appears only with more than two vertices.
            var угол = new Point(330, 30);
            холст.DrawEllipse(КистьПанели, new Pen(черта, 1), угол, 27, 27);
            if (n > 2)
                холст.DrawGeometry(КистьФона, new Pen(new SolidColorBrush(метка), 0.8),
                    Многоугольник(фигура.Вершины.Select(в => new Point(угол.X + в.X * 22, угол.Y + в.Y * 22))));
            var цветТекста = ЦветКисти(КистьТекста, Colors.Black);
            // The ring of radius 22/лупа marks what the main view shows: the clip circle spans
            // about R figure units divided by the zoom, so zoom 2 gives an 11-unit ring around the
            // focus.
            холст.DrawEllipse(null, new Pen(new SolidColorBrush(Color.FromArgb(153, цветТекста.R, цветТекста.G, цветТекста.B)), 0.8),
                new Point(угол.X + фокус.X * 22, угол.Y + фокус.Y * 22), 22 / лупа, 22 / лупа);
            if (фигура.Точка is { } p)
                холст.DrawEllipse(new SolidColorBrush(картина.ЦветТочки), null,
                    new Point(угол.X + p.X * 22, угол.Y + p.Y * 22), 2.4, 2.4);
            if (картина.Заявлено is { } запись) // заявленная точка в уменьшенной фигуре
                холст.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(192, цветТекста.R, цветТекста.G, цветТекста.B)), 1),
                    Многоугольник(new[]
                    {
                        new Point(угол.X + запись.X * 22, угол.Y + запись.Y * 22 - 3),
                        new Point(угол.X + запись.X * 22 + 3, угол.Y + запись.Y * 22),
                        new Point(угол.X + запись.X * 22, угол.Y + запись.Y * 22 + 3),
                        new Point(угол.X + запись.X * 22 - 3, угол.Y + запись.Y * 22)
                    }));
        }
        // Without a current point a hint is drawn over the figure centre on a rounded background
        // plate padded 6 horizontally and 2 vertically.
        if (фигура.Точка is null)
        {
            var подсказка = Текст("разнесите — появится точка", 12.5, КистьТусклая);
            var место = new Rect(ЦX - подсказка.Width / 2 - 6, ЦY - подсказка.Height / 2 - 2, подсказка.Width + 12, подсказка.Height + 4);
            холст.DrawRectangle(КистьФона, null, место, 4, 4);
            холст.DrawText(подсказка, new Point(ЦX - подсказка.Width / 2, ЦY - подсказка.Height / 2));
        }
    }

    /// <summary>
    /// Builds one closed, filled figure from the points in order; an empty sequence leaves the
    /// geometry without any figure.
    /// </summary>
    private static StreamGeometry Многоугольник(IEnumerable<Point> точки)
    {
        var путь = new StreamGeometry();
        // The context is disposed when the method exits, after the return value is taken but
        // before the caller receives it, so the geometry is finalised before any use.
        using var dc = путь.Open();
        var первый = true;
        foreach (var т in точки)
        {
            if (первый) { dc.BeginFigure(т, true); первый = false; }
            else dc.LineTo(т, true);
        }
        if (!первый) dc.EndFigure(true);
        return путь;
    }

    /// <summary>Штриховка области: полупрозрачная заливка и наклонные штрихи.</summary>
    internal static void Штрих(DrawingContext холст, Rect место, IBrush? кисть, double радиус = 0)
    {
        // The fill uses alpha 48 and honours the corner radius; the hatching is clipped to the
        // plain rectangle, so its strokes reach into the rounded corners.
        var цвет = ЦветКисти(кисть, Colors.Gray);
        холст.DrawRectangle(new SolidColorBrush(Color.FromArgb(48, цвет.R, цвет.G, цвет.B)), null, место, радиус, радиус);
        using var клип = холст.PushGeometryClip(new RectangleGeometry(место));
        var карандаш = new Pen(new SolidColorBrush(Color.FromArgb(144, цвет.R, цвет.G, цвет.B)), 1.2);
        // Starting one height left of the rectangle lets the 45° strokes, each rising by the
        // height over the same width, cover the lower-left corner. The strokes are spaced 5 units
        // apart.
        for (double x = место.Left - место.Height; x < место.Right; x += 5)
            холст.DrawLine(карандаш, new Point(x, место.Bottom), new Point(x + место.Height, место.Top));
    }
}
