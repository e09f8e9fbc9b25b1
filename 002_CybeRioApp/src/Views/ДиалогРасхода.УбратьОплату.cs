/*
 * Builds, in code, the item templates this dialog uses: plain name text blocks, a hint line whose
 * text and margin both come from the item, and a row per card payment. Each payment row binds its
 * header, account picker and two-way amount to its own item, while the amount's decimal places
 * come from the enclosing UserControl's DataContext. The row's remove link carries its item in
 * Tag, so the click handler can pass that exact item to the dialog's ВводОперации without looking
 * it up by position.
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

public partial class ДиалогРасхода : UserControl
{
    /// <summary>
    /// Ignores clicks from anything that is not a Control whose Tag holds a ПоляКарты; otherwise it
    /// requires the dialog's DataContext to be a ВводОперации, because the cast throws for any
    /// other type.
    /// </summary>
    private void УбратьОплату(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control { Tag: ПоляКарты карта })
            return;
        ((ВводОперации)DataContext!).УбратьКарту(карта);
    }

    private static Control ШаблонНазвания()
    {
        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding("Название"));
        return текст;
    }

    private static Control ШаблонНазванияСписка()
    {
        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding("Название"));
        return текст;
    }

    private Control ШаблонОплатыКартой()
    {
        // Columns "*,10,170" let the left block stretch, keep a 10-pixel gap, and give the amount
        // column a fixed 170 pixels.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,10,170"),
            Margin = new Thickness(0, 6, 0, 0)
        };

        var слева = new StackPanel();
        Grid.SetColumn(слева, 0);
        строка.Children.Add(слева);

        var шапка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        слева.Children.Add(шапка);

        var подпись = new TextBlock();
        Grid.SetColumn(подпись, 0);
        подпись.Bind(TextBlock.TextProperty, new Binding("Заголовок"));
        подпись.Classes.Add("подпись");
        шапка.Children.Add(подпись);

        var убрать = new Button();
        Grid.SetColumn(убрать, 1);
        убрать.Classes.Add("ссылка");
        убрать.Click += УбратьОплату;
        // An empty Binding hands the row's own data context to Tag, which is the object
        // УбратьОплату reads back and removes.
        убрать.Bind(TagProperty, new Binding());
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
        выбор.Bind(DataContextProperty, new Binding("ВыборСчёта"));
        слева.Children.Add(выбор);

        var справа = new StackPanel();
        Grid.SetColumn(справа, 2);
        строка.Children.Add(справа);

        var подписьСуммы = new TextBlock { Text = "Сколько с него" };
        подписьСуммы.Classes.Add("подпись");
        справа.Children.Add(подписьСуммы);

        var сумма = new TextBox();
        сумма.Bind(TextBox.TextProperty, new Binding("Сумма") { Mode = BindingMode.TwoWay });
        сумма.Height = 38;
        сумма.VerticalContentAlignment = VerticalAlignment.Center;
        // Inside the row the DataContext is the payment item, so the decimal count is found
        // through the nearest ancestor UserControl's DataContext instead.
        сумма.Bind(МаскаДенег.ЗнаковProperty, new Binding("DataContext.ЗнаковПослеЗапятой")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        сумма.HorizontalContentAlignment = HorizontalAlignment.Right;
        сумма.PlaceholderText = "0";
        справа.Children.Add(сумма);

        return строка;
    }

    private static Control ШаблонПодсказки()
    {
        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding("Текст"));
        // Margin is bound as well, so each hint item can carry its own spacing.
        текст.Bind(MarginProperty, new Binding("Отступ"));
        return текст;
    }
}
