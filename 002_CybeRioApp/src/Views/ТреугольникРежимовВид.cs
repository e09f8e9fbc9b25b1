/*
 * Draws a ternary plot in which each point's position blends three fixed corners by its shares,
 * and lets a click select a point. Обзор derives the centre, radius, zoom and focus from the
 * current Bounds and points. Render and the click handler both map through Экран with those same
 * values, so hit testing matches the drawing. Labels, corner captions, the zoom hint and the edge
 * arrows claim rectangles in a shared list one after another, so whatever is drawn earlier gets
 * first choice of free space.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using static CybeRio.App.ViewModels.Значки;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Треугольник трёх режимов: углы — сосуд (вверху), камнепад (слева) и фонтан (справа).
/// Каждая точка стоит по долям своих режимов. Точки пути соединены линией, квадрат — особый
/// знак точки, чёрная обводка — выбранная точка. Если точки лежат кучно, обзор крупнее,
/// а целый треугольник показан в углу.</summary>
public sealed class ТреугольникРежимовВид : Control
{
    /// <summary>Точки для рисования.</summary>
    public static readonly StyledProperty<IReadOnlyList<ТочкаНаТреугольнике>?> ТочкиProperty =
        AvaloniaProperty.Register<ТреугольникРежимовВид, IReadOnlyList<ТочкаНаТреугольнике>?>(nameof(Точки));

    /// <summary>Ключ выбранной точки.</summary>
    public static readonly StyledProperty<string?> ВыбранаProperty =
        AvaloniaProperty.Register<ТреугольникРежимовВид, string?>(nameof(Выбрана),
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    /// <summary>Кисти темы.</summary>
    public static readonly StyledProperty<IBrush?> КистьТекстаProperty =
        AvaloniaProperty.Register<ТреугольникРежимовВид, IBrush?>(nameof(КистьТекста));

    /// <summary>
    /// Muted text brush; its colour, if it is a solid brush, also tints the dashed medians, the
    /// path line and the mini-map outline.
    /// </summary>
    public static readonly StyledProperty<IBrush?> КистьСлабаяProperty =
        AvaloniaProperty.Register<ТреугольникРежимовВид, IBrush?>(nameof(КистьСлабая));

    /// <summary>
    /// Fill of both the main triangle and the small corner triangle.
    /// </summary>
    public static readonly StyledProperty<IBrush?> КистьФонаProperty =
        AvaloniaProperty.Register<ТреугольникРежимовВид, IBrush?>(nameof(КистьФона));

    /// <summary>
    /// Outline of the main triangle; light gray when null.
    /// </summary>
    public static readonly StyledProperty<IBrush?> КистьЧертыProperty =
        AvaloniaProperty.Register<ТреугольникРежимовВид, IBrush?>(nameof(КистьЧерты));

    /// <summary>
    /// Outline drawn around every marker; white when null.
    /// </summary>
    public static readonly StyledProperty<IBrush?> КистьПанелиProperty =
        AvaloniaProperty.Register<ТреугольникРежимовВид, IBrush?>(nameof(КистьПанели));

    /// <summary>Углы треугольника в долях радиуса от центра.</summary>
    private static readonly (double X, double Y) Сосуд = (0.0, -1.0);
    /// <summary>
    /// 0.866 is about √3/2, so all three corners lie at distance 1 from the origin, 120° apart,
    /// forming an equilateral triangle centred on (0, 0).
    /// </summary>
    private static readonly (double X, double Y) Камнепад = (-0.866, 0.5);
    private static readonly (double X, double Y) Фонтан = (0.866, 0.5);

    /// <summary>
    /// The family string lists fallback fonts tried in order.
    /// </summary>
    private static readonly Typeface Шрифт = new("Segoe UI Variable Text, Segoe UI, Inter");
    private static readonly Typeface Жирный = new("Segoe UI Variable Text, Segoe UI, Inter", weight: FontWeight.SemiBold);

    static ТреугольникРежимовВид()
    {
        // A change to any of these properties schedules a redraw.
        AffectsRender<ТреугольникРежимовВид>(ТочкиProperty, ВыбранаProperty, КистьТекстаProperty,
            КистьСлабаяProperty, КистьФонаProperty, КистьЧертыProperty, КистьПанелиProperty);
    }

    public IReadOnlyList<ТочкаНаТреугольнике>? Точки
    {
        get => GetValue(ТочкиProperty);
        set => SetValue(ТочкиProperty, value);
    }

    public string? Выбрана
    {
        get => GetValue(ВыбранаProperty);
        set => SetValue(ВыбранаProperty, value);
    }

    public IBrush? КистьТекста { get => GetValue(КистьТекстаProperty); set => SetValue(КистьТекстаProperty, value); }

    public IBrush? КистьСлабая { get => GetValue(КистьСлабаяProperty); set => SetValue(КистьСлабаяProperty, value); }

    public IBrush? КистьФона { get => GetValue(КистьФонаProperty); set => SetValue(КистьФонаProperty, value); }

    public IBrush? КистьЧерты { get => GetValue(КистьЧертыProperty); set => SetValue(КистьЧертыProperty, value); }

    public IBrush? КистьПанели { get => GetValue(КистьПанелиProperty); set => SetValue(КистьПанелиProperty, value); }

    public ТреугольникРежимовВид()
    {
        Cursor = new Cursor(StandardCursorType.Hand);
    }

    protected override Size MeasureOverride(Size доступно)
    {
        // The control is square and as large as the smaller available side; an infinite side
        // counts as 520, so width 400 inside a vertically unbounded parent gives 400×400.
        var сторона = Math.Min(double.IsInfinity(доступно.Width) ? 520 : доступно.Width,
            double.IsInfinity(доступно.Height) ? 520 : доступно.Height);
        return new Size(сторона, сторона);
    }

    /// <summary>Положение точки режима внутри треугольника: смесь углов по долям.</summary>
    private static (double X, double Y) Где(ТочкаРежима т)
        => (т.Камнепад * Камнепад.X + т.Фонтан * Фонтан.X + т.Сосуд * Сосуд.X,
            т.Камнепад * Камнепад.Y + т.Фонтан * Фонтан.Y + т.Сосуд * Сосуд.Y);

    /// <summary>Центр, радиус, увеличение и фокус обзора. Увеличение растёт, когда крупные
    /// точки и точки пути лежат кучно.</summary>
    private (Point Центр, double R, double Лупа, (double X, double Y) Фокус) Обзор()
    {
        // Recomputed from Bounds on each call, so a resize changes the centre, radius and zoom on
        // the next render or click.
        var сторона = Math.Min(Bounds.Width, Bounds.Height);
        // Moving the centre down by 6% of the side puts the top corner 0.30 side above the middle
        // and the bottom edge 0.24 side below, since the triangle reaches r upward but only 0.5r
        // downward.
        var центр = new Point(Bounds.Width / 2, Bounds.Height / 2 + сторона * 0.06);
        var r = сторона * 0.36;
        // Only large or path points decide the zoom, so small plain points can fall outside a
        // zoomed view and are cut off by the clip.
        var видимые = (Точки ?? []).Where(т => т.Крупно || т.Путь).Select(т => Где(т.Точка)).ToList();
        // With zero or one such point there is no spread to measure, so the full triangle is shown
        // unzoomed.
        if (видимые.Count < 2)
        {
            return (центр, r, 1, (0, 0));
        }

        (double X, double Y) середина = (видимые.Average(т => т.X), видимые.Average(т => т.Y));
        // Spread is the largest distance from the mean, in the same units as the corners, which
        // lie at distance 1.
        var разброс = видимые.Max(т => Math.Sqrt((т.X - середина.X) * (т.X - середина.X)
            + (т.Y - середина.Y) * (т.Y - середина.Y)));
        // Zoom is a whole number from 1 to 4: spread 0.5 gives 1.5 → 1, spread 0.3 gives 2.5 → 2,
        // and spread 0.1 gives 7.5 → 4. The 0.05 floor keeps a zero spread from dividing by zero.
        var лупа = Math.Clamp((int)Math.Floor(0.75 / Math.Max(0.05, разброс)), 1, 4);
        // Focus stays at the origin when there is no zoom, so the unzoomed view is always centred
        // on the triangle.
        return (центр, r, лупа, лупа > 1 ? середина : (0, 0));
    }

    /// <summary>Положение точки на экране.</summary>
    private static Point Экран(Point центр, double r, double лупа, (double X, double Y) фокус, (double X, double Y) т)
        => new(центр.X + (т.X - фокус.X) * r * лупа, центр.Y + (т.Y - фокус.Y) * r * лупа);

    protected override void OnPointerPressed(PointerPressedEventArgs событие)
    {
        base.OnPointerPressed(событие);
        // The same view is recomputed here, so click positions line up with what Render drew for
        // the current Bounds and points.
        var (центр, r, лупа, фокус) = Обзор();
        var где = событие.GetPosition(this);
        // Every point is tested, not only visible ones; the nearest marker centre within 14 px
        // wins.
        var попадание = (Точки ?? [])
            .Select(т => (Точка: т, Даль: Расстояние(Экран(центр, r, лупа, фокус, Где(т.Точка)), где)))
            .Where(п => п.Даль < 14)
            .OrderBy(п => п.Даль)
            .FirstOrDefault();
        // FirstOrDefault on a value tuple yields a tuple whose Точка is null when nothing is in
        // range, so a miss leaves the selection unchanged and the event unhandled.
        if (попадание.Точка is not null)
        {
            Выбрана = попадание.Точка.Ключ;
            событие.Handled = true;
        }
    }

    private static double Расстояние(Point а, Point б)
        => Math.Sqrt((а.X - б.X) * (а.X - б.X) + (а.Y - б.Y) * (а.Y - б.Y));

    private FormattedText Текст(string текст, double размер, IBrush? кисть, bool жирно = false)
        => new(текст, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            жирно ? Жирный : Шрифт, размер, кисть ?? Brushes.Gray);

    public override void Render(DrawingContext холст)
    {
        var (центр, r, лупа, фокус) = Обзор();
        var черта = КистьЧерты ?? Brushes.LightGray;
        // Only a solid brush gives a usable colour; a gradient or null muted brush makes the
        // derived strokes gray.
        var слабый = КистьСлабая is ISolidColorBrush сплошная ? сплошная.Color : Colors.Gray;
        var сторона = Math.Min(Bounds.Width, Bounds.Height);
        // Rectangles already claimed by text and arrows, filled in drawing order.
        var занято = new List<Rect>();
        // Marker rectangles, padded by 3 px, are computed before anything is drawn, so caption and
        // arrow placement can avoid every marker.
        var кружки = (Точки ?? []).Select(Кружок).ToList();

        // Clipping to the control keeps zoomed-in geometry and markers from spilling outside its
        // bounds.
        using (холст.PushGeometryClip(new RectangleGeometry(new Rect(Bounds.Size))))
        {
            var треугольник = new StreamGeometry();
            using (var контур = треугольник.Open())
            {
                контур.BeginFigure(Куда(Сосуд), true);
                контур.LineTo(Куда(Фонтан));
                контур.LineTo(Куда(Камнепад));
                контур.EndFigure(true);
            }
            холст.DrawGeometry(КистьФона, new Pen(черта, 1.5), треугольник);

            // Alpha 112 of 255 keeps the medians faint.
            var штрих = new Pen(new SolidColorBrush(Color.FromArgb(112, слабый.R, слабый.G, слабый.B)), 1)
            {
                DashStyle = new DashStyle([4, 4], 0)
            };
            foreach (var (от, до) in new[] { (Сосуд, Фонтан), (Фонтан, Камнепад), (Камнепад, Сосуд) })
            {
                // Each dashed line runs from the centre to the midpoint of one edge.
                холст.DrawLine(штрих, Куда((0, 0)), Куда(((от.X + до.X) / 2, (от.Y + до.Y) / 2)));
            }

            var точки = Точки ?? [];
            var путь = точки.Where(т => т.Путь).ToList();
            // The path follows list order and needs at least two points to form a line.
            if (путь.Count > 1)
            {
                var линия = new StreamGeometry();
                using (var контур = линия.Open())
                {
                    контур.BeginFigure(Куда(Где(путь[0].Точка)), false);
                    foreach (var шаг in путь.Skip(1))
                    {
                        контур.LineTo(Куда(Где(шаг.Точка)));
                    }
                    контур.EndFigure(false);
                }
                холст.DrawGeometry(null,
                    new Pen(new SolidColorBrush(Color.FromArgb(144, слабый.R, слабый.G, слабый.B)), 1.6)
                    {
                        LineJoin = PenLineJoin.Round
                    }, линия);
            }

            for (var i = 0; i < точки.Count; i++)
            {
                var т = точки[i];
                var п = Куда(Где(т.Точка));
                // The fill follows the point's dominant mode; any value other than fountain or
                // vessel gets the rockfall colour.
                var кисть = new SolidColorBrush(т.Точка.Главный switch
                {
                    Режим.Фонтан => ГлубинаМодель.ЦветФонтана,
                    Режим.Сосуд => ГлубинаМодель.ЦветСосуда,
                    _ => ГлубинаМодель.ЦветКамнепада
                });
                var рад = т.Крупно ? 6 : 3.5;
                if (т.Квадрат)
                {
                    холст.DrawRectangle(кисть, new Pen(КистьПанели ?? Brushes.White, 1.5),
                        new Rect(п.X - рад, п.Y - рад, рад * 2, рад * 2), 2, 2);
                }
                else
                {
                    холст.DrawEllipse(кисть, new Pen(КистьПанели ?? Brushes.White, т.Крупно ? 1.5 : 1), п, рад, рад);
                }

                if (т.Ключ == Выбрана)
                {
                    // The selection ring sits 4 px outside the marker.
                    холст.DrawEllipse(null, new Pen(КистьТекста ?? Brushes.Black, 2), п, рад + 4, рад + 4);
                }

                // На длинном пути подписана каждая вторая точка, последняя и выбранная.
                if (т.Подпись.Length > 0 && (!т.Путь || путь.Count <= 8 || путь.IndexOf(т) % 2 == 0
                    || т == путь[^1] || т.Ключ == Выбрана))
                {
                    // Text is strong for the selected point or the last path point and muted
                    // otherwise; it is bold for square or selected points.
                    var подпись = Текст(т.Подпись, т.Крупно ? 11.5 : 10.5,
                        т.Ключ == Выбрана || т.Путь && т == путь[^1] ? КистьТекста : КистьСлабая,
                        т.Квадрат || т.Ключ == Выбрана);
                    // The label starts 3 px right of the marker, with its bottom just above the
                    // marker centre. Поставить moves it down if an earlier label is in the way.
                    холст.DrawText(подпись, Поставить(new Point(п.X + рад + 3, п.Y - подпись.Height + 2),
                        new Size(подпись.Width, подпись.Height)));
                }
            }
        }

        // Corner captions appear only in the full view; the hint, arrows and mini-map appear only
        // when zoomed.
        if (лупа == 1)
        {
            // Text-side values are 0 for centred (top), 1 for running right from the left corner,
            // and -1 for ending at the right corner.
            Угол(Сосуд, "Сосуд", "копится или гасится", ГлубинаМодель.ЦветСосуда, 0, ГлубинаЗначки.Сосуд);
            Угол(Камнепад, "Камнепад", "формы нет", ГлубинаМодель.ЦветКамнепада, 1, ГлубинаЗначки.Камнепад);
            Угол(Фонтан, "Фонтан", "проходит насквозь, повторяется", ГлубинаМодель.ЦветФонтана, -1, ГлубинаЗначки.Фонтан);
            return;
        }

        var подсказка = Текст($"крупнее ×{лупа:0} · целый — в углу", 11, КистьСлабая);
        холст.DrawText(подсказка, new Point(6, 4));
        // The hint is claimed first, so the arrows avoid it.
        занято.Add(new Rect(6, 4, подсказка.Width, подсказка.Height));
        Стрелка(Сосуд, "сосуд", ГлубинаМодель.ЦветСосуда, ГлубинаЗначки.Сосуд);
        Стрелка(Камнепад, "камнепад", ГлубинаМодель.ЦветКамнепада, ГлубинаЗначки.Камнепад);
        Стрелка(Фонтан, "фонтан", ГлубинаМодель.ЦветФонтана, ГлубинаЗначки.Фонтан);

        // Целый треугольник в углу и круг того, что сейчас видно.
        var карта = new Point(Bounds.Width - 34, 34);
        // The mini-map triangle has radius 24 around a point 34 px in from the top-right corner.
        var малый = new StreamGeometry();
        using (var контур = малый.Open())
        {
            контур.BeginFigure(new Point(карта.X + Сосуд.X * 24, карта.Y + Сосуд.Y * 24), true);
            контур.LineTo(new Point(карта.X + Фонтан.X * 24, карта.Y + Фонтан.Y * 24));
            контур.LineTo(new Point(карта.X + Камнепад.X * 24, карта.Y + Камнепад.Y * 24));
            контур.EndFigure(true);
        }
        холст.DrawGeometry(КистьФона, new Pen(new SolidColorBrush(слабый), 0.8), малый);
        // The ring shows the zoomed area around the focus: its radius is 28.8/zoom, so zoom 2
        // gives 14.4 px.
        холст.DrawEllipse(null, new Pen(КистьТекста ?? Brushes.Black, 0.8),
            new Point(карта.X + фокус.X * 24, карта.Y + фокус.Y * 24), 24 / лупа * 1.2, 24 / лупа * 1.2);

        // Captures this render's view values so every helper maps points the same way.
        Point Куда((double X, double Y) т) => Экран(центр, r, лупа, фокус, т);

        Rect Кружок(ТочкаНаТреугольнике т)
        {
            var п = Куда(Где(т.Точка));
            var рад = (т.Крупно ? 6 : 3.5) + 3;
            return new Rect(п.X - рад, п.Y - рад, рад * 2, рад * 2);
        }

        bool Перекрыто(Rect место)
            => кружки.Any(к => к.Intersects(место)) || занято.Any(з => з.Intersects(место));

        // Подпись сдвигается вниз, пока не найдёт свободное место.
        Point Поставить(Point где, Size размер)
        {
            var место = new Rect(где, размер);
            var сдвигов = 0;
            // After at most 6 shifts of one label height, the label is placed and claimed even if
            // it still overlaps.
            while (сдвигов < 6 && занято.Any(з => з.Intersects(место)))
            {
                место = место.Translate(new Vector(0, размер.Height));
                сдвигов++;
            }
            занято.Add(место);
            return место.TopLeft;
        }

        void РисоватьЗначок(ViewModels.Значок значок, double x, double y, double размер, Color цвет)
        {
            // The icon figure is scaled by size/24, so a 24-unit drawing fills the given size, and
            // is then moved to (x, y).
            using (холст.PushTransform(Matrix.CreateScale(размер / 24, размер / 24) * Matrix.CreateTranslation(x, y)))
            {
                холст.DrawGeometry(null, new Pen(new SolidColorBrush(цвет), 2.2)
                {
                    LineCap = PenLineCap.Round,
                    LineJoin = PenLineJoin.Round
                }, значок.Рисунок);
            }
        }

        // Название и смысл угла; сторонаТекста: 0 — по центру, 1 — вправо, -1 — влево.
        void Угол((double X, double Y) в, string имя, string смысл, Color цвет, int сторонаТекста, ViewModels.Значок значок)
        {
            var точка = Экран(центр, r, 1, (0, 0), в);
            if (лупа > 1)
            {
                точка = new Point(центр.X + в.X * r, центр.Y + в.Y * r);
            }

            var заголовок = Текст(имя, 13, new SolidColorBrush(цвет), true);
            var пояснение = Текст(смысл, 11, КистьСлабая);
            // Left captions are right-aligned to the corner, right captions start at it, and the
            // top caption is centred on it.
            var x = сторонаТекста < 0 ? точка.X - Math.Max(заголовок.Width, пояснение.Width)
                : сторонаТекста > 0 ? точка.X : точка.X - заголовок.Width / 2;
            var xп = сторонаТекста < 0 ? точка.X - пояснение.Width
                : сторонаТекста > 0 ? точка.X : точка.X - пояснение.Width / 2;
            // The top corner has negative Y, so its caption goes above it; the bottom corners'
            // captions start 8 px below them.
            var y = в.Y < 0 ? точка.Y - заголовок.Height - пояснение.Height - 6 : точка.Y + 8;
            var xз = сторонаТекста < 0 ? точка.X - заголовок.Width : x;

            // Up to 8 steps of 7 px move the caption away from the triangle, stopping early if the
            // next step would leave the control at the top or bottom.
            for (var попытка = 0; попытка < 8 && Перекрыто(Рамка()); попытка++)
            {
                var новый = y + (в.Y < 0 ? -7 : 7);
                if (новый < 0)
                {
                    break;
                }
                if (новый + Рамка().Height > Bounds.Height)
                {
                    break;
                }
                y = новый;
            }

            // The final spot is claimed even if it still overlaps, so later text avoids it.
            занято.Add(Рамка());
            холст.DrawText(заголовок, new Point(xз, y));
            РисоватьЗначок(значок, xз - 19, y + (заголовок.Height - 15) / 2, 15, цвет);
            холст.DrawText(пояснение, new Point(xп, y + заголовок.Height - 1));

            Rect Рамка()
            {
                // The frame includes the 19 px icon gap left of the title as well as both text
                // lines.
                var левый = Math.Min(xз - 19, xп);
                var правый = Math.Max(xз + заголовок.Width, xп + пояснение.Width);
                return new Rect(левый, y, правый - левый, заголовок.Height - 1 + пояснение.Height);
            }
        }

        // Стрелка к углу, оставшемуся за краем увеличенного обзора.
        void Стрелка((double X, double Y) в, string имя, Color цвет, ViewModels.Значок значок)
        {
            var dx = в.X - фокус.X;
            var dy = в.Y - фокус.Y;
            // The 0.01 floor avoids dividing by zero when the focus sits exactly on a corner.
            var d = Math.Max(0.01, Math.Sqrt(dx * dx + dy * dy));
            var т = Текст("→ " + имя, 12, new SolidColorBrush(цвет), true);
            // Arrows start at a ring 0.42 of the side from the control centre, near the edge, in
            // the direction from the focus to the corner.
            var радиус = сторона * 0.42;

            Point Позиция(double к)
                => new(Bounds.Width / 2 + dx / d * к - т.Width / 2, Bounds.Height / 2 + dy / d * к - т.Height / 2);

            // The place includes 18 px on the left for the icon.
            Rect Место(Point п) => new(п.X - 18, п.Y, т.Width + 18, т.Height);

            var лучший = радиус;
            // Candidates are tried in the order radius, +10, −10, +20, −20 … ±80, which is 17 in
            // all. The first that fits and overlaps nothing wins, and if none does, the arrow
            // stays at the base radius.
            foreach (var к in Enumerable.Range(1, 8)
                         .SelectMany(ш => new double[] { радиус + ш * 10, радиус - ш * 10 })
                         .Prepend(радиус))
            {
                var м = Место(Позиция(к));
                if (Влезает(м) && !Перекрыто(м))
                {
                    лучший = к;
                    break;
                }
            }

            var где = Позиция(лучший);
            занято.Add(Место(где));
            холст.DrawText(т, где);
            РисоватьЗначок(значок, где.X - 18, где.Y + (т.Height - 14) / 2, 14, цвет);
        }

        bool Влезает(Rect м)
            => м.X >= 0 && м.Y >= 0 && м.Right <= Bounds.Width && м.Bottom <= Bounds.Height;
    }
}
