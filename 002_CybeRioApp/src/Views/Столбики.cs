/*
 * Draws a grouped bar chart: each item in Данные gets a bar for its current value and, when any
 * item has a past value or a past plan, a second bar beside it for the past. Planned amounts sit
 * on top of each bar as translucent dashed extensions. Render lays out the groups and stores the
 * computed group width in _ширинаГруппы. The hit test Группа reuses that width for tooltips on
 * pointer movement and for СтолбикНажат on tap, so neither reacts before the first render. When
 * Данные is replaced, the old values are snapshotted by label into _было and _ход is started, and
 * Render animates each height from its snapshot value to the new one.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>
/// Сгруппированные столбики сравнения по статьям: для каждой статьи пара столбиков — за выбранный
/// период и за прошлый отрезок. Рисованные, без зависимостей.
/// </summary>
public sealed class Столбики : Control
{
    public static readonly StyledProperty<IReadOnlyList<Столбик>?> ДанныеProperty =
        AvaloniaProperty.Register<Столбики, IReadOnlyList<Столбик>?>(nameof(Данные));

    public static readonly StyledProperty<IBrush?> КистьСейчасProperty =
        AvaloniaProperty.Register<Столбики, IBrush?>(nameof(КистьСейчас));

    public static readonly StyledProperty<IBrush?> КистьТогдаProperty =
        AvaloniaProperty.Register<Столбики, IBrush?>(nameof(КистьТогда));

    public static readonly StyledProperty<IBrush?> КистьТекстаProperty =
        AvaloniaProperty.Register<Столбики, IBrush?>(nameof(КистьТекста));

    public static readonly StyledProperty<IBrush?> КистьОсиProperty =
        AvaloniaProperty.Register<Столбики, IBrush?>(nameof(КистьОси));

    /// <summary>
    /// Number of fractional digits, default 2; it is passed to Деньги.Показать for tooltips and to
    /// Деньги.Множитель for the short bar labels.
    /// </summary>
    public static readonly StyledProperty<int> ЗнаковProperty =
        AvaloniaProperty.Register<Столбики, int>(nameof(Знаков), 2);

    public IReadOnlyList<Столбик>? Данные { get => GetValue(ДанныеProperty); set => SetValue(ДанныеProperty, value); }
    public IBrush? КистьСейчас { get => GetValue(КистьСейчасProperty); set => SetValue(КистьСейчасProperty, value); }
    public IBrush? КистьТогда { get => GetValue(КистьТогдаProperty); set => SetValue(КистьТогдаProperty, value); }
    public IBrush? КистьТекста { get => GetValue(КистьТекстаProperty); set => SetValue(КистьТекстаProperty, value); }
    public IBrush? КистьОси { get => GetValue(КистьОсиProperty); set => SetValue(КистьОсиProperty, value); }
    public int Знаков { get => GetValue(ЗнаковProperty); set => SetValue(ЗнаковProperty, value); }

    public static readonly StyledProperty<string?> ПодписьСейчасProperty =
        AvaloniaProperty.Register<Столбики, string?>(nameof(ПодписьСейчас));

    public static readonly StyledProperty<string?> ПодписьТогдаProperty =
        AvaloniaProperty.Register<Столбики, string?>(nameof(ПодписьТогда));

    public static readonly StyledProperty<string?> ЗнакЕдиницыProperty =
        AvaloniaProperty.Register<Столбики, string?>(nameof(ЗнакЕдиницы));

    public static readonly StyledProperty<string?> ИмяТогдаProperty =
        AvaloniaProperty.Register<Столбики, string?>(nameof(ИмяТогда));

    public string? ПодписьСейчас { get => GetValue(ПодписьСейчасProperty); set => SetValue(ПодписьСейчасProperty, value); }
    public string? ПодписьТогда { get => GetValue(ПодписьТогдаProperty); set => SetValue(ПодписьТогдаProperty, value); }
    public string? ЗнакЕдиницы { get => GetValue(ЗнакЕдиницыProperty); set => SetValue(ЗнакЕдиницыProperty, value); }
    public string? ИмяТогда { get => GetValue(ИмяТогдаProperty); set => SetValue(ИмяТогдаProperty, value); }

    static Столбики()
    {
        // Only the data and the four brushes trigger a redraw; Знаков and the caption strings are
        // read at render or hover time without invalidating.
        AffectsRender<Столбики>(ДанныеProperty, КистьСейчасProperty, КистьТогдаProperty, КистьТекстаProperty, КистьОсиProperty);
    }

    /// <summary>Нажатие по группе; передаётся номер её статьи.</summary>
    public event EventHandler<int>? СтолбикНажат;

    /// <summary>Номер группы под указателем, или <c>null</c>, если на промежутке или за пределами групп.</summary>
    private int? Группа(double x)
    {
        // Maps x to a group using the step of group width plus gap. With width 60 the step is 74:
        // x = 150 gives group 2 at offset 2, a hit; x = 140 gives group 1 at offset 66 > 60, which
        // falls in the gap and returns null.
        var данные = Данные;
        if (данные is null || данные.Count == 0 || _ширинаГруппы <= 0) return null;
        var шагГруппы = _ширинаГруппы + ЗазорМеждуГруппами;
        var группа = (int)Math.Floor(x / шагГруппы);
        var наПромежутке = x - группа * шагГруппы > _ширинаГруппы;
        return группа < 0 || группа >= данные.Count || наПромежутке ? null : группа;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs изменение)
    {
        // The snapshot is taken only while _ход is assigned, and it holds the values being
        // replaced, so the animation starts from what was on screen.
        if (изменение.Property == ДанныеProperty && _ход is not null)
        {
            // The array order Сейчас, Тогда, План, ПланТогда must match indices 0–3 used by В in
            // Render; a missing Тогда is stored as 0.
            _было = ХодАнимации.Снимок(изменение.OldValue as IReadOnlyList<Столбик>, с => с.Подпись,
                с => new[] { (double)с.Сейчас, с.Тогда ?? 0, с.План, с.ПланТогда }, _было, _ход);
            _ход.Пуск();
        }
        base.OnPropertyChanged(изменение);
    }

    protected override void OnPointerMoved(PointerEventArgs событие)
    {
        base.OnPointerMoved(событие);
        var данные = Данные;
        if (данные is null || данные.Count == 0 || _ширинаГруппы <= 0) return;
        // Over a gap or past the last group, any open tooltip is closed and cleared once;
        // _подсказкаДля = -1 prevents repeating this on every move.
        if (Группа(событие.GetPosition(this).X) is not { } группа)
        {
            if (_подсказкаДля != -1) { _подсказкаДля = -1; Avalonia.Controls.ToolTip.SetIsOpen(this, false); Avalonia.Controls.ToolTip.SetTip(this, null); }
            return;
        }
        // Staying inside the same group keeps the current tooltip instead of rebuilding its text.
        if (группа == _подсказкаДля) return;
        _подсказкаДля = группа;
        var с = данные[группа];
        var знак = string.IsNullOrEmpty(ЗнакЕдиницы) ? string.Empty : " " + ЗнакЕдиницы;
        var сейчас = (ПодписьСейчас ?? "Сейчас") + ": " + Деньги.Показать(с.Сейчас, Знаков) + знак;
        // Capitalises only the first character of ИмяТогда; for example "в прошлом году" becomes
        // "В прошлом году".
        var по = string.IsNullOrEmpty(ИмяТогда) ? "Тогда же" : char.ToUpper(ИмяТогда[0]) + ИмяТогда[1..];
        // A null Тогда omits the past line entirely, while a past value of exactly 0 shows a dash
        // instead of a formatted zero.
        var тогда = с.Тогда is { } т ? "\n" + по + " — " + (ПодписьТогда ?? "прошлый отрезок") + ": " + (т == 0 ? "—" : Деньги.Показать(т, Знаков) + знак) : "";
        var план = (с.План > 0 ? "\nПо плану ещё: " + Деньги.Показать(с.План, Знаков) + знак : "")
            + (с.ПланТогда > 0 ? "\nПо плану принесёт: " + Деньги.Показать(с.ПланТогда, Знаков) + знак : "");
        // An item with no actual amounts but some plan shows only its label and plan lines, so it
        // avoids two rows of zeros.
        ToolTip.SetTip(this, с.Сейчас == 0 && (с.Тогда ?? 0) == 0 && (с.План > 0 || с.ПланТогда > 0)
            ? с.Подпись + план
            : с.Подпись + "\n" + сейчас + тогда + план);
        // Открыть заново, чтобы подсказка встала на новую группу, а не осталась на прежней
        ToolTip.SetIsOpen(this, false);
        ToolTip.SetIsOpen(this, true);
    }

    protected override void OnPointerExited(PointerEventArgs событие)
    {
        base.OnPointerExited(событие);
        // Resetting to -1 ensures that re-entering over the same group rebuilds and reopens the
        // tooltip.
        _подсказкаДля = -1;
        Avalonia.Controls.ToolTip.SetIsOpen(this, false);
    }

    private const double ВысотаПодписей = 34;
    private const double ПолеСверху = 18;   // воздух над самым высоким значением, чтобы цифра его не касалась
    private const double ЗазорМеждуГруппами = 14;
    private const double ЗазорВГруппе = 3;
    private const double НаименьшаяШиринаГруппы = 56;
    private const double НаибольшаяШиринаГруппы = 96;   // Когда группа шире, столбики расползаются и соседи делаются не сравнить
    /// <summary>
    /// Set only in Render and read by Группа; it stays 0 until the first render with data, which
    /// makes hit testing return null.
    /// </summary>
    private double _ширинаГруппы;
    /// <summary>
    /// Index of the group whose tooltip is shown; -1 means none.
    /// </summary>
    private int _подсказкаДля = -1;
    private readonly ХодАнимации _ход;
    /// <summary>
    /// Previous values keyed by item label, produced by ХодАнимации.Снимок; null until the data has
    /// been replaced at least once.
    /// </summary>
    private Dictionary<string, double[]>? _было;

    public Столбики()
    {
        _ход = new ХодАнимации(this);
        // Нажатие по столбику сообщает номер его статьи
        Tapped += Нажатие;
    }

    private void Нажатие(object? _, Avalonia.Input.TappedEventArgs е)
    {
        if (Группа(е.GetPosition(this).X) is { } группа) СтолбикНажат?.Invoke(this, группа);
    }

    /// <summary><c>NaN</c> и <c>Infinity</c> у элемента без размера приводят компоновку в исключение — из них выходит <paramref name="запас"/> или 0.</summary>
    internal static double Конечное(double значение, double запас = 0) => double.IsInfinity(значение) || double.IsNaN(значение) ? запас : значение;

    protected override Size MeasureOverride(Size доступно)
    {
        var число = Данные?.Count ?? 0;
        // An unbounded width becomes 0 and an unbounded height becomes 160, so the returned size
        // is always finite.
        var ширина = Конечное(доступно.Width);
        // Не шире, чем нужно группам наименьшей ширины
        var максимум = Math.Max(число * (НаименьшаяШиринаГруппы + Столбики.ЗазорМеждуГруппами), 0);
        var высота = Конечное(доступно.Height, 160);
        return new Size(Math.Min(ширина, максимум), высота);
    }

    public override void Render(DrawingContext холст)
    {
        if (Данные is not { Count: > 0 } данные || Bounds.Width <= 0 || Bounds.Height <= 0) return;
        var сейчас = КистьСейчас ?? Brushes.Gray;
        var тогда = КистьТогда ?? Brushes.LightGray;
        var текст = КистьТекста ?? Brushes.Gray;
        var ось = КистьОси ?? Brushes.LightGray;
        // The scale is the tallest stack, current plus plan or past plus past plan, so no bar with
        // its extension exceeds the axis height.
        var наибольшее = данные.Max(с => Math.Max(с.Сейчас + с.План, (с.Тогда ?? 0) + с.ПланТогда));
        // If every stack is zero or negative, nothing is drawn, not even the axis.
        if (наибольшее <= 0) return;
        var высотаПодписей = Столбики.ВысотаПодписей;
        var высотаОси = Bounds.Height - Столбики.ПолеСверху - высотаПодписей;
        // Width left per group after the gaps, capped at 96. With 400 px and 5 items: (400 − 4 ×
        // 14) / 5 = 68.8; with 2 items it is 193, so 96 is used.
        var ходГрупп = (Bounds.Width - Столбики.ЗазорМеждуГруппами * (данные.Count - 1)) / данные.Count;
        var ширинаГруппы = Math.Min(Столбики.НаибольшаяШиринаГруппы, ходГрупп);
        _ширинаГруппы = ширинаГруппы;
        var есть_тогда = данные.Any(с => с.Тогда is not null || с.ПланТогда > 0);
        // If any item has past data, every group is split into two bars separated by 3 px;
        // otherwise each current bar takes the whole group width.
        var ширинаСтолбика = есть_тогда ? (ширинаГруппы - Столбики.ЗазорВГруппе) / 2 : ширинаГруппы;
        var дно = Столбики.ПолеСверху + высотаОси;
        // The axis spans only the groups drawn, which can be narrower than Bounds when the group
        // width is capped.
        var ширина = ширинаГруппы * данные.Count + Столбики.ЗазорМеждуГруппами * (данные.Count - 1);
        // Нижняя ось есть всегда — без неё столбик не из чего читать
        холст.DrawLine(new Pen(ось), new Point(0, дно + 0.5), new Point(ширина, дно + 0.5));
        var x = 0d;
        var индекс = -1;
        foreach (var статья in данные)
        {
            индекс++;
            var было = _было?.GetValueOrDefault(статья.Подпись);
            // Height of one value: _ход.Между moves from the snapshot value (0 if the label is
            // new) towards the new value, then the result is scaled and capped at the axis height.
            double В(int ii, long стало) => Math.Min(высотаОси, высотаОси * _ход.Между(было?[ii] ?? 0, стало) / наибольшее);
            var высотаСейчас = В(0, статья.Сейчас);
            var высотаТогда = есть_тогда ? В(1, статья.Тогда ?? 0) : 0;
            var высотаПлан = В(2, статья.План);
            var высотаПланТогда = есть_тогда ? В(3, статья.ПланТогда) : 0;
            // Top corners are rounded only when no plan extension sits on top; otherwise they stay
            // square so the extension joins flush.
            if (высотаСейчас != 0)
                холст.DrawRectangle(сейчас, null, new RoundedRect(new Rect(x, дно - высотаСейчас, ширинаСтолбика, высотаСейчас), высотаПлан > 0 ? 0 : 2, высотаПлан > 0 ? 0 : 2, 0, 0));
            if (высотаПлан > 0)
                Надставка(холст, сейчас, new Rect(x, дно - Math.Max(0, высотаСейчас) - высотаПлан, ширинаСтолбика, высотаПлан));
            if (есть_тогда)
            {
                var уТогда = x + ширинаСтолбика + Столбики.ЗазорВГруппе;
                if (высотаТогда > 0) холст.DrawRectangle(тогда, null, new RoundedRect(new Rect(уТогда, дно - высотаТогда, ширинаСтолбика, высотаТогда), высотаПланТогда > 0 ? 0 : 2, высотаПланТогда > 0 ? 0 : 2, 0, 0));
                if (высотаПланТогда > 0) Надставка(холст, тогда, new Rect(уТогда, дно - Math.Max(0, высотаТогда) - высотаПланТогда, ширинаСтолбика, высотаПланТогда));
            }
            // Value labels appear only when a group is at least 64 px wide, and they are placed
            // above the taller of the two stacks, clamped to the top edge.
            if (ширинаГруппы >= 64 && статья.Сейчас + статья.План != 0)
            {
                var подпись = Текст(Коротко(статья.Сейчас + статья.План), 10.5, текст, ширинаГруппы);
                var вершина = дно - Math.Max(высотаСейчас + высотаПлан, высотаТогда + высотаПланТогда);
                холст.DrawText(подпись, new Point(x, Math.Max(0, вершина - подпись.Height - 2)));
            }
            // Подписывается каждая n-я группа, чтобы подписи не наползали друг на друга
            var каждая = Math.Max(1, (int)Math.Ceiling(42d / (ширинаГруппы + Столбики.ЗазорМеждуГруппами)));
            if (индекс % каждая == 0)
            {
                // A label may spread over the whole stride it represents, including the gaps it
                // skips.
                var подпись = Текст(статья.Подпись, 11, текст, ширинаГруппы * каждая + Столбики.ЗазорМеждуГруппами * (каждая - 1));
                холст.DrawText(подпись, new Point(x, дно + 6));
            }
            x += ширинаГруппы + Столбики.ЗазорМеждуГруппами;
        }
    }

    /// <summary>
    /// Надставка поверх основного — полупрозрачной заливкой и штриховой каймой: так видно, что основная часть и есть факт,
    /// а надставка — то, что ещё не сделано, и не спутать её с фактом, лишь слегка приглушённым.
    /// </summary>
    private static void Надставка(DrawingContext холст, IBrush кисть, Rect место)
    {
        var фигура = new RoundedRect(место, 2, 2, 0, 0);
        using (холст.PushOpacity(0.30))
            холст.DrawRectangle(кисть, null, фигура);
        // A 1 px dashed border with dashes of 3 and gaps of 2 is drawn inside a rectangle shrunk
        // by half a pixel, so the stroke stays within the extension.
        var штрих = new Pen(кисть, 1, new DashStyle([3d, 2d], 0));
        холст.DrawRectangle(null, штрих, new RoundedRect(место.Deflate(0.5), 2, 2, 0, 0));
    }

    /// <summary>
    /// Text is centred, limited to two lines and trimmed with an ellipsis; the width never drops
    /// below 10.
    /// </summary>
    private static FormattedText Текст(string текст, double кегль, IBrush кисть, double ширина)
        => new(текст, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            new Typeface("Segoe UI Variable Text, Segoe UI, Inter"), кегль, кисть)
        { MaxTextWidth = Math.Max(10, ширина), MaxLineCount = 2, Trimming = TextTrimming.CharacterEllipsis, TextAlignment = TextAlignment.Center };

    /// <summary>Сумма коротко — в тысячах или миллионах, чтобы подпись влезла над столбиком.</summary>
    private string Коротко(long сумма)
    {
        // The stored amount is divided by Деньги.Множитель(Знаков) before bucketing: 1 500 000
        // becomes "1,5 млн", 12 345 becomes "12 тыс.", 2 500 becomes "2,5 тыс.", and smaller or
        // negative values are rounded to a whole number.
        var значение = (decimal)сумма / Деньги.Множитель(Знаков);
        return значение switch
        {
            >= 1_000_000 => (значение / 1_000_000).ToString("0.#", CultureInfo.GetCultureInfo("ru-RU")) + " млн",
            >= 10_000 => Math.Round(значение / 1000).ToString("0", CultureInfo.GetCultureInfo("ru-RU")) + " тыс.",
            >= 1_000 => (значение / 1000).ToString("0.#", CultureInfo.GetCultureInfo("ru-RU")) + " тыс.",
            _ => Math.Round(значение).ToString("0", CultureInfo.GetCultureInfo("ru-RU")),
        };
    }
}
