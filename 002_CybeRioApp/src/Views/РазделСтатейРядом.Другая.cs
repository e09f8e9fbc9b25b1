/*
 * Avalonia user control whose constructor builds its layout from markup via InitializeComponent.
 */
using Avalonia.Controls;

namespace CybeRio.App.Views;

public partial class РазделСтатейРядом : UserControl
{
    public РазделСтатейРядом() => InitializeComponent();
}
