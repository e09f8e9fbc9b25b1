/*
 * A user control whose code-behind turns row button clicks into calls on the panel's
 * СправкаПроекта view model, and builds one such row in code. The row pairs a wide, transparent
 * button with a smaller second button. The wide button lays out date, name, amount and an
 * explanation from the row item's properties. The second button appears only when МожноПровести is
 * true. Both buttons bind Tag to the row item, and that Tag is how each handler learns which
 * СтрокаВехи was clicked.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class ПанельПроекта : UserControl
{
    public ПанельПроекта() => InitializeComponent();

    /// <summary>
    /// Handlers read the milestone from the sender's Tag, which each row button binds to its own
    /// data context; a click on a control without such a Tag, or when the panel's DataContext is
    /// not СправкаПроекта, does nothing.
    /// </summary>
    private async void ОткрытьВеху(object? sender, RoutedEventArgs e)
    {
        if (sender is Control c && c.Tag is СтрокаВехи v
                                && DataContext is СправкаПроекта)
        {
            // Only the row's ОперацияИд and this control go to БыстраяЗапись.Править; the view
            // model is checked for its type but not otherwise used here.
            await БыстраяЗапись.Править(this, v.ОперацияИд);
        }
    }

    private async void ПровестиВеху(object? sender, RoutedEventArgs e)
    {
        if (sender is Control c && c.Tag is СтрокаВехи v
                                && DataContext is СправкаПроекта vm)
        {
            // Unlike opening, this hands the whole row item to the view model and awaits its
            // ВнестиПлатежAsync.
            await vm.ВнестиПлатежAsync(v);
        }
    }

    /// <summary>
    /// With a null or other DataContext the null-conditional call makes the click do nothing.
    /// </summary>
    private void ВРеестр(object? sender, RoutedEventArgs e) => (DataContext as СправкаПроекта)?.ПоказатьВРеестре();

    private Control ПостроитьСтрокуВехи()
    {
        // The star column gives the open button all remaining width, while the Auto column sizes
        // to the second button and shrinks to zero when that button is hidden.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 1, 0, 1),
        };

        var кнопкаОткрыть = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4, 3, 4, 3),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        Grid.SetColumn(кнопкаОткрыть, 0);
        кнопкаОткрыть.Click += ОткрытьВеху;
        // A Binding with no path binds to the DataContext itself, so Tag holds the row item the
        // handlers cast to СтрокаВехи.
        кнопкаОткрыть.Bind(Control.TagProperty, new Binding());
        кнопкаОткрыть.Bind(ToolTip.TipProperty, new Binding("Подсказка"));

        // Inner layout has a fixed 54-unit date column, a star column for the name and an Auto
        // column for the amount, plus a second row for the explanation.
        var содержимое = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("54,*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            ColumnSpacing = 8,
        };

        var дата = new TextBlock { FontSize = 12 };
        Grid.SetRow(дата, 0);
        Grid.SetColumn(дата, 0);
        дата.Bind(TextBlock.TextProperty, new Binding("ДатаТекст"));
        // BindClass adds the "минус" style class while ЭтоМинус is true and removes it when false;
        // null passes no anchor.
        дата.BindClass("минус", new Binding("ЭтоМинус"), null!);
        содержимое.Children.Add(дата);

        var название = new TextBlock
        {
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetRow(название, 0);
        Grid.SetColumn(название, 1);
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        содержимое.Children.Add(название);

        var сумма = new TextBlock();
        Grid.SetRow(сумма, 0);
        Grid.SetColumn(сумма, 2);
        сумма.Bind(TextBlock.TextProperty, new Binding("СуммаТекст"));
        сумма.Classes.Add("число");
        сумма.BindClass("приход", new Binding("ЭтоПриход"), null!);
        содержимое.Children.Add(сумма);

        var пояснение = new TextBlock { FontSize = 10 };
        Grid.SetRow(пояснение, 1);
        Grid.SetColumn(пояснение, 0);
        // Spanning two columns places the explanation under the date and name but never under the
        // amount.
        Grid.SetColumnSpan(пояснение, 2);
        пояснение.Classes.Add("тускло");
        пояснение.BindClass("минус", new Binding("ЭтоМинус"), null!);
        пояснение.TextTrimming = TextTrimming.CharacterEllipsis;
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        содержимое.Children.Add(пояснение);

        кнопкаОткрыть.Content = содержимое;
        строка.Children.Add(кнопкаОткрыть);

        var кнопкаПровести = new Button
        {
            Content = "Провести",
            Padding = new Thickness(8, 2, 8, 2),
            FontSize = 11,
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(кнопкаПровести, 1);
        кнопкаПровести.Click += ПровестиВеху;
        кнопкаПровести.Bind(Control.TagProperty, new Binding());
        кнопкаПровести.Bind(Visual.IsVisibleProperty, new Binding("МожноПровести"));
        // This tooltip is a fixed string, whereas the open button's tooltip comes from the item's
        // Подсказка.
        ToolTip.SetTip(кнопкаПровести, "Это уже случилось: запись войдёт в остатки и в «потрачено»");
        строка.Children.Add(кнопкаПровести);

        return строка;
    }
}
