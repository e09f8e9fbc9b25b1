/*
 * City screen: a heading, the КартаГорода map in a tinted frame, and a wrap row with one button
 * per building in the map's order. Both map clicks and buttons go through Войти, which ignores
 * buildings not in the "готово" state. Button labels and enabled flags are read once, when the
 * screen is built. On a palette change the map is redrawn as well as the registered controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.Головоломка;
using System.Linq;

namespace CybeRio.App.Views.КотДома;

// Город: карта зданий по порядку, под ней ряд кнопок — по одной на здание.
// Войти можно только в готовое здание.
public sealed class ЭкранГорода : Экран
{
    private readonly КартаГорода _карта;
    private readonly System.Collections.Generic.List<Button> _кнопки;

    public ЭкранГорода(ГоловоломкаВид вид) : base(вид)
    {
        var заголовок = Голова("Город", Тема.Сообщение("городПометка"));

        var шапка = new DockPanel { Margin = new Thickness(0, 0, 0, 12), MinHeight = 34 };
        DockPanel.SetDock(заголовок.Пометка, Dock.Right);
        шапка.Children.Add(заголовок.Пометка);
        шапка.Children.Add(заголовок.Головка);

        var содержимое = new StackPanel();
        содержимое.Children.Add(шапка);

        _карта = new КартаГорода(вид);
        _карта.ЩелчокПоЗданию += Войти;
        var полотно = new Border { Child = _карта, CornerRadius = new CornerRadius(10),
            Padding = new Thickness(4, 8, 4, 0) };
        Красить(полотно, (b, п) =>
        {
            // Each channel is 74% page and 26% wood; for example, page R 250 and wood R 150 give
            // 185 + 39 = 224, with the byte cast dropping any fraction.
            var р = п.Цвет("page");
            var д = п.Цвет("wood");
            b.Background = new SolidColorBrush(Color.FromRgb(
                (byte)(р.R * 0.74 + д.R * 0.26), (byte)(р.G * 0.74 + д.G * 0.26), (byte)(р.B * 0.74 + д.B * 0.26)));
        });
        содержимое.Children.Add(полотно);

        var ряд = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
        _кнопки = new System.Collections.Generic.List<Button>();
        foreach (var здание in _карта.ПоПорядку)
        {
            var состояние = _карта.Состояние(здание.Id);
            // The id is copied into a local that the click closure captures.
            var id = здание.Id;
            Control содержимоеКнопки;
            // An unready building shows its name and a dimmed status string from the map; a ready
            // one shows its name with the enter label.
            if (состояние != "готово")
            {
                var стопка = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
                стопка.Children.Add(new TextBlock { Text = здание.Название });
                var тускло = Тускло(_карта.Строка(здание), 12);
                стопка.Children.Add(тускло);
                содержимоеКнопки = стопка;
            }
            else
            {
                содержимоеКнопки = new TextBlock { Text = здание.Название + " — " + Тема.Сообщение("городВойти") };
            }
            var кнопка = Кнопка((string?)null, () => Войти(id), содержимоеКнопки);
            кнопка.IsEnabled = состояние == "готово";
            кнопка.Margin = new Thickness(0, 0, 8, 8);
            _кнопки.Add(кнопка);
            ряд.Children.Add(кнопка);
        }
        содержимое.Children.Add(ряд);

        var подсказка = Тускло("Город растёт: пройденное здание стоит на листе с печатью, следующее пока чертёж, остальные — наброски карандашом. Щёлкните по дому, чтобы войти.");
        подсказка.Margin = new Thickness(0, 8, 0, 0);
        содержимое.Children.Add(подсказка);

        Children.Add(Лист(содержимое, вид.ШиринаЛиста));
    }

    private void Войти(string id)
    {
        // Map clicks can reach unready buildings, so the guard is repeated here.
        if (_карта.Состояние(id) != "готово")
            return;   // недостроенное здание не входится
        // Floor and cat are reset only when switching buildings; entering the same building again
        // keeps them.
        if (Вид.ТекущееЗдание != id)
        {
            Вид.ТекущееЗдание = id;
            Вид.ТекущийЭтаж = 1;   // в другое здание — с начальной площадки
            Вид.КотВКоридоре = null;
        }
        // Запертый дом сначала открывает замок.
        if (id == "дом" && Вид.ЗамокНужен)
        {
            // The plan is not opened in this case.
            Вид.ОткрытьЗамок();
            return;
        }
        Вид.ОткрытьПлан();
    }

    public override void ЗадатьПалитру(Палитра п)
    {
        base.ЗадатьПалитру(п);
        // The map is not registered through Красить, so it is invalidated to redraw with the new
        // palette.
        _карта.InvalidateVisual();
    }

    /// <summary>
    /// Focuses the first enabled button; if none is enabled, nothing is focused.
    /// </summary>
    public override void Сфокусировать()
        => _кнопки.FirstOrDefault(к => к.IsEnabled)?.Focus();

    // Enter — войти в дом.
    public override bool Клавиша(Avalonia.Input.KeyEventArgs e)
    {
        // Enter always targets "дом", whatever is focused.
        if (e.Key != Avalonia.Input.Key.Enter)
            return false;
        Войти("дом");
        // The key is reported as handled even when Войти returns early.
        return true;
    }
}
