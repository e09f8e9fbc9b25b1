/*
 * Builds the view for one deadline row in the garage section. Its controls take their data only
 * from bindings to the data context, not from passed-in values. The row, the «Сделано…» button and
 * each menu item bind Tag to «Ид», so the click and double-tap handlers can tell which deadline
 * they act on. Menu items are made through ПунктМеню, which attaches a handler, that same Tag
 * binding and an icon tinted from a named resource.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделГаража : UserControl
{
    /// <summary>
    /// Returns a new Grid on each call; its texts and icon stay empty until a data context with the
    /// bound properties is set.
    /// </summary>
    private Control СтрокаСрока()
    {
        // The columns are a 26-pixel icon slot, the texts filling the remaining width, then the
        // two buttons at their natural size. The transparent background makes empty parts of the
        // row hit-testable, so a double tap anywhere on it registers.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("26,*,Auto,Auto"),
            Margin = new Thickness(0, 3, 0, 3),
            Background = Brushes.Transparent,
        };
        строка.Bind(Control.TagProperty, new Binding("Ид"));
        строка.DoubleTapped += СрокДвойнойЩелчок;
        ToolTip.SetTip(строка, "Двойной щелчок — карточка срока");

        var значок = new Значок
        {
            Размер = 14,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 0, 0),
        };
        значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        // The tint is taken from the «Акцент» resource as an observable, so it follows later
        // changes to that resource.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("Акцент"));
        строка.Children.Add(значок);

        var тексты = new StackPanel();
        Grid.SetColumn(тексты, 1);
        var название = new TextBlock { FontSize = 12.5 };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        тексты.Children.Add(название);
        var когда = new TextBlock { TextWrapping = TextWrapping.Wrap };
        когда.Bind(TextBlock.TextProperty, new Binding("Когда"));
        когда.Classes.Add("когда");
        // The «скоро» and «пора» classes toggle with the Скоро and Пора values, which lets styles
        // recolour the date text.
        когда.BindClass("скоро", new Binding("Скоро"), null!);
        когда.BindClass("пора", new Binding("Пора"), null!);
        тексты.Children.Add(когда);
        строка.Children.Add(тексты);

        var сделано = new Button
        {
            Content = "Сделано…",
            Padding = new Thickness(8, 2, 8, 2),
            FontSize = 11.5,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(сделано, 2);
        сделано.Click += ОтметитьСрок;
        сделано.Bind(Control.TagProperty, new Binding("Ид"));
        ToolTip.SetTip(сделано, "Сделали ТО, продлили полис — срок сдвинется на следующий");
        строка.Children.Add(сделано);

        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        меню.Items.Add(ПунктМеню("Изменить…", ИзменитьСрок, CybeRio.App.ViewModels.Значки.Действия.Правка, "Текст"));
        var вАрхив = ПунктМеню("В архив", СрокВАрхив, CybeRio.App.ViewModels.Значки.Действия.Архив, "Текст");
        ToolTip.SetTip(вАрхив, "Полис не продлеваете — срок уходит из списков, история остаётся");
        меню.Items.Add(вАрхив);
        меню.Items.Add(ПунктМеню("Удалить…", УдалитьСрок, CybeRio.App.ViewModels.Значки.Действия.Удаление, "Минус"));

        var ещё = new Button
        {
            Content = "⋯",
            Padding = new Thickness(6, 0, 6, 0),
            Margin = new Thickness(4, 0, 0, 0),
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Flyout = меню,
        };
        Grid.SetColumn(ещё, 3);
        ToolTip.SetTip(ещё, "Изменить, в архив, удалить");
        строка.Children.Add(ещё);

        return строка;
    }

    /// <summary>
    /// кисть names a resource key rather than a colour, and the key is looked up from the icon
    /// itself.
    /// </summary>
    private MenuItem ПунктМеню(string заголовок, EventHandler<RoutedEventArgs> обработчик,
        CybeRio.App.ViewModels.Значок что, string кисть)
    {
        var пункт = new MenuItem { Header = заголовок };
        пункт.Click += обработчик;
        пункт.Bind(Control.TagProperty, new Binding("Ид"));
        var значок = new Значок { Размер = 14, Что = что };
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable(кисть));
        пункт.Icon = значок;
        return пункт;
    }
}
