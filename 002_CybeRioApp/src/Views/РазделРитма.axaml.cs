using Avalonia.Controls;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Раздел ритма — календарная карта дней. Что показывать и текущие
/// отборы хранятся в <see cref="РитмМодель"/>; здесь проброс событий карты
/// и нажатий кнопок в модель.
/// </summary>
public partial class РазделРитма : UserControl
{
    public РазделРитма()
    {
        InitializeComponent();
        // Handlers read DataContext when the event fires, so they follow a later model swap; with
        // no model the event is dropped.
        Карта.Наведён += дата => (DataContext as РитмМодель)?.Навести(дата);
        Карта.Открыт += дата => (DataContext as РитмМодель)?.ОткрытьДень(дата);
        Карта.Выделено += дни =>
        {
            if (DataContext is not РитмМодель модель) return;
            // A null range means the map cleared its selection.
            if (дни is { } диапазон)
            {
                // Модель не приняла диапазон — снимаем выделение на карте.
                if (!модель.ВыделитьДиапазон(диапазон.Item1, диапазон.Item2)) Карта.СнятьВыделение();
            }
            else модель.СнятьДиапазон();
        };
    }

    private void ДиапазонВЛенту(object? sender, RoutedEventArgs e) =>
        (DataContext as РитмМодель)?.ОткрытьДиапазон();

    private void СнятьДиапазон(object? sender, RoutedEventArgs e)
    {
        Карта.СнятьВыделение();
        (DataContext as РитмМодель)?.СнятьДиапазон();
    }

    private void СнятьОтбор(object? sender, RoutedEventArgs e) =>
        (DataContext as РитмМодель)?.СнятьОтбор();

    private void ВЛенту(object? sender, RoutedEventArgs e)
    {
        // Each phrase button's Tag is bound in the markup to its own phrase item.
        if (sender is Button кнопка && кнопка.Tag is ФразаРитма фраза)
            (DataContext as РитмМодель)?.Открыть(фраза);
    }
}
