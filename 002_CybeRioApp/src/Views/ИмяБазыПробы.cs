using System.IO;

namespace CybeRio.App.Views;

/// <summary>Имя базы пробы DeX: хранится меткой в папке пробы рядом с файлом базы.</summary>
public static class ИмяБазыПробы
{
    private static string Метка(string папка) => Path.Combine(папка, "имя.метка");

    /// <summary>Запомненное имя базы; нет метки или она пуста — null.</summary>
    public static string? Прочитать(string папка)
    {
        var путь = Метка(папка);
        if (!File.Exists(путь)) return null;
        var имя = File.ReadAllText(путь).Trim();
        return имя.Length == 0 ? null : имя;
    }

    /// <summary>Запомнить имя базы пробы.</summary>
    public static void Запомнить(string папка, string имя) => File.WriteAllText(Метка(папка), имя);
}
