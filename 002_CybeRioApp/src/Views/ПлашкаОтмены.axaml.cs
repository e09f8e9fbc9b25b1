using Avalonia.Controls;
using Avalonia.Interactivity;

using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Плашка «Отменить / Повторить» с крестиком, который её убирает.
/// </summary>
public partial class ПлашкаОтмены : UserControl
{
    public ПлашкаОтмены()
    {
        InitializeComponent();
    }

    /// <summary>Плашка только что сменилась — нажатие в этот момент игнорируется, чтобы не отменить
    /// не то действие.</summary>
    private bool Рано => (DataContext as ГлавнаяМодель)?.ПлашкаТолькоЧтоСменилась == true;

    /// <summary>
    /// Does nothing while the strip has only just changed, so a click aimed at the previous strip
    /// cannot undo a different action.
    /// </summary>
    private void ОтменитьПоследнее(object отправитель, RoutedEventArgs аргументы)
    {
        if (!Рано)
        {
            ОтменаВОкне.Отменить(this, ОткудаОтмена.Плашка);
        }
    }

    /// <summary>
    /// Same guard as for undo: a click landing right after the strip changes is dropped rather than
    /// redoing something else.
    /// </summary>
    private void ПовторитьОтменённое(object отправитель, RoutedEventArgs аргументы)
    {
        if (!Рано)
        {
            ОтменаВОкне.Повторить(this, ОткудаОтмена.Плашка);
        }
    }

    /// <summary>Крестик: убирает плашку.</summary>
    private void СкрытьПлашкуОтмены(object отправитель, RoutedEventArgs аргументы)
        => (DataContext as ГлавнаяМодель)?.СкрытьПлашкуОтмены();
}
