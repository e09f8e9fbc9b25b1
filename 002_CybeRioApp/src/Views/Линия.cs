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
/// Линия на холсте с осями: по горизонтали дата (раннее слева), по вертикали сумма (наибольшая сверху).
/// Следит за курсором: под ним подсвечивается ближайшая точка, а в подсказке выводятся её дата и сумма.
/// </summary>
public sealed class Линия : Control
{
    public static readonly StyledProperty<IReadOnlyList<ТочкаЛинии>?> ДанныеProperty =
        AvaloniaProperty.Register<Линия, IReadOnlyList<ТочкаЛинии>?>(nameof(Данные));

    public static readonly StyledProperty<IBrush?> КистьЛинииProperty =
        AvaloniaProperty.Register<Линия, IBrush?>(nameof(КистьЛинии));

    public static readonly StyledProperty<IBrush?> КистьТекстаProperty =
        AvaloniaProperty.Register<Линия, IBrush?>(nameof(КистьТекста));

    public static readonly StyledProperty<IBrush?> КистьОсиProperty =
        AvaloniaProperty.Register<Линия, IBrush?>(nameof(КистьОси));

    public static readonly StyledProperty<int> ЗнаковProperty =
        AvaloniaProperty.Register<Линия, int>(nameof(Знаков), 2);

