using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CybeRio.Data.Мессенджер;

/// <summary>
/// Канал через <b>Telegram Bot API</b> — со стороны пользователя это просто бот:
/// ему пишут и шлют фотографии, в этом же окне отвечают, когда сделано.
///
/// Программа ходит к Telegram сама, исходящими запросами. Принимающей стороны у бота
/// нет, туннеля нет, открывать ничего не надо. Из <see cref="Получить"/> взятое
/// подтверждается следующим запросом (смещением), а не отдельной отметкой, как у ВКонтакте.
/// </summary>
public sealed class КаналTelegram : IКаналБота
{
    /// <summary>Адрес Bot API; переменная среды CYBERIO_TELEGRAM_URL подставляет другой (например, стенд на этой машине).</summary>
    private static string Адрес => Environment.GetEnvironmentVariable("CYBERIO_TELEGRAM_URL") is { Length: > 0 } свой ? свой.TrimEnd('/') + "/" : "https://api.telegram.org/";

    private readonly string ключ;
    private readonly HttpClient http;
    private long _сдвиг;
    private string? _имяБота;
    private string? _ссылка;

    // Длинная метка действия (>64 байт — лимит Telegram на callback_data) хранится
    // по короткому ключу «к:N», сама кнопка несёт только его. Живёт в ОЗУ: всплывает
    // после нажатия, переживать перезапуск ей незачем.
    private readonly System.Collections.Generic.Dictionary<string, string> _длинныеМетки = new();

    /// <summary>Сколько секунд Telegram держит «позвони, как появится» открытым. 25 — обычный выбор.</summary>
    public int Ждать { get; init; } = 25;

    /// <summary>Адрес кнопки, открывающей мини-приложение — полная форма внутри Telegram.</summary>
    public const string АдресФормы = "https://miniapp.example/cyberio/mini/index.html";

    /// <summary>Наибольший файл, который Telegram отдаёт боту, — 20 МБ.</summary>
    public const long НаибольшийФайл = 20L * 1024 * 1024;

    public КаналTelegram(string ключ, HttpClient http)
    {
        this.ключ = ключ;
        this.http = http;
    }

    public string Мессенджер => "Telegram";
    public string? Ссылка => _ссылка;

    public async Task<string> Проверить(CancellationToken отмена)
    {
        JsonNode? узел = await Вызвать("getMe", new JsonObject(), отмена);
        string имя = узел?["first_name"]?.GetValue<string>() ?? "бот";
        string? логин = узел?["username"]?.GetValue<string>();
        _имяБота = имя;
        _ссылка = логин is null ? null : "https://t.me/" + логин;

        // Если когда-то был подключён webhook, getUpdates молчит — Telegram не даёт
        // одному ключу одновременно и getUpdates, и webhook.
        await Вызвать("deleteWebhook",
            new JsonObject { ["drop_pending_updates"] = false }, отмена);
        return имя;
    }

    public async Task<IReadOnlyList<СообщениеБоту>> Получить(CancellationToken отмена)
    {
        JsonNode? узел = await Вызвать("getUpdates", new JsonObject
        {
            ["offset"] = _сдвиг,
            ["timeout"] = Ждать,
            // Явно, что слушаем: нужны только сообщения и нажатия, а не правки
            // сообщений и посты каналов.
            ["allowed_updates"] = new JsonArray("message", "callback_query"),
        }, отмена);

        List<СообщениеБоту> итог = [];
        // Any element that is not a JSON object is skipped without moving the offset; only handled
        // updates advance it further down.
        foreach (JsonNode? взято in узел as JsonArray ?? [])
        {
            if (взято is not JsonObject обновление) continue;
            long ид = обновление["update_id"]?.GetValue<long>() ?? 0;

            // An accepted message does not move the offset here; it is confirmed later through
            // Прочитано, so a message that was never processed comes again on the next poll.
            if (обновление["message"] is JsonObject м &&
                Сообщение(ид, м) is { } сказано)
            {
                итог.Add(сказано);
                continue;
            }

            // Нажатие на кнопку — такое же событие, как сообщение.
            if (обновление["callback_query"] is JsonObject н &&
                await Нажатие(ид, н, отмена) is { } кнопка)
                итог.Add(кнопка);
            else if (итог.Count == 0)
                // Сюда попадает и непринятое сообщение: взять из очереди его надо,
                // иначе Telegram будет предлагать одно и то же при каждом запросе
                // с этим же смещением.
                _сдвиг = Math.Max(_сдвиг, ид + 1);
        }
        return итог;
    }

