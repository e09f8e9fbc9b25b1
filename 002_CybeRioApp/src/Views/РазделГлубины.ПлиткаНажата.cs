using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Глубина: плитка со значком, название, итог.
/// Нажатие на плитку — кисть берёт её смысл.
/// </summary>
public partial class РазделГлубины : UserControl
{
    public РазделГлубины()
    {
        InitializeComponent();
    }

    private void ПлиткаНажата(object? sender, TappedEventArgs e)
    {
        // The tile carries the row, while the section itself carries the main screen model; if
        // either type differs, the tap does nothing.
        if (sender is Control { DataContext: РазделСтрокаВитрины строка })
            (DataContext as ГлавнаяВитрина)?.Взять(строка);
    }
}
