using System;
using Avalonia.Input;

namespace CybeRio.App.Views;

/// <summary>Клавиша команд: Ctrl, а на macOS — Cmd. Сочетания и их подписи под неё.</summary>
public static class КлавишаКоманды
{
    private static readonly KeyModifiers Команда = OperatingSystem.IsMacOS() ? KeyModifiers.Meta : KeyModifiers.Control;

    /// <summary>Клавиша команд среди нажатых.</summary>
    public static bool Среди(KeyModifiers нажаты) => нажаты.HasFlag(Команда);

    /// <summary>Нажата одна клавиша команд, без прочих.</summary>
    public static bool Ровно(KeyModifiers нажаты) => нажаты == Команда;

    /// <summary>Повтор отменённого: Shift+Ctrl+Z, кроме macOS ещё Ctrl+Y.</summary>
    public static bool Повтор(Key клавиша, KeyModifiers нажаты) =>
        (клавиша == Key.Z && нажаты == (Команда | KeyModifiers.Shift))
        || (клавиша == Key.Y && нажаты == Команда && !OperatingSystem.IsMacOS());

    /// <summary>Подпись сочетания для этой системы: на macOS «Ctrl» пишется «Cmd».</summary>
    public static string Подпись(string клавиши) => OperatingSystem.IsMacOS() ? клавиши.Replace("Ctrl", "Cmd") : клавиши;
}
