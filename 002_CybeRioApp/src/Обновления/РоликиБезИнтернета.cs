using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;

namespace CybeRio.App.Обновления;

/// <summary>
/// Скачивание роликов «Первых шагов» по запросу — когда программа сама в сеть не ходит,
/// а человек нажал кнопку «скачать».
///
/// <para>Описание выпуска на сайте подписано, каждый ролик сверяется по подписанной сумме,
/// ход скачивания показывает ролик и байты, зависшее соединение обрывается по простою.
/// Файлы кладутся в папку рядом с базами, в подпапку «ролики»; справка со ссылками на
/// скачанные ролики собирается в <see cref="КнигаСРоликами"/>.</para>
///
/// <para>Имя ролика сверяется тем же правилом, что у описания выпуска
/// (<see cref="ОписаниеВерсии.ИмяРоликаДопустимо"/>).</para>
/// </summary>
public static class РоликиБезИнтернета
{
    /// <summary>Под этой папкой — в <see cref="СписокБаз"/> — лежат все ролики.</summary>
    public const string ИмяПапки = "Обучение";

    /// <summary>Прикидка байт на секунду ролика — для <see cref="ПримерноБайт"/>.</summary>
    private const long БайтВСекунду = 27_500;

    /// <summary>Сколько сказать, когда список на сайте не прошёл подпись: сам ролик
    /// сверяется отдельно (по подписанной сумме), но без списка не знать, что
    /// скачивать.</summary>
    private const string ТекстНеПодлинно =
        "Список роликов на сайте не прошёл проверку подлинности: подписи нет или она не сошлась. "
        + "Ничего не скачано — ролики по-прежнему смотрятся с сайта по ссылке. "
        + "Если что-то смущает — напишите автору: support@cyberio.example.";

    public static string Папка => СписокБаз.ГдеХранить(ИмяПапки);

    /// <summary>Ролики, которых нет в установке программы: их берут с сайта.</summary>
    public static IReadOnlyList<РоликСправки> НаСайте => КаталогРоликов.Все.Where(р => !КаталогРоликов.ВУстановке(р)).ToList();

    /// <summary>Сколько роликов с сайта уже лежит в папке.</summary>
    public static int Скачано(string? папка = null)
    {
        var ролики = Path.Combine(папка ?? Папка, "ролики");
        // Counts only videos listed as coming from the site; bundled ones in the same folder are
        // not counted.
        return Directory.Exists(ролики) ? НаСайте.Count(р => File.Exists(Path.Combine(ролики, р.Имя + ".mp4"))) : 0;
    }

    /// <summary>Прикидка объёма по длительности роликов (см. <see cref="РоликСправки.Секунд"/>),
    /// потому что размера в списке нет.</summary>
    public static long ПримерноБайт => НаСайте.Sum(р => р.Секунд) * БайтВСекунду;

    /// <summary>Сколько места занимают уже скачанные ролики с сайта.</summary>
    public static long ЗанятоБайт(string? папка = null)
    {
        var ролики = Path.Combine(папка ?? Папка, "ролики");
        return НаСайте.Select(р => new FileInfo(Path.Combine(ролики, р.Имя + ".mp4"))).Where(ф => ф.Exists).Sum(ф => ф.Length);
    }

    /// <summary>
    /// One shared client for all downloads; a 90-second client timeout plus the per-read idle limit
    /// bound how long a request can hang.
    /// </summary>
    private static readonly HttpClient Сеть = СоздатьСеть();

    private static HttpClient СоздатьСеть()
    {
        var сеть = СетьПрограммы.Клиент(TimeSpan.FromSeconds(90));
        сеть.DefaultRequestHeaders.UserAgent.ParseAdd("CybeRio/" + ОПрограмме.Номер);
        return сеть;
    }

    /// <summary>Ссылка на ролик на сайте справки: папка «ролики» и закодированное имя файла.</summary>
    public static Uri АдресРолика(string имяФайла) =>
        new("https://cyberio.example/cyberio/" + Uri.EscapeDataString("ролики") + "/" + Uri.EscapeDataString(имяФайла));

