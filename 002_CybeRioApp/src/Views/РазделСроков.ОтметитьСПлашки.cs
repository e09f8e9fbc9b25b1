/*
 * Forwards a click's string Tag from the sending control to the top-level window's
 * MainWindowModel.ОтметитьСПлашки.
 */
using Avalonia.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделСроков : UserControl
{
    private void ОтметитьСПлашки(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Silently ignores non-Control senders, non-string Tags, a missing top level, or another
        // DataContext type.
        if (sender is Control c && c.Tag is string тема)
            (TopLevel.GetTopLevel(this)?.DataContext as MainWindowModel)?.ОтметитьСПлашки(тема);
    }
}
