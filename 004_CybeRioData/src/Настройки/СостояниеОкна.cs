using System.Text.Encodings.Web;
using System.Text.Json;

using CybeRio.Data.Открытие;

namespace CybeRio.Data.Настройки;

/// <summary>Состояние окна программы: развёрнуто ли, где находится и каков размер.</summary>
public sealed record СостояниеОкна(bool Развёрнуто, int X, int Y, double Ширина, double Высота);

/// <summary>Чтение и запись состояния окна в файл. Все ошибки (битый файл, нет прав,
/// нет дисплея на тестах) поглощены: окно не запоминается, и всё.</summary>
public static class ОкноПрограммы
{
    /// <summary>Имя файла состояния основного окна.</summary>
    private const string ИмяФайла = "окно.json";

    /// <summary>Имя файла состояния окна выбора базы.</summary>
    public const string ФайлВыбораБазы = "окно-выбора.json";

    /// <summary>Читает состояние окна; null, если его ещё не запоминали или файл
    /// недоступен. Имя файла передаётся отдельно, чтобы у разных окон было своё:
    /// выбора базы и основного.</summary>
    public static СостояниеОкна? Прочитать(string имяФайла = ИмяФайла)
    {
        // Every failure, including a corrupt or unreadable file, ends in null, so the caller falls
        // back to default placement and this method never throws.
        try
        {
            string путь = СписокБаз.ГдеХранить(имяФайла);
            return File.Exists(путь)
                ? JsonSerializer.Deserialize<СостояниеОкна>(File.ReadAllText(путь))
                : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Запоминает состояние окна в файл; молча игнорируется при ошибке.</summary>
    public static void Записать(СостояниеОкна состояние, string имяФайла = ИмяФайла)
    {
        try
        {
            string путь = СписокБаз.ГдеХранить(имяФайла);
            // WriteAllText fails if the folder does not exist yet, so it is created first; this is
            // harmless when the folder already exists.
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
}
