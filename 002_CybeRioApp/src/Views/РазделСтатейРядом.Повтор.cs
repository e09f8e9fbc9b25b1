using Avalonia.Controls;

namespace CybeRio.App.Views;

public partial class РазделСтатейРядом : UserControl
{
}
