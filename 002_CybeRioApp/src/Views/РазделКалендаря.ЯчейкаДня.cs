/*
 * Builds in code, not markup, the template for one day cell of the month grid, along with helpers
 * for its context-menu items and their icons. Every child binds to named properties of the cell's
 * DataContext, so the same structure shows any day once that context is set. The outer cell is a
 * borderless button whose click goes to ОткрытьДень and whose flyout items go to ДобавитьНаДень;
 * the inner deadline button goes to ОткрытьСрокДня. Colours come from dynamic resources, so they
 * follow resource changes without the cell being rebuilt.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

/// <summary>Раздел «Календарь»: сетка месяца с платежами по датам.</summary>
public partial class РазделКалендаря : UserControl
{
    /// <summary>Ячейка дня: число, приход и расход, метка напоминания и ближайший срок;
    /// правой кнопкой — меню «добавить на этот день».</summary>
    private Button ЯчейкаДня()
    {
        var меню = new MenuFlyout();
        // The Opening handler is attached once here and runs each time the flyout is about to
        // show, before any item can be clicked.
        меню.Opening += МенюДняОткрывается;
        // The second argument becomes the item's Tag, and all items share one click handler, so
        // that tag string is the only thing that tells the items apart.
        меню.Items.Add(ПунктДня("Расход на этот день…", "расход", Штрих("M2.5 7 L11.5 7")));
        меню.Items.Add(ПунктДня("Доход на этот день…", "доход", Штрих("M7 2.5 L7 11.5 M2.5 7 L11.5 7")));
        меню.Items.Add(ПунктДня("Каждый месяц с этого дня…", "правило", ЗначокПункта(КалендарьЗначки.Повтор)));
        меню.Items.Add(ПунктДня("Напоминание о платеже…", "напоминание", ЗначокПункта(Сроки.Платёж)));
        меню.Items.Add(ПунктДня("Срок на этот день…", "срок", ЗначокПункта(Рельса.Сроки)));
        меню.Items.Add(new Separator());
        меню.Items.Add(ПунктДня("Записи этого дня в ленте", "лента", ЗначокПункта(Рельса.Операции)));

        var число = new TextBlock { FontSize = 11.5 };
        Grid.SetColumn(число, 0);
        число.Bind(TextBlock.TextProperty, new Binding("Число"));
        // While Выходной is true the "минус" style class is on the number, and it is removed when
        // false; the later BindClass calls toggle their classes the same way.
        число.BindClass("минус", new Binding("Выходной"), null!);

        var метка = new Ellipse
        {
            Width = 7,
            Height = 7,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 0, 0),
        };
        Grid.SetColumn(метка, 1);
        метка.Bind(Shape.FillProperty, new DynamicResourceExtension("Акцент"));
        метка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьНапоминание"));
        метка.BindClass("просрочен", new Binding("НапоминаниеПросрочено"), null!);
        метка.Bind(ToolTip.TipProperty, new Binding("ПодсказкаНапоминания"));

        // "*,Auto" lets the number take whatever width the 7 px reminder dot leaves.
        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        DockPanel.SetDock(шапка, Dock.Top);
        шапка.Children.Add(число);
        шапка.Children.Add(метка);

        var приход = new TextBlock { FontSize = 10, HorizontalAlignment = HorizontalAlignment.Right };
        приход.Bind(TextBlock.TextProperty, new Binding("Приход"));
        приход.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Приход"));
        приход.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПриход"));

        var расход = new TextBlock { FontSize = 10, HorizontalAlignment = HorizontalAlignment.Right };
        расход.Bind(TextBlock.TextProperty, new Binding("Расход"));
        расход.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Минус"));
        расход.Bind(Visual.IsVisibleProperty, new Binding("ЕстьРасход"));

        var суммы = new StackPanel { Spacing = 1 };
        DockPanel.SetDock(суммы, Dock.Bottom);
        суммы.Children.Add(приход);
        суммы.Children.Add(расход);

        var значокСрока = new Значок { Размер = 11, VerticalAlignment = VerticalAlignment.Center };
        значокСрока.Bind(Значок.ЧтоProperty, new Binding("ЗначокСрока"));
        значокСрока.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));

        var текстСрока = new TextBlock
        {
            FontSize = 10,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(текстСрока, 1);
        текстСрока.Bind(TextBlock.TextProperty, new Binding("ТекстСрока"));
        // The two bindings are opposites, so exactly one of "тускло" or "минус" is on the deadline
        // text at a time.
        текстСрока.BindClass("тускло", new Binding("!СрокПросрочен"), null!);
        текстСрока.BindClass("минус", new Binding("СрокПросрочен"), null!);

        // The icon column is Auto and the text column takes the rest, which is what lets
        // CharacterEllipsis trim a long deadline text.
        var строкаСрока = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 3 };
        строкаСрока.Children.Add(значокСрока);
        строкаСрока.Children.Add(текстСрока);

        var срок = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            MinHeight = 0,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 2, 0, 0),
            Content = строкаСрока,
        };
        срок.Click += ОткрытьСрокДня;
        // A Binding with no path binds Tag to the DataContext itself, so the clicked button
        // carries the day it belongs to.
        срок.Bind(Control.TagProperty, new Binding());
        срок.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСрок"));
        срок.Bind(ToolTip.TipProperty, new Binding("ПодсказкаСрока"));

        var середина = new Panel();
        середина.Children.Add(срок);

        // The order of the Add calls matters: the header docks to the top and the sums to the
        // bottom, and the last child (the middle panel) fills the space left between them.
        var док = new DockPanel();
        док.Children.Add(шапка);
        док.Children.Add(суммы);
        док.Children.Add(середина);

        var рамка = new Border { Padding = new Thickness(6, 4, 6, 4), Child = док };
        рамка.Classes.Add("ячейка");
        рамка.BindClass("сегодня", new Binding("ЭтоСегодня"), null!);
        // Opacity comes from ВнеМесяца through the Тусклость.Если converter, so days outside the
        // current month get their look from the data, not from a style class.
        рамка.Bind(Visual.OpacityProperty, new Binding("ВнеМесяца") { Converter = Тусклость.Если });

        var ячейка = new Button
        {
            Padding = new Thickness(0),
            MinHeight = 0,
            CornerRadius = new CornerRadius(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            ContextFlyout = меню,
            Content = рамка,
        };
        ячейка.Click += ОткрытьДень;
        ячейка.Bind(Control.TagProperty, new Binding());
        // The tooltip is a fixed string, the same for every cell, unlike the bound tooltips on the
        // dot and the deadline row.
        ToolTip.SetTip(ячейка, "Щелчок — перейти к записям этого дня в реестре (программа спросит); правой кнопкой — добавить на этот день платёж, правило или срок");
        return ячейка;
    }

    /// <summary>
    /// Stores the type string in Tag and connects the item to ДобавитьНаДень, the handler shared by
    /// every item built here.
    /// </summary>
    private MenuItem ПунктДня(string заголовок, string тип, Control значок)
    {
        var пункт = new MenuItem { Header = заголовок, Tag = тип, Icon = значок };
        пункт.Click += ДобавитьНаДень;
        return пункт;
    }

    /// <summary>
    /// With Stretch.None the path coordinates are drawn 1:1 inside the 14×14 box: "M2.5 7 L11.5 7"
    /// becomes a 9 px horizontal stroke centred at height 7, and adding "M7 2.5 L7 11.5" crosses it
    /// to form a plus.
    /// </summary>
    private static Avalonia.Controls.Shapes.Path Штрих(string геометрия)
    {
        var штрих = new Avalonia.Controls.Shapes.Path
        {
            Width = 14,
            Height = 14,
            Stretch = Stretch.None,
            Fill = null,
            StrokeThickness = 1.7,
            StrokeLineCap = PenLineCap.Round,
            Data = Geometry.Parse(геометрия),
        };
        // Fill is null, so only the stroke is drawn, in the "Текст" resource brush, the same one
        // ЗначокПункта uses for its icons.
        штрих.Bind(Shape.StrokeProperty, new DynamicResourceExtension("Текст"));
        return штрих;
    }

    /// <summary>
    /// The parameter is written as ViewModels.Значок because plain Значок here means the view
    /// control being created.
    /// </summary>
    private static Значок ЗначокПункта(ViewModels.Значок что)
    {
        var значок = new Значок { Размер = 15, Что = что };
        значок.Bind(Значок.КистьProperty, new DynamicResourceExtension("Текст"));
        return значок;
    }
}
