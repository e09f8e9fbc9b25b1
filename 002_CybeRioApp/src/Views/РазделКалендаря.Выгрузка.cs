using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКалендаря
{
    public РазделКалендаря()
    {
        InitializeComponent();
        // Новое правило поверх несохранённой карточки — только с согласия.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is КалендарьМодель м)
                м.Страж = () => РазделСроков.Спросить("Бросить правки?", $"В карточке «{м.Название}» есть несохранённые правки — они пропадут.", "Бросить");
        };
    }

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
