/*
 * Click handlers for РазделГлавной buttons; each takes its data item from the clicked button's Tag
 * and ignores clicks whose Tag is another type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    private void ПереключитьСписок(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: ГлавнаяНапоминания список })
            список.ПеренестиСписком();
    }

    private void КНапоминанию(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: ЗаписьНапоминания з })
        {
            // If КРаздел is null, nothing navigates, but the click is still marked handled.
            КоординаторПереходов.КРаздел?.Invoke(з.Раздел);
            e.Handled = true;
        }
    }

    private void СкрытьНапоминание(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: ЗаписьНапоминания з })
        {
            // Only the record's three flags are cleared here; the record is not removed from any
            // collection.
            з.МожноПеренести = false;
            з.МожноПровести = false;
            з.Пружина = false;
            e.Handled = true;
        }
    }
}