    public IBrush? КистьЛинии
    {
        get => GetValue(КистьЛинииProperty);
        set => SetValue(КистьЛинииProperty, value);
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

    /// <summary>Сколько знаков после запятой ставить в числах (от 0 до 8, по умолчанию два).</summary>
    public int Знаков
    {
        get => GetValue(ЗнаковProperty);
        set => SetValue(ЗнаковProperty, value);
    }

    /// <summary>
    /// Точки, с которыми сравниваем: те же даты, но год назад. Если даты совпадают далеко
    /// не у всех точек (не сошлись серии), подсказка покажет меньше сравнений — это ожидаемо.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<ТочкаЛинии>?> ТеньProperty =
        AvaloniaProperty.Register<Линия, IReadOnlyList<ТочкаЛинии>?>(nameof(Тень));

    // Второй и третий слои — дополнительные линии своими кистями на общей шкале с основной.
    public static readonly StyledProperty<IReadOnlyList<ТочкаЛинии>?> Слой2Property =
        AvaloniaProperty.Register<Линия, IReadOnlyList<ТочкаЛинии>?>(nameof(Слой2));

    public static readonly StyledProperty<IBrush?> Кисть2Property =
        AvaloniaProperty.Register<Линия, IBrush?>(nameof(Кисть2));

    public static readonly StyledProperty<IReadOnlyList<ТочкаЛинии>?> Слой3Property =
        AvaloniaProperty.Register<Линия, IReadOnlyList<ТочкаЛинии>?>(nameof(Слой3));

    public static readonly StyledProperty<IBrush?> Кисть3Property =
        AvaloniaProperty.Register<Линия, IBrush?>(nameof(Кисть3));

    public IReadOnlyList<ТочкаЛинии>? Данные
    {
        get => GetValue(ДанныеProperty);
        set => SetValue(ДанныеProperty, value);
    }

    /// <summary>Те же значения год назад — пунктиром на графике и в подсказке.</summary>
    public IReadOnlyList<ТочкаЛинии>? Тень
    {
        get => GetValue(ТеньProperty);
        set => SetValue(ТеньProperty, value);
    }

    public IReadOnlyList<ТочкаЛинии>? Слой2
    {
        get => GetValue(Слой2Property);
        set => SetValue(Слой2Property, value);
    }

    public IBrush? Кисть2
    {
        get => GetValue(Кисть2Property);
        set => SetValue(Кисть2Property, value);
    }

    public IReadOnlyList<ТочкаЛинии>? Слой3
    {
        get => GetValue(Слой3Property);
        set => SetValue(Слой3Property, value);
    }

    public IBrush? Кисть3
    {
        get => GetValue(Кисть3Property);
        set => SetValue(Кисть3Property, value);
    }

    /// <summary>Фон всплывающей подсказки; кисть. Если не задана, подсказка не рисуется.</summary>
    public static readonly StyledProperty<IBrush?> ФонПодсказкиProperty =
        AvaloniaProperty.Register<Линия, IBrush?>(nameof(ФонПодсказки));

    public IBrush? ФонПодсказки
    {
        get => GetValue(ФонПодсказкиProperty);
        set => SetValue(ФонПодсказкиProperty, value);
    }

    private const double ПолеСверху = 8, ВысотаДат = 18, ШиринаЧисел = 56;

    /// <summary>Индекс точки под курсором; -1 — курсор вне линии.</summary>
    private int _подКурсором = -1;

    /// <summary>Промежуточные горизонтальные черты уровней с подписями сумм.</summary>
    public static readonly StyledProperty<bool> СеткаProperty =
        AvaloniaProperty.Register<Линия, bool>(nameof(Сетка));

    public bool Сетка
    {
        get => GetValue(СеткаProperty);
        set => SetValue(СеткаProperty, value);
    }

    private ХодАнимации? _ход;

    static Линия()
    {
        AffectsRender<Линия>(ДанныеProperty, КистьЛинииProperty, КистьТекстаProperty,
            КистьОсиProperty, ЗнаковProperty, ТеньProperty, ФонПодсказкиProperty, СеткаProperty,
                             Слой2Property, Кисть2Property, Слой3Property, Кисть3Property);
    }

    protected override void OnPointerMoved(PointerEventArgs аргументы)
    {
        base.OnPointerMoved(аргументы);
        // Подсказка рисуется только при заданной кисти; иначе и пересчитывать незачем.
        if (ФонПодсказки is null || Данные is not { Count: > 0 }) return;

        // Sorted by date here and again in Render so that the index stored in _подКурсором points
        // at the same point in both places; sorting in only one of them would highlight the wrong
        // point.
        var точки = Данные.OrderBy(т => т.Дата).ToList();
        double x = аргументы.GetPosition(this).X;
        double лев = 0, прав = Bounds.Width - ШиринаЧисел;
        int первыйДень = точки[0].Дата.DayNumber;
        // Clamped to at least one day so that the x formula never divides by zero when every point
        // shares one date; with a single point the x position is the centre anyway.
        int дней = Math.Max(1, точки[^1].Дата.DayNumber - первыйДень);

        int лучший = 0;
        double лучшийДим = double.MaxValue;
        for (int и = 0; и < точки.Count; и++)
        {
            // Must match the x formula in ТочкаВглад exactly, otherwise the highlighted point
            // drifts away from the cursor. Example: with points on day 0 and day 10 and a plot
            // width of 200, a point on day 5 sits at x = 100.
            double середина = точки.Count == 1
                ? (лев + прав) / 2
                : лев + (прав - лев) * (точки[и].Дата.DayNumber - первыйДень) / дней;
            double разница = Math.Abs(середина - x);
            if (разница < лучшийДим) { лучшийДим = разница; лучший = и; }
        }

        // Redraws only when the nearest point changes, so moving the cursor within one point's
        // zone costs no redraw.
        if (_подКурсором != лучший)
        {
            _подКурсором = лучший;
            InvalidateVisual();
        }
    }

    protected override void OnPointerExited(PointerEventArgs аргументы)
    {
        base.OnPointerExited(аргументы);
        if (_подКурсором >= 0)
        {
            _подКурсором = -1;
            InvalidateVisual();
        }
    }

    protected override Size MeasureOverride(Size доступно) =>
        new(double.IsInfinity(доступно.Width) ? 240 : доступно.Width,
            double.IsInfinity(доступно.Height) ? 120 : доступно.Height);

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs изменение)
    {
        // Only a change of Данные restarts the reveal animation; changing brushes, layers or the
        // shadow redraws at once without animating.
        if (изменение.Property == ДанныеProperty)
            (_ход ??= new ХодАнимации(this)).Пуск();
        base.OnPropertyChanged(изменение);
    }

