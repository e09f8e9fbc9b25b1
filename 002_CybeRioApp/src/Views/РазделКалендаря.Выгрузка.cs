using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКалендаря
{
    public РазделКалендаря() => InitializeComponent();

    /// <summary>«В календарь (.ics)»: диалог выгрузки сроков раздела.</summary>
    private async void Выгрузить(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is КалендарьМодель м)
            await ДиалогВыгрузкиКалендаря.Показать(this, м.СоздатьКонтекст, м.ИмяБазы);
    }

    /// <summary>Новое напоминание о платеже; после сохранения список перечитывается.</summary>
    private async void НовоеНапоминание(object? о, RoutedEventArgs а)
    {
        if (DataContext is КалендарьМодель м && await ДиалогНапоминанияПлатежа.Показать(м.СоздатьКонтекст))
            м.Перечитать();
    }
}
