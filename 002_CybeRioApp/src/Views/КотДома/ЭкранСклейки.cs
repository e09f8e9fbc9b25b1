/*
 * Shows a shop puzzle in which labels on a floor grid are moved to assemble the words of a
 * customer order. The screen takes a ПолеСклейки model from Магазин, hands it to a
 * ПолСклейкиКонтрол that draws it, and adds an order panel that marks which words are sold. Each
 * move, whether dragged or sent by an arrow key, goes through the screen's Ход. Ход asks the model
 * for the move, turns the returned steps into a message, then redraws the floor and order and
 * refreshes the footer. The floor control keeps one ЯрлыкКонтрол per label id in step with the
 * model and places a stamp once the model reports victory, while ФонПола paints the grid, walls
 * and cat beneath the labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>
/// Экран склейки: ярлыки на полу двигают, собирая слова из заказа покупателя.
/// </summary>
public sealed class ЭкранСклейки : ЭкранМагазина
{
    /// <summary>
    /// Model for the current level, taken from Магазин. Every move changes it, and the floor, the
    /// order panel and the chips read from it.
    /// </summary>
    readonly ПолеСклейки _поле;
    readonly ПолСклейкиКонтрол _пол;
    readonly ЗаказПанель _заказ;

    public ПолСклейкиКонтрол ПолКонтрол => _пол;

    public ЭкранСклейки(ГоловоломкаВид вид, int индекс) : base(вид, индекс)
    {
        _поле = Магазин.ПолеСклейки(Уровень);

        // The floor gets this screen's Ход as its move callback, so drags on the floor follow the
        // same path as arrow keys.
        _пол = new ПолСклейкиКонтрол(_поле, Тема, Палитра, вид.Клетка, Уровень.Печать, Кольцо())
        {
            Ход = Ход
        };
        _пол.ЗадатьАнимацию(вид.Анимация);
        _заказ = new ЗаказПанель(() => Палитра);

        // ШиринаПодПолем reads _пол.Width, so the floor must be built before this call.
        Собрать(_пол, _заказ, "Тянуть · стрелки · Z · R · Esc", ШиринаПодПолем(вид));

        Перерисовать();
        ОбновитьПодвал();
    }

    /// <summary>
    /// Floor width plus 318, at least 560, capped at the sheet width minus 70. For example, a floor
    /// 400 wide gives max(560, 718) = 718, and on a sheet 700 wide that is cut to 630.
    /// </summary>
    double ШиринаПодПолем(ГоловоломкаВид вид) =>
        System.Math.Min(вид.ШиринаЛиста - 70, System.Math.Max(560, _пол.Width + 58 + 130 + 130));

    public void ЗадатьКлетку(double клетка)
    {
        _пол.ЗадатьКлетку(клетка);
        // The floor's Width changes with the cell size, so the width below it is computed again.
        ПерестроитьШирину(ШиринаПодПолем(Вид));
    }

    public void ЗадатьАнимацию(bool вкл) => _пол.ЗадатьАнимацию(вкл);

    public override void ЗадатьПалитру(Палитра п)
    {
        _пол.ЗадатьПалитру(п);
        _заказ.Перекрасить();
        // The floor and the order panel are recoloured before the base screen handles the new
        // palette.
        base.ЗадатьПалитру(п);
    }

    public override void Сфокусировать() => _пол.Focus();

    protected override int ХодовДвижка => _поле.Ходов;
    protected override bool Победа => _поле.Победа;
    protected override bool МожноОтменить => _поле.МожноОтменить;
    protected override bool ОтменитьХод() => _поле.Отменить();
    protected override void ЗановоВДвижке() => _поле.Заново();

    protected override void Перерисовать()
    {
        _пол.Обновить();

        var к = Уровень.Склейка;
        // Each order word becomes an item with its riddle when Загадки has one, its syllables from
        // Магазин.Слоги or else the whole word as a single syllable, and whether the model lists
        // it as sold.
        _заказ.Показать("Заказ покупателя", к.Заказ.Select(с =>
            new ЗаказПанель.Пункт(с,
                к.Загадки != null && к.Загадки.TryGetValue(с, out var з) ? з : null,
                Магазин.Слоги.TryGetValue(с, out var сл) ? сл : [с],
                _поле.Продано.Contains(с))));
    }

    protected override System.Collections.Generic.IEnumerable<(string, string)> Чипы()
    {
        yield return ("Ценников:", _поле.Ярлыки.Count.ToString());
        var л = Уровень.Склейка.Ловушки.Count;
        // The chip for extra words appears only when the level has at least one trap word.
        if (л > 0) yield return ("Лишних слов:", л.ToString());
    }

    /// <summary>
    /// Returns false when the puzzle is already won or the model rejects the move with null, in
    /// which case the "упёрлись" message is shown. On success the first step with a sold word takes
    /// priority over one with an extra word. When neither appears, the message stays empty.
    /// </summary>
    bool Ход(string id, int dx, int dy)
    {
        if (_поле.Победа) return false;
        var с = _поле.Ход(id, dx, dy);
        if (с == null) { Сообщить(Здание.Сообщение("упёрлись")); return false; }

        var продано = с.FirstOrDefault(s => s.Продано != null)?.Продано;
        var лишнее = с.FirstOrDefault(s => s.Лишнее != null)?.Лишнее;
        var ответ = продано != null ? Здание.Сообщение("продано", "слово", продано)
                  : лишнее != null ? Здание.Сообщение("лишнее", "слово", лишнее)
                  : "";

        // When this move completes the order, the victory text is appended after a space, or
        // stands alone if the message was empty.
        if (_поле.Победа) ответ = (ответ.Length == 0 ? "" : ответ + " ") + Победить(Здание.Сообщение("заказСобран"));
        Сообщить(ответ);
        Перерисовать();
        ОбновитьПодвал();
        return true;
    }

    /// <summary>
    /// Always reports the key as handled. It moves the selected label, and when nothing is selected
    /// it shows a hint instead.
    /// </summary>
    protected override bool Стрелка(int dx, int dy)
    {
        if (_поле.Победа) return true;
        var я = _пол.Выбран != null ? _поле.Ярлык(_пол.Выбран) : null;
        if (я == null) { Сообщить(Здание.Сообщение("стрелки")); return true; }
        Ход(я.Id, dx, dy);
        return true;
    }
}

/// <summary>
/// Поле склейки: фон пола, ярлыки поверх него и печать при победе.
/// </summary>
public sealed class ПолСклейкиКонтрол : Panel
{
    /// <summary>
    /// Width of the frame around the grid. Размер and ФонПола add the same 6 on each side.
    /// </summary>
    public const double Рамка = 6;

    /// <summary>
    /// Move callback taking a label id and a step. The screen sets it and it returns whether the
    /// move happened.
    /// </summary>
    public Func<string, int, int, bool>? Ход;
    public bool Анимация { get; private set; } = true;

    readonly string _печатьСлово, _печатьКольцо;
    readonly ФонПола _фон;
    /// <summary>
    /// One control per label id, kept in step with the model's labels by Обновить.
    /// </summary>
    readonly Dictionary<string, ЯрлыкКонтрол> _ярлыки = [];
    ПечатьКонтрол? _печать;

    public ПолеСклейки Поле { get; }
    public Тема Тема { get; }
    public Палитра Палитра { get; private set; }
    public double Клетка { get; private set; }
    public string? Выбран { get; private set; }

    public ПолСклейкиКонтрол(ПолеСклейки поле, Тема тема, Палитра палитра, double клетка, string печатьСлово, string печатьКольцо)
    {
        Поле = поле;
        Тема = тема;
        Палитра = палитра;
        Клетка = клетка;
        _печатьСлово = печатьСлово;
        _печатьКольцо = печатьКольцо;
        Focusable = true;
        ClipToBounds = false;
        Background = Avalonia.Media.Brushes.Transparent;

        _фон = new ФонПола(this) { ZIndex = 0 };
        Children.Add(_фон);

        Размер();
        Обновить(начало: true);
    }

    void Размер()
    {
        // For example, 8 cells of 48 give 384 + 12 = 396.
        Width = Поле.Ширина * Клетка + 2 * 6;
        Height = Поле.Высота * Клетка + 2 * 6;
    }

    public void ЗадатьПалитру(Палитра п)
    {
        Палитра = п;
        // Children read Палитра from this control when they draw, so invalidating them is enough
        // to recolour.
        foreach (var k in Children) k.InvalidateVisual();
    }

    public void ЗадатьАнимацию(bool вкл)
    {
        Анимация = вкл;
        foreach (var я in _ярлыки.Values) я.Плавность(вкл);
    }

    public void ЗадатьКлетку(double клетка)
    {
        // Changes smaller than half a pixel are ignored, which avoids rebuilding for tiny rounding
        // differences.
        if (Math.Abs(клетка - Клетка) < 0.5) return;
        Клетка = клетка;
        Размер();
        foreach (var я in _ярлыки.Values) я.ПоНовойКлетке();
        if (_печать != null)
        {
            Children.Remove(_печать);
            _печать = null;
            // The stamp is rebuilt at the new size and re-centred, without the strike animation.
            ПоставитьПечать(ударить: false);
        }
        foreach (var k in Children) k.InvalidateVisual();
    }

    public void Выбрать(string? id)
    {
        if (Выбран == id) return;
        Выбран = id;
        // Every label is invalidated because each one draws its selected state itself.
        foreach (var я in _ярлыки.Values) я.InvalidateVisual();
    }

    /// <summary>Перенести ярлыки за движком: исчезли — выходят, появились — въезжают, подвинулись — плывут.</summary>
    public void Обновить(bool начало = false)
    {
        var есть = new System.Collections.Generic.HashSet<string>(Поле.Ярлыки.Select(я => я.Id));
        // Labels no longer in the model are dropped from the map. With animation on and after the
        // first build, each one is made transparent and unclickable and is removed from Children
        // 380 ms later. Otherwise it is removed at once.
        foreach (var (id, я) in _ярлыки.ToList())
            if (!есть.Contains(id))
            {
                _ярлыки.Remove(id);
                if (Анимация && !начало)
                {
                    я.Opacity = 0;
                    я.IsHitTestVisible = false;
                    Avalonia.Threading.DispatcherTimer.RunOnce(() => Children.Remove(я),
                        TimeSpan.FromMilliseconds(380));
                }
                else Children.Remove(я);
            }
        foreach (var я in Поле.Ярлыки)
        {
            if (!_ярлыки.TryGetValue(я.Id, out var к))
            {
                // New labels sit above the background, which has ZIndex 0, and below the stamp,
                // which has ZIndex 5.
                к = new ЯрлыкКонтрол(this, я) { ZIndex = 3 };
                _ярлыки[я.Id] = к;
                Children.Add(к);
            }
            к.Переместить(я.X, я.Y);
            к.InvalidateVisual(); // надпись могла перепроситься
        }

        // If the selected label has vanished, the selection moves to the model's first label, or
        // to none when no labels are left.
        if (Выбран != null && Поле.Ярлык(Выбран) == null)
            Выбрать(Поле.Ярлыки.Count > 0 ? Поле.Ярлыки[0].Id : null);

        _фон.InvalidateVisual();

        // The stamp appears once when victory is reached and is removed again if the model is no
        // longer won, for example after an undo.
        if (Поле.Победа && _печать == null) ПоставитьПечать(Анимация && !начало);
        else if (!Поле.Победа && _печать != null) { Children.Remove(_печать); _печать = null; }
    }

    void ПоставитьПечать(bool ударить)
    {
        // The stamp is 4.4 cells in size, carries today's date, and is tilted by -12.
        _печать = new ПечатьКонтрол(() => Палитра, Клетка * 4.4, _печатьСлово,
            DateTime.Now.ToString("dd.MM.yyyy"), _печатьКольцо, наклон: -12)
        { ZIndex = 5 };
        // Centred by its top-left margin inside the floor's width and height.
        _печать.Margin = new((Width - _печать.Width) / 2, (Height - _печать.Height) / 2, 0, 0);
        Children.Add(_печать);
        if (ударить) _печать.Ударить();
    }
}

/// <summary>Линолеум с раскладкой — фон ярлыков. Ярлыки — отдельные контролы выше по дереву.</summary>
public sealed class ФонПола : Avalonia.Controls.Control
{
    readonly ПолСклейкиКонтрол _пол;

    public ФонПола(ПолСклейкиКонтрол пол)
    {
        _пол = пол;
        IsHitTestVisible = false;
    }

    /// <summary>
    /// Draws the frame, the floor, the grid, the wall cells and then the cat, in that order, so
    /// each later layer covers the earlier ones.
    /// </summary>
    public override void Render(Avalonia.Media.DrawingContext dc)
    {
        var пал = _пол.Палитра;
        var кл = _пол.Клетка;
        var поле = _пол.Поле;
        var то = поле.Комната;
        const double Рамка = 6;
        var ш = поле.Ширина * кл;
        var в = поле.Высота * кл;

        // линолеум пола в тон комнаты, рамка как на полу уровня
        dc.DrawRectangle(пал.Кисть("wood-dark"), null,
            new Avalonia.RoundedRect(new(0, 0, ш + 2 * Рамка, в + 2 * Рамка), Рамка));
        dc.DrawRectangle(пал.Кисть("wall"), null, new Avalonia.Rect(Рамка, Рамка, ш, в));
        dc.DrawRectangle(null, new Avalonia.Media.Pen(пал.Кисть("shadow"), 1), new Avalonia.Rect(Рамка + 0.5, Рамка + 0.5, ш - 1, в - 1));
        var сетка = new Avalonia.Media.Pen(пал.Кисть("grid2"), 1);
        // Lines are offset by half a pixel so one-pixel lines stay sharp. Using <= gives Ширина +
        // 1 vertical lines, covering both outer edges.
        for (var x = 0; x <= поле.Ширина; x++)
            dc.DrawLine(сетка, new(Рамка + x * кл + 0.5, Рамка), new(Рамка + x * кл + 0.5, Рамка + в));
        for (var y = 0; y <= поле.Высота; y++)
            dc.DrawLine(сетка, new(Рамка, Рамка + y * кл + 0.5), new(Рамка + ш, Рамка + y * кл + 0.5));

        // Стена: доска с тремя поперечинами и пиктограммы прохода, монеты, воды, печати и ящика.
        var цельПика = new Avalonia.Media.Pen(пал.Кисть("line"), 1);
        for (var y = 0; y < поле.Высота; y++)
            for (var x = 0; x < поле.Ширина; x++)
            {
                if (!поле.Стена(x, y)) continue;
                var клетка = new Avalonia.Rect(Рамка + x * кл, Рамка + y * кл, кл, кл);
                dc.DrawRectangle(пал.Кисть("wood"), null, клетка);
                dc.DrawRectangle(null, new Avalonia.Media.Pen(пал.Кисть("wood-dark"), 2), клетка.Deflate(1));
                // The plank and icons are drawn in the local coordinates that ВКвадрат maps onto
                // this cell.
                using (dc.PushTransform(Рисовальщик.ВКвадрат(клетка.X, клетка.Y, кл)))
                {
                    foreach (var перекладина in new double[] { 6, 22, 38 })
                        dc.DrawRectangle(пал.Кисть("wood-dark"), null,
                            new Avalonia.Rect(4, перекладина, 40, 3));

                    dc.DrawRectangle(пал.Кисть("pass"), цельПика,
                        new Avalonia.RoundedRect(new(8, 10, 9, 12), 1));
                    dc.DrawRectangle(пал.Кисть("coin"), цельПика,
                        new Avalonia.RoundedRect(new(20, 12, 7, 10), 3));
                    dc.DrawRectangle(пал.Кисть("water"), цельПика,
                        new Avalonia.RoundedRect(new(30, 9, 10, 13), 1));
                    dc.DrawEllipse(пал.Кисть("stamp"), цельПика, new(13, 32), 5, 5);
                    dc.DrawRectangle(пал.Кисть("box"), цельПика,
                        new Avalonia.RoundedRect(new(22, 27, 16, 11), 1));
                }
            }

        // Кот — на полу; в левой половине поля отражён, чтобы смотреть к середине
        if (то.Кот is { Length: 2 } клеткаКота)
        {
            var x = Рамка + клеткаКота[0] * кл + кл*0.08;
            var y = Рамка + клеткаКота[1] * кл - кл *0.42;
            var a = кл * 0.84;
            // Mirroring applies when the cat's column is left of the middle. With a width of 9,
            // columns 0 to 4 are mirrored because 4 is less than 4.5.
            var разворот = клеткаКота[0] < поле.Ширина / 2.0
                ? Avalonia.Matrix.CreateScale(-1, 1) * Avalonia.Matrix.CreateTranslation(48, 0) * Рисовальщик.ВКвадрат(x, y, a)
                : Рисовальщик.ВКвадрат(x, y, a);
            using (dc.PushTransform(разворот))
            Рисовальщик.Слои(dc, _пол.Тема.Кот.Поза(поле.Победа ? "рад" : "сидит"), пал);
        }
    }
}
