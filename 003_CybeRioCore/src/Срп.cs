/*
 * Turns a shared name and code into matching keys on phone and computer, then protects the traffic
 * that follows. Срп builds a salted verifier and each side's public number, and each side derives
 * the same 32-byte secret from them. ЗащитаОбмена folds that secret and a transcript fingerprint
 * into a pair key. КлючиСессии expands the pair key and both sides' random numbers into
 * per-direction cipher and MAC keys plus a confirmation key. ЗащищённыйКанал then sends and
 * receives length-checked records with those keys, and both ends must process records in the same
 * order.
 */
using System.Buffers.Binary;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace CybeRio.Core;

/// <summary>Математика сопряжения телефона и компьютера (2048-битная группа RFC 5054).</summary>
public static class Срп
{
    /// <summary>
    /// The leading "00" keeps the parsed value positive, because HexNumber parsing treats a set top
    /// bit as a sign bit.
    /// </summary>
    public static readonly BigInteger N = BigInteger.Parse(
        "00AC6BDB41324A9A9BF166DE5E1389582FAF72B6651987EE07FC3192943DB560" +
        "50A37329CBB4A099ED8193E0757767A13DD52312AB4B03310DCD7F48A9DA04FD" +
        "50E8083969EDB767B0CF6095179A163AB3661A05FBD5FAAAE82918A9962F0B93" +
        "B855F97993EC975EEAA80D740ADBF4FF747359D041D5C33EA71D281E446B1477" +
        "3BCA97B43A23FB801676BD207A436C6481F1D2B9078717461A5B9D32E688F877" +
        "48544523B524B0D57D5EA77A2775D2ECFA032CFBDBF52FB3786160279004E57AE" +
        "6AF874E7303CE53299CCC041C7BC308D82A5698F3A8D0C38271AE35F8E9DBFBB" +
        "694B5C803D89F7AE435DE236D525F54759B65E372FCD68EF20FA7111F9E4AFF73",
        System.Globalization.NumberStyles.HexNumber,
        System.Globalization.CultureInfo.InvariantCulture);

    public static readonly BigInteger g = 2;
    /// <summary>
    /// Static initializers run in textual order, so N and g must stay above k. k is the SHA-256 of
    /// padded N and padded g, read back as an unsigned big-endian integer.
    /// </summary>
    public static readonly BigInteger k = Хэш(Дополнить(N), Дополнить(g));

    /// <summary>Длина числа ровно по модулю — иначе хэш и сверка разойдутся лишь ведущими нулями.</summary>
    public const int Длина = 256;
    public const int ДлинаСоли = 16;

    /// <summary>
    /// Right-aligns the unsigned big-endian bytes in a zeroed 256-byte array. For example, 0x0102
    /// lands in bytes 254 and 255 with 254 zeros before it. Negative values and values over 256
    /// bytes throw.
    /// </summary>
    public static byte[] Дополнить(BigInteger x)
    {
        if (x.Sign < 0 || x.GetByteCount(isUnsigned: true) > Длина)
        {
            throw new ArgumentOutOfRangeException(nameof(x), "Число длиннее группы.");
        }
        var куда = new byte[Длина];
        x.TryWriteBytes(куда.AsSpan(Длина - x.GetByteCount(isUnsigned: true)), out _,
            isUnsigned: true, isBigEndian: true);
        return куда;
    }

    /// <summary>Телефон сверяет полученное число с этой границей — нуль и всё, у чего общий множитель,
    /// ведут общий секрет в ноль, и он превращается в константу любого из видевших пару.</summary>
    public static bool Допустимо(BigInteger открытое)
        => открытое > 1 && открытое < N - 1;

    /// <summary>
    /// Hashes both public numbers padded to 256 bytes, so the same pair always gives the same u
    /// whatever their leading zeros.
    /// </summary>
    public static BigInteger U(BigInteger A, BigInteger B)
        => Хэш(Дополнить(A), Дополнить(B));

