using System.IO.Compression;
using Microsoft.Data.Sqlite;

namespace CybeRio.Data.Открытие;

/// <summary>Сведения о файле копии, вынутые из паспорта.</summary>
public sealed record СведенияОКопии(string Путь, DateTimeOffset Снята, long РазмерБайт, string? ИмяБазы,
    long? Операций)
{
    /// <summary>Подпись для кнопки в списке копий.</summary>
    public string Подпись => $"{Снята.ToLocalTime():dd.MM.yyyy HH:mm}" +
        (Операций is { } т ? $" · записей {т}" : string.Empty) +
        $" · {РазмерБайт / 1024.0:0} КБ";
}

/// <summary>
/// Что удалось вытащить из битой базы — по таблицам, сколько поднялось. Раньше оставался бы
/// только текст «не удалось», и для человека это одно и то же, что потерять всё.
/// </summary>
public sealed class ОтчётСпасения
{
    /// <summary>Таблица, сколько строк вытащено и что пострадало (если таблица читалась не целиком).</summary>
    public List<(string Таблица, long Строк, string? Пострадала)> Таблицы { get; } = [];

    /// <summary>Жалобы SQLite на саму новую базу и на таблицы, которые не удалось прочитать.</summary>
    public List<string> Проверка { get; } = [];

    /// <summary>Выжил ли хоть один ряд.</summary>
    public bool ЧтоТоСпасено => Таблицы.Any(т => т.Строк > 0);

    /// <summary>Текстом — для журнала и листка «что получилось».</summary>
    public string Текстом()
    {
        var стр = new System.Text.StringBuilder();
        foreach (var (таблица, строк, пострадала) in Таблицы)
            стр.AppendLine(пострадала == null ? $"{таблица}: {строк}" : $"{таблица}: {строк} — {пострадала}");
        if (Проверка.Count == 0)
            стр.AppendLine("Новая база цела.");
        else
        {
            стр.AppendLine("Проверка новой базы:");
            foreach (string ж in Проверка) стр.AppendLine("  · " + ж);
        }
        return стр.ToString();
    }
}

/// <summary>
/// Восстановление базы из копии и спасение данных из базы, которая не открывается.
/// </summary>
public static class ВрачБазы
{
    /// <summary>
    /// Что лежит в папке копий. Берётся и для базы, которая не открывается вовсе: паспорт копии это
    /// простой текст без расшифровки, и именно он в том случае отвечает на «а что у меня осталось».
    /// </summary>
    public static IReadOnlyList<СведенияОКопии> Копии(string путьБазы, РезервныеКопии? служба = null)
    {
        служба ??= new РезервныеКопии(путьБазы);
        if (!Directory.Exists(служба.Папка)) return [];
        var список = new List<СведенияОКопии>();
        foreach (string файл in служба.ФайлыКопий())
        {
            // Falls back to the file's last write time in UTC when the name carries no date.
            var снята = РезервныеКопии.ДатаИзИмени(файл) ?? File.GetLastWriteTimeUtc(файл);
            string? имяБазы = null;
            long? операций = null;
            try
            {
                using var архив = ZipFile.OpenRead(файл);
                var вход = архив.GetEntry("паспорт.txt");
                if (вход != null)
                {
                    using var чтение = new StreamReader(вход.Open(), System.Text.Encoding.UTF8);
                    string? строка;
                    while ((строка = чтение.ReadLine()) != null)
                    {
                        if (строка.StartsWith("База ", StringComparison.Ordinal))
                            имяБазы = строка[5..].Trim();
                        // "Операций в базе" is 15 characters; a value that doesn't parse leaves
                        // the count null.
                        if (строка.StartsWith("Операций в базе", StringComparison.Ordinal) &&
                            long.TryParse(строка[15..].Trim(), out long п))
                            операций = п;
                    }
                }
            }
            catch
            {
                // Битый архив в выборе не нужен: он отсеется уже при попытке восстановить.
            }
            // The size is that of the archive file, not of the database inside it.
            список.Add(new СведенияОКопии(файл, снята, new FileInfo(файл).Length, имяБазы, операций));
        }
        // Newest first.
        return список.OrderByDescending(к => к.Снята).ToList();
    }

