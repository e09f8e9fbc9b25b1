/*
 * A report section control whose constructor handles double-taps: when the tapped element carries
 * a СтатьяПотока and the control's own context is an ОтчётМодель, it invokes ПоказатьСтатью with
 * that item's Ид and the model's Отрезок. ПостроитьСтроку builds one three-column row in code,
 * with every binding resolved against the row's inherited DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделОтчёта : UserControl
{
    public РазделОтчёта()
    {
        InitializeComponent();
        // Двойной щелчок по строке статьи — её записи за отрезок отчёта в ленте.
        DoubleTapped += (_, е) =>
        {
            // Source is the element actually tapped, so its DataContext is the item of the row it
            // belongs to; if either type check fails, or ПоказатьСтатью is unset, the tap does
            // nothing.
            if ((е.Source as Control)?.DataContext is CybeRio.Data.СтатьяПотока статья && DataContext is ОтчётМодель м)
                м.ПоказатьСтатью?.Invoke(статья.Ид, м.Отрезок, false);
        };
    }

    private static Control ПостроитьСтроку()
    {
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,150"),
            Margin = new Thickness(0, 3, 0, 3),
        };

        var название = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(название, 0);
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        // ЭтоИтог feeds the same converter here and on the amount, so a total row is weighted
        // consistently in both places.
        название.Bind(TextBlock.FontWeightProperty, new Binding("ЭтоИтог") { Converter = Жирность.Шрифта });
        строка.Children.Add(название);

        var пояснение = new TextBlock
        {
            FontSize = 11,
            Margin = new Thickness(12, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
        };
        Grid.SetColumn(пояснение, 1);
        пояснение.Classes.Add("тускло");
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        пояснение.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПояснение"));
        строка.Children.Add(пояснение);

        var сумма = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        Grid.SetColumn(сумма, 2);

        // The "≈ " prefix sits left of the amount inside the right-aligned stack and appears only
        // while Приблизительно is true.
        var приблизительно = new TextBlock { Text = "≈ " };
        приблизительно.Classes.Add("число");
        приблизительно.Classes.Add("тускло");
        приблизительно.Bind(Visual.IsVisibleProperty, new Binding("Приблизительно"));
        сумма.Children.Add(приблизительно);

        var значение = new TextBlock();
        значение.Bind(TextBlock.TextProperty, new Binding("СуммаТекстом"));
        значение.Classes.Add("число");
        значение.Classes.Add("сумма");
        значение.Bind(TextBlock.FontWeightProperty, new Binding("ЭтоИтог") { Converter = Жирность.Шрифта });
        сумма.Children.Add(значение);

        строка.Children.Add(сумма);
        return строка;
    }
}
