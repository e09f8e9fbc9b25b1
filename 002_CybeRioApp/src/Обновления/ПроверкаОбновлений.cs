using System.Diagnostics;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using CybeRio.Core;
using Microsoft.Win32;

namespace CybeRio.App.Обновления;

/// <summary>
/// Проверка и установка обновлений — без магазинов и без телеметрии.
///
/// Проверка идёт по просьбе человека и при запуске, если не выключено «Проверять при запуске программы»: GET с заголовком «не кэшировать».
///
/// Описание версии — маленький подписанный JSON на сайте программы (<see cref="АдресВерсии"/>):
/// версия и отдельный пакет для каждой системы — установщик для Windows, архив с .app для macOS,
/// архив с папкой программы для Linux.
/// </summary>
public static class ПроверкаОбновлений
{
    /// <summary>Описание последней версии.</summary>
    public static string АдресВерсии => НастройкиОбновлений.Выкладка + ПодписьВыпуска.ИмяОписания;

    /// <summary>Подпись описания последней версии.</summary>
    public static string АдресПодписи => НастройкиОбновлений.Выкладка + ПодписьВыпуска.ИмяПодписи;

    /// <summary>Сайт программы — чтобы ссылка, пришедшая из сети, не повела в чужое место.</summary>
    public const string Страница = "https://updates.example/cyberio/";

    /// <summary>Почта для обратной связи.</summary>
    public const string Почта = "feedback@updates.example";

    private const string ИмяФайлаНастроек = "обновления.json";

    /// <summary>
    /// <b>Свой</b> экземпляр <see cref="HttpClient"/> на описание версии: свой таймаут, ограничение
    /// размера ответа и запрет кэша.
    /// </summary>
    private static readonly HttpClient Сеть = СетьОписания();

    /// <summary>Отдельный клиент на скачивание пакета — с более долгим таймаутом.</summary>
    private static readonly HttpClient Загрузка = СетьПрограммы.Клиент(TimeSpan.FromSeconds(90));

    /// <summary>Имя ярлыка и значка программы на Linux.</summary>
    public const string ИмяLinux = "domashnie-finansy";

    /// <summary>
    /// Имена файлов ярлыка <b>прежней</b> сборки — убираются в <see cref="ОбновитьЯрлыкLinux(string,string,bool)"/>.
    /// </summary>
    private static readonly string[] ПрежниеИменаLinux = ["домашние-финансы.desktop", "домашние-финансы.xml", "домашние-финансы.png"];

    private static HttpClient СетьОписания()
    {
        var клиент = СетьПрограммы.Клиент(TimeSpan.FromSeconds(20));
        // The description and its signature are both read through this client, so each response is
        // capped at 1 MiB (1048576 bytes).
        клиент.MaxResponseContentBufferSize = 1048576;
        return клиент;
    }

    /// <summary>Срок ответа при скачивании пакета.</summary>
    public static TimeSpan СрокОтветаНаЗагрузку => Загрузка.Timeout;

    static ПроверкаОбновлений()
    {
        Сеть.DefaultRequestHeaders.UserAgent.ParseAdd($"CybeRio/{ОПрограмме.Номер}");
        // The no-cache header asks proxies for a fresh copy, so a user's check is never answered
        // with a stale description.
        Сеть.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
        Загрузка.DefaultRequestHeaders.UserAgent.ParseAdd($"CybeRio/{ОПрограмме.Номер}");
    }
    /// <summary>Текущая версия программы.</summary>
    public static Version Текущая =>
        Version.TryParse(ОПрограмме.Номер, out var в) ? в : new Version(0, 0);

    /// <summary>Настройки обновлений.</summary>
    public static НастройкиОбновлений Настройки()
    {
        try
        {
            var файл = СписокБаз.ГдеХранить(ИмяФайлаНастроек);
            if (File.Exists(файл))
                return JsonSerializer.Deserialize<НастройкиОбновлений>(File.ReadAllText(файл)) ?? new();
        }
        catch { }
        return new НастройкиОбновлений();
    }

