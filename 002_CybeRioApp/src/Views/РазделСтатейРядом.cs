/*
 * A user control whose constructor loads its XAML and wires the chart's bar-selection event to the
 * model. Every action goes through the DataContext cast to the view model, so the handlers do
 * nothing while the DataContext is null or of another type. On size changes the grid is rebuilt,
 * but only when the width crosses 860. Narrow widths stack the list above the right-hand content.
 * Wide widths use three columns with a visible divider.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Таблица статей-рядом: периоды в строках, статьи в столбцах, значения внутри. Щелчок по
/// клетке открывает её срез; щелчок по столбику графика открывает период и статью.
/// </summary>
public partial class РазделСтатейРядом : UserControl
{
    /// <summary>
    /// Ниже этой ширины список статей переносится над остальным содержимым —
    /// см. <see cref="Перекладка"/>.
    /// </summary>
    private const double ПорогУзкого = 860;

    /// <summary>
    /// Null until the first size change, so that first change always applies a layout, whichever
    /// side of the threshold it falls on.
    /// </summary>
    private bool? _узко;

    public РазделСтатейРядом()
    {
        AvaloniaXamlLoader.Load(this);
        // The event's tuple is passed to the model item by item, in order.
        this.FindControl<ГрафикСтатей>("График")!.СтолбикВыбран += (_, п) => Модель?.ОткрытьНаГрафике(п.Item1, п.Item2);
    }

    private СтатьиРядомМодель? Модель => DataContext as СтатьиРядомМодель;

    /// <summary>
    /// Окно узкое — левый список стоит над остальным содержимым; широкое — список остаётся
    /// в своём левом краю.
    /// </summary>
    public bool Узко => _узко == true;

    private void Перекладка(object? отправитель, SizeChangedEventArgs аргументы)
    {
        // A width of 859 gives narrow and 860 gives wide, because the comparison is strict.
        bool узко = аргументы.NewSize.Width < ПорогУзкого;
        // The grid is rebuilt only when the mode flips, not on every resize.
        if (_узко == узко)
        {
            return;
        }
        _узко = узко;

        var раскладка = this.FindControl<Grid>("Раскладка")!;
        var список = this.FindControl<Border>("Список")!;
        var черта = this.FindControl<Border>("Черта")!;
        var справа = this.FindControl<Panel>("Справа")!;

        if (узко)
        {
            раскладка.ColumnDefinitions = new ColumnDefinitions("*");
            раскладка.RowDefinitions = new RowDefinitions("Auto,*");
            Grid.SetColumn(список, 0);
            Grid.SetRow(список, 0);
            список.MaxHeight = 210;
            // The divider is hidden in narrow mode, so the list takes the divider's background as
            // the colour of its bottom border.
            список.BorderBrush = черта.Background;
            список.BorderThickness = new Thickness(0, 0, 0, 1);
            черта.IsVisible = false;
            Grid.SetColumn(справа, 0);
            Grid.SetRow(справа, 1);
        }
        else
        {
            раскладка.ColumnDefinitions = new ColumnDefinitions("250,Auto,*");
            раскладка.RowDefinitions = new RowDefinitions("*,Auto");
            Grid.SetColumn(список, 0);
            Grid.SetRow(список, 0);
            // Undoes the 210 height cap set in narrow mode.
            список.MaxHeight = double.PositiveInfinity;
            список.BorderThickness = new Thickness(0);
            черта.IsVisible = true;
            Grid.SetColumn(черта, 1);
            Grid.SetColumn(справа, 2);
            Grid.SetRow(справа, 0);
        }
    }

    private void ОткрытьКлетку(object? отправитель, TappedEventArgs аргументы)
    {
        // A cell carries its data in Tag, so a tap on a control without a cell tag is ignored.
        if (отправитель is Control контрол && контрол.Tag is КлеткаРядом клетка)
        {
            Модель?.Открыть(клетка);
        }
    }

    private void СброситьОтбор(object? о, RoutedEventArgs а)
    {
        (DataContext as СтатьиРядомМодель)?.Отбор.Сбросить();
    }

    private void ОтметитьКрупнейшие(object? отправитель, RoutedEventArgs аргументы)
    {
        Модель?.ОтметитьКрупнейшие();
    }

    private void СнятьВсе(object? отправитель, RoutedEventArgs аргументы)
    {
        Модель?.СнятьВсе();
    }

    private void ПоказатьЛиниями(object? отправитель, RoutedEventArgs аргументы)
    {
        if (Модель is { } модель)
        {
            модель.Линии = true;
        }
    }
}
