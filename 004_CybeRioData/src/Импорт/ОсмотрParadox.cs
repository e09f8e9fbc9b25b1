/*
 * Reads each Paradox table fully into memory and parses the fixed header fields and field list
 * with Заголовок. It then walks the data blocks from the first block, following each block's
 * next-block link until that link reads zero. Along the way it counts records, tracks the largest
 * value in the first four-byte counter field, and compares the visited chain with the header's
 * block bookkeeping. ИсправитьЗаголовок reruns that inspection and overwrites only the
 * record-count and counter words in the same file, while СделатьКопию leaves out lock files.
 */
using System.Buffers.Binary;
using System.Text;

namespace CybeRio.Data.Импорт;

/// <summary>
/// Осматривает таблицы Paradox. Учёт записей и блоков в заголовке сверяется с тем, что реально лежит
/// в цепочке блоков, а счётчик автономеров — с наибольшим номером в данных.
///
/// Оригиналы не исправляют. Папку сперва целиком копируют под новым именем (СделатьКопию),
/// и заголовок правят уже в копии (ИсправитьЗаголовок).
/// </summary>
public static class ОсмотрParadox
{
    /// <summary>Смещение счётчика автономеров в заголовке.</summary>
    private const int СмещениеСчётчика = 73;
    private const byte ТипСчётчика = 22;

    /// <summary>
    /// Inspects every *.DB file in name order, ignoring case, and gathers lock files separately. A
    /// file that fails with one of the listed exception types is recorded with its message, so one
    /// damaged table does not stop the rest of the folder.
    /// </summary>
    public static ОсмотрПапки Осмотреть(string папка)
    {
        var таблицы = new List<ОсмотрТаблицы>();
        var неразобраны = new List<(string, string)>();
        foreach (var файл in Directory.EnumerateFiles(папка, "*.DB").Order(StringComparer.OrdinalIgnoreCase))
        {
            try { таблицы.Add(ОсмотретьТаблицу(файл)); }
            catch (Exception ex) when (ex is IOException or ArgumentException or IndexOutOfRangeException or InvalidDataException)
            {
                неразобраны.Add((Path.GetFileName(файл), ex.Message));
            }
        }
        var админ = Directory.EnumerateFiles(папка, "*.LCK").Concat(Directory.EnumerateFiles(папка, "PDOXUSRS.NET"))
            .Select(Path.GetFileName).OfType<string>().Order().ToList();
        return new ОсмотрПапки(папка, таблицы, админ, неразобраны);
    }

    /// <summary>
    /// A chain error (a loop, a block past the end of the file, or too many records) stops the walk
    /// and skips the bookkeeping comparison. The counts gathered up to that point are still
    /// returned.
    /// </summary>
    public static ОсмотрТаблицы ОсмотретьТаблицу(string путьDb)
    {
        var б = File.ReadAllBytes(путьDb);
        var з = Заголовок.Прочитать(б, путьDb);

        int записей = 0;
        long? наибольший = null;
        string? ошибка = null;
        var посетили = new List<int>();
        // Blocks already seen catch a chain that loops back on itself, which would otherwise walk
        // forever.
        var был = new HashSet<int>();
        int вот = з.ПервыйБлок;
        while (вот != 0)
        {
            if (!был.Add(вот)) { ошибка = $"цепочка блоков зациклена на блоке {вот}"; break; }
            // Block numbers start at 1 and follow the header. With a 2048-byte header and
            // 2048-byte blocks, block 3 starts at 2048 + 2 × 2048 = 6144.
            int смещение = з.РазмерЗаголовка + (вот - 1) * з.РазмерБлока;
            if (вот < 0 || смещение + з.РазмерБлока > б.Length)
            {
                ошибка = $"цепочка блоков ведёт за конец файла (блок {вот})"; break;
            }
            // The block is copied so that decryption with a nonzero key works on a private buffer
            // and leaves the file bytes unchanged.
            var блок = б.AsSpan(смещение, з.РазмерБлока).ToArray();
            if (з.Ключ != 0) ЧитательParadox.Шифр.РасшифроватьБлок(блок, з.Ключ, вот);
            посетили.Add(вот);

            short записейВБлоке = BinaryPrimitives.ReadInt16LittleEndian(блок.AsSpan(4));
            // The signed word at offset 4 gives the record count by division plus one. With
            // 20-byte records, a value of 40 gives 3 records, and a negative value means an empty
            // block.
            int кол = записейВБлоке >= 0 ? записейВБлоке / з.РазмерЗаписи + 1 : 0;
            // Records start after a 6-byte block prefix. If they would overrun the block, reading
            // them would go out of range, so the walk stops here.
            if (6 + кол * з.РазмерЗаписи > з.РазмерБлока)
            {
                ошибка = $"в блоке {вот} записей больше, чем помещается"; break;
            }

            var поле = з.ПолеСчётчика;
            if (поле != null)
            {
                for (int номер = 0; номер < кол; номер++)
                {
                    long? n = Номер(блок.AsSpan(6 + номер * з.РазмерЗаписи + поле.Смещение, 4));
                    // An empty (null) number never compares greater, so only nonzero values can
                    // raise the maximum.
                    if (n > (наибольший ?? long.MinValue)) наибольший = n;
                }
            }
            записей += кол;
            // The first two bytes link to the next block, and zero ends the chain.
            вот = BinaryPrimitives.ReadUInt16LittleEndian(блок.AsSpan(0));
        }

        string? неполадка = null;
        if (ошибка == null)
        {
            int последний = посетили.Count > 0 ? посетили[^1] : 0;
            // The visited count and the last visited block must both match the header. An empty
            // chain counts as zero blocks with last block 0.
            if (посетили.Count != з.БлоковВДеле || последний != з.ПоследнийБлок)
                неполадка = $"учёт блоков в заголовке ({з.БлоковВДеле}, последний {з.ПоследнийБлок}) не сходится " +
                    $"с данными ({посетили.Count}, последний {последний})";
        }

        return new ОсмотрТаблицы(Path.GetFileNameWithoutExtension(путьDb), путьDb,
            з.Записей, записей, з.ПолеСчётчика != null ? з.Счётчик : null, наибольший, з.Драйвер, з.Ключ != 0,
            неполадка, ошибка);
    }

