using System;
using Avalonia;

namespace CybeRio.App.ViewModels;

/// <summary>Пункт списка групп с отступом по уровню вложенности.</summary>
public sealed record ПунктГруппы(Guid? Ид, string Название, int Уровень = 0, bool ЖдутСверки = false)
{
    /// <summary>
    /// Indent grows 14 px per nesting level; level 2 sits 28 px in.
    /// </summary>
    public Thickness Отступ => new(Уровень * 14d, 0, 0, 0);
}
