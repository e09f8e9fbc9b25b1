/*
 * Code-behind for a budget section control whose buttons and keyboard shortcuts forward to the
 * view model taken from DataContext. Every handler does nothing when that model is absent.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделБюджета : UserControl
{
    public РазделБюджета() { InitializeComponent(); }

    private void Назад(object? s, RoutedEventArgs e) => МодельВькладки?.Шагни(-1);
    private void Вперёд(object? s, RoutedEventArgs e) => МодельВькладки?.Шагни(+1);
    private void Сегодняшний(object? s, RoutedEventArgs e) => МодельВькладки?.СегодняшнийМесяц(null, null);

    private void ВыбратьСостав(object? s, RoutedEventArgs e) => МодельВькладки?.ОткрытьСоставБюджета();
    private void ИзОбычного(object? s, RoutedEventArgs e) => МодельВькладки?.ЗаполнитьИзОбычного();
    private void ИзПрошлого(object? s, RoutedEventArgs e) => МодельВькладки?.КопироватьИзПрошлого();
    private void Стереть(object? s, RoutedEventArgs e) => МодельВькладки?.СтеретьПлан();
    private void ПеренестиОстатки(object? s, RoutedEventArgs e) => МодельВькладки?.ПеренестиОстатки();
    private void ОтменитьПеренос(object? s, RoutedEventArgs e) => МодельВькладки?.ОтменитьПеренос();

    /// <summary>
    /// The `as` cast yields null for a missing or different DataContext, which turns each `?.` call
    /// above into a no-op.
    /// </summary>
    private МодельРазделаБюджета? МодельВькладки => DataContext as МодельРазделаБюджета;

    protected override void OnKeyDown(KeyEventArgs e)
    {
        var м = МодельВькладки;
        // Keys from a source that ТекстовоеПоле accepts, or arriving with no model bound, go
        // straight to base handling.
        if(ТекстовоеПоле(e.Source) || м is null) { base.OnKeyDown(e); return; }
        switch(e.Key) {
        // Left and Right step only while ВыбранКруг is true; otherwise the key stays unhandled and
        // reaches the base call below.
        case Key.Left: if(м.ВыбранКруг) { м.Шагни(-1); e.Handled = true; } break;
        case Key.Right: if(м.ВыбранКруг) { м.Шагни(+1); e.Handled = true; } break;
        case Key.Home: м.СегодняшнийМесяц(null, null); e.Handled = true; break;
        // The copy shortcut counts as handled only when КопироватьЛенту returns true.
        case Key.C when e.KeyModifiers.HasFlag(КупитьМенюПриложения.Модификатор): if(м.Лента.КопироватьЛенту(this))
        {
            e.Handled = true;
        }
        break;
        }
        if(!e.Handled) { base.OnKeyDown(e); }
    }
}
