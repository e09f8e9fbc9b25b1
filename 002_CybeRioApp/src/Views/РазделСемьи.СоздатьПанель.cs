/*
 * Creates a new StackPanel, vertical by default, spacing children 8 units apart.
 */
using Avalonia.Controls;

namespace CybeRio.App.Views;

public partial class РазделСемьи : UserControl {
    private static StackPanel СоздатьПанель() {
        return new StackPanel {
            Spacing = 8.0
        };
    }
}
