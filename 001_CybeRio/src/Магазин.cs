using System.Text.Json;
using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

/// <summary>Игровой магазин: здание и комнаты, словари и разложение слов на слоги; плюс запись комнат в JSON.</summary>
public sealed class Магазин
{
    [JsonPropertyName("здание")] public ЗданиеИгры Здание { get; set; } = new();
    [JsonPropertyName("словарьСлогов")] public string СловарьСлогов { get; set; } = "";
    /// <summary>Ключ — количество букв, значение — слова через пробел.</summary>
    [JsonPropertyName("словариБукв")] public Dictionary<string, string> СловариБукв { get; set; } = [];
    [JsonPropertyName("комнаты")] public List<Уровень> Комнаты { get; set; } = [];

    /// <summary>
    /// Level files may contain comments and trailing commas.
    /// </summary>
    private static readonly JsonSerializerOptions Параметры = new() { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    /// <summary>Загрузка из json</summary>
    public static Магазин ИзJson(string json) => JsonSerializer.Deserialize<Магазин>(Тема.БезЗаметок(json), Параметры) ?? throw new InvalidDataException("магазин.json пуст");

    /// <summary>Встроенный магазин из ресурса</summary>
    public static Магазин Встроенный() => ИзJson(Тема.Ресурс("магазин.json"));

    private static readonly JsonSerializerOptions ДляJs = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    /// <summary>Комната «Склейки» в JSON</summary>
    public static string КомнатаJson(КомнатаСклейки к) => JsonSerializer.Serialize(к, ДляJs);

    /// <summary>Комната «Лесенки» в JSON</summary>
    public static string КомнатаJson(КомнатаЛесенки к) => JsonSerializer.Serialize(к, ДляJs);

    /// <summary>Слоги по словам: «я-бло-ко» через дефис</summary>
    public IReadOnlyDictionary<string, string[]> Слоги
        => _слоги ??= СловарьСлогов.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries)
            .ToDictionary(w => w.Replace("-", ""), w => w.Split('-'));
    private Dictionary<string, string[]>? _слоги;

    private Dictionary<int, HashSet<string>>? _слова;
    /// <summary>Словарь по числу букв — для «Лесенок»</summary>
    public IReadOnlySet<string> Слова(int букв)
    {
        // The split is lazy and done once. Keys must be integer strings, or int.Parse throws.
        _слова ??= СловариБукв.ToDictionary(p => int.Parse(p.Key), p => p.Value.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries).ToHashSet());
        // An unknown length gives an empty set, so every move on such a board is rejected.
        return _слова.TryGetValue(букв, out var с) ? с : [];
    }

    public ПолеСклейки ПолеСклейки(Уровень к) => new(к.Склейка ?? throw new ArgumentException(к.Id + ": не комната «Склейки»"), Слоги);
    /// <summary>
    /// The dictionary is picked by the room's word length, so only words of that length can appear.
    /// </summary>
    public ПолеЛесенки ПолеЛесенки(Уровень к) => new(к.Лесенка ?? throw new ArgumentException(к.Id + ": не комната «Лесенки»"), Слова(к.Лесенка.Буквы));
}
