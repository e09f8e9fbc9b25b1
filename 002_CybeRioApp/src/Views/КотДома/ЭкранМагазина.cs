/*
 * Builds the shared puzzle screen for the shop levels: a sheet with a header, the field and order
 * controls passed in by a subclass, a footer of chips, a message line with a cat icon, move
 * buttons, a win panel and a hint bar. Subclasses wrap the puzzle engine through the abstract
 * members: engine move count, win and undo state, undo, restart, redraw and extra chips. The base
 * class adds its own move counting on top of the engine's count so that a restart starts the score
 * again. The constructor only stores level data; the private controls exist only after a subclass
 * calls Собрать. Undo and restart both run in the same order: engine step, score bookkeeping,
 * message, Перерисовать, then ОбновитьПодвал.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Головоломка;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views.КотДома;

/// <summary>Общий вид экрана головоломки: лист с заголовком, полем, «заказом», подвалом чипов и кнопками —
/// для обоих магазинов.</summary>
public abstract class ЭкранМагазина : Экран
{
    public readonly Уровень Уровень;
    public readonly int Индекс;
    protected readonly ЗданиеИгры Здание;
    protected readonly Магазин Магазин;

    private WrapPanel _чипы;
    private TextBlock _сообщение;
    private TextBlock _подсказка;
    private Button _отменить;
    private КотЗначок _котСообщения;
    private StackPanel _победа;
    private StackPanel _подПолем;
    private ЗвёздыПобеды _звёзды;
    private Border _лист;

    private int _номерПодсказки;

    protected abstract int ХодовДвижка { get; }
    protected abstract bool Победа { get; }
    protected abstract bool МожноОтменить { get; }
    /// <summary>Отменяет последний ход в движке.</summary>
    protected abstract bool ОтменитьХод();
    protected abstract void ЗановоВДвижке();
    /// <summary>Перерисовывает поле и заказ — общий вызов в конце Отменить/Заново после движка и счёта.</summary>
    protected abstract void Перерисовать();
    protected abstract IEnumerable<(string Подпись, string Значение)> Чипы();

    /// <summary>
    /// Moves shown to the player are the engine count minus the count recorded at the latest
    /// restart, floored at zero; for example, an engine count of 7 after a restart at 5 gives 2.
    /// </summary>
    protected int Ходов => Math.Max(0, ХодовДвижка - НачалаСчёта[^1]);
    /// <summary>
    /// Holds the engine move count at each restart, starting with 0. Отменить never removes the
    /// bottom entry, so [^1] always has an element.
    /// </summary>
    protected readonly List<int> НачалаСчёта = new() { 0 };

    protected ЭкранМагазина(ГоловоломкаВид вид, int индекс) : base(вид)
    {
        Индекс = индекс;
        Уровень = вид.Уровни[индекс];
        Магазин = вид.Магазин;
        Здание = вид.Магазин.Здание;

        // Registers the level id with the view as soon as the screen is created, before any layout
        // is built.
        вид.Познакомиться(Уровень.Id);
    }

    protected string Кольцо()
    {
        // The floor name is found by the level's floor number; an unknown floor yields an empty
        // string rather than null, so the header text below never sees null.
        var этаж = Вид.ЭтажиЗдания().FirstOrDefault(э => э.Номер == Уровень.Этаж)?.Название ?? "";
        return $"{Здание.Название.ToUpperInvariant()} • {этаж.ToUpperInvariant()} • {Уровень.Комната.ToUpperInvariant()} •";
    }

    protected void Собрать(Control поле, Control заказ, string клавиши, double ширинаПодПолем)
    {
        var (заголовок, пометка) = Голова($"{Уровень.Комната} · {Уровень.Название}", Уровень.Пометка);

        var содержимое = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        содержимое.Children.Add(Значок("M15 5l-7 7 7 7", 16));
        содержимое.Children.Add(new TextBlock { Text = Вид.ПланЗдания, FontSize = 14 });
        var кПлану = Кнопка(null, Вид.ОткрытьПлан, содержимое);
        кПлану.Padding = new Thickness(10, 4);
        кПлану.Margin = new Thickness(0, 0, 14, 4);
        кПлану.VerticalAlignment = VerticalAlignment.Bottom;
        // The repaint callback finds the caption by position: it is child 1 of the content
        // StackPanel, the one added after the icon.
        Красить(кПлану, (b, п) =>
        {
            if (b.Content is StackPanel s && s.Children[1] is TextBlock t)
                t.Foreground = п.Кисть("text");
        });
        var шапка = new DockPanel { Margin = new Thickness(0, 0, 0, 12), MinHeight = 34 };
        // A DockPanel gives its last child the remaining space, so заголовок is added last and
        // fills the gap between the plan button docked left and the mark docked right.
        DockPanel.SetDock(кПлану, Dock.Left);
        DockPanel.SetDock(пометка, Dock.Right);
        шапка.Children.Add(кПлану);
        шапка.Children.Add(пометка);
        шапка.Children.Add(заголовок);

        var комплект = new WrapPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
        поле.Margin = new Thickness(0, 0, 18, 12);
        заказ.Margin = new Thickness(0, 0, 0, 12);
        комплект.Children.Add(поле);
        комплект.Children.Add(заказ);

        // Stays empty here; ОбновитьПодвал fills it.
        _чипы = new WrapPanel { Orientation = Orientation.Horizontal, MinHeight = 28 };

        _котСообщения = new КотЗначок(Тема, () => Палитра, 24)
        {
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 1, 8, 0)
        };
        _сообщение = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 15, VerticalAlignment = VerticalAlignment.Top };
        Красить(_сообщение, (t, п) => t.Foreground = п.Кисть("text"));
        var line = new DockPanel { Margin = new Thickness(0, 8, 0, 0), MinHeight = 26 };
        DockPanel.SetDock(_котСообщения, Dock.Left);
        line.Children.Add(_котСообщения);
        line.Children.Add(_сообщение);

        _отменить = Кнопка("Отменить ход", Отменить, null);
        var заново = Кнопка("Заново", Заново, null);
        var подсказка = Кнопка("Подсказка", Подсказать, null);
        var кнопкиХода = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
        foreach (var кнопка in new Control[] { _отменить, заново, подсказка })
        {
            кнопка.Margin = new Thickness(0, 0, 8, 0);
            кнопкиХода.Children.Add(кнопка);
        }

        // Hidden until ОбновитьПодвал finds Победа true.
        _победа = new StackPanel { Spacing = 6, Margin = new Thickness(0, 12, 0, 0), IsVisible = false };

        _подсказка = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 14,
            MinHeight = 21,
            VerticalAlignment = VerticalAlignment.Top
        };
        Красить(_подсказка, (подсказка, п) => подсказка.Foreground = п.Кисть("text2"));
        var buttons = new TextBlock { Text = клавиши, FontSize = 12, VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(12, 2, 0, 0) };
        Красить(buttons, (b, п) => b.Foreground = п.Кисть("muted"));
        var hintBar = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
        DockPanel.SetDock(buttons, Dock.Right);
        hintBar.Children.Add(buttons);
        hintBar.Children.Add(_подсказка);

        _звёзды = new ЗвёздыПобеды(() => Палитра, () => Вид.Анимация);
        Красить(_звёзды, (з, п) => з.Красить(п));

        // When the floor has a next room, the win panel shows the stars and then a row with a
        // primary "next room" button and the plan button; otherwise the row holds only the plan
        // button.
        if (Следующая is { } след)
        {
            var next = Главная("Следующая комната", () => Вид.ОткрытьКомнату(след));
            _победа.Children.Add(_звёзды);
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            row.Children.Add(next);
            row.Children.Add(Кнопка(Вид.КПлануЗдания, Вид.ОткрытьПлан, null));
            _победа.Children.Add(row);
        }
        else
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            row.Children.Add(Кнопка(Вид.КПлануЗдания, Вид.ОткрытьПлан, null));
            _победа.Children.Add(_звёзды);
            _победа.Children.Add(row);
        }

        // The width comes from the subclass so the footer lines up under the field;
        // ПерестроитьШирину updates it later.
        _подПолем = new StackPanel
        {
            Width = ширинаПодПолем,
            Margin = new Thickness(0, 4, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        _подПолем.Children.Add(_чипы);
        _подПолем.Children.Add(line);
        _подПолем.Children.Add(кнопкиХода);
        _подПолем.Children.Add(_победа);
        _подПолем.Children.Add(hintBar);

        var стопка = new StackPanel();
        стопка.Children.Add(шапка);
        стопка.Children.Add(комплект);
        стопка.Children.Add(_подПолем);
        _лист = Лист(стопка, Вид.ШиринаЛиста);
        Children.Add(_лист);

        // The level's starting text goes into the message line only after _сообщение exists, which
        // is why this call comes last.
        Сообщить(Уровень.Старт);
    }

    /// <summary>Перерисовка под новую ширину экрана.</summary>
    protected void ПерестроитьШирину(double ширинаПодПолем)
    {
        // Re-reads the sheet width from the view; only the two widths change, and the rest of the
        // layout is kept.
        _лист.Width = Вид.ШиринаЛиста;
        _подПолем.Width = ширинаПодПолем;
    }

    /// <summary>Следующая комната этого этажа по порядку, иначе null.</summary>
    protected int? Следующая
    {
        get
        {
            // Rooms on the floor are a list of level indexes. The result is the entry after this
            // screen's index. For example, with [3, 5, 8], index 5 gives 8, while index 8 or an
            // index not in the list gives null.
            var комнаты = Вид.КомнатыЭтажа(Уровень.Этаж, ГоловоломкаВид.ЗданиеУровня(Уровень));
            int i = комнаты.IndexOf(Индекс);
            return i >= 0 && i + 1 < комнаты.Count ? комнаты[i + 1] : null;
        }
    }

    /// <summary>Победное сообщение: отметка пройденного, итог ходов и, если здание пройдено, поздравление.</summary>
    protected string Победить(string сообщение)
    {
        // The record and the stars both use Ходов, so they count only the moves made since the
        // latest restart.
        Вид.Отметить(Уровень.Id);
        string исход = ЭкранКомнаты.ИтогХодов(Ходов, Вид.ЗаписатьРекорд(Уровень.Id, Ходов), Уровень.ЛучшийПуть);
        _звёзды.Зажечь(Уровень.ЗвёздЗа(Ходов, Уровень.ЛучшийПуть), Уровень.ЛучшийПуть);
        string ключ = ГоловоломкаВид.ЗданиеУровня(Уровень);
        // A congratulation with the building's star totals is appended only once the building
        // counts as passed.
        if (Вид.ЗданиеПройдено(ключ))
            исход += " " + Здание.Поздравление(Вид.ЗвёздЗдания(ключ), Вид.ЗвёздМаксЗдания(ключ));
        return $"{сообщение} {исход}";
    }

    protected void Отменить()
    {
        // When undo is not possible, nothing changes and no message is shown.
        if (!МожноОтменить) return;
        ОтменитьХод();
        while (НачалаСчёта.Count > 1 && ХодовДвижка < НачалаСчёта[^1]) НачалаСчёта.RemoveAt(НачалаСчёта.Count - 1);
        Сообщить(Тема.Сообщение("отменён"));
        Перерисовать();
        ОбновитьПодвал();
    }

    protected void Заново()
    {
        ЗановоВДвижке();
        // The engine count is recorded after the engine's restart, so Ходов reads zero from this
        // point on.
        НачалаСчёта.Add(ХодовДвижка);
        Сообщить(Тема.Сообщение("заново"));
        Перерисовать();
        ОбновитьПодвал();
    }

    private void Подсказать()
    {
        var подсказки = Уровень.Подсказки;
        if (подсказки.Count == 0) return;
        // Hints cycle: the counter only grows and the modulo wraps it. With 3 hints, the fourth
        // press shows "Подсказка 1 из 3" again. An empty list does nothing.
        int i = _номерПодсказки % подсказки.Count;
        _подсказка.Text = $"Подсказка {i + 1} из {подсказки.Count}: {подсказки[i]}";
        _номерПодсказки++;
    }

    protected void Сообщить(string текст) => _сообщение.Text = текст;

    protected void ОбновитьПодвал()
    {
        void Подпись(string т) => _чипы.Children.Add(new TextBlock { Text = т, FontSize = 12,
            Foreground = Палитра.Кисть("muted"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
        void Чип(string т) => _чипы.Children.Add(new Border
        {
            Background = Палитра.Кисть("chip"),
            CornerRadius = new CornerRadius(999),
            Padding = new Thickness(10, 2),
            Margin = new Thickness(0, 0, 10, 4),
            Child = new TextBlock { Text = т, FontSize = 13, Foreground = Палитра.Кисть("text2") }
        });
        // The chips are rebuilt from scratch with brushes taken from the current palette, which is
        // why ЗадатьПалитру calls this method to recolour them.
        _чипы.Children.Clear();
        Подпись("Ходов:");
        Чип(Ходов.ToString());
        // After the fixed move chip, each label and value pair supplied by the subclass is added
        // in order.
        foreach (var (Подпись_, Значение) in Чипы())
        {
            Подпись(Подпись_);
            Чип(Значение);
        }

        _отменить.IsEnabled = МожноОтменить;
        _победа.IsVisible = Победа;
        // The cat's pose follows the win state; InvalidateVisual makes the icon draw the new pose.
        _котСообщения.Поза = Победа ? "рад" : "сидит";
        _котСообщения.InvalidateVisual();
    }

    public override void ЗадатьПалитру(Палитра п)
    {
        base.ЗадатьПалитру(п);
        ОбновитьПодвал();
    }

    /// <summary>Стрелка в подклассе: true — клавиша обработана, false — нет.</summary>
    protected virtual bool Стрелка(int dx, int dy) => false;

    public override bool Клавиша(KeyEventArgs e)
    {
        // Key combinations with Ctrl or Alt are left unhandled so that other handlers can see
        // them.
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Alt))
            return false;
        // Matching on PhysicalKey means WASD, Z and R work by key position whatever the keyboard
        // layout.
        switch (e.PhysicalKey)
        {
            // Arrow handling is delegated to the subclass; its return value decides whether the
            // key counts as handled.
            case PhysicalKey.ArrowUp or PhysicalKey.W: return Стрелка(0, -1);
            case PhysicalKey.ArrowDown or PhysicalKey.S: return Стрелка(0, 1);
            case PhysicalKey.ArrowLeft or PhysicalKey.A: return Стрелка(-1, 0);
            case PhysicalKey.ArrowRight or PhysicalKey.D: return Стрелка(1, 0);
            // Undo and restart report the key as handled even when Отменить returns early.
            case PhysicalKey.Z or PhysicalKey.Backspace: Отменить(); return true;
            case PhysicalKey.R: Заново(); return true;
            case PhysicalKey.Escape: Вид.ОткрытьПлан(); return true;
            // Enter acts only after a win: it opens the next room if there is one, otherwise the
            // building plan.
            case PhysicalKey.Enter or PhysicalKey.NumPadEnter:
                if (!Победа) return false;
                if (Следующая is { } след) Вид.ОткрытьКомнату(след);
                else Вид.ОткрытьПлан();
                return true;
        }
        return false;
    }
}
