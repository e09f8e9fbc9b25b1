using System.Reflection;

namespace CybeRio.Core;

/// <summary>
/// Имя приложения, строка версии и подпись «Название Версия».
/// Версия берётся из атрибутов сборки.
/// </summary>
public static class ОПрограмме
{
    /// <summary>Имя на случай, если бренд не задан.</summary>
    public const string ИмяПоУмолчанию = "Домашние финансы";

    /// <summary>Информационная версия сборки без метаданных сборки (<c>+…</c>) — напр. <c>2.0.1</c>.</summary>
    public static string Версия =>
        typeof(ОПрограмме).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion.Split('+')[0]
        ?? typeof(ОПрограмме).Assembly.GetName().Version?.ToString(3)
        ?? "2.0";

    /// <summary>Только номер версии, без имени программы.</summary>
    public static string Номер => Версия.Split(' ', '·')[0];

    /// <summary>Название программы из брендинга.</summary>
    public static string Название => Бренд.Текущий?.Программа ?? ИмяПоУмолчанию;

    /// <summary>«Название 1.2.3» (с версией).</summary>
    public static string Подпись => Название + " " + Версия;
}
