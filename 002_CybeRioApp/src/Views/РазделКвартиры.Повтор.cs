/*
 * Avalonia user control whose constructor only builds its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКвартиры : UserControl
{
    public РазделКвартиры()
    {
        // Creates the child controls declared in the markup.
        InitializeComponent();
    }
}
