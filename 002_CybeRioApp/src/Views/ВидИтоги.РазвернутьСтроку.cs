/*
 * Code-behind for ВидИтоги: its handlers take the ОтчётныйУзел bound to the event's source control
 * and either toggle that row or open it through the view model.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Экран операционного отчёта: далее — кино.
/// Таблица иерархическая: разворот лежит на строке, её видно на любом ряду.
/// </summary>
public partial class ВидИтоги : UserControl
{
    public ВидИтоги()
    {
        InitializeComponent();
    }

    private void РазвернутьСтроку(object? отправитель, RoutedEventArgs аргументы)
    {
        if (аргументы.Source is Control { DataContext: ОтчётныйУзел строка })
            строка.Переключить();
    }

    /// <summary>
    /// Returns on a tap that is already handled and marks its own tap handled, so later handlers of
    /// the same tap skip it.
    /// </summary>
    private void ОткрытьСтроку(object? отправитель, TappedEventArgs аргументы)
    {
        // Две строки встали одним mouse-down; превращённая scroller'ом в click
        // разворачивает её заново вторым переключением — обе записи ушли бы в лишний экран.
        if (аргументы.Handled ||
            (аргументы.Source as Control)?.DataContext is not ОтчётныйУзел строка) return;
        аргументы.Handled = true;
        // Without a ВидМодель DataContext the tap is still consumed but nothing opens.
        if (DataContext is ВидМодель модель) модель.Открыть(строка);
    }
}
