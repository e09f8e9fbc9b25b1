/*
 * Each button handler finds the row model bound to the clicked control and passes it to the
 * dialog's view model. Deleting takes two steps: a flag on the row asks for confirmation, and only
 * then does a second handler delete. A handler does nothing if the sender is not a control with a
 * row as its DataContext.
 */
using Avalonia.Interactivity;
using Avalonia.Controls;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class ДиалогСверкиПоВыписке : UserControl
{
    public ДиалогСверкиПоВыписке()
    {
        InitializeComponent(true);
    }

    /// <summary>
    /// Read from DataContext on every access, so it is null while the DataContext holds another
    /// type and the calls below are skipped.
    /// </summary>
    private СверкаПоВыпискеМодель? Модель => DataContext as СверкаПоВыпискеМодель;

    // Из кнопки — модель строки, к которой она принадлежит.
    private static СтрокаСверкиМодель? Строка(object? о) =>
        (о as Control)?.DataContext as СтрокаСверкиМодель;

    private void Записать(object? о, RoutedEventArgs а)
    {
        if (Строка(о) is { } с) Модель?.Записать(с);
    }

    private void Провести(object? о, RoutedEventArgs а)
    {
        if (Строка(о) is { } с) Модель?.Провести(с);
    }

    private void ПеренестиСюда(object? о, RoutedEventArgs а)
    {
        if (Строка(о) is { } с) Модель?.ПеренестиСюда(с);
    }

    private void НаДругой(object? о, RoutedEventArgs а)
    {
        if (Строка(о) is { } с) Модель?.НаДругой(с);
    }

    private void ВзятьСумму(object? о, RoutedEventArgs а)
    {
        if (Строка(о) is { } с) Модель?.ВзятьСумму(с);
    }

    private void ВзятьДату(object? о, RoutedEventArgs а)
    {
        if (Строка(о) is { } с) Модель?.ВзятьДату(с);
    }

    private void ВЛенту(object? о, RoutedEventArgs а)
    {
        if (Строка(о) is { } с) Модель?.ВЛенту(с);
    }

    /// <summary>
    /// This is the only handler that needs no row.
    /// </summary>
    private void ПоГалкам(object? о, RoutedEventArgs а) => Модель?.ВернутьсяКГалкам();

    private void СпроситьУдалить(object? о, RoutedEventArgs а)
    {
        // This only sets the row's confirmation flag; nothing is deleted until Удалить runs.
        if (Строка(о) is { } с) с.СпрашиваемУдалить = true;
    }

    private void НеУдалять(object? о, RoutedEventArgs а)
    {
        if (Строка(о) is { } с) с.СпрашиваемУдалить = false;
    }

    private void Удалить(object? о, RoutedEventArgs а)
    {
        if (Строка(о) is { } с) Модель?.Удалить(с);
    }
}
