using System.Text.Json;
using System.Text.Json.Serialization;

namespace CybeRio.Data.Открытие;

/// <summary>База в списке недавних.</summary>
/// <param name="Сразу">Открывать её при запуске, не спрашивая.</param>
public sealed record НедавняяБаза(string Путь, string Имя, DateTimeOffset Открывалась, bool Демо = false, bool Сразу = false)
{
    [JsonIgnore] public bool Найдена => File.Exists(Путь);
    [JsonIgnore] public string Папка => Path.GetDirectoryName(Путь) ?? string.Empty;
}

/// <summary>Список недавних баз — файл в папке профиля, последние сверху.</summary>
public sealed class СписокБаз(string? файл = null)
{
    /// <summary>Файл списка.</summary>
    public string Файл { get; } = файл ?? ГдеХранить("базы.json");

    /// <summary>Папка программы в профиле пользователя.</summary>
    public static string ПапкаПрофиля()
    {
        string папка = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Домашние финансы");
        Directory.CreateDirectory(папка);
        return папка;
    }

    /// <summary>Путь файла программы в папке профиля (рядом со списком баз).</summary>
    public static string ГдеХранить(string имяФайла) => Path.Combine(ПапкаПрофиля(), имяФайла);

    public List<НедавняяБаза> Прочитать()
    {
        try { return File.Exists(Файл) ? JsonSerializer.Deserialize<List<НедавняяБаза>>(File.ReadAllText(Файл)) ?? [] : []; }
        catch (Exception е) when (е is IOException or JsonException or UnauthorizedAccessException) { return []; }
    }

    private void Записать(List<НедавняяБаза> базы)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Файл))!);
        File.WriteAllText(Файл, JsonSerializer.Serialize(базы));
    }

    private static bool Тот(НедавняяБаза б, string путь) =>
        string.Equals(Path.GetFullPath(б.Путь), Path.GetFullPath(путь), StringComparison.OrdinalIgnoreCase);

    /// <summary>Запоминает открытую базу; <paramref name="подвинуть"/> — поднять её наверх.</summary>
    public void Запомнить(string путь, string имя, bool подвинуть = true)
    {
        var базы = Прочитать();
        int где = базы.FindIndex(б => Тот(б, путь));
        var база = где >= 0 ? базы[где] with { Имя = имя, Открывалась = DateTimeOffset.Now }
            : new НедавняяБаза(Path.GetFullPath(путь), имя, DateTimeOffset.Now);
        if (где >= 0 && !подвинуть) базы[где] = база;
        else
        {
            if (где >= 0) базы.RemoveAt(где);
            базы.Insert(0, база);
        }
        Записать(базы);
    }

    /// <summary>Убирает базу из списка; файл не трогается.</summary>
    public void Забыть(string путь)
    {
        var базы = Прочитать();
        if (базы.RemoveAll(б => Тот(б, путь)) > 0) Записать(базы);
    }

    /// <summary>Сдвигает базу на <paramref name="направление"/> мест (минус — выше).</summary>
    public void Переставить(string путь, int направление)
    {
        var базы = Прочитать();
        int где = базы.FindIndex(б => Тот(б, путь)), куда = где + направление;
        if (где < 0 || куда < 0 || куда >= базы.Count) return;
        (базы[где], базы[куда]) = (базы[куда], базы[где]);
        Записать(базы);
    }

    /// <summary>Открывать ли базу при запуске; отмеченной может быть только одна.</summary>
    public void Открывать(string путь, bool сразу)
    {
        var базы = Прочитать().Select(б => б with { Сразу = Тот(б, путь) ? сразу : б.Сразу && !сразу }).ToList();
        Записать(базы);
    }

    /// <summary>База, которую открывать при запуске, если отмечена.</summary>
    public НедавняяБаза? Сразу() => Прочитать().FirstOrDefault(б => б.Сразу);

    /// <summary>Добавляет в список базы из папки, которых в нём нет; возвращает их имена.</summary>
    public List<string> Подобрать(string папка)
    {
        if (!Directory.Exists(папка)) return [];
        var базы = Прочитать();
        var нашлись = Directory.EnumerateFiles(папка)
            .Where(ф => ПризнакиФайла.РасширениеНаше(ф) && !базы.Any(б => Тот(б, ф)))
            .Select(ф => new НедавняяБаза(Path.GetFullPath(ф), Path.GetFileNameWithoutExtension(ф), File.GetLastWriteTime(ф)))
            .ToList();
        if (нашлись.Count == 0) return [];
        базы.AddRange(нашлись);
        Записать(базы);
        return нашлись.Select(б => б.Имя).ToList();
    }
}
