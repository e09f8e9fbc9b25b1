/*
 * Reads every stored participant avatar and decodes its bytes into a bitmap keyed by Id. A record
 * whose bytes fail to decode is skipped, so callers must expect some Ids to be missing.
 */
using Avalonia.Media.Imaging;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Аватарки участников из базы: картинка по Ид участника; нечитаемые пропускаются.</summary>
public static class Аватарки
{
    public static IReadOnlyDictionary<Guid, Bitmap> Загрузить(КонтекстБазы база)
    {
        var итог = new Dictionary<Guid, Bitmap>();
        foreach (var а in база.АватарыУчастников.AsEnumerable())
            try { using var поток = new MemoryStream(а.Данные); итог[а.Ид] = new Bitmap(поток); }
            catch (Exception) { }
        return итог;
    }
}
