/*
 * Connects a bot to a VK community through the regular VK API and its Long Poll server. Every API
 * request goes through Вызвать, which adds the token and version, posts the form and turns a VK
 * error object into a БедаМессенджера. Проверить resolves the community once through Группа, tries
 * to switch on messages and the needed Long Poll event types, then confirms that a Long Poll
 * server can be obtained. Получить is called repeatedly: it fetches the server lazily, first
 * catches up unread dialogs, then does one a_check wait and converts the events into
 * СообщениеБоту, keeping the event number in _опрос and in ФайлМетки. Ответить sends replies with
 * the keyboard built by Клавиатура, and Скачать fetches attachments under a size limit.
 */
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CybeRio.Data.Мессенджер;

/// <summary>
/// Группа ВКонтакте через обычные методы API. Бот управляющий в группе,
/// Long Poll API и «Сообщения сообщества».
/// </summary>
public sealed class КаналВКонтакте : IКаналБота
{
    /// <summary>
    /// Access key that Вызвать adds as access_token to every request.
    /// </summary>
    private string токен;
    /// <summary>
    /// One client serves the API POSTs, the Long Poll GETs and the attachment downloads.
    /// </summary>
    private HttpClient http;
    /// <summary>Версия API.</summary>
    public const string Версия = "5.199";

    /// <summary>Адрес API; переменная среды CYBERIO_VK_URL подставляет другой (например, стенд на этой машине).</summary>
    private static string Адрес => Environment.GetEnvironmentVariable("CYBERIO_VK_URL") is { Length: > 0 } свой ? свой.TrimEnd('/') + "/method/" : "https://api.vk.com/method/";

    /// <summary>
    /// Префикс номера и текста события, пришедшего от мини-приложения.
    /// </summary>
    public const string ПрефиксМини = "мини:";
    /// <summary>
    /// Community id, filled by the first Группа call. Until then Ссылка is null and ЗаписатьМетку
    /// writes nothing.
    /// </summary>
    private long? _группа;
    /// <summary>
    /// Long Poll server, key and current event number. Null means the next Получить must request a
    /// server before it can poll.
    /// </summary>
    private (string Сервер, string Ключ, string Ts)? _опрос;
    /// <summary>
    /// False makes Получить pull unread dialogs before its next wait. It is reset after every
    /// failed Long Poll answer.
    /// </summary>
    private bool _дочитано;
    /// <summary>
    /// Event number kept after a «failed: 2» answer, so the new server resumes from it instead of
    /// from the server's own number.
    /// </summary>
    private string? _продолжитьС;
    /// <summary>
    /// Makes the saved mark be read at most once per instance. Later reconnects use the server
    /// number or _продолжитьС.
    /// </summary>
    private bool _меткаПрочитана;
    /// <summary>
    /// Caches the name for each user id, including the fallback «id…» name, so users.get is called
    /// once per user.
    /// </summary>
    private readonly Dictionary<long, string> _имена = [];
    /// <summary>Наибольший файл, который бот принимает: 30 МБ.</summary>
    public const long НаибольшийФайл = 31457280L;
    /// <summary>
    /// Cached together with _группа.
    /// </summary>
    private string? _имяГруппы;

    public КаналВКонтакте(string ключ, HttpClient http)
    {
        токен = ключ;
        this.http = http;
    }

    /// <summary>
    /// Passed as the wait parameter of a_check, which is how long the Long Poll server may hold the
    /// request open.
    /// </summary>
    public int Ждать { get; init; } = 25;

    /// <summary>Номер мини-приложения с формой; без него кнопки формы нет.</summary>
    public long? ИдМини { get; init; }

    public string Мессенджер => "ВКонтакте";

    /// <summary>Ссылка меню открывает диалог с сообществом.</summary>
    public string? Ссылка => _группа is { } ид ? $"https://vk.me/club{ид}" : null;

    /// <summary>Куда записать номер последнего прочитанного события. Без пути — только в
    /// память: на телефоне при каждом открытии приложения опрос начинался бы заново и
    /// сообщения, пришедшие пока оно закрыто, терялись бы.</summary>
    public string? ФайлМетки { get; init; }