    public async Task Ответить(ОтветБота ответ, CancellationToken отмена)
    {
        JsonObject параметры = new()
        {
            ["chat_id"] = ответ.Кому,
            ["text"] = ответ.Текст,
        };
        if (Клавиатура(ответ, _длинныеМетки) is { } метка)
            параметры["reply_markup"] = метка;
        await Вызвать("sendMessage", параметры, отмена);
    }

    /// <summary>
    /// The id is "tg" plus the update number, optionally followed by a dot and more text; only the
    /// part before the first dot is parsed. Ids without the "tg" prefix or with a non-numeric body
    /// leave the offset unchanged.
    /// </summary>
    public Task Прочитано(СообщениеБоту сообщение, CancellationToken отмена)
    {
        // Взятое подтверждается следующим запросом: смещение на единицу больше номера.
        if (сообщение.ИдСообщения.StartsWith("tg", StringComparison.Ordinal) &&
            long.TryParse(сообщение.ИдСообщения[2..].Split('.')[0], CultureInfo.InvariantCulture,
                out long ид))
            _сдвиг = Math.Max(_сдвиг, ид + 1);
        return Task.CompletedTask;
    }

    public async Task<byte[]> Скачать(ВложениеБота вложение, CancellationToken отмена)
    {
        // Предел скачивания известен заранее — отказ до запроса, иначе он ушёл бы
        // не туда, куда надо: под «не дозвонился» вместо «файл велик».
        string предел = $"файл больше {НаибольшийФайл / 1024 / 1024} МБ — Telegram такие боту не отдаёт";
        if (вложение.Размер > НаибольшийФайл)
            throw new БедаМессенджера(предел, повторить: false);

        JsonNode? ответ = await Вызвать("getFile",
            new JsonObject { ["file_id"] = вложение.Адрес }, отмена);
        string? путь = ответ?["file_path"]?.GetValue<string>();
        if (путь is null)
            throw new БедаМессенджера("Telegram не отдал файл", повторить: false);

        // Only transport failures become retryable; a failing status or an oversized file is
        // thrown inside the try and passes through unchanged.
        try
        {
            using HttpResponseMessage скачано = await http.GetAsync(
                $"{Адрес}file/bot{ключ}/{путь}", HttpCompletionOption.ResponseHeadersRead, отмена);
            if (!скачано.IsSuccessStatusCode)
                throw new БедаМессенджера(
                    $"Telegram не отдал файл (ответ {(int)скачано.StatusCode})", повторить: false);
            byte[] байты = await скачано.Content.ReadAsByteArrayAsync(отмена);
            // Заявленный размер мог быть неизвестен — проверка ещё и по факту.
            if (байты.Length > НаибольшийФайл)
                throw new БедаМессенджера(предел, повторить: false);
            return байты;
        }
        catch (HttpRequestException беда)
        {
            throw new БедаМессенджера("Telegram не отдал файл: " + беда.Message);
        }
    }

