/*
 * Handlers that take the budget movement bound to the sending control and hand it to the view
 * model to edit or delete.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;
using CybeRio.App.ViewModels.Значки;
using CybeRio.Data.Domain;

namespace CybeRio.App.Views;

public partial class РазделДела : UserControl
{
    void ДвижениеДважды(object? s, TappedEventArgs e)
    {
        // Nothing happens if either data context has another type.
        if (((Control)s!).DataContext is ДвижениеБюджета д)
            (DataContext as ДелаВМ)?.ИзменитьДвижение(д);
        // Stops the tap from bubbling to parent controls.
        e.Handled = true;
    }

    void ДвижениеОткрыть(object? s, RoutedEventArgs e)
    {
        if (((Control)s!).DataContext as ДвижениеБюджета is { } д)
            (DataContext as ДелаВМ)?.ИзменитьДвижение(д);
    }

    void ДвижениеУдалить(object? s, RoutedEventArgs e)
    {
        if (((Control)s!).DataContext as ДвижениеБюджета is { } д)
            _ = (DataContext as ДелаВМ)?.УдалитьДвижениеAsync(д);
    }
}
