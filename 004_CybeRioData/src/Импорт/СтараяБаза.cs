/*
 * Loads an old finance database, stored as Paradox-style tables in one folder, into read-only
 * record lists and checks its password trace. ГдеВнутри turns a user-chosen path into a table
 * folder, unpacking a zip copy into a temporary folder under ПапкаРаспаковок when needed.
 * Прочитать then reads four required and five optional tables; optional tables that fail to read,
 * and row-count mismatches, become warnings. Each row arrives as a field dictionary, and the Read
 * helpers fall back to 0, empty or null for missing or mistyped fields. An unpacked folder belongs
 * to the caller, who removes it with УбратьРаспаковку or later with УбратьСтарыеРаспаковки.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Runtime.InteropServices;

namespace CybeRio.Data.Импорт;

public sealed class СтараяБаза
{
    /// <summary>
    /// Folder the tables were read from; for a zip copy this is the temporary unpacking folder, not
    /// the archive.
    /// </summary>
    public required string Папка { get; init; }

    /// <summary>
    /// Every list below keeps only rows whose own ID read as a positive number, so rows with a
    /// missing or non-integer ID never appear.
    /// </summary>
    public required IReadOnlyList<СтараяЕдиница> Единицы { get; init; }

    public required IReadOnlyList<СтарыйКурс> Курсы { get; init; }

    public required IReadOnlyList<СтарыйСчёт> Счета { get; init; }

    public required IReadOnlyList<СтараяСтатья> Статьи { get; init; }

    public required IReadOnlyList<СтарыйКлиент> Клиенты { get; init; }

    public required IReadOnlyList<СтарыйДолгИлиПроект> ДолгиИПроекты { get; init; }

    public required IReadOnlyList<СтараяОперация> Операции { get; init; }

    public required IReadOnlyList<СтараяЧастьПлатежа> Части { get; init; }

    /// <summary>
    /// Built from the first row of the Family table only; null when that table is missing,
    /// unreadable or empty, and then ЕстьПароль and ПарольВерен are both false.
    /// </summary>
    public required СтараяСемья? Семья { get; init; }

    /// <summary>
    /// Collected by Прочитать while reading; empty when every table read cleanly with the expected
    /// row count.
    /// </summary>
    public required IReadOnlyList<string> Предупреждения { get; init; }

    // ── Пароль ─────────────────────────────────────────────────────────────
    //
    // След пароля хранится в таблице семьи, в поле Password. След пустого
    // пароля значит, что пароля нет.

    /// <summary>Есть ли в базе пароль (не пустой след).</summary>
    public bool ЕстьПароль => Семья is { Пароль.Length: > 0 } с && !ПарольПодходит(с.Пароль, string.Empty);

    /// <summary>Проверяет пароль так, как старая программа: след из базы сравнивается
    /// со следом введённого пароля, оба обрезаны справа.</summary>
    public bool ПарольВерен(string пароль) => Семья is { } с && ПарольПодходит(с.Пароль, пароль);

    /// <summary>
    /// The trace is recomputed from the typed password and compared byte for byte, ignoring
    /// trailing white space on both sides, so a stored value padded with spaces still matches.
    /// </summary>
    public static bool ПарольПодходит(string след, string пароль) =>
        string.Equals(след.TrimEnd(), СледПароля(пароль).TrimEnd(), StringComparison.Ordinal);

    public const string СлужебныйПароль = "master";

    /// <summary>
    /// Used both as the XOR key in СледПароля and as a path component of ПапкаРаспаковок, so
    /// changing it changes stored-password checks and the temporary folder.
    /// </summary>
    private const string Соль = "Домашние финансы";

    /// <summary>
    /// NOpM is the table whose presence marks a folder as a database; Directory.Exists is checked
    /// first because НайтиТаблицу enumerates the folder and would throw on a missing one.
    /// </summary>
    public static bool ПохожаНаБазу(string папка) =>
        Directory.Exists(папка) && НайтиТаблицу(папка, "NOpM") is not null;

    /// <summary>Что лежит по указанному пути: папка базы, папка с подпапкой DATA
    /// или копия-архив (тогда — папка, куда она распакована). <c>null</c> — база не опознана.</summary>
    public static string? ГдеВнутри(string путь)
    {
        // Выбранный файл — копия: она распаковывается во временную папку.
        if (File.Exists(путь))
            return ЭтоКопия(путь) ? Распаковать(путь) : null;
        // Order matters: a plain file is never treated as a folder, and the folder itself is tried
        // before its DATA subfolder.
        if (ПохожаНаБазу(путь))
            return путь;
        var папка = Path.Combine(путь, "DATA");
        return ПохожаНаБазу(папка) ? папка : null;
    }

    /// <summary>Копия — это архив с <c>NOpM.DB</c> внутри. Проверяется
    /// по содержимому архива, а не по расширению — файл мог быть переименован.</summary>
    public static bool ЭтоКопия(string путь)
    {
        // A missing file, a non-zip file or a damaged archive all end as false rather than an
        // exception.
        if (!File.Exists(путь))
            return false;
        try
        {
            using var архив = ZipFile.OpenRead(путь);
            return архив.Entries.Any(в =>
                string.Equals(Path.GetFileName(в.FullName), "NOpM.DB", StringComparison.OrdinalIgnoreCase));
        }
        catch
        {
            return false;
        }
    }

    // ── Куда распаковывать и как убирать за собой ───────────────────────────

    /// <summary>Временная папка, в которой живут распакованные копии.</summary>
    public static string ПапкаРаспаковок =>
        Path.Combine(Path.GetTempPath(), Соль, "импорт");

    /// <summary>
    /// Paths outside ПапкаРаспаковок, and null, are ignored, so passing the result of ГдеВнутри for
    /// an ordinary folder deletes nothing; delete failures are swallowed.
    /// </summary>
    public static void УбратьРаспаковку(string? папка)
    {
        if (папка is null || !ЭтоРаспаковка(папка))
            return;
        try
        {
            Directory.Delete(папка, recursive: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// Returns the number of folders actually removed; a missing root or a root that cannot be
    /// listed gives 0.
    /// </summary>
    public static int УбратьСтарыеРаспаковки()
    {
        if (!Directory.Exists(ПапкаРаспаковок))
            return 0;
        var убрано = 0;
        try
        {
            foreach (var папка in Directory.EnumerateDirectories(ПапкаРаспаковок))
            {
                // Folders written within the last two minutes are kept, so a copy just unpacked is
                // not removed before it is read.
                if (DateTime.UtcNow - Directory.GetLastWriteTimeUtc(папка) < TimeSpan.FromMinutes(2))
                    continue;
                try
                {
                    Directory.Delete(папка, recursive: true);
                    убрано++;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
        return убрано;
    }

    /// <summary>Путь лежит внутри своей временной папки — без этой проверки
    /// удаление могло бы стереть чужое.</summary>
    private static bool ЭтоРаспаковка(string папка)
    {
        // Trailing separators are trimmed and one is added back, so a sibling such as импорт2 does
        // not match by prefix and the root itself never counts as an unpacking.
        var корень = Path.GetFullPath(ПапкаРаспаковок).TrimEnd(Path.DirectorySeparatorChar);
        return Path.GetFullPath(папка)
            .StartsWith(корень + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    private static string? Распаковать(string архив)
    {
        // Eight hex characters of a new GUID give each unpacking its own subfolder.
        var папка = Path.Combine(
            ПапкаРаспаковок, Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(папка);
        try
        {
            using var источник = ZipFile.OpenRead(архив);
            foreach (var в in источник.Entries)
            {
                // Entries with an empty Name are directory entries in the zip listing.
                if (в.Name.Length == 0)
                    continue;  // записи-папки пропускаются
                // Only the bare entry name is used, so the archive structure is flattened: a
                // NOpM.DB inside a subfolder lands at the top, and a later entry with the same
                // name overwrites an earlier one.
                var цель = Path.Combine(папка, в.Name);
                if (Directory.Exists(цель))
                    continue;
                в.ExtractToFile(цель, overwrite: true);
                // Распакованному файлу даются права на чтение и запись владельцу
                // и на чтение остальным.
                if (!OperatingSystem.IsWindows())
                    try
                    {
                        // Permission failures are ignored; the file is still usable by the current
                        // user.
                        File.SetUnixFileMode(цель,
                            UnixFileMode.UserRead | UnixFileMode.UserWrite
                            | UnixFileMode.GroupRead | UnixFileMode.OtherRead);
                    }
                    catch
                    {
                    }
            }
        }
        catch
        {
            // On any extraction error the half-filled folder is removed before the exception goes
            // on to the caller.
            УбратьРаспаковку(папка);
            throw;
        }
        // An archive that unpacked but has no NOpM table is removed and reported as null, as for
        // an unrecognized path.
        if (ПохожаНаБазу(папка))
            return папка;
        УбратьРаспаковку(папка);
        return null;
    }

    /// <summary>Что записано о файле в оглавлении архива копии — для отчёта.</summary>
    public static string ОписатьВКопии(string архив, string имяФайла)
    {
        // Never throws: every failure becomes a text line, because the result only feeds a report.
        try
        {
            using var источник = ZipFile.OpenRead(архив);
            var элементы = источник.Entries
                .Where(в => string.Equals(в.Name, имяФайла, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (элементы.Count == 0)
                return $"«{имяФайла}» в копии нет";
            // Several matches are joined with semicolons, e.g. «DATA/NOpM.DB»: 4096 байт, атрибуты
            // 0x00000020.
            return string.Join("; ", элементы.Select(в =>
                $"«{в.FullName}»: {в.Length} байт, атрибуты 0x{в.ExternalAttributes:X8}"));
        }
        catch (Exception ex)
        {
            return "копию не перечитать: " + ex.Message;
        }
    }

    /// <summary>
    /// The four required tables are read first, so a folder that is not a database fails before any
    /// optional table is tried.
    /// </summary>
    public static СтараяБаза Прочитать(string папка)
    {
        var предупреждения = new List<string>();
        // Required tables throw on any failure; optional ones return null and add a warning
        // instead.
        ТаблицаParadox? Читать(string имя, bool обязательна = false)
        {
            var файл = НайтиТаблицу(папка, имя);
            if (файл is null)
            {
                if (обязательна)
                    throw new FileNotFoundException(
                        $"В папке нет таблицы {имя}.DB — это не база старых «Домашних финансов».",
                        Path.Combine(папка, имя + ".DB"));
                return null;
            }
            try
            {
                var таблица = ЧитательParadox.Прочитать(файл);
                // The header record count and the rows actually read are compared in both
                // directions; fewer rows means truncation, more means all rows are still kept.
                if (таблица.Строки.Count < таблица.ЗаписейПоЗаголовку)
                    предупреждения.Add(
                        $"{имя}: в заголовке {таблица.ЗаписейПоЗаголовку} записей, "
                        + $"прочитано {таблица.Строки.Count} — файл повреждён или обрезан.");
                else if (таблица.Строки.Count > таблица.ЗаписейПоЗаголовку)
                    предупреждения.Add(
                        $"{имя}: в данных {таблица.Строки.Count} записей, а в заголовке таблицы "
                        + $"{таблица.ЗаписейПоЗаголовку} — старая программа не дописала заголовок "
                        + "(так бывает, если компьютер выключился во время сохранения). "
                        + $"Перенесены все {таблица.Строки.Count}, включая последние.");
                return таблица;
            }
            // Папка вместо файла или закрытый от прочтения файл — своё сообщение,
            // чтобы его не путали с отсутствующей таблицей.
            catch (UnauthorizedAccessException ex)
            {
                // Wrapped as IOException so the message distinguishes an unreadable file, or a
                // folder with the table's name, from a missing one.
                var причина = new IOException(
                    $"Таблица {имя}.DB лежит на месте, но система не даёт её прочитать"
                    + (Directory.Exists(файл) ? " — на её месте папка." : $" ({ex.Message})."), ex);
                if (обязательна)
                    throw причина;
                предупреждения.Add(причина.Message);
                return null;
            }
            catch (Exception ex) when (ex is not FileNotFoundException)
            {
                if (обязательна)
                    throw;
                предупреждения.Add($"{имя}: не прочиталась ({ex.Message}).");
                return null;
            }
        }

        // The null-forgiving operator holds because a required table either returns a table or
        // throws.
        var ед = Читать("Money", обязательна: true)!;
        var сч = Читать("Schet", обязательна: true)!;
        var оп = Читать("NOp", обязательна: true)!;
        var пи = Читать("NOpM", обязательна: true)!;
        var кр = Читать("Curs", false);
        var кл = Читать("NopClient", false);
        var дп = Читать("Dolg", false);
        var чт = Читать("Split", false);
        var се = Читать("Family", false);

        var единицы = ед.Строки
            .Select(с => new СтараяЕдиница(
                Ид: ReadLong(с, "ID"),
                Код: ReadString(с, "CODE"),
                Название: ReadString(с, "DESCR"),
                КурсСейчас: ReadDouble(с, "CurCurs")))
            .Where(е => е.Ид > 0)
            .ToList();

        // A missing Curs table gives an empty list; rows without a unit, a date or a positive rate
        // are dropped.
        var курсы = (кр?.Строки ?? [])
            .Select(с => new СтарыйКурс(
                ReadLong(с, "ID_Money"),
                ReadDouble(с, "Curs"),
                ReadDateOnly(с, "Date")))
            .Where(к => к.ЕдиницаИд > 0 && к.Дата is not null && к.Курс > 0)
            .ToList();

        // ISFOLDER is true only for the exact text "F"; Visible_IND counts as set only when
        // negative.
        var счета = сч.Строки
            .Select(с => new СтарыйСчёт(
                ReadLong(с, "ID"),
                ReadString(с, "SchetName"),
                ReadOptionalId(ReadLong(с, "ID_PARENT")),
                ReadString(с, "ISFOLDER") == "F",
                ReadLong(с, "ID_Currency"),
                ReadDouble(с, "Remainder"),
                ReadLong(с, "Remainder_Curr"),
                ReadLong(с, "SysTag1"),
                ReadLong(с, "Visible_IND") < 0))
            .Where(с => с.Ид > 0)
            .ToList();

        var статьи = оп.Строки
            .Select(с => new СтараяСтатья(
                ReadLong(с, "ID_NOP"),
                ReadString(с, "DESCR"),
                ReadOptionalId(ReadLong(с, "ID_PARENT")),
                ReadString(с, "ISFOLDER") == "F",
                ReadLong(с, "SysTag3") == 1,
                ReadLong(с, "SysTag1"),
                ReadLong(с, "SysTag2"),
                ReadLong(с, "VisibleIND") < 0,
                ReadDouble(с, "DefSumm"),
                ReadOptionalId(ReadLong(с, "Tag1"))))
            .Where(с => с.Ид > 0)
            .ToList();

        var клиенты = (кл?.Строки ?? [])
            .Select(с => new СтарыйКлиент(
                ReadLong(с, "ID_CLIENT_NOP"),
                ReadString(с, "Name"),
                ReadOptionalId(ReadLong(с, "ID_PARENT")),
                ReadString(с, "ISFOLDER") == "F",
                ReadLong(с, "SysTag1"),
                ReadString(с, "Phone"),
                ReadString(с, "Adres"),
                ReadString(с, "Email"),
                ReadString(с, "Prim")))
            .Where(к => к.Ид > 0)
            .ToList();

        var долги = (дп?.Строки ?? [])
            .Select(с => new СтарыйДолгИлиПроект(
                ReadLong(с, "Id_Dolg"),
                ReadString(с, "Dolg_Text_Thema"),
                ReadOptionalId(ReadLong(с, "ID_PARENT")),
                ReadString(с, "ISFOLDER") == "F",
                ReadLong(с, "Dolg_Type") == 1,
                ReadLong(с, "Dolg_id_Currency"),
                ReadDouble(с, "SUM_Value"),
                ReadString(с, "Dolg_Contragent"),
                ReadDateOnly(с, "Dolg_Date_Start"),
                ReadDateOnly(с, "Dolg_Date_Finish"),
                ReadString(с, "Dolg_Memo"),
                ReadLong(с, "Dolg_State")))
            .Where(д => д.Ид > 0)
            .ToList();

        // Rows with ID_NOP_M at 0 or non-integer are dropped by the filter below, after all fields
        // are read.
        var операции = пи.Строки
            .Select(с =>
            {
                var ид = ReadLong(с, "ID_NOP_M");
                var статья = ReadLong(с, "ID_NOP");
                var счёт = ReadLong(с, "Schet");
                Int64? клиент = ReadOptionalId(ReadLong(с, "CLIENT"));
                var дебет = ReadDouble(с, "IN");
                var кредит = ReadDouble(с, "OUT");
                var валюта = ReadLong(с, "Valuta");
                var курс = ReadDouble(с, "Curs");
                var исполнена = ReadBool(с, "Complete");
                var памятка = ReadString(с, "MEMO");
                var проект = ReadLong(с, "PLAN_IND") == 1;
                var связь = ReadLong(с, "SysTag1");
                // SysTag1 is kept only in the range 1 to int.MaxValue−1, the same range
                // ReadOptionalId accepts.
                Int64? пара = связь is > 0 and < int.MaxValue ? ReadLong(с, "SysTag1") : null;
                Int64? перенос = ReadOptionalId(ReadLong(с, "IsMove"));
                // Date and time come from the same DATE_M field; a value at exactly midnight gets
                // no time.
                var дата = ReadDateOnly(с, "DATE_M");
                var время = ReadTimeOnly(с, "DATE_M");
                return new СтараяОперация(ид, статья, счёт, клиент, дебет, кредит, валюта, курс,
                    исполнена, памятка, проект, пара, перенос, дата, время);
            })
            .Where(о => о.Ид > 0)
            .ToList();

        var части = (чт?.Строки ?? [])
            .Select(с => new СтараяЧастьПлатежа(
                ReadLong(с, "Id_Split"),
                ReadLong(с, "Id_NOP_M"),
                ReadLong(с, "Id_NOP"),
                ReadDouble(с, "Pay"),
                ReadDouble(с, "CountPay"),
                ReadString(с, "Descript")))
            .Where(ч => ч.Ид > 0)
            .ToList();

        СтараяСемья? семья = null;
        // Only the first Family row is used; any further rows are ignored.
        var строка = се?.Строки.FirstOrDefault();
        if (строка is not null)
            семья = new СтараяСемья(
                ReadString(строка, "FamilyName"),
                ReadString(строка, "Password"),
                ReadOptionalId(ReadLong(строка, "Shet")),
                ReadOptionalId(ReadLong(строка, "Client")),
                ReadString(строка, "LabelCurr"));

        return new СтараяБаза
        {
            Папка = папка,
            Единицы = единицы,
            Курсы = курсы,
            Счета = счета,
            Статьи = статьи,
            Клиенты = клиенты,
            ДолгиИПроекты = долги,
            Операции = операции,
            Части = части,
            Семья = семья,
            Предупреждения = предупреждения,
        };
    }

    /// <summary>След пароля: каждый байт соли складывается по XOR с байтом пароля
    /// и со своим номером; нулевой результат заменяется байтом соли. Пароль вместе
    /// с завершающим нулём повторяется по кругу на всю длину соли.</summary>
    public static string СледПароля(string пароль)
    {
        // Salt, password and result all use this one encoding, so the text returned here decodes
        // the same bytes that are compared with the stored trace.
        var кодировка = ЧитательParadox.Кодировка;
        var соль = кодировка.GetBytes(Соль);
        // Пароль копируется в буфер на байт длиннее, последний байт — ноль.
        var гдет = кодировка.GetBytes(пароль);
        // For "ab" the buffer is a, b, 0 and max is 2; for an empty password it is a single zero
        // byte.
        var пароль1 = new byte[гдет.Length + 1];
        var смещение = 0;
        var кусок = (ReadOnlySpan<byte>)гдет;
        кусок.CopyTo(пароль1.AsSpan(смещение, кусок.Length));
        смещение += кусок.Length;
        пароль1[смещение] = 0;
        var обрезан = пароль1;
        var max = обрезан.Length - 1;
        var результат = new byte[соль.Length];
        var счётчик = 0;
        // The result always has the salt's byte length: with "ab" the counter runs 0, 1, 2, 0, 1,
        // 2…, so result byte 4 is b XOR salt byte 4 XOR 4.
        for (var i = 0; i < соль.Length; i++)
        {
            if (счётчик > max)
                счётчик = 0;
            результат[i] = (byte)(обрезан[счётчик] ^ соль[i] ^ (byte)i);
            // The result never holds a zero byte; for an empty password each byte is salt XOR its
            // index, or the salt byte where that gives zero.
            if (результат[i] == 0)
                результат[i] = соль[i];
            счётчик++;
        }
        return кодировка.GetString(результат);
    }

    /// <summary>
    /// Three common spellings are tried directly first; the fallback scan finds any other case,
    /// such as nopm.DB.
    /// </summary>
    private static string? НайтиТаблицу(string папка, string имя)
    {
        foreach (var суффикс in new[] { ".DB", ".db", ".Db" })
        {
            var кандидат = Path.Combine(папка, имя + суффикс);
            if (File.Exists(кандидат))
                return кандидат;
        }
        // Иначе — поиск по имени без учёта регистра.
        return Directory.EnumerateFiles(папка, "*.*")
            .FirstOrDefault(ф => string.Equals(
                Path.GetFileName(ф), имя + ".db", StringComparison.OrdinalIgnoreCase));
    }

    // ── Чтение полей записи ────────────────────────────────────────────────

    internal static Int64 ReadLong(Dictionary<string, object?> с, string поле)
    {
        // A missing field or a value of another type reads as 0, which the ID filters in Прочитать
        // treat as no row.
        return с.TryGetValue(поле, out var v) && v is Int64 i ? i : 0;
    }

    internal static Double ReadDouble(Dictionary<string, object?> с, string поле)
    {
        // Missing or non-double values read as 0, so a rate of 0 is dropped by the Curs filter.
        return с.TryGetValue(поле, out var v) && v is Double d ? d : 0;
    }

    internal static string ReadString(Dictionary<string, object?> с, string поле)
    {
        // Missing or non-string values read as an empty string, so comparisons with "F" are false.
        return с.TryGetValue(поле, out var v) && v is string s ? s : string.Empty;
    }

    internal static DateOnly? ReadDateOnly(Dictionary<string, object?> с, string поле)
    {
        // Both DateOnly and DateTime values are accepted; anything else, including a missing
        // field, gives null.
        return с.TryGetValue(поле, out var v) switch
        {
            true when v is DateOnly д => д,
            true when v is DateTime д => DateOnly.FromDateTime(д),
            _ => null,
        };
    }

    internal static TimeOnly? ReadTimeOnly(Dictionary<string, object?> с, string поле)
    {
        // Returns null for a missing or non-DateTime field and also for a time of exactly 00:00,
        // so midnight cannot be told apart from no time.
        if (!(с.TryGetValue(поле, out var v) && v is DateTime д) || д.TimeOfDay == TimeSpan.Zero)
            return null;
        return TimeOnly.FromDateTime(д);
    }

    /// <summary>Логическое поле: всё, кроме значения true, считается false.</summary>
    internal static bool ReadBool(Dictionary<string, object?> с, string поле)
    {
        return с.TryGetValue(поле, out var v) && v is bool б && б;
    }

    /// <summary>Нулевой, отрицательный или слишком большой код значит: ссылки нет.</summary>
    internal static Int64? ReadOptionalId(Int64 v) => v is > 0 and < int.MaxValue ? v : null;
}

/// <param name="КурсСейчас">Текущий курс единицы — поле CurCurs таблицы Money.</param>
public sealed record СтараяЕдиница(Int64 Ид, string Код, string Название, Double КурсСейчас);
