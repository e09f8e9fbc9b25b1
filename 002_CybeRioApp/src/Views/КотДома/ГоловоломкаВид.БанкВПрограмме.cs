/*
 * Runs the puzzle inside a dialog. It keeps the player's progress: passed rooms, best move counts,
 * rooms already shown and whether the lock is open. Each change is written through
 * `Настройки.КотДома`, and the unlocking rules for floors, rooms and the city are derived from it.
 * Navigation methods put one `Экран` at a time into `_экран` and post focus to it. Theme and
 * animation changes are repainted and stored together by `Запомнить`. `ПодогнатьКлетку` recomputes
 * the cell size from the window whenever a room opens or the dialog opens. The static `Показать`
 * builds the dialog, keeps it within the window and recolours it on each theme change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

//| Вид головоломки: показывается в диалоге поверх страницы «Настройки».
//  Экраны сменяются в одном окне: замок с дверью → город → план
//  этажей → комната. Комнаты бывают обычные, хранилище, склейка и
//  лесенка.
//
//  Кнопки темы и анимации — в шапке вида. Выбор темы и анимации
//  запоминается в настройках.
public sealed partial class ГоловоломкаВид : UserControl
{
    // Банк и магазин подключены.
    public static readonly bool БанкВПрограмме = true;
    public static readonly bool МагазинВПрограмме = true;

    public readonly Тема Тема;
    /// <summary>
    /// Indices into this list are the room numbers used everywhere: `КомнатыЗдания`, `КомнатыЭтажа`
    /// and `ОткрытьКомнату` all work with positions in it.
    /// </summary>
    public readonly List<Уровень> Уровни;
    public readonly Банк Банк;
    public readonly Магазин Магазин;
    public readonly Город Город;

    // Верхнее окно: по его размеру выбирается клетка.
    private readonly TopLevel _верх;
    /// <summary>
    /// Building key used by `ЗданиеИгры` and `КомнатыЭтажа` when no building is passed;
    /// `ОткрытьКомнату` sets it to the opened room's building.
    /// </summary>
    public string ТекущееЗдание { get; set; }
    public Палитра Палитра { get; private set; }
    public bool Анимация { get; private set; }
    /// <summary>
    /// Cell size chosen by `ПодогнатьКлетку`, always a whole number between 30 and 68 once set
    /// there.
    /// </summary>
    public double Клетка { get; private set; }
    public double ШиринаЛиста { get; private set; }
    /// <summary>
    /// `ОткрытьПлан` resets this to 1 when the remembered floor is locked or has no rooms in the
    /// current building.
    /// </summary>
    public int ТекущийЭтаж { get; set; }

    public double? КотВКоридоре { get; set; }

    /// <summary>
    /// Set by the static `Показать` to hide the hosting dialog.
    /// </summary>
    public Action? Закрыть { get; set; }

    // Запас по высоте над полем: шапка, подписи и рамка диалога. Он же —
    // нижняя граница для наибольшей высоты диалога.
    private const double ЗапасВысоты = 480;

    // Запас по ширине вокруг поля.
    private const double ЗапасШирины = 244;

    // Добавка к высоте страницы без поля, когда запас считается по самой
    // комнате.
    private const double РамкаДиалога = 104;

    /// <summary>
    /// Raised at the end of `Перекрасить` with true for night; the dialog uses it to refresh its
    /// own brushes.
    /// </summary>
    public event Action<bool>? ТемаИзменилась;	

    //--------------------------------------------------------- Состояние
    private readonly Border _страница;
    private readonly ThemeVariantScope _тема;
    private readonly ContentControl _экран;
    private readonly КотЗначок _котШапки;
    private readonly TextBlock _название;
    /// <summary>
    /// Best move count per level Id; `ЗаписатьРекорд` only ever lowers a stored value.
    /// </summary>
    private readonly Dictionary<string, int> _рекорды;
    private readonly HashSet<string> _пройдено;
    private readonly HashSet<string> _знакомые;
    /// <summary>
    /// Id from the latest `Отметить`; handed once to the next plan screen and then cleared.
    /// </summary>
    private string? _толькоЧтоПройдена;
    private bool _замокОткрыт;

    // Выбор пользователя: null — как в программе («Вид оформления»),
    // иначе «день» или «ночь».
    private string? _выборТемы;

    /// <summary>
    /// Null whenever the content is not an `Экран`, so every caller uses `?.` or a type pattern.
    /// </summary>
    private Экран? Текущий => _экран.Content as Экран;

    public bool Пройдена(string id) => _пройдено.Contains(id);

    public bool ЧтоТоПройдено => _пройдено.Count > 0;

    //--------------------------------------------------------- Здания
    //
    // Уровень без здания относится к дому.

    public static string ЗданиеУровня(Уровень lv) => lv.Здание ?? "дом";

    /// <summary>
    /// Returns indices in list order, so rooms keep the order in which `Уровни` lists them.
    /// </summary>
    public List<int> КомнатыЗдания(string здание) =>
        Уровни.Select((l, i) => (l, i))
              .Where(p => ЗданиеУровня(p.l) == здание)
              .Select(p => p.i).ToList();

    public bool ЗданиеПройдено(string здание)
    {
        var ks = КомнатыЗдания(здание);
        // A building with no rooms counts as not passed, rather than vacuously passed by `All`.
        return ks.Count > 0 && ks.All(i => Пройдена(Уровни[i].Id));
    }

    public bool ВесьДомПройден => ЗданиеПройдено("дом");

    public int ЗвёздЗдания(string здание) =>
        КомнатыЗдания(здание).Sum(i => Звёзды(Уровни[i]));

    /// <summary>
    /// Each room is worth at most three stars.
    /// </summary>
    public int ЗвёздМаксЗдания(string здание) =>
        КомнатыЗдания(здание).Count * 3;

    public int ЗвёздВсего => ЗвёздЗдания("дом");
    public int ЗвёздМакс => ЗвёздМаксЗдания("дом");

    //--------------------------------------------------------- Особое
    public ЗданиеИгры? ЗданиеИгры(string? здание = null)
    {
        var з = здание ?? ТекущееЗдание;
        // Only the bank and the shop have their own building data; any other key, including the
        // house, gets null and falls back to the theme's floors and the house captions below.
        return з switch
        {
            "банк" => Банк.Здание,
            "магазин" => Магазин.Здание,
            _ => null,
        };
    }

    public List<Этаж> ЭтажиЗдания(string? здание = null) =>
        ЗданиеИгры(здание)?.Этажи ?? Тема.Этажи;

    public string НазваниеЗдания => ЗданиеИгры()?.Название ?? "Дом";
    public string ПланЗдания => ЗданиеИгры()?.План ?? "План квартиры";
    public string КПлануЗдания => ЗданиеИгры()?.КПлану ?? "К плану квартиры";

    public List<int> КомнатыЭтажа(int этаж, string? здание = null)
    {
        var з = здание ?? ТекущееЗдание;
        return Уровни.Select((l, i) => (l, i))
                     .Where(p => ЗданиеУровня(p.l) == з && p.l.Этаж == этаж)
                     .Select(p => p.i).ToList();
    }

    // Первый этаж открыт всегда, следующий — когда пройдены все комнаты
    // предыдущего.
    public bool ЭтажОткрыт(int этаж, string? здание = null)
    {
        if (этаж == 1) return true;
        // Example: floor 3 opens only if floor 2 of the same building has rooms and all are
        // passed; an empty floor 2 keeps floor 3 locked.
        var к = КомнатыЭтажа(этаж - 1, здание);
        return к.Count > 0 && к.All(i => Пройдена(Уровни[i].Id));
    }

    //--------------------------------------------------------- Открытие
    //
    // Комната доступна на открытом этаже, если она не дальше двух комнат
    // за последней пройденной.

    public bool Доступна(int индекс)
    {
        var здание = ЗданиеУровня(Уровни[индекс]);
        if (!ЭтажОткрыт(Уровни[индекс].Этаж, здание)) return false;
        // Positions on the floor, not list indices, decide access, so gaps between passed rooms
        // are allowed.
        var комнаты = КомнатыЭтажа(Уровни[индекс].Этаж, здание);
        var последняя = -1;
        // Finds the position of the last passed room on the floor, or -1 if none.
        for (var k = 0; k < комнаты.Count; k++)
            if (Пройдена(Уровни[комнаты[k]].Id)) последняя = k;
        // Example: floor rooms at list indices [4, 5, 6, 7, 8] with 4 and 5 passed gives последняя
        // = 1, so positions 0 to 3 (rooms 4 to 7) are open and room 8 is not; with nothing passed
        // only the first two are open.
        return комнаты.IndexOf(индекс) <= последняя + 2;
    }

    //--------------------------------------------------------- Рекорды
    public int? Рекорд(string id) =>
        _рекорды.TryGetValue(id, out var v) ? v : null;

    public int Звёзды(Уровень lv)
    {
        if (!Пройдена(lv.Id)) return 0;
        var r = Рекорд(lv.Id);
        // An unpassed room earns 0; a passed room with no stored record earns 1; otherwise
        // `Уровень.ЗвёздЗа` compares the record with the level's best path.
        return r.HasValue ? Уровень.ЗвёздЗа(r.Value, lv.ЛучшийПуть) : 1;
    }

    // Комната ещё не показывалась.
    public bool Новая(string id) => !_знакомые.Contains(id);

    // Первый показ комнаты запоминается в настройках.
    public void Познакомиться(string id)
    {
        // `Add` is false for a room already shown, so settings are written only on the first
        // showing.
        if (_знакомые.Add(id))
            Настройки.КотДома.Познакомиться([id]);
    }

    // Только улучшение: хранится минимум ходов.
    public int? ЗаписатьРекорд(string id, int ходов)
    {
        var прежний = Рекорд(id);
        // The first record is always stored; later ones replace it only when strictly fewer moves.
        if (прежний is null || ходов < прежний.Value) _рекорды[id] = ходов;
        Настройки.КотДома.ЗаписатьРекорд(id, ходов);
        // Returns the earlier record (null the first time), so the caller can compare it with the
        // new result.
        return прежний;
    }

    //--------------------------------------------------------- Пометки
    public void Отметить(string id)
    {
        // A second mark of the same room is ignored, so `_толькоЧтоПройдена` and the settings are
        // left as they were.
        if (!_пройдено.Add(id)) return;
        _толькоЧтоПройдена = id;
        Настройки.КотДома.Отметить(id);
    }

    public void СтеретьОтметки()
    {
        // Clears passes and records but not `_знакомые` or `_замокОткрыт`, so rooms stay known and
        // the lock is not shown again this session.
        _пройдено.Clear();
        _рекорды.Clear();
        КотВКоридоре = null;
        Настройки.КотДома.СтеретьОтметки();
    }

    //--------------------------------------------------------- Навигация
    //
    // Город включён, когда в нём больше одного здания с уровнями.

    public bool ГородВключён => Город.Здания.Count(з => Уровни.Any(l => (l.Здание ?? "дом") == з.Id)) > 1;

    public void ОткрытьГород()
    {
        // With one building or fewer holding levels, the city screen is skipped and the plan opens
        // instead.
        if (!ГородВключён) { ОткрытьПлан(); return; }
        Показать(new ЭкранГорода(this));
    }

    // Замок с дверью — вход, пока ничего не пройдено; отпирается один раз.
    public bool ЗамокНужен => _пройдено.Count == 0 && !_замокОткрыт;

    public void ОткрытьЗамок() => Показать(new ЭкранЗамка(this));

    public void ЗамокОткрыт()
    {
        // Together with `_пройдено` this drives `ЗамокНужен`; once set, the lock stays open even
        // if marks are erased.
        _замокОткрыт = true;
        Настройки.КотДома.ОткрытьЗамок();
    }

    public void ОткрытьПлан()
    {
        // Guards against a floor remembered from another building or one still locked.
        if (!ЭтажОткрыт(ТекущийЭтаж) || КомнатыЭтажа(ТекущийЭтаж).Count == 0)
            ТекущийЭтаж = 1;
        Показать(new ЭкранПлана(this, _толькоЧтоПройдена));
        // Cleared after handing it over, so the plan screen gets the just-passed room only once.
        _толькоЧтоПройдена = null;
    }

    public void ОткрытьКомнату(int индекс)
    {
        // Out-of-range or locked rooms are ignored silently.
        if (индекс < 0 || индекс >= Уровни.Count || !Доступна(индекс))
            return;
        var lv = Уровни[индекс];
        // Floor and building are stored so that going back to the plan lands on this room's floor
        // and building.
        ТекущийЭтаж = lv.Этаж;
        ТекущееЗдание = ЗданиеУровня(lv);
        Экран экран;
        // Checked in this order, so a level with several special parts opens as the first one
        // found: storage, then gluing, then ladder.
        if (lv.Хранилище is not null)
            экран = new ЭкранХранилища(this, индекс);
        else if (lv.Склейка is not null)
            экран = new ЭкранСклейки(this, индекс);
        else if (lv.Лесенка is not null)
            экран = new ЭкранЛесенки(this, индекс);
        else
            экран = new ЭкранКомнаты(this, индекс);
        Показать(экран);
        // Runs after `Показать`, because it chooses the field size from the type of `Текущий`.
        ПодогнатьКлетку();
    }

    private void Показать(Экран экран)
    {
        _экран.Content = экран;
        // Фокус — когда экран уже встал на место.
        Dispatcher.UIThread.Post(экран.Сфокусировать, DispatcherPriority.Background);
    }

    //--------------------------------------------------------- Клавиатура
    //
    // Клавишу сначала получает текущий экран. Enter дальше не уходит,
    // если фокус не на кнопке внутри вида.

    private void Клавиша(object? sender, KeyEventArgs e)
    {
        var экран = Текущий;
        // The screen sees the key first; if it reports handling it, nothing else runs.
        if (экран is not null && экран.Клавиша(e))
        {
            e.Handled = true;
            return;
        }
        // An unused Enter is marked handled, so the page under the dialog never receives it,
        // unless a button inside this view has focus.
        if (e.PhysicalKey is PhysicalKey.Enter or PhysicalKey.NumPadEnter && !ФокусНаКнопкеИгры())
            e.Handled = true;   // и страница его не получает
    }

    // Фокус на кнопке внутри вида — Enter остаётся ей.
    private bool ФокусНаКнопкеИгры() =>
        TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() is Button кнопка &&
        this.IsVisualAncestorOf(кнопка);

    //--------------------------------------------------------- Шапка
    private bool НочьСейчас()
    {
        if (_выборТемы == "ночь") return true;
        if (_выборТемы == "день") return false;
        // An explicit day or night choice wins; otherwise the program's appearance setting
        // decides, and for the system option the actual theme of the top level or of the
        // application is used.
        return Оформление.Прочитать() switch
        {
            ВидОформления.Тёмное => true,
            ВидОформления.Светлое => false,
            _ => ((_верх as StyledElement)?.ActualThemeVariant
                  ?? Application.Current?.ActualThemeVariant) == ThemeVariant.Dark,
        };
    }

    private void СменитьТему()
    {
        // Cycles: no choice → day → night → no choice.
        _выборТемы = _выборТемы switch { "день" => "ночь", "ночь" => null, _ => "день" };
        Запомнить();
        Перекрасить();
    }

    private void Перекрасить()
    {
        var ночь = НочьСейчас();
        Палитра = КотДома.Палитра.Для(Тема, ночь);
        // The scope's theme variant follows the palette, so Fluent controls inside match the
        // chosen day or night.
        _тема.RequestedThemeVariant = ночь ? ThemeVariant.Dark : ThemeVariant.Light;
        _страница.Background = Палитра.Кисть("page");
        _название.Foreground = Палитра.Кисть("text");
        _котШапки.InvalidateVisual();
        // Header buttons are repainted by hand because their Fluent hover and pressed brushes are
        // overridden per button.
        foreach (var b in _кнопкиШапки) ПокраситьКнопкуШапки(b);
        _кнопкаТемы.Content = "Тема: " + (_выборТемы ?? "как в программе");
        Текущий?.ЗадатьПалитру(Палитра);
        ТемаИзменилась?.Invoke(ночь);
    }

    private void ЗадатьАнимацию(bool вкл, bool записать = true)
    {
        Анимация = вкл;
        // The current room, storage or gluing screen is told the new setting directly; other
        // screens are left alone.
        _кнопкаАнимации.Content = "Анимация: " + (вкл ? "вкл" : "выкл");
        (Текущий as ЭкранКомнаты)?.ЗадатьАнимацию(вкл);
        (Текущий as ЭкранХранилища)?.ЗадатьАнимацию(вкл);
        (Текущий as ЭкранСклейки)?.ЗадатьАнимацию(вкл);
        // With `записать` false the view and button change but nothing is written to settings.
        if (записать) Запомнить();
    }

    private void Запомнить() =>
        Настройки.КотДома.Записать(Настройки.КотДома.Прочитать() with { Тема = _выборТемы, Анимация = Анимация });

    // Кнопка шапки: после нажатия фокус возвращается текущему экрану.
    private Button КнопкаШапки(string текст, Action действие)
    {
        var б = new Button
        {
            Content = текст, CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 6), BorderThickness = new Thickness(1), 
            FontSize = 15, VerticalAlignment = VerticalAlignment.Center,
        };
        // After the action, focus goes back to the screen so keys keep reaching it instead of
        // staying on the button.
        б.Click += (_, _) => { действие(); Текущий?.Сфокусировать(); };
        return б;
    }

    private void ПокраситьКнопкуШапки(Button b)
    {
        var п = Палитра;
        b.Background = п.Кисть("btn");
        b.BorderBrush = п.Кисть("btn-line");
        b.Foreground = п.Кисть("text");
        // Hover/pressed у Fluent берутся из ресурсов темы кнопки —
        // переопределяем их у самой кнопки.
        b.Resources["ButtonBackgroundPointerOver"] = п.Кисть("btn");
        b.Resources["ButtonBorderBrushPointerOver"] = п.Кисть("ink-soft");
        b.Resources["ButtonForegroundPointerOver"] = п.Кисть("text");
        b.Resources["ButtonBackgroundPressed"] = п.Кисть("chip");
        b.Resources["ButtonBorderBrushPressed"] = п.Кисть("ink-soft");
        b.Resources["ButtonForegroundPressed"] = п.Кисть("text");
    }

    //--------------------------------------------------------- Клетка
    //
    // Размер клетки подгоняется под окно: запас по высоте — постоянный
    // или по самой комнате, ширина листа — не меньше поля с отступами.

    public void ПодогнатьКлетку()
    {
        if (_верх is null) return;
        // Свёрнутое или ещё не измеренное окно — клетку не трогать.
        var размер = _верх.ClientSize;
        // Example: a minimised window reports a tiny client size, which would produce a
        // meaningless cell, so anything under 100 in either direction is skipped.
        if (размер.Width < 100 || размер.Height < 100) return;

        var запас = ЗапасВысоты;
        var ширина = ЗапасШирины;
        // Есть поле комнаты — запас считается по нему.
        if (Текущий is ЭкранКомнаты or ЭкранХранилища or ЭкранСклейки)
        {
            Control? поле = Текущий switch
            {
                ЭкранКомнаты к => к.ПолеКонтрол,
                ЭкранХранилища х => х.ПодвалКонтрол,
                ЭкранСклейки с => с.ПолКонтрол,
                _ => null,
            };
            if (поле is { Bounds.Height: > 0 } && _страница.Bounds.Height > 0)
                запас = Math.Max(300, _страница.Bounds.Height - поле.Bounds.Height + РамкаДиалога);
        }

        double gridЩирина = Тема.Поле.Ширина;
        double gridВысота = Тема.Поле.Высота;
        switch (Текущий)
        {
            // Storage and gluing rooms use their own grid sizes, with extra width added; other
            // screens use the theme's field.
            case ЭкранХранилища х:
                gridЩирина = х.Уровень.Хранилище!.Ширина! + 0.6;
                gridВысота = х.Уровень.Хранилище!.Высота!;
                break;
            case ЭкранСклейки с:
                gridЩирина = с.Уровень.Склейка!.Ширина + 5.5;
                gridВысота = с.Уровень.Склейка!.Высота;
                break;
        }
        var новая = Math.Min((размер.Height - запас) / gridВысота,
                       (размер.Width - ширина) / gridЩирина);
        новая = Math.Clamp(Math.Floor(новая), 30, 68);
        // Continuing the example: max(65·10 + 164, min(780, 1340)) = max(814, 780) = 814.
        var новаяШирина = Math.Max(новая * gridЩирина + 164, Math.Min(780, размер.Width - 60));
        // Changes under one unit are ignored, so repeated calls do not resize screens again.
        if (Math.Abs(новая - Клетка) < 1 && Math.Abs(новаяШирина - ШиринаЛиста) < 1) return;
        Клетка = новая;
        ШиринаЛиста = новаяШирина;
        (Текущий as ЭкранКомнаты)?.ЗадатьКлетку(новая);
        (Текущий as ЭкранХранилища)?.ЗадатьКлетку(новая);
        (Текущий as ЭкранСклейки)?.ЗадатьКлетку(новая);
        (Текущий as ЭкранЛесенки)?.ЗадатьКлетку(новая);
        // Plan and city screens take no cell size; they are rebuilt from scratch so that they pick
        // up the new values.
        if (Текущий is ЭкранПлана) ОткрытьПлан();
        else if (Текущий is ЭкранГорода) ОткрытьГород();
    }

    //--------------------------------------------------------- Открытие
    public static async Task Показать(TopLevel верх)
    {
        var вид = new ГоловоломкаВид(верх);
        var диалог = new FAContentDialog
        {
            Content = вид,            
            Resources =
            {
                ["ContentDialogPadding"] = new Thickness(6),
                ["ContentDialogTitleMargin"] = new Thickness(0),
            },
        };
        // Кисти диалога — из палитры вида; обновляются при смене темы.
        void издание()
        {
            // Called once now and again on every `ТемаИзменилась`, so the dialog frame follows the
            // view's palette.
            диалог.Resources!["ContentDialogBackground"] = вид.Палитра.Кисть("page");
            диалог.Resources!["ContentDialogTopOverlay"] = вид.Палитра.Кисть("page");
            диалог.Resources!["ContentDialogBorderBrush"] = вид.Палитра.Кисть("btn-line");
        }

        // Диалог не шире и не выше окна.

        void подгоныДиалога()
        {
            double ширина, стена;
            // A window with explicit Width and Height uses those; otherwise the client size, or
            // 1000×800 when there is no top level.
            if (верх is Window окноВерха && !double.IsNaN(окноВерха.Width) && !double.IsNaN(окноВерха.Height))
                (ширина, стена) = (окноВерха.Width, окноВерха.Height);
            else
                (ширина, стена) = (верх?.ClientSize.Width ?? 1000, верх?.ClientSize.Height ?? 800);
            диалог.Resources!["ContentDialogMaxWidth"]  = Math.Max(600, ширина - 8);
            // `ЗапасВысоты` is the floor for the maximum height, so the dialog never gets shorter
            // than the space reserved above the field.
            диалог.Resources!["ContentDialogMaxHeight"] = Math.Max(ЗапасВысоты, стена  - 8);
        }
        
        подгоныДиалога();
        EventHandler<SizeChangedEventArgs> поРазмеру = (_, _) => подгоныДиалога();
        if (верх is not null)
            верх.SizeChanged += поРазмеру;
        // The size handler is removed on close, so the window stops calling into a closed dialog.
        диалог.Closed += (_, _) => { if (верх is not null) верх.SizeChanged -= поРазмеру; };
        вид.Закрыть = () => диалог.Hide();
        вид.ТемаИзменилась += _ => издание();
        издание();

        // После открытия — подогнать клетку и отдать фокус экрану.
        диалог.Opened += (_, _) => Dispatcher.UIThread.Post(() => { вид.ПодогнатьКлетку(); вид.Текущий?.Сфокусировать(); }, DispatcherPriority.Background);
        // With a `Window` the dialog is shown on that window; otherwise the parameterless
        // `ShowAsync` is used.
        if (верх is Window окно)
            await диалог.ShowAsync(окно);
        else
            await диалог.ShowAsync();
    }
}