    /// <summary>
    /// Одно входящее сообщение → одно сообщение программы.
    ///
    /// Не из каждого: в группах, каналах и от ботов приложению писать нечего —
    /// такие возвращаются <c>null</c> и только двигают смещение дальше, чтобы взятое
    /// больше не приходило. Документ и фотография идут вложениями.
    /// </summary>
    private СообщениеБоту? Сообщение(long ид, JsonObject м)
    {
        // Только личные диалоги с человеком: группы, каналы и боты пропускаются.
        if (м["chat"]?["type"]?.GetValue<string>() != "private") return null;
        // A message without a sender, or one sent by a bot, is dropped the same way as a
        // non-private chat.
        if (м["from"] is not JsonObject от || (от["is_bot"]?.GetValue<bool>() ?? false)) return null;

        string кому = Строкой(м["chat"]?["id"]);
        string автор = string.Join(" ", new[]
        {
            от["first_name"]?.GetValue<string>(),
            от["last_name"]?.GetValue<string>(),
        }.Where(с => !string.IsNullOrWhiteSpace(с)));
        // A missing date falls back to the current time; Telegram sends Unix seconds, converted
        // here to UTC.
        DateTime когда = DateTimeOffset.FromUnixTimeSeconds(м["date"]?.GetValue<long>() ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds()).UtcDateTime;

        // У фотографии текста нет — вместо него берётся подпись.
        string текст = м["text"]?.GetValue<string>() ?? м["caption"]?.GetValue<string>() ?? string.Empty;
        string? действие = null;

        // Данные из мини-приложения идут действием «мини:», а не текстом.
        if (м["web_app_data"]?["data"]?.GetValue<string>() is { Length: > 0 } мини)
            действие = "мини:" + мини;
        else
        {
            // Кнопка принимается как текст — как пришлось бы набрать руками.
            КнопкаБота? кнопка = КлавиатураБота.Ряды.SelectMany(р => р)
                .FirstOrDefault(к => к.Текст == текст.Trim());
            if (кнопка is not null) действие = кнопка.Действие;
        }

        return new СообщениеБоту(
            кому,
            автор.Length > 0 ? автор : "Telegram",
            "tg" + ид.ToString(CultureInfo.InvariantCulture),
            текст,
            действие,
            когда)
        {
            Вложения = Вложения(м, когда),
        };
    }

    /// <summary>Нажатие на кнопку под сообщением превращается в действие-текст, как настоящее сообщение.</summary>
    private async Task<СообщениеБоту?> Нажатие(long ид, JsonObject н, CancellationToken отмена)
    {
        // Крутилка на кнопке гаснет только этим — досылку запросов ждать нельзя.
        try
        {
            await Вызвать("answerCallbackQuery",
                new JsonObject { ["callback_query_id"] = Строкой(н["id"]) }, отмена);
        }
        catch (БедаМессенджера беда) when (!беда.Повторить)
        {
            // Устарел — уже погасло у человека, досылать нечего.
        }

        // A press is answered first, even when it is then ignored, so the spinner still stops on
        // the user's screen.
        if (н["from"] is not JsonObject от ||
            н["message"]?["chat"]?["type"]?.GetValue<string>() != "private") return null;

        string данные = н["data"]?.GetValue<string>() ?? string.Empty;
        // Длинная метка приходит по короткому ключу «к:N»; в программу она
        // возвращается настоящей — иначе сценарий, не знающий про клавиатуру, получал
        // бы действием ключ.
        if (данные.StartsWith("к:", StringComparison.Ordinal))
            данные = _длинныеМетки.TryGetValue(данные, out string? метка) ? метка : "устарело";
        string авто = string.Join(" ", new[]
        {
            от["first_name"]?.GetValue<string>(),
            от["last_name"]?.GetValue<string>(),
        }.Where(с => !string.IsNullOrWhiteSpace(с)));
        return new СообщениеБоту(
            Строкой(н["message"]?["chat"]?["id"]),
            авто.Length > 0 ? авто : "Telegram",
            "tg" + ид.ToString(CultureInfo.InvariantCulture),
            string.Empty,
            данные,
            DateTime.UtcNow);
    }

