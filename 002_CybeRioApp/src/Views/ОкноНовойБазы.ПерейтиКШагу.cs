/*
 * Gives each window its own НовыйМенеджерVM and hands button clicks to Шагу, with the step read
 * from the clicked button's Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Мастер создания новой базы, шаг за шагом.
/// </summary>
public partial class ОкноНовойБазы : Window
{
    public ОкноНовойБазы()
    {
        InitializeComponent();
        DataContext = new НовыйМенеджерVM();
    }

    private void ПерейтиКШагу(object? sender, RoutedEventArgs e)
    {
        // Ignores clicks from anything but a Button whose Tag holds a Шаг.
        if (sender is Button { Tag: Шаг шаг })
            Шагу(шаг);
    }
}
