/*
 * Constructs an Avalonia user control and loads its XAML layout.
 */
using Avalonia.Controls;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    public РазделГлавной()
    {
        // Builds the control tree from the paired markup.
        InitializeComponent();
    }
}