    /// <summary>Документ целиком и наибольшая фотография. Вложение — файл на сервере Telegram, отдаётся через <c>getFile</c>.</summary>
    private static List<ВложениеБота> Вложения(JsonObject м, DateTime когда)
    {
        List<ВложениеБота> итог = [];

        if (м["document"] is JsonObject документ && Строкой(документ["file_id"]) is { Length: > 0 } фид)
        {
            // A missing or non-numeric size leaves 0, which passes the pre-download limit check;
            // the size after download is checked again.
            long.TryParse(Строкой(документ["file_size"]), out long размер);
            string имя = Строкой(документ["file_name"]);
            char[] плохие = Path.GetInvalidFileNameChars();
            // Characters not allowed in a file name become '_', and leading or trailing spaces and
            // dots are trimmed; an empty result is replaced with "файл".
            имя = new string(имя.Select(з => Array.IndexOf(плохие, з) >= 0 ? '_' : з).ToArray()).Trim(' ', '.');
            итог.Add(new ВложениеБота(имя.Length > 0 ? имя : "файл", фид, размер, false));
        }

        // Берётся самая большая по площади фотография: остальные размеры — превью,
        // разбору они не нужны.
        if (м["photo"] is JsonArray фотки &&
            фотки.OfType<JsonObject>().OrderBy(р =>
                    (long.TryParse(Строкой(р["width"]), out long ш) ? ш : 0) *
                    (long.TryParse(Строкой(р["height"]), out long в) ? в : 0))
                .LastOrDefault() is { } большая)
        {
            long.TryParse(Строкой(большая["file_size"]), out long размер);
            итог.Add(new ВложениеБота(
                $"Снимок чека {когда.ToLocalTime():yyyy-MM-dd HH-mm-ss}.jpg",
                Строкой(большая["file_id"]), размер, true));
        }
        return итог;
    }

    /// <summary>
    /// Клавиатура к ответу: постоянная (с кнопкой мини-приложения, если есть форма)
    /// или кнопки под сообщением. Длинные действия подменяются короткими ключами,
    /// сами метки запоминаются в <paramref name="длинныеМетки"/>.
    /// </summary>
    public static JsonObject? Клавиатура(
        ОтветБота ответ, Dictionary<string, string>? длинныеМетки = null)
    {
        // Хэш формы — свой у ответа или у первой кнопки, у которой он есть.
        string? хэш = ответ.ХэшФормы ?? ответ.Кнопки?.SelectMany(р => р)
            .FirstOrDefault(к => к.ХэшМини is not null)?.ХэшМини;

        // A button carrying a mini-app hash forces the reply keyboard, so the ordinary inline
        // buttons of this answer are not sent at all.
        if (ответ.Клавиатура ||
            ответ.Кнопки?.SelectMany(р => р).Any(к => к.ХэшМини is not null) == true)
        {
            // Готовые кнопки — ответами, клавиша ниже вызывает мини-приложение.
            JsonArray ряды = [];
            foreach (IReadOnlyList<КнопкаБота> ряд in КлавиатураБота.Ряды)
                ряды.Add(new JsonArray(ряд.Select(к => (JsonNode)new JsonObject { ["text"] = к.Текст }).ToArray()));
            // The hash goes after '#' in the form address, so it reaches the page without being
            // sent to the server.
            if (хэш is not null)
                ряды.Add(new JsonArray(new JsonObject
                {
                    ["text"] = "📱 Форма",
                    ["web_app"] = new JsonObject { ["url"] = АдресФормы + "#" + хэш },
                }));
            return new JsonObject
            {
                ["keyboard"] = ряды,
                ["resize_keyboard"] = true,
                ["is_persistent"] = true,
            };
        }

        if (ответ.Кнопки is not { Count: > 0 }) return null;

        JsonArray рядыКнопок = [];
        foreach (IReadOnlyList<КнопкаБота> ряд in ответ.Кнопки)
        {
            JsonArray строкаКнопок = [];
            foreach (КнопкаБота кнопка in ряд)
            {
                string данные = кнопка.Действие;
                // Telegram не принимает callback_data длиннее 64 байт — такая метка
                // подменяется коротким ключом, сама она возвращается в Нажатие.
                if (Encoding.UTF8.GetByteCount(данные) > 64)
                {
                    // The key is the current count of stored labels, so "к:0", "к:1" and so on;
                    // without a dictionary every long label gets "к:0" and nothing is stored, so
                    // its press later resolves to "устарело".
                    string ключ = "к:" + (длинныеМетки?.Count ?? 0).ToString(CultureInfo.InvariantCulture);
                    if (длинныеМетки is not null) длинныеМетки[ключ] = данные;
                    данные = ключ;
                }
                строкаКнопок.Add(new JsonObject
                {
                    // Подпись длиннее 64 знаков обрезается.
                    ["text"] = кнопка.Текст.Length > 64 ? кнопка.Текст[..63] + "…" : кнопка.Текст,
                    ["callback_data"] = данные,
                });
            }
            // Empty rows are dropped, and if every row is empty no keyboard is sent.
            if (строкаКнопок.Count > 0) рядыКнопок.Add(строкаКнопок);
        }
        return рядыКнопок.Count == 0 ? null : new JsonObject { ["inline_keyboard"] = рядыКнопок };
    }

