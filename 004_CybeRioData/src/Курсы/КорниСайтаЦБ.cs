/*
 * Builds HttpClient instances whose TLS check falls back to two embedded root certificates when
 * the platform rejects a server's chain, and turns an HttpRequestException into a Russian message
 * for the user. Сеть installs Признать as the handler's validation callback and passes it the
 * static Корни; on Android it returns a plain client instead. Признать accepts a rejected
 * connection only when the sole failure is a chain error and a fresh chain built against those
 * roots succeeds. Причина walks the inner exceptions to add the deepest message and chooses the
 * wording by error kind.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace CybeRio.Data.Курсы;

/// <summary>
/// Защищённое соединение, в котором признают корневые сертификаты сайта ЦБ.
/// </summary>
public static class КорниСайтаЦБ
{
    /// <summary>
    /// Base64 DER certificate bytes, decoded once when Корни is initialised.
    /// </summary>
    private const string КореньRsa =
        "MIIFpDCCA4ygAwIBAgIQOcqTHO9D88aOk8f0ZIk4fjANBgkqhkiG9w0BAQsFADBsMQswCQYD" +
        "VQQGEwJHUjE3MDUGA1UECgwuSGVsbGVuaWMgQWNhZGVtaWMgYW5kIFJlc2VhcmNoIEluc3Rp" +
        "dHV0aW9ucyBDQTEkMCIGA1UEAwwbSEFSSUNBIFRMUyBSU0EgUm9vdCBDQSAyMDIxMB4XDTIx" +
        "MDIxOTEwNTUzOFoXDTQ1MDIxMzEwNTUzN1owbDELMAkGA1UEBhMCR1IxNzA1BgNVBAoMLkhl" +
        "bGxlbmljIEFjYWRlbWljIGFuZCBSZXNlYXJjaCBJbnN0aXR1dGlvbnMgQ0ExJDAiBgNVBAMM" +
        "G0hBUklDQSBUTFMgUlNBIFJvb3QgQ0EgMjAyMTCCAiIwDQYJKoZIhvcNAQEBBQADggIPADCC" +
        "AgoCggIBAIvC569lmwVnlskNJLnQDmT8zuIkGCyEf3dRywQRNrhe7Wlxp57kJQmXZ8FHws+R" +
        "FjZiPTgE4VGC/6zStGndLuwRo0Xua2s7TL+MjaQenRG56Tj5eg4MmOIjHdFOY9TnuEFE+2uv" +
        "a9of08WRiFukiZLRgeaMOVig1mlDqa2YUlhu2wr7a89o+uOkXjpFc5gH6l8Cct4MpbOfrqkd" +
        "tx2z/IpZ525yZa31MJQjB/OCFks1mJxTuy/K5FrZx40d/JiZ+yykgmvwKh+OC19xXFyuQnsp" +
        "iYHLA6OZyoieC0AJQTPb5lh6/a6ZcMBaD9YThnEvdmn8kN3bLW7R8pv1GmuebxWMevBLKKAi" +
        "OIAkbDakO/IwkfN4E8/BPzWr8R0RI7VDIp4BkrcYAuUR0YLbFQDMYTfBKnya4dC6s1BG7oKs" +
        "nTH4+yPiAwBIcKMJJnkVU2DzOFytOOqBAGMUuTNe3QvboEUHGjMJ+E20pwKmafTCWQWIZYVW" +
        "rkvL4N48fS0ayOn7H6NhStYqE613TBoYm5EPWNgGVMWX+Ko/IIqmhaZ39qb8HOLubpQzKoNQ" +
        "hArlT4b4UEV4AIHrW2jjJo3Me1xR9BQsQL4aYB16cmEdH2MtiKrOokWQCPxrvrNQKlr9qEgY" +
        "RtaQQJKQCoReaDH46+0N0x3GfZkYVVYnZS6NRcUk7M7jAgMBAAGjQjBAMA8GA1UdEwEB/wQF" +
        "MAMBAf8wHQYDVR0OBBYEFApII6ZgpJIKM+qTW8VX6iVNvRLuMA4GA1UdDwEB/wQEAwIBhjAN" +
        "BgkqhkiG9w0BAQsFAAOCAgEAPpBIqm5iFSVmewzVjIuJndftTgfvnNAUX15QvWiWkKQUEapo" +
        "bQk1OUAJ2vQJLDSle1mESSmXdMgHHkdt8s4cUCbjnj1AUz/3f5Z2EMVGpdAgS1D0NTsY9FVq" +
        "QRtHBmg8uwkIYtlfVUKqrFOFrJVWNlar5AWMxajaH6NpvVMPxP/cyuN+8kyIhkdGGvMA9YCR" +
        "otxDQpSbIPDRzbLrLFPCU3hKTwSUQZqPJzLB5UkZv/HywouoCjkxKLR9YjYsTewfM7Z+d21+" +
        "UPCfDtcRj88YxeMn/ibvBZ3PzzfF0HvaO7AWhAw6k9a+F9sPPg4ZeAnHqQJyIkv3N3a6dcSF" +
        "A1pj1bF1BcK5vZStjBWZp5N99sXzqnTPBIWUmAD04vnKJGW/4GKvyMX6ssmeVkjaef2WdhW+" +
        "o45WxLM0/L5H9MG0qPzVMIho7suuyWPEdr6sOBjhXlzPrjoiUevRi7PzKzMHVIf6tLITe7pT" +
        "BGIBnfHAT+7hOtSLIBD6Alfm78ELt5BGnBkpjNxvoEppaZS3JGWg/6w/zgH7IS79aPib8qXP" +
        "MThcFarmlwDB31qlpzmq6YR/PFGoOtmUW4y/Twhx5duoXNTSpv4Ao8YWxw/ogM4cKGR0GQjT" +
        "QuPOAF1/sdwTsOEFy9EgqoZ0njnnkf3/W9b3raYvAwtt41dU63ZTGI0RmLo=";

    /// <summary>
    /// Second embedded certificate in the same format; both end up in Корни in this order.
    /// </summary>
    private const string КореньEcc =
        "MIICVDCCAdugAwIBAgIQZ3SdjXfYO2rbIvT/WeK/zjAKBggqhkjOPQQDAzBsMQswCQYDVQQG" +
        "EwJHUjE3MDUGA1UECgwuSGVsbGVuaWMgQWNhZGVtaWMgYW5kIFJlc2VhcmNoIEluc3RpdHV0" +
        "aW9ucyBDQTEkMCIGA1UEAwwbSEFSSUNBIFRMUyBFQ0MgUm9vdCBDQSAyMDIxMB4XDTIxMDIx" +
        "OTExMDExMFoXDTQ1MDIxMzExMDEwOVowbDELMAkGA1UEBhMCR1IxNzA1BgNVBAoMLkhlbGxl" +
        "bmljIEFjYWRlbWljIGFuZCBSZXNlYXJjaCBJbnN0aXR1dGlvbnMgQ0ExJDAiBgNVBAMMG0hB" +
        "UklDQSBUTFMgRUNDIFJvb3QgQ0EgMjAyMTB2MBAGByqGSM49AgEGBSuBBAAiA2IABDgI/rGg" +
        "ltJ6rK9JOtDA4MM7KKrxcm1lAEeIhPyaJmuqS7psBAqIXhfyVYf8MLA04jRYVxqEU+kw2any" +
        "lnTDUR9YSTHMmE5gEYd103KUkE+bECUqqHgtvpBBWJAVcqeht6NCMEAwDwYDVR0TAQH/BAUw" +
        "AwEB/zAdBgNVHQ4EFgQUyRtTgRL+BNUW0aq8mm+3oJUZbsowDgYDVR0PAQH/BAQDAgGGMAoG" +
        "CCqGSM49BAMDA2cAMGQCMBHervjcToiwqfAircJRQO9gcS3ujwLEXQNwSaSS6sUUiHCm0w2w" +
        "qsosQJz76YJumgIwK0eaB8bRwoF8yguWGEEbo/QwCZ61IygNnxS2PFOiTAZpffpskcYqSUXm" +
        "7LcT4Tps";

    /// <summary>
    /// Какие корни признавать, когда машина отвергла цепочку.
    /// </summary>
    public static IReadOnlyList<X509Certificate2> Корни { get; } =
    [
        X509CertificateLoader.LoadCertificate(Convert.FromBase64String(КореньRsa)),
        X509CertificateLoader.LoadCertificate(Convert.FromBase64String(КореньEcc)),
    ];

    /// <summary>
    /// Защищённое соединение, в котором признают корни; на Android — штатное.
    /// </summary>
    public static HttpClient Сеть(TimeSpan ждать)
    {
        // Here no callback is installed, so only the platform's own validation applies and Корни
        // is never consulted.
        if (System.OperatingSystem.IsAndroid())
            return new HttpClient { Timeout = ждать };
        // Protocols come from СетьПрограммы; the callback ignores the sender argument and always
        // passes the static Корни.
        var обработчик = new SocketsHttpHandler
        {
            SslOptions =
            {
                EnabledSslProtocols = СетьПрограммы.Протоколы(СетьПрограммы.СтараяWindows),
                RemoteCertificateValidationCallback =
                    (_, сертификат, цепочка, ошибки) => Признать(сертификат, цепочка, ошибки, Корни),
            },
        };
        // The handler is handed to the client, which disposes it together with itself by default.
        return new HttpClient(обработчик) { Timeout = ждать };
    }

    /// <summary>
    /// Признать ли защищённое соединение, отвергнутое машиной, — решение самой программы.
    /// </summary>
    public static bool Признать(X509Certificate? сертификат, X509Chain? цепочка, SslPolicyErrors ошибки,
        IReadOnlyList<X509Certificate2> корни)
    {
        // Anything the platform already accepted passes unchanged, and the custom chain is never
        // built.
        if (ошибки == SslPolicyErrors.None)
            return true;
        // Отказ имени или протокола — не про корни: оставляем отказ, как был.
        if (ошибки != SslPolicyErrors.RemoteCertificateChainErrors || сертификат is null)
            return false;
        // A separate chain, disposed when the method returns, so the platform's chain and its
        // policy are left untouched.
        using var машина = new X509Chain();
        // With CustomRootTrust only certificates in CustomTrustStore count as anchors; the system
        // root store plays no part in this build.
        машина.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        // If the list is empty there is no anchor, so Build fails and the connection stays
        // rejected.
        foreach (var корень in корни)
            машина.ChainPolicy.CustomTrustStore.Add(корень);
        // Отзыв не проверяется; прибывшие промежуточные — в запас цепи.
        машина.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        if (цепочка is not null)
        {
            // Both the extra certificates the platform had and every element it did manage to
            // chain are offered as building material, not as anchors.
            машина.ChainPolicy.ExtraStore.AddRange(цепочка.ChainPolicy.ExtraStore);
            foreach (var элемент in цепочка.ChainElements)
                машина.ChainPolicy.ExtraStore.Add(элемент.Certificate);
        }
        // Build needs an X509Certificate2, so a plain X509Certificate is copied from its raw data.
        var лист = сертификат as X509Certificate2 ?? X509CertificateLoader.LoadCertificate(сертификат.GetRawCertData());
        try
        {
            // Only the true or false result of the custom build decides; its ChainStatus is not
            // inspected.
            return машина.Build(лист);
        }
        finally
        {
            // Only a copy made here is disposed; a certificate passed in by the caller stays
            // usable.
            if (!ReferenceEquals(лист, сертификат))
                лист.Dispose();
        }
    }

    /// <summary>
    /// По-русски, «что именно произошло».
    /// </summary>
    public static string Причина(HttpRequestException ошибка)
    {
        // Ends at the innermost exception, whose message becomes the detail in parentheses.
        Exception глубь = ошибка;
        var однажды = false;
        while (глубь.InnerException is { } внутри)
        {
            глубь = внутри;
            // True if an AuthenticationException appears at any depth, not just directly under the
            // outer exception.
            однажды |= внутри is AuthenticationException;
        }
        // Example: an inner exception with message "Connection reset." gives " (Connection
        // reset)"; with no inner exception the detail is empty.
        var суть = ReferenceEquals(глубь, ошибка) ? string.Empty : $" ({глубь.Message.Trim().TrimEnd('.')})";

        // The TLS wording takes precedence over the switch below, whatever HttpRequestError says.
        if (однажды || ошибка.HttpRequestError == HttpRequestError.SecureConnectionError)
            return "защищённое соединение не установилось" + суть +
                   ". Частые причины — на компьютере давно не обновлялись корневые сертификаты Windows " +
                   "или антивирус проверяет защищённые соединения. Курс можно вписать руками в карточке валюты.";
        // Other error kinds reuse the outer message with its trailing dot trimmed, then append the
        // detail and a single dot.
        return ошибка.HttpRequestError switch
        {
            HttpRequestError.NameResolutionError =>
                "сайт не найден — нет интернета или его не пускает сеть" + суть + ".",
            HttpRequestError.ConnectionError =>
                "не удалось соединиться — нет интернета или сайт недоступен" + суть + ".",
            _ => ошибка.Message.Trim().TrimEnd('.') + суть + ".",
        };
    }
}
