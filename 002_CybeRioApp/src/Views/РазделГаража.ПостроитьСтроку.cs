/*
 * Builds one row of the garage list in code instead of XAML: an outer Border holding a two-row,
 * three-column Grid of a badge, title, amount and date line. Every text, visibility and class
 * binding is by property name, so it resolves against whatever item object becomes the row's
 * DataContext. Style classes switch on and off from bound boolean values.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using static CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

public partial class РазделГаража : UserControl
{
    // Строка списка: значок гаража, название с пометкой, сумма справа
    // и строка срока под ними
    internal static Control ПостроитьСтроку()
    {
        // The outer Border always carries "строка" and gains "архивная" only while the item's
        // Архивная value is true, so styles keyed on that class apply per item.
        var строка = new Border();
        строка.Classes.Add("строка");
        строка.BindClass("архивная", new Binding("Архивная"), null);

        // Column 0 is a fixed 34 px slot for the 26 px badge, column 1 takes the remaining width
        // so the title can trim with an ellipsis, and column 2 sizes to the amount.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(34, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto),
            },
            RowDefinitions = new RowDefinitions
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
            },
        };
        строка.Child = сетка;

        var подложка = new Border
        {
            Width = 26,
            Height = 26,
            CornerRadius = new CornerRadius(7),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        // Spanning both rows centres the badge against the title and date lines together.
        Grid.SetRowSpan(подложка, 2);
        // A resource observable keeps the brush updated if the resource changes later, unlike a
        // one-time lookup.
        подложка.Bind(Border.BackgroundProperty, подложка.GetResourceObservable("ФонГруппы"));
        var значок = new Значок
        {
            Размер = 15,
            Что = Рельса.Гараж,
        };
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("Акцент"));
        подложка.Child = значок;
        сетка.Children.Add(подложка);

        var заголовок = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
        };
        Grid.SetColumn(заголовок, 1);
        var название = new TextBlock
        {
            FontSize = 13.5,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        заголовок.Children.Add(название);
        var пометка = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
        };
        пометка.Bind(TextBlock.TextProperty, new Binding("Госномер"));
        пометка.Classes.Add("тускло");
        заголовок.Children.Add(пометка);
        сетка.Children.Add(заголовок);

        var сумма = new TextBlock();
        Grid.SetColumn(сумма, 2);
        сумма.Bind(TextBlock.TextProperty, new Binding("Пробег"));
        сумма.Classes.Add("число");
        сетка.Children.Add(сумма);

        var срок = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetRow(срок, 1);
        Grid.SetColumn(срок, 1);
        // Spanning columns 1 and 2 gives the date line the width under both title and amount.
        Grid.SetColumnSpan(срок, 2);
        срок.Bind(TextBlock.TextProperty, new Binding("Срок"));
        // When ЕстьСрок is false the hidden text leaves the Auto second row at zero height, so the
        // row shrinks to one line.
        срок.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСрок"));
        срок.Classes.Add("когда");
        // "скоро" and "пора" are toggled independently, so both can be set at once.
        срок.BindClass("скоро", new Binding("Скоро"), null);
        срок.BindClass("пора", new Binding("Пора"), null);
        сетка.Children.Add(срок);

        return строка;
    }
}
