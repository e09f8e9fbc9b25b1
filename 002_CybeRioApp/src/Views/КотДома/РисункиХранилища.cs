/*
 * Draws the items the cat stores in the warehouse onto an Avalonia DrawingContext, one item at a
 * time, sized from its length in 48-unit cells. Нарисовать is the only entry point: it sends
 * coins, safes and the vertical тележка2 to drawers that handle orientation themselves. Every
 * other vertical item longer than one cell is rotated and drawn with the horizontal code. Path
 * data is built as invariant-culture text and parsed once through a shared cache, so equal strings
 * reuse one Geometry object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Media;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

// Предметы, которые кот складывает на склад.
public static class РисункиХранилища
{
    /// <summary>
    /// Cache of parsed geometries keyed by their path text; only Г reads or adds entries, and
    /// nothing removes them.
    /// </summary>
    private static readonly Dictionary<string, Geometry> _геометрии = new();

    /// <summary>
    /// Invariant culture keeps decimal points as dots, as path syntax needs; a comma-decimal
    /// culture would produce text that does not parse as the intended path.
    /// </summary>
    private static string И(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);

    private static Geometry Г(string d)
    {
        if (!_геометрии.TryGetValue(d, out var g)) _геометрии[d] = g = Geometry.Parse(d);
        return g;
    }

    /// <summary>
    /// Opacity is applied only to solid brushes by copying their colour; any other brush is
    /// returned unchanged and the opacity argument has no effect on it.
    /// </summary>
    private static Pen Перо(IBrush кисть, double w, double прозрачность = 1)
    {
        IBrush b = кисть is SolidColorBrush s && прозрачность < 1 ? new SolidColorBrush(s.Color, прозрачность) : кисть;
        return new Pen(b, w, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round, miterLimit: 10);
    }

    private static IBrush Бледно(SolidColorBrush кисть, double прозрачность) => new SolidColorBrush(кисть.Color, прозрачность);

    /// <summary>
    /// cx is the horizontal centre and y is the baseline: the text is shifted left by half its
    /// width and up by its baseline offset.
    /// </summary>
    private static void Текст(DrawingContext dc, string текст, double cx, double y,
        double размер, IBrush кисть, bool жирный = true)
    {
        var fmt = Облик.Текст(текст, размер, кисть, жирный ? FontWeight.Bold : FontWeight.Regular);
        dc.DrawText(fmt, new Point(cx - fmt.Width / 2, y - fmt.Baseline));
    }

    public static void Нарисовать(DrawingContext dc, ПредметХранилища p, Палитра п,
        Тема тема, bool победа)
    {
        // One grid cell is 48 units, so an item with Len 3 spans L = 144.
        const double с = 48.0;
        double L = p.Len * с;
        var линия = Перо(п.Кисть("line"), 1.6);

        // These kinds draw both orientations in their own coordinates, so they return before the
        // rotation below.
        if (p.Вид is "монеты" or "копейки") { Монеты(dc, p, п, с, L, линия); return; }
        if (p.Вид == "сейф") { Сейф(dc, p, п, с, L, линия); return; }
        if (p.Вид == "тележка2" && !p.Гор) { ТележкаВертикальная(dc, p, п, L, линия); return; }

        if (!p.Гор && p.Len > 1)
        {
            // Rotating by a quarter turn maps (x, y) to (−y, x), and the shift by one cell then
            // gives (48 − y, x): the horizontal drawing runs down the y axis and its 0..48 height
            // lands back in the 0..48 column.
            using (dc.PushTransform(Matrix.CreateRotation(Math.PI / 2) * Matrix.CreateTranslation(с, 0)))
                Горизонтально(dc, p, п, с, L, линия, тема, победа);
            return;
        }
        Горизонтально(dc, p, п, с, L, линия, тема, победа);
    }

    /// <summary>
    /// Reached with horizontal items and with rotated vertical ones. Any kind not named here,
    /// including the horizontal тележка2, falls through to Тележка.
    /// </summary>
    private static void Горизонтально(DrawingContext dc, ПредметХранилища p, Палитра п,
        double c, double L, Pen o, Тема тема, bool победа)
    {
        if (p.Вид == "купюры") { Купюры(dc, п, L, o); return; }
        if (p.Вид == "витрина") { Витрина(dc, п, o); return; }
        Тележка(dc, p, п, L, o, тема, победа);
    }

    private static void Монеты(DrawingContext dc, ПредметХранилища p, Палитра п, double c, double L, Pen o)
    {
        bool копейка = p.Вид == "копейки";
        var ink = п.Кисть("ink");
        var line = п.Кисть("line");
        var металл = п.Кисть(копейка ? "metal" : "coin");
        var внутр = п.Кисть(копейка ? "paper" : "золото");
        string лицо = копейка ? "1к" : "₽";

        // Column tops are offset 9, 15 and 12 in turn, so neighbouring stacks have different
        // heights.
        int[] кирпичи = [9, 15, 12];
        for (int k = 0; k < p.Len; k++)
        {
            // k-я монета: горизонтально — идёт вправо по x, вертикально — вниз по y.
            double x0 = p.Гор ? k * c : 0, y0 = p.Гор ? 0 : k * c;
            // All columns end at y0 + 41. For k = 0, fy = 9 and h = 32, giving a column 28 wide
            // centred at x0 + 24.
            double fx = x0 + 24, fy = y0 + кирпичи[k % 3], fb = y0 + 41, h = fb - fy;
            // Outline: left side down, lower half-ellipse 14 by 5 across to the right side, then
            // back up.
            var столб = Г(И($"M{fx - 14.0} {fy} v{h} a14 5 0 0 0 28 0 v-{h}"));
            dc.DrawGeometry(металл, o, столб);
            dc.DrawGeometry(Бледно(ink, 0.12), null, столб);
            var ребро = Перо(line, 1.1, 0.55);
            // Rim lines every 4.5 units while above the bottom: for h = 32 they fall at 13.5, 18,
            // 22.5, 27, 31.5 and 36.
            for (double y = fy + 4.5; y < fb - 1; y += 4.5)
                dc.DrawGeometry(null, ребро, Г(И($"M{fx - 14.0} {y} a14 5 0 0 0 28 0")));
            dc.DrawEllipse(металл, o, new Point(fx, fy), 14, 5);
            using (dc.PushOpacity(0.95)) dc.DrawEllipse(внутр, Перо(line, 0.8), new Point(fx, fy), 10.5, 3.4);
            Текст(dc, лицо, fx, fy + 2.4, 7, ink);
        }

        // Резонанс: дуги над стопкой.
        double pull = p.Гор ? L : c;
        // The arcs sit at the right edge of the first row: the full length when horizontal, one
        // cell when vertical.
        if (p.Резонанс != null)
            dc.DrawGeometry(null, Перо(п.Кисть("stamp"), 1.6),
                Г(И($"M{pull - 9.0} 6 q5 5 0 10 M{pull - 5.0} 3 q8 8 0 16")));
    }

    private static void Купюры(DrawingContext dc, Палитра п, double L, Pen o)
    {
        // The front face runs from x = 6 to w = L − 13, with a 7-unit depth offset. For L = 96, w
        // = 83, and the front spans y 24 to 41.
        double полн = L, тень = 7, пачка = 17, низ = 41, w = полн - 6 - тень;
        var ink = п.Кисть("ink");
        var line = п.Кисть("line");
        var pass = п.Кисть("pass");
        var paper = п.Кисть("paper");

        dc.DrawGeometry(pass, o, Г(И($"M6 {пачка + тень} h{w - 6} v{низ - пачка - тень} h-{w - 6}z")));

        // Тень складки.
        var тГео = Г(И($"M{w} {пачка + тень} l{тень} -{тень} v{низ - пачка - тень} l-{тень} {тень}z"));
        dc.DrawGeometry(pass, o, тГео);
        dc.DrawGeometry(Бледно(ink, 0.18), null, тГео);

        var мелко = Перо(line, 1, 0.45);
        // Only positions above низ − 2 = 39 are drawn, so of these four rows the last one, 41.5,
        // is dropped.
        foreach (double y in new[] { пачка + тень + 4, пачка + тень + 8.5, пачка + тень + 13, пачка + тень + 17.5 })
            if (y < низ - 2)
                dc.DrawGeometry(null, мелко, Г(И($"M8 {y} h{w - 10} M{w + 1.5} {y - 1.5} l{тень - 3} -{тень - 3}")));

        // 100 на лице.
        var лицо = Г(И($"M6 {пачка + тень} l{тень} -{тень} h{w - 6} l-{тень} {тень}z"));
        dc.DrawGeometry(pass, o, лицо);
        dc.DrawGeometry(Бледно(paper, 0.22), null, лицо);
        double fy = пачка + тень - 3;
        // The shift by fy * 0.466 is applied before the skew, which moves x by an amount
        // proportional to y in the opposite direction. At height fy the two offset each other, so
        // the ellipse slants without drifting from полн * 0.3.
        using (dc.PushTransform(Matrix.CreateTranslation(fy * 0.466, 0) * Matrix.CreateSkew(-0.4363323129985824, 0)))
            dc.DrawEllipse(null, Перо(line, 1, 0.65), new Point(полн * 0.3, fy), 8, 3.2);
        Текст(dc, "100", полн * 0.3 + 3, пачка + тень - 1, 6.5, ink);

        // Корешок: скат от лица в пачку.
        double kx = полн / 2 - 5, kw = 10;
        // The band is 10 wide and centred on the length. It is drawn after the face so it covers
        // it, with a slanted top and a front rectangle.
        dc.DrawGeometry(paper, o, Г(И($"M{kx} {пачка + тень} l{тень} -{тень} h{kw} l-{тень} {тень}z")));
        dc.DrawRectangle(paper, o, new Rect(kx, пачка + тень, kw, низ - пачка - тень));
        dc.DrawGeometry(null, Перо(line, 1, 0.3),
            Г(И($"M{kx + kw / 2} {пачка + тень + 5} v{низ - пачка - тень - 10}")));
    }

    private static void Сейф(DrawingContext dc, ПредметХранилища p, Палитра п, double c, double L, Pen o)
    {
        // Width and height swap with orientation, so a vertical safe of Len 2 is 48 by 96.
        double w = p.Гор ? L : c, h = p.Гор ? c : L;
        var ink = п.Кисть("ink");
        var line = п.Кисть("line");
        var metal = п.Кисть("metal");

        dc.DrawRectangle(п.Кисть("safe"), o, new RoundedRect(new Rect(4, 3, w - 8, h - 7), 4));
        dc.DrawRectangle(null, Перо(line, 1, 0.6), new RoundedRect(new Rect(9, 8, w - 18, h - 17), 3));

        // The dial sits 6 units right of centre, and the handle is drawn 14 units left of centre.
        double cx = w / 2 + 6, cy = h / 2;
        dc.DrawEllipse(metal, o, new Point(cx, cy), 7.5, 7.5);
        dc.DrawEllipse(ink, null, new Point(cx, cy), 2, 2);
        var спица = Перо(line, 1);
        // Eight ticks at 45° steps, each from radius 5 to 7 around the dial.
        for (int k = 0; k < 8; k++)
        {
            double s = Math.Sin(k * Math.PI / 4), co = Math.Cos(k * Math.PI / 4);
            dc.DrawLine(спица, new Point(cx + co * 5, cy + s * 5), new Point(cx + co * 7, cy + s * 7));
        }

        dc.DrawRectangle(metal, o, new RoundedRect(new Rect(w / 2 - 14, h / 2 - 7, 5, 14), 2.5));
        // Hinges stay a fixed distance from the top and bottom edges, and the feet are drawn just
        // below the body.
        dc.DrawRectangle(metal, o, new Rect(4, 12, 3, 6));
        dc.DrawRectangle(metal, o, new Rect(4, h - 22, 3, 6));
        dc.DrawRectangle(ink, null, new Rect(9, h - 4, 6, 3));
        dc.DrawRectangle(ink, null, new Rect(w - 15, h - 4, 6, 3));
    }

    /// <summary>
    /// Uses fixed coordinates inside one cell and ignores the item length.
    /// </summary>
    private static void Витрина(DrawingContext dc, Палитра п, Pen o)
    {
        var line = п.Кисть("line");
        dc.DrawGeometry(п.Кисть("wood"), o,
            Г("M6 22 v-9 a10 10 0 0 1 10-10 h16 a10 10 0 0 1 10 10 v9 M9 34 h30"));
        dc.DrawRectangle(п.Кисть("wood-dark"), null, new Rect(9, 33, 30, 3));
        dc.DrawRectangle(Бледно(п.Кисть("ice"), 0.55), o, new RoundedRect(new Rect(11, 7, 26, 27), 2.5));
        dc.DrawGeometry(null, Перо(п.Кисть("paper"), 2, 0.85), Г("M19 13 H24 L27 19 L30 13 H35"));
        dc.DrawGeometry(п.Кисть("stamp"), o, Г("M14 28 q5 3 9 0 q4 -3 9 0 q4 3 9 0 q4 -3 9 0 v5 h-36z"));
        dc.DrawGeometry(null, Перо(line, 1.4), Г("M16 7 l-4 -7 M24 7 l-4 -7 M32 7 l-4 -7"));
    }

    /// <summary>
    /// The sack is 30 high and stands on yb at horizontal centre cx, with a rouble sign drawn near
    /// its bottom.
    /// </summary>
    private static void Мешок(DrawingContext dc, Палитра п, Pen o, double cx, double yb)
    {
        var line = п.Кисть("line");
        dc.DrawGeometry(п.Кисть("wood"), o,
            Г(И($"M{cx} {yb - 30} c-10 3 -14 10 -14 18 c0 8 6 12 14 12 c8 0 14 -4 14 -12 c0 -8 -4 -15 -14 -18z")));
        dc.DrawGeometry(null, Перо(line, 1.6), Г(И($"M{cx - 5} {yb - 27} q5 -3 10 0")));
        Текст(dc, "₽", cx, yb - 9, 10, п.Кисть("paper"));
    }

    /// <summary>
    /// The base bar and wheels are at the bottom of the length L. Sacks stand at 31-unit steps
    /// upward from the bar: for L = 96 their bottoms are at 78 and 47.
    /// </summary>
    private static void ТележкаВертикальная(DrawingContext dc, ПредметХранилища p, Палитра п, double L, Pen o)
    {
        var ink = п.Кисть("ink");
        var line = п.Кисть("line");
        var metal = п.Кисть("metal");
        dc.DrawGeometry(metal, o, Г(И($"M6 {L - 18} h36 v5 h-36z")));
        // The handle rises from the bar at x = 9 to y = 10, then curls right.
        dc.DrawGeometry(null, Перо(line, 2.2), Г(И($"M9 {L - 18} v-{L - 28} q0 -4 4 -4 h6")));
        foreach (double wy in new[] { 14.0, 34 })
        {
            dc.DrawEllipse(metal, o, new Point(wy, L - 7), 5.5, 5.5);
            dc.DrawEllipse(ink, null, new Point(wy, L - 7), 1.6, 1.6);
        }
        // Мешки стоят вдоль бруса.
        for (int k = 0; k < p.Len; k++) Мешок(dc, п, o, 27, L - 18 - k * 31);
    }

    private static void Тележка(DrawingContext dc, ПредметХранилища p, Палитра п,
        double L, Pen o, Тема тема, bool победа)
    {
        double w = L;
        // Only the kind "тележка" carries the cat and the sheet. Every other kind that reaches
        // here carries one sack per cell.
        bool с_котом = p.Вид == "тележка";
        var ink = п.Кисть("ink");
        var line = п.Кисть("line");
        var metal = п.Кисть("metal");

        // Кузов и ручка.
        dc.DrawGeometry(metal, o, Г(И($"M9 25 h{w - 16} l-2 9 h{-(w - 20)}z")));
        dc.DrawGeometry(null, Перо(line, 2.2), Г(И($"M9 25 h{w - 16}")));
        // Wheels sit 17 from the left end and 15 from the right end, so they follow the length.
        foreach (double wx in new[] { 17.0, w - 15 })
        {
            dc.DrawEllipse(metal, o, new Point(wx, 40), 6, 6);
            dc.DrawEllipse(ink, null, new Point(wx, 40), 1.8, 1.8);
        }
        dc.DrawGeometry(null, Перо(line, 2.2), Г(И($"M{w - 7} 25 q6 -4 5 -16 h-6")));

        if (с_котом)
        {
            // The cat pose is mirrored within a 48-wide cell before Рисовальщик.ВКвадрат is
            // applied. The pose is "рад" on victory and "сидит" otherwise.
            using (dc.PushTransform(Matrix.CreateScale(-1, 1) * Matrix.CreateTranslation(48, 0)
                * Рисовальщик.ВКвадрат(7, -3, 29)))
                Рисовальщик.Слои(dc, тема.Кот.Поза(победа ? "рад" : "сидит"), п, null);
            dc.DrawGeometry(п.Кисть("paper"), o,
                Г(И($"M{w / 2 - 12} 25 v-17 l3 2 l3 -2 l3 2 l3 -2 l3 2 l3 -2 l3 2 l3 -2 v17z")));
            dc.DrawGeometry(null, Перо(line, 1.2, 0.7),
                Г(И($"M{w / 2 - 8} 14 h14 M{w / 2 - 8} 18 h10 M{w / 2 - 8} 22 h12")));
            dc.DrawEllipse(null, Перо(п.Кисть("stamp"), 1.4, 0.9), new Point(w / 2 + 6, 20), 4, 4);
        }
        else
        {
            // Sacks are spaced evenly from x = 24 to w − 24. For Len 3 they stand at 24, 72 and
            // 120. Max keeps Len 1 from dividing by zero and puts its single sack at 24.
            for (int k = 0; k < p.Len; k++)
                Мешок(dc, п, o, 24 + k * (w - 48) / Math.Max(1, p.Len - 1), 26);
        }
    }
}
