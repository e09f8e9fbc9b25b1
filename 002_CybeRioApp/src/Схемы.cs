using Avalonia.Media;

namespace CybeRio.App;

/// <summary>
/// Палитра своей гаммы (светлая и тёмная половины по ключам ресурсов темы) и цвета, которые
/// выводятся из неё, а не задаются семенами.
/// </summary>
public static class Схемы
{
    /// <summary>Обе половины палитры и цвет акцента.</summary>
    public sealed record Палитра(IReadOnlyDictionary<string, Color> Светлая, IReadOnlyDictionary<string, Color> Тёмная, Color Акцент);

    /// <summary>Светлота цвета по яркостному весу каналов, от 0 до 255.</summary>
    public static double Светлота(Color цвет) => 0.299 * цвет.R + 0.587 * цвет.G + 0.114 * цвет.B;

    /// <summary>Мягкий расход — цвет минуса с насыщенностью на треть меньше.</summary>
    public static Color РасходМягкий(IReadOnlyDictionary<string, Color> п)
    {
        var (тон, насыщенность, светлота) = ВыводГаммы.Hsl(п["Минус"]);
        return ВыводГаммы.Из(тон, насыщенность * 0.7, светлота);
    }

    /// <summary>Пилюля выходного — лента, чуть сдвинутая к тексту.</summary>
    public static Color ПилюляВыходного(IReadOnlyDictionary<string, Color> п) => Смешать(п["ФонЛенты"], п["Текст"], 0.08);

    /// <summary>Фон поры платежа — лента с янтарным оттенком.</summary>
    public static Color ФонПоры(IReadOnlyDictionary<string, Color> п) => Смешать(п["ФонЛенты"], Color.Parse("#D99A2E"), 0.12);

    private static Color Смешать(Color а, Color б, double доля) => Color.FromRgb(
        (byte)Math.Round(а.R + (б.R - а.R) * доля), (byte)Math.Round(а.G + (б.G - а.G) * доля), (byte)Math.Round(а.B + (б.B - а.B) * доля));
}
