/*
 * Handles clicks on the filter panel by passing them to the ОтборОтчётаМодель in DataContext,
 * either calling ОтметитьВсе with two flags or calling Сбросить; any other DataContext makes every
 * handler do nothing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class ПанельОтбора : UserControl
{
    public ПанельОтбора()
    {
        InitializeComponent();
    }

    /// <summary>
    /// This is read again on each click, so the handlers use the current DataContext even if it
    /// changed after construction.
    /// </summary>
    private ОтборОтчётаМодель? Модель => DataContext as ОтборОтчётаМодель;

    /// <summary>
    /// The first flag is true for the Счета handlers and false for the Кто handlers. The second
    /// flag is true for Все and false for НиОдного.
    /// </summary>
    private void ВсеСчета(object? о, RoutedEventArgs а) => Модель?.ОтметитьВсе(true, true);

    private void НиОдногоСчёта(object? о, RoutedEventArgs а) => Модель?.ОтметитьВсе(true, false);

    private void ВсеКто(object? о, RoutedEventArgs а) => Модель?.ОтметитьВсе(false, true);

    private void НиОдногоКто(object? о, RoutedEventArgs а) => Модель?.ОтметитьВсе(false, false);

    private void Сбросить(object? о, RoutedEventArgs а) => Модель?.Сбросить();
}
