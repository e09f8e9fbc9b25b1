using Avalonia.Controls;

namespace CybeRio.App.Views;

/// <summary>Карточка статьи: название, тип, место в дереве, сумма и мера по умолчанию, цвет и значок.</summary>
public partial class КарточкаСтатьи : UserControl
{
    public КарточкаСтатьи() => InitializeComponent();
}
