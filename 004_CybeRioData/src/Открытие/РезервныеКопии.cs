/*
 * Makes, lists and prunes zip backups of a SQLite database file, and describes them for display.
 * Снять takes a snapshot, either from a live connection when one is given or from the file itself.
 * It packs the snapshot with a text passport into a .part file, verifies it, renames it to a dated
 * .zip and then calls Проредить. The folder, name prefix and retention count come from rows of the
 * database's Настройки table, and each is computed once per instance and cached in a field.
 * ФайлыКопий recognises three naming schemes, and ДатаИзИмени recovers a UTC time from each, which
 * Осмотреть and Проредить count and sort by.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace CybeRio.Data.Открытие;

public sealed class РезервныеКопии
{
    /// <summary>
    /// Database file whose name, folder and settings drive everything here; when there is no live
    /// connection it is also the file that gets archived.
    /// </summary>
    private string _путьБазы;
    /// <summary>
    /// Optional open connection used for reading settings; this class never opens, closes or
    /// disposes it.
    /// </summary>
    private Microsoft.Data.Sqlite.SqliteConnection _подключение;

    /// <summary>
    /// Retention used when the stored setting is missing or not one of ВариантыХранения.
    /// </summary>
    public const int ХранитьИзКоробки = 10;
    /// <summary>
    /// Zero means unlimited: Проредить returns before deleting anything.
    /// </summary>
    public const int ХранитьВсе = 0;
    /// <summary>За сколько месяцев, включая текущий, держать хотя бы по одной копии.</summary>
    private const int ХранитьМесяцев = 3;
    public const int ДнейЦеликом = 2;
    /// <summary>
    /// Source of "now" for Проредить only; УбратьБрошенныеЧасти reads the system clock directly.
    /// </summary>
    private readonly TimeProvider _время;
    /// <summary>
    /// Keys looked up in the Ключ column of the Настройки table.
    /// </summary>
    public const string КлючПапки = "копии.папка";
    public const string КлючХранить = "копии.хранить";

    /// <summary>Имя файла с копиями в папке (по умолчанию имя базы), чтобы и в одну папку несколько баз складывать.</summary>
    public const string КлючИмени = "копии.имя";
    /// <summary>
    /// Joins the prefix to the date in current-style names; ДатаИзИмени also turns it into a dash
    /// inside the date field.
    /// </summary>
    public const string Разделитель = "_";
    /// <summary>
    /// Name of the zip entry holding the text from Оформить; ПроверитьАрхив requires it.
    /// </summary>
    private const string ИмяПаспорта = "паспорт.txt";
    /// <summary>
    /// Separator of a legacy naming scheme; such files are listed whatever follows it.
    /// </summary>
    private const string ПрежнийРазделитель = "-копия-";
    /// <summary>
    /// Old prefix not tied to any database, so ФайлыКопий opens such archives to decide whether
    /// they belong to this database.
    /// </summary>
    private const string СтароеНачало = "CybeRio-backup-";
    /// <summary>
    /// Choices accepted by Разобрать; anything else falls back to ХранитьИзКоробки.
    /// </summary>
    public static readonly int[] ВариантыХранения =
    [
        5,
        10,
        20,
        50,
        ХранитьВсе
    ];

    /// <summary>Хвост имени наших копий после приставки: дата, время и, возможно, номер.</summary>
    private static readonly System.Text.RegularExpressions.Regex СвойХвост =
        new(@"^\d{4}-\d{2}-\d{2}_\d{2}-\d{2}(-\d+)?\.zip$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    /// <summary>
    /// Suffix of an archive still being written; such files end in ".zip.part", so the "*.zip"
    /// listing skips them.
    /// </summary>
    public const string РасширениеЧасти = ".part";
    /// <summary>
    /// Lazily computed caches: setting changes made after first use are not seen by the same
    /// instance.
    /// </summary>
    private string _приставка;
    private int? _хранить;
    private string _папка;

    /// <summary>
    /// Without a connection, settings are read through a short-lived read-only connection to
    /// путьБазы.
    /// </summary>
    public РезервныеКопии(string путьБазы, TimeProvider время = null, Microsoft.Data.Sqlite.SqliteConnection подключение = null)
    {
        _путьБазы = путьБазы;
        _подключение = подключение;
        _время = время ?? TimeProvider.System;
    }

    // ---------- где и как часто ----------

    private string ВычислитьПриставку()
    {
        // A stored name made only of spaces trims to empty and falls back to the database file
        // name.
        string имя = Очистить(ПрочитатьНастройку(КлючИмени) ?? string.Empty);
        return имя.Length > 0 ? имя : ПриставкаИзКоробки;
    }

    /// <summary>Убирает из имени файла то, чем пользователь мог назвать базу: запрещённые в имени файла знаки.</summary>
    public static string Очистить(string имя)
    {
        // Each forbidden character becomes '_', then outer spaces are trimmed; for example "a/b "
        // becomes "a_b" where '/' is forbidden.
        char[] плохие = Path.GetInvalidFileNameChars();
        return new string(имя.Select(с => Array.IndexOf(плохие, с) >= 0 ? '_' : с).ToArray()).Trim();
    }

    /// <summary>
    /// Returns a lazy sequence, so the folder is scanned each time it is enumerated.
    /// </summary>
    public IEnumerable<string> ФайлыКопий()
    {
        if (!Directory.Exists(Папка))
        {
            return [];
        }
        string своё = Приставка + Разделитель;
        string прежнее = Приставка + ПрежнийРазделитель;
        return Directory.EnumerateFiles(Папка, "*.zip").Where(п =>
        {
            string имя = Path.GetFileName(п);
            // Rechecked by hand so that a search pattern matching longer extensions cannot let
            // other files through.
            if (!имя.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // && binds tighter than ||, giving three alternatives: current prefix with a strict
            // date tail, legacy prefix with any tail, or old shared prefix that passes
            // НеЧужаяСтарая.
            return имя.StartsWith(своё, StringComparison.OrdinalIgnoreCase) && СвойХвост.IsMatch(имя[своё.Length..])
                || имя.StartsWith(прежнее, StringComparison.OrdinalIgnoreCase)
                || имя.StartsWith(СтароеНачало, StringComparison.OrdinalIgnoreCase) && НеЧужаяСтарая(п);
        });
    }

    /// <summary>
    /// Архив со старым общим именем считается чужим, если в нём есть файлы с
    /// расширением нашей базы, но ни один не назван как наша база.
    /// Если открыть архив не получилось, он считается своим.
    /// </summary>
    private bool НеЧужаяСтарая(string путь)
    {
        // Only the file name counts, so a database with the same name elsewhere matches too.
        string нашФайл = Path.GetFileName(_путьБазы);
        try
        {
            using ZipArchive архив = ZipFile.OpenRead(путь);
            // Entry names are compared without their folder part inside the archive.
            var файлыБазы = архив.Entries.Where(в => ПризнакиФайла.РасширениеНаше(в.Name)).ToList();
            // An archive with no database-like entries counts as ours; so does one that has an
            // entry named exactly like our file, case ignored.
            return файлыБазы.Count == 0
                || файлыБазы.Any(в => string.Equals(в.Name, нашФайл, StringComparison.OrdinalIgnoreCase));
        }
        catch
        {
            // Unreadable or corrupt archives are kept in the list rather than hidden.
            return true;
        }
    }

    /// <summary>
    /// Gives prefix, separator, "yyyy-MM-dd", "_" and "HH-mm", using the clock time held in когда
    /// without converting it; ДатаИзИмени later reads that time as UTC.
    /// </summary>
    public string ИмяАрхива(DateTimeOffset когда)
    {
        string приставка = Приставка;
        return $"{приставка}{Разделитель}{когда:yyyy-MM-dd}_{когда:HH-mm}.zip";
    }

    /// <summary>
    /// The result, including the keep-all value after a failed read, is cached for the life of the
    /// instance.
    /// </summary>
    public int Хранить
    {
        get
        {
            if (_хранить is int ранее)
            {
                return ранее;
            }
            string значение = ПрочитатьНастройку(КлючХранить, out bool сбой);
            // A failed read means keep everything, so nothing is deleted; a missing row gives
            // null, and Разобрать turns that into ХранитьИзКоробки.
            int число = сбой ? ХранитьВсе : Разобрать(значение);
            _хранить = число;
            return число;
        }
    }

    /// <summary>
    /// Настройка хранится в базе как строка: всё, что не число из ВариантыХранения,
    /// заменяется на ХранитьИзКоробки.
    /// </summary>
    public static int Разобрать(string значение)
        => !int.TryParse(значение, out int число) || Array.IndexOf(ВариантыХранения, число) < 0
            ? РезервныеКопии.ХранитьИзКоробки
            : число;

    /// <summary>
    /// Computed on first access; later changes to the folder setting are not picked up by this
    /// instance.
    /// </summary>
    public string Папка
    {
        get
        {
            return _папка ?? (_папка = ВычислитьПапку());
        }
    }

    private string ВычислитьПапку()
    {
        // Default is a "Копии" folder beside the database; GetFullPath makes a bare file name
        // resolve against the current directory.
        string рядом = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_путьБазы)) ?? ".", "Копии");
        try
        {
            string своя = ПрочитатьНастройку(КлючПапки);
            // Blank values are rejected after trimming, but the untrimmed value is what gets
            // created and returned.
            if (своя != null && своя.Trim().Length > 0)
            {
                // If creating the chosen folder throws, the catch below falls back to the folder
                // beside the database.
                Directory.CreateDirectory(своя);
                return своя;
            }
        }
        catch
        {
        }
        return рядом;
    }

    /// <summary>
    /// Counts only listed files whose name yields a date, and finds the newest of those dates.
    /// </summary>
    public РезервныеКопии.Сведения Осмотреть()
    {
        if (!Directory.Exists(Папка))
        {
            return new(0, 0L, null);
        }
        int сколько = 0;
        long байт = 0L;
        DateTimeOffset? последняя = null;
        foreach (string путь in ФайлыКопий())
        {
            DateTimeOffset? когда = ДатаИзИмени(путь);
            if (!когда.HasValue)
            {
                continue;
            }
            сколько++;
            try
            {
                // A file whose size cannot be read is still counted, but adds nothing to the
                // total.
                байт += new FileInfo(путь).Length;
            }
            catch
            {
            }
            DateTimeOffset? новая;
            if (последняя.HasValue)
            {
                новая = когда;
                DateTimeOffset? прежняя = последняя;
                // Both values are set at this point, so this keeps the first date seen and then
                // replaces it only with a strictly later one.
                if (!(новая.HasValue & прежняя.HasValue ? новая.GetValueOrDefault() > прежняя.GetValueOrDefault() : false))
                    continue;
            }
            последняя = когда;
        }

        return new РезервныеКопии.Сведения(сколько, байт, последняя);
    }

    public static string Подпись(РезервныеКопии.Сведения с)
    {
        // Both checks give the same text; an empty result from Осмотреть has count 0 and no date.
        if (с.Сколько == 0)
        {
            return "Копий в папке пока нет.";
        }
        if (!с.Последняя.HasValue)
        {
            return "Копий в папке пока нет.";
        }
        // The time is shown in the machine's local zone although file names carry UTC.
        return $"Последняя копия: {с.Последняя.Value.ToLocalTime():dd.MM.yyyy HH:mm} · копий в папке: {с.Сколько} · занимают {Размер(с.Байт)}.";
    }

    private static string Размер(long байт)
    {
        // From 1 MiB up, megabytes with at most one decimal, for example 1572864 bytes gives 1.5
        // МБ; below that, whole kilobytes, so 500 bytes gives 0 КБ. The decimal sign follows the
        // current culture.
        if (байт >= 1048576L)
        {
            return $"{байт / 1048576.0:0.#} МБ";
        }
        return $"{байт / 1024.0:0} КБ";
    }

    private string ПрочитатьНастройку(string ключ)
    {
        return ПрочитатьНастройку(ключ, out _);
    }

    private string ПрочитатьНастройку(string ключ, out bool сбой)
    {
        // Three outcomes: a string value, null without failure for a missing row or non-text
        // value, and null with сбой set when anything throws.
        сбой = false;
        try
        {
            if (_подключение != null)
            {
                using SqliteCommand команда = _подключение.CreateCommand();
                // The key is passed as a parameter, not spliced into the SQL.
                команда.CommandText = "SELECT Значение FROM Настройки WHERE Ключ = $ключ";
                команда.Parameters.AddWithValue("$ключ", ключ);
                return команда.ExecuteScalar() as string;
            }
            using SqliteConnection соединение = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = _путьБазы,
                Mode = SqliteOpenMode.ReadOnly,
                Pooling = false,
                DefaultTimeout = 2
            }.ToString());
            // Read-only, no pooling and a two-second timeout, so reading a setting cannot create
            // the file or hold a lock on it.
            соединение.Open();
            using SqliteCommand запрос = соединение.CreateCommand();
            запрос.CommandText = "SELECT Значение FROM Настройки WHERE Ключ = $ключ";
            запрос.Parameters.AddWithValue("$ключ", ключ);
            return запрос.ExecuteScalar() as string;
        }
        catch
        {
            сбой = true;
            return null;
        }
    }

    /// <summary>
    /// Делает копию: снимок живой базы (при пароле через VACUUM INTO, иначе резервным
    /// копированием SQLite) вместе с паспортом упаковывается во временный архив,
    /// архив проверяется и переименовывается, затем старые копии прореживаются.
    /// </summary>
    public string Снять(ПаспортКопии паспорт, SqliteConnection живое = null, string пароль = null, Action послеСнимка = null)
    {
        // Uses ИмяАрхива with the passport time, then Уникальное adds a number if that name is
        // taken.
        Directory.CreateDirectory(Папка);
        string путь = Уникальное(Path.Combine(Папка, ИмяАрхива(паспорт.Снята)));
        // Forces the retention setting to be read and cached now, so Проредить at the end uses the
        // value read before the snapshot.
        int _ = Хранить;
        string снимок = _путьБазы;
        string временный = null;
        if (живое != null)
        {
            // Snapshot goes to a random name in the system temp folder and is deleted in the
            // finally block.
            временный = Path.Combine(System.IO.Path.GetTempPath(), "хомфин-копия-" + Guid.NewGuid().ToString("N") + ".дф");
            if (пароль != null)
            {
                using (var команда = живое.CreateCommand())
                {
                    // With a password the copy is written by the live connection itself through
                    // VACUUM INTO.
                    команда.CommandText = "VACUUM INTO $путь;";
                    команда.Parameters.AddWithValue("$путь", временный);
                    команда.ExecuteNonQuery();
                }
            }
            else
            {
                var целевая = new SqliteConnectionStringBuilder { DataSource = временный, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false };
                using (var назначение = new SqliteConnection(целевая.ToString()))
                {
                    назначение.Open();
                    // Without a password SQLite's online backup copies the live database into the
                    // new temp file.
                    живое.BackupDatabase(назначение);
                    назначение.Close();
                }
            }
            снимок = временный;
        }
        // Called once the snapshot exists, before any archive is written; if there is no live
        // connection the database file itself is archived.
        послеСнимка?.Invoke();
        // Clears stale parts before this run adds its own.
        УбратьБрошенныеЧасти();
        string рабочийФайл = путь + РасширениеЧасти;
        bool готово = false;
        try
        {
            using (ZipArchive архив = ZipFile.Open(рабочийФайл, ZipArchiveMode.Create))
            {
                // The entry gets the database's own file name, not the temp snapshot name.
                архив.CreateEntryFromFile(снимок, Path.GetFileName(_путьБазы), CompressionLevel.Optimal);
                using Stream поток = архив.CreateEntry(ИмяПаспорта, CompressionLevel.NoCompression).Open();
                using StreamWriter писатель = new(поток, new System.Text.UTF8Encoding(true));
                писатель.Write(Оформить(паспорт));
            }

            // Compares the uncompressed entry length with the snapshot size and requires the
            // passport entry; any mismatch throws and the part is deleted below.
            ПроверитьАрхив(рабочийФайл, Path.GetFileName(_путьБазы), new FileInfo(снимок).Length);
            // Renamed only after verification, so a listed .zip is always a fully written archive.
            File.Move(рабочийФайл, путь);
            готово = true;
        }
        finally
        {
            // The temp snapshot is removed whether or not archiving succeeded; delete errors are
            // ignored.
            if (временный != null)
            {
                try
                {
                    File.Delete(временный);
                }
                catch
                {
                }
            }
            // Недописанный архив не должен остаться в папке.
            if (!готово)
            {
                try
                {
                    File.Delete(рабочийФайл);
                }
                catch
                {
                }
            }
        }
        // Reached only on success; if archiving throws, the finally block cleans up and the
        // exception propagates without pruning.
        Проредить();
        return путь;
    }

    private static void ПроверитьАрхив(string архив, string имяБазы, long длинаСнимка)
    {
        using ZipArchive архив2 = ZipFile.OpenRead(архив);
        // Throws IOException for a missing database entry, a size mismatch or a missing passport.
        ZipArchiveEntry entry = архив2.GetEntry(имяБазы) ?? throw new System.IO.IOException("Копия не дописалась: в архиве нет файла базы.");
        if (entry.Length != длинаСнимка)
            throw new System.IO.IOException($"Копия не дописалась: в архиве {entry.Length} байт базы вместо {длинаСнимка}.");
        if (архив2.GetEntry(ИмяПаспорта) == null)
            throw new System.IO.IOException("Копия не дописалась: в архиве нет паспорта.");
    }

    /// <summary>
    /// Удаляет недописанные части архивов от прерванных копий.
    /// Трогаются только свои и записанные больше часа назад.
    /// </summary>
    private void УбратьБрошенныеЧасти()
    {
        try
        {
            if (!Directory.Exists(Папка))
            {
                return;
            }
            string своё = Приставка + Разделитель;
            string прежнее = Приставка + ПрежнийРазделитель;
            // A part is treated as abandoned only if it was last written more than an hour ago, so
            // a recent one is left alone.
            DateTime давно = DateTime.UtcNow.AddHours(-1);
            foreach (string путь in Directory.EnumerateFiles(Папка, "*" + РасширениеЧасти))
            {
                string имя = Path.GetFileName(путь);
                // Only ".zip.part" files with the current or legacy prefix are touched; old
                // shared-prefix parts are not.
                if (!имя.EndsWith(".zip" + РасширениеЧасти, StringComparison.OrdinalIgnoreCase)
                    || !(имя.StartsWith(своё, StringComparison.OrdinalIgnoreCase)
                        || имя.StartsWith(прежнее, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                try
                {
                    if (File.GetLastWriteTimeUtc(путь) < давно)
                    {
                        File.Delete(путь);
                    }
                }
                catch
                {
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Оставляет все сегодняшние копии, все копии ДнейЦеликом последних прошлых дней,
    /// по самой свежей копии за следующие дни до предела Хранить и по самой свежей
    /// за каждый из ХранитьМесяцев месяцев, включая текущий. Остальное удаляется.
    /// </summary>
    public void Проредить()
    {
        // Nothing to prune when the folder does not exist.
        if (!Directory.Exists(Папка))
        {
            return;
        }
        // Undated files are never deleted; the rest are sorted newest first, and later steps rely
        // on that order.
        var имеющиеся = ФайлыКопий()
            .Select(п => (Путь: п, Когда: ДатаИзИмени(п)))
            .Where(к => к.Когда.HasValue)
            .Select(к => (к.Путь, Когда: к.Когда!.Value))
            .OrderByDescending(к => к.Когда)
            .ToList();
        // Keep-all stops here, after listing but before any deletion.
        if (Хранить == ХранитьВсе)
        {
            return;
        }
        DateTimeOffset сейчас = _время.GetUtcNow();
        DateOnly сегодня = DateOnly.FromDateTime(сейчас.UtcDateTime);
        // Copies dated today or later in UTC are always kept.
        HashSet<string> оставить = new HashSet<string>(имеющиеся.Where(к => DateOnly.FromDateTime(к.Когда.UtcDateTime) >= сегодня).Select(к => к.Путь), StringComparer.OrdinalIgnoreCase);
        int дней = 0;
        // Groups keep the newest-first order, and only days that have copies count. With Хранить
        // 5, the five most recent past days with copies are taken.
        foreach (IGrouping<DateOnly, (string Путь, DateTimeOffset Когда)> день in имеющиеся.Where(к => DateOnly.FromDateTime(к.Когда.UtcDateTime) < сегодня).GroupBy(к => DateOnly.FromDateTime(к.Когда.UtcDateTime)).Take(Math.Max(Хранить, 2)))
        {
            // The two most recent past days keep every copy.
            if (дней++ < 2)
            {
                оставить.UnionWith(день.Select(к => к.Путь));
                continue;
            }
            // Older days among those taken keep only their newest copy; days beyond the limit keep
            // nothing from this loop.
            оставить.Add(день.First().Путь);
        }
        // Current UTC month and the two before it each keep their newest copy, even if older than
        // the daily window.
        for (int i = 0; i < 3; i++)
        {
            DateTimeOffset месяц = сейчас.AddMonths(-i);
            var последняяЗаМесяц = имеющиеся.FirstOrDefault(к => к.Когда.Year == месяц.Year && к.Когда.Month == месяц.Month);
            // A month without copies yields a default tuple whose path is null.
            if (последняяЗаМесяц.Путь != null)
            {
                оставить.Add(последняяЗаМесяц.Путь);
            }
        }
        foreach (var копия in имеющиеся)
        {
            if (!оставить.Contains(копия.Путь))
            {
                try
                {
                    // Delete failures are ignored; the file stays until a later run.
                    File.Delete(копия.Путь);
                }
                catch
                {
                }
            }
        }
    }

    internal static DateTimeOffset? ДатаИзИмени(string путь)
    {
        string текст = Path.GetFileNameWithoutExtension(путь);
        // Removes the "-N" that Уникальное appends, so a name ending "_yyyy-MM-dd_12-34-2" is read
        // like one ending "_12-34".
        текст = System.Text.RegularExpressions.Regex.Replace(текст, @"^(.+_\d{4}-\d{2}-\d{2}_\d{2}-\d{2})-\d+$", "$1");
        string поле;
        if (текст.StartsWith(СтароеНачало, StringComparison.OrdinalIgnoreCase))
        {
            поле = текст.Substring(СтароеНачало.Length);
        }
        else
        {
            int позиция = текст.LastIndexOf(ПрежнийРазделитель, StringComparison.OrdinalIgnoreCase);
            if (позиция >= 0)
            {
                поле = текст.Substring(позиция + ПрежнийРазделитель.Length);
            }
            else if (текст.Length > 17 && текст[текст.Length - 17] == '_')
            {
                поле = текст.Substring(текст.Length - 16).Replace(Разделитель, "-");
            }
            else
            {
                return null;
            }
        }
        // Drops the dash between hours and minutes, so "…-12-34" becomes "…-1234" for the exact
        // format below; any other length or layout fails to parse and gives null.
        if (поле.Length == 16 && поле[13] == '-')
        {
            поле = поле.Substring(0, 13) + поле.Substring(14);
        }
        // The text is read as UTC and the result carries a zero offset.
        return DateTimeOffset.TryParseExact(поле, "yyyy-MM-dd-HHmm", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var result) ? result : (DateTimeOffset?)null;
    }

    /// <summary>День копии по UTC.</summary>
    internal static DateOnly ToUtcDateOnly(DateTimeOffset когда)
        => DateOnly.FromDateTime(когда.UtcDateTime);

    /// <summary>
    /// Plain text with "\n" line ends, showing the time in the machine's local zone.
    /// </summary>
    private static string Оформить(ПаспортКопии п)
        => $"Резервная копия базы «Домашние финансы»\n\nБаза             {п.ИмяБазы}\nСнята            {п.Снята.ToLocalTime():dd.MM.yyyy HH:mm}\nУстройство       {п.Устройство}\nВерсия программы {п.ВерсияПрограммы}\nВерсия схемы     {п.ВерсияСхемы}\nОпераций в базе  {п.ОперацийВБазе}\n\nЧтобы восстановить: распакуйте архив и откройте файл базы программой.\n";

    private static string Уникальное(string путь)
    {
        if (!File.Exists(путь))
        {
            return путь;
        }
        string directoryName = Path.GetDirectoryName(путь);
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(путь);
        string extension = Path.GetExtension(путь);
        // Tries "-2" up to "-99" before the extension, for example "X.zip" then "X-2.zip".
        for (int i = 2; i < 100; i++)
        {
            string text = Path.Combine(directoryName, $"{fileNameWithoutExtension}-{i}{extension}");
            if (!File.Exists(text))
            {
                return text;
            }
        }
        // A GUID suffix is not digits, so such a name fails the tail pattern and the date parse,
        // and the listing and pruning code will not see it.
        return Path.Combine(directoryName, $"{fileNameWithoutExtension}-{Guid.NewGuid():N}{extension}");
    }

    /// <summary>
    /// Начало имени архивов: из настройки КлючИмени, иначе имя файла базы.
    /// </summary>
    public string Приставка => _приставка ?? (_приставка = ВычислитьПриставку());
    /// <summary>
    /// Database file name without extension, cleaned by Очистить.
    /// </summary>
    public string ПриставкаИзКоробки => Очистить(Path.GetFileNameWithoutExtension(_путьБазы));

    /// <summary>Сведения о копиях в папке: число файлов, занятое место, последняя дата.</summary>
    public sealed record Сведения(int Сколько, long Байт, DateTimeOffset? Последняя);
}
