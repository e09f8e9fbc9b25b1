using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CybeRio.App.ViewModels;
using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>
/// Диаграмма Сэнки на чистом Avalonia: по колонкам стоят узлы разной высоты, между ними тянутся
/// ленты, толщина каждой — её доля потока. Случайных цветов нет: лента окрашена цветом откуда,
/// каждый узел — цветом своей ветки или категории.
///
/// Читается слева направо: источники дохода, чистое, траты и сбережения.
/// </summary>
public sealed partial class ДиаграммаПотока : Control
{
    // Свойства завели свойствами, а не ключом в DynamicResource: ленты строятся здесь, и живая
    // привязка DynamicResource их не обновила бы.
    public static readonly StyledProperty<РаскладкаПотока?> РаскладкаProperty =
        AvaloniaProperty.Register<ДиаграммаПотока, РаскладкаПотока?>(nameof(Раскладка));

    public static readonly StyledProperty<int> ЗнаковProperty =
        AvaloniaProperty.Register<ДиаграммаПотока, int>(nameof(Знаков), 2);

    public static readonly StyledProperty<string> ЗнакProperty =
        AvaloniaProperty.Register<ДиаграммаПотока, string>(nameof(Знак), "₽");

    public РаскладкаПотока? Раскладка { get => GetValue(РаскладкаProperty); set => SetValue(РаскладкаProperty, value); }
    public int Знаков { get => GetValue(ЗнаковProperty); set => SetValue(ЗнаковProperty, value); }
    public string Знак { get => GetValue(ЗнакProperty); set => SetValue(ЗнакProperty, value); }

    static ДиаграммаПотока()
    {
        // Новая раскладка меняет и высоту: она зависит от числа узлов в колонке.
        AffectsRender<ДиаграммаПотока>(РаскладкаProperty, ЗнаковProperty, ЗнакProperty);
        // The height depends on the node count, so only a new layout needs a new measure.
        Layoutable.AffectsMeasure<ДиаграммаПотока>(РаскладкаProperty);
    }

    /// <summary>Высоту задаёт самая длинная колонка, ширину — окно.</summary>
    protected override Size MeasureOverride(Size есть)
    {
        var колонки = Раскладка is { ЕстьЧтоПоказать: true } р
            ? р.Узлы.GroupBy(у => у.Колонка).Max(г => г.Count())
            : 0;
        // Example: a longest column of 5 nodes asks for 5·40 + 6 + 6 + 120 = 332 px.
        var высота = колонки == 0 ? 0 : колонки * 40 + Сверху + Снизу + 120;
        // With unbounded width the control asks for 0 and takes whatever width arrange gives it.
        return new Size(double.IsInfinity(есть.Width) ? 0 : есть.Width, высота);
    }

    /// <summary>Щелчок по ветке: по её узлу или по ленте, ведущей в неё.</summary>
    public event Action<Guid>? ВеткаЩёлкнута;

    private List<МестоУзла> _узлы = [];
    private List<МестоЛенты> _ленты = [];

    /// <summary>
    /// Раскладка зависит от размеров и единицы, и считается заново только при их смене:
    /// иначе каждая перерисовка строила бы ленты с нуля.
    /// </summary>
    private Size _размер;
    private РаскладкаПотока? _посчитано;
    private (int, string) _единица;

    /// <summary>
    /// Лента под указателем выделяется сама: в широкой диаграмме три яруса лент сливаются, и без
    /// этого с ленты не прочесть, куда именно идут деньги.
    /// </summary>
    private МестоЛенты? _наведена;
    private Point _указатель;

    /// <summary>Ход анимации; null, пока раскладку не задали, — тогда рисуется целиком.</summary>
    private ХодАнимации? _ход;

    /// <summary>Рисование для картинки: без наводки, без анимации и с собственным фоном.</summary>
    private bool _дляКартинки;

    /// <summary>Новая раскладка сбрасывает наводку и заново пускает анимацию.</summary>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs изменение)
    {
        if (изменение.Property == РаскладкаProperty)
        {
            // Другие расчёты: наведённая лента из предыдущего показа уже не та и указывала бы
            // на чужой поток.
            _наведена = null;
            (_ход ??= new ХодАнимации(this)).Пуск();
        }
        base.OnPropertyChanged(изменение);
    }