    public static BigInteger ОткрытоеТелефона(BigInteger a)
        => BigInteger.ModPow(g, a, N);

    /// <summary>
    /// B = (k·v + g^b) mod N, so B carries the verifier v without showing it.
    /// </summary>
    public static BigInteger ОткрытоеКомпьютера(BigInteger v, BigInteger b)
        => (k * v + BigInteger.ModPow(g, b, N)) % N;

    public static byte[] КлючКомпьютера(BigInteger A, BigInteger B, BigInteger b, BigInteger v)
    {
        if (!Допустимо(A))
        {
            throw new CryptographicException("Число сопряжения телефона вне группы.");
        }
        // A zero u would drop the verifier from the key below, so the exchange is refused.
        var u = U(A, B);
        if (u.IsZero)
        {
            throw new CryptographicException("Число сопряжения вырождено.");
        }
        // Computes S = (A·v^u)^b mod N. With A = g^a and v = g^x this equals g^(b(a+ux)), the
        // value the phone side reaches, and only SHA-256 of padded S is returned.
        var основание = (A * BigInteger.ModPow(v, u, N)) % N;
        return SHA256.HashData(Дополнить(BigInteger.ModPow(основание, b, N)));
    }

    public static byte[] КлючТелефона(BigInteger B, BigInteger A, BigInteger a, BigInteger x)
    {
        if (!Допустимо(B))
        {
            throw new CryptographicException("Число сопряжения компьютера вне группы.");
        }
        var u = U(A, B);
        if (u.IsZero)
        {
            throw new CryptographicException("Число сопряжения вырождено.");
        }
        // Subtracting k·g^x removes the k·v term from B and leaves g^b. C# % keeps the dividend's
        // sign, so a negative remainder is shifted back into 0..N-1 by adding N.
        var основание = (B - k * BigInteger.ModPow(g, x, N)) % N;
        if (основание.Sign < 0)
        {
            основание += N;
        }
        // The exponent a + u·x is not reduced first; ModPow accepts it at full size and gives
        // (g^b)^(a+ux), the same S as the computer side.
        return SHA256.HashData(Дополнить(BigInteger.ModPow(основание, a + u * x, N)));
    }

    /// <summary>
    /// Feeds the parts one after another with no separators or lengths, and reads the digest as an
    /// unsigned big-endian integer.
    /// </summary>
    private static BigInteger Хэш(params byte[][] части)
    {
        using var h = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        foreach (var часть in части)
        {
            h.AppendData(часть);
        }
        return ИзБайт(h.GetHashAndReset());
    }

    public static BigInteger ИзБайт(ReadOnlySpan<byte> байты)
        => new(байты, isUnsigned: true, isBigEndian: true);

    /// <summary>
    /// SHA-256 of the UTF-8 text "имя:код" is hashed again after the salt. Changing the salt, name
    /// or code changes x and so the verifier.
    /// </summary>
    public static BigInteger X(ReadOnlySpan<byte> соль, string имя, string код)
    {
        var личный = SHA256.HashData(Encoding.UTF8.GetBytes(имя + ":" + код));
        return Хэш(соль.ToArray(), личный);
    }

    public static BigInteger Проверитель(ReadOnlySpan<byte> соль, string имя, string код)
        => BigInteger.ModPow(g, X(соль, имя, код), N);

    /// <summary>
    /// Takes 32 random bytes as an unsigned integer and draws again while the value is 0 or 1.
    /// </summary>
    public static BigInteger СлучайнаяСтепень()
    {
        BigInteger значение;
        do
        {
            значение = ИзБайт(RandomNumberGenerator.GetBytes(32));
        }
        while (значение <= 1);
        return значение;
    }
}

public static class ЗащитаОбмена
{
    private static readonly byte[] Метка = Encoding.UTF8.GetBytes("ДФ-Спутник/2");

