/*
 * Builds the visual pieces of a puzzle screen: a three-star win rating, shared sizes and fonts, a
 * theme palette that turns colour tokens into cached brushes, a geometry cache with layer drawing,
 * and the board panel. The board panel mirrors the field's items into child controls keyed by item
 * id, links coupled items with dashed ropes and adds a stamp while the field reports a win.
 * Colours are always resolved through the current `Палитра`, so `ЗадатьПалитру` swaps it and
 * invalidates the children to repaint. After the field changes, `Обновить` must be called to bring
 * controls, ropes and stamp in line; the constructor calls it with `начало` set so nothing
 * animates on first show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Threading;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>Звёзды победы по головоломке: три закрашиваются по одной с увеличением,
/// подпись — сколько ходов осталось до трёх (или что путь идеальный).</summary>
public sealed class ЗвёздыПобеды : StackPanel
{
    private readonly TextBlock[] _звёзды = new TextBlock[3];
    private readonly TextBlock _подпись;
    /// <summary>
    /// The palette and animation flag are read as functions at each use, so a theme or animation
    /// change made after construction reaches later repaints and pending timers.
    /// </summary>
    private readonly Func<Палитра> _палитра;
    private readonly Func<bool> _анимация;
    /// <summary>
    /// Number of lit stars counted from the left, 0 to 3; `Красить` colours every index below it as
    /// lit.
    /// </summary>
    private int _горит;
    /// <summary>
    /// Generation counter: each `Зажечь` call increments it, and timers from an earlier call see a
    /// different value and do nothing.
    /// </summary>
    private int _вспышка;

    public ЗвёздыПобеды(Func<Палитра> палитра, Func<bool> анимация)
    {
        _палитра = палитра;
        _анимация = анимация;
        Orientation = Orientation.Horizontal;
        Spacing = 6;
        for (var i = 0; i < 3; i++)
            Children.Add(_звёзды[i] = new TextBlock
            {
                Text = "★", FontSize = 44, LineHeight = 48,
                RenderTransformOrigin = RelativePoint.Center,
            });
        Children.Add(_подпись = new TextBlock { FontSize = 14, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 0, 0) });
        // `_горит` is still 0 here, so all three stars start muted with no glow.
        Красить(палитра());
    }

    public void Зажечь(int звёзд, int? лучшийПуть)
    {
        var вспышка = ++_вспышка;
        // With 3 stars the caption praises the path; otherwise a non-null `лучшийПуть` n is shown
        // with its word form from `ЭкранКомнаты.СклонитьХод`, and null leaves the caption empty.
        _подпись.Text = звёзд == 3 ? "Идеальный путь!" : лучшийПуть is int n ? $"до ★★★ — {n} {ЭкранКомнаты.СклонитьХод(n)}" : "";
        var маленько = TransformOperations.Parse("scale(0.55)");
        foreach (var з in _звёзды)
        {
            // Transitions are cleared first so the shrink to 0.55 and the dim to 0.3 happen at
            // once instead of animating.
            з.Transitions = null;
            з.RenderTransform = маленько;
            з.Opacity = 0.3;
        }
        void ПоказатьГорит(int сколько)
        {
            _горит = сколько;
            Красить(_палитра());
        }
        ПоказатьГорит(0);
        for (var i = 0; i < 3; i++)
        {
            var з = _звёзды[i];
            var сколько = i + 1;
            // Only the first `звёзд` stars light: 0 or less lights none, and 3 or more lights all
            // three.
            if (i >= звёзд) continue;
            if (!_анимация()) { з.RenderTransform = TransformOperations.Identity; з.Opacity = 1; ПоказатьГорит(сколько); continue; }
            // Star i starts at 250 + 320·i ms, so the stars light at 250, 570 and 890 ms.
            DispatcherTimer.RunOnce(() =>
            {
                if (вспышка != _вспышка) return;
                // Transitions are installed before the values change so the change animates;
                // `BackEaseOut` overshoots full size before settling.
                з.Transitions = new Transitions
                {
                    new TransformOperationsTransition { Property = Visual.RenderTransformProperty, Duration = TimeSpan.FromMilliseconds(380), Easing = new BackEaseOut() },
                    new DoubleTransition { Property = Visual.OpacityProperty, Duration = TimeSpan.FromMilliseconds(200) },
                };
                з.RenderTransform = TransformOperations.Identity;
                з.Opacity = 1;
                // The lit count is set to an absolute i + 1, not incremented, so each timer leaves
                // a consistent count.
                ПоказатьГорит(сколько);
            }, TimeSpan.FromMilliseconds(250 + i * 320));
        }
    }

    /// <summary>
    /// Repaints from the current `_горит`, so it can be called on a theme change without resetting
    /// the animation; each lit star gets a fresh glow effect.
    /// </summary>
    public void Красить(Палитра п)
    {
        _подпись.Foreground = п.Кисть("text2");
        for (var i = 0; i < 3; i++)
        {
            var горит = i < _горит;
            _звёзды[i].Foreground = горит ? п.Кисть("coin") : п.Кисть("muted");
            _звёзды[i].Effect = горит ? new DropShadowEffect
            {
                Color = п.Кисть("coin").Color, BlurRadius = 12, OffsetX = 0, OffsetY = 0, Opacity = 0.9,
            } : null;
        }
    }
}

public static class Облик
{
    public const double Клетка = 56, КлеткаМин = 30, КлеткаМакс = 68;
    public static readonly FontFamily Рукописный = new("avares://CybeRio.App/Assets/Шрифты#Caveat");
    public static readonly FontFamily Основной = new("fonts:Inter#Inter");
    public static readonly System.Globalization.CultureInfo Культура = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
    public static readonly TimeSpan Шаг = TimeSpan.FromMilliseconds(130);

    /// <summary>
    /// Builds text in the Russian culture, left to right, using `Основной` when no family is given.
    /// </summary>
    public static FormattedText Текст(string текст, double размер, IBrush кисть,
        FontWeight вес = FontWeight.Regular, FontFamily? семейство = null)
        => new(текст, Культура, FlowDirection.LeftToRight,
            new Typeface(семейство ?? Основной, weight: вес), размер, кисть);
}

/// <summary>Палитра экрана: цвета темы, светлая или тёмная.</summary>
public sealed class Палитра
{
    private readonly Dictionary<string, string> _цвета;
    /// <summary>
    /// Brushes are cached by the full reference string, so repeated requests return the same shared
    /// instance.
    /// </summary>
    private readonly Dictionary<string, SolidColorBrush> _кисти = [];
    public string Имя { get; }
    public bool Ночь => Имя == "тёмная";

    public Палитра(Тема тема, string имя)
    {
        Имя = имя;
        _цвета = тема.Цвета[имя];
    }

    public static Палитра Для(Тема тема, bool ночь) => new(тема, ночь ? "тёмная" : "светлая");

    /// <summary>
    /// An unknown token resolves to magenta instead of throwing.
    /// </summary>
    public Color Цвет(string токен) => Разобрать(_цвета.TryGetValue(токен, out var css) ? css : "#ff00ff");
    public SolidColorBrush Кисть(string токен) => КистьИз("@" + токен);

    public SolidColorBrush КистьИз(string ссылка)
    {
        if (_кисти.TryGetValue(ссылка, out var была)) return была;
        var цвет = ссылка.StartsWith('@') ? Цвет(ссылка[1..]) : Разобрать(ссылка);
        return _кисти[ссылка] = new SolidColorBrush(цвет);
    }

    /// <summary>#rgb, #rrggbb, #rrggbbaa — три языка, на которых говорит тема.</summary>
    public static Color Разобрать(string css)
    {
        var s = css.Trim().TrimStart('#');
        // Three-digit form is doubled per character: "abc" becomes "aabbcc".
        if (s.Length == 3) s = string.Concat(s.Select(ch => $"{ch}{ch}"));
        byte Б(int i) => byte.Parse(s.AsSpan(i, 2), System.Globalization.NumberStyles.HexNumber);
        // Alpha comes from digits 6–7 only for eight digits, else 255: "#11223380" gives A=0x80,
        // R=0x11, G=0x22, B=0x33; fewer than six digits after expansion throw.
        return Color.FromArgb(s.Length == 8 ? Б(6) : (byte)255, Б(0), Б(2), Б(4));
    }
}

/// <summary>Кеш геометрий и рисование слоёв фигур.</summary>
public static class Рисовальщик
{
    /// <summary>
    /// Parsed geometries are kept per path string for all callers and never removed.
    /// </summary>
    private static readonly Dictionary<string, Geometry> _геометрии = [];
    public static Geometry Геометрия(string d) => _геометрии.TryGetValue(d, out var г) ? г : _геометрии[d] = Geometry.Parse(d);

    /// <summary>Слои: F/S — null как отсутствие, иначе цвет или токен темы (@ink и т.д.).</summary>
    public static void Слои(DrawingContext dc, IEnumerable<Слой> слои, Палитра п,
        Func<Слой, string?>? подменаЗаливки = null)
    {
        foreach (var с in слои)
        {
            // A replacement fill from `подменаЗаливки` is used only for layers that already have a
            // fill; returning null keeps the layer's own.
            var заливка = с.F is { } f ? п.КистьИз(подменаЗаливки?.Invoke(с) ?? f) : null;
            var штрих = с.S is null ? null : new Pen(п.КистьИз(с.S), с.W, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
            dc.DrawGeometry(заливка, штрих, Геометрия(с.D));
        }
    }

    /// <summary>Одноцветный силуэт: глаза цветом, полосы полутоном, контур кошки цветом фона.</summary>
    public static void СлоиОдноцветно(DrawingContext dc, IEnumerable<Слой> слои, Color цвет, IBrush фон)
    {
        var кисть = new SolidColorBrush(цвет);
        // Stripes are drawn in the same colour at 45% opacity.
        var полтон = new SolidColorBrush(цвет, 0.45);
        foreach (var с in слои)
        {
            IBrush? заливка = с.F == null ? null : с.F == "@cat-eye" ? кисть : фон;
            IBrush? штрих = с.S == null ? null : с.S == "@cat-stripe" ? полтон : с.S == "@cat" ? фон : кисть;
            dc.DrawGeometry(заливка, штрих == null ? null : new Pen(штрих, с.W, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round), Геометрия(с.D));
        }
    }

    /// <summary>Переводит квадрат 48×48 в квадрат со стороной «сторона» в точке (x, y).</summary>
    public static Matrix ВКвадрат(double x, double y, double сторона)
        => Matrix.CreateScale(сторона / 48, сторона / 48) * Matrix.CreateTranslation(x, y);
}

/// <summary>Поле хранилища: фон, фигуры, верёвки сцепок и печать победы.</summary>
public sealed class ПодвалКонтрол : Panel
{
    /// <summary>
    /// Pixel border on each side of the cell grid; every cell position is offset by it.
    /// </summary>
    public const double Рамка = 6;
    /// <summary>
    /// Item controls are created once per id and kept; broken items are hidden rather than removed.
    /// </summary>
    private readonly Dictionary<string, ФигураКонтрол> _фигуры = [];
    /// <summary>
    /// Ropes are keyed "idA-idB" with the ordinally smaller id first.
    /// </summary>
    private readonly Dictionary<string, Avalonia.Controls.Shapes.Line> _верёвки = [];
    private readonly ФонПодвала _фон;
    private ПечатьКонтрол? _печать;
    private readonly string _печатьСлово;
    private readonly string _печатьКольцо;
    public Func<ПредметХранилища, int, bool>? Ход;
    public Action<ПредметХранилища>? Щелчок;

    public ПолеХранилища Поле { get; }
    public Тема Тема { get; }
    public Палитра Палитра { get; private set; }
    public double Клетка { get; private set; }
    public bool Анимация { get; private set; } = true;
    public string? Выбран { get; private set; }
    /// <summary>Отступ справа от поля, зависящий от размера клетки.</summary>
    public double ОтступОкошка => Клетка * 0.55 + 14;

    public ПодвалКонтрол(ПолеХранилища поле, Тема тема, Палитра палитра, double клетка, string печатьСлово, string печатьКольцо)
    {
        Поле = поле;
        Тема = тема;
        Палитра = палитра;
        Клетка = клетка;
        _печатьСлово = печатьСлово;
        _печатьКольцо = печатьКольцо;
        Focusable = true;
        ClipToBounds = false;
        Background = Avalonia.Media.Brushes.Transparent;
        // Layering: background at 0, ropes at 2, item controls at 3.
        Children.Add(_фон = new ФонПодвала(this) { ZIndex = 0 });
        Размер();
        Обновить(true);
    }

    private void Размер()
    {
        // A 7×5 field with 56 px cells gives 7·56 + 12 = 404 by 5·56 + 12 = 292.
        Width = Поле.Ширина * Клетка + Рамка * 2;
        Height = Поле.Высота * Клетка + Рамка * 2;
        Margin = new Thickness(0, 0, ОтступОкошка, 0);
    }

    public void ЗадатьПалитру(Палитра п)
    {
        Палитра = п;
        // Children redraw with the new palette; rope strokes hold a fixed brush, so they are
        // reassigned.
        foreach (var дитя in Children) дитя.InvalidateVisual();
        foreach (var линия in _верёвки.Values) линия.Stroke = п.Кисть("wood-dark");
    }

    public void ЗадатьАнимацию(bool вкл)
    {
        Анимация = вкл;
        foreach (var ф in _фигуры.Values) ф.Плавность(вкл);
        foreach (var линия in _верёвки.Values) линия.Transitions = вкл ? ПереходыВерёвки() : null;
    }

    /// <summary>Новый размер клетки: поле, фигуры, верёвки и печать пересчитываются.</summary>
    public void ЗадатьКлетку(double клетка)
    {
        // Changes under half a pixel are ignored.
        if (Math.Abs(клетка - Клетка) < 0.5) return;
        Клетка = клетка;
        Размер();
        foreach (var ф in _фигуры.Values) ф.ПоНовойКлетке();
        foreach (var линия in _верёвки.Values)
        {
            var было = линия.Transitions;
            // Transitions are lifted while repositioning so ropes jump to the new scale instead of
            // sliding from old coordinates, then restored.
            линия.Transitions = null; ПоложитьВерёвку(линия); линия.Transitions = было;
        }
        // The stamp's size depends on the cell, so it is rebuilt, without the strike animation.
        if (_печать is not null) { Children.Remove(_печать); _печать = null; ПоставитьПечать(false); }
        foreach (var дитя in Children) дитя.InvalidateVisual();
    }

    /// <summary>Выделение фигуры: все фигуры перерисовываются.</summary>
    public void Выбрать(string? id)
    {
        // Selecting the current id again is a no-op; null clears the selection.
        if (Выбран == id) return;
        Выбран = id;
        foreach (var ф in _фигуры.Values) ф.InvalidateVisual();
    }

    public void Обновить(bool начало = false)
    {
        foreach (var п in Поле.Предметы)
        {
            if (!_фигуры.TryGetValue(п.Id, out var ф))
            {
                _фигуры[п.Id] = ф = new ФигураКонтрол(this, п) { ZIndex = 3 };
                Children.Add(ф);
            }
            ф.Переместить(п.X, п.Y);
            // Broken items become invisible and ignore the pointer.
            ф.Opacity = п.Разбит ? 0 : 1;
            ф.IsHitTestVisible = !п.Разбит;
            ф.InvalidateVisual();
        }
        // выбранную больше нельзя двигать — выбор сам снимается
        if (Выбран != null && (Поле.Предмет(Выбран) is not { Разбит: false })) Выбрать(null);

        var рассоры = new HashSet<string>();
        // Each coupling is drawn once, from the item whose id sorts first, and only when the
        // partner exists; ids "a" and "b" give key "a-b".
        foreach (var п in Поле.Предметы) if (п.Сцепка is { } сц && string.CompareOrdinal(п.Id, сц.С) < 0 && Поле.Предмет(сц.С) is not null)
        {
            var ключ = $"{п.Id}-{сц.С}";
            рассоры.Add(ключ);
            if (!_верёвки.TryGetValue(ключ, out var линия))
            {
                линия = new Avalonia.Controls.Shapes.Line
                {
                    StrokeThickness = 3, StrokeDashArray = [2, 1],
                    Stroke = Палитра.Кисть("wood-dark"), IsHitTestVisible = false,
                    ZIndex = 2, Tag = (п.Id, сц.С),
                    Transitions = Анимация && !начало ? ПереходыВерёвки() : null,
                };
                _верёвки[ключ] = линия;
                Children.Add(линия);
                ПоложитьВерёвку(линия);
                // переходы остаются на верёвке для следующих сдвигов
                if (Анимация) линия.Transitions = ПереходыВерёвки();
            }
            else ПоложитьВерёвку(линия);
        }
        // The entries are copied before removal so the dictionary can be changed while looping.
        foreach (var (ключ, линия) in _верёвки.ToList()) if (!рассоры.Contains(ключ))
        {
            _верёвки.Remove(ключ); Children.Remove(линия);
        }

        _фон.InvalidateVisual();

        // The stamp is added once when the win is first seen and removed if the field stops
        // reporting a win.
        if (Поле.Победа && _печать is null) ПоставитьПечать(Анимация && !начало);
        else if (!Поле.Победа && _печать is not null) { Children.Remove(_печать); _печать = null; }
    }

    /// <summary>Концы верёвки плавно переезжают за фигурами.</summary>
    private static Transitions ПереходыВерёвки() => new()
    {
        new PointTransition { Property = Avalonia.Controls.Shapes.Line.StartPointProperty, Duration = TimeSpan.FromMilliseconds(220), Easing = new CubicEaseOut() },
        new PointTransition { Property = Avalonia.Controls.Shapes.Line.EndPointProperty, Duration = TimeSpan.FromMilliseconds(220), Easing = new CubicEaseOut() },
    };

    private void ПоложитьВерёвку(Avalonia.Controls.Shapes.Line линия)
    {
        // The tag holds the id pair set at creation; if either item is missing, the rope keeps its
        // old ends.
        var (аид, бид) = ((string, string))линия.Tag!;
        if (Поле.Предмет(аид) is not { } а || Поле.Предмет(бид) is not { } б) return;
        var к = Клетка;
        // Ends sit at cell centres: X=2 with 56 px cells gives 6 + 2.5·56 = 146.
        линия.StartPoint = new Point(Рамка + (а.X + 0.5) * к, Рамка + (а.Y + 0.5) * к);
        линия.EndPoint = new Point(Рамка + (б.X + 0.5) * к, Рамка + (б.Y + 0.5) * к);
    }

    private void ПоставитьПечать(bool ударить)
    {
        var к = Клетка;
        // The stamp is 4.4 cells wide, takes today's date, and reads the palette through a
        // function so later palette swaps reach it.
        _печать = new ПечатьКонтрол(() => Палитра, к * 4.4, _печатьСлово, DateTime.Now.ToString("dd.MM.yyyy"), _печатьКольцо, -12);
        // Centred by margin, using the `Width` and `Height` set in `Размер`.
        _печать.Margin = new Thickness(Width / 2 - _печать.Width / 2, Height / 2 - _печать.Height / 2, 0, 0);
        Children.Add(_печать);
        if (ударить) _печать.Ударить(0);
    }

    /// <summary>Перевод пикселей в клетки поля.</summary>
    public double ВКлетках(double px) => (px - Рамка) / Клетка;
}
