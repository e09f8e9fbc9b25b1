using System.Text.Json.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace CybeRio.App.Обновления;

/// <summary>
/// Описание версии на сайте: что скачивается и суммы для проверки.
/// </summary>
public sealed class ОписаниеВерсии
{
    /// <summary>Папка роликов в выкладке.</summary>
    public const string ПапкаРоликов = "ролики";

    [JsonPropertyName("версия")]
    public string Версия { get; set; } = string.Empty;

    [JsonPropertyName("дата")]
    public string Дата { get; set; } = string.Empty;

    [JsonPropertyName("что_нового")]
    public string ЧтоНового { get; set; } = string.Empty;

    /// <summary>Адрес установщика для Windows.</summary>
    [JsonPropertyName("установщик")]
    public string Установщик { get; set; } = string.Empty;

    /// <summary>SHA-256 установщика, если в <see cref="Суммы"/> его нет.</summary>
    [JsonPropertyName("sha256")]
    public string Sha256 { get; set; } = string.Empty;

    [JsonPropertyName("портативная")]
    public string Портативная { get; set; } = string.Empty;

    [JsonPropertyName("mac_arm64")]
    public string МакArm64 { get; set; } = string.Empty;

    [JsonPropertyName("mac_x64")]
    public string МакX64 { get; set; } = string.Empty;

    [JsonPropertyName("linux")]
    public string Линукс { get; set; } = string.Empty;

    [JsonPropertyName("deb")]
    public string Deb { get; set; } = string.Empty;

    [JsonPropertyName("win_arm64")]
    public string WinArm64 { get; set; } = string.Empty;

    [JsonPropertyName("sputnik_apk")]
    public string СпутникApk { get; set; } = string.Empty;

    [JsonPropertyName("dex_apk")]
    public string DexApk { get; set; } = string.Empty;

    /// <summary>
    /// SHA-256 по имени файла из адреса. <see cref="Sha256"/> — только для обратной совместимости.
    /// </summary>
    [JsonPropertyName("суммы")]
    public Dictionary<string, string> Суммы { get; set; } = new();

    /// <summary>
    /// Подписанные ролики выпуска: имя файла → SHA-256 и размер.
    /// </summary>
    [JsonPropertyName("ролики")]
    public Dictionary<string, РоликВыпуска>? Ролики { get; set; }

    /// <summary>
    /// Подписанная сумма ролика нижним регистром; null — если описание не проверено или суммы нет.
    /// </summary>
    public string? СуммаРолика(string имяФайла)
    {
        // An unverified description never yields a video sum, so unsigned data cannot supply one.
        if (!Подлинно || Ролики == null || !Ролики.TryGetValue(имяФайла, out var мета))
            return null;
        var выпуск = мета?.Sha256?.Trim().ToLowerInvariant();
        return выпуск is null || !ПохожеНаSha256.IsMatch(выпуск) ? null : выпуск;
    }

    /// <summary>Имя ролика без папки: строчные латиница или кириллица, цифры и дефис, на конце <c>.mp4</c>.</summary>
    public static bool ИмяРоликаДопустимо(string имя) =>
        !string.IsNullOrEmpty(имя) && ДопустимоеИмяРолика.IsMatch(имя);

    [JsonIgnore]
    public string Страница => ПодписьВыпуска.Страница;

    /// <summary>
    /// Описание прочитано <see cref="Разобрать"/> после проверки подписи.
    /// </summary>
    [JsonIgnore]
    public bool Подлинно { get; private set; }

    public Version? Номер => Version.TryParse(Версия, out var v) ? v : null;

    /// <summary>
    /// The video name allows Cyrillic letters; both patterns use \A and \z so a trailing newline
    /// does not match.
    /// </summary>
    private static readonly Regex ДопустимоеИмяРолика =
        new(@"\A[a-zа-яё0-9][a-zа-яё0-9-]{0,80}\.mp4\z",
            RegexOptions.CultureInvariant);

