// Замена сервера обновлений программы (https://updates.example/cyberio/): настоящего здесь не достать.
// Отдаёт на 127.0.0.1 описание версии (version.json), его подпись (version.json.sig) и пакет — tar.gz папки. Каждый запрос пишет строкой в консоль.
// Подписывает своим одноразовым ключом ECDSA P-256: закрытого ключа программы у замены нет, такую подпись программа не примет.
// Программу направляет сюда переменная окружения CYBERIO_UPDATES_URL (см. НастройкиОбновлений.ПеременнаяВыкладки).
using System.Formats.Tar;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CybeRio.Заглушки;

/// <summary>Сервер обновлений на этой машине: описание версии, подпись и пакет.</summary>
public sealed class СерверОбновлений : IDisposable
{
    private readonly HttpListener _слушатель = new();
    private readonly Dictionary<string, byte[]> _файлы = new();

    /// <summary>Папка выкладки — значение для CYBERIO_UPDATES_URL.</summary>
    public string Адрес { get; }

    /// <summary>Открытая половина одноразового ключа, SPKI в base64.</summary>
    public string ОткрытыйКлюч { get; }

    /// <param name="версия">Версия в описании.</param>
    /// <param name="папкаПакета">Что упаковать в пакет; по умолчанию — папка самой замены.</param>
    /// <param name="порт">0 — любой свободный.</param>
    public СерверОбновлений(string версия, string? папкаПакета = null, int порт = 0)
    {
        if (порт == 0)
        {
            var проба = new TcpListener(IPAddress.Loopback, 0);
            проба.Start();
            порт = ((IPEndPoint)проба.LocalEndpoint).Port;
            проба.Stop();
        }
        Адрес = $"http://127.0.0.1:{порт}/cyberio/";
        var имяПакета = $"CybeRio-{версия}-linux-x64.tar.gz";
        var пакет = new MemoryStream();
        using (var gzip = new GZipStream(пакет, CompressionLevel.Fastest, leaveOpen: true))
            TarFile.CreateFromDirectory(папкаПакета ?? AppContext.BaseDirectory, gzip, includeBaseDirectory: false);
        _файлы[имяПакета] = пакет.ToArray();
        var описание = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
        {
            ["версия"] = версия,
            ["дата"] = DateTime.Today.ToString("yyyy-MM-dd"),
            ["что_нового"] = "Сборка с сервера-замены на этой машине.",
            ["linux"] = Адрес + имяПакета,
            ["суммы"] = new Dictionary<string, string> { [имяПакета] = Convert.ToHexString(SHA256.HashData(_файлы[имяПакета])).ToLowerInvariant() },
        }, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        using var ключ = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        ОткрытыйКлюч = Convert.ToBase64String(ключ.ExportSubjectPublicKeyInfo());
        _файлы["version.json"] = описание;
        _файлы["version.json.sig"] = System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(
            ключ.SignData(описание, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation)));
        _слушатель.Prefixes.Add(Адрес);
        _слушатель.Start();
        _ = Task.Run(Отвечать);
    }

    private async Task Отвечать()
    {
        while (_слушатель.IsListening)
        {
            HttpListenerContext запрос;
            try { запрос = await _слушатель.GetContextAsync(); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
            var имя = Uri.UnescapeDataString(запрос.Request.Url!.AbsolutePath)["/cyberio/".Length..];
            using var ответ = запрос.Response;
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {запрос.Request.HttpMethod} {имя}");
            if (!_файлы.TryGetValue(имя, out var тело))
            {
                ответ.StatusCode = 404;
                continue;
            }
            ответ.ContentLength64 = тело.Length;
            await ответ.OutputStream.WriteAsync(тело);
        }
    }

    public void Dispose() => _слушатель.Close();
}
