using Avalonia.Controls;
using Avalonia.Interactivity;
using CybeRio.App;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

// Диалог поиска расхождения со счётом в банке. В нём сверяют с выпиской,
// отмечают галками, что записи видно в банке, и смотрят остаток, пока он
// не дойдёт до нуля.
public partial class ДиалогПоискаРасхождения : UserControl
{
    public ДиалогПоискаРасхождения()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null until a ПоискРасхожденияМодель is set as DataContext, so every handler does nothing
    /// before then.
    /// </summary>
    private ПоискРасхожденияМодель? Модель => DataContext as ПоискРасхожденияМодель;

    // Строка поиска — DataContext кнопки внутри её записи.
    private static СтрокаПоискаМодель? Строка(object? о) =>
        (о as Control)?.DataContext as СтрокаПоискаМодель;

    private void ПоФайлу(object? о, RoutedEventArgs а) => Модель?.СверитьПоФайлу();

    /// <summary>
    /// Clicks from outside a row template find no row and are ignored.
    /// </summary>
    private void ВЛенту(object? о, RoutedEventArgs а)
    {
        var строка = Строка(о);
        if (строка != null)
            Модель?.ВЛенту(строка);
    }

    /// <summary>
    /// The first Delete only raises the row's question flag, which swaps its buttons for the
    /// confirm pair; nothing is removed until the second Delete.
    /// </summary>
    private void СпроситьУдалить(object? о, RoutedEventArgs а)
    {
        var строка = Строка(о);
        if (строка != null) строка.СпрашиваемУдалить = true;
    }

    private void НеУдалять(object? о, RoutedEventArgs а)
    {
        var строка = Строка(о);
        // Clearing the flag brings back the list and Delete buttons.
        if (строка != null) строка.СпрашиваемУдалить = false;
    }

    private void Удалить(object? о, RoutedEventArgs а)
    {
        var строка = Строка(о);
        if (строка != null)
            Модель?.Удалить(строка);
    }
}
