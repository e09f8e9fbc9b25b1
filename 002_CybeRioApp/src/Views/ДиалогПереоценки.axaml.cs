using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CybeRio.App.Views;

/// <summary>Карточка переоценки счёта или сверки с брокером (<see cref="ViewModels.ВводПереоценки"/>).</summary>
public partial class ДиалогПереоценки : UserControl
{
    public ДиалогПереоценки() => AvaloniaXamlLoader.Load(this);
}
