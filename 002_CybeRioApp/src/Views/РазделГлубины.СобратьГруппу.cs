/*
 * Builds in code one bordered card for a group, whose content comes entirely from bindings to the
 * data context. A wrapping header row holds a toggle, the bound header, a total and a button, and
 * a horizontal list of items sits beneath it. The toggle, its icon and the item list all share the
 * "Раскрыт" property, so checking the toggle flips the icon and shows the list.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CybeRio.App.Views;

public partial class РазделГлубины : UserControl
{
    /// <summary>
    /// The returned border is the root, and all the bindings resolve against whatever data context
    /// the caller gives it.
    /// </summary>
    private Control СобратьГруппу()
    {
        var рамка = new Border
        {
            BorderThickness = new Thickness(1, 1, 1, 1),
            CornerRadius = new CornerRadius(9, 9, 9, 9),
            Padding = new Thickness(10, 7, 10, 2),
            Margin = new Thickness(0, 0, 0, 6),
        };
        // A dynamic resource lets the border colour follow runtime theme changes.
        рамка.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("Черта"));

        var стопка = new StackPanel();
        рамка.Child = стопка;

        var строка = new WrapPanel { Orientation = Orientation.Horizontal };
        стопка.Children.Add(строка);

        // Alpha zero makes the background fully transparent, so only the icon is visible.
        var переключатель = new ToggleButton
        {
            Padding = new Thickness(2, 2, 2, 2),
            MinHeight = 0,
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0, 0, 0, 0),
            Margin = new Thickness(0, 0, 6, 5),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // TwoWay writes each click back to "Раскрыт", which the icon converter and the item list
        // both read.
        переключатель.Bind(ToggleButton.IsCheckedProperty, new Binding("Раскрыт") { Mode = BindingMode.TwoWay });
        // Groups without items lose the toggle, but the list's visibility still depends only on
        // "Раскрыт".
        переключатель.Bind(Visual.IsVisibleProperty, new Binding("ЕстьТовары"));
        ToolTip.SetTip(переключатель, "Показать товары");

        var значок = new Значок { Размер = 16 };
        значок.Bind(Значок.ЧтоProperty, new Binding("Раскрыт") { Converter = ViewModels.Уголок.Значок });
        значок.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));
        переключатель.Content = значок;
        строка.Children.Add(переключатель);

        var заголовок = new ContentControl { VerticalAlignment = VerticalAlignment.Center };
        заголовок.Bind(ContentControl.ContentProperty, new Binding("Заголовок"));
        строка.Children.Add(заголовок);

        var сумма = new TextBlock
        {
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 10, 5),
            TextWrapping = TextWrapping.Wrap,
        };
        сумма.Classes.Add("слабо");
        сумма.Classes.Add("сумма");
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        строка.Children.Add(сумма);

        var кнопка = new Button
        {
            Content = "Открыть записи в реестре",
            Padding = new Thickness(10, 2, 10, 2),
            Margin = new Thickness(0, 0, 0, 5),
            VerticalAlignment = VerticalAlignment.Center,
        };
        кнопка.Click += КучаВРеестр;
        // The button shows only when "ЕстьЗаписи" is true, so it can only be clicked for groups
        // that have records.
        кнопка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЗаписи"));
        строка.Children.Add(кнопка);

        // The horizontal WrapPanel flows the items into rows, and the left margin of 26 indents
        // them under the toggle.
        var товары = new ItemsControl
        {
            Margin = new Thickness(26, 4, 0, 2),
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel { Orientation = Orientation.Horizontal }),
        };
        товары.Bind(ItemsControl.ItemsSourceProperty, new Binding("Товары"));
        товары.Bind(Visual.IsVisibleProperty, new Binding("Раскрыт"));
        стопка.Children.Add(товары);

        return рамка;
    }
}
