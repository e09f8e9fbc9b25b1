/*
 * Builds the puzzle view. It loads the built-in theme, bank, shop and town, appends bank and shop
 * rooms to the levels when their flags allow, and restores saved progress and settings. Then it
 * assembles a header with the cat icon, title and buttons above a scrollable screen area inside a
 * theme scope, repaints, and opens the first screen.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using CybeRio.Головоломка;

namespace CybeRio.App.Views.КотДома;

// Сборка вида: тема, уровни дома, банка и магазина, сохранённые
// пометки; шапка с котом, названием и кнопками; первый экран.
public sealed partial class ГоловоломкаВид
{
    private readonly Button[] _кнопкиШапки;
    private readonly Button _кнопкаТемы;
    private readonly Button _кнопкаАнимации;

    public ГоловоломкаВид(TopLevel верх)
    {
        _верх = верх;
        Тема = Тема.Встроенная();
        Банк = Банк.Встроенный();
        Магазин = Магазин.Встроенный();
        Город = Город.Встроенный();
        Уровни = Тема.ВстроенныеУровни();
        // Bank rooms are added before shop rooms, so the level order is theme levels, then bank,
        // then shop.
        if (БанкВПрограмме) Уровни.AddRange(Банк.Комнаты);
        if (МагазинВПрограмме) Уровни.AddRange(Магазин.Комнаты);

        var сохранено = Настройки.КотДома.Прочитать();
        _выборТемы = сохранено.Тема;
        // The collection expressions and constructor build new collections, so the view does not
        // share them with the settings object that was read.
        _рекорды = new(сохранено.Рекорды);
        _пройдено = [.. сохранено.Пройдено];
        _знакомые = [.. сохранено.Знакомые];
        _замокОткрыт = сохранено.ЗамокОткрыт;
        ТекущееЗдание = "дом";
        ТекущийЭтаж = 1;
        Клетка = Облик.Клетка;
        // Page width is the field width in cells plus a fixed 164; for example, a cell of 40 and a
        // field width of 8 give 484.
        ШиринаЛиста = Клетка * Тема.Поле.Ширина + 164;

        _котШапки = new КотЗначок(Тема, () => Палитра, 34) { VerticalAlignment = VerticalAlignment.Center };
        _название = new TextBlock { Text = Тема.Название, FontFamily = Облик.Рукописный, FontSize = 30,
            FontWeight = FontWeight.Bold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
        _кнопкаТемы = КнопкаШапки("", СменитьТему);
        _кнопкаАнимации = КнопкаШапки("", () => ЗадатьАнимацию(!Анимация));
        _кнопкиШапки = [_кнопкаТемы, _кнопкаАнимации, КнопкаШапки("Закрыть", () => Закрыть?.Invoke())];

        var кнопки = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        foreach (var б in _кнопкиШапки) кнопки.Children.Add(б);
        var шапка = new DockPanel { Margin = new Thickness(16, 12, 16, 12) };
        // The buttons are docked to the right, and the title stack, added last, fills the
        // remaining header space.
        DockPanel.SetDock(кнопки, Dock.Right);
        шапка.Children.Add(кнопки);
        шапка.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Children = { _котШапки, _название } });
        _экран = new ContentControl();
        var тело = new DockPanel();
        DockPanel.SetDock(шапка, Dock.Top);
        тело.Children.Add(шапка);
        тело.Children.Add(new ScrollViewer { Content = _экран });
        _страница = new Border { Child = тело, CornerRadius = new CornerRadius(8) };
        _тема = new ThemeVariantScope { Child = _страница };
        Content = _тема;
        Перекрасить();
        // Passing false for записать applies the saved animation setting without writing it back.
        ЗадатьАнимацию(сохранено.Анимация, записать: false);

        AddHandler(KeyDownEvent, Клавиша, RoutingStrategies.Tunnel);
        // Клетка следует за окном, пока вид на экране.
        EventHandler<SizeChangedEventArgs> поРазмеру = (_, _) => ПодогнатьКлетку();
        // The handler is kept in a local variable so that detaching removes the same delegate that
        // was attached.
        AttachedToVisualTree += (_, _) => { if (_верх is not null) _верх.SizeChanged += поРазмеру; };
        DetachedFromVisualTree += (_, _) => { if (_верх is not null) _верх.SizeChanged -= поРазмеру; };

        // Без города запертый дом начинается с замка; иначе замок — при входе в дом.
        if (!ГородВключён && ЗамокНужен) ОткрытьЗамок();
        else ОткрытьГород();
    }
}
