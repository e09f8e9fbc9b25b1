/*
 * Event handlers for the projects tree. Toolbar and menu actions call the ПроектыМодель found in
 * DataContext. Creating and renaming first ask for a name in a dialog, then write through
 * СлужбаПроектов on a context that is created and disposed per call. Every ИтогЗаписи result
 * passes through Показать, which puts the objections on the tree's tooltip after a failure and
 * clears the tooltip otherwise.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Раздел «Проекты»: дерево проектов с итогами (строится в коде, см. РазделПроектов.17 и .18).</summary>
public partial class РазделПроектов : UserControl
{
    public РазделПроектов() => InitializeComponent();

    private ПроектыМодель? Модель => DataContext as ПроектыМодель;

    /// <summary>Возражение службы проектов выводится в подсказке и строке состояния дерева.</summary>
    private void Показать(ИтогЗаписи? итог) =>
        ToolTip.SetTip(Дерево, итог is { Удалось: false } ? string.Join(" ", итог.Возражения.Select(в => в.Текст)) : null);

    private void Переключить(object? о, RoutedEventArgs а)
    {
        // The sender's Tag carries the tree node; a sender without one is ignored.
        if (о is Control { Tag: УзелПроекта узел }) Модель?.Переключить(узел);
    }

    /// <summary>Спрашивает название проекта; null — отказ.</summary>
    private static async Task<string?> СпроситьНазвание(string заголовок, string название)
    {
        var поле = new TextBox { Text = название, MinWidth = 320 };
        var диалог = new ContentDialog
        {
            Title = заголовок, Content = поле,
            PrimaryButtonText = "Сохранить", CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Only the primary button yields a name, and a null text becomes an empty string. Any
        // other dialog result returns null, which callers treat as cancel.
        return await диалог.ShowAsync() == ContentDialogResult.Primary ? поле.Text ?? string.Empty : null;
    }

    /// <summary>Новый проект внутри выбранного (или в корне).</summary>
    private async void Добавить(object? о, RoutedEventArgs а)
    {
        // The new project goes under the selected node, or into the root when nothing is selected.
        if (Модель is not { } м || await СпроситьНазвание("Новый проект", string.Empty) is not { } название) return;
        using var база = м.СоздатьКонтекст();
        var итог = new СлужбаПроектов(база).Создать(название, м.Выбранный?.Ид);
        // The tree is reread only on success, but Показать runs in both cases, so a stale
        // objection tooltip is cleared.
        if (итог.Удалось) м.Перечитать();
        Показать(итог);
    }

    /// <summary>Переименование выбранного проекта; цвет и примечание остаются прежними.</summary>
    private async void Изменить(object? о, RoutedEventArgs а)
    {
        if (Модель is not { Выбранный: { } узел } м
            || await СпроситьНазвание("Проект", узел.Название) is not { } название) return;
        using var база = м.СоздатьКонтекст();
        // Цвет and Примечание are read from the database and passed back unchanged, so only the
        // name changes.
        var проект = база.Проекты.First(п => п.Ид == узел.Ид);
        var итог = new СлужбаПроектов(база).Изменить(узел.Ид, название, проект.Цвет, проект.Примечание);
        if (итог.Удалось) м.Перечитать(узел.Ид);
        Показать(итог);
    }

    /// <summary>
    /// A double-click reuses the rename path; TappedEventArgs is passed where RoutedEventArgs is
    /// expected.
    /// </summary>
    private void ДвойнойЩелчок(object? о, TappedEventArgs а) => Изменить(о, а);
    private void Закрыть(object? о, RoutedEventArgs а) => Показать(Модель?.Закрыть());
    private void Удалить(object? о, RoutedEventArgs а) => Показать(Модель?.Удалить());
    /// <summary>
    /// Сдвинуть takes the direction as a step: -1 moves the project up among its siblings, and 1
    /// moves it down.
    /// </summary>
    private void Поднять(object? о, RoutedEventArgs а) => Показать(Модель?.Сдвинуть(-1));
    private void Опустить(object? о, RoutedEventArgs а) => Показать(Модель?.Сдвинуть(1));
    private void ПоАлфавиту(object? о, RoutedEventArgs а) => Модель?.ПоАлфавиту();
    /// <summary>
    /// The flag tells СвернутьВсё which way to go: true collapses and false expands.
    /// </summary>
    private void СвернутьВсё(object? о, RoutedEventArgs а) => Модель?.СвернутьВсё(true);
    private void РазвернутьВсё(object? о, RoutedEventArgs а) => Модель?.СвернутьВсё(false);

    private void СвернутьВетвь(object? о, RoutedEventArgs а)
    {
        if (Модель is { Выбранный: { } узел } м) м.СвернутьВетвь(узел, true);
    }

    private void РазвернутьВетвь(object? о, RoutedEventArgs а)
    {
        if (Модель is { Выбранный: { } узел } м) м.СвернутьВетвь(узел, false);
    }

    /// <summary>
    /// The returned task is discarded, so the handler returns without waiting for undo or redo to
    /// finish.
    /// </summary>
    private void ОтменитьПоследнее(object? о, RoutedEventArgs а) => _ = ОтменаВОкне.Отменить(this, ОткудаОтмена.Меню);
    private void ПовторитьОтменённое(object? о, RoutedEventArgs а) => _ = ОтменаВОкне.Повторить(this, ОткудаОтмена.Меню);
}
