namespace CybeRio.Data.Открытие;

/// <summary>
/// Определяет вид места, где лежит файл базы, и из него выводит режим работы с базой.
/// </summary>
/// <remarks>
/// Режим <c>WAL</c> не работает по сети и в облачной папке синхронизации; в таких местах режим записи журнала
/// ставится <c>DELETE</c>. <c>WAL</c> допускается только для тома, признанного локальным.
///
/// Порядок сведения сигналов:
/// <list type="number">
/// <item>путь в сетевой ресурс (UNC) — сетевой;</item>
/// <item>имя одного из каталогов пути совпадает целым словом с признаком системы синхронизации, путь лежит
/// в каталоге из переменных окружения OneDrive или каталог базы либо его предок помечен системой
/// синхронизации (Syncthing, Nextcloud/ownCloud) — облачный;</item>
/// <item>иначе — по виду диска: съёмный носитель — съёмный, сетевой диск — сетевой, остальные — локальный;
/// ошибка опроса диска — сетевой.</item>
/// </list>
/// </remarks>
public static class Размещение
{
    // признаки синхронизируемых папок в имени каталога.
    private static readonly string[] ПризнакиОблака =
        ["yandexdisk", "яндекс.диск", "yandex.disk", "dropbox", "google drive", "googledrive",
         "мой диск", "onedrive", "cloud mail.ru", "облако mail.ru", "mail.ru cloud", "pclouddrive",
         "mega", "megasync", "sync.com"];

    /// <summary>Вид размещения по пути. <paramref name="путьКФайлу"/> — путь к файлу базы; саму базу не открывает.</summary>
    public static ТипРазмещения Определить(string путьКФайлу)
    {
        // Null, empty or whitespace input throws before any path work.
        ArgumentException.ThrowIfNullOrWhiteSpace(путьКФайлу);

        string полныйПуть;
        try { полныйПуть = Path.GetFullPath(путьКФайлу); }
        catch { return ТипРазмещения.Локальный; }

        if (полныйПуть.StartsWith(@"\\", StringComparison.Ordinal))
            return ТипРазмещения.Сетевой;

        // Cloud checks run before the drive query, so a synced folder on a local disk still gets
        // the DELETE journal and never WAL.
        if (ПохожеНаОблако(полныйПуть) || СлужбаСинхронизации(полныйПуть) is not null)
            return ТипРазмещения.Облачный;

        // Any failure while querying the volume yields network, which rules out WAL.
        try
        {
            var папката = Path.GetPathRoot(полныйПуть);
            if (!string.IsNullOrEmpty(папката))
            {
                var диск = new DriveInfo(папката);
                return диск.DriveType switch
                {
                    DriveType.Removable => ТипРазмещения.Съёмный,
                    DriveType.Network   => ТипРазмещения.Сетевой,
                    _                   => ТипРазмещения.Локальный,
                };
            }
        }
        catch { return ТипРазмещения.Сетевой; } // непонятный том — считается сетевым

        // Reached only when the path has no root.
        return ТипРазмещения.Локальный;
    }

    /// <summary>Допустим ли для такого размещения режим WAL.</summary>
    /// <remarks>WAL не работает по сети и в облачных папках.</remarks>
    public static bool ДопустимWal(ТипРазмещения размещение) => размещение == ТипРазмещения.Локальный;

    /// <summary>Прагмы, которые база выполняет при открытии на данном виде размещения.</summary>
    public static IReadOnlyList<string> Прагмы(ТипРазмещения размещение) => ДопустимWal(размещение)
        ? ["PRAGMA journal_mode=WAL;", "PRAGMA synchronous=NORMAL;", "PRAGMA foreign_keys=ON;", "PRAGMA busy_timeout=5000;"]
        : ["PRAGMA journal_mode=DELETE;", "PRAGMA locking_mode=EXCLUSIVE;", "PRAGMA synchronous=FULL;",
           "PRAGMA foreign_keys=ON;", "PRAGMA busy_timeout=5000;"];

