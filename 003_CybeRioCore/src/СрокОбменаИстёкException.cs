/*
 * Defines the shared parts of the computer–phone exchange: protocol constants, six-digit pairing
 * codes, packing and checking of the pair key, the exceptions both sides raise, the plain frame
 * format, and the receiver's result and settings types. A pair key is stored as the version prefix
 * followed by base64 of exactly 32 bytes. УпаковатьКлюч builds that string, and РаспаковатьКлюч
 * accepts only strings that decode back to exactly 32 bytes, so КлючДействителен is a round-trip
 * check. Кадр writes and reads a 12-byte header followed by a JSON dictionary of strings.
 * НастройкиПриёмника passes the receiver everything it needs as caller-supplied delegates and
 * values.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text.Json;

namespace CybeRio.Core;

// Протокол обмена компьютера и телефона.
//
// Ключ пары хранится строкой с префиксом версии «2:» и base64 от 32 байт.
// Новая привязка подтверждается шестизначным одноразовым кодом с экрана
// компьютера.

// --- Сначала протокол -------------------------------------------------------

public sealed class СрокОбменаИстёкException : TimeoutException
{
    /// <summary>
    /// The exceeded timeout goes into the message and is also kept in Срок, so a caller can read it
    /// without parsing text.
    /// </summary>
    public СрокОбменаИстёкException(TimeSpan срок) : base($"Обмен не закончен за {срок}.") => Срок = срок;

    public TimeSpan Срок { get; }
}

public static class ПротоколОбмена
{
    public const int Порт = 51873;
    public const string Оклик = "ДФ-СПУТНИК?";
    public const string Версия = "1";
    public const int ВерсияПротокола = 2;
    public const string ПерваяЗащищённаяВерсия = "2.1.13";
    internal const int ПределЗаголовка = 65536;
    /// <summary>
    /// Кадр.Прочитать rejects any header length above this 16 KiB limit before it allocates the
    /// JSON buffer.
    /// </summary>
    internal const int ПределОткрытогоКадра = 16 * 1024;
    public const long ПределТела = 64L * 1024 * 1024;
    public const int ПопытокКода = 3;
    private const string ПрефиксКлюча = "2:";
    private const int ДлинаКлюча = 32;

    public const string ТекстСопрячьЗаново =
        "Обмен с компьютером теперь шифруется: после обновления телефон нужно " +
        "один раз сопрячь заново. Введите код с экрана компьютера.";

    /// <summary>
    /// GetInt32's upper bound is exclusive, so values run from 0 to 999999. The D6 format pads with
    /// zeros, so 42 becomes "000042" and every code has six digits.
    /// </summary>
    public static string НовыйКод() =>
        RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");

    // Ключ пары несёт префикс версии, чтобы ключ старого формата не прошёл
    // как действительный.
    public static string УпаковатьКлюч(ReadOnlySpan<byte> ключ)
    {
        // Only a 32-byte key is accepted, which is the length РаспаковатьКлюч later requires, so
        // any packed key unpacks again.
        if (ключ.Length != ДлинаКлюча)
            throw new ArgumentException("Ключ пары — 32 байта.", nameof(ключ));
        return ПрефиксКлюча + Convert.ToBase64String(ключ);
    }

    public static bool КлючДействителен(string? ключ) => РаспаковатьКлюч(ключ) is not null;

    internal static byte[]? РаспаковатьКлюч(string? ключ)
    {
        // The prefix check is ordinal and does not depend on culture. A null or unprefixed string
        // returns null instead of throwing.
        if (ключ is null || !ключ.StartsWith(ПрефиксКлюча, StringComparison.Ordinal))
            return null;
        // The buffer is exactly 32 bytes, so TryFromBase64String fails on longer data, and the
        // записано check rejects shorter data; for example, base64 of 16 bytes gives записано = 16
        // and the result is null.
        var тело = new byte[ДлинаКлюча];
        return Convert.TryFromBase64String(
                ключ[ПрефиксКлюча.Length..],
                тело,
                out var записано) &&
            записано == ДлинаКлюча
                ? тело
                : null;
    }

    /// <summary>
    /// The wording is chosen by the device name: names starting with "ДФ-проба" get the first text
    /// and all others get the second, and both cite ПерваяЗащищённаяВерсия.
    /// </summary>
    public static string ТекстОбновитеСпутник(string устройство) =>
        устройство.StartsWith("ДФ-проба", StringComparison.Ordinal)
            ? "Программа на компьютере обновилась: обмен с телефоном теперь " +
              "шифруется. Обновите «Домашние финансы» на телефоне до версии " +
              $"{ПерваяЗащищённаяВерсия} или новее, затем один раз сопрягите телефон заново " +
              "кодом с экрана компьютера."
            : "Программа на компьютере обновилась: обмен с телефоном теперь " +
              "шифруется. Обновите Спутник до версии " +
              $"{ПерваяЗащищённаяВерсия} или новее, затем один раз сопрягите телефон заново " +
              "кодом с экрана компьютера.";
}

/// <summary>
/// When Протокол is not given it defaults to 1.
/// </summary>
public sealed record УстройствоОбмена(
    string Имя,
    string База,
    string Версия,
    string Адрес,
    int Порт,
    int Протокол = 1);

public sealed class НужноСопряжениеException : Exception
{
    /// <summary>
    /// Почему becomes both the exception message and a property, next to the device it concerns.
    /// </summary>
    public НужноСопряжениеException(string устройство, string почему) : base(почему) => (Устройство, Почему) = (устройство, почему);

    public string Устройство { get; }
    public string Почему { get; }
}

// Отдельный тип нужен, чтобы ловить именно этот отказ, а не любые отказы
// с тем же сообщением.
public sealed class КодНеПодошёлException : InvalidOperationException
{
    public КодНеПодошёлException(string почему) : base(почему) { }
}

public sealed class НужноОбновитьКомпьютерException : InvalidOperationException
{
    public НужноОбновитьКомпьютерException()
        : base(
            "На компьютере старая версия «Домашних финансов»: её обмен с " +
            "телефоном не шифруется. Обновите программу на компьютере до версии " +
            $"{ПротоколОбмена.ПерваяЗащищённаяВерсия} или новее и повторите — " +
            "затем один раз сопрягите телефон заново кодом с экрана компьютера.")
    { }
}

// Кадр — 12-байтная шапка (длина JSON-заголовка, четыре байта со знаком,
// младший байт впереди; следующие восемь байт — ноль) и сам JSON-заголовок.
internal static class Кадр
{
    public static async Task<byte[]> Записать(
        Stream поток, Dictionary<string, string> заголовок, CancellationToken отмена)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(заголовок);
        var кадр = new byte[12 + json.Length];
        // Only the first four bytes hold the JSON length. The next eight stay zero because a new
        // array is zero-filled, and Прочитать checks that this 64-bit field is zero.
        BinaryPrimitives.WriteInt32LittleEndian(кадр, json.Length);
        json.CopyTo(кадр.AsSpan(12));
        await поток.WriteAsync(кадр, отмена);
        await поток.FlushAsync(отмена);
        // The method returns the exact serialized bytes, the same form Прочитать returns for a
        // received frame.
        return json;
    }

    public static async Task<(Dictionary<string, string> Заголовок, byte[] Тело)> Прочитать(
        Stream поток, CancellationToken отмена)
    {
        var шапка = new byte[12];
        // ReadExactlyAsync throws if the stream ends before all 12 bytes arrive.
        await поток.ReadExactlyAsync(шапка, отмена);
        var длинаЗаголовка = BinaryPrimitives.ReadInt32LittleEndian(шапка);
        var длинаТела = BinaryPrimitives.ReadInt64LittleEndian(шапка.AsSpan(4));
        // Zero, negative or oversized header lengths and any nonzero trailing field are rejected
        // before more is read; for example, a length of 20000 exceeds 16384 and throws.
        if (длинаЗаголовка <= 0 || длинаЗаголовка > ПротоколОбмена.ПределОткрытогоКадра ||
            длинаТела != 0)
            throw new InvalidDataException("Кадр обмена не похож на наш.");
        var json = new byte[длинаЗаголовка];
        await поток.ReadExactlyAsync(json, отмена);
        // JSON null deserializes to null and is turned into InvalidDataException. The raw JSON
        // bytes are returned alongside the dictionary.
        return (JsonSerializer.Deserialize<Dictionary<string, string>>(json)
                ?? throw new InvalidDataException("Пустой заголовок кадра."),
            json);
    }
}

// --- Приёмник ---------------------------------------------------------------

public sealed record ПривезённыйФайл(string Имя, byte[] Тело);

public sealed record ИтогОбмена(
    int Принято,
    string Справочник,
    string НовыйКлюч,
    string ИмяКомпьютера,
    string? Сводка = null,
    byte[]? Пакет = null);

// Всё, что приёмник должен знать о своём устройстве и своих базах.
public sealed class НастройкиПриёмника
{
    public required string ИмяКомпьютера { get; init; }
    public required string ИмяБазы { get; init; }
    // Ключ известного устройства; пусто у привязки нового телефона, которого
    // реестр ещё не помнит.
    public required Func<string, string?> КлючУстройства { get; init; }
    // Код новой привязки — только на этом компьютере, не в сети.
    public required Action<string, string> ПоказатьКод { get; init; }
    public required Action<string, string> ЗапомнитьКлюч { get; init; }
    public Action<string, string>? Пояснить { get; init; }
    public required Func<IReadOnlyList<ПривезённыйФайл>, Task> Принять { get; init; }
    public required Func<string> Справочник { get; init; }
    public Func<string>? Сводка { get; init; }
    public Func<byte[]>? ПакетБазы { get; init; }
    public Action<string>? Журнал { get; init; }
    /// <summary>
    /// These timeouts and limits are defaults that an object initializer can override.
    /// </summary>
    public TimeSpan СрокРукопожатия { get; init; } = TimeSpan.FromSeconds(30);
    public TimeSpan СрокМолчания { get; init; } = TimeSpan.FromSeconds(60);
    public TimeSpan ЗадержкаНеудачи { get; init; } = TimeSpan.FromSeconds(1.5);
    public TimeSpan ПаузаПослеПеребора { get; init; } = TimeSpan.FromMinutes(5);
    public int ПределСессий { get; init; } = 4;
    /// <summary>
    /// The port defaults to the shared protocol port.
    /// </summary>
    public int Порт { get; init; } = ПротоколОбмена.Порт;
}
