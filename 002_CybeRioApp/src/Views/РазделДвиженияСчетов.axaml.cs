/*
 * Code-behind for a view whose model is the ДвижениеСчетовМодель found in DataContext. One handler
 * forwards to the model's ПерейтиКСчёту. The other asks for an .xlsx path named after the Отрезок
 * dates, writes Книга() into it, and then offers to open the file.
 */
using System;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделДвиженияСчетов : UserControl
{
    public РазделДвиженияСчетов()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null whenever DataContext is missing or of another type, so both handlers then do nothing.
    /// </summary>
    private ДвижениеСчетовМодель? Модель => DataContext as ДвижениеСчетовМодель;

    private void ПерейтиКСчёту(object? о, RoutedEventArgs а) => Модель?.ПерейтиКСчёту();

    private async void ВExcel(object? о, RoutedEventArgs а)
    {
        ДвижениеСчетовМодель? модель = Модель;
        // The top-level supplies the storage provider; without it or a model, export returns
        // silently.
        TopLevel? родитель = модель is null ? null : TopLevel.GetTopLevel(this);
        if (модель is null || родитель is null) return;
        IStorageProvider s = родитель.StorageProvider;
        FilePickerSaveOptions t = new()
        {
            Title = "Сохранить движение по счетам",
            SuggestedFileName = $"Движение по счетам {модель.Отрезок.С:dd.MM.yyyy}–{модель.Отрезок.По:dd.MM.yyyy}.xlsx",
            DefaultExtension = "xlsx",
            ShowOverwritePrompt = true,
            FileTypeChoices = [new FilePickerFileType("Книга Excel") { Patterns = ["*.xlsx"] }]
        };
        IStorageFile? файл = await s.SaveFilePickerAsync(t);
        // Null means the user cancelled the picker.
        if (файл is null) return;
        try
        {
            // await using closes the stream before the finished book is offered for opening.
            await using Stream h = await файл.OpenWriteAsync();
            модель.Книга().Сохранить(h);
        }
        catch (Exception беда) when (беда is IOException or UnauthorizedAccessException)
        {
            // Only I/O and access errors are shown to the user; the open offer is then skipped.
            await new FAContentDialog { Title = "Файл не сохранился", Content = беда.Message, CloseButtonText = "Понятно" }.ShowAsync();
            return;
        }
        await ГотоваяКнига.ПредложитьОткрыть(файл);
    }
}
