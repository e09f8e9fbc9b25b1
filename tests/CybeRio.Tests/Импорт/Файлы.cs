/*
 * Builds small input files for import tests inside a temporary folder that `Dispose` deletes. The
 * files are plain text, a one-page PDF with text lines written through PdfPig, and a minimal
 * Paradox ".DB" table. `Paradox` fills one 3072-byte buffer: first header fields and field
 * descriptors, then the records in one data block.
 */
using System.Buffers.Binary;
using System.Text;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace CybeRio.Tests.Импорт;

/// <summary>Крошечные файлы для тестов импорта: временная папка, PDF из строк, таблица Paradox.</summary>
public sealed class Файлы : IDisposable
{
    /// <summary>
    /// The folder is created once per instance, and every file method writes into it.
    /// </summary>
    public string Папка { get; } = Directory.CreateTempSubdirectory("импорт").FullName;

    public string Текст(string имя, string текст)
    {
        var путь = Path.Combine(Папка, имя);
        File.WriteAllText(путь, текст);
        return путь;
    }

    /// <summary>PDF: по строке текста сверху вниз, шрифт DejaVu (кириллица).</summary>
    public string Pdf(string имя, params string[] строки)
    {
        var книга = new PdfDocumentBuilder();
        // The font is read from a fixed path, so the PDF helper needs DejaVu Sans installed at
        // that location.
        var шрифт = книга.AddTrueTypeFont(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"));
        var страница = книга.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
        for (int i = 0; i < строки.Length; i++) страница.AddText(строки[i], 10, new PdfPoint(40, 800 - 16 * i), шрифт);
        var путь = Path.Combine(Папка, имя);
        File.WriteAllBytes(путь, книга.Build());
        return путь;
    }

    /// <summary>Таблица Paradox: заголовок 2048 байт, один блок 1024; поля A (текст), I (целое 4), N (число), T (метка времени).</summary>
    public void Paradox(string имя, string[] поля, params object[][] записи)
    {
        // Maps the last letter of a field spec to a type code.
        byte Тип(string п) => п[^1] switch { 'A' => 1, 'I' => 4, 'N' => 6, _ => 0x15 };
        int Размер(string п) => п[^1] is 'A' ? 20 : п[^1] is 'I' ? 4 : 8;
        int длина = поля.Sum(Размер);
        // The 2048-byte header plus one 1024-byte data block.
        var б = new byte[3072];
        BinaryPrimitives.WriteUInt16LittleEndian(б, (ushort)длина);
        BinaryPrimitives.WriteUInt16LittleEndian(б.AsSpan(2), 2048);
        б[4] = 2; б[5] = 1; б[14] = 1; б[16] = 1; б[10] = 1;
        BinaryPrimitives.WriteUInt32LittleEndian(б.AsSpan(6), (uint)записи.Length);
        BinaryPrimitives.WriteUInt16LittleEndian(б.AsSpan(33), (ushort)поля.Length);
        // Field names start after the descriptor area. Each name is the spec without its last two
        // characters ("CODE A" becomes "CODE") and is followed by one zero byte, which the zeroed
        // buffer already holds.
        int место = 120 + 6 * поля.Length + 4 + 79;
        for (int i = 0; i < поля.Length; i++)
        {
            б[120 + 2 * i] = Тип(поля[i]); б[121 + 2 * i] = (byte)Размер(поля[i]);
            место += Encoding.ASCII.GetBytes(поля[i][..^2], б.AsSpan(место)) + 1;
        }
        // Stores the offset of the last record in the block: with two records of 52 bytes, that is
        // 52.
        BinaryPrimitives.WriteInt16LittleEndian(б.AsSpan(2048 + 4), (short)((записи.Length - 1) * длина));
        // Records start 6 bytes into the data block, and each field advances `с` by its size.
        int с = 2048 + 6;
        foreach (var запись in записи)
            for (int i = 0; i < поля.Length; с += Размер(поля[i]), i++)
                switch (запись[i])
                {
                    case string т: CybeRio.Data.Импорт.ЧитательParadox.Кодировка.GetBytes(т, б.AsSpan(с)); break;
                    // Integers are big-endian with the sign bit flipped, so 1 is written as
                    // 0x80000001.
                    case int ц: BinaryPrimitives.WriteUInt32BigEndian(б.AsSpan(с), (uint)ц ^ 0x8000_0000); break;
                    case double ч: BinaryPrimitives.WriteUInt64BigEndian(б.AsSpan(с), Число(ч)); break;
                    // A timestamp is written as milliseconds since `DateTime.MinValue` plus one
                    // day, encoded like a number.
                    case DateTime д: BinaryPrimitives.WriteUInt64BigEndian(б.AsSpan(с), Число((д - DateTime.MinValue).TotalMilliseconds + 86_400_000)); break;
                }
        File.WriteAllBytes(Path.Combine(Папка, имя + ".DB"), б);
    }

    /// <summary>
    /// Non-negative values get the sign bit set, and negative values have all bits inverted; 1.0
    /// becomes 0xBFF0000000000000.
    /// </summary>
    private static ulong Число(double ч)
    {
        ulong биты = BitConverter.DoubleToUInt64Bits(ч);
        return ч >= 0 ? биты | 0x8000_0000_0000_0000 : ~биты;
    }

    /// <summary>
    /// Deletes the folder and everything written into it.
    /// </summary>
    public void Dispose() => Directory.Delete(Папка, true);
}
