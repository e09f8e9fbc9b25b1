/*
 * A panel that rebuilds its whole view from the ПолеЛесенки state on every Обновить call. For each
 * index t it stacks the earlier entries of Поле.Пути[t] above a row of clickable letter cells from
 * Поле.Слова[t]. Below these it places a row of cells built from Поле.Коробка. Clicking a box cell
 * toggles Выбрана and rebuilds. Clicking a letter cell while a box cell is selected hands
 * (selection, t, i) to the Наклеить callback. Cat poses come from Кот and the victory check, and a
 * stamp is added once on Поле.Победа and removed when it ends.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

/// <summary>Прилавок магазина с лесенкой: над каждым ценником ступеньками прежние слова пути,
/// под ценниками — коробка наклеек, на столе — кот.
/// Наклейку выбирают в коробке (повторный щелчок снимает выбор), затем щёлкают по букве ценника.</summary>
public sealed class ПрилавокКонтрол : Panel
{
    public ПолеЛесенки Поле { get; }
    public Тема Тема { get; }
    public Палитра Палитра { get; private set; }

    /// <summary>Номер выбранной наклейки в коробке, или null.</summary>
    public int? Выбрана { get; private set; }

    /// <summary>(выбрана, слово, буква): true, если наклейка принята.</summary>
    public Func<int, int, int, bool>? Наклеить;

    private readonly string _печатьСлово;
    private readonly string _печатьКольцо;
    private readonly Border _рамка;
    private readonly WrapPanel _ценники;
    private readonly WrapPanel _коробка;
    private readonly Border _коробкаРамка;
    private readonly TextBlock _коробкаПодпись;
    private readonly КотЗначок _кот;
    /// <summary>
    /// Maps (price tag index, letter index) to the letter cell built by the latest Обновить, so
    /// Тряхнуть always finds the cell currently on screen.
    /// </summary>
    private readonly Dictionary<(int ценник, int буква), Border> _клетки = new();
    private ПечатьКонтрол? _печать;
    private DispatcherTimer? _таймерКота;   // возвращает кота в позу «сидит»

    public ПрилавокКонтрол(ПолеЛесенки поле, Тема тема, Палитра палитра, string печатьСлово,
        string печатьКольцо)
    {
        Поле = поле;
        Тема = тема;
        Палитра = палитра;
        _печатьСлово = печатьСлово;
        _печатьКольцо = печатьКольцо;
        Focusable = true;
        Background = Brushes.Transparent;
        MinWidth = 440;

        _ценники = new WrapPanel { Orientation = Orientation.Horizontal };
        _коробка = new WrapPanel
        {
            Orientation = Orientation.Horizontal,
            MinHeight = 56,
            VerticalAlignment = VerticalAlignment.Center
        };
        _коробкаПодпись = new TextBlock { Text = "КОРОБКА НАКЛЕЕК", FontSize = 11, LetterSpacing = 1, Margin = new Thickness(0, 0, 0, 4) };
        var коробкаТоп = new StackPanel();
        коробкаТоп.Children.Add(_коробкаПодпись);
        коробкаТоп.Children.Add(_коробка);
        _коробкаРамка = new Border
        {
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 16, 72, 0),
            Child = коробкаТоп
        };

        var поверхность = new StackPanel();
        поверхность.Children.Add(_ценники);
        поверхность.Children.Add(_коробкаРамка);
        _рамка = new Border
        {
            BorderThickness = new Thickness(6),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(22, 18, 22, 22),
            Child = поверхность
        };

        // The cat reads the palette through a lambda, so a later ЗадатьПалитру reaches it without
        // rebuilding it; hit testing is off so clicks fall through to the cells under it.
        _кот = new КотЗначок(тема, () => Палитра, 64)
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 18, 112),
            IsHitTestVisible = false,
            ZIndex = 2
        };

        Children.Add(_рамка);
        Children.Add(_кот);
        // Builds the initial view; without this the panel shows empty rows until the first
        // external Обновить.
        Обновить();
    }

    /// <summary>
    /// Brushes are read only while cells are built, so changing the palette requires a full rebuild
    /// plus a redraw of the cat.
    /// </summary>
    public void ЗадатьПалитру(Палитра п)
    {
        Палитра = п;
        Обновить();
        _кот.InvalidateVisual();
    }

    /// <summary>Ставит позу кота; при мс &gt; 0 через столько миллисекунд кот снова сидит.</summary>
    public void Кот(string поза, int мс = 0)
    {
        // Any pending revert is cancelled first, so an older timer cannot reset a newer pose; with
        // мс of 0 or less the pose stays until the next call.
        _таймерКота?.Stop();
        _таймерКота = null;
        _кот.Поза = поза;
        _кот.InvalidateVisual();
        if (мс > 0)
        {
            _таймерКота = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(мс) };
            _таймерКота.Tick += (_, _) => { _таймерКота?.Stop(); _таймерКота = null; _кот.Поза = "сидит"; _кот.InvalidateVisual(); };
            _таймерКота.Start();
        }
    }

    /// <summary>
    /// Shakes the letter cell at (t, i) by stepping its horizontal offset through -6, 6, -4, 4 and
    /// finally 0 every 55 ms, about 275 ms in all; unknown indices are ignored.
    /// </summary>
    public void Тряхнуть(int t, int i)
    {
        if (!_клетки.TryGetValue((t, i), out var клетка)) return;
        // The shake acts on the cell present at call time, so a rebuild during the shake replaces
        // it with an unshaken cell.
        var сдвиг = new TranslateTransform();
        клетка.RenderTransform = сдвиг;
        double[] шаги = { -6, 6, -4, 4, 0 };
        var k = 0;
        var таймер = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(55) };
        таймер.Tick += (_, _) =>
        {
            сдвиг.X = шаги[k++];
            if (k >= шаги.Length) таймер.Stop();
        };
        таймер.Start();
    }

    /// <summary>
    /// Discards and recreates every price tag and box cell, so event handlers and the Выбрана
    /// highlight always match the current Поле state.
    /// </summary>
    public void Обновить()
    {
        var п = Палитра;
        var к = Поле.Комната;

        _рамка.Background = п.Кисть("wall");
        _рамка.BorderBrush = п.Кисть("wood-dark");
        _коробкаРамка.BorderBrush = п.Кисть("wood-dark");
        _коробкаРамка.Background = Смесь(п.Цвет("wood"), п.Цвет("paper"), 0.35);
        _коробкаПодпись.Foreground = п.Кисть("text2");

        _ценники.Children.Clear();
        // Clearing the map together with the panel keeps it from pointing at cells from the
        // previous rebuild.
        _клетки.Clear();
        for (var t = 0; t < к.Ценники.Count; t++)
        {
            var ряд = new StackPanel { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 26, 0), VerticalAlignment = VerticalAlignment.Bottom };

            // прежние слова пути ступеньками над ценником
            var цепь = new StackPanel { Orientation = Orientation.Vertical, MinHeight = 28, Margin = new Thickness(0, 0, 0, 8) };
            var путь = Поле.Пути[t];
            // The last path entry is skipped, and entries are added from the highest index down
            // with a left margin of r*12. A path of 4 entries shows indices 2, 1, 0 from top to
            // bottom, indented 24, 12 and 0.
            for (var r = путь.Count - 2; r >= 0; r--)
            {
                var ступенька = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Thickness(r * 12, 0, 0, 3) };
                ступенька.Children.Add(new Border { Width = 16, Height = 3, CornerRadius = new CornerRadius(2), Background = п.Кисть("wood-dark"), VerticalAlignment = VerticalAlignment.Center });
                ступенька.Children.Add(new TextBlock
                {
                    Text = путь[r],
                    FontFamily = Облик.Рукописный,
                    FontWeight = FontWeight.Bold,
                    FontSize = 21,
                    LetterSpacing = 4,
                    Foreground = п.Кисть("text2")
                });
                ступенька.Children.Add(new TextBlock { Text = r.ToString(), FontSize = 11, Foreground = п.Кисть("muted"), VerticalAlignment = VerticalAlignment.Center });
                цепь.Children.Add(ступенька);
            }
            ряд.Children.Add(цепь);

            // A price tag gets the "pass" tint and border only when its current word equals its
            // target.
            var принято = Поле.Слова[t] == Поле.Цели[t];
            var клетки = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
            var cisla = Поле.Слова[t];
            for (var i = 0; i < cisla.Length; i++)
            {
                var наклеена = Поле.Клеено[t][i];
                var клетка = new Border
                {
                    Width = 56,
                    Height = 68,
                    CornerRadius = new CornerRadius(8),
                    BorderThickness = new Thickness(1.6),
                    Background = наклеена ? Смесь(п.Цвет("coin"), п.Цвет("paper"), 0.28) : (IBrush)п.Кисть("paper"),
                    BorderBrush = наклеена ? п.Кисть("wood-dark") : (IBrush)п.Кисть("btn-line"),
                    Cursor = new Cursor(StandardCursorType.Hand),
                    Tag = (t, i),
                    Child = new TextBlock
                    {
                        Text = cisla[i].ToString(),
                        FontFamily = Облик.Рукописный,
                        FontWeight = FontWeight.Bold,
                        FontSize = 46,
                        Foreground = п.Кисть("ink"),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                ToolTip.SetTip(клетка, наклеена ? "наклейка — навсегда" : $"буква «{cisla[i]}»");
                // Per-iteration copies are needed because a for-loop variable is shared by all
                // lambdas created in the loop.
                var tt = t;
                var ii = i;
                // Without a selection the click only takes focus. With one, the selection is
                // cleared before the callback runs. This handler does not call Обновить, so the
                // box keeps drawing the lifted cell until Обновить runs again. Marking the event
                // handled keeps the press from bubbling to the parent panel.
                клетка.PointerPressed += (_, e) => { Focus(); if (Выбрана is int выбр) { Выбрана = null; Наклеить?.Invoke(выбр, tt, ii); } e.Handled = true; };
                _клетки[(t, i)] = клетка;
                клетки.Children.Add(клетка);
            }
            ряд.Children.Add(new Border
            {
                BorderThickness = new Thickness(1.6),
                CornerRadius = new CornerRadius(6, 14, 14, 6),
                Padding = new Thickness(30, 14, 18, 12),
                Background = принято ? Смесь(п.Цвет("pass"), п.Цвет("paper"), 0.14) : (IBrush)п.Кисть("paper"),
                BorderBrush = принято ? п.Кисть("pass") : (IBrush)п.Кисть("line"),
                BoxShadow = BoxShadows.Parse("0 3 8 0 #14000000"),
                Child = new Panel
                {
                    Children =
                    {
                        клетки,
                        new Ellipse
                        {
                            Width = 10,
                            Height = 10,
                            Stroke = п.Кисть("line"),
                            StrokeThickness = 1.6,
                            Fill = п.Кисть("wall"),
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(-20, 0, 0, 0)
                        }
                    }
                }
            });
            _ценники.Children.Add(ряд);
        }

        _коробка.Children.Clear();
        // Box cells are laid out by slot index, so a slot that becomes null keeps its position
        // instead of shifting the others.
        for (var i = 0; i < Поле.Коробка.Length; i++)
        {
            var n = Поле.Коробка[i];
            var клетка = new Border
            {
                Width = 44,
                Height = 50,
                CornerRadius = new CornerRadius(7),
                BorderThickness = new Thickness(1.6),
                Margin = new Thickness(0, 0, 8, 4),
                Background = Смесь(п.Цвет("coin"), п.Цвет("paper"), 0.35),
                BorderBrush = Выбрана == i ? п.Кисть("stamp") : (IBrush)п.Кисть("wood-dark"),
                BoxShadow = BoxShadows.Parse("0 2 0 0 " + Шестн(п.Цвет("wood-dark"))),
                Cursor = new Cursor(StandardCursorType.Hand),
                Opacity = n is null ? 0 : 1,
                IsHitTestVisible = n is not null,
                RenderTransform = Выбрана == i ? new TranslateTransform(0, -3) : null,
                Child = new TextBlock
                {
                    Text = n?.ToString() ?? "",
                    FontFamily = Облик.Рукописный,
                    FontWeight = FontWeight.Bold,
                    FontSize = 32,
                    Foreground = п.Кисть("ink"),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            // The selected cell gets a thicker stamp-coloured border and is lifted 3 pixels.
            if (Выбрана == i) клетка.BorderThickness = new Thickness(2.5);
            var ii = i;
            // Clicking the selected cell again deselects it, and clicking any other cell moves the
            // selection; both cases rebuild at once.
            клетка.PointerPressed += (_, e) => { Focus(); Выбрана = Выбрана == ii ? null : ii; Обновить(); e.Handled = true; };
            _коробка.Children.Add(клетка);
        }

        // A selection pointing past the end of the box or at an emptied slot is dropped. This
        // happens after the cells are built, so such a selection is never drawn on a visible cell.
        if (Выбрана is int выбрана && (выбрана >= Поле.Коробка.Length || Поле.Коробка[выбрана] is null))
            Выбрана = null;

        // Victory forces the "рад" pose; otherwise the current pose, including a timed one from
        // Кот, is left alone.
        _кот.Поза = Поле.Победа ? "рад" : _кот.Поза;
        _кот.InvalidateVisual();

        // победа: на прилавок ставится печать
        if (Поле.Победа && _печать is null)
        {
            // The stamp shows the current local date in dd.MM.yyyy form, and Ударить is called
            // only after it is in the panel's children.
            _печать = new ПечатьКонтрол(() => Палитра, 246, _печатьСлово, DateTime.Now.ToString("dd.MM.yyyy"), _печатьКольцо, -12)
            {
                ZIndex = 5,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Children.Add(_печать);
            _печать.Ударить();
        }
        else if (!Поле.Победа && _печать is not null)
        {
            Children.Remove(_печать);
            _печать = null;
        }
    }

    /// <summary>
    /// Each channel is a weighted average and alpha is fixed at 255. With a.R = 200, b.R = 100 and
    /// доляA = 0.35, red becomes 200*0.35 + 100*0.65 = 135.
    /// </summary>
    private static SolidColorBrush Смесь(Color a, Color b, double доляA) => new(new Color(
        255,
        (byte)Math.Round(a.R * доляA + b.R * (1 - доляA)),
        (byte)Math.Round(a.G * доляA + b.G * (1 - доляA)),
        (byte)Math.Round(a.B * доляA + b.B * (1 - доляA))));

    /// <summary>
    /// Formats only the RGB channels as #RRGGBB, dropping alpha, for use inside the
    /// BoxShadows.Parse string; R=255, G=16, B=0 gives "#FF1000".
    /// </summary>
    private static string Шестн(Color c) => $"#{c.R:X2}{c.G:X2}{c.B:X2}";
}
