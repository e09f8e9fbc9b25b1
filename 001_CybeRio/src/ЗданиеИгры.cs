/*
 * Holds a building's floors and message texts as read from JSON, and builds display strings by
 * looking up a message key and substituting named placeholders in its text.
 */
using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

/// <summary>Здание игры: этажи и тексты сообщений.</summary>
public class ЗданиеИгры
{
    [JsonPropertyName("id")] public string Id { get; set; } = "";
    [JsonPropertyName("название")] public string Название { get; set; } = "";
    [JsonPropertyName("этажи")] public List<Этаж> Этажи { get; set; } = [];
    [JsonPropertyName("сообщения")] public Dictionary<string, string> Сообщения { get; set; } = [];
    [JsonPropertyName("план")] public string План { get; set; } = "План";
    [JsonPropertyName("кПлану")] public string КПлану { get; set; } = "К плану";
    [JsonPropertyName("какИграть")] public string КакИграть { get; set; } = "";

    /// <summary>
    /// Falls back to the key itself when no text is stored, so a missing entry shows its key rather
    /// than throwing.
    /// </summary>
    public string Сообщение(string ключ) => Сообщения.TryGetValue(ключ, out var с) ? с : ключ;
    public string Сообщение(string ключ, string имя, string значение) => Сообщение(ключ).Replace("{" + имя + "}", значение);
    /// <summary>
    /// Fills {звёзд} and {всего} in the зданиеПройдено text; for example, 3 and 5 replace those
    /// placeholders with "3" and "5".
    /// </summary>
    public string Поздравление(int звёзд, int всего)
        => Сообщение("зданиеПройдено").Replace("{звёзд}", звёзд.ToString()).Replace("{всего}", всего.ToString());
}
