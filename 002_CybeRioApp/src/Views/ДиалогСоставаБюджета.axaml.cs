/*
 * Code-behind of the budget composition dialog. Its two buttons call СнятьВсе and КакВначале on
 * the ВыборСостава data context and do nothing when the context is of another type.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Окно состава бюджета: отметки статей, доходов и проектов.</summary>
public partial class ДиалогСоставаБюджета : UserControl
{
    public ДиалогСоставаБюджета() => InitializeComponent();

    private void СнятьВсе(object? отправитель, RoutedEventArgs аргументы) => (DataContext as ВыборСостава)?.СнятьВсе();

    private void КакВначале(object? отправитель, RoutedEventArgs аргументы) => (DataContext as ВыборСостава)?.КакВначале();
}