    /// <summary>
    /// The order is required: the community id feeds both later steps. Настроить reports most
    /// failures into Настроено instead of throwing. The final getLongPollServer call then throws a
    /// specific instruction if Long Poll is still off.
    /// </summary>
    public async Task<string> Проверить(CancellationToken отмена)
    {
        var (ид, имя) = await Группа(отмена);
        await Настроить(ид, отмена);
        // The result is discarded. The call only proves a server is available, and Вызвать maps
        // codes 15, 27 and 100 for this method to setup hints.
        await Вызвать("groups.getLongPollServer", new()
        { ["group_id"] = ид.ToString(CultureInfo.InvariantCulture) }, отмена);
        return имя;
    }

    /// <summary>Сколько возможностей включило само и что пришлось включать вручную.</summary>
    public IReadOnlyList<string> Настроено => _настроено;
    private readonly List<string> _настроено = [];

    /// <summary>
    /// Настройки сообщества: сообщения и возможности ботов нужны для работы,
    /// события мини-приложений — иначе ВКонтакте не присылает данные формы.
    /// Не получилось — в список попадает, что включить вручную.
    /// </summary>
    private async Task Настроить(long ид, CancellationToken отмена)
    {
        // Cleared so that a repeated Проверить does not pile up old lines.
        _настроено.Clear();
        string группа = ид.ToString(CultureInfo.InvariantCulture);
        // Only non-retryable errors other than code 5 are recorded here. A rejected key (5) and
        // retryable errors (6, 9, 10 or network failures) still reach the caller of Проверить.
        try
        {
            // Каждую настройку включаем отдельно: одна отказавшая не тянет за собой остальные.
            await Вызвать("groups.setSettings", new()
            { ["group_id"] = группа, ["messages"] = "1", ["bots_capabilities"] = "1",
                ["bots_start_button"] = "1" }, отмена);
            _настроено.Add("✓ Сообщения сообщества и возможности ботов — включены.");
        }
        catch (БедаМессенджера беда) when (!беда.Повторить && беда.Код != 5)
        {
            _настроено.Add("✕ Сообщения программа не включила: " + беда.Message +
                " Во ВКонтакте: «Управление» → «Сообщения» — включить; там же «Настройки для бота» → «Возможности ботов» — включить.");
        }

        // Only message_new and app_payload are switched on, and every other listed type is set to
        // 0. api_version makes the events use the same API version as the calls.
        var параметры = new Dictionary<string, string>
        {
            ["group_id"] = группа, ["enabled"] = "1", ["api_version"] = Версия,
            ["message_new"] = "1", ["message_typing_state"] = "0", ["message_edit"] = "0",
            ["message_reply"] = "0", ["message_allow"] = "0", ["message_deny"] = "0",
            ["photo_new"] = "0", ["audio_new"] = "0", ["video_new"] = "0", ["wallpost_new"] = "0",
            ["app_payload"] = "1",
        };
        try
        {
            // Code 100 (invalid parameter) here leads to a second attempt without app_payload, so
            // the incoming-message event still gets enabled.
            try { await Вызвать("groups.setLongPollSettings", параметры, отмена); }
            catch (БедаМессенджера беда) when (беда.Код == 100)
            {
                // Группа без мини-приложений: такого события у нее быть не может.
                параметры.Remove("app_payload");
                await Вызвать("groups.setLongPollSettings", параметры, отмена);
            }
            // The settings are read back to see whether app_payload really ended up on.
            var настройки = await Вызвать("groups.getLongPollSettings", new()
            { ["group_id"] = группа }, отмена);
            var события = (настройки as JsonObject)?["events"] as JsonObject;
            _настроено.Add("✓ Long Poll — включён, «Входящее сообщение» — отмечено.");
            // Строкой turns a number 1 into "1" and a boolean true into "true", so both spellings
            // of «on» are accepted.
            var форма = Строкой(события?["app_payload"]);
            // Three outcomes: on adds nothing; explicitly off says the box is cleared; absent or
            // any other value asks the user to check it.
            if (форма is not "1" and not "true")
                _настроено.Add("Для формы: «Управление» → «Дополнительно» → «Работа с API» → «Long Poll API» → «Типы событий» — галка «Событие от VK Mini Apps»" +
                    (форма is "0" or "false" ? " (сейчас снята)." : " (программа не видит её — проверьте)."));
        }
        catch (БедаМессенджера беда) when (!беда.Повторить && беда.Код != 5)
        {
            _настроено.Add("✕ Long Poll программа не включила: " + беда.Message +
                " Во ВКонтакте: «Управление» → «Дополнительно» → «Работа с API» → «Long Poll API» — «Включено»; «Типы событий» — «Входящее сообщение» и «Событие от VK Mini Apps».");
        }
    }

