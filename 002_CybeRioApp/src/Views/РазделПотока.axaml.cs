/*
 * Forwards user actions in the flow section to its ПотокМодель: chart clicks, the month table's
 * Enter and arrow buttons, diagram branch clicks and toolbar buttons. The model is read from
 * DataContext each time an event fires, so every handler does nothing while no ПотокМодель is set.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделПотока : UserControl
{
    public РазделПотока()
    {
        InitializeComponent();
        var график = this.FindControl<ГрафикПотока>("График")!;
        var таблица = this.FindControl<ListBox>("ТаблицаМесяцев")!;
        ТаблицаОтчёта.ОткрыватьПоEnter<СтрокаПотока>(таблица, с => (DataContext as ПотокМодель)?.Открыть(с));
        график.МесяцНажат += (_, номер) => (DataContext as ПотокМодель)?.ОткрытьНаГрафике(номер);

        // МесяцВыбран only selects a month. The flow block is scrolled into view only when
        // ВыбратьНаГрафике returns true. The scroll is posted at Background priority so it runs
        // after work already queued at higher priority.
        график.МесяцВыбран += (_, номер) =>
        {
            if (DataContext is ПотокМодель модель && модель.ВыбратьНаГрафике(номер))
                Dispatcher.UIThread.Post(() => this.FindControl<Border>("БлокПотока")?.BringIntoView(),
                    DispatcherPriority.Background);
        };

        var диаграмма = this.FindControl<ДиаграммаПотока>("ПотокПериода")!;
        диаграмма.ВеткаЩёлкнута += ветка => (DataContext as ПотокМодель)?.ПереключитьВетку(ветка);
    }

    private void СброситьОтбор(object? о, RoutedEventArgs а) =>
        (DataContext as ПотокМодель)?.Отбор.Сбросить();

    private void СкрытьПоток(object? отправитель, RoutedEventArgs аргументы) =>
        (DataContext as ПотокМодель)?.СкрытьПоток();

    private void ОткрытьМесяц(object? отправитель, TappedEventArgs аргументы)
    {
        if (отправитель is Control { DataContext: СтрокаПотока строка } && DataContext is ПотокМодель модель)
            модель.Открыть(строка);
    }

    private void ПоказатьВсёВремя(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is ПотокМодель модель) модель.Охват = ОхватПотока.ВсёВремя;
    }

    private void ОткрытьМесяцСтрелкой(object? отправитель, RoutedEventArgs аргументы)
    {
        if (ТаблицаОтчёта.СтрокаСтрелки<СтрокаПотока>(отправитель, аргументы) is { } строка
            && DataContext is ПотокМодель модель)
        {
            // The row becomes the selection before it is opened, so the table's highlight matches
            // the opened month.
            модель.Выбранная = строка;
            модель.Открыть(строка);
        }
    }
}
