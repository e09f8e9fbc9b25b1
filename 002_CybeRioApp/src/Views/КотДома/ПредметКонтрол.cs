/*
 * Draws one piece of the puzzle board from public flags that the owner sets, and renders either a
 * word plaque or a picture made of layers. Placement and scale live in a group of four transforms.
 * When the field's Анимация is on, moves and appear or vanish changes run as DoubleTransitions;
 * when it is off they land in the same frame. The effect methods build keyframe animations with
 * Кадр and start them through Запустить. КотЗначок reuses the same cat layers and mirroring to
 * draw a fixed-size icon.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>
/// предмет на поле: состояние (я / фраза / провал / тяжёлый / лёд) — свойствами,
/// всё рисуется в Render. У кота — лицо по направлению.
/// позиция и масштаб — трансформами: при плавности перемещения идут
/// переходами, иначе — мгновенно
/// </summary>
public sealed class ПредметКонтрол : Control
{
    /// <summary>
    /// The field supplies Клетка, Палитра, Тема and Анимация, and they are read at each use. A new
    /// Клетка therefore reaches the piece's size and offset only after ПоНовойКлетке is called.
    /// </summary>
    readonly ПолеКонтрол _поле;
    public readonly int Id;
    public readonly bool Слово;
    public string Имя;
    public bool Я;
    public bool ВоФразе;
    public bool Провал;
    public bool Груз;
    public bool Лёд;
    /// <summary>
    /// Only the value 1 mirrors the cat; any other value draws it as authored.
    /// </summary>
    public int Лицо = -1;
    /// <summary>
    /// Used only for pictures marked Поворот: (1,0) gives 0°, (-1,0) gives 180°, (0,1) gives 90°,
    /// and any other value gives -90°.
    /// </summary>
    public (int dx, int dy) Курс = (1, 0);
    public string Поза = "сидит";
    public string? Лампа;                    // перекраска слоя «лампа»
    /// <summary>
    /// Grid coordinates in cells; Позиция holds the pixel offset, which is the cell index times
    /// Клетка.
    /// </summary>
    public int X, Y;
    public readonly ScaleTransform Эффект = new();
    public readonly ScaleTransform Масштаб = new();   // появление, исчезновение
    public readonly TranslateTransform Толчок = new();
    public readonly TranslateTransform Позиция = new();
    /// <summary>
    /// Built once in the constructor, then attached or detached by Плавность instead of being
    /// rebuilt.
    /// </summary>
    readonly Transitions _переходыПозиции, _переходыМасштаба, _переходыПрозрачности;

    public ПредметКонтрол(ПолеКонтрол поле, Предмет о)
    {
        _поле = поле;
        Id = о.Id;
        Слово = о.Слово;
        Имя = о.Имя;
        X = о.X;
        Y = о.Y;
        Width = Height = поле.Клетка;
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;
        // Pointer input passes through the piece to whatever lies beneath it.
        IsHitTestVisible = false;
        // Позиция is the last child, so the scale transforms act on the picture before it is
        // shifted and never stretch the pixel offset of the cell.
        RenderTransform = new TransformGroup { Children = { Эффект, Масштаб, Толчок, Позиция } };
        Позиция.X = о.X * поле.Клетка;
        Позиция.Y = о.Y * поле.Клетка;
        _переходыПозиции = Переходы(Облик.Шаг, new CubicEaseOut(), TranslateTransform.XProperty, TranslateTransform.YProperty);
        _переходыМасштаба = Переходы(TimeSpan.FromMilliseconds(200), new CubicEaseOut(), ScaleTransform.ScaleXProperty, ScaleTransform.ScaleYProperty);
        _переходыПрозрачности = Переходы(TimeSpan.FromMilliseconds(250), new CubicEaseOut(), OpacityProperty);
        // Transitions are attached only after the start position is set, so the piece does not
        // slide in from the origin.
        Плавность(поле.Анимация);
    }

    static Transitions Переходы(TimeSpan длительность, Easing плавность, params AvaloniaProperty[] свойства)
    {
        var к = new Transitions();
        // Each listed property gets its own DoubleTransition with the shared duration and easing.
        foreach (var с in свойства) к.Add(new DoubleTransition { Property = с, Duration = длительность, Easing = плавность });
        return к;
    }

    /// <summary>при выключенной плавности переходов нет (смена в тот же такт)</summary>
    public void Плавность(bool вкл)
    {
        // Setting null makes the next property write apply instantly.
        Позиция.Transitions = вкл ? _переходыПозиции : null;
        Масштаб.Transitions = вкл ? _переходыМасштаба : null;
        Transitions = вкл ? _переходыПрозрачности : null;
    }

    /// <summary>
    /// With transitions attached the piece slides over Облик.Шаг; for example, x = 3 with Клетка =
    /// 40 targets Позиция.X = 120.
    /// </summary>
    public void Переместить(int x, int y)
    {
        X = x;
        Y = y;
        Позиция.X = x * _поле.Клетка;
        Позиция.Y = y * _поле.Клетка;
    }

    public void ПоНовойКлетке()
    {
        // The current transitions are saved and restored, so a piece whose smoothing was off stays
        // off.
        var было = Позиция.Transitions;
        Позиция.Transitions = null;  // пересчёт вёрстки — мгновенно, без переходов
        Width = Height = _поле.Клетка;
        Позиция.X = X * _поле.Клетка;
        Позиция.Y = Y * _поле.Клетка;
        Позиция.Transitions = было;
        // Render takes its size from Bounds.Width, so the picture is redrawn at the new cell size.
        InvalidateVisual();
    }

    /// <summary>появление — Масштаб 0.55 → норма</summary>
    public void Появиться()
    {
        // Transitions are switched off so that opacity 0 and scale 0.55 apply at once. The update
        // posted at Render priority then animates to the target values if smoothing is on.
        Плавность(false);
        Opacity = 0;
        Масштаб.ScaleX = Масштаб.ScaleY = 0.55;
        Плавность(_поле.Анимация);
        Dispatcher.UIThread.Post(() =>
        {
            Opacity = 1;
            // A piece marked Я settles at 1.1 rather than 1.
            Масштаб.ScaleX = Масштаб.ScaleY = Я ? 1.1 : 1;
        }, DispatcherPriority.Render);
    }

    /// <summary>исчезновение схлопыванием; через 260мс — действие</summary>
    public void Исчезнуть(Action потом)
    {
        // With transitions on, the fade takes 250 ms and the shrink 200 ms, so the 260 ms timer
        // fires after both. With transitions off the piece vanishes at once, but the callback
        // still waits 260 ms.
        Opacity = 0;
        Масштаб.ScaleX = Масштаб.ScaleY = 0.55;
        DispatcherTimer.RunOnce(потом, TimeSpan.FromMilliseconds(260));
    }

    // ---------- эффекты уровня ----------

    /// <summary>Толчок: смещение на dx·0,14·Клетка, возврат, 260мс</summary>
    public void Толкнуть(int dx, int dy)
    {
        // The push distance is 14% of a cell: with Клетка = 50 and dx = 1, the peak is 7 px at 35%
        // of the time, then back to 0.
        var с = _поле.Клетка * 0.14;
        var анимация = new Animation { Duration = TimeSpan.FromMilliseconds(260), Easing = new CubicEaseOut() };
        анимация.Children.Add(Кадр(0, (TranslateTransform.XProperty, (double)0), (TranslateTransform.YProperty, (double)0)));
        анимация.Children.Add(Кадр(0.35, (TranslateTransform.XProperty, dx * с), (TranslateTransform.YProperty, dy * с)));
        анимация.Children.Add(Кадр(1, (TranslateTransform.XProperty, 0.0), (TranslateTransform.YProperty, (double)0)));
        Запустить(анимация, this);
    }

    /// <summary>Вспышка: масштаб 1→1,12→1, 300мс</summary>
    public void Вспыхнуть()
    {
        var анимация = new Animation { Duration = TimeSpan.FromMilliseconds(300), Easing = new CubicEaseOut() };
        анимация.Children.Add(Кадр(0, (ScaleTransform.ScaleXProperty, 1.0), (ScaleTransform.ScaleYProperty, 1.0)));
        анимация.Children.Add(Кадр(0.4, (ScaleTransform.ScaleXProperty, 1.12), (ScaleTransform.ScaleYProperty, 1.12)));
        анимация.Children.Add(Кадр(1, (ScaleTransform.ScaleXProperty, 1.0), (ScaleTransform.ScaleYProperty, 1.0)));
        Запустить(анимация, this);
    }

    /// <summary>Подпрыгивание: смещение вверх 0,28·Клетка + лёгкий шринк, 550мс, ease-out</summary>
    public void Подпрыгнуть()
    {
        var с = _поле.Клетка;
        var подъём = new Animation { Duration = TimeSpan.FromMilliseconds(550), Easing = new CubicEaseOut() };
        подъём.Children.Add(Кадр(0, (TranslateTransform.YProperty, (double)0)));
        // With Клетка = 40 the piece rises 11.2 px by 30% of the time and 12 px by 55%, then is
        // back down by 80%.
        подъём.Children.Add(Кадр(0.3, (TranslateTransform.YProperty, -0.28 * с)));
        подъём.Children.Add(Кадр(0.55, (TranslateTransform.YProperty, -0.30 * с)));  // оседание в потолке
        подъём.Children.Add(Кадр(0.8, (TranslateTransform.YProperty, (double)0)));   // приземление
        подъём.Children.Add(Кадр(1, (TranslateTransform.YProperty, (double)0)));
        Запустить(подъём, this);
        // Runs alongside the lift with the same duration and cues, so the squash lines up with the
        // rise, the hang and the landing.
        var сжатие = new Animation { Duration = TimeSpan.FromMilliseconds(550), Easing = new CubicEaseOut() };
        сжатие.Children.Add(Кадр(0, (ScaleTransform.ScaleXProperty, 1.0), (ScaleTransform.ScaleYProperty, 1.0)));
        сжатие.Children.Add(Кадр(0.3, (ScaleTransform.ScaleXProperty, 1.05), (ScaleTransform.ScaleYProperty, 0.95)));
        сжатие.Children.Add(Кадр(0.55, (ScaleTransform.ScaleXProperty, 1.0), (ScaleTransform.ScaleYProperty, 1.0)));   // развис
        сжатие.Children.Add(Кадр(0.8, (ScaleTransform.ScaleXProperty, 1.07), (ScaleTransform.ScaleYProperty, 0.90)));  // шлёпнулся
        сжатие.Children.Add(Кадр(1, (ScaleTransform.ScaleXProperty, 1.0), (ScaleTransform.ScaleYProperty, 1.0)));
        Запустить(сжатие, this);
    }

    /// <summary>
    /// доля is the keyframe's position in the animation as a fraction from 0 to 1; each
    /// property/value pair becomes one Setter.
    /// </summary>
    public static KeyFrame Кадр(double доля, params (AvaloniaProperty, object)[] значения)
    {
        var к = new KeyFrame { Cue = new Cue(доля) };
        foreach (var (с, значение) in значения) к.Setters.Add(new Setter(с, значение));
        return к;
    }

    /// <summary>
    /// Callers fire and forget this method. The catch keeps a failed animation from escaping an
    /// async void method and instead writes it to Trace.
    /// </summary>
    public static async void Запустить(Animation анимация, Animatable цель)
    {
        try { await анимация.RunAsync(цель); }
        catch (Exception ошибка) { System.Diagnostics.Trace.WriteLine($"кот дома, анимация: {ошибка}"); }
    }

    // ---------- рисунок ----------

    public override void Render(DrawingContext dc)
    {
        // The control is square, so its width serves as the side length for every shape.
        var сторона = Bounds.Width;
        var п = _поле.Палитра;

        // Word plaques skip the failure tint, the transparency and the ice.
        if (Слово)
        {
            Плашка(dc, сторона, п);
            return;
        }

        // The failure tint is drawn first and lies under the picture.
        if (Провал) dc.DrawRectangle(п.Кисть("danger-tint"), null, new Rect(0, 0, сторона, сторона));

        // A cat that is not Я is drawn at 0.8 opacity and a box that is not Груз at 0.42;
        // everything else is opaque, and PushOpacity is used only below 1.
        var прозрачность = Имя == "кот" && !Я ? 0.8 : Имя == "коробка" && !Груз ? 0.42 : 1.0;
        if (прозрачность < 1)
        {
            using (dc.PushOpacity(прозрачность))
                Рисунок(dc, сторона, п);
        }
        else
        {
            Рисунок(dc, сторона, п);
        }
        // The ice is drawn after the picture and outside its opacity, so it is never dimmed.
        if (Лёд) Наледь(dc, сторона, п);
    }

    static void Наледь(DrawingContext dc, double сторона, Палитра п)
    {
        // The frame is inset 6% on each side, with a corner radius of 20% of the side.
        var рамка = new Rect(сторона * 0.06, сторона * 0.06, сторона * 0.88, сторона * 0.88);
        dc.DrawRectangle(п.Кисть("ice"), new Pen(п.Кисть("ice-line"), 1.5), рамка, сторона * 0.2, сторона * 0.2);
        var трещина = new Pen(п.Кисть("ice-crack"), 1.2, lineCap: PenLineCap.Round);
        dc.DrawLine(трещина, new Point(сторона * 0.18, сторона * 0.7), new Point(сторона * 0.46, сторона * 0.4));
        dc.DrawLine(трещина, new Point(сторона * 0.46, сторона * 0.4), new Point(сторона * 0.58, сторона * 0.44));
        dc.DrawLine(трещина, new Point(сторона * 0.58, сторона * 0.44), new Point(сторона * 0.84, сторона * 0.22));
        dc.DrawLine(трещина, new Point(сторона * 0.62, сторона * 0.8), new Point(сторона * 0.78, сторона * 0.6));
    }

    void Рисунок(DrawingContext dc, double сторона, Палитра п)
    {
        var тема = _поле.Тема;
        // The cat has no entry in Рисунки and its layers come from тема.Кот by pose; any other
        // name that is missing yields null, and then no picture is drawn.
        var рисунок = Имя == "кот" ? null : тема.Рисунки.GetValueOrDefault(Имя);

        // A picture marked Растянуть fills the cell; otherwise it is 84% of the side and centred,
        // so a 50 px side gives 42 px with a 4 px margin.
        var масштаб = сторона * (рисунок?.Растянуть ?? false ? 1.0 : 0.84);
        var смещение = (сторона - масштаб) / 2;
        var тр = Рисовальщик.ВКвадрат(смещение, смещение, масштаб);
        if (Имя == "кот" && Лицо == 1)  // кот лицом направо — отражение холста 0…48
            тр = Matrix.CreateScale(-1, 1) * Matrix.CreateTranslation(48, 0) * тр;
        if (рисунок != null && тема.Предметы.TryGetValue(Имя, out var описание) && описание.Поворот)
        {
            var угол = Курс == (1, 0) ? 0 : Курс == (-1, 0) ? 180 : Курс == (0, 1) ? 90 : -90;
            // Rotation is about the picture's centre (24,24), so the picture stays in place while
            // it turns.
            тр = Matrix.CreateTranslation(-24, -24) * Matrix.CreateRotation(Math.PI * угол / 180) * Matrix.CreateTranslation(24, 24) * тр;
        }
        using var _ = dc.PushTransform(тр);
        if (Имя == "кот")
            Рисовальщик.Слои(dc, тема.Кот.Поза(Поза), п);
        else if (рисунок != null)
            Рисовальщик.Слои(dc, рисунок.Слои, п, слой =>
                слой.Метка == "лампа" && Лампа != null ? "@" + Лампа : null);
    }

    void Плашка(DrawingContext dc, double сторона, Палитра п)
    {
        var роль = _поле.Тема.Служебные;
        // A word counts as a connective if it equals any of the three service words.
        var связка = Имя == роль.Связка || Имя == роль.Не || Имя == роль.И;
        // A non-connective word found in СловоПредмет is styled as a noun; any other word is
        // styled as a property.
        var фон = связка ? "op-bg" : _поле.Тема.СловоПредмет.ContainsKey(Имя) ? "noun-bg" : "prop-bg";
        var чернила = связка ? "op-fg" : _поле.Тема.СловоПредмет.ContainsKey(Имя) ? "noun-fg" : "prop-fg";
        var w = сторона * 0.88;
        var h = сторона * 0.72;
        var прост = new RoundedRect(new Rect((сторона - w) / 2, (сторона - h) / 2, w, h), сторона * 0.12);
        // A word in a phrase gets a filled plaque, with an outline only for connectives; a free
        // word gets only a dashed outline and muted text.
        if (ВоФразе)
        {
            dc.DrawRectangle(п.Кисть(фон), связка ? new Pen(п.Кисть("btn-line"), 1.5) : null, прост);
        }
        else
        {
            var пунктир = new DashStyle(new double[] { 3, 2.2 }, 0);
            dc.DrawRectangle(null, new Pen(п.Кисть("ink-soft"), 1.5, пунктир), прост);
        }
        // Text size is 30% of the side for connectives, 19% for words longer than six characters,
        // and 25% otherwise.
        var size = связка ? сторона * 0.30 : Имя.Length > 6 ? сторона * 0.19 : сторона * 0.25;
        var текст = Облик.Текст(Имя, size, п.Кисть(ВоФразе ? чернила : "muted"), FontWeight.SemiBold);
        dc.DrawText(текст, new Point((сторона - текст.Width) / 2, (сторона - текст.Height) / 2));
    }
}

/// <summary>кот-значок для кнопок меню — та же разметка, что на поле</summary>
public sealed class КотЗначок : Control
{
    readonly Тема _тема;
    /// <summary>
    /// The palette is fetched on every Render, so the icon follows palette changes when it is
    /// redrawn.
    /// </summary>
    readonly Func<Палитра> _палитра;
    public string Поза = "сидит";
    public int Лицо = -1;
    /// <summary>
    /// When set, all layers are drawn in this one colour over Фон instead of using the palette.
    /// </summary>
    public Color? Одноцветно;                    // заливка одним цветом
    public IBrush Фон = Brushes.Transparent;     // фон при одноцветной заливке

    public КотЗначок(Тема тема, Func<Палитра> палитра, double сторона)
    {
        _тема = тема;
        _палитра = палитра;
        Width = Height = сторона;
    }

    public override void Render(DrawingContext dc)
    {
        // Unlike a board piece, the icon fills its whole bounds, with no 84% inset.
        var тр = Рисовальщик.ВКвадрат(0, 0, Bounds.Width);
        if (Лицо == 1) тр = Matrix.CreateScale(-1, 1) * Matrix.CreateTranslation(48, 0) * тр;
        using var _ = dc.PushTransform(тр);
        if (Одноцветно is { } цвет)
            Рисовальщик.СлоиОдноцветно(dc, _тема.Кот.Поза(Поза), цвет, Фон);
        else
            Рисовальщик.Слои(dc, _тема.Кот.Поза(Поза), _палитра());
    }
}