    /// <summary>
    /// Every part is preceded by its 4-byte little-endian length after a fixed label. This way
    /// ["ab", "c"] and ["a", "bc"] hash differently, even though their concatenations match.
    /// </summary>
    public static byte[] Отпечаток(params byte[][] части)
    {
        using var h = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        h.AppendData(Метка);
        var длина = new byte[4];
        foreach (var часть in части)
        {
            BinaryPrimitives.WriteInt32LittleEndian(длина, часть.Length);
            h.AppendData(длина);
            h.AppendData(часть);
        }
        return h.GetHashAndReset();
    }

    /// <summary>
    /// HMAC-SHA-256 under ключ over the label plus the purpose text, then the parts joined without
    /// lengths. Different purpose strings give unrelated values under one key.
    /// </summary>
    public static byte[] Подпись(byte[] ключ, string что, params byte[][] части)
    {
        using var h = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, ключ);
        h.AppendData(Encoding.UTF8.GetBytes("ДФ-Спутник/2: " + что));
        foreach (var часть in части)
        {
            h.AppendData(часть);
        }
        return h.GetHashAndReset();
    }

    /// <summary>
    /// HKDF with the SRP key as input key material, the transcript fingerprint as salt and a fixed
    /// info label yields 32 bytes. A different fingerprint on either side gives a different pair
    /// key.
    /// </summary>
    public static byte[] КлючПары(byte[] ключСрп, byte[] отпечаток)
        => HKDF.DeriveKey(HashAlgorithmName.SHA256, ключСрп, 32, отпечаток,
            Encoding.UTF8.GetBytes("ДФ-Спутник/2: ключ пары"));

    /// <summary>Сверка без раннего выхода — любое различие в длине или первом байте иначе видно по времени.</summary>
    public static bool Совпадает(string? hex, byte[] ожидание)
    {
        byte[] принеслиБайты;
        try
        {
            // Null is compared as an empty array, and text that is not hex returns false instead
            // of throwing. FixedTimeEquals returns false when the lengths differ.
            принеслиБайты = Convert.FromHexString(hex ?? "");
        }
        catch (FormatException)
        {
            return false;
        }
        return CryptographicOperations.FixedTimeEquals(принеслиБайты, ожидание);
    }
}

/// <summary>
/// Holds five 32-byte slices of one 160-byte HKDF output: phone cipher, phone MAC, computer cipher,
/// computer MAC and confirmation, in that order.
/// </summary>
public sealed class КлючиСессии
{
    public const int ДлинаЧисла = 32;
    private readonly byte[] _подтверждение;

    private КлючиСессии(byte[] всё)
    {
        ШифрТелефона = всё[..ДлинаЧисла];
        МакТелефона = всё[ДлинаЧисла..64];
        ШифрКомпьютера = всё[64..96];
        МакКомпьютера = всё[96..128];
        _подтверждение = всё[128..160];
    }

    /// <summary>
    /// Only 32-byte inputs are accepted. The salt is the phone number followed by the computer
    /// number, and the info is the label followed by the fingerprint, so swapping the two numbers
    /// changes every key.
    /// </summary>
    public static КлючиСессии Вывести(byte[] ключПары, byte[] числоТелефона, byte[] числоКомпьютера, byte[] отпечаток)
    {
        if (ключПары.Length != ДлинаЧисла || числоТелефона.Length != ДлинаЧисла || числоКомпьютера.Length != ДлинаЧисла)
        {
            throw new ArgumentException("Ключ пары и числа сторон — по 32 байта.");
        }
        var числа = числоТелефона.Concat(числоКомпьютера).ToArray();
        return new КлючиСессии(HKDF.DeriveKey(HashAlgorithmName.SHA256, ключПары, 160, числа,
            Encoding.UTF8.GetBytes("ДФ-Спутник/2: ключи сессии").Concat(отпечаток).ToArray()));
    }

