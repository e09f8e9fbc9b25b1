using Avalonia.Controls;

namespace CybeRio.App.Views;

public partial class ДиалогВклада : UserControl
{
    public ДиалогВклада() => InitializeComponent();

    /// <summary>
    /// Focuses the amount box by its XAML name; renaming it silently disables focusing.
    /// </summary>
    public void ЗабратьФокус() =>
        this.FindControl<TextBox>("ПолеСуммыВклада")?.Focus();
}
