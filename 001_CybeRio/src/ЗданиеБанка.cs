/*
 * Builds the puzzle bank, a building plus its rooms, from JSON text that first passes through
 * Тема.БезЗаметок and is then read with options that skip comments and allow trailing commas. It
 * can also write a single vault room back out as JSON.
 */
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

/// <summary>Здание банка головоломок.</summary>
public sealed class ЗданиеБанка : ЗданиеИгры
{
}

/// <summary>Банк головоломок: здание и полный состав комнат.</summary>
public sealed class Банк
{
    [JsonPropertyName("здание")]
    public ЗданиеБанка Здание { get; set; } = new();

    [JsonPropertyName("комнаты")]
    public List<Уровень> Комнаты { get; set; } = new();

    /// <summary>
    /// If deserialization gives null, for example for the text "null", an InvalidDataException is
    /// thrown, so callers never get a null bank.
    /// </summary>
    public static Банк ИзJson(string json) =>
        JsonSerializer.Deserialize<Банк>(Тема.БезЗаметок(json), Параметры)
        ?? throw new InvalidDataException("банк.json пуст");

    public static Банк Встроенный() => ИзJson(Тема.Ресурс("банк.json"));

    /// <summary>Комната как банк.json-объект</summary>
    public static string КомнатаJson(КомнатаХранилища к) => JsonSerializer.Serialize(к,
        new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

    /// <summary>
    /// Only ИзJson uses these options; КомнатаJson builds its own.
    /// </summary>
    private static readonly JsonSerializerOptions Параметры = new()
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };
}
