/*
 * Builds and drives one vault room screen. The constructor assembles a header with a link back to
 * the plan, the ПодвалКонтрол board, and rows below it for chips, the cat's message, action
 * buttons, a hidden victory panel and hint text. Moves come from the board's Ход callback or from
 * keys via ХодСтрелкой, and both end in Ход, which applies the move to ПолеХранилища and turns its
 * events into a building message. Отменить, Заново and Ходов share the _началаСчёта list, so the
 * move counter restarts for each attempt, and ОбновитьПодвал resyncs the chips, undo button,
 * victory panel and cat pose after every change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Threading;
using CybeRio.Головоломка;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CybeRio.App.Views.КотДома;

/// <summary>
/// Комната-хранилище: поле с предметами, которые двигают по их осям; счёт ходов,
/// отмена, подсказки и итог победы со звёздами.
/// </summary>
public sealed class ЭкранХранилища : Экран
{
    public readonly Уровень Уровень;
    public readonly int Индекс;                        // позиция комнаты в ГоловоломкаВид.Уровни
    private readonly ПолеХранилища _поле;
    private readonly ПодвалКонтрол _подвал;
    private readonly ЗданиеБанка? _здание;
    private readonly WrapPanel _чипы;
    private readonly TextBlock _сообщение, _подсказка;
    private readonly Button _отменить;
    private readonly КотЗначок _котСообщения;          // маленький кот у сообщения
    private readonly StackPanel _победа, _подПолем;    // победа; строки под полем
    private readonly ЗвёздыПобеды _звёзды;
    private readonly Border _лист;
    private int _номерПодсказки;
    /// <summary>
    /// Each entry is the field's move count at the moment an attempt began. Заново pushes a new
    /// entry and Отменить pops entries above the current count, so only the last entry matters for
    /// counting.
    /// </summary>
    private readonly List<int> _началаСчёта = new() { 0 };   // с какого хода считать эту попытку
    /// <summary>
    /// Moves of the current attempt only. For example, with the field at 7 moves and the last start
    /// at 4, the chip shows 3. The Max keeps the result from dropping below zero.
    /// </summary>
    private int Ходов => Math.Max(0, _поле.Ходов - _началаСчёта[^1]);

    public ПодвалКонтрол ПодвалКонтрол => _подвал;

    public ЭкранХранилища(ГоловоломкаВид вид, int индекс) : base(вид)
    {
        Индекс = индекс;
        Уровень = вид.Уровни[индекс];
        _здание = вид.Банк.Здание;
        вид.Познакомиться(Уровень.Id);
        // Building this screen for a level without Хранилище throws at once, before any controls
        // exist.
        _поле = new ПолеХранилища(Уровень.Хранилище ?? throw new InvalidOperationException("комната без хранилища: " + Уровень.Id));
        // Falls back to an empty floor name when no floor has the level's number, so the board
        // caption still formats.
        string название = вид.ЭтажиЗдания().FirstOrDefault(э => э.Номер == Уровень.Этаж)?.Название ?? "";
        _подвал = new ПодвалКонтрол(_поле, Тема, Палитра, вид.Клетка, Уровень.Печать,
            $"{_здание.Название.ToUpperInvariant()} • {название.ToUpperInvariant()} • {Уровень.Комната.ToUpperInvariant()} •");
        _подвал.ЗадатьАнимацию(вид.Анимация);
        // Drags on the board go through the same Ход as keyboard moves, and its bool result
        // reports whether the move happened.
        _подвал.Ход = Ход;
        // A click on an item only produces a message: "витрина" for fragile items and "недоступен"
        // for the rest.
        _подвал.Щелчок = p => Сообщить(_здание.Сообщение(p.Хрупкий ? "витрина" : "недоступен"));

        var (заглавие, пометка) = Голова(Уровень.Комната + " · " + Уровень.Название, Уровень.Пометка);
        var план = new Action(вид.ОткрытьПлан);
        var содержимое = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        содержимое.Children.Add(Значок("M15 5l-7 7 7 7", 16));
        содержимое.Children.Add(new TextBlock { Text = вид.ПланЗдания, FontSize = 14 });
        var ссылка = Кнопка(null, план, содержимое);
        ссылка.Padding = new Thickness(10, 4);
        ссылка.Margin = new Thickness(0, 0, 14, 4);
        ссылка.VerticalAlignment = VerticalAlignment.Bottom;
        // Recolours only the label, which relies on the content built just above: the icon at
        // index 0 and the text at index 1.
        Красить(ссылка, (b, п) => { if (b.Content is StackPanel sp && sp.Children[1] is TextBlock tb) tb.Foreground = п.Кисть("text"); });
        var шапка = new DockPanel { Margin = new Thickness(0, 0, 0, 12), MinHeight = 34 };
        DockPanel.SetDock(ссылка, Dock.Left); DockPanel.SetDock(пометка, Dock.Right);
        // The title is added last so DockPanel lets it fill the space left between the left-docked
        // link and the right-docked mark.
        шапка.Children.Add(ссылка); шапка.Children.Add(пометка); шапка.Children.Add(заглавие);

        _чипы = new WrapPanel { Orientation = Orientation.Horizontal, MinHeight = 28 };
        _котСообщения = new КотЗначок(Тема, () => Палитра, 24) { VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 1, 8, 0) };
        _сообщение = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 15, VerticalAlignment = VerticalAlignment.Top };
        Красить(_сообщение, (t, п) => t.Foreground = п.Кисть("text"));
        var строкаРечи = new DockPanel { Margin = new Thickness(0, 8, 0, 0), MinHeight = 26 };
        DockPanel.SetDock(_котСообщения, Dock.Left); строкаРечи.Children.Add(_котСообщения); строкаРечи.Children.Add(_сообщение);
        _отменить = Кнопка("Отменить ход", Отменить);
        var заново = Кнопка("Заново", Заново);
        var подсказка = Кнопка("Подсказка", Подсказать);
        var панель = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
        foreach (var b in new Control[] { _отменить, заново, подсказка }) { b.Margin = new Thickness(0, 0, 8, 0); панель.Children.Add(b); }

        _победа = new StackPanel { Spacing = 6, Margin = new Thickness(0, 12, 0, 0), IsVisible = false };
        _звёзды = new ЗвёздыПобеды(() => Палитра, () => Вид.Анимация);
        Красить(_звёзды, (з, п) => з.Красить(п));
        var кнопки = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var следующая = Следующая;
        // The next-room button is added only when Следующая yields a room, and this is decided
        // once, at construction.
        if (следующая is int след) кнопки.Children.Add(Главная("Следующая комната", () => вид.ОткрытьКомнату(след)));
        кнопки.Children.Add(Кнопка(вид.КПлануЗдания, вид.ОткрытьПлан));
        _победа.Children.Add(_звёзды);
        _победа.Children.Add(кнопки);

        _подсказка = new TextBlock { FontSize = 14, TextWrapping = TextWrapping.Wrap, MinHeight = 21, VerticalAlignment = VerticalAlignment.Top };
        Красить(_подсказка, (t, п) => t.Foreground = п.Кисть("text2"));
        var подсказкаУправления = new TextBlock { Text = "Тянуть · стрелки · Z · R · Esc", FontSize = 12 };
        подсказкаУправления.VerticalAlignment = VerticalAlignment.Top; подсказкаУправления.Margin = new Thickness(12, 2, 0, 0);
        Красить(подсказкаУправления, (t, п) => t.Foreground = п.Кисть("muted"));
        var нижняяСтрока = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
        DockPanel.SetDock(подсказкаУправления, Dock.Right);
        нижняяСтрока.Children.Add(подсказкаУправления); нижняяСтрока.Children.Add(_подсказка);

        // ШиринаПодвала reads _подвал, so this width can only be computed after the board has been
        // created above.
        _подПолем = new StackPanel { Width = ШиринаПодвала(вид), Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
        foreach (var r in new Control[] { _чипы, строкаРечи, панель, _победа, нижняяСтрока })
            _подПолем.Children.Add(r);

        var низ = new StackPanel();
        низ.Children.Add(шапка);
        низ.Children.Add(_подвал);
        низ.Children.Add(_подПолем);
        _подвал.HorizontalAlignment = HorizontalAlignment.Center;
        _лист = Лист(низ, вид.ШиринаЛиста);
        Children.Add(_лист);

        Сообщить(Уровень.Старт);
        // The first refresh fills the chips and sets the initial undo, victory and cat state.
        ОбновитьПодвал();
    }

    /// <summary>Ширина строк под полем: не уже подвала с отступом окошка.</summary>
    private double ШиринаПодвала(ГоловоломкаВид вид)
        => Math.Max(_подвал!.Width + _подвал.ОтступОкошка, Math.Min(616, вид.ШиринаЛиста - 70));

    /// <summary>
    /// A new cell size changes the board's width, so the sheet and the rows below are resized after
    /// the board.
    /// </summary>
    public void ЗадатьКлетку(double клетка) { _подвал!.ЗадатьКлетку(клетка); _лист.Width = Вид.ШиринаЛиста; _подПолем.Width = ШиринаПодвала(Вид); }
    /// <summary>
    /// ОбновитьПодвал runs again because the chips take their brushes directly from Палитра when
    /// created and do not follow palette changes on their own.
    /// </summary>
    public override void ЗадатьПалитру(Палитра п) { base.ЗадатьПалитру(п); _подвал!.ЗадатьПалитру(п); ОбновитьПодвал(); }
    public void ЗадатьАнимацию(bool вкл) => _подвал!.ЗадатьАнимацию(вкл);
    public override void Сфокусировать() => _подвал!.Focus();

    /// <summary>
    /// Finds this room in the list of rooms on its floor for the same building and returns the one
    /// after it. For example, rooms [3, 5, 9] with Индекс 5 give 9, while 9, or an index not in the
    /// list, gives null.
    /// </summary>
    private int? Следующая
    {
        get
        {
            var комнаты = Вид.КомнатыЭтажа(Уровень.Этаж, ГоловоломкаВид.ЗданиеУровня(Уровень));
            int где = комнаты.IndexOf(Индекс);
            return где < 0 || где + 1 >= комнаты.Count ? null : комнаты[где + 1];
        }
    }

    private bool Ход(ПредметХранилища p, int d)
    {
        // Returns false both after victory and when the field rejects the move (null events), so
        // the caller can tell a made move from a refused one.
        if (_поле.Победа) return false;
        var события = _поле.Ход(p.Id, d);
        if (события is null) { Сообщить(_здание!.Сообщение("упёрлись")); return false; }
        bool стекло = события.Any(e => e.Звон);
        bool разбил = события.Any(e => e.Разбил is not null);
        bool сдвинут = события.Any(e => e.Тянут);
        // Counts events that name an item and are not pulls. Only two or more such events count as
        // a ringing chain.
        bool звон = события.Count(e => e.Что is not null && !e.Тянут) > 1;
        // Only one expert remark is chosen, by priority: broken, then glass, then pulled, then
        // ringing.
        string? эксперт = разбил ? "разбил" : стекло ? "стекло" : сдвинут ? "тянули" : звон ? "звон" : null;
        string речьСобытия = эксперт is null ? "" : _здание!.Сообщение(эксперт);
        if (_поле.Победа)
        {
            // Ходов here is already the count for the current attempt. The same value goes to the
            // record store, the summary and the star rating.
            Вид.Отметить(Уровень.Id);
            речьСобытия = (речьСобытия.Length == 0 ? "" : речьСобытия + " ") + _здание!.Сообщение("победа") + " "
                + ЭкранКомнаты.ИтогХодов(Ходов, Вид.ЗаписатьРекорд(Уровень.Id, Ходов), Уровень.ЛучшийПуть);
            _звёзды.Зажечь(Уровень.ЗвёздЗа(Ходов, Уровень.ЛучшийПуть), Уровень.ЛучшийПуть);
            string? здание = ГоловоломкаВид.ЗданиеУровня(Уровень);
            // The building congratulation is appended only once every room of that building is
            // passed.
            if (Вид.ЗданиеПройдено(здание))
                речьСобытия += " " + _здание!.Поздравление(Вид.ЗвёздЗдания(здание), Вид.ЗвёздМаксЗдания(здание));
        }
        Сообщить(речьСобытия);
        // The board is redrawn before the chips, so both show the state after the move.
        _подвал!.Обновить(false); ОбновитьПодвал();
        return true;
    }

    private void ХодСтрелкой(int dx, int dy)
    {
        // Arrow moves act on the item selected on the board. Without a selection, or with a broken
        // item, only the "стрелки" hint is shown.
        if (_поле.Победа) return;
        string? key = _подвал!.Выбран;
        var p = key is null ? null : _поле.Предмет(key);
        if (p is null || p.Разбит) { Сообщить(_здание!.Сообщение("стрелки")); return; }
        // Compares the item's axis with the key's axis. For example, a horizontal item (Гор true)
        // with the up arrow has dx 0, so false differs from true and "неПоОсиГор" is shown.
        if (p.Гор != (dx != 0)) { Сообщить(_здание!.Сообщение(p.Гор ? "неПоОсиГор" : "неПоОсиВерт")); return; }
        // The nonzero component, -1 or +1, is the direction along the item's own axis.
        Ход(p, dx != 0 ? dx : dy);
    }

    private void Отменить()
    {
        if (!_поле.МожноОтменить) return;
        _поле.Отменить(); _подвал!.Обновить(false);
        while (_началаСчёта.Count > 1 && _поле.Ходов < _началаСчёта[^1]) _началаСчёта.RemoveAt(_началаСчёта.Count - 1);
        Сообщить(Тема.Сообщение("отменён")); ОбновитьПодвал();
    }

    private void Заново()
    {
        // Pushes the count after the reset as the new attempt start, so the counter reads 0 while
        // undo history stays available.
        _поле.Заново(); _подвал!.Обновить(false); _началаСчёта.Add(_поле.Ходов);
        Сообщить(Тема.Сообщение("заново")); ОбновитьПодвал();
    }

    private void Подсказать()
    {
        var подсказки = Уровень.Подсказки;
        if (подсказки.Count == 0) return;
        // Cycles through the hints: with 3 hints, presses show 1, 2, 3, then 1 again.
        int n = _номерПодсказки % подсказки.Count;
        _подсказка.Text = $"Подсказка {n + 1} из {подсказки.Count}: {подсказки[n]}";
        _номерПодсказки++;
    }

    private void Сообщить(string текст) => _сообщение.Text = текст;

    private void ОбновитьПодвал()
    {
        void Подпись(string т)
        {
            _чипы.Children.Add(new TextBlock { Text = т, FontSize = 12, Foreground = Палитра.Кисть("muted"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
        }
        void Чип(string т)
        {
            var чип = new Border { Background = Палитра.Кисть("chip"), CornerRadius = new CornerRadius(999), Padding = new Thickness(10, 2), Margin = new Thickness(0, 0, 10, 4) };
            чип.Child = new TextBlock { Text = т, FontSize = 13, Foreground = Палитра.Кисть("text2") };
            _чипы.Children.Add(чип);
        }
        // Clearing first prevents chips from piling up, since every refresh adds them anew.
        _чипы.Children.Clear();
        Подпись("Ходов:"); Чип(Ходов.ToString());
        var комната = Уровень.Хранилище!;
        var механики = new List<string>();
        // Mechanics come from the room definition, not from the current state, so this part is the
        // same on every refresh.
        if (комната.Предметы.Any(p => p.Катится)) механики.Add("разгон");
        if (комната.Предметы.Any(p => p.Сцепка is not null)) механики.Add("верёвка");
        if (комната.Стекло is { Count: > 0 } || комната.Предметы.Any(p => p.Хрупкий)) механики.Add("вес и хрупкость");
        if (комната.Предметы.Any(p => p.Резонанс is not null)) механики.Add("звон");
        if (механики.Count > 0) { Подпись("В комнате:"); foreach (var м in механики) Чип(м); }
        _отменить.IsEnabled = _поле.МожноОтменить;
        _победа.IsVisible = _поле.Победа;
        // The cat switches to the glad pose only while the field reports victory. InvalidateVisual
        // makes it redraw with the new pose.
        _котСообщения.Поза = _поле.Победа ? "рад" : "сидит";
        _котСообщения.InvalidateVisual();
    }

    public override bool Клавиша(KeyEventArgs e)
    {
        // Shortcuts with Alt or Ctrl are left unhandled and return false for other handlers.
        if (e.KeyModifiers.HasFlag(KeyModifiers.Alt) || e.KeyModifiers.HasFlag(KeyModifiers.Control)) return false;
        // PhysicalKey matches key positions, so WASD and Z/R sit in the same places on any
        // keyboard layout.
        switch (e.PhysicalKey)
        {
            case var k when k == PhysicalKey.ArrowUp || k == PhysicalKey.W: ХодСтрелкой(0, -1); return true;
            case var k when k == PhysicalKey.ArrowDown || k == PhysicalKey.S: ХодСтрелкой(0, +1); return true;
            case var k when k == PhysicalKey.ArrowLeft || k == PhysicalKey.A: ХодСтрелкой(-1, 0); return true;
            case var k when k == PhysicalKey.ArrowRight || k == PhysicalKey.D: ХодСтрелкой(+1, 0); return true;
            case var k when k == PhysicalKey.Z || k == PhysicalKey.Backspace: Отменить(); return true;
            case var k when k == PhysicalKey.R: Заново(); return true;
            case var k when k == PhysicalKey.Escape: Вид.ОткрытьПлан(); return true;
            case var k when k == PhysicalKey.Enter || k == PhysicalKey.NumPadEnter:
                // Enter is consumed only after victory. It then opens the next room if there is
                // one, and otherwise the plan.
                if (!_поле.Победа) return false;
                if (Следующая is int след) Вид.ОткрытьКомнату(след); else Вид.ОткрытьПлан();
                return true;
        }
        return false;
    }
}
