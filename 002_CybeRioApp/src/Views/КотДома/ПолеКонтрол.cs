/*
 * Builds the interactive board for a puzzle level as a panel of layers: a glow ellipse, a grid,
 * rail strips, one control per board item and short-lived effect controls. The constructor sets
 * the cell size first and then calls Обновить in start mode, so the item controls are created at
 * the right scale. After each move or undo, Обновить brings the item controls in line with
 * Поле.Предметы, moves the glow, flashes items in newly formed phrases, runs the move effects and
 * adds or removes the victory seal. Рельсы rebuilds the rule strips from the rules each time it is
 * called, both from Обновить and from РельсыКонтрол.Render. A pointer press followed by a release
 * becomes one Свайп event with a unit direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Threading;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>Поле головоломки: предметы, рельсы, подсветка «я», печать победы и свайпы.</summary>
public sealed class ПолеКонтрол : Panel
{
    public Поле Поле { get; }
    public Тема Тема => Поле.Тема;
    public Палитра Палитра { get; private set; } = Палитры.Обычная;
    public double Клетка { get; private set; }
    public bool Анимация { get; private set; } = true;

    /// <summary>
    /// Holds one item control per board item, keyed by item Id; Обновить adds a control for each
    /// new Id and removes those whose Id is gone.
    /// </summary>
    private readonly Dictionary<int, ПредметКонтрол> _контролы = [];
    private readonly РельсыКонтрол _рельсы;
    private readonly Ellipse _пятно;
    private readonly TranslateTransform _пятноПозиция;
    /// <summary>
    /// Kept in a field so ЗадатьАнимацию can detach the glow transitions and attach them again
    /// later.
    /// </summary>
    private readonly Transitions _переходыПятна;
    private ПечатьКонтрол? _печать;
    /// <summary>
    /// Holds the rail keys from the previous update; a key missing from this set marks a phrase
    /// that has just formed.
    /// </summary>
    private HashSet<string> _прежниеРельсы = [];
    /// <summary>
    /// Holds the short cat pose set by ПозаНаВремя; null means the idle pose from ПозаКота applies,
    /// and the pose timer clears it.
    /// </summary>
    private string? _позаКота;
    private readonly DispatcherTimer _таймерПозы;
    /// <summary>
    /// Holds the press position until the matching release; null means no press is pending.
    /// </summary>
    private Point? _нажатие;

    /// <summary>
    /// Raised with (dx, dy) where one value is 0 and the other is -1 or 1, because ПриОтпускании
    /// only fires once the dominant axis has moved at least 24 px.
    /// </summary>
    public event Action<int, int>? Свайп;

    /// <summary>Поле на листе: сетка, пятно «я» (видно ночью), рельсы и предметы в начальном положении.</summary>
    public ПолеКонтрол(Поле поле, Палитра палитра, double клетка)
    {
        Поле = поле;
        Палитра = палитра;
        Focusable = true;
        ClipToBounds = true;
        Background = Brushes.Transparent;
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;
        _пятноПозиция = new TranslateTransform();
        _переходыПятна = [new DoubleTransition { Property = TranslateTransform.XProperty, Duration = Облик.Шаг },
            new DoubleTransition { Property = TranslateTransform.YProperty, Duration = Облик.Шаг }];
        // The glow is added as the first child, so the grid, rails and items paint over it; it
        // shows only with a night palette.
        _пятно = new Ellipse
        {
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top,
            IsHitTestVisible = false, IsVisible = палитра.Ночь, RenderTransform = _пятноПозиция,
            Fill = new RadialGradientBrush { GradientStops = { new(Color.FromArgb(48, 255, 236, 170), 0), new(Colors.Transparent, 1) } },
        };
        _рельсы = new РельсыКонтрол(this);
        Children.Add(_пятно);
        Children.Add(new СеткаКонтрол(this));
        Children.Add(_рельсы);
        _таймерПозы = new DispatcherTimer();
        _таймерПозы.Tick += ТаймерПозыИстёк;
        PointerPressed += ПриНажатии;
        PointerReleased += ПриОтпускании;
        // Клетка starts at 0, so this first call passes the half-pixel threshold and sizes the
        // panel before Обновить creates the items.
        ЗадатьКлетку(клетка);
        Обновить(null, начало: true);
    }

    public void ЗадатьПалитру(Палитра п)
    {
        Палитра = п;
        _пятно.IsVisible = п.Ночь;
        // The grid and rails read the palette in Render, so invalidating every child repaints them
        // in the new colours.
        foreach (var c in Children) c.InvalidateVisual();
    }

    public void ЗадатьАнимацию(bool вкл)
    {
        Анимация = вкл;
        foreach (var к in _контролы.Values) к.Плавность(вкл);
        _пятноПозиция.Transitions = вкл ? _переходыПятна : null;
    }

    public void ЗадатьКлетку(double клетка)
    {
        // Changes under half a pixel are ignored; for example, going from 40 to 40.3 leaves the
        // layout untouched.
        if (Math.Abs(клетка - Клетка) < 0.5) return;
        Клетка = клетка;
        Width = Клетка * Тема.Поле.Ширина;
        Height = Клетка * Тема.Поле.Высота;
        // The glow is six cells wide and offset by 2.5 cells, which centres it on the item's cell:
        // with X=3 and a 40 px cell, the offset is 20 and the centre is 20+120=140=(3+0.5)*40.
        _пятно.Width = _пятно.Height = Клетка * 6.0;
        foreach (var к in _контролы.Values) к.ПоНовойКлетке();
        // Без перехода — иначе пятно на миг уплывало бы под новыми размерами.
        var были = _пятноПозиция.Transitions;
        _пятноПозиция.Transitions = null;
        if (Поле.Все("Я").FirstOrDefault() is { } я)
        {
            _пятноПозиция.X = (я.X - 2.5) * Клетка;
            _пятноПозиция.Y = (я.Y - 2.5) * Клетка;
        }
        _пятноПозиция.Transitions = были;
        // The seal is rebuilt at the new size without the strike animation.
        if (_печать is not null)
        {
            Children.Remove(_печать);
            _печать = null;
            ПоставитьПечать(ударить: false);
        }
        foreach (var c in Children)
            c.InvalidateVisual();
    }

    /// <summary>Обновляет предметы после сдвига или отмены; null — начальное состояние.</summary>
    public void Обновить(Событие? ev = null, bool начало = false)
    {
        var k = Клетка;
        var пФразы = Поле.Правила.СловаВоФразах();
        var естьЯ = Поле.Все("Я").Any();
        // A cat pose is chosen only for a real move; in start mode, or with no event, any running
        // short pose is cancelled.
        if (ev is not null && !начало) ВыбратьПозуКота(ev);
        else { _таймерПозы.Stop(); _позаКота = null; }
        // Контролы и их положения.
        var есть = new HashSet<int>();
        foreach (var п in Поле.Предметы)
        {
            есть.Add(п.Id);
            bool новый = !_контролы.TryGetValue(п.Id, out var к);
            if (новый)
            {
                к = new ПредметКонтрол(this, п);
                _контролы[п.Id] = к;
                Children.Add(к);
            }
            к!.Переместить(п.X, п.Y);
            // When an item is renamed, its lamp is cleared and, outside start mode, it flashes.
            if (к.Имя != п.Имя)
            {
                к.Имя = п.Имя;
                к.Лампа = null;
                if (!начало && Анимация) к.Вспыхнуть();
            }
            к.Я = Поле.Есть(п, Поле.Я);
            к.ВоФразе = п.Слово && пФразы.Contains(п.Id);
            к.Провал = Поле.Есть(п, Поле.Провал);
            к.Груз = Поле.Есть(п, Поле.Груз);
            к.Лёд = Поле.Есть(п, Поле.Лёд);
            к.Лицо = п.Лицо;
            к.Курс = (п.Dx, п.Dy);
            // New items appear with an animation; otherwise the scale is set directly, to 1.1 for
            // an «я» item and 1.0 for the rest.
            if (новый && !начало && Анимация) к.Появиться();
            else к.Масштаб.ScaleX = к.Масштаб.ScaleY = к.Я ? 1.1 : 1.0;
            bool лужа = !п.Слово && Тема.Предметы.TryGetValue(п.Имя, out var d) && d.Лужа;
            // Sets layering: words are 5 and are checked first, so a word that is also «я» stays
            // at 5; other «я» items are 6, walls and puddles 1, Провал items 2, and everything
            // else 3.
            к.ZIndex = п.Слово ? 5 : к.Я ? 6 :
                Тема.Стены.Contains(п.Имя) || лужа ? 1 : к.Провал ? 2 : 3;
            if (п.Имя == "кот" && !п.Слово) к.Поза = ПозаКота(п, естьЯ);
            к.InvalidateVisual();
        }
        // The loop iterates over a copy, because entries are removed from the dictionary inside
        // it.
        foreach (var (id, к) in _контролы.ToList())
            if (!есть.Contains(id))
            {
                _контролы.Remove(id);
                // With animation on, the child is removed only in the vanish callback, so it can
                // finish playing its exit.
                if (Анимация && !начало) к.Исчезнуть(() => Children.Remove(к));
                else Children.Remove(к);
            }
        // Пятно подсветки за «я».
        if (Поле.Все("Я").FirstOrDefault() is { } я2)
        {
            // With transitions attached, the glow slides to the new position over Облик.Шаг.
            _пятноПозиция.X = (я2.X - 2.5) * k;
            _пятноПозиция.Y = (я2.Y - 2.5) * k;
        }
        // Рельсы: предметы новых фраз вспыхивают.
        var р = Рельсы();
        // For each rail key not seen on the last update, every item control in that chain flashes.
        if (!начало && Анимация)
            foreach (var (вид, _, _) in р)
                if (!_прежниеРельсы.Contains(вид))
                    foreach (var id in р.First(x => x.Вид == вид).Ids)
                        if (_контролы.TryGetValue(id, out var к)) к.Вспыхнуть();
        _прежниеРельсы = р.Select(r => r.Вид).ToHashSet();
        _рельсы.InvalidateVisual();
        // Эффекты хода: толчки, лампы и подписи.
        if (ev is not null && !начало) Эффекты(ev);
        // Печать: появляется с победой и исчезает при отмене.
        if (Поле.Победа && _печать is null) ПоставитьПечать(Анимация && !начало);
        else if (!Поле.Победа && _печать is not null)
        {
            Children.Remove(_печать);
            _печать = null;
        }
    }

    /// <summary>Ставит печать победы в центре поля: с названием темы, этажом и комнатой уровня.</summary>
    private void ПоставитьПечать(bool ударить)
    {
        var у = Поле.Уровень;
        var размер = Клетка * 4.4;
        // The palette is passed as a delegate, so the seal can read whichever palette is current
        // when it calls it.
        _печать = new ПечатьКонтрол(() => Палитра, размер, у.Печать,
            DateTime.Now.ToString("dd.MM.yyyy"),
            $"{Тема.Название.ToUpperInvariant()} • ЭТАЖ {у.Этаж} • {у.Комната.ToUpperInvariant()} •",
            -12.0);
        // The seal is 4.4 cells wide and centred at cell point (5.5, 4.5); with a 40 px cell its
        // centre is at (220, 180).
        _печать.Margin = new Thickness(Клетка * 5.5 - _печать.Width / 2,
            Клетка * 4.5 - _печать.Height / 2, 0, 0);
        Children.Add(_печать);
        if (ударить) _печать.Ударить(0);
    }

    /// <summary>Полосы рельсов под фразами правил: по одной на каждую цепочку слов,
    /// горизонтальную или вертикальную.</summary>
    public List<(string Вид, int[] Ids, Rect Полоса)> Рельсы()
    {
        double к = Клетка, толщина = к * 0.2;
        // Every Id named in a rule must exist in Предметы, otherwise the dictionary indexer below
        // throws KeyNotFoundException.
        var где = Поле.Предметы.ToDictionary(о => о.Id);
        var l = new List<(string, int[], Rect)>();
        var есть = new HashSet<string>();
        foreach (var п in Поле.Правила.Список)
        {
            // The key joins the chain Ids with dashes, so [4, 7, 9] becomes "4-7-9"; a repeated
            // chain is drawn only once.
            var вид = string.Join("-", п.Ids);
            if (!есть.Add(вид)) continue;
            var ц = п.Ids.Select(id => где[id]).ToList();
            var x0 = ц.Min(w => w.X); var x1 = ц.Max(w => w.X);
            var y0 = ц.Min(w => w.Y); var y1 = ц.Max(w => w.Y);
            // The strip runs from the centre of the first word cell to the centre of the last;
            // words at x 2..4, y 1 with a 40 px cell give Rect(100, 56, 80, 8).
            var полоса = п.Горизонталь
                ? new Rect((x0 + 0.5) * к, (y0 + 0.5) * к - толщина / 2, (x1 - x0) * к, толщина)
                : new Rect((x0 + 0.5) * к - толщина / 2, (y0 + 0.5) * к, толщина, (y1 - y0) * к);
            l.Add((вид, п.Ids, полоса));
        }
        return l;
    }

    /// <summary>Поза кота: рад при победе, следит или грустит без сна, иначе короткая поза или «сидит».</summary>
    private string ПозаКота(Предмет кот, bool естьЯ)
    {
        // Checks run in priority order: victory first, then an awake cat, then a pending short
        // pose, and finally the sleeping default.
        if (Поле.Победа) return "рад";
        if (!Поле.Есть(кот, Поле.Спит)) return естьЯ ? "следит" : "грустит";
        return _позаКота ?? "сидит";
    }

    /// <summary>Выбирает короткую позу спящего кота по событию хода.</summary>
    private void ВыбратьПозуКота(Событие ev)
    {
        // Poses are chosen only for a sleeping cat, and only when the level is not yet won.
        if (Поле.Кот is not { } кот || Поле.Победа || !Поле.Есть(кот, Поле.Спит)) return;
        var след = ev.Следствия.FirstOrDefault(с => с.Id == кот.Id);
        // Cases are tried in order: the cat gaining Допуск (800 ms), then any vanished items (650
        // ms), then, unless the move was a wait, a bump without movement (520 ms) or a movement
        // (240 ms).
        if (след is not null && след.Появились.Contains("Допуск")) ПозаНаВремя("жмурится", 800);
        else if (ev.Пропавшие.Count > 0) ПозаНаВремя("жмурится", 650);
        else if (!ev.Ждать)
        {
            if (ev.Упёрлись.Count > 0 && !ev.Сдвинулись) ПозаНаВремя("жмурится", 520);
            else if (ev.Сдвинулись) ПозаНаВремя("зевает", 240);
        }
    }

    private void ПозаНаВремя(string поза, int мс)
    {
        _позаКота = поза;
        // Stopping before setting the interval restarts the countdown, so a new pose replaces the
        // previous one and gets its full duration.
        _таймерПозы.Stop();
        _таймерПозы.Interval = TimeSpan.FromMilliseconds(мс);
        _таймерПозы.Start();
    }

    /// <summary>Возвращает котов к позе ожидания, когда короткая сценка заканчивается.</summary>
    private void ОбновитьКотов()
    {
        var естьЯ = Поле.Все("Я").Any();
        foreach (var п in Поле.Предметы)
            if (!п.Слово && п.Имя == "кот" && _контролы.TryGetValue(п.Id, out var к))
                { к.Поза = ПозаКота(п, естьЯ); к.InvalidateVisual(); }
    }

    /// <summary>Эффекты хода: толчки, лампы, вспышки и подписи изменений.</summary>
    private void Эффекты(Событие ev)
    {
        var k = Клетка;
        // Подтолкнувшиеся предметы.
        if (Анимация)
            foreach (var id in ev.Упёрлись)
                if (_контролы.TryGetValue(id, out var толчок)) толчок.Толкнуть(ev.Dx, ev.Dy);
        // Запертый предмет.
        if (ev.Замок is { } замок)
            Лампа(замок.Item2, "deny");
        // Лампы прошедших предметов.
        foreach (var п in ev.Прошли) Лампа(п, "pass");
        // Подписи изменений у предметов; частые повторения не подписываются.
        var счёт = new Dictionary<string, int>();
        // Counts each "+name" and "-name" change across all affected items; a change shared by
        // more than 12 items gets no labels, so 13 items gaining the same property show none.
        foreach (var с in ev.Следствия)
        {
            foreach (var р in с.Появились) счёт["+" + р] = счёт.GetValueOrDefault("+" + р) + 1;
            foreach (var р in с.Пропали)  счёт["-" + р] = счёт.GetValueOrDefault("-" + р) + 1;
        }
        foreach (var с in ev.Следствия)
        {
            // Additions come first, followed by removals; the boolean is true for a removal label.
            var метки = с.Появились.Where(р => счёт["+" + р] <= 12).Select(р => (Тема.Слово(р), false))
                .Concat(с.Пропали.Where(р => счёт["-" + р] <= 12).Select(р => (Тема.Слово(р), true))).ToList();
            if (метки.Count == 0) continue;
            if (Анимация)
            {
                // The halo gets the additive style when at least one label is an addition.
                var вспышка = Гало.Создать(this, с.X, с.Y, метки.Any(м => !м.Item2));
                Children.Add(вспышка);
                Убрать(вспышка, 900);
                if (_контролы.TryGetValue(с.Id, out var к)) к.Вспыхнуть();
            }
            for (int n = 0; n < метки.Count; n++)
            {
                var (текст, убирает) = метки[n];
                var я = new Ярлычок(this, текст, убирает);
                // Each label is centred on its cell and stacked upward; with a 40 px cell the
                // first label's top sits at y*40-2.4 and the second at y*40-13.6.
                я.Margin = new Thickness(с.X * k + k / 2 - я.Width / 2,
                    с.Y * k + (-0.06 - 0.28 * n) * k, 0, 0);
                Children.Add(я);
                if (Анимация) я.Всплыть();
                // Labels are removed after 1500 ms with animation on and after 1300 ms otherwise.
                Убрать(я, Анимация ? 1500 : 1300);
            }
        }
        // В победном ходе кот подпрыгивает.
        if (ev.Победа && Анимация && Поле.Кот is { } кот && _контролы.TryGetValue(кот.Id, out var прыжок))
            прыжок.Подпрыгнуть();
    }

    private void Лампа(int id, string состояние)
    {
        if (!_контролы.TryGetValue(id, out var к)) return;
        к.Лампа = состояние;
        к.InvalidateVisual();
        DispatcherTimer.RunOnce(() =>
        {
            // The lamp is cleared only if it still holds this state, so a newer lamp set within
            // the 700 ms survives.
            if (к.Лампа == состояние) { к.Лампа = null; к.InvalidateVisual(); }
        }, TimeSpan.FromMilliseconds(700));
    }

    private void Убрать(Control к, int мс) => DispatcherTimer.RunOnce(() => Children.Remove(к),
        TimeSpan.FromMilliseconds(мс));

    // Входы

    private void ТаймерПозыИстёк(object? sender, EventArgs e)
    {
        // When the short pose ends, every cat returns to the pose that ПозаКота computes.
        _таймерПозы.Stop();
        _позаКота = null;
        ОбновитьКотов();
    }

    private void ПриНажатии(object? sender, PointerPressedEventArgs e)
    {
        // Клик переносит фокус, чтобы клавиатура работала на поле.
        this.Focus();
        _нажатие = e.GetPosition(this);
    }

    private void ПриОтпускании(object? sender, PointerReleasedEventArgs e)
    {
        // A release with no recorded press is ignored.
        if (_нажатие is not { } d) return;
        _нажатие = null;
        var пер = e.GetPosition(this) - d;
        // Movement under 24 px on both axes counts as a click; ties go to the horizontal axis, so
        // (30, -30) gives (1, 0).
        if (Math.Max(Math.Abs(пер.X), Math.Abs(пер.Y)) < 24) return;
        if (Math.Abs(пер.X) >= Math.Abs(пер.Y)) Свайп?.Invoke(Math.Sign(пер.X), 0);
        else Свайп?.Invoke(0, Math.Sign(пер.Y));
    }
}

/// <summary>Линии клеток и границы поля в цветах палитры.</summary>
public sealed class СеткаКонтрол : Control
{
    private readonly ПолеКонтрол _поле;

    public СеткаКонтрол(ПолеКонтрол поле)
    {
        _поле = поле;
        IsHitTestVisible = false;
    }

    public override void Render(DrawingContext dc)
    {
        var k = _поле.Клетка;
        var п = _поле.Палитра;
        double ш = _поле.Width, в = _поле.Height;
        var мелкое = new Pen(п.Кисть("grid2"));
        var крупное = new Pen(п.Кисть("grid"));
        var тема = _поле.Тема;
        // Lines are drawn every half cell, heavy on whole cells and light in between; the 0.5
        // offset places 1 px lines on pixel centres.
        for (int i = 0; i < тема.Поле.Ширина * 2; i++)
        {
            var x = i * k / 2 + 0.5;
            dc.DrawLine(i % 2 == 0 ? крупное : мелкое, new Point(x, 0), new Point(x, в));
        }
        for (int i = 0; i < тема.Поле.Высота * 2; i++)
        {
            var y = i * k / 2 + 0.5;
            dc.DrawLine(i % 2 == 0 ? крупное : мелкое, new Point(0, y), new Point(ш, y));
        }
        // The loops stop half a cell short of the far edges, so the right and bottom borders are
        // drawn here, inset by half a pixel.
        dc.DrawLine(крупное, new Point(ш - 0.5, 0), new Point(ш - 0.5, в));
        dc.DrawLine(крупное, new Point(0, в - 0.5), new Point(ш, в - 0.5));
    }
}

/// <summary>Рисует полосы рельсов под фразами правил.</summary>
public sealed class РельсыКонтрол : Control
{
    private readonly ПолеКонтрол _поле;

    public РельсыКонтрол(ПолеКонтрол поле)
    {
        _поле = поле;
        IsHitTestVisible = false;
    }

    public override void Render(DrawingContext dc)
    {
        var п = _поле.Палитра;
        var полоса = п.Кисть("rail");
        double толщина = _поле.Клетка * 0.2;
        foreach (var (_, _, rect) in _поле.Рельсы())
        {
            var r = rect;
            // A corner radius of half the thickness gives each strip rounded ends.
            dc.DrawRectangle(полоса, null, new RoundedRect(r, толщина / 2));
        }
    }
}
