using Avalonia;

namespace CybeRio.App.ViewModels;

/// Одна строка сведений о движении — пара «подпись –
/// значение», «Жирная» — итоговые строки,
/// «Минус» — у сумм расхода.
/// «Часть» — строка-часть, она рисуется с отступом.
public sealed record СведениеДвижения(
    string Подпись, string Значение,
    bool Жирная = false, bool Минус = false,
    bool Часть = false)
{
    /// <summary>
    /// Part rows get a 14-unit left inset; other rows get zero thickness.
    /// </summary>
    public Thickness Отступ => Часть ? new Thickness(14, 0, 0, 0) : default;
}
