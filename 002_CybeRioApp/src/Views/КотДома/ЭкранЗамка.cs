/*
 * Runs a lock puzzle in which the player turns word drums to build a rule. The drums are a noun, a
 * fixed dash, an optional "не" and a property. The constructor builds the header, the lock drawing
 * and the drum row, a message line and a hidden hint button, then fills the row once with
 * Перестроить. Крутить is the only place that changes a drum position: it wraps the index, counts
 * the attempt, rebuilds the row and checks the rule against two accepted combinations. A match
 * sets _открыт, which blocks further turns, lifts the shackle and schedules Вид.ОткрытьПлан on a
 * one-shot timer. Colours are set through Красить callbacks.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.Головоломка;
using Path = Avalonia.Controls.Shapes.Path;

namespace CybeRio.App.Views.КотДома;

/// <summary>Замок: собрать правило из слов-объектов и слов-отношений, не путая грамматику.</summary>
public sealed class ЭкранЗамка : Экран
{
    /// <summary>Барабан замка: набор слов одного вида.</summary>
    private sealed class Барабан
    {
        /// <summary>
        /// Picks the colour set for the drum's words: "noun" and "prop" have their own, and any
        /// other value falls to the op colours.
        /// </summary>
        public string Вид = "noun";
        public string[] Слова = [];
        /// <summary>
        /// Index into Слова; Текущее fails on an empty Слова, so every drum needs at least one
        /// word, and Крутить keeps Поз within 0..Length-1.
        /// </summary>
        public int Поз;
        /// <summary>
        /// A fixed drum shows only its current word, gets no arrow buttons and so is never turned.
        /// </summary>
        public bool Фикс;

        public string Текущее => Слова[Поз];
    }

    private readonly Барабан[] _барабаны;
    private readonly StackPanel _ряд;
    private readonly TextBlock _сообщение;
    private readonly List<Button> _кнопки;
    private readonly Button _подсказка;
    private readonly Path _дужка;
    private readonly Canvas _замок;
    private bool _открыт;
    /// <summary>
    /// Counts every turn, including the solving one; at six the hint button appears and stays.
    /// </summary>
    private int _попыток;

    public ЭкранЗамка(ГоловоломкаВид вид) : base(вид)
    {
        _барабаны =
        [
            new()
            {
                // Drum order matters: Верно and the wrong-answer message read drums 0, 2 and 3 by
                // index, so reordering or inserting drums breaks both checks.
                Вид = "noun",
                Слова = ["Дверь", "Кот", "Шкаф", "Кошелёк"],
            },
            new() { Вид = "op", Слова = ["—"], Фикс = true },
            new() { Вид = "op", Слова = ["", "не"] },
            new()
            {
                Вид = "prop",
                Слова = ["Замок", "Ключ", "Стоп", "Я"],
            },
        ];

        _ряд = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, VerticalAlignment = VerticalAlignment.Center };
        _кнопки = [];
        var (голова, пометка) = Голова("Дом · вход", Тема.Сообщение("замокПометка"));
        var город = Кнопка(null, вид.ОткрытьГород, new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children =
            {
                Значок("M15 5l-7 7 7 7", 16),
                new TextBlock { Text = "Город", FontSize = 14 },
            },
        });
        город.Padding = new Thickness(10, 4);
        город.Margin = new Thickness(0, 0, 14, 4);
        город.VerticalAlignment = VerticalAlignment.Bottom;
        Красить(город, (b, п) =>
        {
            if (b.Content is StackPanel p && p.Children[1] is TextBlock t)
                t.Foreground = п.Кисть("text");
        });
        var верх = new DockPanel { Margin = new Thickness(0, 0, 0, 12), MinHeight = 34 };
        DockPanel.SetDock(город, Dock.Left);
        DockPanel.SetDock(пометка, Dock.Right);
        // The city button is added only when enabled; голова is added last, so as the DockPanel's
        // last child it fills the space between the docked items.
        if (вид.ГородВключён)
            верх.Children.Add(город);
        верх.Children.Add(пометка);
        верх.Children.Add(голова);
        var подход = Тускло(Тема.Сообщение("замокСтарт"), 14);

        _замок = new Canvas { Width = 150, Height = 150 };
        _замок.Children.Add(new РисунокКонтрол(Тема, () => Палитра, "дверь", 150));
        var корпус = new Border { Width = 36, Height = 26, CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(1.8) };
        Красить(корпус, (b, п) =>
        {
            b.Background = п.Кисть("coin");
            b.BorderBrush = п.Кисть("ink");
        });
        var скважина = new Ellipse { Width = 7, Height = 7 };
        Красить(скважина, (e, п) => e.Fill = п.Кисть("ink"));
        корпус.Child = скважина;
        // The arc runs from x=12 to x=32, so the pivot (22,30) is midway between the shackle's leg
        // ends, and the open rotation swings about that point.
        _дужка = new Path
        {
            Data = Geometry.Parse("M12 30 V18 a10 10 0 0 1 20 0 V30"),
            StrokeThickness = 5,
            StrokeLineCap = PenLineCap.Round,
            Stretch = Stretch.None,
            RenderTransformOrigin = new RelativePoint(22, 30, RelativeUnit.Absolute),
        };
        Красить(_дужка, (p, пал) => p.Stroke = пал.Кисть("metal"));
        // The legs end at y=68+30=98, two units below the body's top at 96. Because the body is
        // added after the shackle, it covers the leg ends.
        Canvas.SetLeft(_дужка, 53);
        Canvas.SetTop(_дужка, 68);
        Canvas.SetLeft(корпус, 57);
        Canvas.SetTop(корпус, 96);
        _замок.Children.Add(_дужка);
        _замок.Children.Add(корпус);

        var собрать = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 28,
            Margin = new Thickness(0, 8, 0, 6),
            Children = { _замок, _ряд },
        };
        var сцена = new StackPanel { Children = { верх, подход, собрать } };
        _сообщение = Тускло("", 15);
        _сообщение.MinHeight = 44;
        _сообщение.Margin = new Thickness(0, 6, 0, 0);
        сцена.Children.Add(_сообщение);
        // Showing the hint replaces whatever the message line held, such as the last wrong-answer
        // text.
        _подсказка = Кнопка(Тема.Сообщение("замокКнопка"), () => _сообщение.Text = Тема.Сообщение("замокПодсказка"));
        _подсказка.IsVisible = false;
        _подсказка.HorizontalAlignment = HorizontalAlignment.Left;
        сцена.Children.Add(_подсказка);

        Children.Add(Лист(сцена, вид.ШиринаЛиста));
        Перестроить();
    }

    /// <summary>
    /// Empty words are dropped, so drums at Кот, —, "" and Ключ give the rule "Кот — Ключ" with no
    /// double space.
    /// </summary>
    private IEnumerable<string> Слова => _барабаны.Select(б => б.Текущее).Where(с => с.Length > 0);
    private string Правило => string.Join(" ", Слова);

    /// <summary>
    /// The two accepted rules are "Кот — Ключ" with no negation and "Дверь — не Замок"; &amp;&amp;
    /// binds tighter than ||, so each line is one complete combination.
    /// </summary>
    private bool Верно =>
        _барабаны[0].Текущее == "Кот" && _барабаны[2].Текущее == "" && _барабаны[3].Текущее == "Ключ" ||
        _барабаны[0].Текущее == "Дверь" && _барабаны[2].Текущее == "не" && _барабаны[3].Текущее == "Замок";

    private void Перестроить()
    {
        // The row is rebuilt from scratch, and _кнопки is cleared with it so Сфокусировать targets
        // the new buttons, not discarded ones.
        _ряд.Children.Clear();
        _кнопки.Clear();
        for (var i = 0; i < _барабаны.Length; i++)
        {
            var б = _барабаны[i];
            // A per-iteration copy is needed because the arrow lambdas would otherwise all capture
            // the shared loop variable and turn the drum past the end.
            var индекс = i;

            // барабан: три видимых слова с затемнением по краям (для фиксированного — одна строка)
            var барабан = new StackPanel { Spacing = 3 };
            var рамка = new Border { Child = барабан, CornerRadius = new CornerRadius(12), Padding = new Thickness(4, 6), BorderThickness = new Thickness(б.Фикс ? 0 : 1) };
            Красить(рамка, (r, п) =>
            {
                r.BorderBrush = п.Кисть("btn-line");
                r.Background = б.Фикс ? Brushes.Transparent : п.Кисть("btn");
            });
            foreach (var сдвиг in б.Фикс ? new[] { 0 } : new[] { -1, 0, 1 })
            {
                var k = б.Слова.Length;
                // Double modulo wraps negatives: with Поз 0, сдвиг -1 and k 4, (-1 % 4 + 4) % 4 =
                // 3, so the last word shows above the first.
                var поз = ((б.Поз + сдвиг) % k + k) % k;
                var слово = б.Слова[поз];
                var строка = new Border
                {
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(12, 4),
                    BorderThickness = new Thickness(1),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Opacity = сдвиг == 0 ? 1 : 0.35,
                };
                var текст = new TextBlock { Text = слово.Length > 0 ? слово : "·", FontSize = 14, FontWeight = сдвиг == 0 ? FontWeight.SemiBold : FontWeight.Normal, HorizontalAlignment = HorizontalAlignment.Center };
                строка.Child = текст;
                // Copied into locals so the palette callback, which can run again later, keeps
                // this row's kind and emptiness.
                var вид = б.Вид;
                var пусто = слово.Length == 0;
                Красить(строка, (p, пал) =>
                {
                    if (пусто)
                    {
                        p.Background = Brushes.Transparent;
                        p.BorderBrush = пал.Кисть("btn-line");
                        текст.Foreground = пал.Кисть("muted");
                        return;
                    }
                    // Background follows the drum kind; only op words get a visible border.
                    p.Background = пал.Кисть(вид == "noun" ? "noun-bg" : вид == "prop" ? "prop-bg" : "op-bg");
                    p.BorderBrush = вид == "op" ? пал.Кисть("btn-line") : Brushes.Transparent;
                    текст.Foreground = пал.Кисть(ЦветТекста(вид));
                });
                барабан.Children.Add(строка);
            }

            var бок = new StackPanel { Spacing = 4, HorizontalAlignment = HorizontalAlignment.Center };
            if (!б.Фикс)
            {
                // Up moves to the previous word, the one shown above the centre, so the drum
                // appears to roll toward the arrow pressed.
                var наверх = Кнопка("▲", () => Крутить(индекс, -1));
                наверх.Padding = new Thickness(10, 2);
                наверх.FontSize = 12;
                бок.Children.Add(наверх);
                _кнопки.Add(наверх);
            }
            бок.Children.Add(рамка);
            if (!б.Фикс)
            {
                var вниз = Кнопка("▼", () => Крутить(индекс, +1));
                вниз.Padding = new Thickness(10, 2);
                вниз.FontSize = 12;
                бок.Children.Add(вниз);
                _кнопки.Add(вниз);
            }
            _ряд.Children.Add(бок);
        }
        // Runs after each rebuild with the current Палитра, after the new rows have registered
        // their Красить callbacks.
        ЗадатьПалитру(Палитра);
    }

    private static string ЦветТекста(string вид) => вид switch { "noun" => "noun-fg", "prop" => "prop-fg", _ => "op-fg" };

    private void Крутить(int i, int d)
    {
        // Once solved, turns are ignored, so the solved state and the single scheduled timer
        // cannot be repeated.
        if (_открыт)
            return;
        var б = _барабаны[i];
        // Same wrap as in the drawing: a two-word drum at Поз 0 turned with d -1 gives (-1 % 2 +
        // 2) % 2 = 1.
        б.Поз = ((б.Поз + d) % б.Слова.Length + б.Слова.Length) % б.Слова.Length;
        _попыток++;
        // The rebuild comes before the check; Верно reads positions only, so the order affects
        // display but not the result.
        Перестроить();
        var правило = Правило;
        if (Верно)
        {
            _открыт = true;
            Вид.ЗамокОткрыт();
            _сообщение.Text = Тема.Сообщение("замокОткрыт", null, правило);
            Красить(_сообщение, (t, п) => t.Foreground = п.Кисть("pass"));
            // The group applies in order: the shackle first moves up 12 units, then rotates -28
            // degrees about its origin.
            _дужка.RenderTransform = new TransformGroup
            {
                Children = { new TranslateTransform(0, -12), new RotateTransform(-28) }, // подняться и открыться
            };
            _замок.Opacity = 0.85;
            // The plan opens after 1100 ms with animation on, or 300 ms with it off, which leaves
            // time to see the open lock.
            DispatcherTimer.RunOnce(Вид.ОткрытьПлан, TimeSpan.FromMilliseconds(Вид.Анимация ? 1100 : 300));
        }
        else
        {
            var подход = _барабаны[0].Текущее;
            var предмет = _барабаны[3].Текущее;
            // Кот with Стоп gets its own message whatever the negation drum shows; every other
            // wrong rule gets the generic one.
            var ключИз = подход == "Кот" && предмет == "Стоп";
            _сообщение.Text = Тема.Сообщение(ключИз ? "замокСтоп" : "замокМимо", null, правило);
            if (_попыток >= 6)
                _подсказка.IsVisible = true;
        }
    }

    /// <summary>
    /// The first button is the up arrow of drum 0, the first non-fixed drum; with no buttons
    /// nothing is focused.
    /// </summary>
    public override void Сфокусировать() => _кнопки.FirstOrDefault()?.Focus();

    /// <summary>
    /// Only Escape is handled and reported as consumed with true; any other key returns false.
    /// </summary>
    public override bool Клавиша(KeyEventArgs e)
    {
        // Esc — в город, а если он выключен — закрыть
        if (e.PhysicalKey == PhysicalKey.Escape)
        {
            if (Вид.ГородВключён)
                Вид.ОткрытьГород();
            else
                Вид.Закрыть?.Invoke();
            return true;
        }

        return false;
    }
}
