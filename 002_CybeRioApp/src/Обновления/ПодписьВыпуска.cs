using System.Security.Cryptography;

namespace CybeRio.App.Обновления;

/// <summary>
/// Подпись выпуска: ключ ECDSA P-256, открытая половина — здесь.
/// Подменённый version.json без подписи программа не примет.
/// </summary>
public static class ПодписьВыпуска
{
    /// <summary>
    /// SubjectPublicKeyInfo, ECC NIST P-256, DER, без обвязки, в base64.
    /// </summary>
    public const string ОткрытыйКлюч =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE9hi/DOn1XrERXOaSVypILpNGZR8uz6+EN2JwfnZxaMl0VVUddyzHRdBw11WcFm209G80sFhUHP20Ns0UCrZYRg==";

    /// <summary>Сайт. Страница обновлений живёт под этой приставкой — см. <see cref="ОписаниеВерсии.Страница"/>.</summary>
    public const string Хост = "updates.example";

    /// <summary>
    /// Страница программы на сайте.
    /// </summary>
    public const string Страница = "https://" + Хост + "/cyberio/";

    /// <summary>
    /// Почта автора.
    /// </summary>
    public const string Почта = "support@updates.example";

    /// <summary>Имя файла описания на сайте.</summary>
    public const string ИмяОписания = "version.json";

    /// <summary>Подпись описания на сайте.</summary>
    public const string ИмяПодписи = ИмяОписания + ".sig";

    /// <summary>Ключ — SPKI P-256 без обвязки: другого не принимаем.</summary>
    public static bool ЭтоP256(ReadOnlySpan<byte> открытыйDer)
    {
        // A valid key is exactly the fixed prefix plus 64 bytes, the X and Y coordinates of 32
        // bytes each for an uncompressed P-256 point.
        return открытыйDer.Length == НачалоP256.Length + 64 &&
               открытыйDer.StartsWith(НачалоP256);
    }

    /// <summary>
    /// Открытая половина ключа в том же виде, что <see cref="ОткрытыйКлюч"/>.
    /// </summary>
    public static string ОткрытыйИз(ECDsa ключ)
    {
        return Convert.ToBase64String(ключ.ExportSubjectPublicKeyInfo());
    }

    /// <summary>Отпечаток ключа глазами: SHA-256 от DER, блоками по четыре hex.</summary>
    public static string Отпечаток(string открытыйКлюч)
    {
        try
        {
            var hex = Convert.ToHexString(SHA256.HashData(Convert.FromBase64String(открытыйКлюч))).ToLowerInvariant();
            // Hex of SHA-256 is 64 characters, giving 16 groups of four, e.g. "ab12 cd34 …".
            return string.Join(' ', Enumerable.Range(0, hex.Length / 4).Select(i => hex.Substring(i * 4, 4)));
        }
        catch (FormatException)
        {
            return "(ключ не читается)";
        }
    }

    /// <summary>P-1363: 64 байта, r и s подряд.</summary>
    public static string Подписать(byte[] данные, ECDsa ключ)
    {
        // Refuses to sign with any key the verifier would reject, so a wrong curve fails here
        // rather than on users' machines.
        if (!ЭтоP256(ключ.ExportSubjectPublicKeyInfo()))
            throw new CryptographicException("Ключ подписи выпуска должен быть ECDSA P-256.");

        return Convert.ToBase64String(
            ключ.SignData(данные, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation));
    }

