/*
 * Builds, in code rather than markup, the three kinds of row the account panel shows: a
 * revaluation row, a plain text row and an attachment row. Each method returns a new control tree
 * whose texts and visibility are bound by property name to whatever item becomes its data context,
 * so one builder serves every item of its kind. Buttons bind Tag to the item itself, so their
 * Click handlers can reach it from the sender.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using VM = CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Панель счёта: строки переоценки, простого текста и вложения.</summary>
public partial class ПанельСчёта : UserControl
{
    private Control СтрокаПереоценки()
    {
        // The star column takes the remaining width, while the amount and button columns size to
        // their content, so a long description is squeezed rather than pushing the button out of
        // view.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            Margin = new Thickness(0, 2, 0, 2)
        };

        var тексты = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(тексты, 0);
        строка.Children.Add(тексты);

        var описание = new TextBlock { FontSize = 12.5 };
        описание.Bind(TextBlock.TextProperty, new Binding("Описание"));
        тексты.Children.Add(описание);

        var пояснение = new TextBlock
        {
            FontSize = 10.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        пояснение.Classes.Add("тускло");
        // When ЕстьПояснение is false, the hint line is hidden and the texts stack shows only the
        // description.
        пояснение.Bind(IsVisibleProperty, new Binding("ЕстьПояснение"));
        тексты.Children.Add(пояснение);

        var сумма = new TextBlock { Margin = new Thickness(8, 0, 8, 0) };
        Grid.SetColumn(сумма, 1);
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        сумма.Classes.Add("число");
        сумма.Classes.Add("сумма");
        // Adds the "минус" style class while Минус is true and removes it when Минус is false, on
        // top of the fixed "число" and "сумма" classes.
        сумма.BindClass("минус", new Binding("Минус"), null!);
        строка.Children.Add(сумма);

        var отменить = new Button
        {
            Content = "Отменить",
            FontSize = 11,
            Padding = new Thickness(8, 2, 8, 2)
        };
        Grid.SetColumn(отменить, 2);
        отменить.Click += ОтменитьПереоценку;
        // A path-less Binding binds Tag to the whole data context, so the clicked row's item
        // travels with the button into ОтменитьПереоценку.
        отменить.Bind(TagProperty, new Binding());
        ToolTip.SetTip(отменить, "Убрать эту переоценку: запись удалится, остаток вернётся к прежнему");
        строка.Children.Add(отменить);

        return строка;
    }

    private Control СтрокаТекста()
    {
        var текст = new TextBlock();
        текст.Bind(TextBlock.TextProperty, new Binding("Текст"));
        return текст;
    }

    private Control СтрокаВложения()
    {
        // The columns hold the icon, the name, the size and the button, in that order; only the
        // name column stretches, and the name is trimmed with an ellipsis when it runs out of
        // room.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            Margin = new Thickness(0, 1, 0, 1)
        };

        var значок = new Значок
        {
            Размер = 12,
            Что = VM.Значки.Скрепка,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 6, 0)
        };
        Grid.SetColumn(значок, 0);
        // The brush is taken from an observable on the "ТекстТусклый" resource rather than read
        // once, so the icon follows later changes to that resource.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        строка.Children.Add(значок);

        var имя = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(имя, 1);
        имя.Bind(TextBlock.TextProperty, new Binding("Имя"));
        строка.Children.Add(имя);

        var размер = new TextBlock
        {
            FontSize = 10.5,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 6, 0)
        };
        Grid.SetColumn(размер, 2);
        размер.Bind(TextBlock.TextProperty, new Binding("Размер"));
        размер.Classes.Add("тускло");
        строка.Children.Add(размер);

        var открыть = new Button
        {
            Content = "Открыть",
            Padding = new Thickness(6, 1, 6, 1),
            MinHeight = 0,
            FontSize = 11.5
        };
        Grid.SetColumn(открыть, 3);
        открыть.Click += ОткрытьВложение;
        // As in the revaluation row, Tag carries the attachment item for ОткрытьВложение.
        открыть.Bind(TagProperty, new Binding());
        строка.Children.Add(открыть);

        return строка;
    }
}
