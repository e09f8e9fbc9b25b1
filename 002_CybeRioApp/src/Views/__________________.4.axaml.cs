using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделСправочников : UserControl {
    public РазделСправочников()
    {
        InitializeComponent();
        // После перечитывания модель возвращает выделение нескольких строк в список.
        DataContextChanged += (_, _) =>
        {
            if (Модель is { } м)
                м.ВыделитьСтроки = строки => { список.SelectedItems?.Clear(); foreach (var с in строки) список.SelectedItems?.Add(с); };
        };
    }

    private СправочникиМодель? Модель => DataContext as СправочникиМодель;

    private void Добавить(object? о, RoutedEventArgs а) => _ = Карточка(Модель, null);

    private void Изменить(object? о, RoutedEventArgs а)
    {
        if (Модель?.Выбрана is { } строка)
            _ = Карточка(Модель, строка.Ид);
    }

    /// <summary>Карточка записи открытого справочника, новой или по ид; ид записанной или null при отмене.</summary>
    internal static async Task<Guid?> Карточка(СправочникиМодель? модель, Guid? ид)
    {
        if (модель is null) return null;
        using КонтекстБазы база = модель.СоздатьКонтекст();
        var карточка = ид is { } есть
            ? ViewModels.КарточкаСправочника.Правка(база, модель.Открыт, есть)
            : ViewModels.КарточкаСправочника.Новая(база, модель.Открыт);
        if (!await РазделСроков.ДиалогПредставления(карточка.Заголовок, new КарточкаСправочника { DataContext = карточка }, карточка.Сохранить))
            return null;
        модель.Перечитать(карточка.Записана);
        return карточка.Записана;
    }

    private async void Архив(object? о, RoutedEventArgs а)
    {
        if (Модель?.Архивировать() is { Удалось: false } итог)
            await РазделСроков.Сказать("", итог);
    }

    private async void Удалить(object? о, RoutedEventArgs а)
    {
        if (Модель is not { Выбрана: { } строка } модель
            || !await РазделСроков.Спросить("Удалить?", $"«{строка.Название}» уйдёт из справочника.", "Удалить"))
            return;
        if (модель.Удалить() is { Удалось: false } итог)
            await РазделСроков.Сказать("", итог);
    }

    private void ВыделениеСменилось(object? о, SelectionChangedEventArgs а)
    {
        if (Модель is { } модель)
            модель.Выделены = список.SelectedItems?.OfType<СтрокаСправочника>().ToList() ?? [];
    }
}