    internal byte[] ШифрТелефона { get; }
    internal byte[] МакТелефона { get; }
    internal byte[] ШифрКомпьютера { get; }
    internal byte[] МакКомпьютера { get; }
    /// <summary>
    /// Each side's proof is an HMAC under the confirmation key, and the side string is part of the
    /// signed text, so the phone's proof never equals the computer's.
    /// </summary>
    public byte[] Доказательство(string сторона)
        => ЗащитаОбмена.Подпись(_подтверждение, "доказательство " + сторона);
}

public sealed class ПодменаКадраException : CryptographicException
{
    public ПодменаКадраException() : base("Кадр обмена повреждён или подменён в дороге — обмен прерван.")
    {
    }
}

/// <summary>
/// Each record on the stream is a type byte, a 4-byte little-endian plaintext length, the
/// ciphertext of that length and a 32-byte tag. A message is one header record followed by body
/// chunks of up to 64 KiB.
/// </summary>
public sealed class ЗащищённыйКанал : IDisposable
{
    public const int Кусок = 64 * 1024;

    /// <summary>Длина кадра обмена открыта дороге — наибольший заголовок и кусок, с которыми канал
    /// соглашается; сверх них кадр даже не выделяется под тело.</summary>
    private const byte ВидЗаголовка = 1;
    private const byte ВидКуска = 2;
    private const int ДлинаШапки = 1 + 4;
    private const int ДлинаМетки = 32;
    private const int НаибольшаяЗапись = 8 + Кусок;

    private readonly Stream _поток;
    private readonly Направление _исх, _вх;
    private readonly Action? _взвести;
    private readonly long _пределТела;
    /// <summary>
    /// Sized for the largest record: 5 header bytes, 8 length bytes plus up to 65536 JSON bytes,
    /// and 32 tag bytes, 65581 in all. Body chunks, at most 65536 bytes, also fit.
    /// </summary>
    private readonly byte[] _запись = new byte[ДлинаШапки + 8 + Кусок + ДлинаМетки];
    private readonly byte[] _шапкаВх = new byte[ДлинаШапки];
    private readonly byte[] _меткаВх = new byte[ДлинаМетки];
    private readonly byte[] _меткаСвоя = new byte[ДлинаМетки];

    public ЗащищённыйКанал(Stream поток, КлючиСессии ключи, bool сторонаТелефона, Action? взвести = null,
        long пределТела = ПротоколОбмена.ПределТела)
    {
        _поток = поток;
        _взвести = взвести;
        _пределТела = пределТела;
        // Each side encrypts with its own direction's keys and decrypts with the other's, so the
        // phone's outgoing direction is the computer's incoming one.
        var телефон = new Направление(ключи.ШифрТелефона, ключи.МакТелефона);
        var компьютер = new Направление(ключи.ШифрКомпьютера, ключи.МакКомпьютера);
        (_исх, _вх) = сторонаТелефона ? (телефон, компьютер) : (компьютер, телефон);
    }

    /// <summary>
    /// The header record carries the body length, and the body follows in 64 KiB pieces. For
    /// example, 150000 bytes go as 65536, 65536 and 18928. JSON over 64 KiB or a body over the
    /// limit is rejected before anything is written.
    /// </summary>
    public async Task Отправить(IReadOnlyDictionary<string, string> заголовок, ReadOnlyMemory<byte> тело,
        CancellationToken отмена)
    {
        var json = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(заголовок);
        if (json.Length > Кусок)
        {
            throw new InvalidDataException("Заголовок кадра больше предела обмена.");
        }
        if (тело.Length > _пределТела)
        {
            throw new InvalidDataException($"Файл больше предела обмена ({_пределТела / 1048576} МБ).");
        }
        var первый = new byte[8 + json.Length];
        BinaryPrimitives.WriteInt64LittleEndian(первый, тело.Length);
        json.CopyTo(первый, 8);
        await Записать(ВидЗаголовка, первый, отмена);
        for (var с = 0; с < тело.Length; с += Кусок)
        {
            await Записать(ВидКуска, тело.Slice(с, Math.Min(Кусок, тело.Length - с)), отмена);
        }
        // The callback is invoked before every read, write and flush of the stream.
        _взвести?.Invoke();
        await _поток.FlushAsync(отмена);
    }

