using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Раздел «Покупки» — товары из чеков за отрезок: сводка, список товаров по сумме или по частоте
/// с изменением цены, а справа — покупки выбранного товара.
/// </summary>
public partial class РазделПокупок : UserControl
{
    public РазделПокупок()
    {
        InitializeComponent();
    }

    /// <summary>Двойной щелчок по строке покупки открывает её запись в ленте.</summary>
    private void ОткрытьЗапись(object? отправитель, TappedEventArgs аргументы)
    {
        // Handles DoubleTapped from any row Grid in the purchase list; the row's DataContext is
        // the purchase line, so a sender without one is ignored.
        if (отправитель is not Control источник || источник.DataContext is not СтрокаПокупкиТовара строка)
            return;
        // Opening needs the section's model; without it the tap does nothing.
        if (DataContext is ПокупкиМодель модель)
            модель.Открыть(строка);
    }

    /// <summary>Стрелка справа от строки открывает ту же запись в ленте.</summary>
    private void ОткрытьЗаписьСтрелкой(object? отправитель, RoutedEventArgs аргументы)
    {
        // The arrow button sits inside the row template; СтрокаСтрелки returns null when no
        // purchase row is found, and then nothing opens.
        var строка = ТаблицаОтчёта.СтрокаСтрелки<СтрокаПокупкиТовара>(отправитель, аргументы);
        if (строка is not null && DataContext is ПокупкиМодель модель)
            модель.Открыть(строка);
    }
}
