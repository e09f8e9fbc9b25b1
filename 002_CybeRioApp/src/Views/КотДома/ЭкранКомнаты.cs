/*
 * Builds and runs the screen for one puzzle room. The constructor assembles a header with a
 * back-to-plan button, the board control, and a footer. The footer holds rule chips, a message
 * line with a cat icon, a d-pad with action buttons, a hidden victory block and a hint line. Board
 * swipes, buttons and keys all route moves through Ход. Ход asks the field for the step result,
 * redraws the board, shows the field's message and, on victory, records the level, the best score
 * and the stars. After each action, ОбновитьПодвал rebuilds the chips and syncs the undo button,
 * victory block and cat pose with the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>
/// Экран одной комнаты: сверху — название и ссылка на план, в центре — поле со скруглёнными
/// листами (<see cref="ПолеКонтрол"/>), под ними — какие правила действуют и что сейчас
/// случилось, внизу — ходы, отмена, подсказка и навигация к следующей комнате.
/// </summary>
public sealed partial class ЭкранКомнаты : Экран
{
    public readonly CybeRio.Головоломка.Уровень Уровень;
    /// <summary>
    /// Position of this room in the view's Уровни list; Следующая compares it with the neighbour at
    /// Индекс + 1.
    /// </summary>
    public readonly int Индекс;
    private readonly CybeRio.Головоломка.Поле _поле;
    private readonly ПолеКонтрол _полеКонтрол;
    private readonly WrapPanel _чипы;
    private readonly TextBlock _сообщение;
    private readonly TextBlock _подсказка;
    private readonly Button _отменить;
    private readonly КотЗначок _котСообщения;
    private readonly StackPanel _победа;
    private readonly StackPanel _подПолем;
    private readonly ЗвёздыПобеды _звёзды;
    private readonly Border _лист;
    /// <summary>
    /// Kept between moves because _поле.Сообщение receives it by ref and may change it on any step.
    /// </summary>
    private bool _словаТонули;
    /// <summary>
    /// Grows by one per hint request and is never reset; Подсказать takes it modulo the hint count.
    /// </summary>
    private int _номерПодсказки;
    /// <summary>
    /// Stack of _поле.Ходов values at which each attempt began. It starts with 0, so [^1] always
    /// exists, and Отменить never pops the last element.
    /// </summary>
    private readonly List<int> _началаСчёта = new() { 0 };
    /// <summary>
    /// Moves in the current attempt. For example, a field count of 12 with a last start of 9 gives
    /// 3; Math.Max keeps the result from going negative.
    /// </summary>
    private int Ходов => Math.Max(0, _поле.Ходов - _началаСчёта[^1]);
    /// <summary>Доска.</summary>
    public ПолеКонтрол ПолеКонтрол => _полеКонтрол;

    /// <summary>Показывает комнату: заголовок, план, подсказки; чипы правил — прямо в партии.</summary>
    public ЭкранКомнаты(ГоловоломкаВид вид, int индекс) : base(вид)
    {
        Индекс = индекс;
        Уровень = вид.Уровни[индекс];
        вид.Познакомиться(Уровень.Id);
        _поле = new CybeRio.Головоломка.Поле(Тема, Уровень);
        _полеКонтрол = new ПолеКонтрол(_поле, Палитра, вид.Клетка);
        _полеКонтрол.ЗадатьАнимацию(вид.Анимация);
        // Swipes use the same Ход as the arrow keys and the d-pad, so every move path behaves
        // identically.
        _полеКонтрол.Свайп += Ход;

        var (голова, шапка) = Голова($"{Уровень.Комната} · {Уровень.Название}", Уровень.Пометка);
        var назад = Кнопка(null, вид.ОткрытьПлан, new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 6,
            Children = { Значок("M15 5l-7 7 7 7", 16), new TextBlock { Text = "План квартиры", FontSize = 14 } }
        });
        назад.Padding = new(10, 4);
        назад.Margin = new(0, 0, 14, 4);
        назад.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Bottom;
        // The callback finds the label as the second child of the button's StackPanel, so changing
        // the content layout above means changing this pattern too.
        Красить(назад, (b, п) =>
        {
            if (b.Content is StackPanel p && p.Children[1] is TextBlock t) t.Foreground = п.Кисть("text");
        });
        var шапка2 = new DockPanel { Margin = new(0, 0, 0, 12), MinHeight = 34 };
        DockPanel.SetDock(назад, Dock.Left);
        DockPanel.SetDock(шапка, Dock.Right);
        шапка2.Children.Add(назад);
        шапка2.Children.Add(шапка);
        // голова is added last, so with the DockPanel default of filling with the last child, it
        // takes the space between the left-docked back button and the right-docked шапка.
        шапка2.Children.Add(голова);
        _чипы = new WrapPanel { Orientation = Orientation.Horizontal, MinHeight = 28 };
        _котСообщения = new КотЗначок(Тема, () => Палитра, 24)
        { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top, Margin = new(0, 1, 8, 0) };
        _сообщение = new TextBlock
        { TextWrapping = TextWrapping.Wrap, FontSize = 15, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top };
        Красить(_сообщение, (t, п) => t.Foreground = п.Кисть("text"));
        var сообщение = new DockPanel { Margin = new(0, 8, 0, 0), MinHeight = 26 };
        DockPanel.SetDock(_котСообщения, Dock.Left);
        сообщение.Children.Add(_котСообщения);
        сообщение.Children.Add(_сообщение);

        // крестовина повторяет стрелки клавиатуры; пробел — «на месте. Техника едет»
        var крестовина = new Grid { ColumnDefinitions = new("36,36,36"), RowDefinitions = new("32,32") };
        // Each arrow becomes a button in the 3×2 grid that calls Ход with its offset. Negative dy
        // means up, which is why "Вверх" sits alone in row 0, column 1.
        void Стрелка(string путь, int кол, int ряд, int dx, int dy, string подпись)
        {
            var b = Кнопка(null, () => Ход(dx, dy), Значок(путь, 18));
            b.Padding = new(0);
            b.Margin = new(2);
            b.MinHeight = 0;
            b.HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            ToolTip.SetTip(b, подпись);
            Grid.SetColumn(b, кол);
            Grid.SetRow(b, ряд);
            крестовина.Children.Add(b);
        }
        Стрелка("M12 19V5M6 11l6-6 6 6", 1, 0, 0, -1, "Вверх");
        Стрелка("M19 12H5M11 6l-6 6 6 6", 0, 1, -1, 0, "Влево");
        Стрелка("M12 5v14M6 13l6 6 6-6", 1, 1, 0, 1, "Вниз");
        Стрелка("M5 12h14M13 6l6 6-6 6", 2, 1, 1, 0, "Вправо");

        _отменить = Кнопка("Отменить ход", Отменить);
        var заново = Кнопка("Заново", Заново);
        var подсказка = Кнопка("Подсказка", Подсказать);
        // Same as the space key: Ход(0, 0) passes a turn without moving.
        var ждать = Кнопка("Ждать", () => Ход(0, 0));
        ToolTip.SetTip(ждать, "Пропустить ход: кот стоит, техника едет");
        var ряд2 = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new(0, 12, 0, 0) };
        foreach (var b in new Control[] { крестовина, _отменить, заново, подсказка, ждать })
        {
            // Keeps each control's own margins and only forces an 8-pixel gap on the right.
            b.Margin = new(b.Margin.Left, b.Margin.Top, 8, b.Margin.Bottom);
            ряд2.Children.Add(b);
        }

        // Stays hidden until ОбновитьПодвал sees _поле.Победа.
        _победа = new StackPanel { Spacing = 6, Margin = new(0, 12, 0, 0), IsVisible = false };
        _звёзды = new ЗвёздыПобеды(() => Палитра, () => Вид.Анимация);
        Красить(_звёзды, (з, п) => з.Красить(п));
        var победа2 = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // Следующая is read once here, so the next-room button either exists for this screen's
        // whole life or never appears.
        if (Следующая is { } след)
            победа2.Children.Add(Главная("Следующая комната", () => вид.ОткрытьКомнату(след)));
        победа2.Children.Add(Кнопка("К плану квартиры", вид.ОткрытьПлан));
        _победа.Children.Add(_звёзды);
        _победа.Children.Add(победа2);

        _подсказка = new TextBlock
        { FontSize = 14, TextWrapping = TextWrapping.Wrap, MinHeight = 21,
          VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top };
        Красить(_подсказка, (t, п) => t.Foreground = п.Кисть("text2"));
        var горячие = new TextBlock
        { Text = "Стрелки · пробел · Z · R · Esc", FontSize = 12,
          VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
          Margin = new(12, 2, 0, 0) };
        Красить(горячие, (t, п) => t.Foreground = п.Кисть("muted"));
        var низ = new DockPanel { Margin = new(0, 8, 0, 0) };
        DockPanel.SetDock(горячие, Dock.Right);
        низ.Children.Add(горячие);
        низ.Children.Add(_подсказка);

        // The width comes from ШиринаПодвала so the footer lines up with the board; ЗадатьКлетку
        // recomputes it.
        _подПолем = new StackPanel
        {
            Width = ШиринаПодвала(вид),
            Margin = new(0, 12, 0, 0), HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
        };
        foreach (var c in new Control[] { _чипы, сообщение, ряд2, _победа, низ })
            _подПолем.Children.Add(c);

        var стопка = new StackPanel();
        стопка.Children.Add(шапка2);
        стопка.Children.Add(_полеКонтрол);
        стопка.Children.Add(_подПолем);
        _полеКонтрол.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
        _лист = Лист(стопка, вид.ШиринаЛиста);
        Children.Add(_лист);

        // Starts with the level's opening text; ОбновитьПодвал then fills the chips and states for
        // move zero.
        Сообщить(Уровень.Старт);
        ОбновитьПодвал();
    }

    /// <summary>Ширина подвала: не уже поля, а в остальном — по ширине листа без полей, но не шире 616.</summary>
    private double ШиринаПодвала(ГоловоломкаВид вид) =>
        Math.Max(_полеКонтрол.Width, Math.Min(616, вид.ШиринаЛиста - 70));

    /// <summary>Доска и подвал под него вместе.</summary>
    public void ЗадатьКлетку(double клетка)
    {
        _полеКонтрол.ЗадатьКлетку(клетка);
        _лист.Width = Вид.ШиринаЛиста;
        // ШиринаПодвала reads the board width, so it runs after the cell change. With a 500-wide
        // board and an 800 sheet, it gives max(500, min(616, 730)) = 616; with a 600 sheet, it
        // gives 530.
        _подПолем.Width = ШиринаПодвала(Вид);
    }

    /// <summary>К доске и подвалу.</summary>
    public override void ЗадатьПалитру(Палитра п)
    {
        base.ЗадатьПалитру(п);
        _полеКонтрол.ЗадатьПалитру(п);
        // The chips take their brushes from Палитра when they are created, not through Красить, so
        // they have to be rebuilt to recolour.
        ОбновитьПодвал();
    }

    /// <summary>К доске.</summary>
    public void ЗадатьАнимацию(bool вкл) => _полеКонтрол.ЗадатьАнимацию(вкл);

    /// <summary>На доску — по ней ходят.</summary>
    public override void Сфокусировать() =>
        _полеКонтрол.Focus(NavigationMethod.Unspecified);

    /// <summary>Сделать ход: поле считает, контрол анимирует, сообщения и победа — оболочке.</summary>
    private void Ход(int dx, int dy)
    {
        // Once the room is won, moves are ignored until undo or restart clears the victory.
        if (_поле.Победа) return;
        var с = _поле.Ход(dx, dy);
        _полеКонтрол.Обновить(с);
        // A null text leaves the previous message in place (see the check below).
        var текст = _поле.Сообщение(с, ref _словаТонули);
        if (_поле.Победа)
        {
            Вид.Отметить(Уровень.Id);
            // Ходов counts only the current attempt, so both the record and the summary ignore
            // moves made before the last restart.
            текст = (текст is null ? "" : текст + " ") +
                ИтогХодов(Ходов, Вид.ЗаписатьРекорд(Уровень.Id, Ходов), Уровень.ЛучшийПуть);
            _звёзды.Зажечь(Уровень.ЗвёздЗа(Ходов, Уровень.ЛучшийПуть), Уровень.ЛучшийПуть);
            // The whole-house congratulation is appended only on the move that wins a room.
            if (Вид.ВесьДомПройден)
                текст += " " + Тема.Поздравление(Вид.ЗвёздВсего, Вид.ЗвёздМакс);
        }
        if (текст is not null) Сообщить(текст);
        ОбновитьПодвал();
    }

    /// <summary>Следующая комната — той же квартиры; нет — кнопки нет (веду на план).</summary>
    private int? Следующая =>
        Индекс + 1 < Вид.Уровни.Count && Вид.Уровни[Индекс + 1].Этаж == Уровень.Этаж &&
        ГоловоломкаВид.ЗданиеУровня(Вид.Уровни[Индекс + 1]) == ГоловоломкаВид.ЗданиеУровня(Уровень)
            ? Индекс + 1 : null;

    /// <summary>Слово «ход» после числа: 1 ход, 2 хода, 5 ходов.</summary>
    public static string СклонитьХод(int n) =>
        (n % 100) is >= 11 and <= 14 ? "ходов"
        : n % 10 == 1 ? "ход"
        : n % 10 is >= 2 and <= 4 ? "хода"
        : "ходов";

    /// <summary>Итог партии: похвала за лучший путь или отрыв до него. <paramref name="прежний"/> — прошлый рекорд, если побит.</summary>
    public static string ИтогХодов(int ходов, int? прежний, int? лучший)
    {
        // When лучший is null, the first comparison is false and the third branch applies. For
        // example, 14 moves with a best of 12 reads "Лучший путь — 12: можно короче."
        var итог = ходов <= лучший ? $"Ходов: {ходов} — это лучший путь!"
            : лучший is { } ль ? $"Ходов: {ходов}. Лучший путь — {ль}: можно короче."
            : $"Ходов: {ходов}.";
        // The record note appears only when a previous record exists and this count is strictly
        // lower. For example, 10 against 12 adds "(был 12)."
        return прежний is { } р && ходов < р ? итог + $" Новый рекорд (был {р})." : итог;
    }

    /// <summary>Отменить один ход; начала партий, оказавшиеся позади отменённого, забываются.</summary>
    private void Отменить()
    {
        if (!_поле.МожноОтменить) return;
        _поле.Отменить();
        // After the undo, the loop drops attempt starts now ahead of the field count. For example,
        // with [0, 7], undoing from 7 to 6 leaves [0], so the earlier attempt's count resumes.
        _полеКонтрол.Обновить();
        while (_началаСчёта.Count > 1 && _поле.Ходов < _началаСчёта[^1]) _началаСчёта.RemoveAt(_началаСчёта.Count - 1);
        Сообщить(Тема.Сообщение("отменён"));
        ОбновитьПодвал();
    }

    /// <summary>Началась новая партия: счёт ходов идёт с текущего числа.</summary>
    private void Заново()
    {
        _поле.Заново();
        _полеКонтрол.Обновить();
        // This baseline makes Ходов count from the restart; undoing past this point removes it
        // again.
        _началаСчёта.Add(_поле.Ходов);
        Сообщить(Тема.Сообщение("заново"));
        ОбновитьПодвал();
    }

    /// <summary>Показать подсказку и перейти к следующей.</summary>
    private void Подсказать()
    {
        if (Уровень.Подсказки.Count == 0) return;
        // Cycles through the hints. With three hints, the fourth request shows "Подсказка 1 из 3"
        // again.
        var какая = _номерПодсказки % Уровень.Подсказки.Count;
        _подсказка.Text = $"Подсказка {какая + 1} из {Уровень.Подсказки.Count}: {Уровень.Подсказки[какая]}";
        _номерПодсказки++;
    }

    /// <summary>Показать сообщение. Ничего не двигается и не анимируется.</summary>
    private void Сообщить(string текст) => _сообщение.Text = текст;

    /// <summary>Обновить чипы правил, кнопку отмены, блок победы и позу кота.</summary>
    private void ОбновитьПодвал()
    {
        // The chip row is rebuilt from scratch on every call, so it always mirrors _поле.Правила.
        _чипы.Children.Clear();
        var имя = new TextBlock
        { Text = "Действуют:", FontSize = 12, Foreground = Палитра.Кисть("muted"),
          VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Margin = new(0, 0, 8, 0) };
        _чипы.Children.Add(имя);
        // DefaultIfEmpty turns an empty rule list into a single "ничего" chip, so the row never
        // ends at the label alone.
        foreach (var текст in _поле.Правила.Тексты.DefaultIfEmpty("ничего"))
            _чипы.Children.Add(new Border
            {
                Background = Палитра.Кисть("chip"), CornerRadius = new(999),
                Padding = new(10, 2), Margin = new(0, 0, 6, 4),
                Child = new TextBlock { Text = текст, FontSize = 13, Foreground = Палитра.Кисть("text2") }
            });
        _отменить.IsEnabled = _поле.МожноОтменить;
        _победа.IsVisible = _поле.Победа;
        // The pose is set by name, and InvalidateVisual forces the icon to redraw with it.
        _котСообщения.Поза = _поле.Победа ? "рад" : "сидит";
        _котСообщения.InvalidateVisual();
    }

    /// <summary>Клавиши. По физическим клавишам — раскладка не мешает играть.</summary>
    public override bool Клавиша(KeyEventArgs e)
    {
        // Ctrl and Alt combinations are returned as unhandled so other handlers can take them.
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Alt))
            return false;
        // Matching physical keys by position makes W/A/S/D, Z and R work in any keyboard layout.
        switch (e.PhysicalKey)
        {
            case PhysicalKey.W or PhysicalKey.ArrowUp: Ход(0, -1); return true;
            case PhysicalKey.S or PhysicalKey.ArrowDown: Ход(0, 1); return true;
            case PhysicalKey.A or PhysicalKey.ArrowLeft: Ход(-1, 0); return true;
            case PhysicalKey.D or PhysicalKey.ArrowRight: Ход(1, 0); return true;
            case PhysicalKey.Space: Ход(0, 0); return true;
            case PhysicalKey.Z or PhysicalKey.Backspace: Отменить(); return true;
            case PhysicalKey.R: Заново(); return true;
            case PhysicalKey.Escape: Вид.ОткрытьПлан(); return true;
            case PhysicalKey.Enter or PhysicalKey.NumPadEnter:
                // Enter only acts after a win: it goes to the next room in the same flat, or to
                // the plan when there is none.
                if (!_поле.Победа) return false;
                { if (Следующая is { } с) Вид.ОткрытьКомнату(с); else Вид.ОткрытьПлан(); }
                return true;
            default: return false;
        }
    }
}
