/*
 * Holds a shared template that builds a fixed seven-column, six-row grid panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКалендаря : UserControl
{
    /// <summary>
    /// Each build runs the factory and makes a new grid; 7 × 6 gives 42 equal cells.
    /// </summary>
    private static readonly FuncTemplate<Panel?> ПанельДней = new(() => new UniformGrid
    {
        Columns = 7,
        Rows = 6
    });
}
