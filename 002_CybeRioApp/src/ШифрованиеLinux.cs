using System.Runtime.InteropServices;

namespace CybeRio.App;

/// <summary>
/// Библиотека шифрования (OpenSSL), без которой .NET на Linux не запускается.
/// </summary>
public static class ШифрованиеLinux
{
    /// <summary>
    /// Имена OpenSSL, которые ищет .NET, в его порядке: 3, затем 1.1 и 1.0.x.
    /// </summary>
    public static readonly string[] Известные =
    {
        "libssl.so.3", "libssl.so.1.1", "libssl.so.1.0.2", "libssl.so.1.0.0", "libssl.so.10",
    };

    /// <summary>
    /// Версия .NET, начиная с которой ищется и libssl.so.4.
    /// </summary>
    public static readonly Version ЧетвёртаяС = new(10, 0, 15);

    /// <summary>
    /// Runtimes older than ЧетвёртаяС get Известные unchanged; newer ones try libssl.so.4 before
    /// every known name.
    /// </summary>
    public static string[] Искомые(Version рантайм)
    {
        if (рантайм < ЧетвёртаяС)
            return Известные;

        return ["libssl.so.4", .. Известные];
    }

    public static bool Есть()
    {
        return Есть(Загрузится, Environment.Version, Environment.GetEnvironmentVariable);
    }

    /// <summary>
    /// Loader, runtime version and environment reader are passed in so the check can run without
    /// real libraries or variables.
    /// </summary>
    public static bool Есть(Func<string, bool> загрузится, Version рантайм, Func<string, string?> переменная)
    {
        // Заданное переопределение версии считается достаточным
        if (!string.IsNullOrWhiteSpace(переменная("DOTNET_OPENSSL_VERSION_OVERRIDE")) ||
            !string.IsNullOrWhiteSpace(переменная("CLR_OPENSSL_VERSION_OVERRIDE")))
            return true;

        // Every known name is tried before libssl.so.4, so a machine with both reports true on the
        // first hit.
        foreach (var имя in Известные)
        {
            if (загрузится(имя))
                return true;
        }

        // libssl.so.4 ищут только рантаймы, которые её знают.
        return рантайм >= ЧетвёртаяС && загрузится("libssl.so.4");
    }

    private static bool Загрузится(string имя)
    {
        // The handle is freed right after a successful load; this only probes whether the library
        // can be found.
        if (!NativeLibrary.TryLoad(имя, out var дескриптор))
            return false;

        NativeLibrary.Free(дескриптор);
        return true;
    }

    /// <summary>
    /// Команда дистрибутива, а не вечная ссылка на Microsoft.
    /// </summary>
    public static string Команда()
    {
        try
        {
            // Any failure reading os-release, including a missing file, yields an empty command
            // rather than an exception.
            return Команда(File.ReadAllText("/etc/os-release"));
        }
        catch
        {
            return string.Empty;
        }
    }

    public static string Команда(string? osRelease)
    {
        var ид = string.Empty;
        var похож = string.Empty;
        // ID_LIKE is a space-separated list, so it is padded with spaces below to match whole
        // words only, e.g. " rhel fedora " contains " rhel ".
        foreach (var строка in (osRelease ?? string.Empty).Split('\n'))
        {
            var точно = строка.Trim();
            if (точно.StartsWith("ID=", StringComparison.Ordinal))
            {
                ид = точно[3..].Trim('"', '\'').ToLowerInvariant();
                continue;
            }

            if (точно.StartsWith("ID_LIKE=", StringComparison.Ordinal))
                похож = точно[8..].Trim('"', '\'').ToLowerInvariant();
        }

        // Only the Fedora/RHEL family gets a command; every other distribution gets an empty
        // string.
        var семейство = ид is "fedora" or "rhel" or "centos" or "almalinux" or "rocky" ||
                        $" {похож} ".Contains(" fedora ") || $" {похож} ".Contains(" rhel ");
        if (!семейство)
            return string.Empty;

        return "sudo dnf install openssl3-libs";
    }
}