    private static readonly Regex ПохожеНаSha256 =
        new(@"\A[0-9a-f]{64}\z", RegexOptions.CultureInvariant);

    /// <summary>
    /// Допустимые символы имени файла для <see cref="ИмяДопустимо"/>.
    /// </summary>
    private static readonly Regex ДопустимоеИмя =
        new(@"\A[A-Za-z0-9][A-Za-z0-9._-]{0,150}\z", RegexOptions.CultureInvariant);

    /// <summary>
    /// Проверяет подпись над этими же байтами и только тогда читает описание.
    /// </summary>
    public static ОписаниеВерсии Разобрать(
        byte[] json,
        string подпись,
        string открытыйКлюч = ПодписьВыпуска.ОткрытыйКлюч)
    {
        if (!ПодписьВыпуска.Проверить(json, подпись, открытыйКлюч))
            throw new ОбновлениеНеПодлинно(ОбновлениеНеПодлинно.ТекстОписания);
        // Подпись уже проверена по ровно этим байтам.
        var читать = json.AsSpan();
        // The signature covers the bytes including any UTF-8 BOM; the BOM is stripped only for the
        // JSON reader.
        if (читать.StartsWith(new byte[] { 0xEF, 0xBB, 0xBF }))
            читать = читать[3..];
        ОписаниеВерсии? o;
        try
        {
            o = System.Text.Json.JsonSerializer.Deserialize<ОписаниеВерсии>(читать);
        }
        catch (System.Text.Json.JsonException e)
        {
            throw new InvalidDataException(
                "Описание версии на сайте не читается: " + e.Message, e);
        }
        // A body of literal null deserializes to null and is reported as empty.
        if (o == null)
            throw new InvalidDataException("Описание версии на сайте пустое.");
        // Подлинно is set only here, after the signature check; ПакетДля and СуммаРолика depend on
        // it.
        o.Подлинно = true;
        return o;
    }

    /// <summary>
    /// Адрес пакета для этой системы; null — если его нет.
    /// </summary>
    public string? АдресДляЭтойМашины()
    {
        string? основной;
        if (OperatingSystem.IsMacOS())
        {
            // Any Mac architecture other than Arm64 gets the x64 package.
            основной = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? МакArm64 : МакX64;
        }
        else if (OperatingSystem.IsLinux())
        {
            основной = Линукс;
        }
        else if (OperatingSystem.IsWindows())
        {
            основной = Установщик;
        }
        else
        {
            return null;
        }
        return string.IsNullOrWhiteSpace(основной) ? null : основной;
    }

    /// <summary>
    /// Адреса пакетов выкладки с их ключами; пустые пропускаются.
    /// </summary>
    public IEnumerable<(string ключ, string адрес)> Адреса()
    {
        foreach (var (ключ, адрес) in new[]
        {
            ("установщик", Установщик),
            ("портативная", Портативная), ("win_arm64", WinArm64), ("mac_arm64", МакArm64),
            ("mac_x64", МакX64), ("linux", Линукс), ("deb", Deb),
            ("sputnik_apk", СпутникApk), ("dex_apk", DexApk),
        })
        {
            if (!string.IsNullOrWhiteSpace(адрес))
                yield return (ключ, адрес);
        }
    }

    /// <summary>
    /// Подписанная сумма для файла из адреса; для установщика годится и <see cref="Sha256"/>.
    /// </summary>
    public string? СуммаДля(string адрес)
    {
        var имя = ИмяФайла(адрес);
        if (имя == null)
            return null;
        // A table entry wins; Sha256 is the fallback only when the file name matches the
        // installer's.
        string? сумма = Суммы is { } и && и.TryGetValue(имя, out var запись) ? запись : null;
        if (string.IsNullOrWhiteSpace(сумма) && имя == ИмяФайла(Установщик))
            сумма = Sha256;
        var выпуск = сумма?.Trim().ToLowerInvariant();
        // Anything other than 64 lowercase hex characters after trimming counts as no sum.
        return выпуск is null || !ПохожеНаSha256.IsMatch(выпуск) ? null : выпуск;
    }

