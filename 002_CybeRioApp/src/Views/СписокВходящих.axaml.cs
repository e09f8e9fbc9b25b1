using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Список файлов, пришедших со спутника; что делать со строкой, решает окно, что его показало.</summary>
public partial class СписокВходящих : UserControl
{
    public СписокВходящих() => InitializeComponent();

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

    /// <summary>Строку отдают в разбор.</summary>
    public Action<СтрокаВходящего>? РазобратьСтроку { get; set; }

    /// <summary>Строку убирают из очереди.</summary>
    public Action<СтрокаВходящего>? УбратьСтроку { get; set; }

    private void Разобрать(object? о, RoutedEventArgs а)
    {
        if ((о as Control)?.Tag is СтрокаВходящего строка) РазобратьСтроку?.Invoke(строка);
    }

    private void Убрать(object? о, RoutedEventArgs а)
    {
        if ((о as Control)?.Tag is СтрокаВходящего строка) УбратьСтроку?.Invoke(строка);
    }
}