    /// <summary>Вызов метода Bot API: параметры уходят JSON-ом, возвращается поле <c>result</c>.</summary>
    private async Task<JsonNode?> Вызвать(string метод, JsonObject параметры, CancellationToken отмена)
    {
        using StringContent тело = new(параметры.ToJsonString(), Encoding.UTF8, "application/json");
        string ответ;
        int код;
        try
        {
            using HttpResponseMessage ответПриём = await http.PostAsync(
                $"{Адрес}bot{ключ}/{метод}", тело, отмена);
            код = (int)ответПриём.StatusCode;
            ответ = await ответПриём.Content.ReadAsStringAsync(отмена);
        }
        catch (HttpRequestException беда)
        {
            throw new БедаМессенджера("Telegram не отвечает: " + беда.Message);
        }

        JsonNode? узел;
        try { узел = JsonNode.Parse(ответ); }
        catch (JsonException)
        {
            // A body that is not JSON is reported with the HTTP status code, because there is no
            // error_code to read.
            throw new БедаМессенджера($"Telegram ответил непонятно (ответ {код})");
        }
        // A successful call without a result field still returns an empty object, so callers can
        // index into it.
        if (узел?["ok"]?.GetValue<bool>() == true) return узел["result"] ?? new JsonObject();

        // Код у Telegram лежит и в поле тела, и в статусе ответа — берётся из тела,
        // а без него из статуса.
        int беды = узел?["error_code"]?.GetValue<int>() ?? код;
        string сказано = узел?["description"]?.GetValue<string>() ?? string.Empty;
        throw new БедаМессенджера(беды switch
        {
            401 or 404 => "Ключ не подходит: Telegram его не принял. Возьмите ключ заново у @BotFather («/mybots» → бот → «API Token»).",
            409 => "Этот ключ уже забирает сообщения в другой программе или на другом компьютере — у бота может быть только один приёмник.",
            429 => "Telegram просит подождать: " + сказано,
            403 => "Человек остановил бота — пусть нажмёт «Запустить» в диалоге с ним.",
            >= 500 => "Telegram не отвечает: " + сказано,
            _ => $"Telegram ответил ошибкой {беды}: {сказано}",
        }, повторить: беды is 409 or 429 || беды >= 500, код: беды);
    }

    /// <summary>Идентификаторы в Telegram бывают длиннее 52 бит — число терять нельзя, нужна строка.</summary>
    private static string Строкой(JsonNode? узел) => узел switch
    {
        JsonValue з when з.TryGetValue<string>(out string? т) => т,
        JsonValue з when з.TryGetValue<long>(out long ц) => ц.ToString(CultureInfo.InvariantCulture),
        _ => узел?.ToJsonString() ?? string.Empty,
    };
}
