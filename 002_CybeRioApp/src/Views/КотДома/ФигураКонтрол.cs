using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>
/// Фигура на поле «Подвального банка»: стопка монет или копеек, пачка купюр, тележка,
/// тяжёлая тележка, сейф, витрина. Перетаскивается мышью (тягу ведёт сама фигура) и
/// позиционируется через TranslateTransform. Для несдвигаемых фигур щелчок зовёт обработчик
/// ПодвалКонтрол.Щелчок.
/// </summary>
public sealed class ФигураКонтрол : Control
{
    private readonly ПодвалКонтрол _подвал;

    /// <summary>Id предмета на поле; сам предмет каждый раз ищется по нему заново.</summary>
    public readonly string Id;
    /// <summary>
    /// Pieces move only along their own axis: X when Гор is true, Y when it is false.
    /// </summary>
    public readonly bool Гор;
    public readonly int Len;
    public int X;
    public int Y;
    public readonly TranslateTransform Позиция = new();

    /// <summary>(указатель, экранная X, экранная Y, начальная ячейка по оси движения) — фигура ведёт тягу сама:
    /// если фигура покатилась, точка отсчёта переносится и тяга продолжается без отпускания.</summary>
    private (int, double, double, int)? _тяга;

    /// <summary>Переходы позиции: хранятся отдельно, чтобы их можно было включать и выключать.</summary>
    private readonly Transitions _переходы;

    public ФигураКонтрол(ПодвалКонтрол подвал, ПредметХранилища p)
    {
        _подвал = подвал;
        Id = p.Id;
        Гор = p.Гор;
        Len = p.Len;
        X = p.X;
        Y = p.Y;
        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
        RenderTransform = Позиция;
        // These position transitions are kept apart from Transitions on the control, so Плавность
        // can switch sliding on and off without touching the opacity fade.
        _переходы = new Transitions
        {
            new DoubleTransition { Property = TranslateTransform.XProperty, Duration = TimeSpan.FromMilliseconds(220), Easing = new CubicEaseOut() },
            new DoubleTransition { Property = TranslateTransform.YProperty, Duration = TimeSpan.FromMilliseconds(220), Easing = new CubicEaseOut() },
        };
        // Прозрачность фигуры меняется плавно.
        Transitions = new Transitions { new DoubleTransition { Property = OpacityProperty, Duration = TimeSpan.FromMilliseconds(300) } };
        ПоНовойКлетке();
        Плавность(подвал.Анимация);
        Cursor = new Cursor(StandardCursorType.Hand);
        ToolTip.SetTip(this, Подпись(p));
    }

    /// <summary>
    /// Null when the board no longer holds this Id; every handler and Render return early in that
    /// case.
    /// </summary>
    private ПредметХранилища? Предмет => _подвал.Поле.Предмет(Id);

    /// <summary>
    /// A piece like this is never dragged; pressing on it calls Щелчок instead.
    /// </summary>
    private static bool Несдвигаемый(ПредметХранилища p) => p.Недоступен || p.Хрупкий;

    public static string Подпись(ПредметХранилища p) =>
        $"{p.Вид switch { "монеты" => "стопка монет", "копейки" => "стопка копеек", "купюры" => "пачка купюр", "тележка" => "тележка с квитанцией", "тележка2" => "тяжёлая тележка", "сейф" => "сейф", "витрина" => "витрина", _ => p.Вид }}"
        + (p.Катится ? " · катится до упора" : "") + (p.Тяжёлый ? " · тяжёлая" : "") + (p.Резонанс != null ? " · отзывается на звон" : "")
        + (p.Недоступен && !p.Хрупкий ? " · не достать: только верёвкой или звоном" : "")
        + (p.Хрупкий ? " · вмурована, стекло хрупкое" : "");

    public void Плавность(bool вкл) => Позиция.Transitions = вкл ? _переходы : null;

    public void Переместить(int x, int y)
    {
        X = x; Y = y;
        double k = _подвал.Клетка;
        // 6 is the wall thickness that ФонПодвала also uses, so pieces line up with its grid.
        Позиция.X = 6 + x * k;
        Позиция.Y = 6 + y * k;
    }

    public void ПоНовойКлетке()
    {
        double k = _подвал.Клетка;
        var t = Позиция.Transitions;
        // Transitions are removed and then put back so a change of cell size snaps into place
        // instead of sliding.
        Позиция.Transitions = null; // размер меняется без анимации
        Width = (Гор ? Len : 1) * k;
        Height = (Гор ? 1 : Len) * k;
        Позиция.X = 6 + X * k;
        Позиция.Y = 6 + Y * k;
        Позиция.Transitions = t;
        InvalidateVisual();
    }

