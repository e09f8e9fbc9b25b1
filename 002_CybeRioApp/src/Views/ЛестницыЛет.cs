/*
 * Draws one column per year, each a stack of horizontal bars rising from a shared baseline, with a
 * year label underneath. Every bar width is scaled against the single largest value across all
 * years, so columns can be compared directly. A year's unassigned amount is drawn with
 * РомбСмыслов.Штрих in the row just above its stack. Changing the years list triggers a new
 * measure and render, while changing a brush only triggers a render.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Ступени лет: по колонке на год, ширина ступени — её доля от наибольшей,
/// неразнесённое — штрих-ромбом над ступенями, под колонкой — подпись года.</summary>
public sealed class ЛестницыЛет : Control
{
    public static readonly StyledProperty<IReadOnlyList<ЛестницаГода>?> ГодыProperty =
        AvaloniaProperty.Register<ЛестницыЛет, IReadOnlyList<ЛестницаГода>?>(nameof(Годы));

    public static readonly StyledProperty<IBrush?> КистьСлабаяProperty =
        AvaloniaProperty.Register<ЛестницыЛет, IBrush?>(nameof(КистьСлабая));

    public static readonly StyledProperty<IBrush?> КистьТекстаProperty =
        AvaloniaProperty.Register<ЛестницыЛет, IBrush?>(nameof(КистьТекста));

    /// <summary>
    /// Each row takes 14 units (a 12-unit bar plus a 2-unit gap), and the label band below the rows
    /// is 16 units tall.
    /// </summary>
    private const double Ступень = 12, Зазор = 2, Подпись = 16;
    private static readonly Typeface Шрифт =
        new("Segoe UI Variable Text, Segoe UI, Inter");

    static ЛестницыЛет()
    {
        AffectsRender<ЛестницыЛет>(ГодыProperty, КистьСлабаяProperty, КистьТекстаProperty);
        AffectsMeasure<ЛестницыЛет>(ГодыProperty);
    }

    public IReadOnlyList<ЛестницаГода>? Годы
    {
        get => GetValue(ГодыProperty);
        set => SetValue(ГодыProperty, value);
    }

    public IBrush? КистьСлабая
    {
        get => GetValue(КистьСлабаяProperty);
        set => SetValue(КистьСлабаяProperty, value);
    }

    public IBrush? КистьТекста
    {
        get => GetValue(КистьТекстаProperty);
        set => SetValue(КистьТекстаProperty, value);
    }

    /// <summary>
    /// The longest stack plus one row reserved for the unassigned mark; for example, stacks of 3
    /// and 5 give 6 rows and a measured height of 6*14+16=100.
    /// </summary>
    private int Ступеней =>
        (Годы ?? Array.Empty<ЛестницаГода>()).Select(г => г.Ступени.Count).DefaultIfEmpty(0).Max() + 1;

    protected override Size MeasureOverride(Size доступно) =>
        new(double.IsInfinity(доступно.Width) ? 380 : доступно.Width, Ступеней * (Ступень + Зазор) + Подпись);

    public override void Render(DrawingContext холст)
    {
        var годы = Годы ?? Array.Empty<ЛестницаГода>();
        if (годы.Count == 0) return;
        var ширинаГода = Bounds.Width / годы.Count;
        // Unassigned values are included in the maximum, and the 0.01 floor prevents division by
        // zero when every value is zero.
        var макс = Math.Max(0.01, годы.SelectMany(г =>
            г.Ступени.Select(с => с.Высота).Append(г.Неразнесено)).Max());
        var дно = Ступеней * (Ступень + Зазор);
        for (var i = 0; i < годы.Count; i++)
        {
            var год = годы[i];
            var слева = i * ширинаГода;
            var шир = Math.Max(4, ширинаГода - 4);
            // ступени снизу вверх: индекс 0 — нижняя
            for (var s = 0; s < год.Ступени.Count; s++)
            {
                var (высота, цвет) = год.Ступени[s];
                // For example, a width of 100, a value of 3 and a maximum of 6 give a bar 50 wide,
                // centred in the column and at least 1 wide.
                var w = Math.Max(1, шир * высота / макс);
                // Row s spans from the baseline minus (s+1)*14, so s=0 sits directly on the
                // baseline.
                var прямоугольник = new Rect(слева + (ширинаГода - w) / 2, дно - (s + 1) * (Ступень + Зазор), w, Ступень);
                холст.DrawRectangle(new SolidColorBrush(
                    год.Неполный ? Color.FromArgb(160, цвет.R, цвет.G, цвет.B) : цвет, 1), null,
                    прямоугольник, 2, 2);
            }
            // неразнесённые события — штрих-ромб над ступенями
            if (год.Неразнесено > 0)
            {
                var w = Math.Max(1, шир * год.Неразнесено / макс);
                РомбСмыслов.Штрих(холст,
                    new Rect(слева + (ширинаГода - w) / 2, дно - (год.Ступени.Count + 1) * (Ступень + Зазор), w, Ступень),
                    КистьСлабая, 2);
            }
            // Columns narrower than 34 show a two-digit year, for example 2007 becomes "’07".
            var метка = ширинаГода < 34
                ? "’" + (год.Год % 100).ToString("00")
                : год.Год.ToString(CultureInfo.InvariantCulture);
            var txt = new FormattedText(метка, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                Шрифт, 10.5, год.Неполный ? КистьСлабая ?? Brushes.Gray : КистьТекста ?? Brushes.Black);
            // The label is centred in its column, 2 units below the baseline.
            холст.DrawText(txt, new Point(слева + (ширинаГода - txt.Width) / 2, дно + 2));
        }
    }
}
