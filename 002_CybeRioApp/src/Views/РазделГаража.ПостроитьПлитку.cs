/*
 * Builds, in code rather than markup, the tile that shows one vehicle in the garage grid. Every
 * binding names a property of whatever data context the tile receives, so one tile can serve each
 * item. A fixed-height picture area overlays a silhouette and a photo, and bound visibility flags
 * choose which one appears.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделГаража : UserControl
{
    public РазделГаража()
    {
        InitializeComponent();
    }

    // Плитка одной техники/машины в сетке раздела «Гараж»: силуэт техники или фото,
    // название с номером, строка подробностей и строка состояния.
    internal static Control ПостроитьПлитку()
    {
        var плитка = new Border();
        плитка.Classes.Add("плашка");
        // The class is added or removed as the bound value changes; the null argument leaves the
        // value unconverted.
        плитка.BindClass("архивная", new Binding("Архивная"), null);

        var стопка = new StackPanel { Spacing = 6 };
        плитка.Child = стопка;

        // A plain Panel stacks its children on top of each other, so the silhouette and the photo
        // frame share the same 128-pixel slot.
        var картинка = new Panel { Height = 128 };
        стопка.Children.Add(картинка);

        var силуэт = new СилуэтТехники { Margin = new Thickness(0, 4, 0, 0) };
        силуэт.Bind(СилуэтТехники.ВидProperty, new Binding("Кузов"));
        силуэт.Bind(СилуэтТехники.ЦветProperty, new Binding("Цвет"));
        силуэт.Bind(Visual.IsVisibleProperty, new Binding("БезФото"));
        картинка.Children.Add(силуэт);

        // ClipToBounds trims the photo to the rounded corners, and UniformToFill crops whatever
        // overflows the frame.
        var рамкаФото = new Border { CornerRadius = new CornerRadius(8), ClipToBounds = true };
        рамкаФото.Bind(Visual.IsVisibleProperty, new Binding("ЕстьФото"));
        var фото = new Image { Stretch = Stretch.UniformToFill };
        фото.Bind(Image.SourceProperty, new Binding("Фото"));
        рамкаФото.Child = фото;
        картинка.Children.Add(рамкаФото);

        // The name column takes the leftover width and trims with an ellipsis, while the plate
        // keeps its natural width.
        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        стопка.Children.Add(шапка);

        var название = new TextBlock
        {
            FontSize = 15,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        шапка.Children.Add(название);

        var номер = new Border { Margin = new Thickness(8, 0, 0, 0) };
        Grid.SetColumn(номер, 1);
        номер.Classes.Add("номер");
        номер.Bind(Visual.IsVisibleProperty, new Binding("ЕстьГосномер"));
        var текстНомера = new TextBlock();
        текстНомера.Bind(TextBlock.TextProperty, new Binding("Госномер"));
        номер.Child = текстНомера;
        шапка.Children.Add(номер);

        var подробности = new TextBlock
        {
            FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace"),
            FontSize = 12
        };
        подробности.Classes.Add("тускло");
        подробности.Bind(TextBlock.TextProperty, new Binding("Пробег"));
        стопка.Children.Add(подробности);

        // Long status text wraps but stops at two lines.
        var состояние = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxLines = 2 };
        состояние.Classes.Add("когда");
        состояние.Bind(TextBlock.TextProperty, new Binding("Срок"));
        состояние.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСрок"));
        // The two classes toggle independently, so both apply if both flags are true.
        состояние.BindClass("скоро", new Binding("Скоро"), null);
        состояние.BindClass("пора", new Binding("Пора"), null);
        стопка.Children.Add(состояние);

        // No data context is set here, so the bindings resolve against whatever context the tile
        // gets from its host.
        return плитка;
    }
}
