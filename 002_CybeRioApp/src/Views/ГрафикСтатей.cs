/*
 * Draws a grouped bar chart or a line chart of category sums per period on a plain control,
 * scaling every value against the largest sum across all rows. Rendering and hit testing share one
 * geometry: a left margin for the scale, equal period widths, and bars placed in the middle 80
 * percent of each period. A click maps the pointer back to a row and period index and raises
 * СтолбикВыбран. Any property change triggers a redraw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>
/// График «Статей рядом»: у каждого периода — столбики отмеченных статей рядом, или линия каждой статьи
/// через периоды. Слева — шкала до наибольшей суммы, снизу — подписи периодов. Щелчок сообщает ряд и период.
/// </summary>
public sealed class ГрафикСтатей : Control
{
    public static readonly StyledProperty<IReadOnlyList<ПериодСтатей>?> ПериодыProperty =
        AvaloniaProperty.Register<ГрафикСтатей, IReadOnlyList<ПериодСтатей>?>(nameof(Периоды));
    public static readonly StyledProperty<IReadOnlyList<РядСтатьи>?> РядыProperty =
        AvaloniaProperty.Register<ГрафикСтатей, IReadOnlyList<РядСтатьи>?>(nameof(Ряды));
    public static readonly StyledProperty<bool> ЛинииProperty = AvaloniaProperty.Register<ГрафикСтатей, bool>(nameof(Линии));
    public static readonly StyledProperty<int> ЗнаковProperty = AvaloniaProperty.Register<ГрафикСтатей, int>(nameof(Знаков), 2);
    public static readonly StyledProperty<string?> ЗнакЕдиницыProperty = AvaloniaProperty.Register<ГрафикСтатей, string?>(nameof(ЗнакЕдиницы));
    public static readonly StyledProperty<IBrush?> КистьТекстаProperty = AvaloniaProperty.Register<ГрафикСтатей, IBrush?>(nameof(КистьТекста));
    public static readonly StyledProperty<IBrush?> КистьОсиProperty = AvaloniaProperty.Register<ГрафикСтатей, IBrush?>(nameof(КистьОси));
    public static readonly StyledProperty<IBrush?> КистьФонаProperty = AvaloniaProperty.Register<ГрафикСтатей, IBrush?>(nameof(КистьФона));

    /// <summary>Поле слева под шкалу, снизу под подписи периодов, сверху над наибольшим столбиком.</summary>
    private const double Слева = 64, Снизу = 34, Сверху = 8;

    /// <summary>
    /// Registers every styled property, so changing any of them redraws the chart.
    /// </summary>
    static ГрафикСтатей() => AffectsRender<ГрафикСтатей>(ПериодыProperty, РядыProperty, ЛинииProperty, ЗнаковProperty,
        ЗнакЕдиницыProperty, КистьТекстаProperty, КистьОсиProperty, КистьФонаProperty);

    public IReadOnlyList<ПериодСтатей>? Периоды { get => GetValue(ПериодыProperty); set => SetValue(ПериодыProperty, value); }
    public IReadOnlyList<РядСтатьи>? Ряды { get => GetValue(РядыProperty); set => SetValue(РядыProperty, value); }
    public bool Линии { get => GetValue(ЛинииProperty); set => SetValue(ЛинииProperty, value); }
    public int Знаков { get => GetValue(ЗнаковProperty); set => SetValue(ЗнаковProperty, value); }
    public string? ЗнакЕдиницы { get => GetValue(ЗнакЕдиницыProperty); set => SetValue(ЗнакЕдиницыProperty, value); }
    public IBrush? КистьТекста { get => GetValue(КистьТекстаProperty); set => SetValue(КистьТекстаProperty, value); }
    public IBrush? КистьОси { get => GetValue(КистьОсиProperty); set => SetValue(КистьОсиProperty, value); }
    public IBrush? КистьФона { get => GetValue(КистьФонаProperty); set => SetValue(КистьФонаProperty, value); }

    /// <summary>Щелчок по столбику (или по точке линии): номер ряда и номер периода.</summary>
    public event EventHandler<(int, int)>? СтолбикВыбран;

    private int ЧислоПериодов => Периоды?.Count ?? 0;
    /// <summary>
    /// The period count is guarded against zero, so the width stays finite.
    /// </summary>
    private double ШиринаПериода => (Bounds.Width - Слева) / Math.Max(1, ЧислоПериодов);
    /// <summary>
    /// At least 1, so Y never divides by zero, even when all sums are zero or there are no rows.
    /// </summary>
    private long Наибольшая => Math.Max(1, Ряды?.SelectMany(р => р.Суммы).DefaultIfEmpty().Max() ?? 1);
    /// <summary>
    /// Example: a height of 200 leaves 158 points between the margins; the largest sum maps to y 8
    /// and zero maps to y 166.
    /// </summary>
    private double Y(long сумма) => Сверху + (Bounds.Height - Снизу - Сверху) * (1 - (double)сумма / Наибольшая);

    private FormattedText Текст(string т) => new(т, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
        Typeface.Default, 11, КистьТекста ?? Brushes.Gray);

    public override void Render(DrawingContext рисунок)
    {
        if (КистьФона is { } фон) рисунок.FillRectangle(фон, new Rect(Bounds.Size));
        var ось = new Pen(КистьОси ?? Brushes.LightGray);
        рисунок.DrawLine(ось, new Point(Слева, Y(0)), new Point(Bounds.Width, Y(0)));
        // Only the top of the scale is labelled: the largest sum and the unit sign, at the
        // top-left corner.
        рисунок.DrawText(Текст(Деньги.Показать(Наибольшая, Знаков) + " " + ЗнакЕдиницы), new Point(0, 0));
        var ряды = Ряды ?? [];
        var ш = ШиринаПериода;
        // Подписи периодов — не теснее 48 точек.
        var через = Math.Max(1, (int)Math.Ceiling(48 / ш));
        // Example: a period width of 20 gives ceil(2.4) = 3, so every third period is labelled.
        for (var п = 0; п < ЧислоПериодов; п += через)
        {
            var период = Периоды![п];
            рисунок.DrawText(Текст(период.Подпись), new Point(Слева + п * ш + 2, Bounds.Height - Снизу + 4));
            // Год — под первым периодом, январём и первым кварталом; у идущего периода — «идёт» (как у ГрафикПотока).
            var год = период.Идёт ? "идёт" : п == 0 || период.Подпись == "янв" || период.НачалоГода ? период.Год : string.Empty;
            // A running period always shows «идёт» instead of a year.
            if (год.Length > 0) рисунок.DrawText(Текст(год), new Point(Слева + п * ш + 2, Bounds.Height - Снизу + 18));
        }
        for (var р = 0; р < ряды.Count; р++)
        {
            var суммы = ряды[р].Суммы;
            if (Линии)
            {
                var перо = new Pen(ряды[р].Кисть, 2);
                // Each segment joins the centres of two neighbouring periods; sums beyond the
                // period count are ignored.
                for (var п = 1; п < Math.Min(суммы.Count, ЧислоПериодов); п++)
                    рисунок.DrawLine(перо, new Point(Слева + (п - 0.5) * ш, Y(суммы[п - 1])), new Point(Слева + (п + 0.5) * ш, Y(суммы[п])));
                continue;
            }
            // Rows share 80 percent of the period width, which leaves 10 percent on each side.
            var ширина = ш * 0.8 / ряды.Count;
            for (var п = 0; п < Math.Min(суммы.Count, ЧислоПериодов); п++)
                рисунок.FillRectangle(ряды[р].Кисть, new Rect(new Point(Слева + п * ш + ш * 0.1 + р * ширина, Y(суммы[п])), new Point(Слева + п * ш + ш * 0.1 + (р + 1) * ширина, Y(0))));
        }
    }

    protected override void OnPointerPressed(PointerPressedEventArgs е)
    {
        base.OnPointerPressed(е);
        var т = е.GetPosition(this);
        var ряды = Ряды ?? [];
        // Clicks left of the plot area give a negative index and are ignored.
        var п = (int)Math.Floor((т.X - Слева) / ШиринаПериода);
        if (п < 0 || п >= ЧислоПериодов || ряды.Count == 0) return;
        // Столбики — по месту в группе периода, линии — ближайшая по высоте.
        var р = Линии
            ? Enumerable.Range(0, ряды.Count).Where(и => п < ряды[и].Суммы.Count).OrderBy(и => Math.Abs(Y(ряды[и].Суммы[п]) - т.Y)).DefaultIfEmpty(-1).First()
            : (int)Math.Floor((т.X - Слева - п * ШиринаПериода - ШиринаПериода * 0.1) / (ШиринаПериода * 0.8 / ряды.Count));
        // Example: a period width of 100 with 4 rows gives bars 20 wide, and a click 55 points
        // into the period yields floor(45 / 20) = 2. Clicks in the side gaps, or in a period no
        // line reaches (-1), fall outside the rows and raise nothing.
        if (р >= 0 && р < ряды.Count) СтолбикВыбран?.Invoke(this, (р, п));
    }
}