    public async Task<(Dictionary<string, string> заголовок, byte[] тело)> Принять(CancellationToken отмена)
    {
        var длина = await ПрочитатьШапку(ВидЗаголовка, отмена);
        // Ten bytes is the least a header can be: 8 length bytes plus a two-byte JSON object such
        // as {}. The upper bound is checked before any buffer is allocated.
        if (длина < 8 + 2 || длина > НаибольшаяЗапись)
        {
            throw new ПодменаКадраException();
        }
        var открытое = new byte[длина];
        await Вскрыть(открытое, отмена);
        var число = BinaryPrimitives.ReadInt64LittleEndian(открытое);
        if (число < 0 || число > _пределТела)
        {
            throw new InvalidDataException("Кадр обмена больше предела.");
        }
        var заголовок = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(открытое.AsSpan(8))
            ?? throw new InvalidDataException("Пустой заголовок кадра.");
        // Chunk sizes are not sent as a list; the receiver recomputes each expected size from the
        // announced total.
        var тело = число == 0 ? [] : new byte[число];
        var уже = 0;
        while (уже < тело.Length)
        {
            var ждём = Math.Min(Кусок, тело.Length - уже);
            var получили = await ПрочитатьШапку(ВидКуска, отмена);
            // Every chunk must be exactly 64 KiB except the last, which holds the remainder. Any
            // other length ends the exchange.
            if (получили != ждём)
            {
                throw new ПодменаКадраException();
            }
            await Вскрыть(тело.AsMemory(уже, ждём), отмена);
            уже += ждём;
        }
        return (заголовок, тело);
    }

    private async Task Записать(byte вид, ReadOnlyMemory<byte> открытое, CancellationToken отмена)
    {
        var всего = Запечатать(вид, открытое.Span);
        _взвести?.Invoke();
        await _поток.WriteAsync(_запись.AsMemory(0, всего), отмена);
    }

    /// <summary>
    /// Writes into the shared _запись buffer, so a record must be sent before the next one is
    /// sealed.
    /// </summary>
    private int Запечатать(byte вид, ReadOnlySpan<byte> открытое)
    {
        var длина = открытое.Length;
        var amount = _запись.AsSpan();
        amount[0] = вид;
        BinaryPrimitives.WriteInt32LittleEndian(amount.Slice(1, 4), длина);
        var данные = amount.Slice(ДлинаШапки, длина);
        открытое.CopyTo(данные);
        // The data is encrypted first and the MAC is computed over the type, the length and the
        // ciphertext. The counter advances only after both steps, so each record's keystream and
        // tag use the same number.
        _исх.Гамма(данные);
        _исх.Метка(amount[..ДлинаШапки], данные, amount.Slice(ДлинаШапки + длина, ДлинаМетки));
        _исх.Следующий();
        return ДлинаШапки + длина + ДлинаМетки;
    }

    /// <summary>
    /// The header read here stays in _шапкаВх and is covered by the tag check in Раскрыть, so this
    /// must run before Вскрыть for the same record.
    /// </summary>
    private async Task<int> ПрочитатьШапку(byte вид, CancellationToken отмена)
    {
        _взвести?.Invoke();
        await _поток.ReadExactlyAsync(_шапкаВх, отмена);
        if (_шапкаВх[0] != вид)
        {
            throw new ПодменаКадраException();
        }
        return BinaryPrimitives.ReadInt32LittleEndian(_шапкаВх.AsSpan(1));
    }

    private async Task Вскрыть(Memory<byte> куда, CancellationToken отмена)
    {
        _взвести?.Invoke();
        await _поток.ReadExactlyAsync(куда, отмена);
        await _поток.ReadExactlyAsync(_меткаВх, отмена);
        Раскрыть(куда.Span);
    }

