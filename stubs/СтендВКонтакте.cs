// Стенд (stand-in) для тестов: API сообщества ВКонтакте на этой машине. Разбирает вызовы /method/<метод>
// (форма с access_token), держит события Long Poll (/lp?act=a_check&key&ts&wait) и непрочитанные диалоги,
// отмечает прочитанное и запоминает, что бот отправил.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace CybeRio.Стенды;

/// <summary>Сообщество с одним ключом: люди пишут, бот забирает события Long Poll и отвечает.</summary>
public sealed class СтендВКонтакте(string ключ, long группа = 7, string имяГруппы = "Сообщество стенда") : СтендHttp
{
    private readonly List<JsonObject> _события = new();
    private readonly Dictionary<long, string> _люди = new();
    private long _номер;

    /// <summary>Что бот отправил: кому и текст.</summary>
    public List<(string Кому, string Текст)> Отправлено { get; } = new();

    /// <summary>Отмеченные прочитанными сообщения: диалог и номер.</summary>
    public List<(string Кому, string Номер)> Прочитано { get; } = new();

    /// <summary>Человек пишет сообществу.</summary>
    public void Написать(long кто, string имя, string текст)
    {
        lock (_события)
        {
            _люди[кто] = имя;
            _события.Add(new JsonObject
            {
                ["type"] = "message_new",
                ["event_id"] = (++_номер).ToString(),
                ["object"] = new JsonObject { ["message"] = new JsonObject
                {
                    ["id"] = _номер, ["from_id"] = кто, ["peer_id"] = кто, ["out"] = 0, ["text"] = текст,
                    ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                } },
            });
        }
    }

    protected override Task<(int, byte[], string)> Ответить(HttpListenerRequest запрос, string тело)
    {
        string путь = запрос.Url!.AbsolutePath;
        if (путь == "/lp")
        {
            var п = запрос.QueryString;
            if (п["key"] != "ключ-опроса") return Json(new JsonObject { ["failed"] = 2 });
            // Answers at once whatever the wait parameter says, whereas VK's Long Poll server
            // holds the request up to wait seconds when no event is new.
            long с = long.Parse(п["ts"] ?? "0");
            lock (_события)
                return Json(new JsonObject
                {
                    ["ts"] = _номер.ToString(),
                    ["updates"] = new JsonArray(_события.Where(е => long.Parse(е["event_id"]!.GetValue<string>()) > с)
                        .Select(е => (JsonNode)е.DeepClone()).ToArray()),
                });
        }
        var ф = HttpUtility.ParseQueryString(тело);
        if (ф["access_token"] != ключ)
            return Json(new JsonObject { ["error"] = new JsonObject { ["error_code"] = 5, ["error_msg"] = "User authorization failed" } });
        JsonNode? ответ = путь["/method/".Length..] switch
        {
            "groups.getById" => new JsonObject { ["groups"] = new JsonArray(new JsonObject { ["id"] = группа, ["name"] = имяГруппы }) },
            "groups.setSettings" or "groups.setLongPollSettings" => 1,
            "groups.getLongPollSettings" => new JsonObject { ["is_enabled"] = true, ["events"] = new JsonObject { ["message_new"] = 1, ["app_payload"] = 1 } },
            "groups.getLongPollServer" => new JsonObject { ["server"] = Адрес + "/lp", ["key"] = "ключ-опроса", ["ts"] = "0" },
            "messages.getConversations" => new JsonObject { ["count"] = 0, ["items"] = new JsonArray() },
            "users.get" => new JsonArray(new JsonObject { ["id"] = long.Parse(ф["user_ids"]!), ["first_name"] = _люди.GetValueOrDefault(long.Parse(ф["user_ids"]!), "") }),
            "messages.send" => Отправить(ф["peer_id"]!, ф["message"] ?? ""),
            "messages.markAsRead" => Отметить(ф["peer_id"]!, ф["start_message_id"]!),
            _ => null,
        };
        return ответ is null
            ? Json(new JsonObject { ["error"] = new JsonObject { ["error_code"] = 3, ["error_msg"] = "Unknown method passed" } })
            : Json(new JsonObject { ["response"] = ответ });
    }

    private JsonNode Отправить(string кому, string текст)
    {
        lock (Отправлено) Отправлено.Add((кому, текст));
        return Interlocked.Increment(ref _номер);
    }

    private JsonNode Отметить(string кому, string номер)
    {
        lock (Прочитано) Прочитано.Add((кому, номер));
        return 1;
    }

    private static Task<(int, byte[], string)> Json(JsonObject тело) =>
        Task.FromResult((200, Encoding.UTF8.GetBytes(тело.ToJsonString()), "application/json"));
}