    /// <returns>
    /// Подлинна ли подпись. Разные подписи разделены пробелами и переносами — достаточно,
    /// чтобы совпала хоть одна.
    /// </returns>
    public static bool Проверить(byte[] данные, string подпись, string открытыйКлюч = ОткрытыйКлюч)
    {
        // Null data, a blank signature or key, or a signature over 4096 characters is rejected
        // before any decoding.
        if (данные == null || string.IsNullOrWhiteSpace(подпись)
            || string.IsNullOrWhiteSpace(открытыйКлюч) || подпись.Length > 4096)
            return false;
        try
        {
            var spki = Convert.FromBase64String(открытыйКлюч);
            if (!ЭтоP256(spki))
                return false;
            using var ключ = ECDsa.Create();
            ключ.ImportSubjectPublicKeyInfo(spki, out _);
            // Splitting on null separators splits on any whitespace, so several signatures may sit
            // in one .sig file, one per line.
            foreach (var s in подпись.Split((string?[]?)null, StringSplitOptions.RemoveEmptyEntries))
            {
                byte[] подписан;
                try
                {
                    подписан = Convert.FromBase64String(s);
                }
                catch (FormatException)
                {
                    // A piece that is not base64 is skipped and the remaining pieces are still
                    // tried.
                    continue;
                }
                // P-1363 signatures for P-256 are always 64 bytes; other lengths are skipped
                // without calling VerifyData.
                if (подписан.Length == 64 && ключ.VerifyData(данные, подписан,
                        HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
                    return true;
            }
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>SHA-256 файла, нижним регистром.</summary>
    public static string СуммаФайла(string путь)
    {
        using var поток = File.OpenRead(путь);
        return Convert.ToHexString(SHA256.HashData(поток)).ToLowerInvariant();
    }

    /// <summary>
    /// Годится ли папка выкладки: описание и его подпись на месте и сходятся, каждый пакет
    /// совпадает с подписанной суммой, суммы по имени — с файлами, ролики — с суммой и размером.
    /// </summary>
    /// <returns>Строки-беды; пустой список — выкладка подлинна.</returns>
    public static IReadOnlyList<string> ПроверитьВыкладку(string папка, string открытыйКлюч = ОткрытыйКлюч)
    {
        var беды = new List<string>();
        void беда(string текст) => беды.Add(текст);
        var описание = Path.Combine(папка, ИмяОписания);
        var подписьОписания = Path.Combine(папка, ИмяПодписи);
        if (!File.Exists(описание))
        {
            беда("нет version.json");
            return беды;
        }

        // The description is not parsed without its signature, because Разобрать would reject it
        // anyway.
        if (!File.Exists(подписьОписания))
        {
            беда("нет version.json.sig — описание не подписано, программы его не примут");
            return беды;
        }

        ОписаниеВерсии o;
        try
        {
            o = ОписаниеВерсии.Разобрать(File.ReadAllBytes(описание), File.ReadAllText(подписьОписания), открытыйКлюч);
        }
        catch (Exception e) when (e is ОбновлениеНеПодлинно or InvalidDataException)
        {
            беда(e.Message);
            return беды;
        }
        // A missing version number is reported but does not stop the package checks.
        if (o.Номер == null)
            беда($"версия «{o.Версия}» не читается как номер");

        foreach (var (метка, адрес) in o.Адреса())
        {
            try
            {
                // ПакетДля also checks the host and that a signed sum exists; its failures become
                // problems for this entry.
                var (_, имя, сумма) = o.ПакетДля(адрес);
                var путь = Path.Combine(папка, имя);
                if (!File.Exists(путь))
                {
                    беда($"{метка}: файла {имя} нет в выкладке");
                    continue;
                }
                // Both sides are lowercase hex, so ordinal comparison is enough here.
                if (СуммаФайла(путь) != сумма)
                    беда($"{метка}: сумма {имя} не совпадает с подписанной");
            }
            catch (ОбновлениеНеПодлинно e)
            {
                беда($"{метка}: {e.Message}");
            }
        }

        foreach (var (имя, значение) in o.Суммы ?? new Dictionary<string, string>())
        {
            // Names from the sums table are checked before Path.Combine, so they cannot leave the
            // folder.
            if (!ОписаниеВерсии.ИмяДопустимо(имя))
            {
                беда($"суммы: недопустимое имя файла «{имя}»");
                continue;
            }

            var путь = Path.Combine(папка, имя);
            if (!File.Exists(путь))
            {
                беда($"суммы: файла {имя} нет в выкладке");
                continue;
            }
            // Sums from the table may carry spaces or upper case, hence Trim and a
            // case-insensitive comparison.
            if (!string.Equals(СуммаФайла(путь), (значение ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
                беда($"суммы: {имя} не совпадает с файлом");
        }
        foreach (var (имя, мета) in o.Ролики ?? new Dictionary<string, РоликВыпуска>())
        {
            if (!ОписаниеВерсии.ИмяРоликаДопустимо(имя))
            {
                беда($"ролики: недопустимое имя файла «{имя}»");
                continue;
            }
            // СуммаРолика returns null for a missing or malformed sum, and also when the
            // description is unverified.
            var ожидалось = o.СуммаРолика(имя);
            if (ожидалось == null)
            {
                беда($"ролики: у {имя} нет суммы SHA-256");
                continue;
            }
            var путь = Path.Combine(папка, ОписаниеВерсии.ПапкаРоликов, имя);
            if (!File.Exists(путь))
            {
                беда($"ролики: файла {имя} нет в выкладке");
                continue;
            }
            if (СуммаФайла(путь) != ожидалось)
            {
                беда($"ролики: {имя} не совпадает с файлом");
                continue;
            }
            // Size is checked only after the hash matches; each video reports at most one problem.
            if (мета.Байт != new FileInfo(путь).Length)
                беда($"ролики: размер {имя} не совпадает с файлом");
        }
        return беды;
    }

    /// <summary>
    /// Начало DER SubjectPublicKeyInfo ключа P-256 — всё до координат точки.
    /// </summary>
    private static readonly byte[] НачалоP256 =
    [
        0x30, 0x59, 0x30, 0x13, 0x06, 0x07, 0x2A, 0x86, 0x48, 0xCE,
        0x3D, 0x02, 0x01, 0x06, 0x08, 0x2A, 0x86, 0x48, 0xCE, 0x3D,
        0x03, 0x01, 0x07, 0x03, 0x42, 0x00, 0x04,
    ];
}
