using System;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Security.Authentication;

namespace CybeRio.Data;

/// <summary>
/// Сетевые настройки программы, зависящие от версии Windows: на старой
/// Windows TLS 1.2 задаётся явно через сокетный обработчик.
/// </summary>
public static class СетьПрограммы
{
    /// <summary>Это Windows старше версии 6.2.</summary>
    [SupportedOSPlatformGuard("windows")]
    public static bool СтараяWindows =>

        OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(6, 2);

    /// <summary>
    /// На старой Windows разрешается только 1.2; в остальных случаях
    /// список пустой — это «выбери сам, как принято».
    /// </summary>
    public static SslProtocols Протоколы(bool стараяWindows) =>

        стараяWindows ? SslProtocols.Tls12 : SslProtocols.None;

    /// <summary>
    /// Клиент для ходов в сеть. На старой Windows — с сокетным обработчиком
    /// и явно заданными протоколами.
    /// </summary>
    public static HttpClient Клиент(TimeSpan ждать)
    {

        // On Windows 6.2 and later the client keeps the default handler and lets the system pick
        // the TLS version. Only older Windows gets an explicit handler.
        if (!СтараяWindows)
            return new HttpClient { Timeout = ждать };

        // Протоколы(true) returns Tls12 alone, so this client negotiates no other TLS version.
        HttpClient к = new(new SocketsHttpHandler
        {
            SslOptions = { EnabledSslProtocols = Протоколы(true) },
        });

        к.Timeout = ждать;
        return к;
    }
}
