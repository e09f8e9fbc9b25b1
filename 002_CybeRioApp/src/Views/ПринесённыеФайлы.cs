using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>
/// Файлы, которые пользователь выбрал, собранные в пути, доступные для
/// чтения. Файл с настоящим локальным путём идёт как есть, остальные
/// копируются во временную папку, которая удаляется при освобождении.
/// </summary>
public sealed class ПринесённыеФайлы : IDisposable
{
    public static string КореньВременного =>
        Path.Combine(Path.GetTempPath(), "Домашние финансы", "принесённое");

    /// <summary>
    /// Пути, готовые к чтению: либо настоящий путь файла, либо путь его копии.
    /// </summary>
    private readonly List<string> _пути = new();

    private readonly List<string> _беды = new();

    /// <summary>
    /// Имена файлов, которые принять не удалось, с причинами.
    /// </summary>
    public IReadOnlyList<string> Беды => _беды;

    public IReadOnlyList<string> Пути => _пути;

    public static Task<ПринесённыеФайлы> Принять(IEnumerable<IStorageFile> файлы) =>
        Принять(файлы.Select(ф => new ВыбранныйФайл(
            ф.Name, ф.TryGetLocalPath(), ф.OpenReadAsync)));

    /// <summary>
    /// Принимает вид, не привязанный к Avalonia (<see cref="ВыбранныйФайл"/>),
    /// в том же порядке, что у выбора. Перед этим из корня убираются папки,
    /// забытые прошлыми заходами.
    /// </summary>
    public static async Task<ПринесённыеФайлы> Принять(
        IEnumerable<ВыбранныйФайл> файлы, string? корень = null)
    {
        корень ??= КореньВременного;
        // Folders older than one day are removed before copying, so copies left by a run that
        // never reached Dispose do not pile up.
        УбратьЗабытое(корень);

        var итог = new ПринесённыеФайлы();
        int номер = 0;
        foreach (var файл in файлы)
        {
            // Файл, у которого уже есть настоящий путь, отдают без копии.
            if (файл.ЛокальныйПуть is { } путь && File.Exists(путь))
            {
                итог._пути.Add(путь);
                continue;
            }
            string? копия = null;
            try
            {
                // One folder per call, created lazily, so a batch where every file has a local
                // path leaves nothing to clean up. The name is the first 8 hex digits of a new
                // GUID.
                итог._папка ??= Path.Combine(корень, Guid.NewGuid().ToString("N")[..8]);
                // Каждый файл — в своей папке, даже два «выписка.csv» с
                // разных счетов рядом.
                var папка = Path.Combine(итог._папка, (++номер).ToString());
                Directory.CreateDirectory(папка);
                копия = Path.Combine(папка, БезопасноеИмя(файл.Имя));

                await using var из = await файл.Открыть();
                await using var в = File.Create(копия);
                await из.CopyToAsync(в);
                итог._пути.Add(копия);
            }
            catch (Exception иск)
            {
                // A partial copy is deleted so the path list never holds a truncated file; the
                // folder stays and goes on Dispose.
                if (копия is not null) { try { File.Delete(копия); } catch { /* нечего */ } }
                // A failure is recorded with the file's name and the exception message, and the
                // loop goes on, so one bad file never stops the rest.
                итог._беды.Add($"«{файл.Имя}» — {иск.Message}");
            }
        }
        return итог;
    }

    /// <summary>
    /// Сообщает о файлах, которые прочитать не вышло, вместо того чтобы
    /// молча их пропустить.
    /// </summary>
    public async Task СказатьОБедах(TopLevel верх)
    {
        if (_беды.Count == 0) return;
        await new FAContentDialog
        {
            Title = _беды.Count == 1
                ? "Файл прочитать не удалось"
                : "Часть файлов прочитать не удалось",
            Content = new TextBlock
            {
                Text = string.Join('\n', _беды)
                       + "\n\nФайл мог быть удалён, перемещён или закрыт для "
                       + "чтения программой, которая его хранит. Сохраните его в "
                       + "память устройства — например, в «Загрузки» — и выберите "
                       + "оттуда.",
                MaxWidth = 460,
                TextWrapping = TextWrapping.Wrap,
            },
            CloseButtonText = "Понятно",
        }.ShowAsync(верх);
    }

    public void Dispose()
    {
        if (_папка is null) return;
        // Deletion errors are swallowed; a leftover folder is removed by the next call's cleanup
        // once it is a day old.
        try { Directory.Delete(_папка, true); } catch { /* остаётся до уборки */ }
        _папка = null;
    }

    /// <summary>
    /// Оставляет от присланного имени только последнюю часть пути и заменяет
    /// недопустимые в имени файла знаки; пустое имя становится «файл».
    /// </summary>
    public static string БезопасноеИмя(string имя)
    {
        // Оба разделителя приводятся к одному, чтобы от пути осталось только имя.
        имя = (имя ?? string.Empty).Replace('\\', '/');
        // With no separator LastIndexOf gives -1, so the slice starts at 0 and keeps the whole
        // name.
        имя = имя[(имя.LastIndexOf('/') + 1)..];
        var запретные = Path.GetInvalidFileNameChars();
        // Windows-forbidden characters are replaced on every platform, so a name that is valid on
        // Linux still copies and opens anywhere. Trailing dots are trimmed for the same reason.
        имя = new string(
            [.. from з in имя select запретные.Contains(з) || "<>:\"|?*".Contains(з) ? '_' : з])
            .Trim().TrimEnd('.');
        return имя.Length > 0 ? имя : "файл";
    }

    /// <summary>
    /// Папка с копиями этого захода; создаётся при первой копии.
    /// </summary>
    private string? _папка;

    private static void УбратьЗабытое(string корень)
    {
        try
        {
            if (!Directory.Exists(корень)) return;
            foreach (var папка in Directory.GetDirectories(корень))
                if (Directory.GetLastWriteTimeUtc(папка) < DateTime.UtcNow.AddDays(-1))
                {
                    try { Directory.Delete(папка, true); } catch { /* потом */ }
                }
        }
        catch { /* уборка — не забота выбора */ }
    }
}
