/*
 * Builds one six-column row in code whose cells bind to the row's DataContext: a category, three
 * right-aligned numbers, a note, and a button that removes the row. СоздатьСтрокуЧасти lays out
 * the grid and wires the button to УбратьЧасть. ЧислоСправа makes the numeric cells for columns 1
 * to 3.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using System;

namespace CybeRio.App.Views;

public partial class ДиалогРасхода : UserControl
{
    private Grid СоздатьСтрокуЧасти()
    {
        // The star columns 0 (category) and 4 (note) split the leftover width equally, and the
        // last column's 22 matches the button's size.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,64,66,80,*,22"),
            Height = 26,
            ColumnSpacing = 5
        };

        // The borders are added before the cell contents, so with equal ZIndex the later text is
        // drawn on top of them.
        for (var колонка = 1; колонка <= 4; колонка++)
        {
            var черта = new Border();
            строка.Children.Add(черта);
            Grid.SetColumn(черта, колонка);
            черта.Classes.Add("черта");
        }

        var категория = new TextBlock();
        строка.Children.Add(категория);
        Grid.SetColumn(категория, 0);
        категория.Bind(TextBlock.TextProperty, new Binding("Категория"));
        категория.FontSize = 12.5;
        категория.VerticalAlignment = VerticalAlignment.Center;
        категория.TextTrimming = TextTrimming.CharacterEllipsis;
        // The "тускло" class is applied only while КатегорияНеВыбрана is true.
        категория.BindClass("тускло", new Binding("КатегорияНеВыбрана"), null!);

        строка.Children.Add(ЧислоСправа(1, "Количество", 12, true));
        строка.Children.Add(ЧислоСправа(2, "Цена", 12, true));
        // Unlike quantity and price, the sum is not dimmed and uses a slightly larger font.
        строка.Children.Add(ЧислоСправа(3, "Сумма", 12.5, false));

        var примечание = new TextBlock();
        строка.Children.Add(примечание);
        Grid.SetColumn(примечание, 4);
        примечание.Bind(TextBlock.TextProperty, new Binding("Примечание"));
        примечание.FontSize = 12;
        примечание.VerticalAlignment = VerticalAlignment.Center;
        примечание.TextTrimming = TextTrimming.CharacterEllipsis;
        примечание.Classes.Add("тускло");
        примечание.Bind(ToolTip.TipProperty, new Binding("Примечание"));
        // The tooltip is enabled only when the note is non-empty, so an empty note shows no blank
        // tip.
        примечание.Bind(ToolTip.ServiceEnabledProperty, new Binding("Примечание")
        {
            Converter = StringConverters.IsNotNullOrEmpty
        });

        var убрать = new Button();
        строка.Children.Add(убрать);
        Grid.SetColumn(убрать, 5);
        убрать.Width = 22;
        убрать.Height = 22;
        убрать.Padding = new Thickness(0);
        убрать.Background = Brushes.Transparent;
        убрать.BorderThickness = new Thickness(0);
        убрать.Click += УбратьЧасть;
        // A Binding with no path binds Tag to the DataContext itself, so the click handler can
        // tell which row's item was clicked.
        убрать.Bind(Control.TagProperty, new Binding());
        ToolTip.SetTip(убрать, "Убрать строку");
        убрать.HorizontalContentAlignment = HorizontalAlignment.Center;
        убрать.VerticalContentAlignment = VerticalAlignment.Center;

        var крестик = new Значок();
        убрать.Content = крестик;
        крестик.Размер = 10;
        крестик.Что = Значки.Крестик;
        // The brush comes from a resource observable, so it updates if that resource changes.
        крестик.Bind(Значок.КистьProperty, крестик.GetResourceObservable("ТекстТусклый"));

        return строка;
    }

    /// <summary>
    /// The caller adds the returned TextBlock to the grid; the column is already set here.
    /// </summary>
    private static TextBlock ЧислоСправа(int колонка, string путь, double размер, bool тускло)
    {
        var текст = new TextBlock();
        Grid.SetColumn(текст, колонка);
        текст.Bind(TextBlock.TextProperty, new Binding(путь));
        текст.FontSize = размер;
        текст.VerticalAlignment = VerticalAlignment.Center;
        текст.HorizontalAlignment = HorizontalAlignment.Right;
        if (тускло)
            текст.Classes.Add("тускло");
        return текст;
    }
}
