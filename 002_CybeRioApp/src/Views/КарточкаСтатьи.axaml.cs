using Avalonia.Controls;
using Avalonia.Interactivity;

namespace CybeRio.App.Views;

/// <summary>Карточка статьи: название, тип, место в дереве, сумма и мера по умолчанию, цвет и значок.</summary>
public partial class КарточкаСтатьи : UserControl
{
    public КарточкаСтатьи() => InitializeComponent();

    private ViewModels.КарточкаСтатьи? Модель => DataContext as ViewModels.КарточкаСтатьи;

    private void СнятьЦвет(object? о, RoutedEventArgs а) => Модель?.СнятьЦвет();

    private void СнятьЗначок(object? о, RoutedEventArgs а) => Модель?.СнятьЗначок();
}
