using System.Globalization;
using System.Runtime.InteropServices;

namespace CybeRio.App.Views;

/// <summary>Какая раскладка включена и поднят ли caps lock - подсказка,
/// "чтобы не было сюрприза с английскими буквами вместо русских".
///
/// С системы это читается только на Windows, через user32: раскладка из
/// GetKeyboardLayout, caps lock из GetKeyState. Любая ошибка проглатывается,
/// и тогда возвращается null.</summary>
public static class РаскладкаВвода
{
    /// <summary>VK_CAPITAL на Windows.</summary>
    private const int VkCapital = 0x14;

    [DllImport("user32.dll")]
    private static extern IntPtr GetKeyboardLayout(uint потокИд);

    [DllImport("user32.dll")]
    private static extern short GetKeyState(int клавиша);

    /// <summary>Раскладка плюс caps lock. Не Windows или ошибка - null.</summary>
    public static (string Раскладка, bool CapsLock)? ПоСистеме()
    {
        if (OperatingSystem.IsWindows())
        {
            try
            {
                // Thread id 0 asks for the calling thread's layout. Only the low 16 bits, the
                // language identifier, are kept; e.g. a handle of 0x0A0B0C0D becomes 0x0C0D.
                var сырое = (int)(GetKeyboardLayout(0).ToInt64() & 0xFFFF);
                // Bit 0 of GetKeyState is the toggle state, so this reads whether caps lock is on,
                // not whether the key is held.
                var caps = (GetKeyState(VkCapital) & 1) != 0;
                return (Подпись(сырое), caps);
            }
            catch
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>В какой раскладке набранная буква и что она говорит о caps lock:
    ///   - заглавная без shift - caps lock включён, заглавная с shift - выключен;
    ///   - строчная с shift - caps lock включён, строчная без shift - выключен;
    ///   - на маке при нажатом shift о caps lock судить нельзя.
    /// Не буква - не известно ни то, ни другое.</summary>
    public static (string? Раскладка, bool? CapsLock) ПоНабранному(char символ, bool shift, bool мак = false)
    {
        if (!char.IsLetter(символ)) return (default, null);
        // Ё and ё lie outside the А..я range, hence the separate checks. Letters of other scripts
        // get a null layout but can still tell caps lock.
        string? раскладка =
            (символ >= 'А' && символ <= 'я') || символ == 'Ё' || символ == 'ё'
                ? "RU"
                : символ is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z')
                    ? "EN"
                    : null;
        bool? caps = мак & shift
            ? null
            : char.IsUpper(символ) ? !shift
                : char.IsLower(символ) ? shift
                : null;
        return (раскладка, caps);
    }

    /// <summary>Код языка Windows - в двухбуквенную подпись. Неизвестный код
    /// показывается как есть, четырьмя шестнадцатеричными цифрами.</summary>
    public static string Подпись(int кодЯзыка)
    {
        try
        {
            return CultureInfo.GetCultureInfo(кодЯзыка).TwoLetterISOLanguageName.ToUpperInvariant();
        }
        catch (CultureNotFoundException)
        {
            // X4 pads to four digits, e.g. 4660 gives "1234".
            return кодЯзыка.ToString("X4", CultureInfo.InvariantCulture);
        }
    }
}
