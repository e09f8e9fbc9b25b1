/*
 * Saves an .xlsx workbook to a file the user picks in the window's save dialog, and builds a
 * credit report workbook for one account. Отчёт opens a database context and fills the workbook
 * from the loan service's report. It then names the file from the report title and today's date
 * and hands off to Сохранить. Failures and the finished result go to an optional callback, or else
 * appear as a dialog or an offer to open the file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.Data;
using CybeRio.Data.Выгрузка;
using CybeRio.Data.Кредиты;

namespace CybeRio.App.Views;

/// <summary>
/// Сборка и сохранение книги кредита — <c>.xlsx</c>.
/// </summary>
public static class КнигаКредита
{
    public static async Task Сохранить(Control откуда, КнигаXlsx книга, string имя, Action<string, string>? итог = null)
    {
        // Without a top-level window there is no storage provider, so nothing happens.
        if (TopLevel.GetTopLevel(откуда) is not { } окно) return;

        // Every character that is invalid in a file name becomes a space, and Trim then removes
        // only the spaces at the ends.
        foreach (var плохое in Path.GetInvalidFileNameChars())
            имя = имя.Replace(плохое, ' ');

        var файл = await окно.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Сохранить книгу Excel",
            SuggestedFileName = имя.Trim(),
            DefaultExtension = "xlsx",
            ShowOverwritePrompt = true,
            FileTypeChoices = [new FilePickerFileType("Книга Excel") { Patterns = ["*.xlsx"] }],
        });
        // A null file means the user cancelled the picker.
        if (файл is null) return;

        try
        {
            // The stream is disposed even if writing throws, and a write error is reported before
            // the method returns without a success message.
            await using var в = await файл.OpenWriteAsync();
            книга.Сохранить(в);
        }
        catch (Exception беда)
        {
            await Сказать("Не получилось", $"Файл не записался: {беда.Message}", итог);
            return;
        }

        if (итог is not null)
        {
            // The local path may be null for non-local storage, and it is passed to the callback
            // as is.
            var путь = файл.TryGetLocalPath();
            итог(ГотоваяКнига.Текст(файл.Name, путь), путь);
        }
        else await ГотоваяКнига.ПредложитьОткрыть(файл);
    }

    public static async Task Отчёт(Control откуда, Func<КонтекстБазы> контекст, Guid счётИд)
    {
        var книга = new КнигаXlsx();
        string имя;
        try
        {
            // The context is disposed before the save dialog opens, so no database context stays
            // open while the user picks a file.
            using var к = контекст();
            var отчёт = new СлужбаКредитов(к).Отчёт(счётИд);
            ВыгрузкаКредита.Отчёт(книга, отчёт);
            имя = $"{отчёт.Название} — отчёт {DateTime.Today:yyyy-MM-dd}";
        }
        catch (Exception беда)
        {
            await Сказать("Не получилось", $"Книга не собралась: {беда.Message}");
            return;
        }
        // No callback is passed, so errors and the finished result use dialogs.
        await Сохранить(откуда, книга, имя);
    }

    private static Task Сказать(string заголовок, string текст, Action<string, string>? итог = null)
    {
        // With a callback, the text goes there with a null path and no dialog is shown.
        if (итог is not null)
        {
            итог(текст, null!);
            return Task.CompletedTask;
        }
        return new FAContentDialog
        {
            Title = заголовок,
            Content = new TextBlock { Text = текст, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440 },
            CloseButtonText = "Понятно",
        }.ShowAsync();
    }
}