    /// <summary>
    /// Восстанавливает базу из файла: архив копии распаковывается, любой другой файл берётся как есть.
    /// Прежняя база переименовывается с пометкой, сам файл копии не двигается.
    /// </summary>
    /// <returns>
    /// Куда переименовали старую базу; <b>null</b>, если базы ещё не было и переименовывать было нечего.
    /// </returns>
    public static string? ВосстановитьИзФайла(string файл, string путьБазы, string пометка = "повреждена",
        bool проверить = false, string? пароль = null)
    {
        // Restoring the database onto itself would first move it aside and then fail to copy a
        // file that is gone.
        if (string.Equals(Path.GetFullPath(файл), Path.GetFullPath(путьБазы), StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Это сам файл базы, а не копия.");
        // Не по имени: пользователь держит копии как ему удобно, и имена у них чужие. Архив выделяется
        // сигнатурой «PK»; любое другое содержимое восстанавливается как есть.
        bool архив;
        // The second byte is read only if the first matches. An empty file reads -1 and is
        // restored as a raw file.
        using (var вход = File.OpenRead(файл))
            архив = вход.ReadByte() == 0x50 && вход.ReadByte() == 0x4B;
        return архив ? ВосстановитьИзКопии(файл, путьБазы, пометка, проверить, пароль)
                     : Подменить(путьБазы, пометка, проверить, пароль, выложить: рядом => File.Copy(файл, рядом, false));
    }

    public static string? ВосстановитьИзКопии(string архив, string путьБазы, string пометка = "повреждена",
        bool проверить = false, string? пароль = null)
    {
        // The archive stays open until Подменить returns, because extraction happens inside the
        // callback.
        using var открыт = ZipFile.OpenRead(архив);
        // Only the first entry with our extension is used; all other entries are ignored.
        var вход = открыт.Entries.FirstOrDefault(в => ПризнакиФайла.РасширениеНаше(в.Name))
                   ?? throw new InvalidDataException("В архиве нет файла базы.");
        return Подменить(путьБазы, пометка, проверить, пароль, выложить: рядом =>
        {
            вход.ExtractToFile(рядом, overwrite: false);
            // Compared against the entry's uncompressed length, so a truncated extraction is
            // rejected before the swap.
            if (new FileInfo(рядом).Length != вход.Length)
                throw new InvalidDataException("Копия распаковалась не целиком — архив, похоже, повреждён.");
        });
    }

    /// <summary>Общая часть двух восстановлений: подготовить рядом, проверить, переложить файл.</summary>
    private static string? Подменить(string путьБазы, string пометка, bool проверить, string? пароль,
        Action<string> выложить)
    {
        // The temporary file sits beside the database so the final File.Move is a rename within
        // one folder. The random suffix keeps two restores from clashing, and overwrite false on
        // both writers relies on this name being new.
        string рядом = путьБазы + ".восстановление-" + Guid.NewGuid().ToString("N")[..8] + ".part";
        try
        {
            выложить(рядом);
            // The copy is checked before the current database is touched, so a rejected copy
            // leaves it in place and the finally block removes the temporary file.
            if (проверить && ПроверитьКопию(рядом, пароль) is { } причина)
                throw new InvalidDataException("Копия не годится: " + причина + " База не тронута.");

            string? старая = null;
            var сдвинуто = new List<(string откуда, string куда)>();
            try
            {
                if (File.Exists(путьБазы))
                {
                    // The mark plus a minute-precision time; a second restore in the same minute
                    // gets a -2 suffix.
                    старая = Уникальное(путьБазы + $".{пометка}-{DateTime.Now:yyyyMMdd-HHmm}");
                    File.Move(путьБазы, старая);
                    сдвинуто.Add((путьБазы, старая));
                }
                // With no old database, leftover journals still need somewhere to go. A free name
                // is picked for them, but the method still returns null.
                string сзади = старая ?? Уникальное(путьБазы + $".{пометка}-{DateTime.Now:yyyyMMdd-HHmm}");
                // Журналы прежней базы уходят вместе с ней: к подменённому файлу они не относятся.
                foreach (string яр in new[] { "-wal", "-shm", "-journal" })
                    if (File.Exists(путьБазы + яр))
                    {
                        File.Move(путьБазы + яр, сзади + яр, overwrite: true);
                        сдвинуто.Add((путьБазы + яр, сзади + яр));
                    }

                // No overwrite here: the old file has already been moved away, so if a file has
                // appeared at this path again, the move throws and the catch block rolls back.
                File.Move(рядом, путьБазы);
                return старая;
            }
            catch
            {
                // Откат: оставаться без базы хуже, чем с прежним файлом.
                for (int к = сдвинуто.Count - 1; к >= 0; к--)
                    try { File.Move(сдвинуто[к].куда, сдвинуто[к].откуда, overwrite: true); }
                    catch { /* откат уже ничего не исправит */ }
                // The rollback runs in reverse order, so journals are put back before the database
                // file itself.
                throw;
            }
        }
        finally
        {
            // Временный файл и его журналы, если они ещё остались рядом.
            foreach (string след in new[] { рядом, рядом + "-wal", рядом + "-shm", рядом + "-journal" })
                try { if (File.Exists(след)) File.Delete(след); }
                catch { /* не вышло — остаётся лишний файл рядом, база от этого не страдает */ }
        }
    }

    /// <summary>
    /// Проверяет файл копии перед восстановлением.
    /// </summary>
    /// <returns>Причина, по которой копия не годится, или <b>null</b>, если годится.</returns>
    public static string? ПроверитьКопию(string путь, string? пароль = null)
    {
        long длина = new FileInfo(путь).Length;
        if (длина == 0) return "файл копии пуст.";
        bool зашифрован = ШифрБазы.ФайлЗашифрован(путь);
        if (зашифрован && string.IsNullOrEmpty(пароль))
            // Без пароля зашифрованную копию не прочитать: остаётся проверить только длину.
            return Обрезана(длина) ? "файл копии обрезан." : null;
        try
        {
            // Pooling is off so the file handle is released on dispose and the later File.Move can
            // take the file.
            using var с = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = путь,
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false,
                DefaultTimeout = 5,
                // Пароль только для зашифрованной копии.
                Password = зашифрован ? пароль : null,
            }.ToString());
            с.Open();
            if (ПризнакиФайла.БазаПустая(с)) return "в копии нет ни одной таблицы.";
            // A valid SQLite file with a different application id is still rejected.
            if (ПризнакиФайла.ПрочитатьКодПриложения(с) != 1213156678)
                return "это не база «Домашних финансов».";
            var ошибки = ПризнакиФайла.ПроверитьЦелостность(с, false);
            // At most three complaints go into the message.
            return ошибки.Count == 0 ? null : "копия повреждена (" + string.Join("; ", ошибки.Take(3)) + ").";
        }
        catch (SqliteException ошибка) when (ошибка.SqliteErrorCode == 26) // not a database
        {
            // Code 26 on an encrypted file means a wrong password rather than a foreign file.
            if (зашифрован)
                // Пароль не подошёл: остаётся проверить только длину.
                return Обрезана(длина) ? "файл копии обрезан." : null;
            return "это не база «Домашних финансов».";
        }
        catch (SqliteException ошибка) when (ошибка.SqliteErrorCode == 11) // malformed
        {
            return "копия повреждена (" + ошибка.Message + ").";
        }
    }