    /// <summary>
    /// Адрес пакета и сумма для него из описания версии: пакет принимается, только если
    /// он со своего сайта и в подписанном описании для его имени есть контрольная сумма.
    /// </summary>
    public (Uri uri, string имя, string sha) ПакетДля(string адрес)
    {
        if (!Подлинно)
            throw new ОбновлениеНеПодлинно(ОбновлениеНеПодлинно.ТекстОписания);
        // Even a signed description cannot send a download to another host.
        if (!АдресСНашегоСайта(адрес, out var источник))
            throw ОбновлениеНеПодлинно.Пакет("адрес пакета ведёт не на сайт программы (принимаются только https://updates.example/)");
        var имя = ИмяФайла(адрес)
            ?? throw ОбновлениеНеПодлинно.Пакет("имя файла в адресе пакета недопустимое");
        var sha = СуммаДля(адрес)
            ?? throw ОбновлениеНеПодлинно.Пакет($"в подписанном описании версии нет контрольной суммы для «{имя}»");
        return (источник, имя, sha);
    }

    /// <summary>
    /// Только имя без пути: латиница, цифры, точка, дефис и подчёркивание, без «..».
    /// </summary>
    public static bool ИмяДопустимо(string? имя) =>
        !string.IsNullOrEmpty(имя)
        && ДопустимоеИмя.IsMatch(имя)
        && !имя.Contains("..", StringComparison.Ordinal)
        && Path.GetFileName(имя) == имя;

    /// <summary>
    /// Имя файла из адреса на своём сайте; null — если адрес чужой или имя недопустимое.
    /// </summary>
    public static string? ИмяФайла(string адрес)
    {
        if (!АдресСНашегоСайта(адрес, out var uri))
            return null;
        var путь = uri.AbsolutePath;
        // The last path segment is unescaped before validation, so encoded slashes or ".." are
        // caught by ИмяДопустимо.
        var имя = Uri.UnescapeDataString(путь[(путь.LastIndexOf('/') + 1)..]);
        return ИмяДопустимо(имя) ? имя : null;
    }

    /// <summary>
    /// Только свой <see cref="ПодписьВыпуска.Хост"/>, https и без порта: в остальное не пойдём
    /// ни с подписанной табличкой в руках.
    /// </summary>
    public static bool АдресСНашегоСайта(string? адрес) =>
        АдресСНашегоСайта(адрес, out _);

    private static bool АдресСНашегоСайта(string? адрес, out Uri? uri)
    {
        uri = null;
        if (string.IsNullOrWhiteSpace(адрес) || !Uri.TryCreate(адрес, UriKind.Absolute, out var разобран))
            return false;
        // Only https on the default port with no user info and a DNS host name is accepted; IP
        // addresses are refused.
        if (разобран.Scheme != Uri.UriSchemeHttps || !разобран.IsDefaultPort ||
            разобран.UserInfo.Length > 0 || разобран.HostNameType != UriHostNameType.Dns)
            return false;
        // IdnHost gives the punycode form, so look-alike Unicode host names do not match.
        if (!string.Equals(разобран.IdnHost, ПодписьВыпуска.Хост, StringComparison.OrdinalIgnoreCase))
            return false;
        uri = разобран;
        return true;
    }
}

/// <summary>
/// Ролик выпуска из <see cref="ОписаниеВерсии.Ролики"/>: размер и сумма.
/// </summary>
public sealed class РоликВыпуска
{
    [JsonPropertyName("байт")]
    public long Байт { get; set; }

    /// <summary>Контрольная сумма, нижним регистром. Подписана — проверяется против файла.</summary>
    [JsonPropertyName("sha256")]
    public string Sha256 { get; set; } = string.Empty;
}
