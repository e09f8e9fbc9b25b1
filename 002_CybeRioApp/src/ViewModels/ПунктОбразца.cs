using System.IO;
using System.Net.Http;
using CommunityToolkit.Mvvm.Input;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Пункт списка предустановленных моделей.</summary>
public sealed record ПунктОбразца(string Имя, string Путь)
{
    /// <summary>Краткая подпись: имя и папка.</summary>
    public string Подпись => $"{Имя}   ·   {Path.GetDirectoryName(Путь)}";
}