    /// <summary>Сохранить настройки.</summary>
    public static void Сохранить(НастройкиОбновлений н)
    {
        try
        {
            var файл = СписокБаз.ГдеХранить(ИмяФайлаНастроек);
            // The folder is created first because it may not exist on the first save. Write errors
            // are ignored.
            Directory.CreateDirectory(Path.GetDirectoryName(файл)!);
            File.WriteAllText(файл, JsonSerializer.Serialize(н, new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            }));
        }
        catch { }
    }

    /// <summary>Проверить наличие новой версии.</summary>
    public static async Task<ОписаниеВерсии?> Проверить(CancellationToken отмена = default)
    {
        var описание = await Прочитать(отмена);
        var новая = описание?.Номер;
        // Only a strictly newer version counts. An equal or older one, or an unreadable
        // description, gives null.
        return новая is not null && новая > Текущая ? описание : null;
    }

    /// <summary>
    /// Проверка при запуске программы: только при «Проверять при запуске программы»;
    /// версия, от которой отказались («Пропустить версию»), больше не предлагается.
    /// </summary>
    public static async Task<ОписаниеВерсии?> ПроверитьПриЗапуске(НастройкиОбновлений настройки, CancellationToken отмена = default)
    {
        if (!настройки.ПроверятьПриЗапуске)
            return null;
        var новая = await Проверить(отмена);
        return новая is not null && новая.Версия != настройки.ПропущеннаяВерсия ? новая : null;
    }

    /// <summary>
    /// Описание последней версии. Подпись сверяется <b>до</b> разбора (<see cref="ОписаниеВерсии.Разобрать"/>).
    /// </summary>
    /// <remarks>Если подпись не сошлась — одна повторная попытка через три секунды.</remarks>
    public static async Task<ОписаниеВерсии?> Прочитать(CancellationToken отмена = default)
    {
        var (json, подпись) = await СкачатьОписание(отмена);
        // The signature is checked before any parsing. On a mismatch there is one retry after
        // three seconds. The second result goes to Разобрать, which checks it again with the same
        // key.
        if (!ПодписьВыпуска.Проверить(json, подпись, "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE9hi/DOn1XrERXOaSVypILpNGZR8uz6+EN2JwfnZxaMl0VVUddyzHRdBw11WcFm209G80sFhUHP20Ns0UCrZYRg=="))
        {
            await Task.Delay(TimeSpan.FromSeconds(3), отмена);
            (json, подпись) = await СкачатьОписание(отмена);
        }
        return ОписаниеВерсии.Разобрать(json, подпись, "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE9hi/DOn1XrERXOaSVypILpNGZR8uz6+EN2JwfnZxaMl0VVUddyzHRdBw11WcFm209G80sFhUHP20Ns0UCrZYRg==");
    }

    /// <summary>
    /// Скачать описание версии и его подпись.
    /// </summary>
    /// <remarks>Если подписи на сайте нет (404), вместо неё вернётся null; при любой иной беде — исключение.</remarks>
    private static async Task<(byte[] Json, string? Подпись)> СкачатьОписание(CancellationToken отмена)
    {
        var json = await Сеть.GetByteArrayAsync(АдресВерсии, отмена);
        using var ответ = await Сеть.GetAsync(АдресПодписи, отмена);
        // A missing signature (404) is not an error here. A null signature is passed on, and
        // Разобрать decides what to do with it.
        if (ответ.StatusCode == System.Net.HttpStatusCode.NotFound) return (json, null);
        ответ.EnsureSuccessStatusCode();
        return (json, await ответ.Content.ReadAsStringAsync(отмена));
    }

    /// <summary>Собственный бандл .app на macOS (откуда реально запущена копия).</summary>
    public static string? ПутьБандлаMac
    {
        get
        {
            if (!OperatingSystem.IsMacOS()) return null;
            // BaseDirectory is ".../X.app/Contents/MacOS/". After trimming, the first Parent gives
            // Contents and the second gives the .app folder.
            var base_ = AppContext.BaseDirectory.TrimEnd('/');
            var macOs = new DirectoryInfo(base_).Parent;       // Contents
            var контейнер = macOs?.Parent;                      // ….app
            if (контейнер is null || !контейнер.Name.EndsWith(".app", StringComparison.OrdinalIgnoreCase))
                return null;
            return контейнер.FullName;
        }
    }

    /// <summary>Установлена ли программа в папку — то есть можно ли ставить поверх, не спросив прав.</summary>
    /// <remarks>
    /// Windows: в деинсталлере есть запись именно этой папки. Linux: в /opt/ и /usr/ поставить поверх нельзя,
    /// иначе — если в папку программы можно писать. macOS: программа запущена из бандла .app.
    /// </remarks>
    public static bool Установлена
    {
        get
        {
            if (OperatingSystem.IsMacOS()) return ПутьБандлаMac is not null;
            if (OperatingSystem.IsLinux())
            {
                var база = AppContext.BaseDirectory;
                // Folders under /opt/ and /usr/ normally need administrator rights, so they count
                // as not installed even if writable.
                if (база.StartsWith("/opt/", StringComparison.Ordinal) || база.StartsWith("/usr/", StringComparison.Ordinal))
                    return false;
                try
                {
                    // Writing and deleting an empty file is the actual test of write access. Any
                    // failure means no.
                    var проба = Path.Combine(база, ".проба-записи");
                    File.WriteAllText(проба, "");
                    File.Delete(проба);
                    return true;
                }
                catch { return false; }
            }
            // Both per-user and per-machine installs are checked. Only a record pointing to this
            // very folder counts.
            if (OperatingSystem.IsWindows()) return ЕстьЗаписьУстановки(RegistryHive.CurrentUser) || ЕстьЗаписьУстановки(RegistryHive.LocalMachine);
            return false;
        }
    }

    /// <summary>Скачать пакет обновления — то, что содержит <see cref="ОписаниеВерсии.АдресДляЭтойМашины"/>.</summary>
    public static async Task<string> Скачать(ОписаниеВерсии описание, IProgress<double>? ход,
        CancellationToken отмена = default)
    {
        var адрес = описание.АдресДляЭтойМашины() ?? throw new InvalidOperationException("В описании версии нет пакета для этой системы.");
        var (url, имяФайла, ожидаемая) = описание.ПакетДля(адрес);
        var temp = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "ДомашниеФинансы-обновление"));
        Directory.CreateDirectory(temp);
        // Any earlier package with the same file name is kept, because File.Create will overwrite
        // it.
        УбратьПрежниеПакеты(temp, имяФайла);
        var файл = Path.GetFullPath(Path.Combine(temp, имяФайла));
        // Имя файла из адреса не должно выводить за пределы папки обновления.
        if (!файл.StartsWith(temp.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            throw ОбновлениеНеПодлинно.Пакет("имя файла в адресе пакета недопустимое");
        try
        {
            using var ответ = await Загрузка.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, отмена);
            ответ.EnsureSuccessStatusCode();
            var всего = ответ.Content.Headers.ContentLength;
            // Контрольную сумму считаем тем же проходом, что и пишем, — не перечитывая готовый файл.
            using var хеш = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            using (var поток = await ответ.Content.ReadAsStreamAsync(отмена))
            using (var выход = File.Create(файл))
            {
                var буфер = new byte[81920];
                long прочитано = 0;
                int n;
                while ((n = await поток.ReadAsync(буфер, отмена)) > 0)
                {
                    await выход.WriteAsync(буфер.AsMemory(0, n), отмена);
                    хеш.AppendData(буфер, 0, n);
                    прочитано += n;
                    // Progress is reported only when the server sent a length. For example, 40960
                    // of 81920 bytes reports 0.5.
                    if (всего > 0) ход?.Report((double)прочитано / всего.Value);
                }
            }
            // The expected sum is compared ordinally with lowercase hex, so it must be lowercase
            // hex of SHA-256.
            var скачанная = Convert.ToHexString(хеш.GetHashAndReset()).ToLowerInvariant();
            if (!string.Equals(скачанная, ожидаемая, StringComparison.Ordinal))
            {
                try { File.Delete(файл); } catch { }
                throw ОбновлениеНеПодлинно.Пакет("скачанный файл не совпал с подписанной контрольной суммой — повреждён при скачивании или подменён");
            }
            return файл;
        }
        catch
        {
            // Частично скачанное не должно оставаться в папке обновления.
            try { File.Delete(файл); } catch { }
            // Every failure, cancellation included, deletes the partial file. The checksum path
            // has already deleted it, and the second delete is harmless.
            throw;
        }
    }

    /// <summary>
    /// Убрать из папки обновления пакеты, скачанные раньше, — всё, кроме <paramref name="кромеИмени"/>.
    /// </summary>
    public static int УбратьПрежниеПакеты(string папка, string кромеИмени)
    {
        var снято = 0;
        try
        {
            if (!Directory.Exists(папка)) return 0;
            foreach (var файл in Directory.EnumerateFiles(папка))
            {
                // The comparison ignores case so that one name that differs only in case is still
                // treated as the current package.
                if (string.Equals(Path.GetFileName(файл), кромеИмени, StringComparison.OrdinalIgnoreCase)) continue;
                try { File.Delete(файл); снято++; }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException) { /* занят — попробуем в другой раз */ }
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        return снято;
    }

    /// <summary>
    /// Установить скачанный пакет. На Windows пакет запускается и закрывает программу; на macOS и
    /// Linux — заменой папки программы содержимым архива и перезапуском.
    /// </summary>
    public static bool Установить(string путьКПакету)
    {
        if (OperatingSystem.IsMacOS() || OperatingSystem.IsLinux()) { УстановитьЗаменой(путьКПакету); return true; }

        // The installer closes this program itself. False tells the caller that nothing will be
        // relaunched from here.
        Process.Start(new ProcessStartInfo(путьКПакету, "/SILENT /CLOSEAPPLICATIONS /NORESTART") { UseShellExecute = true });
        return false;
    }

    /// <summary>
    /// Заменить собственную папку программы содержимым архива и перезапустить её (macOS .app / Linux).
    /// </summary>
    private static void УстановитьЗаменой(string путьКАрхиву)
    {
        var корень = OperatingSystem.IsMacOS()
            ? (ПутьБандлаMac ?? throw new InvalidOperationException("Программа запущена не из пакета .app — обновите заменой папки вручную."))
            : Path.GetFullPath(AppContext.BaseDirectory).TrimEnd('/');
        // Unpacking next to the program keeps the later move a rename on the same volume. Only the
        // temporary-folder fallback needs a copy.
        var temp = ПапкаРазбора(корень);

        void РаспаковатьGzip()
        {
            using var поток = File.OpenRead(путьКАрхиву);
            using var tar = new System.IO.Compression.GZipStream(поток, System.IO.Compression.CompressionMode.Decompress);
            System.Formats.Tar.TarFile.ExtractToDirectory(tar, temp, overwriteFiles: true);
        }
        try
        {
            // Managed extraction is tried first. If it throws, the folder is emptied and the
            // system tar is run instead. If that fails too, the first exception is rethrown with
            // its original stack, not the tar error.
            РаспаковатьGzip();
        }
        catch (Exception e)   // запасной путь — системный tar
        {
            try
            {
                if (Directory.Exists(temp)) Directory.Delete(temp, true);
                Directory.CreateDirectory(temp);
                using var tar = Process.Start(new ProcessStartInfo("tar") { ArgumentList = { "-xzf", путьКАрхиву, "-C", temp }, UseShellExecute = false })
                    ?? throw new InvalidOperationException("tar не запустился");
                tar.WaitForExit();
                if (tar.ExitCode != 0) throw new InvalidDataException($"tar завершился с кодом {tar.ExitCode}");
            }
            catch { ExceptionDispatchInfo.Throw(e); }
        }
        // On macOS the archive must contain a .app folder, and only the first match is used. On
        // Linux the whole unpacked folder becomes the program folder.
        var источник = OperatingSystem.IsMacOS()
            ? Directory.GetDirectories(temp, "*.app").FirstOrDefault() ?? throw new InvalidDataException("В архиве обновления не нашлось пакета .app.")
            : temp;

        // Текущую папку — в резервную, новую — на её место; при сбое — откат.
        var бэкап = корень + ".старый-" + Guid.NewGuid().ToString("N")[..6];
        // The running folder is renamed to a random ".старый-" backup before the new one takes its
        // place. If the move fails, any partial folder at the old path is deleted and the backup
        // is renamed back, so the program is never left without a folder.
        Directory.Move(корень, бэкап);
        try { Переместить(источник, корень); }
        catch { if (Directory.Exists(корень)) Directory.Delete(корень, true); Directory.Move(бэкап, корень); throw; }
        try { if (Directory.Exists(temp)) Directory.Delete(temp, true); } catch { }

        // Перенести из старой копии файлы, которых нет в новой, и папку «Обучение».
        var старый = OperatingSystem.IsMacOS() ? Path.Combine(бэкап, "Contents", "MacOS") : бэкап;
        var новый = OperatingSystem.IsMacOS() ? Path.Combine(корень, "Contents", "MacOS") : корень;
        // Only top-level files missing from the new copy are carried over, so files shipped in the
        // new copy always win. Subfolders other than "Обучение" stay in the backup and are deleted
        // with it.
        foreach (var файл in Directory.GetFiles(старый))
        {
            var к = Path.Combine(новый, Path.GetFileName(файл));
            if (!File.Exists(к)) File.Copy(файл, к);
        }
        var обучениеСтарое = Path.Combine(старый, "Обучение");
        var обучениеНовое = Path.Combine(новый, "Обучение");
        if (Directory.Exists(обучениеСтарое) && !Directory.Exists(обучениеНовое))
            try { Directory.Move(обучениеСтарое, обучениеНовое); } catch { }
        // Failures from here on are ignored, because the new version is already in place.
        try { Directory.Delete(бэкап, true); } catch { }
        if (!OperatingSystem.IsMacOS()) ОбновитьЯрлыкLinux(корень);
        // The new process gets this process's id, so it can tell that it was started after an
        // update.
        Process.Start(ЗапускПослеОбновления(корень, OperatingSystem.IsMacOS()));
    }

    /// <summary>
    /// Что запустить после замены: на macOS — бандл через <c>open</c>, на Linux — исполняемый файл
    /// программы в её папке; в обоих случаях с номером прежнего процесса в аргументе.
    /// </summary>
    public static ProcessStartInfo ЗапускПослеОбновления(string корень, bool мак)
    {
        var ключ = "--после-обновления=" + Environment.ProcessId;
        return мак
            ? new ProcessStartInfo("/usr/bin/open") { ArgumentList = { "-n", корень, "--args", ключ }, UseShellExecute = false }
            : new ProcessStartInfo(Path.Combine(корень, "CybeRio.App"))
                { ArgumentList = { ключ }, UseShellExecute = false, WorkingDirectory = корень };
    }

    /// <summary>
    /// Куда распаковать пакет для замены: по возможности в скрытую папку рядом с программой — так
    /// замена идёт без копирования (один том); иначе во временную папку.
    /// </summary>
    public static string ПапкаРазбора(string корень)
    {
        var базовая = корень.TrimEnd('/', '\\');
        // For "/a/b" the sibling is "/a/.b.обновление". A root with no parent gives an empty path,
        // and that candidate is skipped.
        var рядом = Path.GetDirectoryName(базовая) is { } род
            ? Path.Combine(род, "." + Path.GetFileName(базовая) + ".обновление")
            : string.Empty;
        foreach (var основная in new[] { рядом, Path.Combine(Path.GetTempPath(), "ДомашниеФинансы-обновление", "разбор") })
        {
            if (основная.Length == 0) continue;
            try
            {
                // Остатки прежних попыток убираем и заводим свежую папку.
                if (Directory.Exists(основная)) Directory.Delete(основная, true);
                Directory.CreateDirectory(основная);
                return основная;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { /* папка недоступна — пробуем дальше */ }
        }
        // Both the sibling folder and the temp folder failed.
        throw new IOException("Не нашлось папки, куда распаковать обновление.");
    }

    /// <summary>
    /// Переименовать (тот же том — без копирования) или, если тома разные, копией.
    /// </summary>
    public static void Переместить(string откуда, string куда)
    {
        try { Directory.Move(откуда, куда); }
        catch (IOException) when (Directory.Exists(откуда) && !Directory.Exists(куда))
        {
            СкопироватьПапку(откуда, куда);        // разные тома — копируем
            try { Directory.Delete(откуда, true); } catch { }
        }
    }

    /// <summary>Рекурсивная копия папки (разные тома).</summary>
    public static void СкопироватьПапку(string откуда, string куда)
    {
        Directory.CreateDirectory(куда);
        foreach (var файл in Directory.GetFiles(откуда))
        {
            var назначение = Path.Combine(куда, Path.GetFileName(файл));
            File.Copy(файл, назначение, true);
            // Copying does not keep Unix mode bits, so they are set explicitly or the executable
            // would lose its run permission.
            if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(назначение, File.GetUnixFileMode(файл)); // исполняемый бит
        }
        foreach (var папка in Directory.GetDirectories(откуда))
            СкопироватьПапку(папка, Path.Combine(куда, Path.GetFileName(папка)));
    }

    /// <summary>
    /// Обновить ярлык (.desktop) и описание типа файлов в домашней папке после замены программы.
    /// </summary>
    private static void ОбновитьЯрлыкLinux(string корень) => ОбновитьЯрлыкLinux(корень, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

    /// <summary>
    /// Поправить ярлык при запуске — только если он указывает на эту же копию программы.
    /// </summary>
    public static void ПоправитьЯрлыкLinux()
    {
        if (OperatingSystem.IsLinux())
            ОбновитьЯрлыкLinux(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar),
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), толькоСвой: true);
    }

    public static bool ОбновитьЯрлыкLinux(string корень, string дом, bool толькоСвой = false)
    {
        try
        {
            // Файлы ярлыка прежней сборки с кириллическими именами убираем.
            foreach (var прежний in ПрежниеИменаLinux)
            {
                // Deleting missing files is harmless, and errors are ignored so the shortcut
                // update still runs.
                try { File.Delete(Path.Combine(корень, прежний)); } catch { }
            }
            var файлЯрлыка = Path.Combine(дом, ".local", "share", "applications", "domashnie-finansy.desktop");
            var шаблон = Path.Combine(корень, "domashnie-finansy.desktop");
            // Without an existing shortcut in the home folder, nothing is created. The user's
            // choice not to have one stands.
            if (!File.Exists(файлЯрлыка) || !File.Exists(шаблон)) return false;
            // Чужой ярлык (на другую копию программы) не трогаем.
            if (толькоСвой && !File.ReadAllText(файлЯрлыка).Contains("Exec=" + Path.Combine(корень, "CybeRio.App"))) return false;
            var png = Path.Combine(корень, "domashnie-finansy.png");
            // If the program folder has no PNG, the icon falls back to the theme name ИмяLinux.
            var значок = File.Exists(png) ? png : ИмяLinux;
            var текст = File.ReadAllText(шаблон).Replace("__EXE__", Path.Combine(корень, "CybeRio.App")).Replace("__ICON__", значок);
            // An unchanged shortcut returns false, and then the MIME file and the system databases
            // are not touched either.
            if (File.ReadAllText(файлЯрлыка) == текст) return false;
            File.WriteAllText(файлЯрлыка, текст);
            var mime = Path.Combine(дом, ".local", "share", "mime", "packages", "domashnie-finansy.xml");
            var трафарет = Path.Combine(корень, "domashnie-finansy.xml");
            // The MIME description is only refreshed if the user already has one installed.
            if (File.Exists(mime) && File.Exists(трафарет)) File.Copy(трафарет, mime, true);
            // Обновить базы ярлыков и типов файлов.
            foreach (var (программка, папка) in new[]
            {
                ("update-desktop-database", Path.GetDirectoryName(файлЯрлыка)!),
                ("update-mime-database", Path.Combine(дом, ".local", "share", "mime")),
            })
            {
                try
                {
                    var прогон = new ProcessStartInfo(программка);
                    прогон.ArgumentList.Add(папка);
                    прогон.UseShellExecute = false;
                    // Each tool gets at most five seconds. A missing tool or a failure is ignored.
                    Process.Start(прогон)?.WaitForExit(5000);
                }
                catch { }
            }
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Открыть ссылку в браузере по умолчанию: только наш сайт и почта, иначе — страницу программы.
    /// </summary>
    public static void ОткрытьСтраницу(string? адрес = null)
    {
        // Any address that is not allowed is replaced by the program's site rather than refused.
        var куда = МожноОткрыть(адрес) ? адрес! : Страница;
        try { Process.Start(new ProcessStartInfo(куда) { UseShellExecute = true }); }
        catch { } // нет обработчика ссылки в системе — ничего страшного
    }

    /// <summary>
    /// Можно ли отдать ссылку системе на открытие: только адрес с нашего сайта и наша почта.
    /// </summary>
    public static bool МожноОткрыть(string? адрес) =>
        адрес is not null && (ОписаниеВерсии.АдресСНашегоСайта(адрес)
            || адрес.Equals("mailto:" + Почта, StringComparison.OrdinalIgnoreCase)
            || адрес.StartsWith("mailto:" + Почта + "?", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Есть ли в деинсталлере запись об установке программы именно в эту папку.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal static bool ЕстьЗаписьУстановки(RegistryHive улей)
    {
        try
        {
            // The 64-bit view is opened so the uninstall record is found where a 64-bit installer
            // writes it.
            using var корень = RegistryKey.OpenBaseKey(улей, RegistryView.Registry64);
            using var own = корень.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{7B1C5A9E-4F2D-4C8B-9E1A-0D3F6A2B8C71}_is1");
            // Своя копия — та же папка, из которой запущена программа.
            return own?.GetValue("InstallLocation") is string папка
                && Path.GetFullPath(папка).TrimEnd('\\', '/').Equals(
                    Path.GetFullPath(AppContext.BaseDirectory).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Есть ли в системе программа для ссылок на почту.
    /// </summary>
    public static bool ЕстьПочтоваяПрограмма()
    {
        // Other systems, and any registry error, are assumed to have a mail handler.
        if (!OperatingSystem.IsWindows()) return true;
        try
        {
            using var выбор = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\mailto\UserChoice");
            // The user's own choice is checked first, then the system-wide mailto command.
            if (выбор?.GetValue("ProgId") is string proj && proj.Length > 0) return true;
            using var класс = Registry.ClassesRoot.OpenSubKey(@"mailto\shell\open\command");
            return класс?.GetValue(null) is string команда && команда.Length > 0;
        }
        catch { return true; }
    }

    /// <summary>
    /// Тема письма с названием, версией программы и системой.
    /// </summary>
    public static string ТемаПисьма()
    {
        var система = OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "macOS"
            : OperatingSystem.IsAndroid() ? "Android" : OperatingSystem.IsLinux() ? "Linux" : "?";
        return $"{ОПрограмме.Название} {ОПрограмме.Номер} · {система}";
    }

    /// <summary>Ссылка-письмо: тема — с версией и системой, по желанию — выдержка из журнала.</summary>
    public static string АдресПисьма(string? изЖурнала = null)
    {
        // Тема и текст экранируются, чтобы особые символы не разрывали ссылку.
        var адрес = "mailto:" + Почта + "?subject=" + Uri.EscapeDataString(ТемаПисьма());
        // The body is added only when there is a non-blank log excerpt. CRLF line breaks are
        // escaped along with everything else.
        if (!string.IsNullOrWhiteSpace(изЖурнала))
            адрес += "&body=" + Uri.EscapeDataString("Из журнала сбой.log (последнее):\r\n" + изЖурнала!.Trim() + "\r\n\r\n");
        return адрес;
    }
}
