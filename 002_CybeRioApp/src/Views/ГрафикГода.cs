/*
 * Draws a year of monthly values as an Avalonia control, either as bars rising from a zero line or
 * as a polyline, with forecast months drawn translucent or dashed. Render builds a rounded
 * vertical scale from every month that has data, draws the grid and its labels, then draws each
 * month with its captions. Changing Данные restarts an animation object whose Доля grows the
 * values from a base line. Render also stores the column width in _шаг, which Номер reuses to map
 * the pointer to a month for the tooltip, so hit-testing finds nothing before the first render.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>
/// Столбики по 12 месяцам года или ломаная линия (Линией).
/// Будущие месяцы и текущий показаны прогнозом; у текущего уже набранная часть — сплошной поверх прогноза.
/// </summary>
public sealed class ГрафикГода : Control
{
    public static readonly StyledProperty<IReadOnlyList<МесяцГодаГрафика>?> ДанныеProperty =
        AvaloniaProperty.Register<ГрафикГода, IReadOnlyList<МесяцГодаГрафика>?>(nameof(Данные));
    public static readonly StyledProperty<bool> ЛиниейProperty =
        AvaloniaProperty.Register<ГрафикГода, bool>(nameof(Линией));
    public static readonly StyledProperty<IBrush?> КистьProperty =
        AvaloniaProperty.Register<ГрафикГода, IBrush?>(nameof(Кисть));
    public static readonly StyledProperty<IBrush?> КистьМинусаProperty =
        AvaloniaProperty.Register<ГрафикГода, IBrush?>(nameof(КистьМинуса));
    public static readonly StyledProperty<IBrush?> КистьТекстаProperty =
        AvaloniaProperty.Register<ГрафикГода, IBrush?>(nameof(КистьТекста));
    public static readonly StyledProperty<IBrush?> КистьОсиProperty =
        AvaloniaProperty.Register<ГрафикГода, IBrush?>(nameof(КистьОси));
    public static readonly StyledProperty<IBrush?> КистьФонаProperty =
        AvaloniaProperty.Register<ГрафикГода, IBrush?>(nameof(КистьФона));
    public static readonly StyledProperty<int> ЗнаковProperty =
        AvaloniaProperty.Register<ГрафикГода, int>(nameof(Знаков), 2);

    static ГрафикГода()
    {
        // Registering every styled property here means a change to any of them triggers a redraw
        // without extra handlers.
        AffectsRender<ГрафикГода>(ДанныеProperty, ЛиниейProperty, КистьProperty, КистьМинусаProperty,
            КистьТекстаProperty, КистьОсиProperty, КистьФонаProperty, ЗнаковProperty);
    }

    public IReadOnlyList<МесяцГодаГрафика>? Данные
    {
        get => GetValue(ДанныеProperty);
        set => SetValue(ДанныеProperty, value);
    }

    public bool Линией
    {
        get => GetValue(ЛиниейProperty);
        set => SetValue(ЛиниейProperty, value);
    }

    public IBrush? Кисть
    {
        get => GetValue(КистьProperty);
        set => SetValue(КистьProperty, value);
    }

    public IBrush? КистьМинуса
    {
        get => GetValue(КистьМинусаProperty);
        set => SetValue(КистьМинусаProperty, value);
    }

    public IBrush? КистьТекста
    {
        get => GetValue(КистьТекстаProperty);
        set => SetValue(КистьТекстаProperty, value);
    }

    public IBrush? КистьОси
    {
        get => GetValue(КистьОсиProperty);
        set => SetValue(КистьОсиProperty, value);
    }

    public IBrush? КистьФона
    {
        get => GetValue(КистьФонаProperty);
        set => SetValue(КистьФонаProperty, value);
    }

    public int Знаков
    {
        get => GetValue(ЗнаковProperty);
        set => SetValue(ЗнаковProperty, value);
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs изменение)
    {
        // The animation object is created the first time data arrives and reused afterwards, so
        // each new data set replays the growth from the base line.
        if (изменение.Property == ДанныеProperty)
            (_ход ??= new ХодАнимации(this)).Пуск();
        base.OnPropertyChanged(изменение);
    }

    /// <inheritdoc cref="Avalonia.Layout.Layoutable.MeasureOverride(Avalonia.Size)" />
    protected override Size MeasureOverride(Size доступно) => new(
        double.IsInfinity(доступно.Width) ? 600 : доступно.Width,
        double.IsInfinity(доступно.Height) ? 200 : доступно.Height);

    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");
    private const double ПолеСлева = 64;
    private const double ПолеСверху = 12;
    private const double ПолеСнизу = 34;
    private double _шаг;
    private ХодАнимации? _ход;

    /// <summary>
    /// Номер столбика под указателем мыши: null — если слева от столбиков или за графиком.
    /// </summary>
    private int? Номер(double x)
    {
        IReadOnlyList<МесяцГодаГрафика>? исходные = Данные;
        if (исходные == null || исходные.Count == 0 || _шаг <= 0 || x < ПолеСлева) return null;
        // For example, with x = 200 and a column width of 50, (200 − 64) / 50 = 2.72 floors to
        // month index 2; x past the last column gives an index ≥ Count and is rejected.
        int номер = (int)Math.Floor((x - ПолеСлева) / _шаг);
        return номер < 0 || номер >= исходные.Count ? null : номер;
    }

    protected override void OnPointerMoved(PointerEventArgs событие)
    {
        base.OnPointerMoved(событие);
        // Outside any column the tooltip is cleared once, and _подсказкаДля is reset to −1 so
        // later moves over empty space skip this work.
        if (Номер(событие.GetPosition(this).X) is not { } номер)
        {
            if (_подсказкаДля != -1)
            {
                _подсказкаДля = -1;
                ToolTip.SetIsOpen(this, false);
                ToolTip.SetTip(this, null);
            }
            return;
        }
        // Moving within the same column does nothing, so the tooltip is not rebuilt on every
        // pointer move.
        if (номер == _подсказкаДля) return;
        _подсказкаДля = номер;
        ToolTip.SetTip(this, Данные![номер].Подсказка);
        // Closing before reopening makes an already open tooltip show again with the new month's
        // text.
        ToolTip.SetIsOpen(this, false);
        ToolTip.SetIsOpen(this, true);
    }

    protected override void OnPointerExited(PointerEventArgs событие)
    {
        base.OnPointerExited(событие);
        _подсказкаДля = -1;
        ToolTip.SetIsOpen(this, false);
    }

    public override void Render(DrawingContext холст)
    {
        IReadOnlyList<МесяцГодаГрафика>? исходные = Данные;
        if (исходные == null
            || исходные.Count == 0
            || Bounds.Width <= ПолеСлева + 10
            || Bounds.Height <= ПолеСверху + ПолеСнизу + 10)
            return;

        IBrush рост = Кисть ?? Brushes.SeaGreen;
        IBrush спад = КистьМинуса ?? Brushes.IndianRed;
        IBrush подпись = КистьТекста ?? Brushes.Gray;
        IBrush осьКисть = КистьОси ?? Brushes.LightGray;

        // Without an animation, доля is 1, so values are drawn at full size.
        double доля = _ход?.Доля ?? 1;
        decimal основа;
        List<МесяцГодаГрафика> ряд = исходные.Where(м => !м.БезДанных).ToList();
        // The range covers Факт and Было as well as Значение, so fact bars and previous-value
        // markers stay inside the plot; months marked БезДанных never affect the scale.
        long наверху = ряд.Count == 0 ? 0 : ряд.Max(м => Math.Max(Math.Max(м.Значение, м.Факт ?? м.Значение), м.Было ?? м.Значение));
        long внизу = ряд.Count == 0 ? 0 : ряд.Min(м => Math.Min(Math.Min(м.Значение, м.Факт ?? м.Значение), м.Было ?? м.Значение));
        // Bars always start at zero, so zero must lie inside the range; the line chart keeps the
        // data's own range.
        if (!Линией)
        {
            наверху = Math.Max(0, наверху);
            внизу = Math.Min(0, внизу);
        }
        // Math.Max(1, …) keeps the span positive when every value is equal.
        decimal шаг = ГрафикПотока.ШагШкалы(Math.Max(1, наверху - внизу));
        // For example, if ШагШкалы returns 500 and the top is 1234, the ceiling becomes 1500; a
        // bottom of −120 floors to −500.
        decimal потолок = Math.Ceiling(наверху / шаг) * шаг;
        decimal пол = Math.Floor(внизу / шаг) * шаг;
        // When both bounds round to the same value, such as all zeros, one step is added so the Y
        // mapping never divides by zero.
        if (потолок <= пол) потолок = пол + шаг;

        double высота = Bounds.Height - ПолеСверху - ПолеСнизу;
        // Maps an amount to pixels from the top: with ceiling 1000, floor −500, height 150 and top
        // margin 12, Y(0) = 12 + 150 × 1000 / 1500 = 112.
        double Y(decimal сумма) => ПолеСверху + высота * (double)((потолок - сумма) / (потолок - пол));
        // Animates from основа toward the value: with base 0, value 800 and доля 0.5, the drawn
        // amount is 400.
        decimal Растёт(long значение) => основа + (значение - основа) * (decimal)доля;

        double длина = Bounds.Width - ПолеСлева;

        // Горизонтальные линии шкалы пунктиром; нулевая у столбиков — сплошной.
        Pen линия = new(осьКисть, 1, new DashStyle([2, 3], 0));
        for (decimal сумма = пол; сумма <= потолок; сумма += шаг)
        {
            // Rounding and adding half a pixel puts each one-pixel line on a pixel centre so it
            // stays sharp.
            double yЛинии = Math.Round(Y(сумма)) + 0.5;
            холст.DrawLine(сумма == 0 && !Линией ? new Pen(осьКисть) : линия, new Point(ПолеСлева, yЛинии), new Point(Bounds.Width, yЛинии));
            FormattedText метка = Текст(ГрафикПотока.Коротко((long)сумма, Знаков), 10.5, подпись, 56, TextAlignment.Right);
            холст.DrawText(метка, new Point(0, yЛинии - метка.Height / 2));
        }

        // The column width is kept in a field because Номер needs it between renders.
        _шаг = длина / исходные.Count;
        // The bar leaves about 14 pixels of gap but stays between 4 and 36 pixels wide.
        double ширинаСтолбика = Math.Clamp(_шаг - 14, 4, 36);
        // Bars grow from zero; the line grows up from the bottom of the scale.
        основа = Линией ? пол : 0;

        // Для линии собираются точки месяцев с данными; будущие и текущий месяц — прогноз, их отрезки рисуются пунктиром.
        var точки = new List<(Point точка, bool будущий)?>();
        for (int i = 0; i < исходные.Count; i++)
        {
            МесяцГодаГрафика месяц = исходные[i];
            double Центр = ПолеСлева + _шаг * i + _шаг / 2;
            if (месяц.БезДанных)
            {
                точки.Add(null);
            }
            else if (Линией)
            {
                точки.Add((new Point(Центр, Y(Растёт(месяц.Значение))), месяц.Будущий || месяц.Текущий));
            }
            else
            {
                IBrush кисть = месяц.Значение < 0 ? спад : рост;
                double Y0 = Y(0);
                double Y1 = Y(Растёт(месяц.Значение));
                var место = new Rect(Центр - ширинаСтолбика / 2, Math.Min(Y0, Y1), ширинаСтолбика, Math.Abs(Y0 - Y1));
                if (месяц.Будущий) Прогноз(холст, кисть, место);
                else if (месяц.Текущий && месяц.Факт is { } фактЗначение && Math.Sign(фактЗначение) == Math.Sign(месяц.Значение) && Math.Abs(фактЗначение) < Math.Abs(месяц.Значение))
                {
                    Прогноз(холст, кисть, место);
                    double fact = Y(Растёт(фактЗначение));
                    Сплошной(холст, кисть, new Rect(Центр - ширинаСтолбика / 2, Math.Min(Y0, fact), ширинаСтолбика, Math.Abs(Y0 - fact)));
                }
                else if (месяц.Текущий) Прогноз(холст, кисть, место);
                else Сплошной(холст, кисть, место);

                // Прежнее значение месяца — горизонтальной чертой поверх столбика, чтобы обе величины читались одновременно.
                if (месяц.Было is { } былоЗначение)
                {
                    double Был = Math.Round(Y(Растёт(былоЗначение))) + 0.5;
                    холст.DrawLine(
                        new Pen(подпись, 2), new Point(Центр - ширинаСтолбика / 2 - 3, Был), new Point(Центр + ширинаСтолбика / 2 + 3, Был));
                }
            }

            // Подпись месяца под столбиком; при нехватке — красной. Ниже слово: «нехватка», «сейчас» или «прогноз» у первого будущего месяца.
            FormattedText бирка = Текст(месяц.Подпись, 11, месяц.Нехватка ? спад : подпись, _шаг, TextAlignment.Center);
            холст.DrawText(бирка, new Point(Центр - _шаг / 2, ПолеСверху + высота + 4));

            // The "прогноз" word appears only on the first month of each run of future months,
            // since i == 0 or the previous month is not future.
            string слово = месяц.Нехватка ? "нехватка" : месяц.Текущий ? "сейчас" : месяц.Будущий && (i == 0 || !исходные[i - 1].Будущий) ? "прогноз" : string.Empty;
            if (слово.Length > 0)
            {
                IBrush цвет = месяц.Нехватка ? спад : подпись;
                double ширина = _шаг + 20;
                FormattedText текст = Текст(слово, 10, цвет, ширина, TextAlignment.Center);
                холст.DrawText(текст, new Point(Центр - ширина / 2, ПолеСверху + высота + 4 + бирка.Height));
            }
        }

        if (Линией && точки.Count > 0)
        {
            // Прежние значения, если известны: тоньше, цветом подписей и пунктиром.
            Pen этот = new(подпись, 1.5, new DashStyle([2, 3], 0));
            for (int i = 1; i < исходные.Count; i++)
            {
                МесяцГодаГрафика было = исходные[i - 1];
                МесяцГодаГрафика месяц = исходные[i];
                // A previous-value segment needs data in both months and a Было in at least one;
                // the month without Было falls back to its current value.
                if (было.БезДанных || месяц.БезДанных || было.Было == null && месяц.Было == null)
                    continue;
                double x1 = ПолеСлева + _шаг * (i - 1) + _шаг / 2, x2 = x1 + _шаг;
                холст.DrawLine(
                    этот, new Point(x1, Y(Растёт(было.Было ?? было.Значение))), new Point(x2, Y(Растёт(месяц.Было ?? месяц.Значение))));
            }
            Pen прошлом = new(рост, 2), этом = new(рост, 2, new DashStyle([4, 3], 0));
            // A null point, a month without data, breaks the line; a segment is dashed when its
            // end month is a forecast.
            for (int i = 1; i < точки.Count; i++)
                if (точки[i - 1] is { } было && точки[i] is { } сейчас)
                    холст.DrawLine(сейчас.будущий ? этом : прошлом, было.точка, сейчас.точка);
            double радиус = Math.Clamp(_шаг / 8, 2.5, 4);
            // OfType skips the null entries; forecast points are hollow, filled with the
            // background brush.
            foreach ((Point точка, bool будущий) in точки.OfType<(Point точка, bool будущий)>())
                холст.DrawEllipse(
                    будущий ? КистьФона ?? Brushes.White : рост,
                    new Pen(рост, 1.5),
                    точка, радиус, радиус);
        }
    }

    /// <summary>
    /// Сплошной столбик — уже известное значение.
    /// </summary>
    private static void Сплошной(DrawingContext холст, IBrush кисть, Rect место)
    {
        // Bars under half a pixel tall are skipped so zero values leave no sliver.
        if (место.Height >= 0.5) холст.DrawRectangle(кисть, null, new RoundedRect(место, 2));
    }

    /// <summary>
    /// Прогнозный столбик: полупрозрачная заливка и пунктирный контур.
    /// </summary>
    private static void Прогноз(DrawingContext холст, IBrush кисть, Rect место)
    {
        // The same half-pixel threshold as for solid bars applies here.
        if (место.Height < 0.5) return;
        using (холст.PushOpacity(0.3)) холст.DrawRectangle(кисть, null, new RoundedRect(место, 2));
        // Deflating by half a pixel keeps the one-pixel dashed outline inside the bar's rectangle.
        холст.DrawRectangle(null, new Pen(кисть, 1, new DashStyle([3, 2], 0)), new RoundedRect(место.Deflate(0.5), 2));
    }

    /// <summary>
    /// Every label is one line with an ellipsis, and its width never drops below 10 so narrow
    /// columns still get a label.
    /// </summary>
    private static FormattedText Текст(string текст, double кегль, IBrush кисть, double ширина, TextAlignment выравнивание) => new(
            текст, Русская, FlowDirection.LeftToRight,
            new Typeface("Segoe UI Variable Text, Segoe UI, Inter"), кегль, кисть)
    {
        MaxTextWidth = Math.Max(10, ширина),
        MaxLineCount = 1,
        Trimming = TextTrimming.CharacterEllipsis,
        TextAlignment = выравнивание
    };

    /// <summary>
    /// Index of the month whose tooltip is shown, or −1 when none is.
    /// </summary>
    private int _подсказкаДля = -1;
}
