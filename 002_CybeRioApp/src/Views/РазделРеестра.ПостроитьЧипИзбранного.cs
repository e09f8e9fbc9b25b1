/*
 * Builds two registry-view controls in code: a favourite chip (a button holding an icon, a title
 * and a small remove button) and a one-line amount text. Every part binds to properties of its
 * inherited data context. The chip and its remove button both keep that context in Tag for their
 * own click handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    private Control ПостроитьЧипИзбранного()
    {
        var чип = new Button();
        чип.Classes.Add("чип");
        чип.Classes.Add("тихийЧип");
        чип.Click += ЧипИзбранного;
        // A binding with no path puts the data context object itself into Tag.
        чип.Bind(TagProperty, new Binding());
        чип.Bind(ToolTip.TipProperty, new Binding("Подсказка"));

        var значок = new Значок
        {
            Размер = 12d,
            VerticalAlignment = VerticalAlignment.Center
        };
        значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        // The brush follows the resource as an observable, so it updates if the "ТекстТусклый"
        // resource changes.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));

        var название = new TextBlock
        {
            FontSize = 12d,
            VerticalAlignment = VerticalAlignment.Center
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        название.Classes.Add("тускло");

        var крестик = new Значок
        {
            Размер = 9d,
            Что = Значки.Крестик
        };
        крестик.Bind(Значок.КистьProperty, крестик.GetResourceObservable("ТекстТусклый"));

        var снять = new Button
        {
            Margin = new Thickness(2d, 0d, -4d, 0d),
            Content = крестик
        };
        снять.Classes.Add("крестик");
        снять.Click += СнятьЗвезду;
        // This nested button binds its own Tag, so its handler gets the same item as the chip.
        снять.Bind(TagProperty, new Binding());
        ToolTip.SetTip(снять, "Убрать из избранного");

        чип.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6d,
            Children = { значок, название, снять }
        };

        return чип;
    }

    private Control ПостроитьСтрокуСуммы()
    {
        var сумма = new TextBlock
        {
            FontSize = 12.5,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0d, 1d, 0d, 1d)
        };
        сумма.Bind(TextBlock.TextProperty, new Binding("СуммаТекст"));
        сумма.Bind(ToolTip.TipProperty, new Binding("СуммаТекст"));
        // The "минус" class is on while the bound Расход value is true.
        сумма.BindClass("минус", new Binding("Расход"), null);

        return сумма;
    }
}
