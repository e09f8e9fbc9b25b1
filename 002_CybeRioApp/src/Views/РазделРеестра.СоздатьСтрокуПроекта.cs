/*
 * Builds one project row as a four-column Grid whose bindings have no explicit source, so every
 * path resolves against the row's DataContext. The row shows either an expander button, when
 * ЕстьДети is true, or a colour dot, when it is false, followed by a trimmed name and an optional
 * dimmed count. Clicks on the expander go to ПереключитьВетвьПроекта.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using System;
using System.Runtime.CompilerServices;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    private Control СоздатьСтрокуПроекта()
    {
        // The columns are, in order: the expander cell, the dot, the name (which takes the
        // remaining width) and the count.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto")
        };
        строка.Classes.Add("строкаПанели");
        строка.Bind(Layoutable.MarginProperty, new Binding("Отступ"));
        строка.Bind(Panel.BackgroundProperty, new Binding("ФонСтроки"));

        // A fixed 18-wide panel keeps column 0 occupied even when the expander is hidden, so names
        // of rows with and without children stay aligned.
        var ячейкаРаскрывалки = new Panel { Width = 18 };
        Grid.SetColumn(ячейкаРаскрывалки, 0);
        строка.Children.Add(ячейкаРаскрывалки);

        var раскрывалка = new Button();
        раскрывалка.Classes.Add("раскрывалка");
        раскрывалка.AddHandler(Button.ClickEvent, ПереключитьВетвьПроекта,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);
        раскрывалка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьДети"));
        // A Binding with no path sets Tag to the whole DataContext object, so the click handler
        // can tell from the sender which item was clicked.
        раскрывалка.Bind(Control.TagProperty, new Binding());
        ячейкаРаскрывалки.Children.Add(раскрывалка);

        var уголок = new Значок { Размер = 10 };
        // Because the brush comes from a resource observable, it follows later changes to the
        // ТекстТусклый resource.
        уголок.Bind(Значок.КистьProperty, уголок.GetResourceObservable("ТекстТусклый"));
        уголок.Bind(Значок.ЧтоProperty, new Binding("Раскрыт") { Converter = Уголок.Значок });
        раскрывалка.Content = уголок;

        var точка = new Border
        {
            Width = 9,
            Height = 9,
            CornerRadius = new CornerRadius(5),
            Margin = new Thickness(4, 0, 9, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(точка, 1);
        точка.Bind(Border.BackgroundProperty, new Binding("ЦветПроекта"));
        // The "!" prefix negates ЕстьДети, so only one of the expander and the dot is visible at a
        // time.
        точка.Bind(Visual.IsVisibleProperty, new Binding("!ЕстьДети"));
        строка.Children.Add(точка);

        var название = new TextBlock();
        Grid.SetColumn(название, 2);
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        название.VerticalAlignment = VerticalAlignment.Center;
        название.TextTrimming = TextTrimming.CharacterEllipsis;
        // The тускло class is present only while Неактивен is true.
        название.BindClass("тускло", new Binding("Неактивен"), null);
        название.Bind(ToolTip.TipProperty, new Binding("Подсказка"));
        строка.Children.Add(название);

        var количество = new TextBlock();
        Grid.SetColumn(количество, 3);
        количество.Bind(TextBlock.TextProperty, new Binding("Количество"));
        количество.Classes.Add("тускло");
        количество.VerticalAlignment = VerticalAlignment.Center;
        количество.Margin = new Thickness(10, 0, 12, 0);
        количество.FontSize = 12;
        // When ЕстьКоличество is false, the hidden count lets the Auto column 3 collapse, and the
        // name widens.
        количество.Bind(Visual.IsVisibleProperty, new Binding("ЕстьКоличество"));
        строка.Children.Add(количество);

        return строка;
    }
}