    public static async Task<Итог> Скачать(IProgress<Ход>? ход, CancellationToken отмена,
        ОписаниеВерсии? описание = null, HttpClient? сеть = null, string? папка = null, string? изПрограммы = null)
    {
        if (описание is null)
        {
            try
            {
                описание = await ПроверкаОбновлений.Прочитать(отмена)
                    ?? throw new InvalidDataException("Описание версии на сайте пустое.");
            }
            catch (ОбновлениеНеПодлинно)
            {
                // Rethrown with the user-facing text; the original exception is not kept as inner.
                throw new ОбновлениеНеПодлинно(ТекстНеПодлинно);
            }
        }
        // Checked even when the caller passed a description, so unsigned data can never drive a
        // download.
        if (!описание.Подлинно)
            throw new ОбновлениеНеПодлинно(ТекстНеПодлинно);
        if (описание.Ролики is not { Count: > 0 })
            throw new InvalidDataException(
                "На сайте пока нет списка роликов с контрольными суммами — он появится с выкладкой "
                + "следующей версии программы. Ролики по-прежнему смотрятся с сайта по ссылке.");

        сеть ??= Сеть;
        папка ??= Папка;
        var ролики = Path.Combine(папка, "ролики");
        Directory.CreateDirectory(ролики);
        // Videos bundled with the install are copied first, so the folder also holds the ones that
        // are not taken from the site.
        ОсвежитьИзПрограммы(ролики, изПрограммы);

        var нет = new List<string>();
        var очередь = new List<(РоликСправки Ролик, string Имя, string Сумма, long Байт)>();
        foreach (var ролик in НаСайте)
        {
            // Имя проверяется тем же правилом, что у описания выпуска (ИмяРоликаДопустимо),
            // и по нему же берётся подписанная сумма.
            var имя = ролик.Имя + ".mp4";
            // A name that fails the release rule or has no signed sum is reported as missing
            // instead of downloaded, so an unsigned file is never fetched.
            if (!ОписаниеВерсии.ИмяРоликаДопустимо(имя) || описание.СуммаРолика(имя) is not { } сумма)
            {
                нет.Add(ролик.Заголовок);
                continue;
            }
            // Negative signed sizes are clamped to zero so they cannot shrink the byte total.
            очередь.Add((ролик, имя, сумма, Math.Max(0, описание.Ролики[имя].Байт)));
        }

        int уже = 0, скачано = 0, готово = 0;
        var всегоБайт = очередь.Sum(о => о.Байт);
        long сказанБайт = 0;
        foreach (var (ролик, имя, сумма, размер) in очередь)
        {
            отмена.ThrowIfCancellationRequested();
            var файл = Path.Combine(ролики, имя);
            // An existing file with the right sum is counted without touching the network; its
            // signed size is still added so the byte bar reaches the total.
            if (File.Exists(файл) && ПодписьВыпуска.СуммаФайла(файл) == сумма)
            {
                уже++; готово++; сказанБайт += размер;
                ход?.Report(new Ход(готово, очередь.Count, сказанБайт, всегоБайт, ролик.Заголовок));
                continue;
            }
            // Докачки нет: файл целиком приходит заново и сверяется потоком в СкачатьОдин.
            var доРолика = сказанБайт;
            ход?.Report(new Ход(готово, очередь.Count, сказанБайт, всегоБайт, ролик.Заголовок));
            await СкачатьОдин(сеть, АдресРолика(имя), файл, сумма, размер, ролик.Заголовок,
                прочитано => ход?.Report(new Ход(готово, очередь.Count, доРолика + прочитано, всегоБайт, ролик.Заголовок)),
                отмена);
            // Reset to base plus signed size so that a read count differing from the signed size
            // does not drift the overall byte progress.
            скачано++; готово++; сказанБайт = доРолика + размер;
            ход?.Report(new Ход(готово, очередь.Count, сказанБайт, всегоБайт, ролик.Заголовок));
        }
        return new Итог(скачано, уже, нет);
    }

    /// <summary>Сколько ждать следующего куска, прежде чем счесть связь оборванной.</summary>
    private static readonly TimeSpan СрокПростоя = TimeSpan.FromSeconds(60);

