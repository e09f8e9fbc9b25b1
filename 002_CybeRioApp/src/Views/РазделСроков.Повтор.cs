/*
 * Avalonia user control whose constructor builds its XAML-declared content through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace CybeRio.App.Views;

public partial class РазделСроков : UserControl
{
    public РазделСроков()
    {
        InitializeComponent();
    }
}