    /// <summary>
    /// Файл базы состоит из целых страниц, а размер страницы кратен 512 байтам.
    /// </summary>
    private static bool Обрезана(long длина) => длина % 512 != 0;

    /// <summary>
    /// Заводит новую пустую базу и переносит в неё по таблицам всё, что читается из битой.
    /// Таблица, которая целиком не читается, переносится построчно.
    /// </summary>
    public static ОтчётСпасения ВытащитьЧтоМожно(string путьБитой, string путьНовой, Action<string>? ход = null)
    {
        var отчёт = new ОтчётСпасения();
        if (File.Exists(путьНовой))
            throw new IOException("Файл «" + Path.GetFileName(путьНовой) + "» уже есть — новую базу надо класть в новый файл.");

        ход?.Invoke("Заводится новая база…");
        var открыт = new ОткрывательБазы().Открыть(путьНовой, new ПараметрыОткрытия
        {
            СоздатьЕслиНет = true,
            ИмяБазы = Path.GetFileNameWithoutExtension(путьНовой),
        });
        if (открыт.Сессия == null)
            throw new InvalidOperationException(открыт.Сообщение ?? "Не удалось завести новую базу.");
        // The creating session and pooled connections are released before the file is opened
        // directly below.
        открыт.Сессия.Dispose();
        SqliteConnection.ClearAllPools();

        var строка = new SqliteConnectionStringBuilder
        {
            DataSource = путьНовой,
            Mode = SqliteOpenMode.ReadWrite,
            Pooling = false,
        };
        using var новая = new SqliteConnection(строка.ToString());
        новая.Open();
        // Ключи включаются, когда все таблицы уже перенесены: порядок переноса ссылок не учитывает.
        Выполнить(новая, "PRAGMA foreign_keys=OFF;");
        // The path is passed as a parameter, so quotes in it need no escaping.
        Выполнить(новая, "ATTACH DATABASE $п AS битая;", ("$п", путьБитой));

        var таблицы = new List<string>();
        using (var команда = новая.CreateCommand())
        {
            // The list comes from the new database, so only tables of the current schema are
            // filled. Internal, EF and Мета tables are left as the new database created them.
            команда.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' " +
                "AND name NOT LIKE '__EF%' AND name <> 'Мета' ORDER BY name;";
            using var чтение = команда.ExecuteReader();
            while (чтение.Read()) таблицы.Add(чтение.GetString(0));
        }

        foreach (string таблица in таблицы)
        {
            ход?.Invoke("Таблица " + таблица + "…");
            string? столбцы = ОбщиеСтолбцы(новая, таблица);
            if (столбцы == null)
            {
                отчёт.Таблицы.Add((таблица, 0, "в битой базе такой таблицы нет"));
                continue;
            }

            long строк;
            string? сбой = null;
            try
            {
                // Rows the new database was created with are cleared first. Otherwise INSERT OR
                // IGNORE would keep them and drop old rows with the same key.
                Выполнить(новая, "DELETE FROM " + ВКавычках(таблица) + ";");
                using var команда = новая.CreateCommand();
                команда.CommandText =
                    $"INSERT OR IGNORE INTO {ВКавычках(таблица)} ({столбцы}) SELECT {столбцы} FROM битая.{ВКавычках(таблица)};";
                // Only inserted rows are counted; rows skipped by OR IGNORE are not.
                строк = команда.ExecuteNonQuery();
            }
            catch (SqliteException ошибка)
            {
                сбой = ошибка.Message;
                // A failed INSERT…SELECT is one statement, so SQLite undoes whatever it had
                // inserted before the row-by-row pass starts.
                строк = ПоСтрочно(новая, таблица, столбцы, отчёт);
            }
            отчёт.Таблицы.Add((таблица, строк,
                сбой == null ? null : "целиком не читается (" + сбой + "), вытащено построчно"));
        }

        // The damaged database is detached before keys are enabled and the check runs, so only the
        // new file is checked.
        Выполнить(новая, "DETACH DATABASE битая;");
        Выполнить(новая, "PRAGMA foreign_keys=ON;");
        отчёт.Проверка.AddRange(ПризнакиФайла.ПроверитьЦелостность(новая, true));
        return отчёт;
    }

