using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CybeRio.App.Views;

/// <summary>Карточка перевода между своими счетами (<see cref="ViewModels.ВводПеревода"/>).</summary>
public partial class ДиалогПеревода : UserControl
{
    public ДиалогПеревода() => AvaloniaXamlLoader.Load(this);
}
