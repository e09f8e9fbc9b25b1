using System.Text.Json;
using System.Text.Json.Serialization;

namespace CybeRio.Головоломка;

/// <summary>Описание города: здания, украшения, холст, кот.</summary>
public sealed class Город
{
    static readonly JsonSerializerOptions Параметры = new()
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public static Город ИзJson(string json) =>
        JsonSerializer.Deserialize<Город>(json, Параметры)
        ?? throw new InvalidDataException("город.json пуст");

    /// <summary>Читает город из встроенного ресурса город.json.</summary>
    public static Город Встроенный()
    {
        using var поток = System.Reflection.Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("город.json")
            ?? throw new FileNotFoundException("нет ресурса город.json");
        using var чтение = new StreamReader(поток);
        return ИзJson(чтение.ReadToEnd());
    }

    [JsonPropertyName("холст")] public Холст Холст { get; set; } = new();
    [JsonPropertyName("лист")] public ЛистГорода Лист { get; set; } = new();
    [JsonPropertyName("дорога")] public ДорогаГорода Дорога { get; set; } = new();
    [JsonPropertyName("здания")] public List<Здание> Здания { get; set; } = new();
    [JsonPropertyName("площадка")] public Украшение Площадка { get; set; } = new();
    [JsonPropertyName("кот")] public МестоКота Кот { get; set; } = new();

    public Здание? ЗданиеПоId(string id) => Здания.FirstOrDefault(з => з.Id == id);
}

public sealed class Холст
{
    [JsonPropertyName("ширина")] public double Ширина { get; set; } = 980;
    [JsonPropertyName("высота")] public double Высота { get; set; } = 640;
}

public sealed class ЛистГорода
{
    [JsonPropertyName("контур")] public string Контур { get; set; } = "";
    [JsonPropertyName("слои")] public List<СлойГорода> Слои { get; set; } = new();
}

public sealed class ДорогаГорода
{
    [JsonPropertyName("обрезка")] public string Обрезка { get; set; } = "";
    [JsonPropertyName("слои")] public List<СлойГорода> Слои { get; set; } = new();
}

/// <summary>Здание: слои для каждого состояния, подпись и зона.</summary>
public sealed class Здание
{
    [JsonPropertyName("id")] public string Id { get; set; } = "";
    [JsonPropertyName("название")] public string Название { get; set; } = "";
    [JsonPropertyName("порядок")] public int Порядок { get; set; }
    [JsonPropertyName("глубина")] public double Глубина { get; set; }
    [JsonPropertyName("тон")] public string Тон { get; set; }
    [JsonPropertyName("печать")] public double[] Печать { get; set; }
    [JsonPropertyName("подпись")] public double[] Подпись { get; set; } = new double[2];
    [JsonPropertyName("зона")] public double[] Зона { get; set; } = new double[4];
    [JsonPropertyName("состояния")]
    public Dictionary<string, List<СлойГорода>> Состояния { get; set; } = new();

    public List<СлойГорода> Слои(string состояние) =>
        Состояния.TryGetValue(состояние, out var s) ? s
        : Состояния.Values.FirstOrDefault() ?? [];
}

/// <summary>Украшение: фигуры без подписей и их зона.</summary>
public sealed class Украшение
{
    [JsonPropertyName("слои")] public List<СлойГорода> Слои { get; set; } = new();
    [JsonPropertyName("зона")] public double[] Зона { get; set; } = new double[4];
}

public sealed class МестоКота
{
    [JsonPropertyName("x")] public double X { get; set; }
    [JsonPropertyName("y")] public double Y { get; set; }
    [JsonPropertyName("размер")] public double Размер { get; set; } = 62;
}

/// <summary>Слой данных: фигура <c>d</c> (fo/m к ней) или подпись: <c>текст</c> + <c>x</c>/<c>y</c>.</summary>
public sealed class СлойГорода
{
    [JsonPropertyName("w")] public double W { get; set; } = 2;
    [JsonPropertyName("d")] public string? D { get; set; }
    [JsonPropertyName("f")] public string? F { get; set; }
    [JsonPropertyName("fo")] public double? Fo { get; set; }
    [JsonPropertyName("s")] public string? S { get; set; }
    [JsonPropertyName("dash")] public double[]? Dash { get; set; }
    [JsonPropertyName("o")] public double? O { get; set; }
    [JsonPropertyName("текст")] public string? Текст { get; set; }
    [JsonPropertyName("x")] public double X { get; set; }
    [JsonPropertyName("y")] public double Y { get; set; }
    [JsonPropertyName("размер")] public double Размер { get; set; }
    [JsonPropertyName("жирный")] public bool Жирный { get; set; }
    [JsonPropertyName("m")] public double[]? M { get; set; }
    [JsonPropertyName("межбукв")] public double? Межбукв { get; set; }

    public bool ЭтоТекст => Текст is not null;
}