    /// <summary>
    /// Сводит заголовок и данные в согласие (запускать на копии):
    ///  • записей → столько, сколько реально в блоках;
    ///  • счётчик автономеров → наибольший номер в данных.
    /// Возвращает перечень сделанных правок.
    /// </summary>
    public static string ИсправитьЗаголовок(string путьDb)
    {
        // The file is inspected again here rather than trusting an earlier result, so the edits
        // match its current contents.
        var таблица = ОсмотретьТаблицу(путьDb);
        if (!таблица.МожноИсправить) throw new InvalidOperationException(
            $"«{таблица.Имя}»: исправлять нечего или так не исправить.");

        var б = File.ReadAllBytes(путьDb);
        var следы = new List<string>();
        if (таблица.РасходЗаписей)
        {
            // Offset 6 is the same word that Заголовок reads as the header's record count.
            BinaryPrimitives.WriteUInt32LittleEndian(б.AsSpan(6), (uint)таблица.ЗаписейВБлоках);
            следы.Add($"записей {таблица.ЗаписейВЗаголовке} → {таблица.ЗаписейВБлоках}");
        }
        if (таблица.СчётчикОтстал)
        {
            // Writing the largest number found makes the header counter equal to the data's
            // maximum, at the same offset it was read from.
            BinaryPrimitives.WriteUInt32LittleEndian(б.AsSpan(СмещениеСчётчика), (uint)таблица.НаибольшийНомер!.Value);
            следы.Add($"счётчик {таблица.Счётчик} → {таблица.НаибольшийНомер}");
        }
        // The whole buffer is written back, and every byte outside the two edited words keeps its
        // previous value.
        File.WriteAllBytes(путьDb, б);
        // Returns the edits as a comma-joined string, or an empty string if neither condition
        // held.
        return string.Join(", ", следы);
    }

    /// <summary>
    /// Копирует все файлы папки, кроме блокировок, в новую папку рядом с ней
    /// (по умолчанию — свободное имя с «-исправлено»). Существующие файлы не перезаписывает.
    /// </summary>
    public static string СделатьКопию(string папка, string? куда = null)
    {
        // Trailing separators are trimmed so that GetFileName and GetDirectoryName work on the
        // folder itself, not on an empty final segment.
        string источник = Path.GetFullPath(папка).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        куда ??= СвободноеИмяКопии(источник);
        Directory.CreateDirectory(куда);
        foreach (var файл in Directory.EnumerateFiles(источник))
        {
            var имя = Path.GetFileName(файл);
            if (ЭтоБлокировка(имя)) continue;
            // If the target folder already holds a file with the same name, the copy throws
            // instead of overwriting it.
            File.Copy(файл, Path.Combine(куда, имя), overwrite: false);
        }
        return куда;
    }

    /// <summary>
    /// Builds a sibling name with the «-исправлено» suffix, then tries -2, -3 and so on until
    /// neither a folder nor a file has that name. For a folder data, this gives data-исправлено and
    /// then data-исправлено-2.
    /// </summary>
    public static string СвободноеИмяКопии(string папка)
    {
        string источник = Path.GetFullPath(папка).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string рядом = Path.GetDirectoryName(источник) ?? источник;
        string имя = Path.GetFileName(источник) + "-исправлено";
        string куда = Path.Combine(рядом, имя);
        int n = 2;
        while (Directory.Exists(куда) || File.Exists(куда)) { куда = Path.Combine(рядом, $"{имя}-{n}"); n++; }
        return куда;
    }

