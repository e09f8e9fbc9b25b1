/*
 * Builds, in code rather than markup, the templates the income dialog uses to show its list of
 * parts: a caption template, a vertical stack panel for the items, and one grid row per part. Each
 * row's cells bind by name to properties of the row's data item. Its remove button routes clicks
 * to УбратьЧасть with that item attached. Dimming comes from the "тускло" style class, so its look
 * is set by styles applied elsewhere.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using System;

namespace CybeRio.App.Views;

/// <summary>
/// Редактирование дохода.
/// </summary>
public partial class ДиалогДохода : UserControl
{
    /// <summary>
    /// Both Текст and Отступ are read from the item's data context, so each caption carries its own
    /// text and its own margin.
    /// </summary>
    private static FuncDataTemplate<object> ШаблонПодписи() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var подпись = new TextBlock();
            подпись.Bind(TextBlock.TextProperty, new Binding("Текст"));
            подпись.Bind(Layoutable.MarginProperty, new Binding("Отступ"));
            return подпись;
        });

    private static FuncTemplate<Panel?> ПанельЧастей() =>
        new FuncTemplate<Panel?>(() => new StackPanel());

    /// <summary>
    /// Unlike the two static template builders, this one is an instance method, because every row's
    /// button subscribes to the instance handler УбратьЧасть.
    /// </summary>
    private FuncDataTemplate<object> ШаблонЧасти() =>
        new FuncDataTemplate<object>((_, _) => СтрокаЧасти());

    private Grid СтрокаЧасти()
    {
        // Person and comment split the leftover width equally. Share, percent and sum get fixed
        // widths of 64, 66 and 80. The last 22 matches the remove button's width.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,64,66,80,*,22"),
            Height = 26,
            ColumnSpacing = 5,
        };

        // Columns 1 to 4 each get a Border with class "черта". These are added before the texts,
        // so the texts in those columns render on top of them.
        for (var столбец = 1; столбец <= 4; столбец++)
        {
            var черта = new Border();
            Grid.SetColumn(черта, столбец);
            черта.Classes.Add("черта");
            строка.Children.Add(черта);
        }

        var человек = new TextBlock
        {
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(человек, 0);
        человек.Bind(TextBlock.TextProperty, new Binding("Человек"));
        // The "тускло" class is on the name only while the bound Неактивен value is true.
        человек.BindClass("тускло", new Binding("Неактивен"), null);
        строка.Children.Add(человек);

        var доля = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        Grid.SetColumn(доля, 1);
        доля.Bind(TextBlock.TextProperty, new Binding("Доля"));
        доля.Classes.Add("тускло");
        строка.Children.Add(доля);

        var процент = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        Grid.SetColumn(процент, 2);
        процент.Bind(TextBlock.TextProperty, new Binding("Процент"));
        процент.Classes.Add("тускло");
        строка.Children.Add(процент);

        var сумма = new TextBlock
        {
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        Grid.SetColumn(сумма, 3);
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        строка.Children.Add(сумма);

        var комментарий = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(комментарий, 4);
        комментарий.Bind(TextBlock.TextProperty, new Binding("Комментарий"));
        комментарий.Classes.Add("тускло");
        комментарий.Bind(ToolTip.TipProperty, new Binding("Комментарий"));
        // The tooltip is enabled only while the comment is non-empty, so a null or blank comment
        // shows no empty popup.
        комментарий.Bind(ToolTip.ServiceEnabledProperty,
            new Binding("Комментарий") { Converter = StringConverters.IsNotNullOrEmpty });
        строка.Children.Add(комментарий);

        var кнопка = new Button
        {
            Width = 22,
            Height = 22,
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(кнопка, 5);
        кнопка.Click += УбратьЧасть;
        // The empty-path binding puts the row's whole data item into Tag, so the item reaches the
        // click handler through the sender button.
        кнопка.Bind(TagProperty, new Binding());
        ToolTip.SetTip(кнопка, "Убрать строку");

        var значок = new Значок
        {
            Размер = 10,
            Что = Значки.Крестик,
        };
        // The brush follows the "ТекстТусклый" resource and updates if that resource changes.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        кнопка.Content = значок;
        строка.Children.Add(кнопка);

        return строка;
    }
}