    /// <summary>Качает один файл во временный <c>.part</c>, сверяет с подписанной суммой
    /// и только тогда кладёт на место.</summary>
    private static async Task СкачатьОдин(HttpClient сеть, Uri адрес, string файл, string ожидаемая,
        long размер, string заголовок, Action<long> прочитано, CancellationToken отмена)
    {
        var часть = файл + ".part";
        using var простой = CancellationTokenSource.CreateLinkedTokenSource(отмена);
        string итог;
        try
        {
            using var ответ = await сеть.GetAsync(адрес, HttpCompletionOption.ResponseHeadersRead, отмена);
            ответ.EnsureSuccessStatusCode();
            using var хеш = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            await using var вход = await ответ.Content.ReadAsStreamAsync(отмена);
            // The output stream is closed before the hash is compared and the file moved,
            // otherwise the move could fail on a still-open file.
            await using (var выход = File.Create(часть))
            {
                var буфер = new byte[81920];
                long всего = 0;
                while (true)
                {
                    // The idle timer is rearmed before every read, so the 60 seconds limit a
                    // single stalled read, not the whole download; a slow but steady stream never
                    // trips it.
                    простой.CancelAfter(СрокПростоя);
                    var n = await вход.ReadAsync(буфер, простой.Token);
                    if (n <= 0) break;
                    всего += n;
                    // A signed size of zero or less (clamped to zero when queued) disables this
                    // cap, and the checksum alone then guards the file.
                    if (размер > 0 && всего > размер)
                        throw new ОбновлениеНеПодлинно(
                            $"Ролик «{заголовок}» на сайте больше подписанного размера — повреждён или подменён. Он не сохранён; скачанное раньше осталось.");
                    // Written with the caller's token, not the idle token: the idle limit applies
                    // only to waiting on the network, never to a slow disk.
                    await выход.WriteAsync(буфер.AsMemory(0, n), отмена);
                    хеш.AppendData(буфер, 0, n);
                    прочитано(всего);
                }
            }
            итог = Convert.ToHexString(хеш.GetHashAndReset()).ToLowerInvariant();
        }
        catch (OperationCanceledException e) when (простой.IsCancellationRequested && !отмена.IsCancellationRequested)
        {
            try { File.Delete(часть); } catch { }
            throw new TimeoutException($"Сайт перестал отдавать ролик «{заголовок}» — связь оборвалась.", e);
        }
        catch
        {
            // Половину прочитанного ролика на диске не оставляют.
            try { File.Delete(часть); } catch { }
            throw;
        }

        // Compared as lowercase hex with ordinal comparison, so the signed sum must also be
        // lowercase hex; any difference in case counts as a mismatch and the file is dropped.
        if (!string.Equals(итог, ожидаемая, StringComparison.Ordinal))
        {
            try { File.Delete(часть); } catch { }
            throw new ОбновлениеНеПодлинно(
                $"Ролик «{заголовок}» не совпал с подписанной контрольной суммой — повреждён при скачивании или подменён. Он не сохранён; скачанное раньше осталось.");
        }
        // The move replaces an older copy only after the checksum matched, so a failed or tampered
        // download never destroys a video that was already good.
        try { File.Move(часть, файл, overwrite: true); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            try { File.Delete(часть); } catch { }
            throw new НеЗаписалось($"Ролик «{заголовок}» скачан и сверен, но не записался в папку «{Path.GetDirectoryName(файл)}»: {e.Message}", e);
        }
    }

