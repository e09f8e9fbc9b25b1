/*
 * Builds, in code, the controls for a dialog that is itself loaded from XAML: plain captions, a
 * payment row and a list item with an optional round icon. Each builder returns a new control tree
 * whose bindings resolve against whatever data context it receives later. The payment row gets its
 * data from two places. Its fields bind to the row's item, and the amount's digit count binds to
 * the data context of the nearest enclosing UserControl.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.Services;
using CybeRio.App.Stores;

namespace CybeRio.App.Views;

public partial class ДиалогДохода : UserControl
{
    public ДиалогДохода()
    {
        // Loads the XAML markup paired with this class into this instance, so the declared content
        // exists once construction finishes.
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Shows the Название property of the current item. The next builder produces an identical
    /// control.
    /// </summary>
    private Control ПостроитьТекстЭлемента()
    {
        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding("Название"));
        return текст;
    }

    private Control ПостроитьТекстВыбранного()
    {
        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding("Название"));
        return текст;
    }

    private Control ПостроитьСтрокуОплаты()
    {
        // The columns "*,10,170" give the left part all leftover width, a fixed 10-pixel gap, and
        // a fixed 170-pixel column for the amount.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,10,170"),
            Margin = new Thickness(0, 6, 0, 0)
        };

        var левая = new StackPanel();
        Grid.SetColumn(левая, 0);
        строка.Children.Add(левая);

        var шапка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        левая.Children.Add(шапка);

        var подпись = new TextBlock();
        Grid.SetColumn(подпись, 0);
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        подпись.Classes.Add("подпись");
        шапка.Children.Add(подпись);

        var убрать = new Button();
        Grid.SetColumn(убрать, 1);
        убрать.Classes.Add("ссылка");
        убрать.Click += УбратьОплату;
        // A Binding with no path binds to the data context itself, so the button's Tag holds this
        // row's item and УбратьОплату can find it through the sender.
        убрать.Bind(Control.TagProperty, new Binding());
        убрать.Padding = new Thickness(4, 0, 4, 0);
        убрать.Margin = new Thickness(0, 0, 0, 4);
        ToolTip.SetTip(убрать, "Убрать этот счёт оплаты");
        убрать.Content = new TextBlock
        {
            Text = "убрать",
            FontSize = 11,
            TextDecorations = TextDecorations.Underline
        };
        шапка.Children.Add(убрать);

        var выбор = new ПолеВыбора();
        // The picker's own data context becomes the item's ВыборСчёта object, so its internal
        // bindings resolve against that object rather than the row.
        выбор.Bind(StyledElement.DataContextProperty, new Binding("ВыборСчёта"));
        левая.Children.Add(выбор);

        var правая = new StackPanel();
        Grid.SetColumn(правая, 2);
        строка.Children.Add(правая);

        var заголовокСуммы = new TextBlock { Text = "Сколько на него" };
        заголовокСуммы.Classes.Add("подпись");
        правая.Children.Add(заголовокСуммы);

        var сумма = new TextBox();
        // TwoWay writes typed text back into СуммаТекст, not just display it.
        сумма.Bind(TextBox.TextProperty, new Binding("СуммаТекст") { Mode = BindingMode.TwoWay });
        сумма.Height = 38;
        сумма.VerticalContentAlignment = VerticalAlignment.Center;
        // The source is the nearest ancestor UserControl rather than the row item, so the path
        // must start with DataContext to reach ЗнаковДенег.
        сумма.Bind(МаскаДенег.ЗнаковProperty, new Binding("DataContext.ЗнаковДенег")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        сумма.HorizontalContentAlignment = HorizontalAlignment.Right;
        сумма.PlaceholderText = "0";
        правая.Children.Add(сумма);

        return строка;
    }

    private Control ПостроитьЭлементСоЗначком()
    {
        var элемент = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        элемент.Bind(Layoutable.MarginProperty, new Binding("Отступ"));

        // CornerRadius 9 is half of the 18-pixel size, and ClipToBounds trims the image to that
        // circle.
        var рамка = new Border
        {
            Width = 18,
            Height = 18,
            CornerRadius = new CornerRadius(9),
            ClipToBounds = true,
            VerticalAlignment = VerticalAlignment.Center
        };
        рамка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЗначок"));

        var значок = new Image();
        значок.Bind(Image.SourceProperty, new Binding("Значок"));
        // UniformToFill covers the whole circle while keeping the aspect ratio, cropping whatever
        // overflows.
        значок.Stretch = Stretch.UniformToFill;
        рамка.Child = значок;
        элемент.Children.Add(рамка);

        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding("Текст"));
        текст.VerticalAlignment = VerticalAlignment.Center;
        элемент.Children.Add(текст);

        return элемент;
    }
}
