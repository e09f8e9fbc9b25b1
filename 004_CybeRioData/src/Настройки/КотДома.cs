using System.Text.Encodings.Web;
using System.Text.Json;
using CybeRio.Data.Открытие;

namespace CybeRio.Data.Настройки;

/// <summary>Сохранённое головоломки «Кот дома»: тема («день», «ночь» или null — как в программе),
/// анимация, пройденные комнаты, рекорды ходов, показанные комнаты и отпертый замок.</summary>
public sealed record СостояниеКотаДома
{
    public string? Тема { get; init; }
    public bool Анимация { get; init; } = true;
    public List<string> Пройдено { get; init; } = [];
    public Dictionary<string, int> Рекорды { get; init; } = [];
    public List<string> Знакомые { get; init; } = [];
    public bool ЗамокОткрыт { get; init; }
}

/// <summary>
/// Головоломка «Кот дома» помнит своё на этом устройстве, для всех баз: файл рядом со списком
/// баз (<see cref="СписокБаз.ГдеХранить"/>). Ошибки чтения и записи поглощены: игра идёт без памяти.
/// </summary>
public static class КотДома
{
    private const string ИмяФайла = "кот-дома.json";

    /// <summary>Сохранённое; без файла или при ошибке — начальное.</summary>
    public static СостояниеКотаДома Прочитать()
    {
        try
        {
            string путь = СписокБаз.ГдеХранить(ИмяФайла);
            return File.Exists(путь)
                ? JsonSerializer.Deserialize<СостояниеКотаДома>(File.ReadAllText(путь)) ?? new()
                : new();
        }
        catch
        {
            return new();
        }
    }

    public static void Записать(СостояниеКотаДома состояние)
    {
        try
        {
            string путь = СписокБаз.ГдеХранить(ИмяФайла);
            Directory.CreateDirectory(Path.GetDirectoryName(путь)!);
            File.WriteAllText(путь, JsonSerializer.Serialize(состояние, new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            }));
        }
        catch
        {
        }
    }

    /// <summary>Комнаты уже показывались.</summary>
    public static void Познакомиться(string[] ids)
    {
        var с = Прочитать();
        Записать(с with { Знакомые = [.. с.Знакомые.Union(ids)] });
    }

    /// <summary>Рекорд комнаты: хранится наименьшее число ходов.</summary>
    public static void ЗаписатьРекорд(string id, int ходов)
    {
        var с = Прочитать();
        if (с.Рекорды.TryGetValue(id, out var был) && был <= ходов) return;
        с.Рекорды[id] = ходов;
        Записать(с);
    }

    /// <summary>Комната пройдена.</summary>
    public static void Отметить(string id)
    {
        var с = Прочитать();
        if (!с.Пройдено.Contains(id)) Записать(с with { Пройдено = [.. с.Пройдено, id] });
    }

    /// <summary>Стереть пройденные комнаты и рекорды; выбор темы, анимация, знакомые комнаты и замок остаются.</summary>
    public static void СтеретьОтметки() => Записать(Прочитать() with { Пройдено = [], Рекорды = [] });

    /// <summary>Замок на входе отперт: больше не спрашивается.</summary>
    public static void ОткрытьЗамок() => Записать(Прочитать() with { ЗамокОткрыт = true });
}