    public async Task<IReadOnlyList<СообщениеБоту>> Получить(CancellationToken отмена)
    {
        // A null poll state means first use or reset after a failed answer, so a fresh server and
        // key are needed.
        if (_опрос is null)
        {
            var (ид, _) = await Группа(отмена);
            var сервер = await Вызвать("groups.getLongPollServer",
                new() { ["group_id"] = ид.ToString(CultureInfo.InvariantCulture) }, отмена);
            // Номер последнего прочитанного события запоминается. Иначе сообщения,
            // присланные за время, пока бота не было (включил компьютер — подождал),
            // терялись бы навсегда. Чужой номер ВКонтакте сбрасывает новым,
            // и тогда приходят события с момента включения.
            var запас = _продолжитьС ?? (_меткаПрочитана ? null : ПрочитатьМетку(ид));
            // Marked as read even when the file is missing or belongs to another community, so the
            // file is not consulted on later reconnects.
            _меткаПрочитана = true;
            _продолжитьС = null;
            // Priority for the starting number: _продолжитьС, then the saved mark (first time
            // only), then the server's ts. Example: a file «123:456» for community 123 starts
            // polling at 456.
            _опрос = (сервер["server"]!.GetValue<string>(), сервер["key"]!.GetValue<string>(),
                запас ?? Строкой(сервер["ts"]));
        }

        var итог = new List<СообщениеБоту>();
        // После обрыва связи номер отстаёт, ВКонтакте говорит «failed: 1» и присылает
        // номер заново. Сообщения за дыру прийти не смогут, зато непрочитанное
        // достаём из диалогов сами.
        if (!_дочитано)
        {
            // Unread messages are returned at once without waiting for the Long Poll timeout.
            итог.AddRange(await Дочитать(отмена));
            _дочитано = true;
            // Непрочитанное показываем, не ждя половину минуты опроса.
            if (итог.Count > 0) return итог;
        }
        var (сервер2, ключ, ts) = _опрос.Value;
        string ответ;
        // Key and number are URL-escaped. The server value from VK is used as the full address to
        // query.
        try { ответ = await http.GetStringAsync($"{сервер2}?act=a_check&key={Uri.EscapeDataString(ключ)}&ts={Uri.EscapeDataString(ts)}&wait={Ждать}", отмена); }
        catch (HttpRequestException беда) { throw СбойСвязи(беда, СетьПрограммы.СтараяWindows); }
        var узел = JsonNode.Parse(ответ)!;
        // Code 1 with a new ts keeps the server and only moves the number. Code 2 reconnects but
        // keeps the old number. Any other code, or 1 without ts, reconnects from the server's
        // number. Each case clears _дочитано and returns an empty list.
        if (узел["failed"] is { } провал)
        {
            var код = провал.GetValue<int>();
            if (код == 1 && узел["ts"] is { } новый) _опрос = (сервер2, ключ, Строкой(новый));
            else { _продолжитьС = код == 2 ? ts : null; _опрос = null; }
            _дочитано = false;
            return итог;
        }

        // The answer's ts becomes the number for the next wait.
        _опрос = (сервер2, ключ, Строкой(узел["ts"]));
        // The file is written only when the number moved, not after every empty wait.
        if (_опрос.Value.Ts != ts) ЗаписатьМетку(_опрос.Value.Ts);
        foreach (var событие in узел["updates"]?.AsArray() ?? [])
        {
            var тип = событие?["type"]?.GetValue<string>();
            // Сообщение returns null for messages sent by the community, so those are dropped.
            if (тип == "message_new" && событие!["object"]?["message"] is JsonObject объект
                && await Сообщение(объект, отмена) is { } сообщение)
                итог.Add(сообщение);
            else if (тип == "app_payload" && событие!["object"] is JsonObject данные
                && данные["user_id"]?.GetValue<long>() is long кто && кто > 0)
            {
                // The payload may arrive as a JSON string or as an object; an object is kept as
                // its JSON text.
                var пришло = данные["payload"] is JsonValue к && к.TryGetValue<string>(out var с)
                    ? с : данные["payload"]?.ToJsonString() ?? string.Empty;
                // event_id becomes the message id. Without it a random GUID keeps ids distinct.
                var номер = событие["event_id"]?.GetValue<string>() ?? Guid.NewGuid().ToString("N");
                // Both the id and the text carry ПрефиксМини, which Прочитано checks so it does
                // not mark these events as read.
                итог.Add(new СообщениеБоту(кто.ToString(CultureInfo.InvariantCulture),
                    await Имя(кто, отмена), ПрефиксМини + номер, string.Empty,
                    ПрефиксМини + пришло, DateTime.UtcNow));
            }
        }
        return итог;
    }

