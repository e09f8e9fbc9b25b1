/*
 * Builds one list row as a three-column grid with a rounded tile, a name and a number. Each shown
 * value is bound by path to the row's data context, and colours are taken from resources by key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделДела : UserControl
{
    /// <summary>Строка списка: плитка со значком или картинкой, название и число справа.</summary>
    private static Control ПостроитьСтрокуДела()
    {
        // Auto,*,Auto sizes the tile and the number to their content, so the name gets whatever
        // width is left.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 2, 0, 2),
        };

        var плитка = new Border
        {
            Width = 24,
            Height = 24,
            CornerRadius = new CornerRadius(6),
            ClipToBounds = true,
            Margin = new Thickness(0, 0, 8, 0),
        };
        Grid.SetColumn(плитка, 0);
        // A resource observable is used rather than a one-time lookup, so the background follows
        // later changes to the resource.
        плитка.Bind(Border.BackgroundProperty, плитка.GetResourceObservable("ФонПанели"));

        // A Panel stacks its children in the same cell, so the icon and the image overlap inside
        // the tile. Which one is seen depends only on their two visibility bindings.
        var содержимое = new Panel();
        плитка.Child = содержимое;

        var значок = new Значок { Размер = 14 };
        значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        значок.Bind(Visual.IsVisibleProperty, new Binding("БезКартинки"));
        значок.HorizontalAlignment = HorizontalAlignment.Center;
        значок.VerticalAlignment = VerticalAlignment.Center;
        содержимое.Children.Add(значок);

        var картинка = new Image();
        картинка.Bind(Image.SourceProperty, new Binding("Картинка"));
        // UniformToFill covers the whole 24×24 tile. Any overflow is cut off because the tile
        // clips to its bounds, including the rounded corners.
        картинка.Stretch = Stretch.UniformToFill;
        картинка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьКартинка"));
        содержимое.Children.Add(картинка);

        строка.Children.Add(плитка);

        var название = new TextBlock();
        Grid.SetColumn(название, 1);
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        название.FontSize = 12.5;
        название.VerticalAlignment = VerticalAlignment.Center;
        строка.Children.Add(название);

        var число = new TextBlock();
        Grid.SetColumn(число, 2);
        число.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        // No font or alignment is set here, so the look of the number comes from styles that match
        // this class.
        число.Classes.Add("число");
        строка.Children.Add(число);

        return строка;
    }
}
