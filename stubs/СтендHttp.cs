// Стенд (stand-in) для тестов: основа маленьких HTTP-серверов, заменяющих внешние сервисы на этой машине.
// Слушает только 127.0.0.1 на свободном порту; каждый запрос отдаёт наследнику, пока стенд не остановлен.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CybeRio.Стенды;

/// <summary>HTTP-сервер на 127.0.0.1 и свободном порту; ответ на запрос строит наследник.</summary>
public abstract class СтендHttp : IDisposable
{
    private readonly HttpListener _слушатель = new();

    /// <summary>Адрес стенда, например http://127.0.0.1:41234.</summary>
    public string Адрес { get; }

    protected СтендHttp()
    {
        var занять = new TcpListener(IPAddress.Loopback, 0);
        занять.Start();
        int порт = ((IPEndPoint)занять.LocalEndpoint).Port;
        занять.Stop();
        Адрес = $"http://127.0.0.1:{порт}";
        _слушатель.Prefixes.Add(Адрес + "/");
        _слушатель.Start();
        _ = Task.Run(Слушать);
    }

    private async Task Слушать()
    {
        while (_слушатель.IsListening)
        {
            HttpListenerContext запрос;
            try { запрос = await _слушатель.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(async () =>
            {
                string тело = await new StreamReader(запрос.Request.InputStream, Encoding.UTF8).ReadToEndAsync();
                (int код, byte[] ответ, string вид) = await Ответить(запрос.Request, тело);
                запрос.Response.StatusCode = код;
                запрос.Response.ContentType = вид;
                await запрос.Response.OutputStream.WriteAsync(ответ);
                запрос.Response.Close();
            });
        }
    }

    /// <summary>Ответ на запрос: код, тело и его вид.</summary>
    protected abstract Task<(int Код, byte[] Тело, string Вид)> Ответить(HttpListenerRequest запрос, string тело);

    public void Dispose() => _слушатель.Close();
}
