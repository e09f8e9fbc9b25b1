/*
 * Draws the static backdrop of the basement board beneath the figures: a framed wall, the cell
 * grid, glass cells, holes, marks on the cells of broken items, and a cash desk beside the exit
 * row. Every position uses the same 6-unit frame margin plus cell index times cell size that
 * figures use for their translation, so backdrop and figures line up. Field, palette and cell size
 * are read from the owning control on each Render, so this control keeps no board state of its
 * own.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>
/// Фон подвала: «стена», сетка, стекло, дыры, ячейки разбитых предметов и касса.
/// Не принимает указатель ввода, чтобы щелчки доставались фигурам поверх.
/// </summary>
public sealed class ФонПодвала : Control
{
    private readonly ПодвалКонтрол _подвал;

    public ФонПодвала(ПодвалКонтрол подвал)
    {
        _подвал = подвал;
        IsHitTestVisible = false;
    }

    public override void Render(DrawingContext dc)
    {
        var палитра = _подвал.Палитра;
        double клетка = _подвал.Клетка;
        var поле = _подвал.Поле;
        // Board size in pixels, e.g. 6 cells of 50 give 300; the frame below adds 6 on each side,
        // so 312.
        double сб = поле.Ширина * клетка, вб = поле.Высота * клетка;

        // «Стена» — залитый контур, поле и внутренняя обводка цветом тени.
        dc.DrawRectangle(палитра.Кисть("wall-line"), null, new RoundedRect(new Rect(0, 0, сб + 12, вб + 12), 6));
        dc.DrawRectangle(палитра.Кисть("wall"), null, new Rect(6, 6, сб, вб));
        dc.DrawRectangle(null, new Pen(палитра.Кисть("shadow"), 1), new Rect(6.5, 6.5, сб - 1, вб - 1));

        var сетка = new Pen(палитра.Кисть("grid2"), 1);
        // The <= bound draws Width+1 lines, covering both outer edges; the 0.5 shift centres each
        // 1-pixel line on a pixel.
        for (int i = 0; i <= поле.Ширина; i++)
            dc.DrawLine(сетка, new Point(6 + i * клетка + 0.5, 6), new Point(6 + i * клетка + 0.5, 6 + вб));
        for (int i = 0; i <= поле.Высота; i++)
            dc.DrawLine(сетка, new Point(6, 6 + i * клетка + 0.5), new Point(6 + сб, 6 + i * клетка + 0.5));

        // Участки стеклянной стены.
        foreach (var (x, y) in поле.Стекло)
        {
            var r = new Rect(6 + x * клетка, 6 + y * клетка, клетка, клетка);
            dc.DrawRectangle(палитра.Кисть("ice"), null, r);
            dc.DrawRectangle(null, new Pen(палитра.Кисть("ice-line"), 2), r.Deflate(1));
            // The crack runs from the top-right to the bottom-left corner, 8% of the cell thick
            // but never under 2.
            dc.DrawLine(new Pen(палитра.Кисть("ice-crack"), Math.Max(2, клетка * 0.08)),
                new Point(r.Right, r.Top), new Point(r.Left, r.Bottom));
        }

        // Дыры — полупрозрачные «чернила» с обводкой цветом стены.
        foreach (var (x, y) in поле.Дыры)
        {
            var r = new Rect(6 + x * клетка, 6 + y * клетка, клетка, клетка);
            using (dc.PushOpacity(0.85)) dc.DrawRectangle(палитра.Кисть("ink"), null, new RoundedRect(r, 8));
            dc.DrawRectangle(null, new Pen(палитра.Кисть("wall-line"), 4), new RoundedRect(r.Deflate(2), 6));
        }

        // Ячейки разбитых предметов: капли воды и клочок бумаги.
        using (dc.PushOpacity(0.6))
            foreach (var w in поле.Предметы.Where(p => p.Разбит))
                foreach (var (x, y) in w.Клетки())
                {
                    // Each cell of a broken item gets the same three spots, positioned as
                    // fractions of the cell so they scale with it.
                    double cx = 6 + x * клетка, cy = 6 + y * клетка;
                    dc.DrawEllipse(палитра.Кисть("water"), null, new Point(cx + клетка * 0.4, cy + клетка * 0.55), клетка * 0.18, клетка * 0.18);
                    dc.DrawEllipse(палитра.Кисть("water"), null, new Point(cx + клетка * 0.65, cy + клетка * 0.35), клетка * 0.12, клетка * 0.12);
                    dc.DrawEllipse(палитра.Кисть("paper"), null, new Point(cx + клетка * 0.3, cy + клетка * 0.3), клетка * 0.09, клетка * 0.09);
                }

        // Касса у выхода (рисунок 48×48, масштабированный под клетку).
        int exitY = поле.Выход.Y;
        // The desk drawing is 26 units wide in a 48-unit space scaled by cell/48; it is centred in
        // a strip 0.55 cell wide right of the frame, e.g. cell 48 gives (26.4 - 26) / 2 = 0.2.
        double exitX = сб + 12 + (клетка * 0.55 - 26 * клетка / 48) / 2;
        double exitTop = 6 + exitY * клетка;
        using (dc.PushTransform(Matrix.CreateScale(клетка / 48, клетка / 48) * Matrix.CreateTranslation(exitX, exitTop)))
        {
            var чернила = палитра.Кисть("ink");
            var линия = палитра.Кисть("line");
            dc.DrawRectangle(палитра.Кисть("paper"), new Pen(линия, 1.6), new RoundedRect(new Rect(1, 4, 24, 40), 4));
            dc.DrawRectangle(палитра.Кисть("water"), new Pen(линия, 1.2), new Rect(5, 10, 16, 18));
            dc.DrawRectangle(палитра.Кисть("wood"), null, new Rect(4, 32, 18, 4));
            var t = Облик.Текст("КАССА", 6, чернила);
            // The label is centred on x 13, the middle of the body from 1 to 25, with its baseline
            // at 45, just under the body's bottom edge at 44.
            dc.DrawText(t, new Point(13 - t.Width / 2, 45 - t.Baseline));
        }
    }
}
