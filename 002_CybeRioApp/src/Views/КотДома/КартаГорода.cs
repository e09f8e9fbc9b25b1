/*
 * Draws a scalable city map for a puzzle view: a background sheet, a road clipped to its outline,
 * buildings with names and status lines, an optional "passed" stamp, a playground and a sitting
 * cat. The constructor fixes each building's state once from whether the view's levels name that
 * building, and later renders and hover checks read the cached states. Render scales the whole
 * canvas by control width over canvas width, and the pointer handlers divide by the same factor to
 * hit-test building zones, highlight the one under the pointer and raise an event on press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>
/// Карта города: лист, дорога, здания с подписями, площадка и кот.
/// По готовому зданию можно щёлкнуть.
/// </summary>
public sealed class КартаГорода : Control
{
    private readonly ГоловоломкаВид _вид;
    private readonly Город _город;
    /// <summary>
    /// Maps each building id to "готово", "чертёж" or "набросок"; it is filled only in the
    /// constructor, so the states do not change if the levels change later.
    /// </summary>
    private readonly Dictionary<string, string> _состояния = new();
    /// <summary>
    /// Name of the previous building in order, or null for the first; it replaces {после} in the
    /// messages for buildings that are not ready.
    /// </summary>
    private readonly Dictionary<string, string?> _после = new();
    /// <summary>
    /// Parsed path geometries keyed by their path string, so each render does not parse them again.
    /// </summary>
    private readonly Dictionary<string, Geometry> _геометрии = new();
    /// <summary>
    /// Id of the building whose zone is under the pointer, or null.
    /// </summary>
    private string? _подУказателем;

    public readonly List<Здание> ПоПорядку;

    public КартаГорода(ГоловоломкаВид вид)
    {
        _вид = вид;
        _город = вид.Город;
        // Order matters: a building's state depends on the buildings before it.
        ПоПорядку = _город.Здания.OrderBy(з => з.Порядок).ToList();
        var дальше = false;
        string? до = null;
        foreach (var з in ПоПорядку)
        {
            var есть = Комнаты(з.Id).Count > 0;
            // Example: A has rooms, B none, C has rooms, D none gives A готово, B чертёж, C
            // готово, D набросок; only the first building without rooms becomes a blueprint.
            _состояния[з.Id] = есть ? "готово" : !дальше ? "чертёж" : "набросок";
            if (!есть) дальше = true;
            _после[з.Id] = до;
            до = з.Название;
        }
        Cursor = new Cursor(StandardCursorType.Arrow);
    }

    /// <summary>
    /// Unknown ids fall back to the sketch state.
    /// </summary>
    public string Состояние(string id) => _состояния.TryGetValue(id, out var с) ? с : "набросок";

    /// Индексы комнат этого места в <c>Уровни</c> вида.
    private List<int> Комнаты(string id) => _вид.Уровни
        .Select((l, i) => (l, i))
        .Where(p => (p.l.Здание ?? "дом") == id)
        .Select(p => p.i).ToList();

    /// Подпись на карте.
    public string Строка(Здание з)
    {
        // Buildings that are not ready get a theme message template, with {после} replaced by the
        // previous building's name or by nothing.
        var с = Состояние(з.Id);
        if (с != "готово")
            return _вид.Тема.Сообщение(с == "чертёж" ? "городЧертёж" : "городНабросок")
                .Replace("{после}", _после[з.Id] ?? "");
        var комн = Комнаты(з.Id);
        var пройдены = комн.Count(i => _вид.Пройдена(_вид.Уровни[i].Id));
        // Floors are the distinct Этаж values among this building's rooms.
        var этажей = комн.Select(i => _вид.Уровни[i].Этаж).Distinct().Count();
        var новых = комн.Count(i => _вид.Новая(_вид.Уровни[i].Id));
        // Picks the Russian plural form: 1 and 21 take один, 3 and 23 take два, while 5, 12 and
        // 111 take пять because 11–14 always take пять.
        static string Скл(int n, string один, string два, string пять)
        {
            if (n % 100 is >= 11 and <= 14) return пять;
            return (n % 10) switch { 1 => один, >= 2 and <= 4 => два, _ => пять };
        }
        // Example: 2 floors, 5 rooms, 3 passed gives "2 этажа · 5 комнат · пройдено 3".
        return $"{этажей} {Скл(этажей, "этаж", "этажа", "этажей")} · {комн.Count} {Скл(комн.Count, "комната", "комнаты", "комнат")}"
             + (пройдены > 0 ? $" · пройдено {пройдены}" : "")
             + (новых > 0 ? " · есть новые" : "");
    }

    /// <summary>
    /// Before layout the width is 0, so the factor falls back to 1 instead of dividing into zero.
    /// </summary>
    private double Масштаб => Bounds.Width > 0 ? Bounds.Width / _город.Холст.Ширина : 1;

    protected override Size MeasureOverride(Size available)
    {
        // Under unbounded width the control takes the canvas width, and its height keeps the
        // canvas ratio: a 1000×600 canvas with 500 available gives 500×300.
        var w = double.IsInfinity(available.Width) ? _город.Холст.Ширина : available.Width;
        return new Size(w, w / _город.Холст.Ширина * _город.Холст.Высота);
    }

    private Geometry Геометрия(string d) => _геометрии.TryGetValue(d, out var g)
        ? g : _геометрии[d] = Geometry.Parse(d);

    /// null, если ссылка не задана.
    private IBrush? Кисть(string? ссылка, double? прозрачность, Палитра п)
    {
        if (ссылка is null) return null;
        var к = п.КистьИз(ссылка);
        // An opacity below 1 builds a new solid brush from the palette brush's colour; otherwise
        // the palette brush is returned as it is.
        return прозрачность is < 1 and var о ? new SolidColorBrush(к.Color, о) : к;
    }

    private void Слои(DrawingContext dc, IEnumerable<СлойГорода> слои, Палитра п)
    {
        foreach (var с in слои)
        {
            // Text layers go to Надпись, and layers with no path data are skipped.
            if (с.ЭтоТекст) { Надпись(dc, с, п); continue; }
            if (с.D is null) continue;
            var кисть = Кисть(с.F, с.Fo, п);
            Pen? контур = null;
            if (с.S is not null)
            {
                контур = new Pen(п.КистьИз(с.S), с.W, null, PenLineCap.Round, PenLineJoin.Round);
                if (с.Dash is { Length: 2 })
                    контур.DashStyle = new DashStyle([с.Dash[0] / с.W, с.Dash[1] / с.W], 0);
            }
            // Opacity is pushed only when O is below 1, and it is popped at the end of each
            // iteration.
            using var _ = с.O is < 1 and var о ? dc.PushOpacity(о) : default;
            dc.DrawGeometry(кисть, контур, Геометрия(с.D));
        }
    }

    private void Надпись(DrawingContext dc, СлойГорода с, Палитра п)
    {
        var лицо = new Typeface(FontFamily.Default, FontStyle.Normal,
            с.Жирный ? FontWeight.ExtraBold : FontWeight.Normal);
        var текст = new FormattedText(с.Текст ?? "", System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, лицо, с.Размер, Кисть(с.F, null, п) ?? Brushes.Transparent);
        // Shifts the glyphs up by 0.78 of the font size, so the layer's X, Y point lies that far
        // below the top of the text.
        var геом = текст.BuildGeometry(new global::Avalonia.Point(0, -с.Размер * 0.78));
        // With two M values, these become the matrix's first row: M[0] scales x and M[1] adds
        // x·M[1] to y as a vertical shear, before the move to X, Y.
        var матрица = с.M is { Length: 2 }
            ? new Matrix(с.M[0], с.M[1], 0, 1, с.X, с.Y)
            : Matrix.CreateTranslation(с.X, с.Y);
        using var _ = dc.PushTransform(матрица);
        // The transform is already pushed here; the using statement pops it on this early return
        // too.
        if (геом is null) return;
        Pen? контур = с.S is null ? null : new Pen(п.КистьИз(с.S), с.W);
        dc.DrawGeometry(Кисть(с.F, null, п), контур, геом);
    }

    public override void Render(DrawingContext dc)
    {
        var п = _вид.Палитра;
        var k = Масштаб;
        // Everything below is drawn in canvas units.
        using var _ = dc.PushTransform(Matrix.CreateScale(k, k));

        // Лист, затем дорога, обрезанная своим контуром.
        Слои(dc, _город.Лист.Слои, п);
        {
            // The clip covers only the road layers inside this block.
            using var __ = dc.PushGeometryClip(Геометрия(_город.Дорога.Обрезка));
            Слои(dc, _город.Дорога.Слои, п);
        }

        foreach (var н in _город.Здания)
        {
            var состояние = Состояние(н.Id);
            Слои(dc, н.Слои(состояние), п);

            var комн = Комнаты(н.Id);
            // The stamp needs a ready building, two stamp coordinates and every room passed; stars
            // are out of 3 per room, so rooms with 3, 2, 3 and 1 stars give "★ 9 из 12".
            if (состояние == "готово" && н.Печать is { Length: 2 }
                && комн.Count > 0 && комн.All(i => _вид.Пройдена(_вид.Уровни[i].Id)))
                Печать(dc, н.Печать[0], н.Печать[1], "ПРОЙДЕН", $"★ {комн.Sum(i => _вид.Звёзды(_вид.Уровни[i]))} из {комн.Count * 3}", п);

            // The label colour follows the state; sketches use the building's own tone, or "muted"
            // if it has none.
            var краска = состояние == "готово" ? п.Кисть("ink")
                : состояние == "чертёж" ? п.Кисть("stamp")
                : п.Кисть(н.Тон ?? "muted");
            Текст(dc, н.Название, н.Подпись[0], н.Подпись[1], 30, Облик.Рукописный, FontWeight.Bold, краска);
            // The status line is centred on the same x, 20 units below the name.
            Текст(dc, Строка(н), н.Подпись[0], н.Подпись[1] + 20, 13,
                FontFamily.Default, FontWeight.Normal, п.Кисть("text2"));

            // Only ready buildings get the dashed highlight, drawn 8 units outside the zone, read
            // as [left, top, right, bottom].
            if (н.Id == _подУказателем && состояние == "готово")
            {
                var з = н.Зона;
                dc.DrawRectangle(null, new Pen(п.Кисть("stamp"), 2) { DashStyle = new DashStyle([3, 2.5], 0) },
                    new RoundedRect(new Rect(з[0] - 8, з[1] - 8, з[2] - з[0] + 16, з[3] - з[1] + 16), 16));
            }
        }

        Слои(dc, _город.Площадка.Слои, п);

        var кот = _город.Кот;
        // Тень под котом, затем сам кот в квадрате на месте ног.
        dc.DrawEllipse(п.Кисть("shadow"), null, new global::Avalonia.Point(кот.X, кот.Y + 2), 22, 8);
        // The box is Размер wide, centred on X, with its top Размер − 6 above Y, so it reaches 6
        // units below the feet point.
        using (dc.PushTransform(Рисовальщик.ВКвадрат(кот.X - кот.Размер / 2, кот.Y - кот.Размер + 6, кот.Размер)))
            Рисовальщик.Слои(dc, _вид.Тема.Кот.Поза("сидит"), п);
    }

    private void Текст(DrawingContext dc, string текст, double cx, double y, double размер,
        FontFamily семейство, FontWeight вес, IBrush кисть)
    {
        var t = new FormattedText(текст, System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, new Typeface(семейство, FontStyle.Normal, вес), размер, кисть);
        // Centres the text on cx and puts its baseline on y.
        dc.DrawText(t, new global::Avalonia.Point(cx - t.Width / 2, y - t.Baseline));
    }

    private void Печать(DrawingContext dc, double cx, double cy, string слово, string подпись, Палитра п)
    {
        var штамп = п.Кисть("stamp");
        // The stamp is turned by −14° around its own centre; the rotation and opacity pops happen
        // when the method ends.
        using var _ = dc.PushTransform(Matrix.CreateRotation(-14 * Math.PI / 180, new global::Avalonia.Point(cx, cy)));
        using (dc.PushOpacity(0.9))
        {
            dc.DrawEllipse(null, new Pen(штамп, 3), new global::Avalonia.Point(cx, cy), 44, 44);
            dc.DrawEllipse(null, new Pen(штамп, 1.2), new global::Avalonia.Point(cx, cy), 36, 36);
            Текст(dc, слово, cx, cy - 2, 15, FontFamily.Default, FontWeight.Bold, штамп);
            Текст(dc, подпись, cx, cy + 15, 12, FontFamily.Default, FontWeight.Normal, штамп);
        }
    }

    /// Место считается по коробке; здания перебираются с конца.
    private string? ЗданиеВТочке(global::Avalonia.Point p)
    {
        var k = Масштаб;
        // Converts the pointer from control pixels to canvas units, the inverse of the scale used
        // in Render.
        var x = p.X / k;
        var y = p.Y / k;
        // Walks the buildings from the end, so where zones overlap the building drawn later wins;
        // zone edges count as inside.
        foreach (var н in _город.Здания.AsEnumerable().Reverse())
        {
            var з = н.Зона;
            if (x >= з[0] && x <= з[2] && y >= з[1] && y <= з[3]) return н.Id;
        }
        return null;
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        var куда = ЗданиеВТочке(e.GetPosition(this));
        if (куда != _подУказателем)
        {
            _подУказателем = куда;
            // The cursor changes and the map redraws only when the hovered building changes, and
            // the hand cursor shows only over ready buildings.
            Cursor = new Cursor(куда is not null && Состояние(куда) == "готово"
                ? StandardCursorType.Hand : StandardCursorType.Arrow);
            InvalidateVisual();
        }
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        // Skips the redraw when nothing was highlighted.
        if (_подУказателем is null) return;
        _подУказателем = null;
        InvalidateVisual();
    }

    /// <summary>
    /// Carries the id of the building that was pressed.
    /// </summary>
    public event Action<string>? ЩелчокПоЗданию;

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var место = ЗданиеВТочке(e.GetPosition(this));
        // Fires for any building hit, whatever its state; the state is not checked here.
        if (место is not null) ЩелчокПоЗданию?.Invoke(место);
    }
}