    /// <summary>Копирует ролики и обложки, вложенные в установку программы, в папку роликов:
    /// файл копируется, если его там нет, у него другая длина или он старее.</summary>
    private static void ОсвежитьИзПрограммы(string ролики, string? изПрограммы = null)
    {
        var прогр = изПрограммы ?? Path.Combine(AppContext.BaseDirectory, "ролики");
        if (!Directory.Exists(прогр)) return;
        try
        {
            Directory.CreateDirectory(ролики);
            foreach (var ролик in КаталогРоликов.Все)
            foreach (var имя in КаталогРоликов.ВУстановке(ролик) ? new[] { ролик.Имя + ".mp4", ролик.Имя + ".jpg" } : new[] { ролик.Имя + ".jpg" })
            {
                var было = new FileInfo(Path.Combine(прогр, имя));
                var стало = new FileInfo(Path.Combine(ролики, имя));
                if (!было.Exists) continue;
                // Skipped only when the length matches and the bundled copy is not newer; a copy
                // whose length differs is overwritten even if it is newer.
                if (стало.Exists && стало.Length == было.Length && было.LastWriteTimeUtc <= стало.LastWriteTimeUtc) continue;
                было.CopyTo(стало.FullName, overwrite: true);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            throw new НеЗаписалось($"Не получилось положить ролики «Первых шагов» в папку «{ролики}»: {e.Message}", e);
        }
    }

    /// <summary>Убирает скачанные ролики, обложки и собранную справку; пустые папки
    /// удаляются.</summary>
    public static void Удалить(string? папка = null)
    {
        папка ??= Папка;
        var ролики = Path.Combine(папка, "ролики");
        if (Directory.Exists(ролики))
            foreach (var ролик in КаталогРоликов.Все)
                foreach (var расширение in new[] { ".mp4", ".mp4.part", ".jpg" })
                {
                    var файл = Path.Combine(ролики, ролик.Имя + расширение);
                    if (File.Exists(файл)) File.Delete(файл);
                }
        var книга = Path.Combine(папка, "Справка.html");
        if (File.Exists(книга)) File.Delete(книга);
        // Пустые: чужие файлы не трогают — пусть сами решают, оставаться им или нет.
        foreach (var каталог in new[] { ролики, папка })
            if (Directory.Exists(каталог) && !Directory.EnumerateFileSystemEntries(каталог).Any())
                Directory.Delete(каталог);
    }

    /// <summary>Путь справки для браузера: если ролики скачаны — книга, где у скачанных
    /// роликов ссылки ведут на локальные файлы (<see cref="КнигаСРоликами"/>); иначе или
    /// если книгу записать не вышло — обычная.</summary>
    public static string ПутьКниги(string версия)
    {
        var начальная = КнигаСправки.Путь(версия);
        var папка = Папка;
        // With nothing downloaded the packaged book is returned as is and no file is written.
        if (Скачано(папка) == 0) return начальная;
        try
        {
            var ролики = Path.Combine(папка, "ролики");
            // Ролики из установки могли обновиться вместе с программой.
            ОсвежитьИзПрограммы(ролики);
            var книгаPdf = Path.Combine(AppContext.BaseDirectory, "Справка.pdf");
            var книга = КнигаСРоликами(File.ReadAllText(начальная), р => File.Exists(Path.Combine(ролики, р.Имя + ".mp4")),
                адресPdf: File.Exists(книгаPdf) ? new Uri(книгаPdf).AbsoluteUri : null);
            var файл = Path.Combine(папка, "Справка.html");
            // UTF-8 without a byte-order mark.
            File.WriteAllText(файл, книга, new UTF8Encoding(false));
            return файл;
        }
        // Битый файл, запертая папка или полная папка пользователя — тот же запасной путь:
        // обычная справка, чтобы кнопка справки в любом случае что-то открыла.
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or НеЗаписалось) { return начальная; }
    }

    /// <summary>
    /// Singleline lets .*? span lines inside the figure; lazy matching stops at the first closing
    /// figure, so each insert is replaced separately.
    /// </summary>
    private static readonly Regex ВставкаСоСсылкой = new(
        @"<figure class=""ролик"" id=""ролик-(?<имя>[^""]+)"">\s*<a class=""ролик__на-сайте"".*?</figure>",
        RegexOptions.Singleline | RegexOptions.CultureInvariant);

    /// <summary>Книга, где вставка каждого скачанного ролика со ссылкой на сайт заменена
    /// вставкой локального файла из папки «ролики»; остальные вставки остаются как были.
    /// Если задан <paramref name="адресPdf"/>, ссылка на буклет ведёт на него.</summary>
    public static string КнигаСРоликами(string книга, Func<РоликСправки, bool> скачан, string? адресPdf)
    {
        // ToDictionary throws on duplicate video names in the catalogue.
        var поИмени = КаталогРоликов.Все.ToDictionary(р => р.Имя);
        var замена = ВставкаСоСсылкой.Replace(книга, совпадение =>
            поИмени.TryGetValue(совпадение.Groups["имя"].Value, out var ролик) && скачан(ролик)
                ? КаталогРоликов.Вставка(ролик, дляСайта: false, папка: "ролики/")
                : совпадение.Value);
        // Ссылка на буклет ведёт на файл рядом с программой; без него остаётся как была.
        return адресPdf is null ? замена : замена.Replace(@"href=""Справка.pdf""", $@"href=""{адресPdf}""", StringComparison.Ordinal);
    }

    /// <summary>Сколько скачано вышло новым и сколько уже лежало.</summary>
    public sealed record Итог(int Скачано, int УжеБыли, IReadOnlyList<string> НетНаСайте);

    /// <summary>Ход скачивания: сколько роликов готово из скольких, сколько байт из скольких
    /// и какой ролик сейчас.</summary>
    public sealed record Ход(int Готово, int Всего, long Байт, long ВсегоБайт, string Сейчас);

    /// <summary>Положить ролики в папку не удалось (папка занята, нет места, нет прав).</summary>
    public sealed class НеЗаписалось(string сообщение, Exception внутри) : Exception(сообщение, внутри);
}