    protected override void OnPointerEntered(PointerEventArgs e)
    {
        base.OnPointerEntered(e);
        // Hovering selects a piece only while no drag is under way, so passing over others during
        // a drag keeps the dragged piece selected.
        if (_тяга == null && Предмет is { } p && !Несдвигаемый(p) && !p.Разбит)
            _подвал.Выбрать(Id);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        _подвал.Focus();
        if (Предмет is not { } p || p.Разбит) return; // разбитый предмет не двигается
        if (Несдвигаемый(p))
        {
            _подвал.Щелчок?.Invoke(p);
            e.Handled = true;
            return;
        }
        _подвал.Выбрать(Id);
        var o = e.GetPosition(_подвал);
        // Stores the start cell along the movement axis; the target is later worked out from the
        // total pointer offset, not step by step.
        _тяга = (e.Pointer.Id, o.X, o.Y, Гор ? p.X : p.Y);
        // Capture keeps move and release events coming to this piece after the pointer leaves its
        // bounds.
        e.Pointer.Capture(this);
        e.Handled = true;
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        // Ignores other pointers and does nothing while Ход is unset.
        if (_тяга is not (int up, double ox, double oy, int start) || e.Pointer.Id != up || _подвал.Ход == null) return;
        if (Предмет is not { } p) return;
        var o = e.GetPosition(_подвал);
        double off = Гор ? o.X - ox : o.Y - oy;
        // Rounds to the nearest cell: with a 48-pixel cell a 30-pixel offset moves one cell and a
        // 20-pixel offset moves none.
        int target = start + (int)Math.Round(off / _подвал.Клетка);
        int cur = Гор ? p.X : p.Y;
        if (target == cur) return;
        // Двигаем по одной ячейке, не больше шести шагов за событие. Если фигура покатилась,
        // точка отсчёта тяги переносится на текущую позицию указателя и ячейку.
        for (int i = 0; i < 6 && target != cur; i++)
        {
            // Steps one cell at a time toward the target and stops at the first refused step, so a
            // blocked piece stays put.
            if (!_подвал.Ход(p, Math.Sign(target - cur))) break;
            cur = Гор ? p.X : p.Y;
            // A rolling piece may travel past the target, so the drag origin is reset to where it
            // stopped and further movement is measured from there.
            if (p.Катится) { _тяга = (up, o.X, o.Y, cur); break; }
        }
        e.Handled = true;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_тяга is (int up, _, _, _) && e.Pointer.Id == up)
        {
            _тяга = null;
            e.Pointer.Capture(null);
            e.Handled = true;
        }
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        // Also clears the drag when capture is taken away, so a lost release cannot leave it stuck
        // active.
        _тяга = null;
    }

    public override void Render(DrawingContext dc)
    {
        if (Предмет is not { } p) return;
        var палитра = _подвал.Палитра;
        var (w, h) = (Bounds.Width, Bounds.Height);
        // A transparent fill makes the whole bounds hit-testable, including gaps between the drawn
        // shapes.
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h)); // хит-область всей фигуры
        double k = _подвал.Клетка;
        // Fits the 48-unit drawings into the cell minus an 8-pixel margin; with a 56-pixel cell s
        // is 1.
        double s = (k - 8) / 48;
        // Отступ 4 на каждую ячейку по оси фигуры — рисунок остаётся внутри своих ячеек.
        double tx = Гор ? 4 + 4 * (Len - 1) : 4;
        double ty = Гор ? 4 : 4 + 4 * (Len - 1);
        using (dc.PushTransform(Matrix.CreateScale(s, s) * Matrix.CreateTranslation(tx, ty)))
            РисункиХранилища.Нарисовать(dc, p, палитра, _подвал.Тема, _подвал.Поле.Победа);

        // Катящаяся фигура: полупрозрачная пунктирная обводка.
        var внутр = new Rect(4, 4, w - 8, h - 8);
        if (p.Катится)
            using (dc.PushOpacity(0.5))
                dc.DrawRectangle(null, new Pen(палитра.Кисть("stamp"), 2) { DashStyle = new DashStyle(new double[] { 2.5, 2 }, 0) }, new RoundedRect(внутр.Inflate(3), 12));
        // Недоступный предмет заштрихован и обведён.
        if (p.Недоступен && !p.Хрупкий)
        {
            var путь = внутр.Inflate(2);
            using (dc.PushGeometryClip(new RectangleGeometry(путь, 12, 12)))
                using (dc.PushOpacity(0.28))
                    for (double dx = путь.Left + 7; dx < путь.Right; dx += 9)
                        dc.DrawRectangle(палитра.Кисть("ink"), null, new Rect(dx, путь.Top, 2, путь.Height));
            using (dc.PushOpacity(0.55))
                dc.DrawRectangle(null, new Pen(палитра.Кисть("ink"), 2.5), new RoundedRect(внутр.Inflate(4), 14));
        }
        // Выбранная фигура обведена.
        if (_подвал.Выбран == Id && !p.Разбит)
            dc.DrawRectangle(null, new Pen(палитра.Кисть("stamp"), 2), new RoundedRect(внутр.Inflate(3), 12));
    }
}
