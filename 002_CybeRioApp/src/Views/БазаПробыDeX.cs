/*
 * Lets the user bring a database in as a file or take a copy out, with no network involved. Вести
 * shows a summary of the open database and a three-button dialog, then hands off to Открыть or
 * Сохранить. Открыть copies the picked file into a .часть draft and takes its fingerprint. It
 * rebuilds the draft into a .сырая file, checks that file with ПроверитьЦелость and test-opens it.
 * Only then does it move the file to подкидыш.дф in папка, the name Вести also looks for. Every
 * file step is preceded by SqliteConnection.ClearAllPools so pooled connections release the files.
 * Сохранить takes a consistent zip copy of the session and unpacks its database entry into the
 * chosen file.
 */
using System.IO;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data.Открытие;
using Microsoft.Data.Sqlite;

namespace CybeRio.App.Views;

/// <summary>Перенос базы пробы файлом, без сети: базу можно принести с компьютера или унести копию обратно.
///
/// Принятый файл встаёт на место только после полного перезапуска приложения: просто закрытого окна для
/// этого недостаточно. Потому файл сначала проверяется и пишется рядом отдельным именем, затем программа
/// закрывается по-настоящему.</summary>
public static class БазаПробыDeX
{
    /// <summary>
    /// Returns silently when the control has no TopLevel; otherwise the summary is built inside try
    /// so any failure becomes its text and the dialog still appears.
    /// </summary>
    public static async Task Вести(Control якорь, ГлавнаяМодель модель, string папка)
    {
        var верх = TopLevel.GetTopLevel(якорь);
        if (верх == null) return;

        string сводка;
        try
        {
            // The context only counts Операции rows and is disposed at the end of the try block,
            // before the dialog opens.
            using var контекст = модель.Сессия.СоздатьКонтекст();
            var записей = контекст.Операции.Count();
            var файл = new FileInfo(модель.Сессия.Путь);
            var имя = ИмяБазыПробы.Прочитать(папка);
            var кто = имя != null ? $"«{имя}» (файл {Path.GetFileName(модель.Сессия.Путь)})" : Path.GetFileName(модель.Сессия.Путь);
            // Size is shown in mebibytes with at most one decimal, e.g. 3670016 bytes / 1048576 =
            // 3.5 → "3.5 МБ".
            сводка = $"Сейчас открыта: {кто} · записей: {записей} · {файл.Length / 1048576.0:0.#} МБ · "
                   + $"изменена {файл.LastWriteTime:dd.MM.yyyy HH:mm}";
            // A подкидыш.дф left by an earlier successful Открыть means an accepted file is still
            // waiting for a full restart.
            if (File.Exists(Path.Combine(папка, "подкидыш.дф")))
                сводка += "\nПринесённый файл уже ждёт подмены — закройте приложение полностью и откройте снова.";
        }
        catch (Exception ex)
        {
            сводка = "Сводка не собралась: " + ex.Message;
        }

        var диалог = new FAContentDialog
        {
            Title = "База пробы файлом",
            Content = new StackPanel
            {
                Spacing = 10,
                MaxWidth = 420,
                Children =
                {
                    new TextBlock
                    {
                        Text = "Базу можно принести файлом — скопированным с компьютера как угодно: кабелем, диском, "
                             + "почтой — и так же унести обратно. Сеть не нужна.\n\n"
                             + "Удобнее всего переносить не сам файл базы, а копию из «Проверить базу…» на компьютере: "
                             + "она сжата в разы и открывается здесь напрямую.",
                        TextWrapping = TextWrapping.Wrap,
                    },
                    new TextBlock { Text = сводка, TextWrapping = TextWrapping.Wrap, FontSize = 12, Opacity = 0.75 },
                },
            },
            PrimaryButtonText = "Открыть…",
            SecondaryButtonText = "Сохранить…",
            CloseButtonText = "Отмена",
        };

        // Only Primary and Secondary lead anywhere; Cancel or dismissing the dialog ends the call.
        var ответ = await диалог.ShowAsync(верх);
        if (ответ == FAContentDialogResult.Primary) await Открыть(верх, папка);
        else if (ответ == FAContentDialogResult.Secondary) await Сохранить(верх, модель);
    }