    public override void Render(DrawingContext холст)
    {
        // Прозрачная заливка всей области — чтобы курсор ловился и там, где линии нет.
        холст.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, Bounds.Width, Bounds.Height));

        var данные = Данные;
        if (данные is null || данные.Count == 0) return;
        // If the control is too small to fit the value labels, the date row and the top margin,
        // nothing but the transparent fill is drawn.
        if (Bounds.Width <= ШиринаЧисел + 10 || Bounds.Height <= ВысотаДат + ПолеСверху + 4) return;

        var линия = КистьЛинии ?? Brushes.Gray;
        var текст = КистьТекста ?? Brushes.Gray;
        var ось = КистьОси ?? Brushes.LightGray;

        var точки = данные.OrderBy(т => т.Дата).ToList();
        var тень = Тень?.OrderBy(т => т.Дата).ToList();
        var сл2 = Слой2?.OrderBy(т => т.Дата).ToList();
        var сл3 = Слой3?.OrderBy(т => т.Дата).ToList();

        // Общая шкала для основной серии, тени и слоёв 2 и 3: на отдельных шкалах
        // их нельзя было бы сравнить.
        decimal наименьшее = точки.Min(т => т.Значение);
        var максимум = точки.Max(т => т.Значение);
        foreach (var набор in new[] { тень, сл2, сл3 })
        {
            if (набор is not { Count: > 0 }) continue;
            // The shadow and both layers widen the value range, so a layer far below the main
            // series pulls its lowest label and level lines down with it.
            наименьшее = Math.Min(наименьшее, набор.Min(т => т.Значение));
            максимум = Math.Max(максимум, набор.Max(т => т.Значение));
        }

        // When every value across all series is equal the range is zero: the points are centred
        // vertically, the top dashed line, the grid and the lower label are all skipped, and
        // КрасивыйШаг is never called, since Log10 of zero would break it.
        decimal размах = максимум - наименьшее;

        double левый = 0, правый = Bounds.Width - ШиринаЧисел;
        double верх = ПолеСверху, низ = Bounds.Height - ВысотаДат;
        double высота = низ - верх;
        // The x scale comes from the main series alone, so shadow or layer points dated outside
        // its range land beyond the left or right edge.
        double первыйДень = точки[0].Дата.DayNumber;
        double дней = Math.Max(1, точки[^1].Дата.DayNumber - первыйДень);

        var перо = new Pen(ось, 1);
        холст.DrawLine(перо, new Point(левый, низ + 0.5), new Point(правый, низ + 0.5));
        if (размах != 0)
        {
            // Вверху подписан максимум, внизу — минимум: без линии уровней это просто две цифры,
            // которые ничего не значат. Штриховая линия не спорит с графиком.
            var пунктир = new Pen(ось, 1) { DashStyle = DashStyle.Dash };
            холст.DrawLine(пунктир, new Point(левый, верх + 0.5), new Point(правый, верх + 0.5));
        }

        // Редкие черты между уровнями: по ним глаз сверяет высоту с суммой. Тонкое штриховое
        // перо — не рамка, а ориентир.
        if (Сетка && размах != 0)
        {
            var сетка = new Pen(ось, 1)
            {
                DashStyle = new DashStyle(new[] { 1.0, 3.0 }, 0)
            };
            decimal шаг = КрасивыйШаг(размах);
            // The first level is the smallest multiple of the step at or above the minimum.
            // Example: minimum 130 and step 50 give levels 150, 200, … up to but not including the
            // maximum.
            decimal уровень = Math.Ceiling(наименьшее / шаг) * шаг;
            while (уровень < максимум)
            {
                double у = низ - высота * (double)((уровень - наименьшее) / размах);
                // Близко к краям черта смотрелась бы наложенной на «наибольшее/наименьшее».
                if (у > верх + 12 && у < низ - 12)
                {
                    холст.DrawLine(сетка, new Point(левый, у + 0.5), new Point(правый, у + 0.5));
                    // Подпись справа, по центру черты.
                    var подпись = Текст(Число(уровень), текст);
                    холст.DrawText(подпись, new Point(правый + 6, у - подпись.Height / 2));
                }
                уровень += шаг;
            }
        }

        Point ТочкаВглад(ТочкаЛинии т)
        {
            double x = точки.Count == 1
                ? (левый + правый) / 2
                : левый + (правый - левый) * (т.Дата.DayNumber - первыйДень) / дней;
            // A larger value is drawn higher: the minimum sits at низ and the maximum at верх.
            double y = размах == 0 ? (верх + низ) / 2 : низ - высота * (double)((т.Значение - наименьшее) / размах);
            return new Point(x, y);
        }

        // Линии проявляются слева направо: обрезка по доле хода анимации.
        var обрезка = холст.PushClip(new Rect(0, 0,
            (правый - левый + 6) * (_ход?.Доля ?? 1), Bounds.Height));

        if (тень is { Count: >= 2 })
        {
            var геометрия = new StreamGeometry();
            using (var фигура = геометрия.Open())
            {
                фигура.BeginFigure(ТочкаВглад(тень[0]), false);
                for (int и = 1; и < тень.Count; и++) фигура.LineTo(ТочкаВглад(тень[и]));
                фигура.EndFigure(false);
            }
            // Бледный пунктир: «было столько», а не «есть столько».
            холст.DrawGeometry(null,
                new Pen(ось, 1.5, new DashStyle(new[] { 3.0, 3.0 }, 0),
                    PenLineCap.Flat, PenLineJoin.Round), геометрия);
        }

        // Слои 2 и 3 — каждый своей кистью; без кисти слой не рисуется.
        foreach (var (набор, кисть) in new[] { (сл2, Кисть2), (сл3, Кисть3) })
        {
            // A layer with fewer than two points draws nothing, so unlike the main series a lone
            // layer point never appears.
            if (набор is not { Count: >= 2 } || кисть is null) continue;
            var геометрия = new StreamGeometry();
            using (var фигура = геометрия.Open())
            {
                фигура.BeginFigure(ТочкаВглад(набор[0]), false);
                for (int и = 1; и < набор.Count; и++) фигура.LineTo(ТочкаВглад(набор[и]));
                фигура.EndFigure(false);
            }
            холст.DrawGeometry(null, new Pen(кисть, 1.5, null, PenLineCap.Flat, PenLineJoin.Round), геометрия);
        }

        // The main series goes on top of the shadow and the layers.
        if (точки.Count >= 2)
        {
            var геометрия = new StreamGeometry();
            using (var фигура = геометрия.Open())
            {
                фигура.BeginFigure(ТочкаВглад(точки[0]), false);
                for (int и = 1; и < точки.Count; и++)
                    фигура.LineTo(ТочкаВглад(точки[и]));
                фигура.EndFigure(false);
            }
            холст.DrawGeometry(null, new Pen(линия, 2, null, PenLineCap.Flat, PenLineJoin.Round), геометрия);
        }

        // Кружочки — только для немногих точек; при сотнях точек они не нужны.
        if (точки.Count <= 40)
        {
            foreach (var точка in точки)
                холст.DrawEllipse(линия, null, ТочкаВглад(точка), 2.5, 2.5);
        }

        // The clip is released here so that the value labels, the dates and the tooltip are always
        // drawn in full, even while the animation is running.
        обрезка.Dispose();

        var естьНаименьшее = размах != 0;
        var вНаибольшее = Текст(Число(максимум), текст);
        var вНаименьшее = Текст(Число(наименьшее), текст);
        холст.DrawText(вНаибольшее, new Point(правый + 6, верх - вНаибольшее.Height / 2));
        if (естьНаименьшее)
            холст.DrawText(вНаименьшее, new Point(правый + 6, низ - вНаименьшее.Height / 2));

        var ранняя = Текст(Дата(точки[0].Дата), текст);
        холст.DrawText(ранняя, new Point(левый, низ + 4));
        if (точки.Count > 1)
        {
            var поздняя = Текст(Дата(точки[^1].Дата), текст);
            холст.DrawText(поздняя, new Point(правый - поздняя.Width, низ + 4));
        }

        // Подсказка с датой точки и её суммой, а при тени — и с суммой год назад.
        var фонПодсказки = ФонПодсказки;
        if (фонПодсказки is not null && _подКурсором >= 0)
        {
            // The index is clamped because Данные can shrink before the next cursor move updates
            // _подКурсором.
            var точка = точки[Math.Min(_подКурсором, точки.Count - 1)];
            var вглад = ТочкаВглад(точка);
            холст.DrawLine(new Pen(ось, 1) { DashStyle = DashStyle.Dash },
                new Point(вглад.X, верх), new Point(вглад.X, низ));
            холст.DrawEllipse(линия, null, вглад, 4, 4);

            string подсказка = точка.Дата.ToString("d MMMM yyyy", CultureInfo.GetCultureInfo("ru-RU"))
                + "\n" + Число(точка.Значение);
            // Та же дата в прошлом году по тени: если тени нет или такой даты в ней не нашлось,
            // подсказка показывает только текущий год.
            if (тень is { Count: > 0 })
            {
                // The shadow is matched on an exact date, so the shadow series has to carry the
                // same dates as the main one for a comparison to appear.
                var прошлый = тень.FirstOrDefault(т => т.Дата == точка.Дата);
                if (прошлый is not null)
                    подсказка += "\nгод назад:  " + Число(прошлый.Значение);
            }
            var надпись = Текст(подсказка, текст);

            const double ПолеПодсказки = 5, ПолеСбоку = 9;
            double ширина = надпись.Width + 2 * ПолеСбоку;
            double высотаПлашки = надпись.Height + 2 * ПолеПодсказки;
            // The tooltip box flips to the left of the point when it would cross into the
            // value-label column.
            double лево = вглад.X + 12 + ширина > правый ? вглад.X - 12 - ширина : вглад.X + 12;
            // The box is placed above the point and kept inside the plot: it is first held at or
            // above низ, and then the upper bound верх wins if the box is taller than the plot.
            double верхПлашки = Math.Max(верх, Math.Min(вглад.Y - высотаПлашки - 8, низ - высотаПлашки));

            холст.DrawRectangle(фонПодсказки, new Pen(ось, 1),
                new RoundedRect(new Rect(лево, верхПлашки, ширина, высотаПлашки), 5));
            холст.DrawText(надпись, new Point(лево + ПолеСбоку, верхПлашки + ПолеПодсказки));
        }
    }

    /// <summary>
    /// Шаг сетки: четверть размаха, округлённая вверх до 1, 2, 5 или 10, умноженных
    /// на степень десяти.
    /// Шаг делит высоту на полосы, линия-черта проводится на каждой полосе.
    /// </summary>
    private static decimal КрасивыйШаг(decimal размах)
    {
        // Example: a range of 730 gives a rough step of 182.5, a magnitude of 100 and a ratio of
        // 1.825, so the step is 2 × 100 = 200.
        decimal грубый = размах / 4;
        decimal разряд = (decimal)Math.Pow(10, Math.Floor(Math.Log10((double)грубый)));
        decimal отношение = грубый / разряд;
        return (отношение <= 1 ? 1
            : отношение <= 2 ? 2
            : отношение <= 5 ? 5 : 10) * разряд;
    }

    private static FormattedText Текст(string текст, IBrush кисть) => new(
        текст, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
        new Typeface("Segoe UI Variable Text, Segoe UI, Inter"), 10.5, кисть);

    private string Число(decimal значение) => значение.ToString(
        "N" + Math.Clamp(Знаков, 0, 8), CultureInfo.GetCultureInfo("ru-RU"));

    private static string Дата(DateOnly дата) =>
        дата.ToString("d MMM yyyy", CultureInfo.GetCultureInfo("ru-RU")).Replace(".", "");
}
