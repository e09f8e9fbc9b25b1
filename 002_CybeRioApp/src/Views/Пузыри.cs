/*
 * Draws a bubble chart in which each incoming item becomes a ball whose area scales with its sum.
 * A small physics loop lays the balls out: it pulls them toward the centre, pushes overlapping
 * pairs apart and clamps them inside the bounds. A change of data or size runs Пересобрать or
 * Размеры and then Растрясти, which either starts a 16 ms timer that drives Шаг through Такт until
 * the motion settles, or, when ХодАнимации.Можно is false, runs 400 steps at once. The pointer
 * handlers share _взят, _смещение, _нажат and _тащили, so that a press picks a ball, a move drags
 * it and a release without a drag raises ПузырьНажат.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Rendering;
using Avalonia.Threading;

namespace CybeRio.App.Views;

/// <summary>Пузыри: площадь шара пропорциональна сумме. Компоновка — притяжение к середине с расталкиванием: шары не налезают друг на друга и остаются внутри поля. Шары можно перетаскивать; щелчок сообщает номер шара и то, зажат ли Ctrl/Cmd.</summary>
public sealed class Пузыри : Control, ICustomHitTest
{
    /// <summary>
    /// Balls in input order. A ball's index here is also its Номер and its palette slot, and
    /// because Под takes the last match, later balls win hit tests where balls overlap.
    /// </summary>
    private readonly List<Шар> _шары = [];
    private readonly DispatcherTimer _таймер;
    /// <summary>
    /// Step counter. Растрясти and dragging reset it, and Такт stops the timer once it passes 30
    /// with the balls at rest, or once it passes 300 regardless.
    /// </summary>
    private int _шагов;
    private static readonly System.Globalization.CultureInfo Русская = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
    /// <summary>
    /// The ball under the current press. Шаг holds it fixed and Render draws it on top. It is
    /// cleared on release, on capture loss, or when its group drops out of the data.
    /// </summary>
    private Шар? _взят;
    private readonly Cursor _рука = new(StandardCursorType.Hand);
    private readonly Cursor _тащить = new(StandardCursorType.SizeAll);
    /// <summary>
    /// Grab point relative to the ball's centre, so the ball does not jump to the pointer when a
    /// drag starts.
    /// </summary>
    private Point _смещение;
    /// <summary>
    /// Press position, used only to tell a drag from jitter.
    /// </summary>
    private Point _нажат;
    /// <summary>
    /// Becomes true once movement passes the threshold; a release with it still false counts as a
    /// click.
    /// </summary>
    private bool _тащили;
    /// <summary>
    /// Ball whose tooltip is currently set, so the tooltip is rebuilt only when the hovered ball
    /// changes.
    /// </summary>
    private Шар? _подсказкаДля;
    /// <summary>
    /// Set when the layout has been settled. Render checks it to run the settle steps lazily when
    /// ХодАнимации.Можно is false.
    /// </summary>
    private bool _уложено;

    public static readonly StyledProperty<IReadOnlyList<Пузырёк>?> ДанныеProperty =
        AvaloniaProperty.Register<Пузыри, IReadOnlyList<Пузырёк>?>(nameof(Данные));
    public IReadOnlyList<Пузырёк>? Данные { get => GetValue(ДанныеProperty); set => SetValue(ДанныеProperty, value); }

    public static readonly StyledProperty<IReadOnlyList<int>?> ВыделенныеProperty =
        AvaloniaProperty.Register<Пузыри, IReadOnlyList<int>?>(nameof(Выделенные));
    public IReadOnlyList<int>? Выделенные { get => GetValue(ВыделенныеProperty); set => SetValue(ВыделенныеProperty, value); }

    public event Action<int, bool>? ПузырьНажат;

    private static readonly IBrush Серая = new SolidColorBrush(Color.Parse("#C9C6BF"));
    private static readonly IBrush[] Палитра = new[] { "#9CC3E6", "#F4BE8A", "#A9D5A3", "#EBADC0", "#BFAEE3", "#F2D77E", "#8FCFC6", "#E0AD94", "#B5C7EE", "#D6C9A0" }
        .Select(ц => (IBrush)new SolidColorBrush(Color.Parse(ц))).ToArray();
    private static readonly IBrush ТекстНаПузыре = new SolidColorBrush(Color.Parse("#2B2B2B"));
    private const double Заполнение = 0.42; // доля площади холста под шары
    private const double Зазор = 2;         // свет между шарами, чтобы было видно, где границы

    /// <summary>
    /// Only Выделенные is registered as affecting rendering; data and size changes redraw through
    /// InvalidateVisual in Растрясти.
    /// </summary>
    static Пузыри() => AffectsRender<Пузыри>(ВыделенныеProperty);

    public Пузыри()
    {
        _таймер = new DispatcherTimer(TimeSpan.FromMilliseconds(16), DispatcherPriority.Render, (_, _) => Такт());
        ClipToBounds = true;
    }

    /// <summary>
    /// Under an unbounded dimension the control asks for a 400×200 default.
    /// </summary>
    protected override Size MeasureOverride(Size доступно) =>
        new(double.IsInfinity(доступно.Width) ? 400 : доступно.Width, double.IsInfinity(доступно.Height) ? 200 : доступно.Height);

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs изменение)
    {
        base.OnPropertyChanged(изменение);
        if (изменение.Property == ДанныеProperty)
            Пересобрать();
        else if (изменение.Property == BoundsProperty)
        {
            // A resize recomputes the target radii and reruns the layout, so balls rescale and
            // stay inside the new bounds.
            Размеры();
            _уложено = false;
            Растрясти();
        }
    }

    /// <summary>Входящие группы: шары, что пропали, уходят; новые появляются у середины поля; уже жившие сохраняют положение.</summary>
    private void Пересобрать()
    {
        var входящие = Данные ?? [];
        // Existing balls are keyed by Название, keeping the first ball for a repeated name. Remove
        // below makes each old ball matchable once, so a repeated incoming name gets a fresh ball.
        var старые = _шары.GroupBy(ш => ш.Название).ToDictionary(г => г.Key, г => г.First());
        _шары.Clear();
        var середина = new Point(Bounds.Width / 2, Bounds.Height / 2);
        for (var и = 0; и < входящие.Count; и++)
        {
            var д = входящие[и];
            if (!старые.Remove(д.Название, out var ш))
            {
                // Новая группа: у середины поля, под углом из хеша названия.
                var угол = Хеш(д.Название) % 360 * Math.PI / 180;
                // Start distance grows with position: the item at index 2 starts 8 + 12 = 20 px
                // from the centre.
                var далее = 8 + 6.0 * и;
                ш = new Шар(д.Название) { X = середина.X + далее * Math.Cos(угол), Y = середина.Y + далее * Math.Sin(угол) };
            }
            // Negative sums count as zero, keeping Math.Sqrt in Размеры valid. Such a ball still
            // gets the minimum radius of 7.
            ш.Сумма = Math.Max(0, д.Сумма);
            ш.Подпись = д.Подпись;
            ш.Подсказка = д.Подсказка;
            // Colour follows position rather than name, cycling every ten items, so index 10
            // reuses index 0's brush.
            ш.Кисть = д.Серый ? Серая : Палитра[и % Палитра.Length];
            ш.Номер = и;
            _шары.Add(ш);
        }
        // Drops a held ball that is no longer listed, so Шаг and Render do not pin an orphan.
        if (_взят is not null && !_шары.Contains(_взят))
            _взят = null;
        Размеры();
        _уложено = false;
        Растрясти();
    }

    /// <summary>Детерминированный хеш названия: порядок стартовых позиций не меняется между запусками (FNV-1a).</summary>
    private static uint Хеш(string с)
    {
        // 32-bit FNV-1a offset basis and prime, applied per UTF-16 char. The uint multiply wraps.
        var рез = 2166136261u;
        foreach (var з in с)
            рез = (рез ^ з) * 16777619u;
        return рез;
    }

    /// <summary>Цель радиуса каждого пузыря — коэффициент × sqrt(сумма), так что шары вместе занимают заданную долю поля.</summary>
    private void Размеры()
    {
        var площадь = Bounds.Width * Bounds.Height;
        var суммаВсех = _шары.Sum(ш => ш.Сумма);
        // With a zero area or all sums zero, the radii keep their previous values.
        if (площадь <= 0 || суммаВсех <= 0)
            return;
        // The total area Σπ(k√s)² = πk²Σs equals Заполнение × area, which solves for k. For
        // example, with 400×200 and Σs = 1000, k ≈ 3.27, so a sum of 100 gets radius ≈ 32.7.
        var коэф = Math.Sqrt(Заполнение * площадь / (Math.PI * суммаВсех));
        // The ceiling keeps any ball within half the shorter side. Math.Max keeps the clamp range
        // valid when the field is tiny, and the minimum of 7 can push the total fill above the
        // target.
        var потолок = Math.Min(Bounds.Width, Bounds.Height) / 2 - Зазор;
        foreach (var ш in _шары)
            ш.Rцель = Math.Clamp(коэф * Math.Sqrt(ш.Сумма), 7, Math.Max(7, потолок));
        // Without animation the radii jump straight to their targets, because Шаг would otherwise
        // ease them only 18% per step.
        if (!ХодАнимации.Можно)
            foreach (var ш in _шары)
                ш.R = ш.Rцель;
    }

    /// <summary>Компоновка по кадру таймера, пока шары не успокоятся. Без анимации — сразу доводит до покоя.</summary>
    private void Растрясти()
    {
        // Resetting the counter gives every new request a full settling budget.
        _шагов = 0;
        if (ХодАнимации.Можно)
        {
            if (!_таймер.IsEnabled)
                _таймер.Start();
        }
        else
        {
            for (var и = 0; и < 400; и++)
                Шаг();
            _уложено = true;
        }
        InvalidateVisual();
    }

    private void Такт()
    {
        Шаг();
        InvalidateVisual();
        // Operator precedence reads this as (готовы && _шагов > 30) || _шагов > 300. The timer
        // never stops while a ball is held.
        var готовы = _шары.All(ш => Math.Abs(ш.Vx) + Math.Abs(ш.Vy) < 0.05 && Math.Abs(ш.R - ш.Rцель) < 0.3);
        if (_взят is null && (готовы && _шагов > 30 || _шагов > 300))
        {
            _таймер.Stop();
            _уложено = true;
        }
    }

    private void Шаг()
    {
        _шагов++;
        var (ширина, высота) = (Bounds.Width, Bounds.Height);
        if (ширина <= 0 || высота <= 0 || _шары.Count == 0)
            return;
        var (цx, цy) = (ширина / 2, высота / 2);
        foreach (var ш in _шары)
        {
            // The radius closes 18% of the remaining gap each step: growing from 0 toward 30 gives
            // 5.4, then about 9.8.
            ш.R += (ш.Rцель - ш.R) * 0.18;
            if (ш == _взят)
            {
                ш.Vx = ш.Vy = 0;
                continue;
            }
            ш.Vx = (ш.Vx + (цx - ш.X) * 0.004) * 0.82; // тихая пружина к середине с затуханием
            ш.Vy = (ш.Vy + (цy - ш.Y) * 0.012) * 0.82; // по вертикали пружина жёстче
            ш.X += ш.Vx;
            ш.Y += ш.Vy;
        }
        // Разведение пересечений: взятый шар стоит, сосед отходит целиком; иначе оба поровну.
        for (var проход = 0; проход < 3; проход++)
            for (var и = 0; и < _шары.Count; и++)
                for (var к = и + 1; к < _шары.Count; к++)
                {
                    var (а, б) = (_шары[и], _шары[к]);
                    var (dx, dy) = (б.X - а.X, б.Y - а.Y);
                    var расст = Math.Sqrt(dx * dx + dy * dy);
                    // Required centre distance, which includes the visible gap. For radii 20 and
                    // 10 at distance 24, мин is 32, and the 8 px overlap is split 4 and 4.
                    var мин = а.R + б.R + Зазор;
                    if (расст >= мин)
                        continue;
                    if (расст < 0.01)
                    {
                        dx = 1;
                        dy = 0.5; // совпали позиции — разводим в условном направлении, не делением на ноль
                        расст = Math.Sqrt(1.25);
                    }
                    // Fraction of the current offset to add, so moving along (dx, dy) by this
                    // factor closes exactly the overlap, shared out by the weights below.
                    var раздвинуть = (мин - расст) / расст;
                    var (w1, w2) = а == _взят ? (0, 1) : б == _взят ? (1, 0) : (0.5, 0.5);
                    а.X -= dx * раздвинуть * w1;
                    а.Y -= dy * раздвинуть * w1;
                    б.X += dx * раздвинуть * w2;
                    б.Y += dy * раздвинуть * w2;
                }
        foreach (var ш in _шары)
        {
            // A 1 px margin from each edge. When a ball is wider than the field, Math.Max pins it
            // at R + 1 instead of throwing on an inverted range.
            ш.X = Math.Clamp(ш.X, ш.R + 1, Math.Max(ш.R + 1, ширина - ш.R - 1));
            ш.Y = Math.Clamp(ш.Y, ш.R + 1, Math.Max(ш.R + 1, высота - ш.R - 1));
        }
    }

    public override void Render(DrawingContext холст)
    {
        // When ХодАнимации.Можно is false and the layout has not been settled, the first render
        // settles it synchronously.
        if (!_уложено && !ХодАнимации.Можно)
        {
            for (var и = 0; и < 400; и++)
                Шаг();
            _уложено = true;
        }
        // Выделение — по номерам шаров
        var выделение = Выделенные is { Count: > 0 } в ? в.ToHashSet() : null;
        // взятый рисуется поверх остальных
        foreach (var ш in _шары.OrderBy(с => с == _взят ? 1 : 0))
        {
            // Balls still growing in from near-zero radius are skipped.
            if (ш.R < 1)
                continue;
            var центр = new Point(ш.X, ш.Y);
            // Selection wins over holding. A 2.5 outline shrinks the drawn radius by half its
            // width so the stroke stays inside the ball.
            var обводка = выделение?.Contains(ш.Номер) == true ? new Pen(ТекстНаПузыре, 2.5)
                : ш == _взят ? new Pen(ТекстНаПузыре, 1.5) : null;
            холст.DrawEllipse(ш.Кисть, обводка, центр, обводка is not null && обводка.Thickness > 2 ? ш.R - 1.25 : ш.R, обводка is not null && обводка.Thickness > 2 ? ш.R - 1.25 : ш.R);
            if (ш.R < 15)
                continue; // мелкие шары не подписывают
            var ширинаТекста = ш.R * 1.7; // уже диаметра, чтобы текст не вылезал за обод
            // Font size scales with the radius within fixed bounds: at R = 40 the name gets 12.5
            // and the subtitle 10. The subtitle appears only from R = 26.
            var название = Текст(ш.Название, Math.Clamp(ш.R / 3.2, 10, 13), ширинаТекста, FontWeight.SemiBold);
            var подпись = ш.R >= 26 ? Текст(ш.Подпись, Math.Clamp(ш.R / 4, 9.5, 11.5), ширинаТекста, FontWeight.Normal) : null;
            var высота2 = название.Height + (подпись?.Height ?? 0);
            // Top of the one- or two-line block, so the block is vertically centred on the ball.
            var y = ш.Y - высота2 / 2;
            холст.DrawText(название, new Point(ш.X - ширинаТекста / 2, y));
            if (подпись is not null)
                холст.DrawText(подпись, new Point(ш.X - ширинаТекста / 2, y + название.Height));
        }
    }

    /// <summary>
    /// Single-line text, centred within at least 10 px, with overflow cut by an ellipsis.
    /// </summary>
    private static FormattedText Текст(string текст, double кегль, double ширина, FontWeight вес) =>
        new(текст, Русская, FlowDirection.LeftToRight, new Typeface(FontFamily.Default, weight: вес), кегль, ТекстНаПузыре)
        { MaxTextWidth = Math.Max(10, ширина), MaxLineCount = 1, Trimming = TextTrimming.CharacterEllipsis, TextAlignment = TextAlignment.Center };

    /// <summary>Указатель принимается во всём прямоугольнике элемента, а не только там, где что-то нарисовано.</summary>
    public bool HitTest(Point точка) => new Rect(Bounds.Size).Contains(точка);

    /// <summary>Название шара в точке — последнего из подходящих.</summary>
    public string? ПузырьВТочке(Point точка) => Под(точка)?.Название;

    /// <summary>
    /// Point-in-circle test without a square root. The last match follows list order, which differs
    /// from drawing order only for the held ball.
    /// </summary>
    private Шар? Под(Point точка) =>
        _шары.LastOrDefault(ш => (точка.X - ш.X) * (точка.X - ш.X) + (точка.Y - ш.Y) * (точка.Y - ш.Y) <= ш.R * ш.R);

    /// <summary>Где шар группы сейчас.</summary>
    public Point? Где(string название) =>
        _шары.FirstOrDefault(ш => ш.Название == название) is { } ш ? new Point(ш.X, ш.Y) : null;

    protected override void OnPointerPressed(PointerPressedEventArgs событие)
    {
        base.OnPointerPressed(событие);
        // Only a left press that lands on a ball starts a grab; other presses fall through
        // unhandled.
        if (!событие.GetCurrentPoint(this).Properties.IsLeftButtonPressed || Под(событие.GetPosition(this)) is not { } ш)
            return;
        _взят = ш;
        var точка = событие.GetPosition(this);
        _смещение = new Point(точка.X - ш.X, точка.Y - ш.Y);
        _нажат = точка;
        _тащили = false;
        // Capture keeps move and release events coming even when the pointer leaves the control,
        // and Растрясти restarts the timer so neighbours keep moving around the held ball.
        событие.Pointer.Capture(this);
        Cursor = _тащить;
        ToolTip.SetIsOpen(this, false);
        Растрясти();
        событие.Handled = true;
    }

    protected override void OnPointerMoved(PointerEventArgs событие)
    {
        base.OnPointerMoved(событие);
        var точка = событие.GetPosition(this);
        if (_взят is not null)
        {
            // Manhattan distance: under 5 px from the press point is still treated as a click.
            if (!_тащили && Math.Abs(точка.X - _нажат.X) + Math.Abs(точка.Y - _нажат.Y) < 5)
                return; // дрожание при нажатии — не перетаскивание
            _тащили = true;
            _взят.X = Math.Clamp(точка.X - _смещение.X, _взят.R + 1, Math.Max(_взят.R + 1, Bounds.Width - _взят.R - 1));
            _взят.Y = Math.Clamp(точка.Y - _смещение.Y, _взят.R + 1, Math.Max(_взят.R + 1, Bounds.Height - _взят.R - 1));
            if (!ХодАнимации.Можно)
            {
                // Sixty synchronous steps let neighbours clear out of the way at once when
                // ХодАнимации.Можно is false.
                for (var и = 0; и < 60; и++)
                    Шаг();
            }
            else if (!_таймер.IsEnabled)
                Растрясти();
            // Keeps the step count from piling up during a long drag.
            _шагов = 0;
            InvalidateVisual();
            return;
        }
        var под = Под(точка);
        Cursor = под is null ? Cursor.Default : _рука;
        // The tooltip is touched only when the hovered ball changes. Closing it before reopening
        // makes the new text appear.
        if (под == _подсказкаДля)
            return;
        _подсказкаДля = под;
        ToolTip.SetTip(this, под?.Подсказка);
        ToolTip.SetIsOpen(this, false);
        if (под is not null)
            ToolTip.SetIsOpen(this, true);
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs событие)
    {
        base.OnPointerReleased(событие);
        if (_взят is not { } ш)
            return;
        _взят = null;
        событие.Pointer.Capture(null);
        Cursor = _рука;
        // A release without a drag reports the ball's Номер, with true when Ctrl or Meta (Cmd) is
        // held.
        if (!_тащили)
            ПузырьНажат?.Invoke(ш.Номер, событие.KeyModifiers.HasFlag(KeyModifiers.Control) || событие.KeyModifiers.HasFlag(KeyModifiers.Meta));
        Растрясти();
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs событие)
    {
        base.OnPointerCaptureLost(событие);
        // Losing capture ends a grab without raising ПузырьНажат, then lets the layout settle
        // again.
        if (_взят is null)
            return;
        _взят = null;
        Растрясти();
    }

    protected override void OnPointerExited(PointerEventArgs событие)
    {
        base.OnPointerExited(событие);
        _подсказкаДля = null;
        ToolTip.SetIsOpen(this, false);
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs событие)
    {
        // Stops the timer so it does not keep ticking for a control that has left the visual tree.
        _таймер.Stop();
        base.OnDetachedFromVisualTree(событие);
    }

    /// <summary>
    /// Mutable per-group state: position, velocity, current and target radius, plus display data
    /// copied in Пересобрать.
    /// </summary>
    private sealed class Шар(string название)
    {
        public string Название { get; } = название;
        public long Сумма;
        public string Подпись = string.Empty;
        public string Подсказка = string.Empty;
        public IBrush Кисть = Палитра[0];
        public int Номер;
        public double X, Y, Vx, Vy, R, Rцель;
    }
}