    /// <summary>
    /// Lock files are recognised by the .LCK extension or the exact name PDOXUSRS.NET, both
    /// compared ignoring case.
    /// </summary>
    public static bool ЭтоБлокировка(string имяФайла) =>
        имяФайла.EndsWith(".LCK", StringComparison.OrdinalIgnoreCase) ||
        имяФайла.Equals("PDOXUSRS.NET", StringComparison.OrdinalIgnoreCase);

    /// <summary>Число в формате Paradox: старший разряд инвертирован, ноль — пустое значение.</summary>
    private static long? Номер(ReadOnlySpan<byte> б)
    {
        uint слово = BinaryPrimitives.ReadUInt32BigEndian(б);
        if (слово == 0) return null;
        // The word is big-endian. With the top bit set, the low 31 bits are the value, so
        // 0x8000_0005 gives 5.
        return (слово & 0x8000_0000) != 0 ? слово & 0x7FFF_FFFF : -(long)~слово;
    }

    private sealed record ПолеСчётчикаЗаписи(int Смещение);

    private sealed record Заголовок(
        int РазмерЗаписи, int РазмерЗаголовка, int РазмерБлока, int Записей, int БлоковВДеле, int ПервыйБлок,
        int ПоследнийБлок, uint Счётчик, uint Ключ, string Драйвер, ПолеСчётчикаЗаписи? ПолеСчётчика)
    {
        public static Заголовок Прочитать(byte[] д, string путь)
        {
            // Every fixed offset read below, and the field list that starts at 120, depend on the
            // file being at least this long.
            if (д.Length < 120) throw new InvalidDataException("файл короче заголовка Paradox");
            int типФайла = д[4];
            if (типФайла != 0 && типФайла != 2) throw new InvalidDataException(
                $"это не таблица данных Paradox (тип файла {типФайла})");
            int recordSize = BinaryPrimitives.ReadUInt16LittleEndian(д.AsSpan(0));
            int headerSize = BinaryPrimitives.ReadUInt16LittleEndian(д.AsSpan(2));
            // Block size is stored as a count of kilobytes, so a value of 2 gives 2048.
            int blockSize = д[5] * 1024;
            if (recordSize == 0 || blockSize == 0 || headerSize < 120 || headerSize > д.Length)
                throw new InvalidDataException("заголовок Paradox повреждён (нулевые размеры)");

            int fieldCount = BinaryPrimitives.ReadUInt16LittleEndian(д.AsSpan(33));
            uint ключ = BinaryPrimitives.ReadUInt32LittleEndian(д.AsSpan(37));
            // When the word at 37 holds this exact value, the key is taken from offset 92 instead.
            if (ключ == 0xFF00_FF00) ключ = BinaryPrimitives.ReadUInt32LittleEndian(д.AsSpan(92));
            int majorVersion = д[57];

            ПолеСчётчикаЗаписи? поле = null;
            int смещение = 0;
            for (int i = 0; i < fieldCount; i++)
            {
                byte тип = д[120 + 2 * i], размер = д[121 + 2 * i];
                // Only the first field that has the counter type and is four bytes long is used.
                // Its offset is the sum of the sizes of the fields before it.
                if (поле == null && тип == ТипСчётчика && размер == 4) поле = new ПолеСчётчикаЗаписи(смещение);
                смещение += размер;
            }

            // драйвер — имя за именами полей; с версии 12 оно дальше от начала
            string драйвер = "?";
            int p = 120 + 2 * fieldCount + 4 + 4 * fieldCount + (majorVersion >= 12 ? 261 : 79);
            // Each step jumps just past the next zero byte, which skips one zero-terminated name.
            // The search never goes past the header.
            for (int i = 0; i < fieldCount && p < headerSize; i++) p = Array.IndexOf(д, (byte)0, p, headerSize - p) + 1;
            p += 2 * fieldCount;
            // If the name is not found inside the header, the driver stays "?".
            if (p > 0 && p < headerSize)
            {
                int конец = Array.IndexOf(д, (byte)0, p, headerSize - p);
                if (конец > p) драйвер = Encoding.ASCII.GetString(д, p, конец - p);
            }

            return new Заголовок(
                recordSize, headerSize, blockSize,
                (int)BinaryPrimitives.ReadUInt32LittleEndian(д.AsSpan(6)),
                BinaryPrimitives.ReadUInt16LittleEndian(д.AsSpan(10)),
                BinaryPrimitives.ReadUInt16LittleEndian(д.AsSpan(14)),
                BinaryPrimitives.ReadUInt16LittleEndian(д.AsSpan(16)),
                BinaryPrimitives.ReadUInt32LittleEndian(д.AsSpan(СмещениеСчётчика)),
                ключ, драйвер, поле);
        }
    }
}
