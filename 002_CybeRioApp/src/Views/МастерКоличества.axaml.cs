using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CybeRio.App.Views;

/// <summary>Мастер количества из примечания: выбор меры, отмеченные записи с найденным количеством и ценой, сводка, беда и отчёт.</summary>
public partial class МастерКоличества : UserControl
{
    public МастерКоличества() => InitializeComponent();

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
}
