using Avalonia.Controls;
using Avalonia.Interactivity;

namespace CybeRio.App.Views;

/// <summary>Карточка записи справочника: разметка в КарточкаСправочника.axaml.</summary>
public partial class КарточкаСправочника : UserControl
{
    public КарточкаСправочника() => InitializeComponent();

    private ViewModels.КарточкаСправочника? Модель => DataContext as ViewModels.КарточкаСправочника;

    private void ДобавитьЦену(object? о, RoutedEventArgs а) => Модель?.ДобавитьЦену();

    private void УбратьЦену(object? о, RoutedEventArgs а)
    {
        if ((о as Control)?.Tag is ViewModels.СтрокаЦены строка) Модель?.УбратьЦену(строка);
    }

    private void УбратьАватар(object? о, RoutedEventArgs а) => Модель?.УбратьАватар();

    private async void ЗагрузитьКурсы(object? о, RoutedEventArgs а)
    {
        if (Модель is { } модель) await модель.ЗагрузитьКурсы();
    }
}