    /// <summary>
    /// Снимок диаграммы в растр с заданным масштабом: без наводки, анимации и эффекта.
    /// </summary>
    public RenderTargetBitmap Картинкой(double масштаб)
    {
        // The pixel size is rounded up and the DPI scaled with it, so a 2× export of a 300.5 px
        // wide control is 601 px at 192 DPI.
        var снимок = new RenderTargetBitmap(
            new PixelSize((int)Math.Ceiling(Bounds.Width * масштаб), (int)Math.Ceiling(Bounds.Height * масштаб)),
            new Avalonia.Vector(96 * масштаб, 96 * масштаб));
        // The hover is hidden only for the snapshot and is restored in `finally`, even when
        // rendering throws.
        var наведена = _наведена;
        _наведена = null;
        _дляКартинки = true;
        Effect = null;
        try { снимок.Render(this); }
        finally
        {
            // ClearValue returns Effect to its styled or default value rather than leaving it
            // null.
            ClearValue(EffectProperty);
            _дляКартинки = false;
            _наведена = наведена;
        }
        return снимок;
    }

    private string Деньги(long сумма) => Core.Деньги.Показать(сумма, Знаков) + (Знак.Length > 0 ? " " + Знак : string.Empty);

    /// <summary>
    /// Сжатый вид суммы для меток узлов: целыми, а дробная часть остаётся, только если
    /// знаков больше двух и сумма без неё меньше ста единиц.
    /// </summary>
    private string Кратко(long сумма)
    {
        var масштаб = Math.Pow(10, Math.Max(0, Знаков));
        // With Знаков 3, 45678 is 45.678 units, under 100, so all digits are kept. With Знаков 2,
        // 123456 becomes 1234.56 and is shown as 1235.
        if (Math.Abs(сумма / масштаб) < 100 && Знаков > 2)
        {
            return Core.Деньги.Показать(сумма, Знаков) + (Знак.Length > 0 ? " " + Знак : string.Empty);
        }
        var округлено = Math.Round(сумма / масштаб);
        return Core.Деньги.Показать((long)округлено, 0) + (Знак.Length > 0 ? " " + Знак : string.Empty);
    }

    private IBrush Кисть(string ключ, IBrush запасная)
        => this.TryFindResource(ключ, ActualThemeVariant, out var найдено) && найдено is IBrush кисть ? кисть : запасная;

    private static readonly Typeface Шрифт = new(FontFamily.Default);

    /// <summary>Надпись шрифтом диаграммы заданного размера, кисти и насыщенности.</summary>
    private static FormattedText Текст(string текст, double размер, IBrush кисть, FontWeight насыщенность)
        => new(текст, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            new Typeface(Шрифт.FontFamily, FontStyle.Normal, насыщенность), размер, кисть);
    private const double Толщина = 11;
    private const double Зазор = 10;
    private const double Место = 30;
    private const double Сверху = 6, Снизу = 6;

