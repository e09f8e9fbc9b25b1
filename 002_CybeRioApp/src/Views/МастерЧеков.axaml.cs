using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CybeRio.App.Views;

/// <summary>Мастер загрузки чеков: выбор счёта, список чеков с позициями, беда и отчёт.</summary>
public partial class МастерЧеков : UserControl
{
    public МастерЧеков() => InitializeComponent();

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
}
