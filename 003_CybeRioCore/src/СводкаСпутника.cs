using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CybeRio.Core;

/// <summary>
/// Сводка базы для телефона: деньги по счетам, сколько можно потратить, бюджет и последние записи.
/// Сохраняется и читается как JSON через системный сериализатор.
/// </summary>
public sealed record СводкаСпутника(string База, string Снято, DateTime СнятоUtc,
    string ДенегВсего, string БезЦены, List<СчётСводки> Деньги,
    string МожноСегодня, string МожноНеделя, string МожноМесяц, bool ПерерасходСегодня,
    string Бюджет, List<ЗаписьСводки> Последние)
{
    /// <summary>Сводка старше недели считается устаревшей.</summary>
    public bool Устарел(DateTime сейчасUtc) => сейчасUtc - СнятоUtc > TimeSpan.FromDays(7);

    // «есть» показывается только когда за этим стоит цифра, иначе Спутник врал бы обратным полюсом:
    // сказал бы, что сегодня нечего, когда он просто не знает.
    [JsonIgnore] public bool ЕстьИтог => ДенегВсего.Length > 0;
    /// <summary>
    /// Like ЕстьИтог, these flags are computed from stored fields and kept out of the JSON, so they
    /// are never written or read back.
    /// </summary>
    [JsonIgnore] public bool ЕстьБезЦены => БезЦены.Length > 0;
    [JsonIgnore] public bool ЕстьДеньги => Деньги.Count > 0;
    [JsonIgnore] public bool ЕстьМожно => МожноСегодня.Length > 0;
    [JsonIgnore] public bool ЕстьБюджет => Бюджет.Length > 0;
    [JsonIgnore] public bool ЕстьПоследние => Последние.Count > 0;

    private static readonly JsonSerializerOptions Настройки = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public string Сериализовать() => JsonSerializer.Serialize(this, Настройки);

    /// <summary>Пустой или битый текст — null, а не исключение.</summary>
    public static СводкаСпутника Разобрать(string текст)
    {
        if (string.IsNullOrWhiteSpace(текст)) return null;
        try
        {
            // Only JsonException becomes null, and other exceptions still propagate. The literal
            // text "null" also parses to null.
            return JsonSerializer.Deserialize<СводкаСпутника>(текст, Настройки);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

/// <summary>По одному счёту и по последней записи — каждая уезжает на телефон своими полями, а не
/// одной строкой.</summary>
public sealed record СчётСводки(string Название, string Остаток, bool Минус);

public sealed record ЗаписьСводки(string Когда, string Что, string Сумма, bool Расход);

/// <summary>Статья справочника: название и род платежа (приход/расход).</summary>
public sealed record СтатьяСпутника(string Название, bool Расход);

/// <summary>Магазин справочника: название и статья, к которой он относится.</summary>
public sealed record МагазинСпутника(string Название, string Статья);
