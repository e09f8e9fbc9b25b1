/*
 * Base panel for the screens that ГоловоломкаВид shows, with helpers that build palette-aware
 * controls: buttons, a main button, outline icons, a heading pair, dimmed text and a paper sheet.
 * Each helper passes its control to Красить, which colors it now with the view's palette and keeps
 * a repaint action in _перекраски. ЗадатьПалитру later replays every stored action with a new
 * palette. Subclasses supply Клавиша for keys and Сфокусировать for focus, and every button click
 * runs its action and then calls Сфокусировать.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.Головоломка;
using System;
using System.Collections.Generic;

namespace CybeRio.App.Views.КотДома;

// Экран — панель, которую показывает ГоловоломкаВид. Вид решает, какой
// экран сейчас отображается, а Экран рисует его и отвечает за клавиши
// в своей зоне.
public abstract class Экран : Panel
{
    protected readonly ГоловоломкаВид Вид;
    /// <summary>
    /// One repaint action per Красить call, kept in call order and never removed, so every
    /// helper-built control is recolored on each palette change.
    /// </summary>
    private readonly List<Action<Палитра>> _перекраски = new();

    protected Экран(ГоловоломкаВид вид) => Вид = вид;

    public abstract bool Клавиша(Avalonia.Input.KeyEventArgs e);

    public abstract void Сфокусировать();

    protected Тема Тема => Вид.Тема;
    protected Палитра Палитра => Вид.Палитра;

    protected void Красить<T>(T контрол, Action<T, Палитра> как) where T : Control
    {
        // The action is stored first and then run with the current palette, so a new control is
        // colored at once instead of waiting for the next palette change.
        _перекраски.Add(п => как(контрол, п));
        как(контрол, Вид.Палитра);
    }

    /// <summary>
    /// Overrides should call the base so registered controls still get repainted.
    /// </summary>
    public virtual void ЗадатьПалитру(Палитра п)
    {
        foreach (var смена in _перекраски)
            смена(п);
    }

    protected Button Кнопка(string? текст, Action действие, Control? содержимое = null)
    {
        // A non-null содержимое takes precedence over текст as the button content.
        var кнопка = new Button { Content = (object?)содержимое ?? текст, CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 6), BorderThickness = new Thickness(1), FontSize = 15,
            VerticalAlignment = VerticalAlignment.Center };
        // Refocusing after the action returns keyboard focus to the control the concrete screen
        // chooses.
        кнопка.Click += (_, _) => { действие(); Сфокусировать(); };
        Красить(кнопка, (б, п) =>
        {
            б.Background = п.Кисть("btn");
            б.BorderBrush = п.Кисть("btn-line");
            б.Foreground = п.Кисть("text");
            // These per-button resources replace the theme's hover, pressed and disabled brushes,
            // so each state keeps palette colors.
            б.Resources["ButtonBackgroundPointerOver"] = п.Кисть("btn");
            б.Resources["ButtonBorderBrushPointerOver"] = п.Кисть("ink-soft");
            б.Resources["ButtonForegroundPointerOver"] = п.Кисть("text");
            б.Resources["ButtonBackgroundPressed"] = п.Кисть("chip");
            б.Resources["ButtonBorderBrushPressed"] = п.Кисть("ink-soft");
            б.Resources["ButtonForegroundPressed"] = п.Кисть("text");
            б.Resources["ButtonBackgroundDisabled"] = п.Кисть("btn");
            б.Resources["ButtonBorderBrushDisabled"] = п.Кисть("btn-line");
            б.Resources["ButtonForegroundDisabled"] = п.Кисть("text");
        });
        // The disabled brushes match the normal ones, so an opacity of 0.45 is the only visible
        // sign of a disabled button.
        кнопка.PropertyChanged += (_, e) =>
        {
            if (e.Property == InputElement.IsEnabledProperty)
                кнопка.Opacity = кнопка.IsEnabled ? 1 : 0.45;
        };
        return кнопка;
    }

    // Главная кнопка — залита цветом печати
    protected Button Главная(string текст, Action действие)
    {
        var кнопка = Кнопка(текст, действие);
        // This runs after the repaint that Кнопка registered, so on each palette change the stamp
        // colors overwrite the plain ones; the disabled resources keep the plain colors.
        Красить(кнопка, (б, п) =>
        {
            // Text is dark on the night palette and white otherwise, for contrast against the
            // stamp fill.
            var основа = п.Ночь ? Color.Parse("#10141c") : Colors.White;
            var полоска = new SolidColorBrush(основа);
            б.Background = п.Кисть("stamp");
            б.BorderBrush = п.Кисть("stamp");
            б.Foreground = полоска;
            foreach (var состояние in new[] { "PointerOver", "Pressed" })
            {
                б.Resources["ButtonBackground" + состояние] = п.Кисть("stamp");
                б.Resources["ButtonBorderBrush" + состояние] = п.Кисть("stamp");
                б.Resources["ButtonForeground" + состояние] = полоска;
            }
        });
        return кнопка;
    }

    // Контурный значок — линией цвета текста
    protected Control Значок(string путь, double сторона = 18)
    {
        // The path is drawn unscaled in a 24 by 24 box, and the Viewbox scales that box to
        // сторона; with the default of 18 the scale is 0.75.
        var значок = new Path
        {
            Data = Geometry.Parse(путь),
            StrokeThickness = 2,
            StrokeLineCap = PenLineCap.Round,
            StrokeJoin = PenLineJoin.Round,
            Width = 24, Height = 24,
            Stretch = Stretch.None,
        };
        Красить(значок, (x, п) => x.Stroke = п.Кисть("text"));
        return new Viewbox { Width = сторона, Height = сторона, Child = значок };
    }

    // Заголовок рукописным шрифтом и пометка к нему, чуть наискось.
    protected (TextBlock Головка, TextBlock Пометка) Голова(string заголовок, string пометка)
    {
        var головка = new TextBlock { Text = заголовок, FontFamily = Облик.Рукописный,
            FontSize = 28, FontWeight = FontWeight.Bold, VerticalAlignment = VerticalAlignment.Bottom,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        Красить(головка, (t, п) => t.Foreground = п.Кисть("ink"));

        var пометкаТекст = new TextBlock { Text = пометка, FontFamily = Облик.Рукописный,
            FontSize = 19, VerticalAlignment = VerticalAlignment.Bottom,
            RenderTransform = new RotateTransform(-2), Margin = new Thickness(12, 0, 4, 2) };
        Красить(пометкаТекст, (t, пал) => t.Foreground = пал.Кисть("ink-soft"));

        return (головка, пометкаТекст);
    }

    // Тускло — приглушённый текст для второстепенного
    protected TextBlock Тускло(string текст, double размер = 14)
    {
        var строка = new TextBlock { Text = текст, FontSize = размер, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        Красить(строка, (x, п) => x.Foreground = п.Кисть("text2"));
        return строка;
    }

    // Лист — бумага с полем слева и тенью
    protected Border Лист(Control содержимое, double ширина)
    {
        // A left margin of 52 keeps the content clear of the margin line drawn at 36.
        содержимое.Margin = new Thickness(52, 18, 18, 20);
        // With no height set, the line stretches over the full height of the page.
        var поле = new Rectangle { Width = 1.5, HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(36, 0, 0, 0) };
        Красить(поле, (r, п) => r.Fill = п.Кисть("margin"));

        var страница = new Panel();
        страница.Children.Add(поле);
        страница.Children.Add(содержимое);

        var лист = new Border { Child = страница, Width = ширина,
            HorizontalAlignment = HorizontalAlignment.Center,
            CornerRadius = new CornerRadius(6), Margin = new Thickness(16, 0, 16, 28),
            BoxShadow = BoxShadows.Parse("0 1 2 0 #14000000, 0 10 28 0 #12000000") };
        Красить(лист, (b, п) => b.Background = п.Кисть("paper"));
        return лист;
    }
}
