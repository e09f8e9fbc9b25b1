/*
 * Avalonia control that draws a monthly cash-flow chart: income and expense as paired bars around
 * the zero line, the remainder as a line with dots, and a dashed grid with rounded scale labels.
 * Render computes the scale and the column width `_шаг`. Номер relies on that stored width to turn
 * a pointer X into a month index, so hovering, tapping and double-tapping do nothing until the
 * first render. Hovering fills a tooltip for that month, and taps raise МесяцВыбран or МесяцНажат
 * with the index. Each new Данные value snapshots the old list and starts ХодАнимации, which Сумма
 * reads so the drawn values move from their previous sums.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>Помесячный график F3.6 — доход/расход столбиками, остаток линией; год — на разделе/первом месяце.</summary>
public sealed class ГрафикПотока : Control
{
    /// <summary>
    /// Fixed ru-RU culture, so axis numbers and chart text are formatted the same way whatever the
    /// thread culture is.
    /// </summary>
    private static readonly CultureInfo Русская = CultureInfo.GetCultureInfo("ru-RU");

    public static readonly StyledProperty<IReadOnlyList<МесяцГрафика>?> ДанныеProperty =
        AvaloniaProperty.Register<ГрафикПотока, IReadOnlyList<МесяцГрафика>?>(nameof(Данные));
    public static readonly StyledProperty<IBrush?> КистьДоходаProperty =
        AvaloniaProperty.Register<ГрафикПотока, IBrush?>(nameof(КистьДохода));
    public static readonly StyledProperty<IBrush?> КистьРасходаProperty =
        AvaloniaProperty.Register<ГрафикПотока, IBrush?>(nameof(КистьРасхода));
    public static readonly StyledProperty<IBrush?> КистьЛинииProperty =
        AvaloniaProperty.Register<ГрафикПотока, IBrush?>(nameof(КистьЛинии));
    public static readonly StyledProperty<IBrush?> КистьТекстаProperty =
        AvaloniaProperty.Register<ГрафикПотока, IBrush?>(nameof(КистьТекста));
    public static readonly StyledProperty<IBrush?> КистьОсиProperty =
        AvaloniaProperty.Register<ГрафикПотока, IBrush?>(nameof(КистьОси));
    public static readonly StyledProperty<IBrush?> КистьФонаProperty =
        AvaloniaProperty.Register<ГрафикПотока, IBrush?>(nameof(КистьФона));
    /// <summary>
    /// Passed to Деньги as the number of fraction digits for both tooltip and axis amounts; it
    /// defaults to 2.
    /// </summary>
    public static readonly StyledProperty<int> ЗнаковProperty =
        AvaloniaProperty.Register<ГрафикПотока, int>(nameof(Знаков), 2);
    /// <summary>Буква единицы в подсказке, «Р» — для рублёвой картины.</summary>
    public static readonly StyledProperty<string?> ЗнакЕдиницыProperty =
        AvaloniaProperty.Register<ГрафикПотока, string?>(nameof(ЗнакЕдиницы));
    /// <summary>
    /// Index of the highlighted month; the default -1 highlights nothing, and Render ignores any
    /// value outside 0..Count-1.
    /// </summary>
    public static readonly StyledProperty<int> ВыбранProperty =
        AvaloniaProperty.Register<ГрафикПотока, int>(nameof(Выбран), -1);

    private const double ПолеСлева = 64, ПолеСверху = 12, ПолеСнизу = 34;
    /// <summary>
    /// Width of one month column in pixels, set only in Render and used by Номер for hit testing;
    /// it stays 0 until the first render.
    /// </summary>
    private double _шаг;
    private int _подсказкаДля = -1;                     // номер месяца, чья подсказка открыта
    // F3.11 — живые данные оживают столбиками: ход 0..1 поверх минувшей раскадровки.
    private ХодАнимации? _ход;
    /// <summary>
    /// Previous Доход, Расход and Осталось per month keyed by Подпись+Год, in that order, so
    /// indices 0, 1 and 2 match the строка argument of Сумма.
    /// </summary>
    private Dictionary<string, double[]>? _было;

    public int Выбран { get => GetValue(ВыбранProperty); set => SetValue(ВыбранProperty, value); }
    public IReadOnlyList<МесяцГрафика>? Данные { get => GetValue(ДанныеProperty); set => SetValue(ДанныеProperty, value); }
    public IBrush? КистьДохода { get => GetValue(КистьДоходаProperty); set => SetValue(КистьДоходаProperty, value); }
    public IBrush? КистьРасхода { get => GetValue(КистьРасходаProperty); set => SetValue(КистьРасходаProperty, value); }
    public IBrush? КистьЛинии { get => GetValue(КистьЛинииProperty); set => SetValue(КистьЛинииProperty, value); }
    public IBrush? КистьТекста { get => GetValue(КистьТекстаProperty); set => SetValue(КистьТекстаProperty, value); }
    public IBrush? КистьОси { get => GetValue(КистьОсиProperty); set => SetValue(КистьОсиProperty, value); }
    public IBrush? КистьФона { get => GetValue(КистьФонаProperty); set => SetValue(КистьФонаProperty, value); }
    public int Знаков { get => GetValue(ЗнаковProperty); set => SetValue(ЗнаковProperty, value); }
    public string? ЗнакЕдиницы { get => GetValue(ЗнакЕдиницыProperty); set => SetValue(ЗнакЕдиницыProperty, value); }

    /// <summary>Щелчок по столбцу — помощник «Поток» за этот месяц (F3.15), ⏱ 9.</summary>
    public event EventHandler<int>? МесяцВыбран;

    /// <summary>Двойной щелчок по столбцу — «Куда всё делось» за этот месяц (F3.16), ⏱ 10.</summary>
    public event EventHandler<int>? МесяцНажат;

    public ГрафикПотока()
    {
        Tapped += Нажат;
        DoubleTapped += ДвойноеНажатие;
    }

    static ГрафикПотока()
    {
        // ЗнакЕдиницыProperty is not listed because it only appears in tooltip text, so changing
        // it does not redraw the chart.
        AffectsRender<ГрафикПотока>(ДанныеProperty, КистьДоходаProperty, КистьРасходаProperty,
            КистьЛинииProperty, КистьТекстаProperty, КистьОсиProperty, КистьФонаProperty, ЗнаковProperty,
            ВыбранProperty);
    }

    /// <summary>Номер столбца под X, или null — слева от области столбцов и за правым краем.</summary>
    private int? Номер(double x)
    {
        IReadOnlyList<МесяцГрафика>? данные = Данные;
        // Example: with _шаг 40, x = 64 + 2.5·40 gives floor(2.5) = 2. Points left of the margin,
        // past the last column, with empty data, or before any render give null.
        return данные is not { Count: > 0 } || _шаг <= 0 || x < ПолеСлева ? null
            : (int)Math.Floor((x - ПолеСлева) / _шаг) is var индекс && индекс >= 0 && индекс < данные.Count ? индекс : null;
    }

    protected override void OnPointerMoved(PointerEventArgs событие)
    {
        base.OnPointerMoved(событие);
        int? индекс = Номер(событие.GetPosition(this).X);
        if (индекс is not { } и)
        {
            // Leaving the columns closes and clears the tooltip only once, because -1 marks that
            // nothing is open.
            if (_подсказкаДля != -1) { _подсказкаДля = -1; ToolTip.SetIsOpen(this, false); ToolTip.SetTip(this, null); }
            return;
        }
        if (и == _подсказкаДля) return;                 // та же подсказка — не дёргаем окно
        _подсказкаДля = и;
        МесяцГрафика м = Данные![и];
        string знак = string.IsNullOrEmpty(ЗнакЕдиницы) ? string.Empty : " " + ЗнакЕдиницы;
        ToolTip.SetTip(this, $"{м.Полностью}{(м.Идёт ? " — идёт" : string.Empty)}\n" +
            $"Доход: {Показать(м.Доход)}\nРасход: {Показать(м.Расход)}\nОсталось: {Показать(м.Осталось)}" +
            $"\nЩелчок — «Поток» за этот {м.Период} под графиком, двойной — «Куда всё делось» за него");
        // Closing before reopening makes the tooltip show again with the new month's text instead
        // of keeping the old one.
        ToolTip.SetIsOpen(this, false);
        ToolTip.SetIsOpen(this, true);
        return;
        // Local helper after the return: amount with hidden zeros plus the optional unit letter
        // with a leading space.
        string Показать(long с) => Деньги.Показать(с, Знаков, нулиСкрыты: true) + знак;
    }

    protected override void OnPointerExited(PointerEventArgs событие)
    {
        base.OnPointerExited(событие);
        // Resetting the index means re-entering over the same month rebuilds its tooltip instead
        // of being skipped as unchanged.
        _подсказкаДля = -1;
        ToolTip.SetIsOpen(this, false);
    }

    /// <summary>Выбор месяца — одинарным; двойной — «Куда всё делось».</summary>
    private void Нажат(object? отправитель, Avalonia.Input.TappedEventArgs е)
    {
        if (Номер(е.GetPosition(this).X) is { } и) МесяцВыбран?.Invoke(this, и);
    }

    private void ДвойноеНажатие(object? отправитель, Avalonia.Input.TappedEventArgs е)
    {
        if (Номер(е.GetPosition(this).X) is { } и) МесяцНажат?.Invoke(this, и);
    }

    protected override Size MeasureOverride(Size доступно)
    {
        // With unbounded space the chart asks for 600×240; otherwise it takes all the space it is
        // given.
        double ширина = double.IsInfinity(доступно.Width) ? 600 : доступно.Width;
        double высота = double.IsInfinity(доступно.Height) ? 240 : доступно.Height;
        return new Size(ширина, высота);
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs изменение)
    {
        if (изменение.Property == ДанныеProperty)
        {
            // The animation object is created once and reused; every later data change only takes
            // a new snapshot and restarts it.
            _ход ??= new ХодАнимации(this);
            _было = ХодАнимации.Снимок(изменение.OldValue as IReadOnlyList<МесяцГрафика>,
                м => м.Подпись + м.Год, м => new[] { (double)м.Доход, м.Расход, м.Осталось }, _было, _ход);
            _ход.Пуск();
        }
        base.OnPropertyChanged(изменение);
    }

    /// <summary>Сумма месяца под ход анимации: от прежнего значения к новому.</summary>
    private decimal Сумма(МесяцГрафика м, int строка, long стало)
    {
        ХодАнимации? ход = _ход;
        // A month missing from the snapshot starts from 0, so new months grow up from zero.
        // Without an animation object the final value is drawn directly.
        return (decimal)(ход is null ? стало : ход.Между(_было?.GetValueOrDefault(м.Подпись + м.Год)?[строка] ?? 0, стало));
    }

    public override void Render(DrawingContext холст)
    {
        IReadOnlyList<МесяцГрафика>? данные = Данные;
        // Below these sizes, or with no data, nothing is drawn, and _шаг keeps its last value.
        if (данные is null || данные.Count == 0 || Bounds.Width <= 74 || Bounds.Height <= 56) return;

        IBrush кисть_дохода = КистьДохода ?? Brushes.SeaGreen;
        IBrush кисть_расхода = КистьРасхода ?? Brushes.IndianRed;
        IBrush кисть_линии = КистьЛинии ?? Brushes.Black;
        IBrush кисть_текста = КистьТекста ?? Brushes.Gray;
        IBrush кисть_осей = КистьОси ?? Brushes.LightGray;

        // Размах — с нулём внутри; потолок и пол — до круглого шага шкалы.
        long верх = Math.Max(1, данные.Max(м => Math.Max(Math.Max(м.Доход, м.Расход), м.Осталось)));
        // Forcing верх ≥ 1 and низ ≤ 0 keeps zero inside the range. Example: верх 1000, низ −200
        // gives a 1200 range and a step of 500, so the ceiling is 1000 and the floor is −500.
        long низ = Math.Min(0, данные.Min(м => Math.Min(м.Осталось, Math.Min(м.Доход, м.Расход))));
        decimal шаг_шкалы = ШагШкалы(верх - низ);
        decimal потолок = Math.Ceiling((decimal)верх / шаг_шкалы) * шаг_шкалы;
        decimal пол = Math.Floor((decimal)низ / шаг_шкалы) * шаг_шкалы;
        // Guards the division in Y against a zero-height range.
        if (потолок <= пол) потолок = пол + шаг_шкалы;
        double высота = Bounds.Height - ПолеСверху - ПолеСнизу;
        double ширина = Bounds.Width - ПолеСлева;
        double Y(decimal сумма) => ПолеСверху + высота * (double)((потолок - сумма) / (потолок - пол));

        // Сетка и подписи шкалы; ноль — заметнее.
        var сетка = new Pen(кисть_осей, 1, new DashStyle(new[] { 2.0, 3 }, 0));
        for (decimal s = пол; s <= потолок; s += шаг_шкалы)
        {
            // Rounding and adding 0.5 puts 1-pixel grid lines on pixel centres so they draw sharp.
            double y = Math.Round(Y(s)) + 0.5;
            холст.DrawLine(s == 0 ? new Pen(кисть_осей) : сетка, new Point(ПолеСлева, y), new Point(Bounds.Width, y));
            // Labels are right-aligned in a 56-pixel box inside the 64-pixel left margin.
            FormattedText подпись = Текст(Коротко(decimal.ToInt64(s)), 10.5, кисть_текста, 56, Avalonia.Media.TextAlignment.Right);
            холст.DrawText(подпись, new Point(0, y - подпись.Height / 2));
        }
        double ноль = Y(0);

        _шаг = ширина / данные.Count;
        // Half-width of a bar, with a 4-pixel gap on each side of the pair. Example: _шаг 30 gives
        // 11, and _шаг 100 is capped at 22.
        double половина = Math.Clamp((_шаг - 8) / 2, 2, 22);

        // Подсветка месяца, на котором щёлкнули подробности (F3.16).
        if (Выбран >= 0 && Выбран < данные.Count)
        {
            using (холст.PushOpacity(0.35))
                холст.DrawRectangle(кисть_осей, null, new RoundedRect(
                    new Rect(ПолеСлева + _шаг * Выбран + 2, ПолеСверху, Math.Max(1, _шаг - 4), высота), 4));
        }

        // Подписи времени — через столько месяцев, чтобы в ряд входили без наложения.
        int шаг_подписей = Math.Max(1, (int)Math.Ceiling(ПолеСнизу / _шаг));
        var точки = new List<Point>(данные.Count);
        for (int и = 0; и < данные.Count; и++)
        {
            МесяцГрафика м = данные[и];
            double центр = ПолеСлева + _шаг * и + _шаг / 2;
            using (холст.PushOpacity(м.Идёт ? 0.45 : 1))
            {
                // Income sits left of the centre and expense right of it, with a 1-pixel gap on
                // each side. The running month is drawn faded.
                Столбик(холст, кисть_дохода, центр - половина - 1, половина, ноль, Y(Сумма(м, 0, м.Доход)));
                Столбик(холст, кисть_расхода, центр + 1, половина, ноль, Y(Сумма(м, 1, м.Расход)));
            }
            точки.Add(new Point(центр, Y(Сумма(м, 2, м.Осталось))));
            if (и % шаг_подписей == 0 || м.Идёт)
            {
                FormattedText строка_время = Текст(м.Подпись, 11, кисть_текста, _шаг * шаг_подписей, Avalonia.Media.TextAlignment.Center);
                холст.DrawText(строка_время, new Point(центр - _шаг * шаг_подписей / 2, ПолеСверху + высота + 4));
                // The year appears under the first column, under January or a month flagged
                // НачалоГода; the running month shows «идёт» there instead.
                string год = м.Идёт ? "идёт" : и == 0 || м.Подпись == "янв" || м.НачалоГода ? м.Год : string.Empty;
                if (год.Length > 0)
                {
                    FormattedText строка_год = Текст(год, 10, кисть_текста, _шаг * шаг_подписей, Avalonia.Media.TextAlignment.Center);
                    холст.DrawText(строка_год, new Point(центр - _шаг * шаг_подписей / 2, ПолеСверху + высота + 4 + строка_время.Height));
                }
            }
        }

        // Линия «осталось».
        var кисть_ост = new Pen(кисть_линии, 2);
        for (int и = 1; и < точки.Count; и++)
            холст.DrawLine(кисть_ост, точки[и - 1], точки[и]);
        // Dot radius is a sixth of a column, kept between 2.5 and 4 pixels. The running month's
        // dot is hollow, filled with the background brush or white.
        double р = Math.Clamp(_шаг / 6, 2.5, 4);
        for (int и = 0; и < точки.Count; и++)
            холст.DrawEllipse(данные[и].Идёт ? КистьФона ?? Brushes.White : кисть_линии,
                new Pen(кисть_линии, 1.5), точки[и], р, р);
    }

    /// <summary>Прямоугольник столбца от нуля до значения.</summary>
    private static void Столбик(DrawingContext холст, IBrush кисть, double x, double ширина, double ноль, double y)
    {
        double высота = Math.Abs(ноль - y);
        // Bars under half a pixel are skipped. Negative values extend downward from zero, yet only
        // the top corners are rounded.
        if (высота < 0.5) return;
        double верх = Math.Min(ноль, y);
        холст.DrawRectangle(кисть, null, new RoundedRect(new Rect(x, верх, ширина, высота), 2, 2, 0, 0));
    }

    /// <summary>Шаг шкалы — четверть размаха, округлённая до 1/2/5 × 10^k.</summary>
    internal static decimal ШагШкалы(long размах)
    {
        decimal грубо = Math.Max(1, размах) / 4m;
        decimal основание = 1;
        while (основание * 10 <= грубо) основание *= 10;
        // Example: a range of 1000 gives 250; the base grows to 100, and 250 falls under 5·100, so
        // the step is 500. A range of 0 is treated as 1 and gives a step of 1.
        return грубо <= основание ? основание
            : грубо <= 2 * основание ? 2 * основание
            : грубо <= 5 * основание ? 5 * основание
            : 10 * основание;
    }

    private static FormattedText Текст(string текст, double кегль, IBrush кисть, double ширина, Avalonia.Media.TextAlignment выравнивание)
        => new(текст, Русская, Avalonia.Media.FlowDirection.LeftToRight,
            new Avalonia.Media.Typeface("Segoe UI Variable Text, Segoe UI, Inter"), кегль, кисть)
        { MaxTextWidth = Math.Max(10, ширина), MaxLineCount = 1, Trimming = TextTrimming.CharacterEllipsis, TextAlignment = выравнивание };

    /// <summary>
    /// Uses the control's current Знаков for the axis labels.
    /// </summary>
    private string Коротко(long сумма) => Коротко(сумма, Знаков);

    /// <summary>Число без дроби — для осей графиков (F3.13); вне класса — тесту (⏱ 13).</summary>
    internal static string Коротко(long сумма, int знаков)
    {
        // Amounts are stored as integers and divided by Деньги's multiplier for the given digits
        // to get whole units before shortening.
        decimal в_единицах = (decimal)сумма / Деньги.Множитель(знаков);
        string знак = в_единицах < 0 ? "−" : string.Empty;
        в_единицах = Math.Abs(в_единицах);
        // Examples: 1 200 000 → «1,2 млн», 25 400 → «25 тыс.», 1500 → «1,5 тыс.», −300 → «−300»,
        // where the sign is the typographic minus rather than a hyphen.
        string строка = в_единицах >= 1_000_000 ? (в_единицах / 1_000_000).ToString("0.#", Русская) + " млн"
            : в_единицах >= 10_000 ? Math.Round(в_единицах / 1000).ToString("0", Русская) + " тыс."
            : в_единицах >= 1000 ? (в_единицах / 1000).ToString("0.#", Русская) + " тыс."
            : Math.Round(в_единицах).ToString("0", Русская);
        return знак + строка;
    }
}