    /// <summary>
    /// Entry point that skips the summary dialog and goes straight to the file picker.
    /// </summary>
    public static async Task ОткрытьИзФайла(TopLevel верх, string папка)
        => await Открыть(верх, папка);

    /// <summary>Убирает черновики прошлых попыток — каждый весит как сама база.</summary>
    private static void УбратьЧерновики(string папка)
    {
        // Failures are swallowed at two levels: a file that cannot be deleted does not stop the
        // loop, and a folder that cannot be enumerated does not throw.
        try
        {
            foreach (var файл in Directory.EnumerateFiles(папка, "подкидыш.*"))
            {
                var имя = Path.GetFileName(файл);
                // Only names containing ".сырая" or ".часть" are removed, so an already accepted
                // подкидыш.дф survives.
                if (!имя.Contains(".сырая", StringComparison.Ordinal) && !имя.Contains(".часть", StringComparison.Ordinal)) continue;
                try { File.Delete(файл); } catch { }
            }
        }
        catch { }
    }

    private static async Task Открыть(TopLevel верх, string папка)
    {
        var выбор = await верх.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "База «Домашних финансов»",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("База «Домашних финансов»") { Patterns = new[] { "*.дф" } },
                FilePickerFileTypes.All,
            },
        });
        // An empty selection means the picker was cancelled.
        if (выбор.Count == 0) return;

        // отпускаем файлы баз, удерживаемые пулом соединений
        SqliteConnection.ClearAllPools();

        УбратьЧерновики(папка);
        // Eight hex characters of a new Guid give each attempt its own draft and raw names, e.g.
        // "подкидыш.1a2b3c4d.часть".
        var метка = Guid.NewGuid().ToString("N")[..8];
        var черновик = Path.Combine(папка, "подкидыш." + метка + ".часть");
        var текст = string.Empty;
        var отпечаток = string.Empty;
        var сверитьОтпечаток = false;
        var удалось = false;
        var сырая = Path.Combine(папка, "подкидыш." + метка + ".сырая");
        // Every path of the lambda returns true, and errors are caught into текст, so the outcome
        // is judged by удалось and текст rather than by the lambda's result.
        var занятость = await Занятость.ПокаЖдём(верх, "Читаю файл…", async ход =>
        {
            ход.Сказать("Большая база читается заметное время — это нормально.");
            try
            {
                await using (var из = await выбор[0].OpenReadAsync())
                await using (var в = File.Create(черновик))
                    await из.CopyToAsync(в);
                // Отпечаток — короткий след содержимого: его сравнивают с меткой на копии у отправителя,
                // чтобы отличить повреждённый перенос от базы, которая открывается не так, как на компьютере
                отпечаток = await Занятость.Фоном(null, () => ПризнакиФайла.Отпечаток(черновик));
                // Clears anything already at the raw path before the rebuild writes there.
                TryDeleteFile(сырая);

                ход.Сказать("Разбираю файл…");
                // The rebuild reads the draft and writes сырая; the integrity check and test-open
                // both work on сырая, never on the picked file.
                await Занятость.Фоном(null, () => ВрачБазы.ВосстановитьИзФайла(черновик, сырая, "повреждена"));

                ход.Сказать("Проверяю, цела ли база…");
                var дыра = await Занятость.Фоном(null, () => ПроверитьЦелость(сырая));
                // The header-mismatch message starts with "Файл не похож"; only other findings get
                // the fingerprint appended later. The return still runs the finally block.
                if (дыра != null) { текст = дыра; сверитьОтпечаток = !дыра.StartsWith("Файл не похож", StringComparison.Ordinal); return true; }

                ход.Сказать("Пробую открыть…");
                var результат = await Занятость.Фоном(null, () => new ОткрывательБазы().Открыть(сырая,
                    new ПараметрыОткрытия { СоздатьЕслиНет = false, ИмяБазы = "Проба" }));
                if (результат.Сессия == null)
                {
                    сверитьОтпечаток = true;
                    текст = "Эта база не открылась: " + результат.Сообщение
                          + "\n\nЕсли база под паролем — проба пока не умеет его спросить: снимите пароль в настольной программе и сохраните файл заново.";
                }
                else
                {
                    // The session is used only to prove the file opens and is closed at once.
                    результат.Сессия.Dispose();
                    // сессия закрыта, но пул соединений ещё держит файл — без сброса его не переместить
                    Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                    var принял = Path.Combine(папка, "подкидыш.дф");
                    // The previous подкидыш.дф is removed first because File.Move without
                    // overwrite throws when the target exists.
                    try { File.Delete(принял); } catch { }
                    File.Move(сырая, принял);
                    // The picked name is stored without its extension, e.g. "Семья.дф" → "Семья",
                    // which Вести later shows via ИмяБазыПробы.Прочитать.
                    ИмяБазыПробы.Запомнить(папка, Path.GetFileNameWithoutExtension(выбор[0].Name));
                    удалось = true;
                    // подмена вступит в силу только после полного перезапуска приложения
                    текст = "Файл принят. Принесённая база откроется после полного перезапуска приложения — "
                          + "просто закрыть окно недостаточно: Android держит программу в памяти. "
                          + "«Закрыть» закроет её по-настоящему; прежняя база пробы отставлена рядом.";
                }
                return true;
            }
            catch (Exception ex)
            {
                текст = "Файл прочитать не удалось: " + ex.Message;
                return true;
            }
            finally
            {
                // иначе подкидыш остаётся занят пулом и его не убрать
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                // The draft is always deleted. After a failure the raw file is swept too; after
                // success сырая has already been moved away.
                try { File.Delete(черновик); } catch { }
                if (!удалось) УбратьЧерновики(папка);
            }
        });
        // When the busy helper reports Отказано, no result dialog is shown.
        if (занятость.Отказано) return;

        // Отпечаток сравнивают с меткой на копии у отправителя — чтобы отличить перенос, который
        // повредился по дороге, от базы, которая открывается не так, как на компьютере
        if (!удалось && сверитьОтпечаток && отпечаток.Length > 0)
            текст += "\n\nОтпечаток принятого файла: " + отпечаток + ". Если переносили копию из «Проверить базу…» → "
                   + "«Снять копию» — рядом с ней программа написала её отпечаток: совпал — файл доехал без "
                   + "изменений, и дело в самой базе; не совпал — файл изменился по дороге.";

        var итог = new FAContentDialog
        {
            Title = удалось ? "Готово" : "Не получилось",
            Content = new TextBlock { Text = текст, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
            // Кнопка закрытия по-настоящему показывается только на удачном исходе
            PrimaryButtonText = удалось ? "Закрыть" : null,
            CloseButtonText = удалось ? "Позже" : "Понятно",
        };

        // The process exits only when the Primary button was pressed and the file was accepted; on
        // failure that button is not offered.
        if (await итог.ShowAsync(верх) == FAContentDialogResult.Primary && удалось)
        {
            Environment.Exit(0);
        }
    }

    private static async Task Сохранить(TopLevel верх, ГлавнаяМодель модель)
    {
        var файл = await верх.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Сохранить базу пробы",
            SuggestedFileName = "Проба.дф",
            FileTypeChoices = new[] { new FilePickerFileType("База «Домашних финансов»") { Patterns = new[] { "*.дф" } } },
        });
        if (файл == null) return;

        var занятость = await Занятость.ПокаЖдём(верх, "Сохраняю…", async ход =>
        {
            ход.Сказать("Снимается целостная копия базы и пишется в выбранный файл.");
            // СнятьКопию(true) yields the path of a zip archive, which is then read as such.
            var копия = await Занятость.Фоном(модель.Сессия, () => модель.Сессия.СнятьКопию(true));
            await using var в = await файл.OpenWriteAsync();
            using (var архив = System.IO.Compression.ZipFile.OpenRead(копия))
            {
                // The first entry whose name has the database extension is copied; with none,
                // InvalidDataException ends the save.
                var запись = архив.Entries.FirstOrDefault(з => ПризнакиФайла.РасширениеНаше(з.Name))
                             ?? throw new InvalidDataException("В копии не нашёлся файл базы.");
                await using var из = запись.Open();
                await из.CopyToAsync(в);
            }
            return true;
        });
        if (занятость.Отказано) return;

        // The message is chosen by Занятость.Беда: null gives the success text with the chosen
        // file's name.
        var исход = занятость.Беда == null ? "База сохранена: " + файл.Name
                    : "Сохранить не удалось: " + занятость.Беда.Message;
        var итог = new FAContentDialog { Title = "Сохранение", Content = new TextBlock { Text = исход, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 }, CloseButtonText = "Понятно" };
        await итог.ShowAsync(верх);
    }

    /// <summary>Проверка принесённого файла: сначала заголовок SQLite, затем целостность самой базы.
    /// Частая причина изъяна — копия, снятая на компьютере, пока той же базой пользуется запущенная
    /// программа: часть записей остаётся в файле «…-wal» и в копию не попадает.</summary>
    public static string? ПроверитьЦелость(string путь)
    {
        // The size is read before the header check so both rejection messages can report how many
        // bytes arrived.
        var размер = new FileInfo(путь).Length;
        // сначала — что это вообще файл SQLite
        using (var поток = System.IO.File.OpenRead(путь))
        {
            Span<byte> шапка = stackalloc byte[16];
            // Fewer than 16 bytes, or a header that is not the standard SQLite magic string,
            // rejects the file without opening it.
            if (поток.Read(шапка) < 16 || !шапка.SequenceEqual("SQLite format 3\0"u8))
                return "Файл не похож на открытую базу «Домашних финансов» "
                       + $"(принято {размер:N0} байт — сверьте с размером файла на компьютере).\n\n"
                       + "Если база под паролем — проба пока не умеет его спросить: снимите пароль в настольной программе и сохраните файл заново.";
        }

        IReadOnlyList<string> дыры;
        try
        {
            // The connection is read-only and unpooled so the check writes nothing and keeps no
            // handle that would block moving the file later.
            SQLitePCL.Batteries_V2.Init();
            using var соединение = new SqliteConnection("Data Source=" + путь + ";Mode=ReadOnly;Pooling=False");
            соединение.Open();
            дыры = ПризнакиФайла.ПроверитьЦелостность(соединение);
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode is 11 or 26) // нецелая база / не база
        {
            дыры = new[] { ex.Message };
        }
        catch
        {
            // Any other exception yields null, leaving the test-open in Открыть to decide.
            return null; // что-то ещё непонятное — пускай решает другая проверка
        }
        if (дыра(дыры))
            return "База в этом файле нецелая — открывать её опасно, файл отвергнут (нынешняя база пробы не тронута).\n\n"
                   + $"Проверка нашла: {перечень(дыры)}. Принято {размер:N0} байт — сверьте с размером файла "
                   + "на компьютере: если меньше, файл обрезался по дороге.\n\n"
                   + "Так бывает, если копировать файл базы, пока настольная программа открыта: часть записей "
                   + "остаётся в довеске «…-wal» рядом с базой, и он с копией не уехал. Закройте программу на "
                   + "компьютере и скопируйте файл заново — или надёжнее: пусть база откроется на компьютере, "
                   + "и заберите свежую копию из «Проверить базу…».";
        return null;

        static bool дыра(IReadOnlyList<string> список) => список.Count > 0;
        // Lists at most three findings in quotes; with five, the text ends " и ещё 2".
        static string перечень(IReadOnlyList<string> список)
            => string.Join("; ", список.Take(3).Select(з => $"«{з}»"))
               + (список.Count > 3 ? $" и ещё {список.Count - 3}" : string.Empty);
    }

    private static void TryDeleteFile(string path)
    {
        try { File.Delete(path); } catch { /* файла и так нет */ }
    }
}