    /// <summary>
    /// The tag is checked before any decryption, so altered ciphertext is never decrypted. A failed
    /// check does not advance the counter.
    /// </summary>
    private void Раскрыть(Span<byte> данные)
    {
        _вх.Метка(_шапкаВх, данные, _меткаСвоя);
        if (!CryptographicOperations.FixedTimeEquals(_меткаСвоя, _меткаВх))
        {
            throw new ПодменаКадраException();
        }
        _вх.Гамма(данные);
        _вх.Следующий();
    }

    public void Dispose()
    {
        _исх.Dispose();
        _вх.Dispose();
    }

    private sealed class Направление : IDisposable
    {
        private readonly Aes _aes;
        private readonly IncrementalHash _мак;
        private ulong _записей;

        public Направление(byte[] ключШифра, byte[] ключМака)
        {
            _aes = Aes.Create();
            _aes.Key = ключШифра;
            _мак = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, ключМака);
        }

        /// <summary>
        /// 4097 blocks cover the largest header record, 8 + 65536 bytes rounded up to 65552.
        /// </summary>
        private readonly byte[] _счётчики = new byte[(Кусок / 16 + 1) * 16];
        private readonly byte[] _гамма = new byte[(Кусок / 16 + 1) * 16];
        private readonly byte[] _номер = new byte[8];

        /// <summary>
        /// The counter may not wrap, because a repeated record number would repeat the keystream
        /// and tag input.
        /// </summary>
        public void Следующий()
        {
            if (_записей == ulong.MaxValue)
            {
                throw new InvalidOperationException("Счётчик записей обмена исчерпан.");
            }
            _записей++;
        }

        /// <summary>
        /// Counter mode: block i of record n encrypts the 16 bytes n‖i, both big-endian, with
        /// AES-ECB. The result is XORed into the data, so the same call both encrypts and decrypts.
        /// A 20-byte record uses two blocks, and the last 12 keystream bytes go unused.
        /// </summary>
        public void Гамма(Span<byte> данные)
        {
            var блоков = (данные.Length + 15) / 16;
            var блокиСчётчика = _счётчики.AsSpan(0, блоков * 16);
            for (var блок = 0; блок < блоков; блок++)
            {
                BinaryPrimitives.WriteUInt64BigEndian(блокиСчётчика.Slice(блок * 16, 8), _записей);
                BinaryPrimitives.WriteUInt64BigEndian(блокиСчётчика.Slice(блок * 16 + 8, 8), (ulong)блок);
            }
            var поток = _гамма.AsSpan(0, блоков * 16);
            _aes.EncryptEcb(блокиСчётчика, поток, PaddingMode.None);
            var н = 0;
            // Whole vectors are XORed first, and the byte loop finishes the tail or does all the
            // work without hardware vectors.
            if (System.Numerics.Vector.IsHardwareAccelerated)
            {
                for (; н + System.Numerics.Vector<byte>.Count <= данные.Length;
                     н += System.Numerics.Vector<byte>.Count)
                {
                    var часть = new System.Numerics.Vector<byte>(данные[н..])
                              ^ new System.Numerics.Vector<byte>(поток[н..]);
                    часть.CopyTo(данные[н..]);
                }
            }
            for (; н < данные.Length; н++)
            {
                данные[н] ^= поток[н];
            }
        }

        /// <summary>
        /// The 8-byte big-endian record number goes first in the MAC input, so replaying or
        /// reordering a record changes its expected tag.
        /// </summary>
        public void Метка(ReadOnlySpan<byte> шапка, ReadOnlySpan<byte> шифротекст, Span<byte> метка)
        {
            BinaryPrimitives.WriteUInt64BigEndian(_номер, _записей);
            _мак.AppendData(_номер);
            _мак.AppendData(шапка);
            _мак.AppendData(шифротекст);
            _мак.GetHashAndReset(метка);
        }

        public void Dispose()
        {
            _aes.Dispose();
            _мак.Dispose();
        }
    }
}
