/*
 * Builds a new array of opaque solid-colour brushes from packed colour values on every call, so
 * callers never share brush instances between calls. Entries are positional: inserting, removing
 * or reordering one shifts every later index. Each entry goes through Кисть.
 */
using Avalonia;
using Avalonia.Media;

namespace CybeRio.App;

public partial class App : Application
{
    /// <summary>Кисти оформления из ресурсов приложения, по порядку объявления.</summary>
    private static SolidColorBrush[] КистиОформления() => new[]
    {
        Кисть(0xFFF8F4EA),
        Кисть(0xFFEFF2EC),
        Кисть(0xFFF2DCB3),
        Кисть(0xFFD5DED9),
        Кисть(0xFFC98A21),
        Кисть(0xFFFDF3DC),
        Кисть(0xFFFBF8EE),
        Кисть(0xFFFFFEFB),
        Кисть(0xFFEFEAE0),
        Кисть(0xFFF4E4DF),
        Кисть(0xFFE0EFE4),
        Кисть(0xFFE6EAEF),
        Кисть(0xFFF9EFEC),
        Кисть(0xFFF6F1EA),
        Кисть(0xFFEEF5EF),
        Кисть(0xFFF1F4EC),
        Кисть(0xFF17150F),
        Кисть(0xFF221F19),
        Кисть(0xFF2A2620),
        Кисть(0xFF37322A),
        Кисть(0xFFF3F0E8),
        Кисть(0xFFA9A294),
        Кисть(0xFF847D6F),
        Кисть(0xFF6FBFA3),
        Кисть(0xFF1E2B25),
        Кисть(0xFF5C4E14),
        Кисть(0xFF6FBFA3),
        Кисть(0xFFE08874),
        Кисть(0xFFCC917F),
        Кисть(0xFF26221A),
        Кисть(0xFF302E25),
        Кисть(0xFF393931),
        Кисть(0xFF5E4A20),
        Кисть(0xFF3D4C40),
        Кисть(0xFFE0A83C),
        Кисть(0xFF3A2F18),
        Кисть(0xFF2C2719),
        Кисть(0xFF282419),
        Кисть(0xFF332E25),
        Кисть(0xFF33211D),
        Кисть(0xFF1C2C23),
        Кисть(0xFF20272D),
        Кисть(0xFF2B211E),
        Кисть(0xFF292420),
        Кисть(0xFF1F2822),
        Кисть(0xFF232722),
    };

    /// <summary>
    /// Color.FromUInt32 reads the value as 0xAARRGGBB, so 0xFFF8F4EA gives alpha FF, red F8, green
    /// F4 and blue EA. Every value listed above starts with FF, so every brush is fully opaque.
    /// </summary>
    private static SolidColorBrush Кисть(uint цвет) => new SolidColorBrush(Color.FromUInt32(цвет));
}
