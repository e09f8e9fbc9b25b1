// Замена Tesseract.Pix (обёртка NuGet не отдаётся): картинка в памяти для команды tesseract.
// Серые и цветные PNM (P5/P6) переводятся в серое и увеличиваются здесь же; PNG, JPEG и прочее
// команда tesseract читает сама, и для них перевод в серое и увеличение оставляют картинку как есть.
using System.Text;

namespace Tesseract;

/// <summary>Картинка: или разобранный PNM (пиксели), или исходные байты другого формата.</summary>
public sealed class Pix : IDisposable
{
    private readonly byte[] _байты;
    private readonly byte[]? _пиксели;
    private readonly int _каналов;

    private Pix(byte[] байты, int ширина, int высота, int глубина, byte[]? пиксели, int каналов)
    {
        _байты = байты; Width = ширина; Height = высота; Depth = глубина; _пиксели = пиксели; _каналов = каналов;
    }

    public int Width { get; }
    public int Height { get; }

    /// <summary>Бит на точку: 8 — серое, 24 — цвет.</summary>
    public int Depth { get; }

    public static Pix LoadFromMemory(byte[] байты)
    {
        if (байты.Length > 2 && байты[0] == 'P' && байты[1] is (byte)'5' or (byte)'6')
        {
            // Шапка PNM: «P5|P6 ширина высота 255», затем пиксели.
            int место = 2;
            int Число()
            {
                while (char.IsWhiteSpace((char)байты[место])) место++;
                int начало = место;
                while (char.IsAsciiDigit((char)байты[место])) место++;
                return int.Parse(Encoding.ASCII.GetString(байты, начало, место - начало));
            }
            int ш = Число(), в = Число(); Число(); место++;
            int каналов = байты[1] == '6' ? 3 : 1;
            return new Pix(байты, ш, в, 8 * каналов, байты[место..(место + ш * в * каналов)], каналов);
        }
        // PNG: ширина в IHDR, глубина — бит на канал × каналов по типу цвета.
        if (байты.Length > 26 && байты[1] == 'P' && байты[2] == 'N' && байты[3] == 'G')
        {
            int каналов = байты[25] switch { 2 => 3, 4 => 2, 6 => 4, _ => 1 };
            return new Pix(байты, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(байты.AsSpan(16)),
                System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(байты.AsSpan(20)), байты[24] * каналов, null, 0);
        }
        return new Pix(байты, 0, 0, 0, null, 0);
    }

    /// <summary>Серое по яркости (0.299 R + 0.587 G + 0.114 B).</summary>
    public Pix ConvertRGBToGray()
    {
        if (_пиксели is null || _каналов != 3) return Clone();
        var серое = new byte[Width * Height];
        for (int i = 0; i < серое.Length; i++)
            серое[i] = (byte)((299 * _пиксели[3 * i] + 587 * _пиксели[3 * i + 1] + 114 * _пиксели[3 * i + 2]) / 1000);
        return new Pix(_байты, Width, Height, 8, серое, 1);
    }

    /// <summary>Увеличение ближайшей точкой.</summary>
    public Pix Scale(float поШирине, float поВысоте)
    {
        if (_пиксели is null) return Clone();
        int ш = (int)(Width * поШирине), в = (int)(Height * поВысоте);
        var новые = new byte[ш * в * _каналов];
        for (int y = 0; y < в; y++)
            for (int x = 0; x < ш; x++)
                Array.Copy(_пиксели, ((int)(y / поВысоте) * Width + (int)(x / поШирине)) * _каналов, новые, (y * ш + x) * _каналов, _каналов);
        return new Pix(_байты, ш, в, 8 * _каналов, новые, _каналов);
    }

    public Pix Clone() => new(_байты, Width, Height, Depth, _пиксели, _каналов);

    /// <summary>Байты для команды tesseract: PNM из пикселей или исходный файл.</summary>
    internal byte[] Pnm() => _пиксели is null ? _байты
        : [.. Encoding.ASCII.GetBytes($"P{(_каналов == 3 ? 6 : 5)}\n{Width} {Height}\n255\n"), .. _пиксели];

    public void Dispose() { }
}
