using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Перевод денег с одного счёта на другой — парой записей, своя карточка, не расход и не доход.
/// Сумма «пришло», если переводите в другой валюте счёта. Банк взял комиссию — вносится отдельным
/// расходом рядом, одной группой: так перевод и комиссия сверяются с выпиской.
/// </summary>
public partial class ДиалогПеревода : UserControl
{
    public ДиалогПеревода()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void ДатаСегодня(object? sender, RoutedEventArgs e)
        => (DataContext as ЭлементЖурнала)?.ПодставитьСегодняшнююДату();

    private void ВремяСейчас(object? sender, RoutedEventArgs e)
        => (DataContext as ЭлементЖурнала)?.ПодставитьСейчас();

    private void ПодставитьКурс(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ЭлементЖурнала vm)
        {
            decimal? курс = vm.КурсИзСоседа;
            // With no neighbouring rate nothing is written, so a rate the user typed is kept.
            if (курс != null) vm.КурсТекст = vm.КурсПечать(курс);
        }
    }

    private void ВзятьВсё(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ЭлементЖурнала vm)
            vm.РасходСуммаСырой = vm.ОстатокПодПолемРасхода ?? "";
    }

    private void ПоменятьМестами(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ЭлементЖурнала vm)
            vm.ПоменятьРасходДоход();
    }

    /// <summary>
    /// async void because it is a click handler.
    /// </summary>
    private async void ПоказатьКомиссию(object? sender, RoutedEventArgs e)
    {
        // Without this view model there is nothing to show or scroll.
        if (DataContext is not ЭлементЖурнала vm)
            return;

        vm.КомиссияВидна = true;
        // Runs at Loaded priority so the commission block just made visible is measured first;
        // scrolling earlier would stop short of it.
        await Dispatcher.UIThread.InvokeAsync(() => Прокрутка.ScrollToEnd(), DispatcherPriority.Loaded);
    }
}