    private void Разложить()
    {
        var раскладка = Раскладка;
        if (раскладка is not { ЕстьЧтоПоказать: true })
        {
            _узлы = [];
            _ленты = [];
            return;
        }

        // The cached layout is reused only while the layout object, the size and both unit
        // settings are unchanged. A change in any of them rebuilds the nodes and bands.
        if (раскладка == _посчитано && Bounds.Size == _размер && _единица == (Знаков, Знак))
        {
            return;
        }
        _посчитано = раскладка;
        _размер = Bounds.Size;
        _единица = (Знаков, Знак);
        var колонок = раскладка.Колонок;
        var колонки = Enumerable.Range(0, колонок).Select(к => раскладка.Узлы.Where(у => у.Колонка == к).ToList()).ToList();

        IBrush кисть = Brushes.Black;
        // Надписи крайних колонок стоят снаружи узлов: под самую широкую из них оставляем поля
        // слева и справа.
        var левая = колонки[0].Select(у => Math.Max(Текст(у.Название + "  ▸", 12.5, кисть, FontWeight.Normal).Width,
            Текст(Кратко(у.Сумма), 11.5, кисть, FontWeight.Normal).Width)).DefaultIfEmpty(0).Max() + 14;
        var правая = колонки[^1].Select(у => Math.Max(Текст(у.Название + "  ▸", 12.5, кисть, FontWeight.Normal).Width,
            Текст(Кратко(у.Сумма), 11.5, кисть, FontWeight.Normal).Width)).DefaultIfEmpty(0).Max() + 16;
        var ширина = Bounds.Width;
        var высота = Bounds.Height - Сверху - Снизу;
        // Column step, never under 60 px, even if that pushes the last column past the right edge.
        var i = колонок > 1 ? Math.Max(60, (ширина - левая - правая - Толщина) / (колонок - 1)) : 0;

        // Высота колонки зависит от масштаба, а масштаб — от высоты: двоичный поиск. Самая высокая
        // колонка впихивается в высоту целиком, остальные — тем же масштабом, и каждая по центру.
        double нужно(List<УзелПотока> кол, double м) => кол.Sum(у => Math.Max(у.Сумма * м, Место)) + Зазор * (кол.Count - 1);

        // Binary search for the largest scale at which the tallest column still fits. The loop
        // first doubles the upper bound until some column overflows, stopping at 1e6. Then 50
        // halvings narrow it, and `низ` always stays a scale that fits. Every column then uses
        // that same scale, so equal sums get equal thickness across columns.
        double низ = 0, верх = 1;
        while (колонки.Max(к => нужно(к, верх)) < высота && верх < 1e6) верх *= 2;
        for (int шаг = 0; шаг < 50; шаг++)
        {
            var середина = (низ + верх) / 2;
            if (колонки.Max(к => нужно(к, середина)) <= высота) низ = середина; else верх = середина;
        }
        var масштаб = низ;

        var места = new Dictionary<string, Avalonia.Rect>();
        for (int к = 0; к < колонок; к++)
        {
            // Each column is centred vertically in the free height. With 200 px free and a column
            // needing 140, it starts at 6 + 30 = 36.
            var y = Сверху + (высота - нужно(колонки[к], масштаб)) / 2;
            foreach (var узел in колонки[к])
            {
                // A node is drawn at least 2 px tall but takes a slot of at least Место (30). A
                // small node sits centred in its slot, which leaves room for its two-line label.
                var длина = Math.Max(2, узел.Сумма * масштаб);
                var занято = Math.Max(длина, Место);
                места[узел.Ключ] = new Avalonia.Rect(
                    левая + к * i,
                    y + (занято - длина) / 2,
                    Толщина,
                    длина);
                y += занято + Зазор;
            }
        }

        _узлы = [.. раскладка.Узлы
            .Where(у => места.ContainsKey(у.Ключ))
            .Select(у => new МестоУзла(у, места[у.Ключ]))];

        // ToDictionary throws on a duplicate node key, so keys must be unique within a layout.
        var цвета = раскладка.Узлы.ToDictionary(у => у.Ключ, у => Color.Parse(у.Цвет));
        var названия = раскладка.Узлы.ToDictionary(у => у.Ключ);
        var выход = new Dictionary<ЛентаПотока, double>();
        var них = new Dictionary<ЛентаПотока, double>();
        // Outgoing bands of one node stack downward from the node's top, ordered by their target's
        // Y. This keeps bands from the same source from crossing each other.
        foreach (var группа in раскладка.Ленты.Where(л => места.ContainsKey(л.Откуда) && места.ContainsKey(л.Куда)).GroupBy(л => л.Откуда))
        {
            double y = места[группа.Key].Y;
            foreach (var лента in группа.OrderBy(л => места[л.Куда].Y))
            {
                выход[лента] = y;
                y += лента.Сумма * масштаб;
            }
        }
        // Incoming bands stack the same way, ordered by source Y. Only bands that got an outgoing
        // position are taken, so `них` and `выход` hold the same bands.
        foreach (var группа in раскладка.Ленты.Where(л => выход.ContainsKey(л)).GroupBy(л => л.Куда))
        {
            double y = места[группа.Key].Y;
            foreach (var лента in группа.OrderBy(л => места[л.Откуда].Y))
            {
                них[лента] = y;
                y += лента.Сумма * масштаб;
            }
        }

        // The floor of 1 only avoids dividing by zero. When nothing came in, the percentage is
        // left out of the tooltip entirely.
        var разделитель = Math.Max(1, раскладка.Пришло);

        _ленты = [];
        foreach (var лента in раскладка.Ленты.Where(л => выход.ContainsKey(л)))
        {
            var от = места[лента.Откуда].Right;
            var до = места[лента.Куда].X;

            // Thickness here has a 1 px floor, while stacking above uses the raw `Сумма *
            // масштаб`. A very small band can therefore overlap the next one by under a pixel.
            var сумма = Math.Max(1, лента.Сумма * масштаб);
            var откуда_y = выход[лента];
            var куда_y = них[лента];
            var г = (от + до) / 2;

            var форма = new StreamGeometry();
            using (var контекст = форма.Open())
            {
                контекст.BeginFigure(new Point(от, откуда_y), true);
                контекст.CubicBezierTo(new Point(г, откуда_y), new Point(г, куда_y), new Point(до, куда_y), true);
                контекст.LineTo(new Point(до, куда_y + сумма), true);
                контекст.CubicBezierTo(new Point(г, куда_y + сумма), new Point(г, откуда_y + сумма), new Point(от, откуда_y + сумма), true);
                контекст.EndFigure(true);
            }

            // Absolute points from the band's start X to its end X, so the colour moves from the
            // source node's colour to the target's along the band itself, not across the whole
            // control.
            var градиент = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(от, 0, RelativeUnit.Absolute),
                EndPoint = new RelativePoint(до, 0, RelativeUnit.Absolute),
            };
            градиент.GradientStops.Add(new GradientStop(цвета[лента.Откуда], 0));
            градиент.GradientStops.Add(new GradientStop(цвета[лента.Куда], 1));

            // The share is rounded to tenths of a percent. For example, 12345 out of 50000 gives
            // Round(246.9) = 247, then /10 = 24.7 %.
            var доля = Math.Round(лента.Сумма * 1000.0 / разделитель) / 10.0;
            var подсказка = $"{названия[лента.Откуда].Название} → {названия[лента.Куда].Название}: {Деньги(лента.Сумма)}"
                + (раскладка.Пришло > 0
                    ? " · " + доля.ToString("0.#", System.Globalization.CultureInfo.GetCultureInfo("ru-RU")) + "% дохода"
                    : string.Empty);
            _ленты.Add(new МестоЛенты(лента, форма, градиент, подсказка, названия[лента.Куда].Ветка));
        }
    }

    public override void Render(DrawingContext холст)
    {
        Разложить();
        if (_узлы.Count == 0)
        {
            return;
        }

        var текст = Кисть("Текст", Brushes.Black);
        var тусклый = Кисть("ТекстТусклый", Brushes.Gray);
        var фон = Кисть("ФонПанели", Brushes.White); // под надписями внутри диаграммы, чтобы читались через ленты

        // У снимка нет панели под диаграммой, поэтому фон рисуется здесь.
        if (_дляКартинки)
        {
            холст.DrawRectangle(фон, null, new Avalonia.Rect(Bounds.Size));
        }

        // Ход: ленты выходят слева направо, показывая, откуда берутся деньги, узлы — сразу.
        var доля = _дляКартинки ? 1 : (_ход?.Доля ?? 1);
        // Only the bands and node bars are clipped by the animation; the labels and tooltip are
        // drawn in full from the start.
        using (холст.PushClip(new Avalonia.Rect(0, 0, Bounds.Width * доля, Bounds.Height)))
        {
        foreach (var лента in _ленты)
        {
            // With no hover all bands are at 0.62; the hovered band rises to 0.92 and all others
            // drop to 0.25.
            using (холст.PushOpacity(_наведена == null ? 0.62 : ReferenceEquals(лента, _наведена) ? 0.92 : 0.25))
            {
                холст.DrawGeometry(лента.Кисть, null, лента.Форма);
            }
        }

        foreach (var узел in _узлы)
        {
            холст.DrawRectangle(new SolidColorBrush(Color.Parse(узел.Узел.Цвет), 1), null, узел.Прямоугольник, 3, 3);
        }
        }

        // The last column is the highest column index among placed nodes. Labels in the middle
        // columns get a backing plate.
        var последняя = _узлы.Max(у => у.Узел.Колонка);
        foreach (var узел in _узлы)
        {
            var метка = Текст(узел.Узел.Название + (узел.Узел.Ветка is null ? string.Empty : узел.Узел.Раскрыт ? "  ▾" : "  ▸"),
                12.5, текст, узел.Узел.Раскрыт ? FontWeight.SemiBold : FontWeight.Normal);
            var сумма = Текст(Кратко(узел.Узел.Сумма), 11.5, тусклый, FontWeight.Normal);
            var середина = узел.Прямоугольник.Center.Y;
            var ширина = Math.Max(метка.Width, сумма.Width);
            // Надписи первой колонки стоят слева от узла, остальных — справа; в средних колонках
            // под надписью плашка фона, чтобы она читалась поверх лент.
            var слева = узел.Узел.Колонка == 0
                ? узел.Прямоугольник.X - 7 - ширина
                : узел.Прямоугольник.Right + 7;
            if (узел.Узел.Колонка > 0 && узел.Узел.Колонка < последняя)
            {
                using (холст.PushOpacity(0.86))
                {
                    холст.DrawRectangle(фон, null, new Avalonia.Rect(слева - 4, середина - 17, ширина + 8, 34), 5, 5);
                }
            }

            холст.DrawText(метка,
                new Point((узел.Узел.Колонка == 0 ? слева + ширина - метка.Width : слева), середина - 16));
            холст.DrawText(сумма,
                new Point((узел.Узел.Колонка == 0 ? слева + ширина - сумма.Width : слева), середина + 1));
        }

        // Подсказка рисуется здесь же, рядом с указателем, и не выходит за край диаграммы.
        if (_наведена is { } наведена)
        {
            var подсказка = Текст(наведена.Подсказка, 12, Brushes.White, FontWeight.Normal);
            // The tooltip moves left and up near the right and bottom edges so it stays inside the
            // control.
            var x = Math.Min(_указатель.X + 14, Bounds.Width - подсказка.Width - 14);
            var y = Math.Min(_указатель.Y + 14, Bounds.Height - 26);
            холст.DrawRectangle(
                new SolidColorBrush(Color.FromArgb(235, 0x1C, 0x1A, 0x15), 1), null,
                new Avalonia.Rect(x - 8, y - 5, подсказка.Width + 16, подсказка.Height + 10), 6, 6);
            холст.DrawText(подсказка, new Point(x, y));
        }
    }

    private Guid? ВеткаПод(Point точка)
    {
        // Ветку открывает её узел — с небольшим запасом вокруг — или лента, идущая в неё.
        var попал = _узлы.FirstOrDefault(у =>
            у.Узел.Ветка != null && у.Прямоугольник.Inflate(new Thickness(4, 6)).Contains(точка))?.Узел.Ветка;
        // A node hit takes priority over a band under the same point.
        return попал ?? ЛентаПод(точка)?.Ветка;
    }

    private МестоЛенты? ЛентаПод(Point точка)
        => _ленты.LastOrDefault(л => л.Форма.FillContains(точка));

    protected override void OnPointerMoved(PointerEventArgs событие)
    {
        base.OnPointerMoved(событие);
        _указатель = событие.GetPosition(this);
        var попал = ЛентаПод(_указатель);
        Cursor = ВеткаПод(_указатель) is null ? Cursor.Default : new Cursor(StandardCursorType.Hand);
        // The control redraws on every move over a band, not only when the band changes, so the
        // tooltip follows the pointer.
        if (попал != _наведена || попал != null)
        {
            _наведена = попал;
            InvalidateVisual();
        }
    }

    protected override void OnPointerExited(PointerEventArgs событие)
    {
        base.OnPointerExited(событие);
        if (_наведена is null)
        {
            return;
        }

        _наведена = null;
        InvalidateVisual();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs событие)
    {
        base.OnPointerPressed(событие);
        if (событие.GetCurrentPoint(this).Properties.IsLeftButtonPressed &&
            ВеткаПод(событие.GetPosition(this)) is { } ветка)
        {
            ВеткаЩёлкнута?.Invoke(ветка);
            событие.Handled = true;
        }
    }

    private sealed record МестоУзла(УзелПотока Узел, Avalonia.Rect Прямоугольник);

    private sealed record МестоЛенты(ЛентаПотока Лента, Geometry Форма, IBrush Кисть, string Подсказка, Guid? Ветка);
}