    /// <summary>Номер последнего прочитанного события, если он остался с прошлого раза.</summary>
    private string? ПрочитатьМетку(long группа)
    {
        try
        {
            // No path or no file means there is no mark, and polling starts from the server's
            // number.
            if (ФайлМетки is null || !File.Exists(ФайлМетки)) return null;
            // The file holds «community:number». The number is used only if the community matches;
            // for example, «456:789» read for community 123 yields null.
            var части = File.ReadAllText(ФайлМетки).Trim().Split(':');
            return части is [var ид, var ts] && ид == группа.ToString(CultureInfo.InvariantCulture) && ts.Length > 0
                ? ts : null;
        }
        catch (IOException) { return null; }
    }

    /// <summary>
    /// Write failures are swallowed: polling goes on with the number held in memory.
    /// </summary>
    private void ЗаписатьМетку(string ts)
    {
        if (ФайлМетки is null || _группа is not { } группа) return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ФайлМетки)!);
            File.WriteAllText(ФайлМетки, группа.ToString(CultureInfo.InvariantCulture) + ":" + ts);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    public async Task Ответить(ОтветБота ответ, CancellationToken отмена)
    {
        // Кнопке формы нужен номер группы: мини-приложение открывается от её имени.
        long? группа = ИдМини is null ? null : (await Группа(отмена)).Ид;
        // random_id is drawn from 1 to int.MaxValue − 1; VK uses it to drop repeated sends.
        var запрос = new Dictionary<string, string>
        {
            ["peer_id"] = ответ.Кому,
            ["random_id"] = Random.Shared.Next(1, int.MaxValue).ToString(CultureInfo.InvariantCulture),
            ["message"] = ответ.Текст,
        };
        // The keyboard parameter is sent only when Клавиатура produced at least one button.
        if (Клавиатура(ответ, ИдМини, группа) is { } клавиатура) запрос["keyboard"] = клавиатура;
        await Вызвать("messages.send", запрос, отмена);
    }

    /// <summary>
    /// Отмечает сообщение прочитанным в диалоге сообщества.
    /// </summary>
    public async Task Прочитано(СообщениеБоту сообщение, CancellationToken отмена)
    {
        // Из формы сообщения нет: нет и по номеру диалога, и по событию. И не нужно:
        // такое сообщение прочтено самим нажатием на кнопку.
        if (сообщение.ИдСообщения.StartsWith(ПрефиксМини, StringComparison.Ordinal)) return;
        // start_message_id marks the dialog read up to that message.
        var (ид, _) = await Группа(отмена);
        await Вызвать("messages.markAsRead", new()
        {
            ["peer_id"] = сообщение.ОтКого,
            ["start_message_id"] = сообщение.ИдСообщения,
            ["group_id"] = ид.ToString(CultureInfo.InvariantCulture),
        }, отмена);
    }

    /// <summary>
    /// Клавиатура бота для ВКонтакте: постоянная клавиатура или кнопки под сообщением.
    /// Кнопка формы добавляется к постоянной клавиатуре, если известно мини-приложение.
    /// </summary>
    public static string? Клавиатура(ОтветБота ответ, long? приложение = null, long? группа = null)
    {
        // A persistent keyboard uses КлавиатураБота.Ряды, with an extra form row only when both
        // ХэшФормы and the app id are known. Otherwise the reply's own inline buttons are used.
        var ряды = ответ.Клавиатура ? ответ.ХэшФормы is { } хэш && приложение is { }
            ? [.. КлавиатураБота.Ряды, [new КнопкаБота("📱 Форма", "форма", false) { ХэшМини = хэш }]]
            : КлавиатураБота.Ряды
            : ответ.Кнопки;
        if (ряды is null || ряды.Count == 0) return null;
        // Collects the rows; each row is a JsonArray of button objects.
        var ряд = new JsonArray();
        foreach (var строка in ряды)
        {
            var ячейки = new JsonArray();
            foreach (var кнопка in строка)
            {
                // Form buttons become open_app actions: owner_id is the negated community id (0 if
                // unknown), and «&g=id» is appended to the hash. Labels over 40 characters are cut
                // to 39 plus «…», so a 45-character text gives 40. Text buttons carry {"д":
                // action} as payload, which Сообщение parses back.
                if (кнопка.ХэшМини is { } хэшМини)
                {
                    // Кнопка формы открывает мини-приложение; без его номера кнопки нет.
                    if (приложение is { } номер) ячейки.Add(new JsonObject
                    {
                        ["action"] = new JsonObject
                        {
                            ["type"] = "open_app", ["app_id"] = номер,
                            ["owner_id"] = группа is { } g ? -g : 0,
                            ["label"] = кнопка.Текст.Length > 40 ? кнопка.Текст[..39] + "…" : кнопка.Текст,
                            ["hash"] = группа is { } g2 ? $"{хэшМини}&g={g2}" : хэшМини,
                        },
                    });
                }
                else ячейки.Add(new JsonObject
                {
                    ["action"] = new JsonObject
                    {
                        ["type"] = "text",
                        ["label"] = кнопка.Текст.Length > 40 ? кнопка.Текст[..39] + "…" : кнопка.Текст,
                        ["payload"] = new JsonObject { ["д"] = кнопка.Действие }.ToJsonString(),
                    },
                    ["color"] = кнопка.Главная ? "positive" : "secondary",
                });
            }
            // A row that ends up empty is skipped, for example a row holding only form buttons
            // when no app id is known.
            if (ячейки.Count > 0) ряд.Add(ячейки);
        }
        // Null is returned when every row was dropped.
        if (ряд.Count == 0) return null;
        var корень = new JsonObject { ["buttons"] = ряд };
        // A persistent keyboard stays open after a press; any other button set is attached inline
        // to the message.
        if (ответ.Клавиатура) корень["one_time"] = false; else корень["inline"] = true;
        return корень.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }

    /// <summary>
    /// Непрочитанные диалоги с людьми: из каждого берутся последние входящие
    /// сообщения — столько, сколько в нем непрочитано.
    /// </summary>
    private async Task<List<СообщениеБоту>> Дочитать(CancellationToken отмена)
    {
        var (ид, _) = await Группа(отмена);
        var группа = ид.ToString(CultureInfo.InvariantCulture);
        // Only the first 100 unread conversations are fetched.
        var диалоги = await Вызвать("messages.getConversations", new()
        {
            ["filter"] = "unread", ["count"] = "100", ["group_id"] = группа,
        }, отмена);
        var итог = new List<СообщениеБоту>();
        foreach (var строка in диалоги["items"]?.AsArray() ?? [])
        {
            if (строка?["conversation"] is not JsonObject диалог) continue;
            // Only dialogs with users are read; chats and other peers are skipped.
            if (диалог["peer"]?["type"]?.GetValue<string>() != "user") continue;
            var кому = Строкой(диалог["peer"]!["id"]);
            // The unread count is clamped to 1…200, and a missing count counts as 1. For example,
            // 350 requests 200 messages and 0 requests 1.
            var непрочитано = Math.Clamp(диалог["unread_count"]?.GetValue<int>() ?? 1, 1, 200);
            // История приходит от новых к старым — переворачиваем, чтобы старые шли первыми.
            var история = await Вызвать("messages.getHistory", new()
            {
                ["peer_id"] = кому, ["count"] = непрочитано.ToString(CultureInfo.InvariantCulture),
                ["group_id"] = группа,
            }, отмена);
            // Only incoming messages (out = 0) are kept; since history runs newest first, Reverse
            // puts the oldest first.
            foreach (var объект in (история["items"]?.AsArray() ?? []).OfType<JsonObject>()
                .Where(с => с["out"]?.GetValue<int>() == 0).Reverse())
            {
                if (await Сообщение(объект, отмена) is { } сообщение) итог.Add(сообщение);
            }
        }
        return итог;
    }

    private async Task<СообщениеБоту?> Сообщение(JsonObject с, CancellationToken отмена)
    {
        // В группе исходящее дублируется, у него знак «from_id» — id группы.
        if ((с["from_id"]?.GetValue<long>() ?? 0) <= 0) return null;
        var кто = с["from_id"]!.GetValue<long>();
        string? действие = null;
        // Text buttons send a payload like {"д":"…"}; unparsable payload is ignored and the action
        // stays null.
        var данные = с["payload"]?.GetValue<string>();
        if (!string.IsNullOrEmpty(данные))
        {
            try { действие = JsonNode.Parse(данные)?["д"]?.GetValue<string>(); }
            catch (JsonException) { }
        }
        // A missing date falls back to the current time.
        var когда = DateTimeOffset.FromUnixTimeSeconds(с["date"]?.GetValue<long>() ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds()).UtcDateTime;
        var отКого = кто.ToString(CultureInfo.InvariantCulture);
        var имя = await Имя(кто, отмена);
        return new СообщениеБоту(отКого, имя, Строкой(с["id"]), с["text"]?.GetValue<string>() ?? string.Empty, действие, когда) { Вложения = Вложения(с, когда) };
    }

    /// <summary>
    /// Only doc and photo attachments are collected; other types are ignored.
    /// </summary>
    private static List<ВложениеБота> Вложения(JsonObject с, DateTime когда)
    {
        var итог = new List<ВложениеБота>();
        foreach (var вложение in с["attachments"] as JsonArray ?? [])
        {
            switch (Строкой(вложение?["type"]))
            {
                case "doc" when вложение!["doc"] is JsonObject док:
                    var адрес = Строкой(док["url"]);
                    // A document without a URL cannot be downloaded and is skipped.
                    if (адрес.Length == 0) break;
                    var имя = Строкой(док["title"]);
                    var расширение = Строкой(док["ext"]);
                    // The extension is appended only if the title lacks it: «чек» with «pdf»
                    // becomes «чек.pdf», while «Чек.PDF» stays as it is.
                    if (расширение.Length > 0 && !имя.EndsWith("." + расширение, StringComparison.OrdinalIgnoreCase))
                        имя += "." + расширение;
                    // An unparsable size leaves 0, so Скачать's first check passes and only the
                    // header and body checks apply.
                    long.TryParse(Строкой(док["size"]), out var размер);
                    // A name that cleans to nothing becomes «файл.» plus the extension, or
                    // «файл.bin».
                    итог.Add(new ВложениеБота(ИмяФайла(имя, "файл." + (расширение.Length > 0 ? расширение : "bin")), адрес, размер));
                    break;
                case "photo" when вложение!["photo"] is JsonObject снимок:
                    var адресСнимка = Крупнейший(снимок);
                    if (адресСнимка is null) break;
                    // The photo name comes from the local time and the photo id. Size 0 leaves the
                    // limit to Скачать's later checks.
                    итог.Add(new ВложениеБота($"Снимок чека {когда.ToLocalTime():yyyy-MM-dd HH-mm-ss} {Строкой(снимок["id"])}.jpg", адресСнимка, 0, Снимок: true));
                    break;
            }
        }
        return итог;
    }

    /// <summary>Самый крупный снимок: оригинал, а без него — размер с наибольшей площадью.</summary>
    private static string? Крупнейший(JsonObject снимок)
    {
        // The original, when present, wins over every listed size.
        var оригинал = Строкой(снимок["orig_photo"]?["url"]);
        if (оригинал.Length > 0) return оригинал;
        // Otherwise the URL with the largest width × height is chosen, and an unparsable side
        // counts as 0. Ties go to the later entry, and there is no URL if no size has one.
        return (снимок["sizes"] as JsonArray ?? [])
            .OfType<JsonObject>()
            .Select(р => (Url: Строкой(р["url"]),
                Площадь: (long.TryParse(Строкой(р["width"]), out var ш) ? ш : 0L)
                    * (long.TryParse(Строкой(р["height"]), out var в) ? в : 0L)))
            .Where(р => р.Url.Length > 0)
            .OrderBy(р => р.Площадь)
            .Select(р => р.Url)
            .LastOrDefault();
    }

    private static string ИмяФайла(string имя, string запасное)
    {
        // Characters invalid in file names become «_» and edge spaces and dots are trimmed. A
        // title of only dots and spaces falls back to запасное.
        var плохие = Path.GetInvalidFileNameChars();
        var чисто = new string([.. имя.Select(з => Array.IndexOf(плохие, з) < 0 ? з : '_')]).Trim(' ', '.');
        return чисто.Length == 0 ? запасное : чисто;
    }

    public async Task<byte[]> Скачать(ВложениеБота вложение, CancellationToken отмена)
    {
        // The first check uses the declared size; the response header and the real length are
        // checked later.
        if (вложение.Размер > НаибольшийФайл)
            throw new БедаМессенджера($"файл больше {НаибольшийФайл >> 20} МБ — такой бот не принимает");
        try
        {
            // Reading only the headers first lets an oversized file be refused before its body is
            // downloaded.
            using var ответ = await http.GetAsync(вложение.Адрес, HttpCompletionOption.ResponseHeadersRead, отмена);
            if (!ответ.IsSuccessStatusCode)
                throw new БедаМессенджера($"ВКонтакте не отдал файл (ответ {(int)ответ.StatusCode})");
            if (ответ.Content.Headers.ContentLength is > НаибольшийФайл)
                throw new БедаМессенджера($"файл больше {НаибольшийФайл >> 20} МБ — такой бот не принимает");
            // An HTML page for a file not named .html or .htm is taken as an error page instead of
            // the file.
            if (ответ.Content.Headers.ContentType?.MediaType == "text/html"
                && !вложение.Имя.EndsWith(".html", StringComparison.OrdinalIgnoreCase)
                && !вложение.Имя.EndsWith(".htm", StringComparison.OrdinalIgnoreCase))
                throw new БедаМессенджера("ВКонтакте вместо файла отдал страницу");
            var файл = await ответ.Content.ReadAsByteArrayAsync(отмена);
            // Размер из описания вложения и заголовка может не совпасть с настоящим.
            if (файл.Length > НаибольшийФайл) throw new БедаМессенджера($"файл больше {НаибольшийФайл >> 20} МБ — такой бот не принимает");
            return файл;
        }
        catch (HttpRequestException беда) { throw new БедаМессенджера("ВКонтакте не отдал файл: " + беда.Message, повторить: true); }
    }

    private async Task<string> Имя(long кто, CancellationToken отмена)
    {
        if (_имена.TryGetValue(кто, out var имя)) return имя;
        try
        {
            var ответ = await Вызвать("users.get", new() { ["user_ids"] = кто.ToString(CultureInfo.InvariantCulture) }, отмена);
            // When no first name comes back, «id» plus the number is used.
            имя = ответ.AsArray().FirstOrDefault()?["first_name"]?.GetValue<string>() ?? $"id{кто}";
        }
        catch (БедаМессенджера) { имя = $"id{кто}"; }
        // The fallback is cached too, so a failed lookup is not retried for that user.
        return _имена[кто] = имя;
    }

    /// <summary>
    /// groups.getById with no parameters names the token's own community. The answer is either an
    /// array or an object holding «groups».
    /// </summary>
    private async Task<(long Ид, string Имя)> Группа(CancellationToken отмена)
    {
        // After the first success no further request is made.
        if (_группа is { } ид) return (ид, _имяГруппы ?? string.Empty);
        var ответ = await Вызвать("groups.getById", new(), отмена);
        var группы = ответ as JsonArray ?? ответ["groups"]?.AsArray()
            ?? throw new БедаМессенджера("Ключ не от сообщества: ВКонтакте не назвал сообщество. Создайте ключ в управлении сообществом.");
        var группа = группы.FirstOrDefault() ?? throw new БедаМессенджера("Ключ не от сообщества: ВКонтакте не назвал сообщество. Создайте ключ в управлении сообществом.");
        _группа = группа["id"]!.GetValue<long>();
        _имяГруппы = группа["name"]?.GetValue<string>() ?? string.Empty;
        return (_группа.Value, _имяГруппы);
    }

    /// <summary>
    /// Ошибка связи с ВКонтакте для пользователя. На старой Windows сбой шифрования
    /// объясняется отдельно: нужного шифрования в ней нет.
    /// </summary>
    public static БедаМессенджера СбойСвязи(HttpRequestException беда, bool стараяWindows)
        => !стараяWindows || беда.HttpRequestError != HttpRequestError.SecureConnectionError
            ? new БедаМессенджера("ВКонтакте не отвечает: " + беда.Message, повторить: true)
            : new БедаМессенджера("На Windows 7 бот ВКонтакте работать не будет: серверы ВКонтакте требуют шифрование, которого в этой системе нет, и настройкой это не исправить. Попробуйте Telegram: «Мессенджер» выше в этом окне. Или запускайте программу на Windows 10 и новее.");

    /// <summary>
    /// The token and version are written into the caller's dictionary, so a reused dictionary is
    /// overwritten, not duplicated.
    /// </summary>
    private async Task<JsonNode> Вызвать(string метод, Dictionary<string, string> параметры, CancellationToken отмена)
    {
        параметры["access_token"] = токен;
        параметры["v"] = Версия;
        string ответ;
        try
        {
            using var запрос = new FormUrlEncodedContent(параметры);
            using var пришло = await http.PostAsync(Адрес + метод, запрос, отмена);
            ответ = await пришло.Content.ReadAsStringAsync(отмена);
        }
        catch (HttpRequestException беда) { throw СбойСвязи(беда, СетьПрограммы.СтараяWindows); }
        // The body is parsed whatever the HTTP status; VK reports failures inside the JSON.
        var узел = JsonNode.Parse(ответ)!;
        if (узел["error"] is { } ошибка)
        {
            var код = ошибка["error_code"]?.GetValue<int>() ?? 0;
            var текст = ошибка["error_msg"]?.GetValue<string>() ?? string.Empty;
            // Arms are tried top to bottom, so the getLongPollServer-specific 15/27 and 100 arms
            // come before the general 15/27/917 arm. Only 6, 9 and 10 are marked retryable, and
            // Настроить's filters rely on these flags and codes.
            throw код switch
            {
                5 => new БедаМессенджера($"Ключ не подходит: ВКонтакте его не принял. Создайте ключ заново в управлении сообществом («Работа с API»).", код: код),
                6 or 9 or 10 => new БедаМессенджера($"ВКонтакте просит подождать: {текст}", повторить: true, код: код),
                15 or 27 when метод == "groups.getLongPollServer" => new БедаМессенджера("Включите Long Poll API: управление сообществом → «Работа с API» → «Long Poll API» — «Включено», в «Типах событий» — «Входящее сообщение».", код: код),
                100 when метод == "groups.getLongPollServer" => new БедаМессенджера("Включите Long Poll API: управление сообществом → «Работа с API» → «Long Poll API» — «Включено».", код: код),
                901 => new БедаМессенджера("Человек ещё не разрешил сообщения от сообщества: пусть напишет боту первым.", код: код),
                15 or 27 when метод is "groups.setSettings" or "groups.setLongPollSettings" or "groups.getLongPollSettings"
                    => new БедаМессенджера($"у ключа нет права «Управление сообществом».", код: код),
                15 or 27 or 917 => new БедаМессенджера($"У ключа нет нужных прав: при создании ключа отметьте «Сообщения сообщества». {текст}", код: код),
                _ => new БедаМессенджера($"ВКонтакте ответил ошибкой {код}: {текст}", код: код),
            };
        }
        // A successful answer is expected to hold «response».
        return узел["response"]!;
    }

    /// <summary>Значение узла строкой: номера ВКонтакте присылает то строкой, то числом.</summary>
    private static string Строкой(JsonNode? узел)
    {
        // A missing node becomes an empty string, which callers test with Length.
        if (узел is null) return string.Empty;
        if (узел is JsonValue значение)
        {
            if (значение.TryGetValue<string>(out var текст)) return текст;
            // A number like 123 becomes "123" in invariant form.
            if (значение.TryGetValue<long>(out var число)) return число.ToString(CultureInfo.InvariantCulture);
        }
        // Anything else, such as a boolean or an object, is returned as its JSON text, for example
        // "true".
        return узел.ToJsonString();
    }
}
