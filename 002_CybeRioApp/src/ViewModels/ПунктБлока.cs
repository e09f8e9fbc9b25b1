/*
 * Holds a named entry with an explanation and an icon, plus an on/off flag that notifies bound
 * views whenever it changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CybeRio.App.ViewModels;

public sealed class ПунктБлока : ObservableObject
{
    private bool _включён;

    public ПунктБлока(string имя, string пояснение, Значок значок = null)
    {
        Имя         = имя;
        Пояснение   = пояснение;
        // A null icon argument falls back to the default Значки.Папка icon.
        Значок      = значок ?? Значки.Папка;
    }

    public string Имя { get; }
    public string Пояснение { get; }
    public Значок Значок { get; }

    public bool Включён { get => _включён; set => SetProperty(ref _включён, value); }
}