    /// <summary>
    /// Столбцы таблицы, которые есть и в новой, и в битой базе, — в кавычках через запятую;
    /// <b>null</b>, если в битой базе таблицы нет или общих столбцов нет.
    /// </summary>
    private static string? ОбщиеСтолбцы(SqliteConnection новая, string таблица)
    {
        List<string> Столбцы(string схема)
        {
            var список = new List<string>();
            using var команда = новая.CreateCommand();
            команда.CommandText = $"PRAGMA {схема}.table_info({ВКавычках(таблица)});";
            using var чтение = команда.ExecuteReader();
            while (чтение.Read()) список.Add(чтение.GetString(1));
            return список;
        }

        List<string> битые;
        // If the table's schema can't be read in the damaged database, it is treated as absent.
        try { битые = Столбцы("битая"); }
        catch (SqliteException) { return null; }
        if (битые.Count == 0) return null;

        // Column order follows the new table; columns that exist only in the new table get their
        // defaults.
        var общие = Столбцы("main").Intersect(битые, StringComparer.OrdinalIgnoreCase).ToList();
        return общие.Count == 0 ? null : string.Join(", ", общие.Select(ВКавычках));
    }

    /// <summary>Переносит таблицу по одной строке, пропуская строки, которые не читаются.</summary>
    private static long ПоСтрочно(SqliteConnection новая, string таблица, string столбцы, ОтчётСпасения отчёт)
    {
        long строк = 0;
        try
        {
            Выполнить(новая, "DELETE FROM " + ВКавычках(таблица) + ";");
            using var команда = новая.CreateCommand();
            // Row ids are collected first so that a single unreadable row costs only that row, not
            // the rest of the table.
            команда.CommandText = "SELECT rowid FROM битая." + ВКавычках(таблица) + " ORDER BY rowid;";
            var номера = new List<long>();
            try
            {
                using var чтение = команда.ExecuteReader();
                while (чтение.Read()) номера.Add(чтение.GetInt64(0));
            }
            catch (SqliteException)
            {
                // Курсор дошёл до битой страницы: берётся то, что успело прочитаться.
            }

            foreach (long номер in номера)
            {
                try
                {
                    using var вставка = новая.CreateCommand();
                    вставка.CommandText =
                        $"INSERT OR IGNORE INTO {ВКавычках(таблица)} ({столбцы}) SELECT {столбцы} FROM битая.{ВКавычках(таблица)} WHERE rowid = $id;";
                    вставка.Parameters.AddWithValue("$id", номер);
                    строк += вставка.ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    // Строка не читается — пропускается.
                }
            }
        }
        catch (SqliteException ошибка)
        {
            отчёт.Проверка.Add(таблица + ": " + ошибка.Message);
        }
        return строк;
    }

    /// <summary>
    /// Doubling quotes follows SQL identifier rules: a"b becomes "a""b".
    /// </summary>
    private static string ВКавычках(string имя) => "\"" + имя.Replace("\"", "\"\"") + "\"";

    private static void Выполнить(SqliteConnection с, string sql, params (string имя, object? зн)[] параметры)
    {
        using var команда = с.CreateCommand();
        команда.CommandText = sql;
        foreach (var (имя, знач) in параметры) команда.Parameters.AddWithValue(имя, знач);
        команда.ExecuteNonQuery();
    }

    private static string Уникальное(string путь)
    {
        string кандидат = путь;
        // Tries x, then x-2, x-3, and so on, until a name is free.
        for (int номер = 2; File.Exists(кандидат); номер++)
            кандидат = путь + "-" + номер;
        return кандидат;
    }
}
