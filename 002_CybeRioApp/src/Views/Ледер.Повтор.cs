using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Ледер: видно, кто с кем в одной группе — и кого ещё не указали ни разу.
/// </summary>
public partial class Ледер : UserControl
{
    /// <summary>
    /// Only loads the XAML layout; this file adds no behaviour.
    /// </summary>
    public Ледер() => InitializeComponent();
}
