/*
 * Builds the floor-plan screen for the current floor of the current building. It shows a grid of
 * room doors, stair buttons to neighbouring floors that have rooms, a progress line with a star
 * tally, and a panel that appears once the whole building is passed. The constructor assembles the
 * header, hint, final panel and footer once, then calls Перестроить, which fills the _комнаты grid
 * using Дверь and Лестница. On wide sheets it also adds a corridor where a cat walks to the
 * highlighted door. The cat's last x offset is stored in Вид.КотВКоридоре so that the next
 * placement can animate from there. Navigation happens only through calls on Вид such as
 * ОткрытьКомнату, ОткрытьПлан and ОткрытьГород.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Л = CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

// Экран «План этажей»: двери комнат текущего этажа, лестницы к соседним этажам,
// прогресс этажа и финал здания.
public sealed class ЭкранПлана : Экран
{
    /// <summary>
    /// Floor number captured from Вид.ТекущийЭтаж at construction; moving to another floor sets
    /// Вид.ТекущийЭтаж and calls ОткрытьПлан instead of changing this field.
    /// </summary>
    private readonly int _этаж;
    /// <summary>
    /// Indices into Вид.Уровни of the rooms on this floor; their order decides where each door is
    /// laid out.
    /// </summary>
    private readonly List<int> _наЭтаже;
    private readonly Grid _комнаты = new();
    private readonly StackPanel _подвал = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
    /// <summary>
    /// Room doors only, without the stairs, in the order they were laid out; Сфокусировать searches
    /// this list.
    /// </summary>
    private readonly List<Button> _двери = new();
    private readonly TextBlock _прогресс;
    private readonly Border _финал;
    private readonly TextBlock _финалЗаголовок;
    private readonly TextBlock _финалЗвёзды;
    private readonly TextBlock _финалТекст;
    /// <summary>
    /// Translate transform shared with the cat; its X is the cat's left offset inside the corridor,
    /// and it survives each Перестроить.
    /// </summary>
    private readonly TranslateTransform _котСдвиг = new();
    /// <summary>
    /// Both the cat and the corridor stay null in the narrow layout, and ПоставитьКота returns
    /// early in that case.
    /// </summary>
    private КотЗначок? _кот;
    private Panel? _коридор;
    // Только что пройденная комната: её печать ставится с ударом.
    private readonly string? _толькоЧтоПройдена;

    public ЭкранПлана(ГоловоломкаВид вид, string? толькоЧтоПройдена = null) : base(вид)
    {
        _толькоЧтоПройдена = толькоЧтоПройдена;
        _этаж = Вид.ТекущийЭтаж;
        _наЭтаже = Вид.КомнатыЭтажа(_этаж);
        // If the building has no floor record with this number, a placeholder floor named "Этаж N"
        // keeps the title and the rest of the screen working.
        var данные = Вид.ЭтажиЗдания().FirstOrDefault(э => э.Номер == _этаж)
                     ?? new Л.Этаж { Номер = _этаж, Название = $"Этаж {_этаж}" };

        // The "дом" building gets a title with the floor number and a built-in hint; other
        // buildings put the building name in the title and use their own КакИграть text.
        var владелец = Вид.ТекущееЗдание == "дом";
        var (заголовок, пометка) = Голова(владелец ? $"Этаж {_этаж} · {данные.Название}"
                                                   : Вид.НазваниеЗдания + " · " + данные.Название, данные.Пометка);
        var стрелка = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        стрелка.Children.Add(Значок("M15 5l-7 7 7 7", 16));
        стрелка.Children.Add(new TextBlock { Text = "Город", FontSize = 14 });
        Button возврат = Кнопка(null, вид.ОткрытьГород, стрелка);
        возврат.Padding = new Thickness(10, 4); возврат.Margin = new Thickness(0, 0, 14, 4);
        возврат.VerticalAlignment = VerticalAlignment.Bottom;
        Красить(возврат, (Button b, Палитра п) =>
        {
            // Children[1] is the "Город" label, because the arrow icon was added first; only the
            // label is recoloured.
            if (b.Content is StackPanel panel && panel.Children[1] is TextBlock t) t.Foreground = п.Кисть("text");
        });
        var шапка = new DockPanel { Margin = new Thickness(0, 0, 0, 12), MinHeight = 34 };
        // In a DockPanel the last child fills the remaining space, so заголовок is added last and
        // takes the middle between the button and the mark.
        DockPanel.SetDock(возврат, Dock.Left);
        DockPanel.SetDock(пометка, Dock.Right);
        if (Вид.ГородВключён) шапка.Children.Add(возврат);
        шапка.Children.Add(пометка); шапка.Children.Add(заголовок);

        var голова = new StackPanel();
        голова.Children.Add(шапка);

        // Only floors with at least one room count as floors here. The tab strip appears only on a
        // narrow sheet with more than one such floor, because the wide layout offers stairs
        // instead.
        var этажи = Вид.ЭтажиЗдания().Where(э => Вид.КомнатыЭтажа(э.Номер).Count > 0).ToList();
        if (этажи.Count > 1 && Вид.ШиринаЛиста < 600)
        {
            var ярлыки = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
            foreach (var э in этажи)
            {
                var ярлык = Кнопка($"Этаж {э.Номер} · {э.Название}",
                    new Action(() => { Вид.ТекущийЭтаж = э.Номер; Вид.ОткрытьПлан(); }));
                ярлык.Padding = new Thickness(10, 2); ярлык.FontSize = 13;
                ярлык.Margin = new Thickness(0, 0, 6, 6);
                // Tabs for floors that are not yet open stay visible but disabled; the current
                // floor's tab gets a 2-pixel stamp-coloured border.
                ярлык.IsEnabled = Вид.ЭтажОткрыт(э.Номер);
                if (э.Номер == _этаж) Красить(ярлык, (Button b, Палитра п) =>
                {
                    b.BorderBrush = п.Кисть("stamp"); b.BorderThickness = new Thickness(2);
                });
                ярлыки.Children.Add(ярлык);
            }
            голова.Children.Add(ярлыки);
        }

        голова.Children.Add(_комнаты);
        // For the home building the hint is built from theme words, forming phrases such as "<cat>
        // <link> <I>". Other buildings fall back to an empty string when there is no game building
        // or no КакИграть.
        var подсказкаУпр = владелец
            ? "Слова на поле складываются во фразы: «" + Тема.Предметы["кот"].Слово + " " + Тема.Служебные.Связка + " " + Тема.Слово("Я") + "», " +
              "«" + Тема.Предметы["шкаф"].Слово + " " + Тема.Служебные.Связка + " " + Тема.Слово("Стоп") + "». " +
              "Сдвинется слово — изменится правило. Стрелки — ход, Z — отменить ход, R — начать комнату заново. " +
              "Отменить можно всё, пробовать безопасно."
            : Вид.ЗданиеИгры()?.КакИграть ?? "";
        var подсказка = Тускло(подсказкаУпр);
        подсказка.Margin = new Thickness(0, 16, 0, 0);
        голова.Children.Add(подсказка);

        _прогресс = Тускло("");
        _прогресс.VerticalAlignment = VerticalAlignment.Center;
        _финалЗаголовок = new TextBlock { FontSize = 22, FontWeight = FontWeight.Bold, Margin = new Thickness(0, 0, 0, 4) };
        _финалЗвёзды = new TextBlock { FontSize = 20, Margin = new Thickness(0, 0, 0, 4) };
        _финалТекст = Тускло("");
        _финалТекст.TextWrapping = TextWrapping.Wrap;
        var финалСтек = new StackPanel();
        foreach (var финалДеталь in new[] { _финалЗаголовок, _финалЗвёзды, _финалТекст })
            финалСтек.Children.Add(финалДеталь);
        // The final panel starts hidden; Перестроить shows it and fills its texts only when the
        // building is passed.
        _финал = new Border
        {
            Child = финалСтек, Margin = new Thickness(0, 16, 0, 0), Padding = new Thickness(18, 12),
            CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(2),
            IsVisible = false
        };
        Красить(_финал, (Border b, Палитра п) =>
        {
            b.BorderBrush = п.Кисть("stamp");
            // The background is the coin colour at 14% opacity; if the palette yields no coin
            // brush, the panel has no background.
            b.Background = п.Кисть("coin") is { } цвет ? new SolidColorBrush(цвет.Color, 0.14) : null;
        });
        Красить(_финалЗаголовок, (TextBlock t, Палитра п) => t.Foreground = п.Кисть("stamp"));
        голова.Children.Add(_финал);

        var подвалИПрогресс = new DockPanel { Margin = new Thickness(0, 14, 0, 0) };
        // _подвал is docked right and added before _прогресс, so the progress text fills the rest
        // of the row.
        DockPanel.SetDock(_подвал, Dock.Right);
        _подвал.Margin = new Thickness(10, 0, 0, 0);
        подвалИПрогресс.Children.Add(_подвал);
        подвалИПрогресс.Children.Add(_прогресс);
        голова.Children.Add(подвалИПрогресс);

        Children.Add(Лист(голова, Вид.ШиринаЛиста));
        // Перестроить writes to _прогресс, _финал and the final texts, so it must run after all of
        // them are assigned above.
        Перестроить();
    }

    /// <summary>
    /// индекс points into Вид.Уровни; следующая marks the door to highlight as the room to play
    /// next.
    /// </summary>
    private Button Дверь(int индекс, bool следующая)
    {
        var уровень = Вид.Уровни[индекс];
        var пройдена = Вид.Пройдена(уровень.Id);
        var доступна = Вид.Доступна(индекс);
        var звёзд = Вид.Звёзды(уровень);
        // Only non-empty tags are joined, so a new locked room reads "новая · откроется позже" and
        // a room with no tags gives an empty string.
        var пометки = string.Join(" · ", new[] { Вид.Новая(уровень.Id) ? "новая" : "",
                              !доступна ? "откроется позже" : "",
                              уровень.НаПодумать ? "на подумать" : "" }
                      .Where(с => с.Length > 0));

        var имя = new TextBlock
        {
            Text = уровень.Комната,
            FontFamily = Облик.Рукописный, FontSize = 23, FontWeight = FontWeight.Bold,
            TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap
        };
        Красить(имя, (TextBlock t, Палитра п) => t.Foreground = п.Кисть("ink"));

        // ClipToBounds is false so the stamp can overflow: a 34-pixel mark at margin 34,28 reaches
        // 68,62, past the 60×60 canvas.
        var холст = new Panel { Width = 60, Height = 60, Margin = new Thickness(0, 4), ClipToBounds = false };
        var рисунок = new РисунокКонтрол(Тема, () => Палитра, "дверь", 60)
            { RenderTransformOrigin = new RelativePoint(0d, 0.5, RelativeUnit.Relative) };
        холст.Children.Add(рисунок);
        if (пройдена)
        {
            var марка = new ПечатьКонтрол(() => Палитра, 34, уровень.Печать) { Margin = new Thickness(34, 28, 0, 0), ClipToBounds = false };
            холст.Children.Add(марка);
            // Only the room just passed, and only with animation on, gets the stamp strike; other
            // passed rooms show a still stamp.
            if (уровень.Id == _толькоЧтоПройдена && Вид.Анимация) марка.Ударить(300);
        }

        var пояснение = new TextBlock { Text = уровень.Название, FontSize = 13, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, LineHeight = 17 };
        Красить(пояснение, (TextBlock t, Палитра п) => t.Foreground = п.Кисть("text2"));

        var стек = new StackPanel { Spacing = 4, HorizontalAlignment = HorizontalAlignment.Center };
        стек.Children.Add(имя); стек.Children.Add(холст); стек.Children.Add(пояснение);
        if (звёзд > 0) стек.Children.Add(РядЗвёзд(звёзд, 21));
        if (пометки.Length > 0)
        {
            var пометка = new TextBlock { Text = пометки, FontSize = 11, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap };
            Красить(пометка, (TextBlock t, Палитра п) => t.Foreground = п.Кисть("muted"));
            стек.Children.Add(пометка);
        }

        var дверь = Кнопка(null, () => Открыть(индекс, рисунок), стек);
        дверь.Padding = new Thickness(6, 10, 6, 8);
        дверь.CornerRadius = new CornerRadius(10);
        дверь.MinHeight = 150;
        дверь.Margin = new Thickness(5);
        дверь.HorizontalAlignment = HorizontalAlignment.Stretch;
        дверь.VerticalAlignment = VerticalAlignment.Stretch;
        дверь.HorizontalContentAlignment = HorizontalAlignment.Center;
        дверь.VerticalContentAlignment = VerticalAlignment.Top;
        // A locked door is disabled and also dimmed to half opacity so it stays readable but looks
        // unavailable.
        дверь.IsEnabled = доступна;
        if (!доступна) дверь.Opacity = 0.5;
        // Сфокусировать finds this door by its 2-pixel border. The pointer-over brush is
        // overridden as well, so the highlight does not disappear on hover.
        if (следующая) Красить(дверь, (Button b, Палитра п) =>
        {
            // Обводка «сейчас здесь» остаётся и когда над дверью зависнет указатель.
            b.BorderBrush = п.Кисть("stamp"); b.BorderThickness = new Thickness(2);
            b.Resources["ButtonBorderBrushPointerOver"] = п.Кисть("stamp");
        });

        var рекорд = Вид.Рекорд(уровень.Id);
        // The tooltip tail is empty when there are no stars. With stars but no record, it asks for
        // a replay. Otherwise, for example with 2 stars and a record of 14, it reads ", звёзд 2 из
        // 3. Рекорд — 14 …" plus the best path.
        var пометкаРекорда = звёзд == 0 ? ""
            : рекорд is not { } ходов ? ", звёзд 1 из 3. Пройдена до счёта ходов — пройдите ещё раз за звёздами"
            : $", звёзд {звёзд} из 3. Рекорд — {ходов} {ЭкранКомнаты.СклонитьХод(ходов)}, лучший путь — {уровень.ЛучшийПуть}";
        ToolTip.SetTip(дверь, уровень.Комната + ": " + уровень.Название +
            (пометки.Length > 0 ? ", " + пометки : "") + пометкаРекорда);
        return дверь;
    }

    /// <summary>
    /// Always draws three glyphs, with the first звёзд filled; for example, 2 gives ★★☆ with two
    /// coin-coloured stars and one muted.
    /// </summary>
    private TextBlock РядЗвёзд(int звёзд, double размер)
    {
        var ряд = new TextBlock { FontSize = размер, TextAlignment = TextAlignment.Center, LineHeight = размер + 2, LetterSpacing = 3 };
        Красить(ряд, (TextBlock t, Палитра п) =>
        {
            // The runs are rebuilt inside the painting callback, so the star colours come from the
            // palette passed to it.
            t.Inlines = new Avalonia.Controls.Documents.InlineCollection();
            for (var i = 0; i < 3; i++)
                t.Inlines.Add(new Avalonia.Controls.Documents.Run(i < звёзд ? "★" : "☆")
                    { Foreground = i < звёзд ? п.Кисть("coin") : п.Кисть("muted") });
        });
        return ряд;
    }

    private void Открыть(int индекс, Control рисунок)
    {
        // Without animation the room opens at once; otherwise the door picture squashes first.
        if (!Вид.Анимация) { Вид.ОткрытьКомнату(индекс); return; }
        var масштаб = new ScaleTransform(1, 1);
        рисунок.RenderTransform = масштаб;
        // The picture is scaled on X from 1 to 0.25 over 220 ms. The room opens on a one-shot
        // timer at 240 ms, just after the animation ends.
        var анимация = new Animation { Duration = TimeSpan.FromMilliseconds(220), Easing = new CubicEaseIn() };
        анимация.Children.Add(ПредметКонтрол.Кадр(0, (ScaleTransform.ScaleXProperty, 1d)));
        анимация.Children.Add(ПредметКонтрол.Кадр(1, (ScaleTransform.ScaleXProperty, 0.25d)));
        ПредметКонтрол.Запустить(анимация, рисунок);
        Avalonia.Threading.DispatcherTimer.RunOnce(() => Вид.ОткрытьКомнату(индекс), TimeSpan.FromMilliseconds(240));
    }

    // Узкий лист — ряды по три двери; широкий — два ряда по пять дверей с дорожкой кота
    // между ними и столбцом лестниц справа.
    private void Перестроить()
    {
        // Everything is cleared first, so the grid, the door list and the column and row
        // definitions never carry over from an earlier build.
        _комнаты.Children.Clear();
        _комнаты.ColumnDefinitions.Clear();
        _комнаты.RowDefinitions.Clear();
        _двери.Clear();

        void Положить(Button дверь, int кол, int ряд)
        {
            Grid.SetColumn(дверь, кол);
            Grid.SetRow(дверь, ряд);
            _комнаты.Children.Add(дверь);
            _двери.Add(дверь);
        }

        var L = _наЭтаже;
        var пройдено = L.Count(i => Вид.Пройдена(Вид.Уровни[i].Id));
        // The highlighted room is the first on the floor that is neither passed nor locked, or -1
        // when there is none. The same value places the cat and picks its "рад" pose.
        var текущая = L.FirstOrDefault(i => !Вид.Пройдена(Вид.Уровни[i].Id) && Вид.Доступна(i), -1);
        var узкий = Вид.ШиринаЛиста < 600;
        var колонок = узкий ? 3 : 5;
        for (var i = 0; i < колонок; i++) _комнаты.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
        // Соседи — ближайшие этажи здания с комнатами выше и ниже текущего.
        var этажиЗдания = Вид.ЭтажиЗдания().Where(э => Вид.КомнатыЭтажа(э.Номер).Count > 0).ToList();
        // Neighbours are the first floor with rooms above this one and the last one below it, in
        // the order ЭтажиЗдания returns them.
        var верхний = этажиЗдания.FirstOrDefault(э => э.Номер > _этаж);
        var нижний = этажиЗдания.LastOrDefault(э => э.Номер < _этаж);
        // The fixed 96-pixel stairs column exists only on a wide sheet with at least one
        // neighbour.
        if (!узкий && (верхний ?? нижний) is not null)
            _комнаты.ColumnDefinitions.Add(new ColumnDefinition(96, GridUnitType.Pixel));

        if (узкий)
        {
            // This is ceiling division: 7 rooms in 3 columns give 3 rows, and room position 5
            // lands in column 2, row 1.
            var рядов = (L.Count + колонок - 1) / колонок;
            for (var ряд = 0; ряд < рядов; ряд++)
                _комнаты.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            for (var инд = 0; инд < L.Count; инд++)
                Положить(Дверь(L[инд], L[инд] == текущая), инд % колонок, инд / колонок);
            _коридор = null;
            _кот = null;
        }
        else
        {
            // Два ряда дверей с дорожкой фиксированной высоты между ними; по дорожке ходит кот.
            _комнаты.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            _комнаты.RowDefinitions.Add(new RowDefinition(54, GridUnitType.Pixel));
            _комнаты.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            // Rooms alternate between the rows by position: even positions go on top and odd ones
            // below. So 7 rooms give 4 doors on top and 3 below, in columns 0 to 3.
            var верхние = L.Where((_, j) => j % 2 == 0).ToList();
            var нижние = L.Where((_, j) => j % 2 == 1).ToList();
            for (var к = 0; к < верхние.Count; к++) Положить(Дверь(верхние[к], верхние[к] == текущая), к, 0);
            for (var к = 0; к < нижние.Count; к++) Положить(Дверь(нижние[к], нижние[к] == текущая), к, 2);

            // The corridor spans only the door columns, not the stairs column.
            _коридор = new Panel { Margin = new Thickness(5, 0), ClipToBounds = false };
            Grid.SetRow(_коридор, 1);
            Grid.SetColumnSpan(_коридор, колонок);
            // The two dashed lines sit at y 1 and 53, the edges of the 54-pixel row. Line points
            // are absolute, so each end point follows the corridor's width on every size change.
            foreach (var y in new[] { 1d, 53 })
            {
                var линия = new Line { StartPoint = new Point(0, y), EndPoint = new Point(0, y), StrokeThickness = 2, StrokeDashArray = new Avalonia.Collections.AvaloniaList<double> { 3, 3 }, HorizontalAlignment = HorizontalAlignment.Stretch };
                Красить(линия, (Line l, Палитра п) => l.Stroke = п.Кисть("grid"));
                _коридор.SizeChanged += (_, e) => линия.EndPoint = new Point(e.NewSize.Width, y);
                _коридор.Children.Add(линия);
            }
            // The cat's column is the index of the highlighted door within its own row, or 0 when
            // no room is highlighted.
            var колонкаКота = текущая >= 0
                ? (верхние.Contains(текущая) ? верхние.IndexOf(текущая) : нижние.IndexOf(текущая)) : 0;
            _кот = new КотЗначок(Тема, () => Палитра, 42)
            {
                HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 6, 0, 0), RenderTransform = _котСдвиг,
                Поза = текущая >= 0 ? "сидит" : "рад"
            };
            _коридор.Children.Add(_кот);
            // The cat is placed only when the corridor receives a size, since its offset depends
            // on the measured width.
            _коридор.SizeChanged += (_, e) => ПоставитьКота(e.NewSize.Width, колонкаКота, колонок);
            _комнаты.Children.Add(_коридор);

            // With two neighbours, the stairs up take the top door row and the stairs down the
            // bottom row; a single stair button spans all three rows.
            var двумяСоседями = верхний is not null && нижний is not null;
            foreach (var (сосед, рядЛестницы) in new[] { (верхний, 0), (нижний, 2) })
            {
                if (сосед is null) continue;
                var лестница = Лестница(сосед, двумяСоседями);
                Grid.SetColumn(лестница, колонок);
                if (двумяСоседями) Grid.SetRow(лестница, рядЛестницы);
                else { Grid.SetRow(лестница, 0); Grid.SetRowSpan(лестница, 3); }
                _комнаты.Children.Add(лестница);
            }
        }

        // For example, with 3 of 5 rooms passed the text reads "Пройдено комнат: 3 из 5." plus the
        // note about unlocking; a one-room floor gets no note.
        var текстПрогресса = пройдено >= L.Count
            ? (L.Count == 1 ? "Комната этажа пройдена." : $"Пройдены все {L.Count} комнат этажа.")
            : $"Пройдено комнат: {пройдено} из {L.Count}." + (L.Count > 1 ? " Пройденная комната открывает две следующие." : "");
        // The floor's maximum is three stars per room, so 5 rooms give "N из 15".
        var звёздЭтажа = L.Sum(i => Вид.Звёзды(Вид.Уровни[i]));
        Красить(_прогресс, (TextBlock t, Палитра п) =>
        {
            t.Inlines = new Avalonia.Controls.Documents.InlineCollection { new Avalonia.Controls.Documents.Run(текстПрогресса) };
            // The star tally is added only after at least one room on the floor has been passed.
            if (пройдено > 0)
            {
                t.Inlines.Add(new Avalonia.Controls.Documents.Run("  ★\u00A0") { Foreground = п.Кисть("coin") });
                t.Inlines.Add(new Avalonia.Controls.Documents.Run($"{звёздЭтажа}\u00A0из\u00A0{L.Count * 3}"));
            }
        });
        var зданиеПройдено = Вид.ЗданиеПройдено(Вид.ТекущееЗдание);
        _финал.IsVisible = зданиеПройдено;
        if (зданиеПройдено)
        {
            var звёзд = Вид.ЗвёздЗдания(Вид.ТекущееЗдание);
            var всего = Вид.ЗвёздМаксЗдания(Вид.ТекущееЗдание);
            if (Вид.ТекущееЗдание == "дом")
            {
                // The greeting is split at the first ". " into at most two parts; only the part
                // after the first sentence is shown, and it is empty if there is no such break.
                var фраза = Тема.Поздравление(звёзд, всего).Split(". ", 2);
                _финалЗаголовок.Text = Тема.Сообщение("домВПорядке");
                _финалТекст.Text = фраза.Length > 1 ? фраза[1] : "";
            }
            else
            {
                // For any building other than "дом", a game building is assumed to exist at this
                // point.
                var здание = Вид.ЗданиеИгры(Вид.ТекущееЗдание)!;
                _финалЗаголовок.Text = здание.Сообщение("финалЗаголовок");
                _финалТекст.Text = здание.Сообщение("финалТекст");
            }
            Красить(_финалЗвёзды, (TextBlock t, Палитра п) =>
            {
                t.Inlines = new Avalonia.Controls.Documents.InlineCollection
                {
                    new Avalonia.Controls.Documents.Run("★ ") { Foreground = п.Кисть("coin") },
                    new Avalonia.Controls.Documents.Run($"{звёзд} из {всего} звёзд")
                };
            });
        }
        // Every rebuild returns the footer to its plain state, which also drops an open erase
        // confirmation.
        ПодвалОбычный();
    }

    // Соседний этаж — дверь-лестница с номером этажа, стрелкой и его названием.
    private Button Лестница(Л.Этаж сосед, bool пара = false)
    {
        var открыт = Вид.ЭтажОткрыт(сосед.Номер);
        var тело = new StackPanel { Spacing = 1, HorizontalAlignment = HorizontalAlignment.Center };
        тело.Children.Add(new РисунокКонтрол(Тема, () => Палитра, "лестница", 30)
            { HorizontalAlignment = HorizontalAlignment.Center });
        var подпись = new TextBlock
        {
            Text = $"Этаж {сосед.Номер} {(сосед.Номер > _этаж ? "↑" : "↓")}",
            FontSize = 12, TextAlignment = TextAlignment.Center
        };
        // Новая комната на соседнем этаже отмечается подписью «новое».
        var загадка = Вид.КомнатыЭтажа(сосед.Номер)
            .Any(i => Вид.Новая(Вид.Уровни[i].Id));
        var название = new TextBlock { Text = сосед.Название + (загадка ? " · новое" : ""), FontSize = 11, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap };
        Красить(подпись, (TextBlock t, Палитра п) => t.Foreground = п.Кисть("text"));
        Красить(название, (TextBlock t, Палитра п) => t.Foreground = п.Кисть("text2"));
        тело.Children.Add(подпись);
        тело.Children.Add(название);
        // The number is copied into a local so the click handler switches to this neighbour's
        // floor.
        var этаж = сосед.Номер;
        var дверь = Кнопка(null, () => { Вид.ТекущийЭтаж = этаж; Вид.ОткрытьПлан(); }, тело);
        дверь.Padding = new Thickness(4, 2); дверь.Margin = new Thickness(6, 0, 0, 0);
        дверь.CornerRadius = new CornerRadius(10);
        дверь.VerticalAlignment = VerticalAlignment.Center; дверь.HorizontalAlignment = HorizontalAlignment.Stretch;
        дверь.HorizontalContentAlignment = HorizontalAlignment.Center;
        дверь.MinHeight = пара ? 64 : 84;
        // The stairs to a floor that is not yet open stay disabled, and their tooltip explains
        // when that floor opens.
        дверь.IsEnabled = открыт;
        ToolTip.SetTip(дверь, открыт ? $"Этаж {сосед.Номер} · {сосед.Название}"
            : "Откроется после всех комнат этажа");
        return дверь;
    }

    // Кот встаёт под серединой своей колонки. Если его прежнее место другое, он идёт
    // туда по дорожке, а без анимации ставится сразу.
    private void ПоставитьКота(double ширина, int колонка, int колонок)
    {
        // In the narrow layout there is no cat, so nothing is placed.
        if (_кот is null) return;
        // The offset is the column centre minus 21, half the 42-pixel cat. For example, width 500
        // with column 2 of 5 gives 2.5 × 100 − 21 = 229.
        var к = (колонка + 0.5) * ширина / колонок - 21;
        // The first time, there is no stored position, so the previous position equals the target
        // and the cat does not walk.
        var прежний = Вид.КотВКоридоре ?? к;
        // The cat walks only if it must move more than one pixel and animation is on.
        var идёт = Math.Abs(к - прежний) > 1 && Вид.Анимация;
        // Transitions are removed before the cat jumps to its old position, so that jump happens
        // without animation.
        _котСдвиг.Transitions = null;
        _котСдвиг.X = прежний;
        // The cat faces right when the target is at or past the old position, and left otherwise.
        _кот.Лицо = к >= прежний ? +1 : -1;
        if (идёт)
        {
            _кот.Поза = "идёт"; _кот.InvalidateVisual();
            // Плавный ход кота до двери выбранной комнаты
            _котСдвиг.Transitions = new Transitions { new DoubleTransition
                { Property = TranslateTransform.XProperty, Duration = TimeSpan.FromMilliseconds(400), Easing = new CubicEaseOut() } };
            // The target is set later, in a separate dispatcher post, so the transition sees a
            // change from the old position and animates the 400 ms walk.
            Avalonia.Threading.Dispatcher.UIThread.Post(() => _котСдвиг.X = к,
                Avalonia.Threading.DispatcherPriority.Render);
            Avalonia.Threading.DispatcherTimer.RunOnce(() =>
            {
                // After 650 ms the pose returns to "сидит", but only if the cat is still walking
                // and still exists.
                if (_кот is { Поза: "идёт" } k) { k.Поза = "сидит"; k.InvalidateVisual(); }
            }, TimeSpan.FromMilliseconds(650));
        }
        else _котСдвиг.X = к;
        // The target is stored even without a walk, so the next placement starts from here.
        Вид.КотВКоридоре = к;
    }

    private void ПодвалОбычный()
    {
        _подвал.Children.Clear();
        // The footer has two states: this single button, and the confirmation built by
        // ПодвалСпросить, which replaces it.
        var начать = Кнопка("Начать заново", ПодвалСпросить);
        начать.FontSize = 14; начать.Padding = new Thickness(10, 4);
        // Starting over is disabled while nothing has been passed.
        начать.IsEnabled = Вид.ЧтоТоПройдено;
        _подвал.Children.Add(начать);
    }

    private void ПодвалСпросить()
    {
        _подвал.Children.Clear();
        var вопрос = Тускло("Стереть отметки о пройденных комнатах и рекорды?");
        вопрос.VerticalAlignment = VerticalAlignment.Center;
        // Stepan erases marks and records, then reopens the plan; Оставить only restores the plain
        // footer.
        var да = Главная("Стереть", () => { Вид.СтеретьОтметки(); Вид.ОткрытьПлан(); });
        var нет = Кнопка("Оставить", ПодвалОбычный);
        foreach (var b in new[] { да, нет }) { b.FontSize = 14; b.Padding = new Thickness(10, 4); }
        _подвал.Children.Add(вопрос); _подвал.Children.Add(да); _подвал.Children.Add(нет);
    }

    public override void Сфокусировать()
    {
        // The highlighted door is recognised by its border thickness above 1, set in Дверь.
        // Otherwise focus goes to the first enabled door, or nowhere if every door is locked.
        var цель = _двери.FirstOrDefault(д => д.IsEnabled && д.BorderThickness.Left > 1)
                   ?? _двери.FirstOrDefault(д => д.IsEnabled);
        цель?.Focus();
    }

    public override bool Клавиша(KeyEventArgs e)
    {
        // Escape закрывает экран
        if (e.PhysicalKey == PhysicalKey.Escape) { Вид.Закрыть?.Invoke(); return true; }
        return false;
    }
}
