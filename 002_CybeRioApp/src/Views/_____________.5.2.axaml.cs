using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using UserControl = Avalonia.Controls.UserControl;

namespace CybeRio.App.Views;

public partial class МастерВыписки : UserControl
{
    public МастерВыписки()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
