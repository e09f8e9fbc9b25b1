using Avalonia.Media;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Цвета, которыми помечают статьи. В базе они хранятся строкой <c>#RRGGBB</c>. На таблицу и на
/// бюджет накладывается тот же цвет, только бледным.
/// </summary>
public static class Кисти
{
    private const string ПоУмолчанию = "#8A8375";

    /// <summary>Непрозрачная кисть из строки цвета. Кривая строка не роняет показ — берём ПоУмолчанию.</summary>
    public static IBrush Разобрать(string цвет) => new SolidColorBrush(Цвет(цвет));

    /// <summary>
    /// Почти прозрачная кисть из того же цвета — фон для ячейки и полосы.
    /// </summary>
    public static IBrush Приглушить(string цвет)
    {
        var кисть = Цвет(цвет);
        // Alpha 0x1C is 28 of 255, roughly 11% opacity, so the category colour only tints the cell
        // and the text stays readable.
        return new SolidColorBrush(Avalonia.Media.Color.FromArgb(unchecked((byte)0x1C), кисть.R, кисть.G, кисть.B));
    }

    /// <summary>
    /// Строка похожа на цвет — <c>#RGB</c>, <c>#RRGGBB</c> или <c>#AARRGGBB</c>. Проверяем тем же
    /// разбором, которым цвет потом читается, ничего не угадывая.
    /// </summary>
    public static bool ЭтоЦвет(string цвет)
        => !string.IsNullOrWhiteSpace(цвет) && Avalonia.Media.Color.TryParse(цвет, out _);

    private static Avalonia.Media.Color Цвет(string? цвет)
    {
        try
        {
            // Null or blank input goes straight to the default colour, so no exception is thrown
            // just for an empty value.
            return Avalonia.Media.Color.Parse(string.IsNullOrWhiteSpace(цвет) ? ПоУмолчанию : цвет);
        }
        catch
        {
            // Any string that Color.Parse rejects falls back to the default, so a bad stored
            // colour never breaks the display.
            return Avalonia.Media.Color.Parse(ПоУмолчанию);
        }
    }
}
