/*
 * Draws a grid-placed label as one tag or a chain of joined tags, and turns pointer input into
 * selection and single-cell move requests. The host floor supplies the cell size, palette, current
 * selection and the Ход callback; this control reads them and calls Выбрать and Ход. The on-screen
 * position is always 6 + cell × cell size, applied through a TranslateTransform, and it animates
 * only while Плавность has attached the position transitions. Drag state remembers the pointer,
 * the press point and whether a move was already sent, so one drag makes at most one move.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>Ярлык склейки: одна бирка на слог или несколько сцепленных бирок на слово;
/// выбирается наведением и щелчком, сдвигается протяжкой на одну клетку.</summary>
public sealed class ЯрлыкКонтрол : Control
{
    public readonly string Id, Текст;
    public readonly int W;
    public int X, Y;
    public readonly TranslateTransform Позиция = new();

    private readonly ПолСклейкиКонтрол _пол;
    private readonly Transitions _переходы;
    /// <summary>Курсор тянет ярлык: (id указателя, где нажали, сдвиг сообщен).</summary>
    private (int idПоинтера, double x, double y, bool сдвинут)? _тяга;
    /// <summary>
    /// Shared by all instances and keyed by path text, so each distinct path is parsed once;
    /// entries are never removed.
    /// </summary>
    private static readonly Dictionary<string, Geometry> _геометрии = new();

    private static Geometry Г(string d)
        => _геометрии.TryGetValue(d, out var g) ? g : _геометрии[d] = Geometry.Parse(d);
    /// <summary>
    /// Formats numbers with the invariant culture so path data always uses a dot, for example 4.5
    /// rather than 4,5, which Geometry.Parse would misread.
    /// </summary>
    private static string И(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);

    public ЯрлыкКонтрол(ПолСклейкиКонтрол пол, ЯрлыкСклейки я)
    {
        _пол = пол;
        Id = я.Id; Текст = я.Текст; W = я.W; X = я.X; Y = я.Y;
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;
        RenderTransform = Позиция;
        // Kept apart from Transitions so Плавность can attach or detach them; the opacity fade set
        // below stays on regardless.
        _переходы = new()
        {
            new DoubleTransition
            {
                Property = TranslateTransform.XProperty,
                Duration = TimeSpan.FromMilliseconds(220),
                Easing = new CubicEaseOut(),
            },
            new DoubleTransition
            {
                Property = TranslateTransform.YProperty,
                Duration = TimeSpan.FromMilliseconds(220),
                Easing = new CubicEaseOut(),
            },
        };
        Transitions = new Transitions
        {
            new DoubleTransition { Property = OpacityProperty, Duration = TimeSpan.FromMilliseconds(350) },
        };
        // Placed before Плавность attaches the transitions, so the first placement is not
        // animated.
        ПоНовойКлетке();
        Плавность(пол.Анимация);
        Cursor = new Cursor(StandardCursorType.Hand);
        ToolTip.SetTip(this, W > 1
            ? $"«{Текст}» — лишнее слово, склеилось в один ценник"
            : $"слог «{Текст}»");
    }

    public void Плавность(bool вкл) => Позиция.Transitions = вкл ? _переходы : null;

    /// <summary>Встать в клетку — с перелётом, если плавность включена.</summary>
    public void Переместить(int x, int y)
    {
        X = x; Y = y;
        var к = _пол.Клетка;
        // Example: with a 40-pixel cell and x = 2, the label sits at 6 + 80 = 86.
        Позиция.X = 6 + x * к;
        Позиция.Y = 6 + y * к;
    }

    /// <summary>Сетка перестроилась — по ней ярлык возвращается без перелёта.</summary>
    public void ПоНовойКлетке()
    {
        var к = _пол.Клетка;
        var tr = Позиция.Transitions;
        // Transitions are detached for the jump and then restored to whatever set was active, so a
        // resize snaps instead of flying.
        Позиция.Transitions = null;
        Width = W * к;
        Height = к;
        Позиция.X = 6 + X * к;
        Позиция.Y = 6 + Y * к;
        Позиция.Transitions = tr;
        InvalidateVisual();
    }

    protected override void OnPointerEntered(PointerEventArgs e)
    {
        base.OnPointerEntered(e);
        // While this label is being dragged, hovering does not change the selection.
        if (_тяга == null) _пол.Выбрать(Id);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        _пол.Focus();
        _пол.Выбрать(Id);
        var p = e.GetPosition(_пол);
        // The press point is taken in floor coordinates because the label itself moves during the
        // drag.
        _тяга = (e.Pointer.Id, p.X, p.Y, false);
        e.Pointer.Capture(this);
        e.Handled = true;
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        var t = _тяга;
        // Ignores other pointers, any movement after the one step is sent, and floors with no Ход
        // handler.
        if (t is not { } тяга || e.Pointer.Id != тяга.idПоинтера || тяга.сдвинут || _пол.Ход == null) return;
        var p = e.GetPosition(_пол);
        double dx = p.X - тяга.x, dy = p.Y - тяга.y;
        // Example: dx = 10 and dy = 9 give about 13.45, which is below 14, so this still counts as
        // a click.
        if (Math.Sqrt(dx * dx + dy * dy) < 14) return; // дрогнуло — ещё щелчок
        _тяга = (тяга.idПоинтера, тяга.x, тяга.y, true);
        // The larger axis wins and ties go horizontal; for example, dx = -20 and dy = 15 give
        // Ход(Id, -1, 0).
        if (Math.Abs(dx) >= Math.Abs(dy)) _пол.Ход(Id, Math.Sign(dx), 0);
        else _пол.Ход(Id, 0, Math.Sign(dy));
        e.Handled = true;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_тяга is not { } тяга || e.Pointer.Id != тяга.idПоинтера) return;
        _тяга = null;
        e.Pointer.Capture(null);
        e.Handled = true;
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        // Clearing here means a cancelled capture never leaves a stale drag that would block hover
        // selection.
        _тяга = null;
    }

    public override void Render(DrawingContext dc)
    {
        var п = _пол.Палитра;
        var к = _пол.Клетка;
        var (ш, в) = (Bounds.Width, Bounds.Height);
        // The transparent fill makes the whole bounds hit-testable, not just the drawn tag.
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ш, в));
        var line = п.Кисть("line");
        var paper = п.Кисть("paper");
        var pen = new Pen(line, 1.6, lineJoin: PenLineJoin.Round);

        // Бирка, рисованная в системе 48×48: [x0, x0+ширина).
        void Бирка(double x0, double ширина)
        {
            dc.DrawGeometry(paper, pen, Г(И($"M{x0 + 4} 42 v-28 l9 -8 h{ширина - 26} l9 8 v28 z")));
            dc.DrawEllipse(paper, pen, new Point(x0 + ширина / 2, 12), 2.6, 2.6);
            dc.DrawGeometry(null, new Pen(line, 1.4, lineCap: PenLineCap.Round),
                Г(И($"M{x0 + ширина / 2} 9.5 q-4 -7 2 -8")));
        }

        // Maps the 48-unit drawing into the cell minus a 10-pixel margin and offsets it by 5; a
        // 58-pixel cell gives s = 1.
        double s = (к - 10) / 48.0;
        using (dc.PushTransform(Matrix.CreateScale(s, s) * Matrix.CreateTranslation(5, 5)))
        {
            if (W == 1)
            {
                Бирка(0, 48);
            }
            else
            {
                // Each tag after the first is 54 units wide and starts 6 units early, so
                // neighbours overlap; for example, n = 1 starts at 42.
                for (int n = 0; n < W; n++) Бирка(n * 48 - (n > 0 ? 6 : 0), 54);
                // Металлические скобы между соседними бирками.
                for (int n = 1; n < W; n++)
                    dc.DrawRectangle(п.Кисть("metal"), pen,
                        new RoundedRect(new Rect(n * 48 - 10, 22, 20, 4), 2));
            }
        }

        // Text size is a fraction of the cell, smaller for chained tags.
        var шрифт = W > 1 ? 0.36 : 0.42;
        var t = Облик.Текст(Текст, к * шрифт, п.Кисть("ink"),
            FontWeight.Bold, Облик.Рукописный);
        // Centred on the full label width and vertically at 56% of the cell height.
        dc.DrawText(t, new Point(ш / 2 - t.Width / 2, к * 0.56 - t.Height / 2));

        // Рамка выделения — штампом.
        if (_пол.Выбран == Id)
            dc.DrawRectangle(null, new Pen(п.Кисть("stamp"), 2),
                new RoundedRect(new Rect(2, 2, ш - 4, в - 4), 8));
    }
}
