/*
 * Avalonia user control whose constructor loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace CybeRio.App.Views;

public partial class РазделПрогноза : UserControl
{
    public РазделПрогноза()
    {
        // Named child controls stay unset until this runs.
        InitializeComponent();
    }
}
