/*
 * Code-behind of the sheet screen. It sets up shortcuts and forwards Enter on a day cell and
 * week-card selection to ДниМодель. It also rebuilds the flow tree from the model and aligns the
 * week cards to the last Monday among the day cells.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Экран листа: ДДС-таблица крупно, воронка отчёта — в компактной рябинке над ней.
/// </summary>
public partial class ВидЛист : UserControl
{
    public ВидЛист()
    {
        InitializeComponent();
        // Runs once at construction, so the week cards match the cells before any update event
        // arrives.
        ЯчейкиОбновлены(null, System.EventArgs.Empty);
        this.Шорткат(Клавиша.F, Клавиша.NumPadSubtract, ОткрытьФильтры);
        this.Шорткат(Клавиша.M, Клавиша.Multiply, () => ПереключитьПоток());
    }

    // Enter открывает отработанную ячейку дня; пустую — новую запись с этой датой.
    private void ОткрытьЯчейку(object? отправитель, KeyEventArgs аргументы)
    {
        // Only Enter on a control whose data context is a day cell is handled; all other keys pass
        // through.
        if (!ТаблицаОтчёта.Нажат(аргументы, Клавиша.Enter) ||
            (аргументы.Source as Control)?.DataContext is not ЯчейкаДней ячейка) return;
        аргументы.Handled = true;
        if (DataContext is ДниМодель модель) модель.Открыть(ячейка);
    }

    /// <summary>День-понедельник приедет явной командой по дате.</summary>
    private void КарточкиНеделиВыбраны(object? отправитель, SelectionChangedEventArgs аргументы) =>
        (DataContext as ДниМодель)?.ПоказатьНеделю(КарточкиНедели.SelectedIndex);

    private void ОбновитьПоток(object? отправитель, RoutedEventArgs аргументы)
    {
        // The roots are cleared first, so they are never duplicated; without a ДниМодель the tree
        // stays empty.
        Поток.Roots.Clear();
        if (DataContext is ДниМодель модель)
            Поток.Roots.AddRange(модель.РаскрытьПоток(null, НаСторонуПоток.Корень));
    }

    private void ЯчейкиОбновлены(object? отправитель, System.EventArgs аргументы)
    {
        // Последний понедельник — для LastIndexOf на не-монотонном массиве
        int? пнИндекс = null;
        if (ТаблицаДней.Ячейки is { Length: > 0 } все)
        {
            int лучший = 3;  // сдвиг группы WPF для понедельника (Sun=4,Mon=3,…,Sat=5)
            for (int i = 0; i < все.Length; i++)
            {
                // Maps DayOfWeek to Monday 0 through Sunday 6; for example, Sunday (0) becomes 6.
                int день = ((int)все[i].Дата.DayOfWeek + 6) % 7;
                // The index keeps being overwritten, so it ends at the last Monday.
                if (день == 0) { лучший = день; пнИндекс = i; }
            }
        }
        // Snap points are regular only when there is no Monday. Alignment is Near when the Monday
        // is not the first cell, and without a Monday the selection is cleared to -1.
        КарточкиНедели.AreHorizontalSnapPointsRegular =
            КарточкиНедели.AreVerticalSnapPointsRegular = пнИндекс is null;
        КарточкиНедели.HorizontalSnapPointsAlignment = пнИндекс is { } и && и > 0
            ? ScrollSnapPointsAlignment.Near : ScrollSnapPointsAlignment.Far;
        КарточкиНедели.SelectedIndex = пнИндекс ?? -1;
    }
}
