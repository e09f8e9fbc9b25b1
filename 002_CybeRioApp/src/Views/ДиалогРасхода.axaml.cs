using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CybeRio.App.Views;

/// <summary>Карточка расхода (<see cref="ViewModels.ВводРасхода"/>): кнопки карточки — команды её модели.</summary>
public partial class ДиалогРасхода : UserControl
{
    public ДиалогРасхода() => AvaloniaXamlLoader.Load(this);
}
