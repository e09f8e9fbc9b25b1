/*
 * Turns a user-picked image into bytes plus a MIME type for a goal, and decodes stored bytes back
 * into display bitmaps. Прочитать loads the storage file into memory and passes it to Подготовить,
 * which either returns the original bytes untouched or decodes them, applies the encoded
 * orientation, scales down with Уменьшенный and re-encodes the result as JPEG on white. Size,
 * format and IO problems come back in the tuple's error element rather than as exceptions. The two
 * Открыть overloads go the other way, and the keyed one caches decoded bitmaps in a lock-guarded,
 * process-wide dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using SkiaSharp;

namespace CybeRio.App.ViewModels;

/// <summary>Снимок для цели: длинную сторону опускаем, ориентацию заносим в пиксели (дальше растр смотрят без неё), всё это — на белой подложке. Небольшой снимок без поворота в известном формате берём как есть.</summary>
public static class ФотоМашины
{
    /// <summary>
    /// Also the cap Уменьшенный scales to: a 4000×3000 photo becomes 1280×960.
    /// </summary>
    private const int НаибольшаяСторона = 1280;

    public static async Task<(byte[]? Байты, string? Тип, string? Ошибка)> Прочитать(IStorageFile файл)
    {
        try
        {
            // Rejects oversized files from their reported size before any bytes are read; when no
            // size is reported the check is skipped, and Подготовить repeats it on the loaded
            // bytes.
            if ((await файл.GetBasicPropertiesAsync()).Size is { } размер && размер > 40u * 1024 * 1024)
                return (null, null, "Файл больше 40 мегабайт — это не похоже на фото.");
            // The whole stream is copied into memory because both the codec and the pass-through
            // return need the complete byte array.
            await using var поток = await файл.OpenReadAsync();
            using var память = new MemoryStream();
            await поток.CopyToAsync(память);
            return Подготовить(память.ToArray());
        }
        catch (Exception ошибка) when (ошибка is IOException || ошибка is UnauthorizedAccessException)
        {
            // Only IO and access exceptions become messages; the when filter lets any other
            // exception type propagate to the caller.
            return (null, null, "Файл не прочитался: " + ошибка.Message);
        }
    }

    public static (byte[]? Байты, string? Тип, string? Ошибка) Подготовить(byte[] исходник)
    {
        if (исходник.Length > 40 * 1024 * 1024)
            return (null, null, "Файл больше 40 мегабайт — это не похоже на фото.");
        using var данные = SKData.CreateCopy(исходник);
        // SKCodec reads the header here, so format, dimensions and origin are known before any
        // full decode.
        using var распознавание = SKCodec.Create(данные);
        if (распознавание is null)
            return (null, null, "Файл не открылся как картинка. Подойдут JPEG, PNG, BMP, GIF, WebP.");
        var поворот = распознавание.EncodedOrigin;
        // Pass-through needs all three: no stored rotation, a long side within 1280 and at most 1
        // MB. A 1000×800 upright JPEG of 500 KB is returned byte for byte as image/jpeg; a format
        // that Тип maps to null is re-encoded even when simple.
        bool простая = поворот == SKEncodedOrigin.TopLeft
                       && Math.Max(распознавание.Info.Width, распознавание.Info.Height) <= НаибольшаяСторона
                       && исходник.Length <= 1024 * 1024;
        if (простая && Тип(распознавание.EncodedFormat) is { } готов)
            return (исходник, готов, null);

        using var снимок = SKBitmap.Decode(распознавание);
        if (снимок is null)
            return (null, null, "Файл не открылся как картинка. Подойдут JPEG, PNG, BMP, GIF, WebP.");
        // Sideways origins swap the axes: a stored 4000×3000 raster with RightTop gives w=3000,
        // h=4000, which Уменьшенный turns into 960×1280.
        bool набок = поворот is SKEncodedOrigin.LeftTop or SKEncodedOrigin.RightTop or SKEncodedOrigin.RightBottom or SKEncodedOrigin.LeftBottom;
        int w = набок ? снимок.Height : снимок.Width, h = набок ? снимок.Width : снимок.Height;
        var размер = Уменьшенный(new PixelSize(w, h));
        using var холст = new SKBitmap(размер.Width, размер.Height, false);
        using (var полотно = new SKCanvas(холст))
        {
            // White fill means transparent PNG, GIF or WebP areas come out white, since JPEG has
            // no alpha.
            полотно.Clear(SKColors.White);
            // Scale is set first and the orientation matrix concatenated after, so source pixels
            // are first mapped into upright w×h space and then shrunk to the target size.
            полотно.Scale((float)размер.Width / w, (float)размер.Height / h);
            var матрица = Ориентация(поворот, снимок.Width, снимок.Height);
            полотно.Concat(ref матрица);
            using var картинка = SKImage.FromBitmap(снимок);
            полотно.DrawImage(картинка, 0, 0, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), null);
        }
        using var итог = SKImage.FromBitmap(холст);
        // Quality 86 on SkiaSharp's 0–100 scale; this branch returns JPEG whatever the input
        // format was.
        using var кодирование = итог.Encode(SKEncodedImageFormat.Jpeg, 86);
        return (кодирование.ToArray(), "image/jpeg", null);
    }

    /// <summary>
    /// Only these five formats can be passed through unchanged; the string is returned with the
    /// bytes as their MIME type.
    /// </summary>
    private static string? Тип(SKEncodedImageFormat формат) => формат switch
    {
        SKEncodedImageFormat.Jpeg => "image/jpeg",
        SKEncodedImageFormat.Png => "image/png",
        SKEncodedImageFormat.Webp => "image/webp",
        SKEncodedImageFormat.Gif => "image/gif",
        SKEncodedImageFormat.Bmp => "image/bmp",
        _ => null,
    };

    /// <summary>
    /// w and h are the stored raster's size; mirror cases translate by w or h to keep pixels in the
    /// positive quadrant, sideways cases swap axes and translate by the other dimension, and
    /// TopLeft or unknown origins use the identity.
    /// </summary>
    private static SKMatrix Ориентация(SKEncodedOrigin поворот, int w, int h) => поворот switch
    {
        SKEncodedOrigin.TopRight => new SKMatrix(-1, 0, w, 0, 1, 0, 0, 0, 1),
        SKEncodedOrigin.BottomRight => new SKMatrix(-1, 0, w, 0, -1, h, 0, 0, 1),
        SKEncodedOrigin.BottomLeft => new SKMatrix(1, 0, 0, 0, -1, h, 0, 0, 1),
        SKEncodedOrigin.LeftTop => new SKMatrix(0, 1, 0, 1, 0, 0, 0, 0, 1),
        SKEncodedOrigin.RightTop => new SKMatrix(0, -1, h, 1, 0, 0, 0, 0, 1),
        SKEncodedOrigin.RightBottom => new SKMatrix(0, -1, h, -1, 0, w, 0, 0, 1),
        SKEncodedOrigin.LeftBottom => new SKMatrix(0, 1, 0, -1, 0, w, 0, 0, 1),
        _ => SKMatrix.Identity,
    };

    /// <summary>Длинная сторона — не больше 1280 пикселей; узкое и короткое не раздуваем.</summary>
    public static PixelSize Уменьшенный(PixelSize размер)
    {
        // Inner Max(1, …) avoids division by zero for an empty size and Min(1, …) stops enlarging:
        // 640×480 stays 640×480, 2560×100 becomes 1280×50.
        double множитель = Math.Min(1d, (double)НаибольшаяСторона / Math.Max(1, Math.Max(размер.Width, размер.Height)));
        // Each side is kept at least 1: 12800×3 scales by 0.1 to 1280×0.3, which rounds to 0 and
        // is raised to 1.
        return new PixelSize(Math.Max(1, (int)Math.Round(размер.Width * множитель)), Math.Max(1, (int)Math.Round(размер.Height * множитель)));
    }

    /// <summary>Растр по ключу (id + ширина): раскодирование — дорогая операция, а списки зовут его на каждую строку при каждом обновлении. В ключ входят длина байт и их сигнатура, чтобы перезаписанное фото не подцепило старый растр; кэш живёт вместе с процессом.</summary>
    private static readonly Dictionary<(Guid Ид, int Ширина), (int Длина, int Сигнатура, Bitmap Растр)> _растры = [];
    /// <summary>
    /// The signature hashes the first, middle and last bytes plus eight bytes read 64 from the end
    /// when the array is longer than 64; together with the length it decides whether the cached
    /// bitmap still matches. The lock is not held while decoding, so concurrent misses may both
    /// decode and the later write wins; null results are not cached, so an undecodable file is
    /// retried on every call.
    /// </summary>
    public static Bitmap? Открыть(Guid ид, byte[]? данные, int ширина)
    {
        if (данные is not { Length: > 0 })
            return null;
        int сигнатура = HashCode.Combine(данные[0], данные[данные.Length / 2], данные[^1],
            данные.Length > 64 ? BitConverter.ToInt64(данные, данные.Length - 64) : 0L);
        lock (_растры)
            if (_растры.TryGetValue((ид, ширина), out var уже) && уже.Длина == данные.Length && уже.Сигнатура == сигнатура)
                return уже.Растр;
        var растр = Открыть(данные, ширина);
        if (растр is not null)
            lock (_растры)
                _растры[(ид, ширина)] = (данные.Length, сигнатура, растр);
        return растр;
    }

    /// <summary>Уменьшить при раскодировании — полноразмерное фото в бэйдж не положишь.</summary>
    public static Bitmap? Открыть(byte[]? данные, int ширина)
    {
        if (данные is not { Length: > 0 })
            return null;
        try
        {
            using var поток = new MemoryStream(данные);
            // DecodeToWidth scales while decoding, so the bitmap has the requested width and keeps
            // the aspect ratio.
            return Bitmap.DecodeToWidth(поток, ширина);
        }
        catch
        {
            // Битый файл не должен ронять весь список строк.
            return null;
        }
    }
}
