using System.Security.Cryptography;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Спутник;

/// <summary>
/// Печать файла очереди «Входящих». Ключ хранится в настройках базы. Файл шифруется AES в
/// режиме счётчика от случайного начального значения из шапки. Затем весь файл вместе с
/// шапкой подписывается меткой HMAC-SHA256. Открыть файл может только владелец ключа, и
/// только если файл не изменён.
/// </summary>
public static class ПечатьОчереди
{
    public const string КлючНастройки = "спутник.ключОчереди";

    // Шапка: «HFQ1», байт вида, счётчик шифра.
    private static readonly byte[] Знак = "HFQ1"u8.ToArray();
    private const int ДлинаСчётчика = 16;
    /// <summary>Длина метки HMAC-SHA256 и выводимых ключей.</summary>
    private const int ДлинаМетки = 32;
    /// <summary>Длина шапки: знак, вид и счётчик.</summary>
    public const int Шапка = 21;

    /// <summary>Ключ очереди из настроек базы (64 шестнадцатеричных знака); при «создать» недостающий ключ создаётся.</summary>
    public static byte[] Ключ(КонтекстБазы база, bool создать)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == КлючНастройки);
        var значение = запись?.Значение;
        // 64 hex characters decode to the 32-byte key.
        if (значение is { Length: 64 })
            try { return Convert.FromHexString(значение); }
            catch (FormatException) { }
        if (!создать) return null;

        // This also replaces a stored value that is malformed, so files sealed under the old value
        // will no longer open.
        var ключ = RandomNumberGenerator.GetBytes(ДлинаМетки);
        if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = КлючНастройки, Значение = Convert.ToHexString(ключ) });
        else
            запись.Значение = Convert.ToHexString(ключ);
        база.SaveChanges();
        return ключ;
    }

    /// <summary>Печатает файл очереди: шапка, шифр от случайного счётчика, метка за ними и от всего сразу.</summary>
    public static byte[] Запечатать(byte[] ключ, ВидВходящего вид, ReadOnlySpan<byte> тело)
    {
        var (шифр, метка) = Ключи(ключ);
        var файл = new byte[Шапка + тело.Length + ДлинаМетки];
        Знак.CopyTo(файл, 0);
        файл[4] = (byte)вид;
        RandomNumberGenerator.Fill(файл.AsSpan(5, ДлинаСчётчика));
        тело.CopyTo(файл.AsSpan(Шапка));
        Счётчик(шифр, файл.AsSpan(5, ДлинаСчётчика), файл.AsSpan(Шапка, тело.Length));
        // The tag covers the header too, so changing the kind byte or the counter also makes the
        // file fail to open.
        HMACSHA256.HashData(метка, файл.AsSpan(0, Шапка + тело.Length)).CopyTo(файл, Шапка + тело.Length);
        return файл;
    }

    /// <summary>Открывает файл очереди; для чужого или повреждённого файла бросает ФайлНеРаспечатанException.</summary>
    public static (ВидВходящего, byte[]) Распечатать(byte[] ключ, ReadOnlySpan<byte> данные)
    {
        if (!ЭтоПечать(данные))
            throw new ФайлНеРаспечатанException("Файл очереди повреждён: это не запечатанный файл «Входящих».");
        var (шифр, метка) = Ключи(ключ);
        // This is never negative, because ЭтоПечать requires at least 53 bytes. An empty body
        // gives a 53-byte file.
        var длина = данные.Length - Шапка - ДлинаМетки;
        var подпись = данные.Slice(Шапка + длина);
        // The tag is checked before anything is decrypted, so a foreign or altered file is
        // rejected without its body being touched. The comparison takes the same time whatever the
        // contents.
        if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(метка, данные[..(Шапка + длина)]), подпись))
            throw new ФайлНеРаспечатанException(
                "Файл «Входящих» не открылся: он запечатан другим ключом (база восстановлена из более старой копии) или повреждён.");

        var тело = данные.Slice(Шапка, длина).ToArray();
        Счётчик(шифр, данные.Slice(5, ДлинаСчётчика), тело);
        return ((ВидВходящего)данные[4], тело);
    }

    /// <summary>Вид запечатанного файла по его шапке, не открывая; null — файл не запечатан или не читается.</summary>
    public static ВидВходящего? ВидИзШапки(string путь)
    {
        try
        {
            using var поток = File.OpenRead(путь);
            var шапка = new byte[5];
            return поток.Read(шапка, 0, 5) == 5 && шапка.AsSpan(0, 4).SequenceEqual(Знак) ? (ВидВходящего)шапка[4] : null;
        }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
    }

    /// <summary>Проверяет длину файла и знак в шапке.</summary>
    public static bool ЭтоПечать(ReadOnlySpan<byte> данные) =>
        данные.Length >= Шапка + ДлинаМетки && данные[..4].SequenceEqual(Знак);

    /// <summary>
    /// The two labels give separate cipher and tag keys from one master key. Changing either label
    /// makes every existing file unopenable.
    /// </summary>
    private static (byte[] Шифр, byte[] Метка) Ключи(byte[] главный) =>
        (HKDF.DeriveKey(HashAlgorithmName.SHA256, главный, ДлинаМетки, null, "CybeRio: очередь, шифр"u8.ToArray()),
         HKDF.DeriveKey(HashAlgorithmName.SHA256, главный, ДлинаМетки, null, "CybeRio: очередь, метка"u8.ToArray()));

    /// <summary>AES в режиме счётчика; счётчик растёт с последнего байта.</summary>
    private static void Счётчик(byte[] ключ, ReadOnlySpan<byte> начало, Span<byte> данные)
    {
        if (данные.Length == 0) return;
        using var aes = Aes.Create();
        aes.Key = ключ;
        // For example, 20 bytes need 2 blocks, giving 32 keystream bytes, of which the last 12 are
        // unused.
        var блоков = (данные.Length + ДлинаСчётчика - 1) / ДлинаСчётчика;
        var потока = new byte[блоков * ДлинаСчётчика];
        var счёт = начало.ToArray();
        for (var блок = 0; блок < блоков; блок++)
        {
            счёт.CopyTo(потока, блок * ДлинаСчётчика);
            // Adds one to the counter as a big-endian number. A byte that wraps to zero carries
            // into the byte before it, and all sixteen bytes wrap to zero together.
            for (var знак = ДлинаСчётчика - 1; знак >= 0 && ++счёт[знак] == 0; знак--) { }
        }

        // ECB over the counter blocks produces the keystream, and XOR applies it. This makes the
        // same call both encrypt and decrypt.
        var свой = aes.EncryptEcb(потока, PaddingMode.None);
        for (var индекс = 0; индекс < данные.Length; индекс++)
            данные[индекс] ^= свой[индекс];
    }
}