    /// <summary>Краткое пояснение вида размещения для сберегателя.</summary>
    public static string Пояснение(ТипРазмещения размещение) => размещение switch
    {
        ТипРазмещения.Локальный => "локальный диск",
        ТипРазмещения.Съёмный   => "съёмный носитель",
        ТипРазмещения.Сетевой   => "сетевая папка",
        ТипРазмещения.Облачный  => "папка облачного хранилища или синхронизации",
        _                       => "неизвестно",
    };

    /// <summary>
    /// Каталог базы под меткой системы синхронизации — Syncthing либо Nextcloud/ownCloud; иначе <see langword="null"/>.
    /// </summary>
    /// <remarks>
    /// Проверяются каталог базы и все его предки — как по пути, так и по пути с раскрытыми ссылками.
    /// </remarks>
    public static string? СлужбаСинхронизации(string путьКФайлу)
    {
        string папкаБазы;
        // ArgumentNullException derives from ArgumentException, so a null path also returns null
        // here.
        try { папкаБазы = Path.GetDirectoryName(Path.GetFullPath(путьКФайлу)) ?? string.Empty; }
        catch (Exception exc) when (exc is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return null;
        }

        // A root path has no containing directory, so there is nothing to scan.
        if (папкаБазы.Length == 0)
            return null;

        // Путь каталога как есть и, если отличается, он же с раскрытыми ссылками.
        var вариантыПредокаталога = new List<string> { папкаБазы };
        // The resolved path is scanned too, so a marker reachable only through a link is still
        // found.
        var безСсылок = БезСсылок(папкаБазы);
        if (безСсылок is not null && !string.Equals(безСсылок, папкаБазы, StringComparison.Ordinal))
            вариантыПредокаталога.Add(безСсылок);

        foreach (var путьПоочередно in вариантыПредокаталога)
        {
            // Walks up to the root, where Parent becomes null.
            for (DirectoryInfo? предок = new(путьПоочередно); предок is not null; предок = предок.Parent)
            {
                // Errors are caught per ancestor, so one unreadable directory does not stop the
                // scan of the rest.
                try
                {
                    // A missing ancestor is skipped rather than ending the walk.
                    if (!предок.Exists)
                        continue;

                    var имя = предок.FullName;

                    // 1. Метка папки Syncthing.
                    if (Directory.Exists(Path.Combine(имя, ".stfolder")) ||
                        File.Exists(Path.Combine(имя, ".stfolder")))
                        return "Syncthing";

                    // 2. Журнал и база синхронизации Nextcloud и ownCloud.
                    if (File.Exists(Path.Combine(имя, ".nextcloudsync.log")) ||
                        File.Exists(Path.Combine(имя, ".owncloudsync.log")) ||
                        Directory.EnumerateFiles(имя, ".sync_*.db").Any() ||
                        Directory.EnumerateFiles(имя, "._sync_*.db").Any())
                        return "Nextcloud";
                }
                catch (Exception exc) when (exc is IOException or UnauthorizedAccessException
                                               or System.Security.SecurityException or ArgumentException)
                {
                    // предок недоступен — дальше идут остальные каталоги
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Путь <paramref name="путь"/> с раскрытыми ссылками в каждом звене; если ссылок нет — сам путь;
    /// <see langword="null"/>, если раскрыть нельзя.
    /// </summary>
    internal static string? БезСсылок(string путь)
    {
        try
        {
            var корень = Path.GetPathRoot(путь);
            if (string.IsNullOrEmpty(корень))
                return null;
            var текущийпуть = корень;
            // Empty entries are dropped so doubled separators add no empty segments.
            foreach (var звено in путь[корень.Length..].Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar],
                StringSplitOptions.RemoveEmptyEntries))
            {
                текущийпуть = Path.Combine(текущийпуть, звено);
                var каталог = new DirectoryInfo(текущийпуть);
                // Later segments are appended to the resolved target. If link points to D:\x, then
                // C:\a\link\b becomes D:\x\b.
                if (каталог.LinkTarget is not null &&
                    каталог.ResolveLinkTarget(true) is { } разрешено)
                    текущийпуть = Path.GetFullPath(разрешено.FullName);
            }
            return текущийпуть;
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException
                                       or System.Security.SecurityException or ArgumentException)
        {
            // With null, the caller scans only the path as given.
            return null; // раскрыть ссылки не удалось
        }
    }

    /// <summary>
    /// Конфликтные копии базы, которые система синхронизации создаёт рядом с настоящей, упорядоченные по имени.
    /// </summary>
    public static IReadOnlyList<string> КонфликтныеКопии(string путьБазы)
    {
        try
        {
            var полный = Path.GetFullPath(путьБазы);
            var папка = Path.GetDirectoryName(полный);
            if (папка is null || !Directory.Exists(папка))
                return [];
            var основа = Path.GetFileNameWithoutExtension(полный);
            var расширение = Path.GetExtension(полный);
            // Only names starting with the base and ending with the extension are listed. For
            // "budget.db", "budget.sync-conflict-X.db" qualifies.
            return Directory.EnumerateFiles(папка, основа + "*" + расширение)
                .Where(ф => !string.Equals(Path.GetFullPath(ф), полный, StringComparison.OrdinalIgnoreCase))
                .Where(ф =>
                {
                    // Lowercasing makes the conflict markers match regardless of case.
                    var имя = Path.GetFileNameWithoutExtension(ф).ToLowerInvariant();
                    return имя.Contains(".sync-conflict-") || имя.Contains("conflicted copy")
                        || имя.Contains("конфликтующая копия") || имя.Contains("конфликтная копия");
                })
                .Order(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return [];
        }
    }

    /// <summary>Похож ли путь на облачную папку: по именам каталогов и по переменным окружения OneDrive.</summary>
    private static bool ПохожеНаОблако(string полныйПуть)
    {
        // The path is lowercased once, so the later ordinal comparisons ignore case.
        var низ = полныйПуть.ToLowerInvariant();
        // Only directory names are checked, so a database file named after a service does not
        // count.
        var папка = Path.GetDirectoryName(низ) ?? string.Empty;

        // Признак должен совпасть с именем каталога целым словом, а не частью другого слова.
        string[] деления = папка.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar], StringSplitOptions.RemoveEmptyEntries);
        foreach (var деление in деления)
            foreach (var признак in ПризнакиОблака)
                if (ЦелымСловом(деление, признак))
                    return true;

        // Переменные окружения OneDrive указывают корень синхронизируемой папки.
        string[] кодыДанных = ["OneDrive", "OneDriveConsumer", "OneDriveCommercial"];
        foreach (var код in кодыДанных)
        {
            var каталогСистемы = Environment.GetEnvironmentVariable(код);
            if (!string.IsNullOrEmpty(каталогСистемы) &&
                низ.StartsWith(каталогСистемы.ToLowerInvariant(), StringComparison.Ordinal))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A marker counts only when the characters on both sides are not letters or digits, or are the
    /// string's edges. For "mega", "mega backup" matches, while "omega" and "megabytes" do not.
    /// </summary>
    internal static bool ЦелымСловом(string имяПапки, string признак)
    {
        int позиция = имяПапки.IndexOf(признак, StringComparison.Ordinal);
        while (позиция >= 0)
        {
            int конец = позиция + признак.Length;
            bool слеваЛеттер = позиция > 0 && char.IsLetterOrDigit(имяПапки[позиция - 1]);
            bool справаЛеттер = конец < имяПапки.Length && char.IsLetterOrDigit(имяПапки[конец]);
            if (!слеваЛеттер && !справаЛеттер)
                return true;
            // The search advances by one character, not by the marker length, so overlapping and
            // later occurrences are still tried. In "megamix mega", the match at 0 fails and the
            // one at 8 succeeds.
            позиция = имяПапки.IndexOf(признак, позиция + 1, StringComparison.Ordinal);
        }
        return false;
    }
}
