/*
 * Wraps an Avalonia DrawingContext in short drawing helpers for vehicle illustrations and keeps a
 * palette of shared brushes. The constructor takes one body color and, by its brightness, derives
 * the body brush, an optional outline and two shade brushes, so Кузов and ПрямК paint every body
 * the same way. Path strings are parsed once into a process-wide cache that all instances and arcs
 * reuse. Рисунок pairs a bounding rectangle with a callback that draws on a Холст.
 */
using Avalonia;
using Avalonia.Media;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace CybeRio.App.Views;

/// <summary>Холст иллюстраций транспорта: кузов заливается своим цветом, остальные детали — общими кистями.</summary>
internal sealed class Холст
{
    /// <summary>
    /// Every draw call goes to this context, so an instance is only usable while the context it was
    /// built with is.
    /// </summary>
    private readonly DrawingContext _dc;

    public Холст(DrawingContext dc, Color кузов)
    {
        _dc = dc;
        К = new SolidColorBrush(кузов);
        // Weighted brightness scaled to 0..1: white (255,255,255) gives 1.0 and gets the
        // light-body outline, while (40,40,40) gives about 0.157 and counts as dark.
        double яркость = (0.299 * кузов.R + 0.587 * кузов.G + 0.114 * кузов.B) / 255;
        bool тёмныйКузов = яркость < 0.26;
        // обводка кузова: серая на светлом и на тёмном кузове, на среднем её нет.
        Контур = яркость > 0.72
            ? new Pen(Кисть("#9A9890"), 0.8)
            : тёмныйКузов ? new Pen(Кисть("#6E7378"), 0.8) : null;
        // светотень кузова: на тёмном — полупрозрачный белый, на остальных — полупрозрачный чёрный.
        Светотень = new SolidColorBrush(тёмныйКузов ? Color.FromArgb(56, 255, 255, 255) : Color.FromArgb(71, 0, 0, 0));
        СветотеньСлабая = new SolidColorBrush(тёмныйКузов ? Color.FromArgb(39, 255, 255, 255) : Color.FromArgb(50, 0, 0, 0));
    }

    public IBrush К { get; }
    /// <summary>
    /// Static brushes are created once and shared by every canvas; only К, Контур and the two shade
    /// brushes depend on the body color.
    /// </summary>
    public static readonly IBrush Тёмный = Кисть("#2C2C2C");
    public static readonly IBrush Стекло = Кисть("#CFD9E1");
    public static readonly IBrush Сталь = Кисть("#8D9297");
    public static readonly IBrush Двигатель = Кисть("#4A4E53");
    public static readonly IBrush Фара = Кисть("#F4F1DC");
    public static readonly IBrush Фонарь = Кисть("#C0392B");
    public static readonly IBrush Шина = Кисть("#1C1C1C");
    public static readonly IBrush Обод = Кисть("#C9CDD1");
    public static readonly IBrush Ступица = Кисть("#6F747A");
    public static readonly IBrush Блик = Кисть("#E6E8EA");
    public static readonly IBrush Бак = Кисть("#B9BDC1");
    public static readonly IBrush Хром = Кисть("#D7DADD");
    public static readonly IBrush Алюминий = Кисть("#A9ADB2");
    public static readonly IBrush Труба = Кисть("#9AA0A6");
    public static readonly IBrush Цилиндр = Кисть("#5F6469");
    public static readonly IBrush Рама = Кисть("#3A3A3A");
    public static readonly IBrush Диск = Кисть("#8A8F95");
    public static readonly IBrush ДискМото = Кисть("#E4E6E8");
    public static readonly IBrush Спица = Кисть("#A9ADB2");
    public static readonly IBrush Тень = new SolidColorBrush(Color.FromArgb(31, 0, 0, 0));
    public static readonly IBrush Затемнение = new SolidColorBrush(Color.FromArgb(36, 0, 0, 0));
    public static readonly IBrush ЗатемнениеСильное = new SolidColorBrush(Color.FromArgb(41, 0, 0, 0));
    public static readonly IBrush Обвес = new SolidColorBrush(Color.FromArgb(128, 44, 44, 44));
    public static readonly IBrush Вода = new SolidColorBrush(Color.FromArgb(41, 80, 140, 200));
    public static readonly IBrush Волна = new SolidColorBrush(Color.FromArgb(140, 80, 140, 200));
    public static readonly IBrush Днище = new SolidColorBrush(Color.FromArgb(64, 0, 0, 0));
    public static readonly IBrush Огонь = Кисть("#2E9E4F");
    public static readonly IBrush Блеск = new SolidColorBrush(Color.FromArgb(89, 255, 255, 255));

    public IPen? Контур { get; }

