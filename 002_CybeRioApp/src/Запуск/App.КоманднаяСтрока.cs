using System.IO;
using System.Linq;

namespace CybeRio.App;

public partial class App
{
    /// <summary>
    /// Файл базы из командной строки: первый аргумент, который не ключ. Нет такого — null.
    /// </summary>
    public static string? ФайлИзКоманднойСтроки(string[]? аргументы)
    {
        var файл = аргументы?.FirstOrDefault(а => !string.IsNullOrWhiteSpace(а) && !а.StartsWith('-'));
        return файл is null ? null : Path.GetFullPath(файл);
    }
}
