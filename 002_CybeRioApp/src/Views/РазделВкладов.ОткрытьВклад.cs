using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Раздел «Вклады»: таблица «Отчёт по вкладам».</summary>
public partial class РазделВкладов : UserControl
{
    public РазделВкладов()
    {
        // Loading the markup first is required: the FindControl lookups below return controls only
        // after the XAML has been loaded.
        AvaloniaXamlLoader.Load(this);

        // Enter в строке-вкладе = нажатие «Открыть»: вызывает тот же вход, что и кнопкой
        ТаблицаОтчёта.ОткрыватьПоEnter<СтрокаВклада>(список: this.FindControl<ListBox>("ТаблицаВкладов"),
            открыть: с => (DataContext as ВкладыМодель)?.Открыть(с));
        // The projected income table gets the same Enter handling, so pressing Enter on one of its
        // rows opens the deposit just as in the report.
        ТаблицаОтчёта.ОткрыватьПоEnter<СтрокаВкладаДоходности>(список: this.FindControl<ListBox>("ТаблицаДоходности"),
            открыть: с => (DataContext as ВкладыМодель)?.Открыть(с));
        ТаблицаОтчёта.ОткрыватьПоEnter<СтрокаБанка>(список: this.FindControl<ListBox>("ТаблицаБанков"),
            открыть: с => (DataContext as ВкладыМодель)?.Открыть(с));
    }

    /// <summary>Двойной щелчок по строке-вкладу открывает вклад.</summary>
    private void ОткрытьВклад(object? отправитель, TappedEventArgs аргументы)
    {
        // The row's type is checked before opening, so a tap on a control bound to some other data
        // does nothing.
        if (отправитель is Control { DataContext: СтрокаВклада строка }
            && DataContext is ВкладыМодель модель)
        {
            модель.Открыть(строка);
        }
    }

    /// <summary>Двойной щелчок по строке таблицы прогнозируемого дохода открывает вклад.</summary>
    private void ОткрытьВкладДоходности(object? отправитель, TappedEventArgs аргументы)
    {
        if (отправитель is Control { DataContext: СтрокаВкладаДоходности строка }
            && DataContext is ВкладыМодель модель)
        {
            модель.Открыть(строка);
        }
    }

    /// <summary>Двойной щелчок по строке-банку открывает паспорт банка.</summary>
    private void ОткрытьБанк(object? отправитель, TappedEventArgs аргументы)
    {
        if (отправитель is Control { DataContext: СтрокаБанка строка }
            && DataContext is ВкладыМодель модель)
        {
            модель.Открыть(строка);
        }
    }

    /// <summary>Кнопка ▸ в активном списке вкладов — то же, что Enter в строке.</summary>
    private void ОткрытьВкладСтрелкой(object? отправитель, RoutedEventArgs аргументы)
    {
        // The row comes from the arrow button through СтрокаСтрелки; when it yields no deposit
        // row, nothing is opened.
        if (ТаблицаОтчёта.СтрокаСтрелки<СтрокаВклада>(отправитель, аргументы) is { } строка
            && DataContext is ВкладыМодель модель)
        {
            модель.Открыть(строка);
        }
    }
#if ПОВТОР // другая версия; построено: Названия_ШаблонаВкладов (РазделВкладов.cs), кнопка «Заполнить из названий» в РазделВкладов.axaml

    /// <summary>«Заполнить из названий» (локальная функция, без LLM).
    /// Диалог подтверждает; после обновления пересоздаём вкладки от текущей даты.</summary>
    private async void ЗаполнитьИзНазваний(object? отправитель, RoutedEventArgs аргументы)
    {
        // The handler is async void because it is an event handler, so an exception from the
        // awaited call is not returned to any caller.
        await Страницы.ЗаполнитьИзНазванийСПодтверждениемAsync();
    }
#endif
}
