using System.Text.Json;
using CybeRio.Data.Настройки;

namespace CybeRio.App;

/// <summary>Своя гамма в файле «имя.гамма.json»: имя и три семени.</summary>
public static class ФайлГаммы
{
    private sealed record Запись(string Имя, string Акцент, string Фон, string Расход);

    /// <summary>Имя и семена из файла; <c>null</c>, если файл не читается или цвета в нём негодные.</summary>
    public static (string Имя, СеменаГаммы Семена)? Прочитать(string путь)
    {
        try
        {
            var з = JsonSerializer.Deserialize<Запись>(File.ReadAllText(путь));
            var семена = new СеменаГаммы(з?.Акцент!, з?.Фон!, з?.Расход!);
            return з is not null && семена.Годные ? (з.Имя, семена) : null;
        }
        catch (Exception ошибка) when (ошибка is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public static void Записать(string путь, string имя, СеменаГаммы семена) =>
        File.WriteAllText(путь, JsonSerializer.Serialize(new Запись(имя, семена.Акцент, семена.Фон, семена.Расход),
            new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
}
