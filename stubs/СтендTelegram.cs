// Стенд (stand-in) для тестов: Telegram Bot API на этой машине. Разбирает вызовы /bot<ключ>/<метод>
// (getMe, deleteWebhook, getUpdates, sendMessage, getFile) и /file/bot<ключ>/<путь>; держит очередь
// сообщений, что ему «написали», подтверждает их смещением, как настоящий, и запоминает ответы бота.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace CybeRio.Стенды;

/// <summary>Бот Telegram с одним ключом: принимает «написанные» сообщения и запоминает ответы.</summary>
public sealed class СтендTelegram(string ключ, string имяБота = "Бот стенда", string логин = "stand_bot") : СтендHttp
{
    private readonly List<JsonObject> _обновления = new();
    private readonly SemaphoreSlim _пришло = new(0);
    private long _номер;

    /// <summary>Что бот отправил: чат и текст.</summary>
    public List<(string Кому, string Текст)> Отправлено { get; } = new();

    /// <summary>Файлы, которые можно «скачать» у стенда, по идентификатору.</summary>
    public Dictionary<string, byte[]> Файлы { get; } = new();

    /// <summary>Человек пишет боту в личный диалог.</summary>
    public void Написать(long чат, string имя, string текст)
    {
        lock (_обновления)
            _обновления.Add(new JsonObject
            {
                ["update_id"] = ++_номер,
                ["message"] = new JsonObject
                {
                    ["message_id"] = _номер,
                    ["from"] = new JsonObject { ["id"] = чат, ["is_bot"] = false, ["first_name"] = имя },
                    ["chat"] = new JsonObject { ["id"] = чат, ["type"] = "private" },
                    ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ["text"] = текст,
                },
            });
        _пришло.Release();
    }

    protected override async Task<(int, byte[], string)> Ответить(HttpListenerRequest запрос, string тело)
    {
        string[] части = Uri.UnescapeDataString(запрос.Url!.AbsolutePath).Trim('/').Split('/');
        bool файл = части[0] == "file";
        string бот = части[файл ? 1 : 0];
        if (бот != "bot" + ключ)
            return Json(401, new JsonObject { ["ok"] = false, ["error_code"] = 401, ["description"] = "Unauthorized" });
        if (файл)
            return Файлы.TryGetValue(string.Join('/', части[2..]), out byte[]? байты)
                ? (200, байты, "application/octet-stream") : (404, [], "text/plain");
        JsonObject п = JsonNode.Parse(тело.Length > 0 ? тело : "{}")!.AsObject();
        JsonNode? итог;
        switch (части[1])
        {
            case "getMe":
                итог = new JsonObject { ["id"] = 1, ["is_bot"] = true, ["first_name"] = имяБота, ["username"] = логин };
                break;
            case "deleteWebhook":
                итог = true;
                break;
            case "getUpdates":
                long сдвиг = п["offset"]?.GetValue<long>() ?? 0;
                int ждать = п["timeout"]?.GetValue<int>() ?? 0;
                lock (_обновления) _обновления.RemoveAll(о => о["update_id"]!.GetValue<long>() < сдвиг);
                // Waits at most five seconds for a new message, however long the requested
                // timeout; Telegram's getUpdates holds the request for the full timeout.
                if (_обновления.Count == 0 && ждать > 0) await _пришло.WaitAsync(TimeSpan.FromSeconds(Math.Min(ждать, 5)));
                lock (_обновления) итог = new JsonArray(_обновления.Select(о => (JsonNode)о.DeepClone()).ToArray());
                break;
            case "sendMessage":
                lock (Отправлено) Отправлено.Add((п["chat_id"]!.ToString(), п["text"]?.GetValue<string>() ?? ""));
                // Returns only message_id and text, whereas Telegram returns the whole sent
                // Message object with its chat, date and sender.
                итог = new JsonObject { ["message_id"] = Interlocked.Increment(ref _номер), ["text"] = п["text"]?.DeepClone() };
                break;
            case "getFile":
                string ид = п["file_id"]?.GetValue<string>() ?? "";
                if (!Файлы.ContainsKey(ид))
                    return Json(400, new JsonObject { ["ok"] = false, ["error_code"] = 400, ["description"] = "Bad Request: invalid file_id" });
                итог = new JsonObject { ["file_id"] = ид, ["file_path"] = ид };
                break;
            default:
                return Json(404, new JsonObject { ["ok"] = false, ["error_code"] = 404, ["description"] = "Not Found" });
        }
        return Json(200, new JsonObject { ["ok"] = true, ["result"] = итог });
    }

    private static (int, byte[], string) Json(int код, JsonObject тело) => (код, Encoding.UTF8.GetBytes(тело.ToJsonString()), "application/json");
}
