/*
 * Helpers for attachment files. Выбрать opens a multi-file picker, passes the picks to
 * ПринесённыеФайлы.Принять, then reads each resulting path into memory unless it is empty or over
 * the limit. It returns the accepted files and readable refusal messages together. Показать either
 * opens stored bytes with a system app or, on Android, saves them where the user chooses,
 * reporting failures through РазделСроков.Сказать.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Выбор файлов для вложений, открытие и сохранение уже приложенных.</summary>
public static class ВыборФайловВложения
{
    /// <summary>
    /// 20 * 1024 * 1024 = 20,971,520 bytes; the L suffix keeps the product in long.
    /// </summary>
    private const long ПределБайт = 20L * 1024 * 1024;

    /// <summary>Пикер на несколько файлов. Берём те, что не больше двадцати мебибайт; остальные
    /// перечисляются с размером и причиной, пропуск тихим не бывает. <paramref name="типы"/> —
    /// подпись группы фильтра. <paramref name="вPdf"/> подставляется в совет «сохраните … в PDF».</summary>
    public static async Task<(List<(string Имя, byte[] Байты)>, List<string>)> Выбрать(
        Control откуда, string заголовок, string типы, string вPdf)
    {
        var файлы = new List<(string, byte[])>();
        var отказы = new List<string>();

        // Without a top-level window there is no picker, so both lists come back empty.
        if (TopLevel.GetTopLevel(откуда) is not { } окно) return (файлы, отказы);

        var выбранные = await окно.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = заголовок,
            AllowMultiple = true,
            FileTypeFilter =
            [
                new FilePickerFileType(типы)
                {
                    // FilePickerFileTypes.All is also offered, so any type can still be chosen.
                    Patterns = ["*.jpg", "*.jpeg", "*.png", "*.webp", "*.heic", "*.pdf"],
                },
                FilePickerFileTypes.All,
            ],
        });
        // A cancelled picker yields no items and empty lists.
        if (выбранные.Count == 0) return (файлы, отказы);

        using ПринесённыеФайлы принесённые = await ПринесённыеФайлы.Принять(выбранные);
        // Problems from ПринесённыеФайлы are listed before the per-file refusals.
        отказы.AddRange(принесённые.Беды);
        foreach (var путь in принесённые.Пути)
        {
            var сведения = new FileInfo(путь);
            // An exception for one file becomes its own refusal, and the loop goes on.
            try
            {
                // Exactly 20,971,520 bytes passes; 20,971,521 is refused.
                if (сведения.Length > ПределБайт)
                    отказы.Add($"«{сведения.Name}» — {СлужбаВложений.Размером(сведения.Length)}, больше предела {СлужбаВложений.Размером(ПределБайт)}: уменьшите фото или сохраните {вPdf} в PDF.");
                else if (сведения.Length == 0)
                    отказы.Add($"«{сведения.Name}» пустой — прикладывать нечего.");
                else
                    файлы.Add((сведения.Name, await File.ReadAllBytesAsync(путь)));
            }
            catch (Exception ex) { отказы.Add($"«{сведения.Name}» — {ex.Message}"); }
        }
        return (файлы, отказы);
    }

    /// <summary>Вне Андроида открывает файл приложением системы; в Андроиде спрашивает, куда
    /// сохранить байты вложения.</summary>
    public static async Task Показать(Control откуда, string имяФайла, byte[]? байты, string что, string чего)
    {
        // Null bytes means the database holds no file.
        if (байты == null)
        {
            await РазделСроков.Сказать($"{что} не открылся", $"Файла {чего} в базе нет.");
            return;
        }
        if (!OperatingSystem.IsAndroid())
        {
            // A non-null result is an error message to show.
            if (CybeRio.App.ViewModels.СписокВложений.ОткрытьФайл(имяФайла, байты) is {} сообщение)
                await РазделСроков.Сказать($"{что} не открылся", сообщение);
            return;
        }

        if (TopLevel.GetTopLevel(откуда) is not { } окно) return;
        var файл = await окно.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = $"Сохранить {что.ToLowerInvariant()}",
            SuggestedFileName = имяФайла,
        });
        // Null means the save dialog was cancelled.
        if (файл == null) return;
        try
        {
            // await using disposes the stream even if the write throws.
            await using var поток = await файл.OpenWriteAsync();
            await поток.WriteAsync(байты);
        }
        catch (Exception ex) { await РазделСроков.Сказать($"{что} не сохранился", $"Не удалось сохранить: {ex.Message}"); }
    }
}
