using Avalonia.Controls;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Раздел «Дело»: дерево товаров с остатками и заработком за отрезок (разметка РазделДела.axaml).</summary>
public partial class РазделДела : UserControl
{
    public РазделДела() => InitializeComponent();

    private ДелоМодель? Модель => DataContext as ДелоМодель;

    /// <summary>Раскрывает или сворачивает ветвь товаров.</summary>
    private void Переключить(object? о, RoutedEventArgs а)
    {
        if (о is Control { Tag: УзелТовара узел }) Модель?.Переключить(узел);
    }

    /// <summary>Щелчок по шапке столбца: сортировка по его ключу.</summary>
    private void Сортировать(object? о, RoutedEventArgs а)
    {
        if (о is Control { Tag: string ключ }) Модель?.Сортировать(ключ);
    }

    private void Архив(object? о, RoutedEventArgs а) => Показать(Модель?.Архивировать());

    private void Удалить(object? о, RoutedEventArgs а) => Показать(Модель?.Удалить());

    /// <summary>Возражение службы товаров выводится строкой в шапке.</summary>
    private void Показать(CybeRio.Data.ИтогЗаписи? итог) =>
        Ошибка.Text = итог is { Удалось: false } ? string.Join(" ", итог.Возражения.Select(в => в.Текст)) : "";
}
