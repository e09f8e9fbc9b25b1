/*
 * Forwards clicks on a directory-record card to the view model held in DataContext. The avatar
 * picker alone does its own work: it reads a chosen image file's bytes and passes them to the
 * model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;

namespace CybeRio.App.Views;

/// <summary>Карточка записи справочника: разметка в КарточкаСправочника.axaml.</summary>
public partial class КарточкаСправочника : UserControl
{
    public КарточкаСправочника() => InitializeComponent();

    /// <summary>
    /// The as cast gives null when DataContext holds anything else, so handlers that use ?. then do
    /// nothing.
    /// </summary>
    private ViewModels.КарточкаСправочника? Модель => DataContext as ViewModels.КарточкаСправочника;

    private void ДобавитьЦену(object? о, RoutedEventArgs а) => Модель?.ДобавитьЦену();

    private void УбратьЦену(object? о, RoutedEventArgs а)
    {
        // The price row to remove comes from the clicked control's Tag; a click whose Tag is not a
        // price row is ignored.
        if ((о as Control)?.Tag is ViewModels.СтрокаЦены строка) Модель?.УбратьЦену(строка);
    }

    private void СнятьЗначок(object? о, RoutedEventArgs а) => Модель?.СнятьЗначок();

    /// <summary>«Выбрать файл…»: картинка участника из файла; непригодную карточка называет сразу (Беда).</summary>
    private async void ВыбратьАватар(object? о, RoutedEventArgs а)
    {
        // Also stops when the card has no top level with a storage provider, so no dialog can
        // open.
        if (Модель is not { } модель || TopLevel.GetTopLevel(this)?.StorageProvider is not { } провайдер) return;
        var файлы = await провайдер.OpenFilePickerAsync(new()
        {
            Title = "Картинка участника",
            AllowMultiple = false,
            FileTypeFilter = [new("Картинка") { Patterns = ["*.png", "*.jpg", "*.jpeg", "*.bmp", "*.gif", "*.webp"] }],
        });
        // A cancelled dialog gives an empty list, and a file without a local path is skipped.
        if (файлы.Count > 0 && файлы[0].TryGetLocalPath() is { } путь)
        {
            // Запертый или нечитаемый файл называем, а не роняем программу.
            try { модель.ПоставитьАватар(await System.IO.File.ReadAllBytesAsync(путь)); }
            catch (Exception беда) { await Занятость.Сказать(this, "Не получилось", "Картинка не открылась: " + беда.Message); }
        }
    }

    private void УбратьАватар(object? о, RoutedEventArgs а) => Модель?.УбратьАватар();

    private async void ЗагрузитьКурсы(object? о, RoutedEventArgs а)
    {
        if (Модель is { } модель) await модель.ЗагрузитьКурсы();
    }
}
