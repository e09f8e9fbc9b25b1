/*
 * Builds TextBlock controls whose text comes from a binding on the inherited DataContext rather
 * than a fixed value.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>
/// Раздел «Календарь».
/// </summary>
public partial class РазделКалендаря : UserControl
{
    private static Control ПостроитьТекстСвойства(string путь)
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(путь)
        };
    }

    private static Control ПостроитьТусклыйМоноширинныйТекст()
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(),
            FontSize = 12,
            Classes = { "тускло" },
            FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace")
        };
    }
}
