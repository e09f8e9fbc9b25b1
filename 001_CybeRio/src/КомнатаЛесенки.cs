using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

/// <summary>Описание комнаты-лесенки: число букв, коробка и ценники.</summary>
public sealed class КомнатаЛесенки
{
    [JsonPropertyName("буквы")] public int Буквы { get; set; } = 3;
    [JsonPropertyName("коробка")] public string Коробка { get; set; } = "";
    [JsonPropertyName("ценники")] public List<ЦенникЛесенки> Ценники { get; set; } = [];
}

/// <summary>Ценник лесенки: старт и цель, загадка необязательна.</summary>
public sealed class ЦенникЛесенки
{
    [JsonPropertyName("загадка")] public string? Загадка { get; set; }
    [JsonPropertyName("старт")] public string Старт { get; set; } = "";
    [JsonPropertyName("цель")] public string Цель { get; set; } = "";
}

/// <summary>Вердикт одного слова в лесенке.</summary>
public sealed class РезультатЛесенки
{
    public bool Ок;
    /// <summary>Слово, в которое в итоге упирается цепочка (если Ок).</summary>
    public string? Слово;
    /// <summary>True, когда цепочка довела до слова-цели.</summary>
    public bool Готов;
    /// <summary>Человеческое объяснение, почему получилось так.</summary>
    public string Почему;
}
