using System.Buffers.Binary;
using System.Text;

namespace CybeRio.Data.Импорт;

/// <summary>Поле таблицы Paradox: имя, код типа и размер в записи.</summary>
public sealed record ПолеParadox(string Имя, byte Тип, int Размер);

/// <summary>Прочитанная таблица Paradox: поля, записи (имя поля → значение) и число записей по заголовку.</summary>
public sealed record ТаблицаParadox(
    string Имя, IReadOnlyList<ПолеParadox> Поля, List<Dictionary<string, object?>> Строки, int ЗаписейПоЗаголовку);

/// <summary>
/// Читает таблицы Paradox (.DB): заголовок, описания полей, цепочку блоков данных.
/// Числа в записях — старшим байтом вперёд с перевёрнутым знаковым битом; все нули — пустое значение.
/// </summary>
public static class ЧитательParadox
{
    /// <summary>Кодировка текстовых полей старой программы — Windows-1251.</summary>
    public static Encoding Кодировка
    {
        get
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1251);
        }
    }

    public static ТаблицаParadox Прочитать(string путь)
    {
        var д = File.ReadAllBytes(путь);
        if (д.Length < 120 || д[4] is not (0 or 2)) throw new InvalidDataException("это не таблица данных Paradox");
        int размерЗаписи = BinaryPrimitives.ReadUInt16LittleEndian(д), размерЗаголовка = BinaryPrimitives.ReadUInt16LittleEndian(д.AsSpan(2));
        int размерБлока = д[5] * 1024, полей = BinaryPrimitives.ReadUInt16LittleEndian(д.AsSpan(33));
        if (размерЗаписи == 0 || размерБлока == 0 || размерЗаголовка < 120 || размерЗаголовка > д.Length)
            throw new InvalidDataException("заголовок Paradox повреждён");
        uint ключ = BinaryPrimitives.ReadUInt32LittleEndian(д.AsSpan(37));
        if (ключ == 0xFF00_FF00) ключ = BinaryPrimitives.ReadUInt32LittleEndian(д.AsSpan(92));

        // Имена полей идут за описаниями полей, указателями и именем таблицы, каждое до нуля.
        int место = 120 + 2 * полей + 4 + 4 * полей + (д[57] >= 12 ? 261 : 79);
        var поля = new List<ПолеParadox>();
        for (int i = 0; i < полей; i++)
        {
            int конец = Array.IndexOf(д, (byte)0, место);
            поля.Add(new ПолеParadox(Кодировка.GetString(д, место, конец - место), д[120 + 2 * i], д[121 + 2 * i]));
            место = конец + 1;
        }

        var строки = new List<Dictionary<string, object?>>();
        var были = new HashSet<int>();
        for (int блок = BinaryPrimitives.ReadUInt16LittleEndian(д.AsSpan(14)); блок != 0 && были.Add(блок);)
        {
            int начало = размерЗаголовка + (блок - 1) * размерБлока;
            if (начало + размерБлока > д.Length) break;
            var б = д.AsSpan(начало, размерБлока).ToArray();
            if (ключ != 0) Шифр.РасшифроватьБлок(б, ключ, блок);
            // Смещение последней записи в блоке; отрицательное — блок пуст.
            int последняя = BinaryPrimitives.ReadInt16LittleEndian(б.AsSpan(4));
            for (int з = 6; последняя >= 0 && з <= 6 + последняя && з + размерЗаписи <= б.Length; з += размерЗаписи)
            {
                var строка = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                int с = з;
                foreach (var поле in поля)
                {
                    строка[поле.Имя] = Значение(б.AsSpan(с, поле.Размер), поле.Тип);
                    с += поле.Размер;
                }
                строки.Add(строка);
            }
            блок = BinaryPrimitives.ReadUInt16LittleEndian(б);
        }
        return new ТаблицаParadox(Path.GetFileNameWithoutExtension(путь), поля, строки,
            (int)BinaryPrimitives.ReadUInt32LittleEndian(д.AsSpan(6)));
    }

    /// <summary>Значение поля по коду типа Paradox; пустое поле — null.</summary>
    private static object? Значение(ReadOnlySpan<byte> б, byte тип)
    {
        if (тип == 0x01)
        {
            int конец = б.IndexOf((byte)0);
            return Кодировка.GetString(конец < 0 ? б : б[..конец]).TrimEnd();
        }
        if (!б.ContainsAnyExcept((byte)0)) return null;
        switch (тип)
        {
            case 0x02: return DateOnly.FromDayNumber((int)Целое(б) - 1);
            case 0x03 or 0x04 or 0x16: return Целое(б);
            case 0x05 or 0x06: return Дробное(б);
            case 0x09: return б[0] == 0x81;
            case 0x14: return TimeOnly.FromTimeSpan(TimeSpan.FromMilliseconds(Целое(б)));
            case 0x15: return DateTime.MinValue.AddMilliseconds(Дробное(б) - 86_400_000);
            default: return null;
        }
    }

    /// <summary>Целое старшим байтом вперёд со знаковым битом наоборот: 80 00 00 05 — 5, 7F FF FF FF — −1.</summary>
    private static long Целое(ReadOnlySpan<byte> б)
    {
        long значение = 0;
        foreach (var байт in б) значение = (значение << 8) | байт;
        long знак = 1L << (8 * б.Length - 1);
        return (значение ^ знак) - ((значение & знак) == 0 ? 2 * знак : 0);
    }

    /// <summary>Double старшим байтом вперёд: у положительных перевёрнут знаковый бит, у отрицательных — все.</summary>
    private static double Дробное(ReadOnlySpan<byte> б)
    {
        ulong слово = BinaryPrimitives.ReadUInt64BigEndian(б);
        return BitConverter.UInt64BitsToDouble((слово & 0x8000_0000_0000_0000) != 0 ? слово ^ 0x8000_0000_0000_0000 : ~слово);
    }

    /// <summary>Таблицы, зашифрованные паролем Paradox, не читаются.</summary>
    public static class Шифр
    {
        public static void РасшифроватьБлок(byte[] блок, uint ключ, int номерБлока) =>
            throw new InvalidDataException(
                "таблица зашифрована паролем Paradox — снимите пароль в старой программе и повторите перенос");
    }
}