    public IBrush Светотень { get; }
    public IBrush СветотеньСлабая { get; }

    /// <summary>
    /// Each call makes a new brush; the palette fields call it once, when the type is initialized.
    /// </summary>
    public static IBrush Кисть(string код) => new SolidColorBrush(Color.Parse(код));
    /// <summary>Числа инвариантной культурой: дробная запятая и пробел в тысячах — не в пути SVG.</summary>
    public static string Ф(FormattableString строка) => FormattableString.Invariant(строка);

    // SVG-пути иллюстраций разбираются один раз и живут навсегда: перерисовка холста не строит геометрии заново.
    private static readonly ConcurrentDictionary<string, Geometry> _геометрии = new();
    public static Geometry Г(string путь) => _геометрии.GetOrAdd(путь, Geometry.Parse);
    /// <summary>
    /// Caps are flat unless кругло is set, and joins are always mitred; Линия defaults to round
    /// caps, Дуга to flat.
    /// </summary>
    public IPen Перо(IBrush кисть, double толщина, bool кругло = false) => new Pen(кисть, толщина,
        lineCap: кругло ? PenLineCap.Round : PenLineCap.Flat, lineJoin: PenLineJoin.Miter);
    public void Путь(string путь, IBrush заливка, IPen? перо = null) => _dc.DrawGeometry(заливка, перо, Г(путь));
    /// <summary>
    /// Body shapes use the body brush and the brightness-chosen outline, which is null for
    /// mid-brightness bodies, so those are drawn with no stroke.
    /// </summary>
    public void Кузов(string путь) => _dc.DrawGeometry(К, Контур, Г(путь));
    public void Круг(double cx, double cy, double r, IBrush заливка, IPen? перо = null) => _dc.DrawEllipse(заливка, перо, new Avalonia.Point(cx, cy), r, r);
    public void Эллипс(double cx, double cy, double rx, double ry, IBrush заливка) => _dc.DrawEllipse(заливка, null, new Avalonia.Point(cx, cy), rx, ry);
    /// <summary>
    /// The single rx value is used for both corner radii.
    /// </summary>
    public void Прям(double x, double y, double w, double h, double rx, IBrush заливка, IPen? перо = null) => _dc.DrawRectangle(заливка, перо, new Rect(x, y, w, h), rx, rx);
    public void ПрямК(double x, double y, double w, double h, double rx = 0) => _dc.DrawRectangle(К, Контур, new Rect(x, y, w, h), rx, rx);
    public void Линия(double x1, double y1, double x2, double y2, IBrush кисть, double толщина, bool кругло = true) => _dc.DrawLine(Перо(кисть, толщина, кругло), new Avalonia.Point(x1, y1), new Avalonia.Point(x2, y2));
    /// <summary>Точка окружности по углу в градусах; ось Y экрана направлена вниз.</summary>
    internal static (double x, double y) ТочкаДуги(double cx, double cy, double R, double a)
        => (cx + R * Math.Cos(a * Math.PI / 180), cy - R * Math.Sin(a * Math.PI / 180));
    /// <summary>Дуга между углами в градусах.</summary>
    public void Дуга(double cx, double cy, double R, double a0, double a1, IBrush кисть, double толщина, bool кругло = false)
    {
        // Angles are counter-clockwise from the +X axis; subtracting the sine maps them to the
        // downward screen Y, so 90° lands at (cx, cy−R), above the centre.
        var (ax, ay) = ТочкаДуги(cx, cy, R, a0);
        var (bx, by) = ТочкаДуги(cx, cy, R, a1);
        // Large-arc 0 and sweep 1 give the short arc, drawn clockwise on screen: with cx=cy=0,
        // R=10, a0=90 and a1=0 it runs from (0,−10) to (10,0). Endpoints are rounded to two
        // decimals in the invariant culture, and each distinct path string adds its own cache
        // entry.
        _dc.DrawGeometry(null, Перо(кисть, толщина, кругло), Г(Ф($"M{ax:0.##} {ay:0.##} A{R} {R} 0 0 1 {bx:0.##} {by:0.##}")));
    }
    /// <summary>
    /// Disposing the returned state restores the previous transform; Обрезка works the same way for
    /// the clip.
    /// </summary>
    public DrawingContext.PushedState Сдвиг(Matrix м) => _dc.PushTransform(м);
    /// <summary>
    /// The clip path goes through the same geometry cache as drawn paths.
    /// </summary>
    public DrawingContext.PushedState Обрезка(string путь) => _dc.PushGeometryClip(Г(путь));
}

/// <summary>Рисунок: его область и способ нарисовать на холсте.</summary>
internal sealed record Рисунок(Rect Окно, Action<Холст> Нарисовать);
