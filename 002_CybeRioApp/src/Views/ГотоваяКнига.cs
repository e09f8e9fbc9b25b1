/*
 * Runs the "export workbook from the database" flow and the "file saved" dialog that follows it.
 * ВыгрузитьИзБазы finds the window's top level and session, fills a КнигаXlsx inside a busy
 * indicator, asks the user where to save it, then writes it off the UI thread. After a successful
 * write it hands the file to ПредложитьОткрыть. That method shows Диалог and, on the primary
 * button, opens the file through the shell; failures come back as message text instead of
 * exceptions.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.Data;
using CybeRio.Data.Выгрузка;

namespace CybeRio.App.Views;

/// <summary>
/// Шаг «книга готова»: сообщение о сохранённом файле и кнопка «Открыть»,
/// если у файла есть локальный путь.
/// </summary>
public static class ГотоваяКнига
{
    /// <summary>
    /// Текст сообщения о сохранённой книге.
    /// </summary>
    public static string Текст(string имяФайла, string? путь) =>
        "Книга сохранена: " + имяФайла + "." +
        (путь is null ? " Открыть её отсюда на этом устройстве нельзя — файл лежит там, куда его сохранили." : string.Empty);

    /// <summary>
    /// The "Открыть" button and the primary default appear only when a local path exists. Otherwise
    /// Close is the only and default button.
    /// </summary>
    public static FAContentDialog Диалог(string имяФайла, string? путь) => new()
    {
        Title = "Готово",
        Content = new TextBlock { Text = Текст(имяФайла, путь), TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440 },
        PrimaryButtonText = путь is null ? null : "Открыть",
        CloseButtonText = "Закрыть",
        DefaultButton = путь is null ? FAContentDialogButton.Close : FAContentDialogButton.Primary
    };

    /// <summary>
    /// Выгрузка из базы: книга собирается из контекста сессии окна, место для
    /// файла выбирает пользователь, после записи предлагается открыть файл.
    /// </summary>
    public static async Task ВыгрузитьИзБазы(Visual откуда, string имяФайла,
        Action<КонтекстБазы, КнигаXlsx> собрать)
    {
        // Without a top level or a window session there is nowhere to show dialogs, so the method
        // returns without a word.
        if (TopLevel.GetTopLevel(откуда) is not { } верх ||
            Занятость.СессияОкна(откуда) is not { } сессия)
            return;

        var книга = new КнигаXlsx();
        var собрали = await Занятость.ПокаИдёт(
            откуда, "Собираю книгу Excel…",
            _ =>
            {
                // The context lives only for this callback; the workbook is filled inside it and
                // is kept afterwards.
                using var ctx = сессия.СоздатьКонтекст();
                собрать(ctx, книга);
                return true;
            }, null, сессия);
        if (!собрали.Удалось)
        {
            // The reason comes from the exception message, else from Слова, else from a fixed
            // fallback.
            await Занятость.Сказать(откуда, "Не получилось",
                "Книга не собралась: " + (собрали.Беда?.Message ?? собрали.Слова ?? "причина неизвестна."));
            return;
        }

        var файл = await верх.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Сохранить книгу Excel",
            SuggestedFileName = имяФайла,
            DefaultExtension = "xlsx",
            ShowOverwritePrompt = true,
            FileTypeChoices = [new FilePickerFileType("Книга Excel") { Patterns = ["*.xlsx"] }]
        });
        // A cancelled picker returns null and ends the flow without a message.
        if (файл is null) return;

        var записали = await Занятость.ПокаЖдём(откуда, "Записываю книгу Excel…",
            async _ =>
            {
                await using var поток = await файл.OpenWriteAsync();
                // Serialising runs on the thread pool so the UI stays responsive. The stream is
                // disposed asynchronously once saving finishes.
                await Task.Run(() => книга.Сохранить(поток));
                return true;
            });
        if (!записали.Удалось)
        {
            await Занятость.Сказать(откуда, "Не получилось",
                записали.Беда is null ? записали.Слова ?? "Файл не записался." : "Файл не записался: " + записали.Беда.Message);
            return;
        }

        await ПредложитьОткрыть(файл);
    }

    /// <summary>Кнопка «Открыть» после записи: путь из одного места.</summary>
    public static async Task ПредложитьОткрыть(IStorageFile файл)
    {
        // TryGetLocalPath gives null when the storage item has no file-system path; the dialog
        // then only explains where the file is.
        var путь = файл.TryGetLocalPath();
        if (await Диалог(файл.Name, путь).ShowAsync() == FAContentDialogResult.Primary && путь is not null)
            await Открыть(путь);
    }

    public static async Task Открыть(string путь)
    {
        var беда = ОткрытьМолча(путь);
        if (беда is not null)
            await new FAContentDialog
            {
                Title = "Не открылось",
                Content = new TextBlock { Text = "Файл сохранён, но открыть его не вышло: " + беда + " Откройте его сами из папки.", TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440 },
                CloseButtonText = "Закрыть"
            }.ShowAsync();
    }

    public static string? ОткрытьМолча(string путь)
    {
        // UseShellExecute makes the operating system open the file with its associated
        // application. A null return means the start succeeded; otherwise the exception message is
        // returned for display.
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(путь) { UseShellExecute = true }); return null; }
        catch (Exception беда) { return беда.Message; }
    }
}
