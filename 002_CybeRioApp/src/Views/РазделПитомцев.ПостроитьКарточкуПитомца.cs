/*
 * Builds one card control in code whose content comes entirely from bindings by property name, so
 * it shows whatever object becomes its data context. The card stacks a picture area, a header row
 * with name and number, a summary line and an upcoming-event line, with style classes switched by
 * boolean properties of that object.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.Core;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

public partial class РазделПитомцев : UserControl
{
    private static Control ПостроитьКарточкуПитомца()
    {
        var карточка = new Border();
        карточка.Classes.Add("плашка");
        // BindClass adds the class while Архивный is true and removes it when false, so styles for
        // that class restyle the whole card.
        карточка.BindClass("архивная", new Binding("Архивный"), null);

        var стопка = new StackPanel { Spacing = 6 };
        карточка.Child = стопка;

        // The silhouette and the photo frame share this Panel and overlap in the same 128-pixel
        // area, so НетФото and ЕстьФото must disagree for exactly one of them to show.
        var картинка = new Panel { Height = 128 };
        стопка.Children.Add(картинка);

        var силуэт = new СилуэтПитомца();
        картинка.Children.Add(силуэт);
        силуэт.Bind(СилуэтПитомца.ВидProperty, new Binding("Вид"));
        силуэт.Bind(СилуэтПитомца.ОкрасProperty, new Binding("Окрас"));
        силуэт.Bind(Visual.IsVisibleProperty, new Binding("НетФото"));
        силуэт.Margin = new Thickness(0, 4, 0, 0);

        // ClipToBounds lets the rounded corners crop the photo, which UniformToFill can enlarge
        // past the frame.
        var рамкаФото = new Border
        {
            CornerRadius = new CornerRadius(8),
            ClipToBounds = true
        };
        картинка.Children.Add(рамкаФото);
        рамкаФото.Bind(Visual.IsVisibleProperty, new Binding("ЕстьФото"));

        var фото = new Image();
        рамкаФото.Child = фото;
        фото.Bind(Image.SourceProperty, new Binding("Фото"));
        фото.Stretch = Stretch.UniformToFill;

        // The star column gives the name the remaining width to trim into, while the Auto column
        // keeps the number badge at its natural size.
        var шапка = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        стопка.Children.Add(шапка);

        var кличка = new TextBlock();
        шапка.Children.Add(кличка);
        кличка.Bind(TextBlock.TextProperty, new Binding("Кличка"));
        кличка.FontSize = 15;
        кличка.FontWeight = FontWeight.SemiBold;
        кличка.TextTrimming = TextTrimming.CharacterEllipsis;
        кличка.VerticalAlignment = VerticalAlignment.Center;

        var плашкаНомера = new Border();
        шапка.Children.Add(плашкаНомера);
        Grid.SetColumn(плашкаНомера, 1);
        плашкаНомера.Classes.Add("номер");
        плашкаНомера.Bind(Visual.IsVisibleProperty, new Binding("ЕстьНомер"));
        плашкаНомера.Margin = new Thickness(8, 0, 0, 0);

        var номер = new TextBlock();
        плашкаНомера.Child = номер;
        номер.Bind(TextBlock.TextProperty, new Binding("Номер"));

        var сводка = new TextBlock();
        стопка.Children.Add(сводка);
        сводка.Bind(TextBlock.TextProperty, new Binding("Сводка"));
        сводка.FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace");
        сводка.FontSize = 12;
        сводка.Classes.Add("тускло");
        сводка.TextTrimming = TextTrimming.CharacterEllipsis;

        var ближайшее = new TextBlock();
        стопка.Children.Add(ближайшее);
        ближайшее.Bind(TextBlock.TextProperty, new Binding("Ближайшее"));
        ближайшее.Bind(Visual.IsVisibleProperty, new Binding("ЕстьБлижайшее"));
        ближайшее.Classes.Add("когда");
        // Скоро and Пора toggle separate classes independently, so both apply if both are true.
        ближайшее.BindClass("скоро", new Binding("Скоро"), null);
        ближайшее.BindClass("пора", new Binding("Пора"), null);
        ближайшее.TextWrapping = TextWrapping.Wrap;
        // Capping wrapping at two lines keeps long text from growing the card.
        ближайшее.MaxLines = 2;

        return карточка;
    }
}
