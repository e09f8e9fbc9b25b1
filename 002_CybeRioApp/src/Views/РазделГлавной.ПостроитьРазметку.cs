/*
 * Builds the dashboard section's whole visual tree in code instead of markup. It first adds styles
 * for tile buttons, deadline text, highlighted borders and the hidden gear buttons, then a
 * DockPanel with a top bar and a scrolling column. The top bar's "what to show" flyout is made of
 * checkbox and radio menu items, each two-way bound by path to a property of the current
 * DataContext. The column stacks a reminder strip bound to "Напоминания", an ItemsControl named
 * "Доска" that renders "Плитки" with a separate view builder per tile type, and a row of two add
 * buttons. A NameScope registered at the end lets the board be found by its name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    /// <summary>Разметка доски: стили плиток, верхняя строка с меню «Что показывать…»,
    /// плашка напоминаний и сами плитки.</summary>
    private void ПостроитьРазметку()
    {
        // Deadline text starts dimmed; the "скоро" and "пора" variants below are added later in
        // the collection, so when both styles match, their colour and weight win over this one.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("когдаСрока"))
        {
            Setters = { Ресурс(TextBlock.ForegroundProperty, "ТекстТусклый") }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("когдаСрока").Class("скоро"))
        {
            Setters =
            {
                Ресурс(TextBlock.ForegroundProperty, "Акцент"),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("когдаСрока").Class("пора"))
        {
            Setters =
            {
                Ресурс(TextBlock.ForegroundProperty, "Минус"),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            }
        });
        // Border classes: "красное" takes the background from the resource keyed "ФонВыходного",
        // and "пик" forces full opacity on any border that carries it.
        Styles.Add(new Style(x => x.OfType<Border>().Class("красное"))
        {
            Setters = { Ресурс(Border.BackgroundProperty, "ФонВыходного") }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("пик"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 1d) }
        });
        // Base look of every tile button: 392 wide, at least 170 tall, with a 14 gap to its right
        // and below. ClipToBounds is off, which lets the box shadows set by the later tile styles
        // draw past the tile's edge.
        Styles.Add(new Style(x => x.OfType<Button>().Class("плитка"))
        {
            Setters =
            {
                new Setter(Visual.ClipToBoundsProperty, false),
                new Setter(Layoutable.WidthProperty, 392d),
                new Setter(Layoutable.MinHeightProperty, 170d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(18, 14, 18, 14)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 14, 14)),
                Ресурс(TemplatedControl.BackgroundProperty, "ФонПанели"),
                Ресурс(TemplatedControl.BorderBrushProperty, "Черта"),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Top),
            }
        });
        // The template has its own style with the same selector; FuncControlTemplate calls
        // ШаблонПлитки once for each templated button, so every tile gets its own template tree.
        Styles.Add(new Style(x => x.OfType<Button>().Class("плитка"))
        {
            Setters =
            {
                new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate<Button>((_, _) => ШаблонПлитки())),
            }
        });
        // The selector reaches into the template for a Border named "ФонПлитки"; if ШаблонПлитки
        // names its border differently, these hover setters match nothing.
        Styles.Add(new Style(x => x.OfType<Button>().Class("плитка").Class(":pointerover")
            .Template().OfType<Border>().Name("ФонПлитки"))
        {
            Setters =
            {
                Ресурс(Border.BorderBrushProperty, "Акцент"),
                new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 5 16 0 #33000000")),
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("заголовокПлитки"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                Ресурс(TextBlock.ForegroundProperty, "ТекстСлабый"),
            }
        });
        // A wide tile is 798, which is two 392 tiles plus the 14 gap between them, so it lines up
        // with two ordinary tiles on the row above or below.
        Styles.Add(new Style(x => x.OfType<Button>().Class("плитка").Class("широкая"))
        {
            Setters = { new Setter(Layoutable.WidthProperty, 798d) }
        });
        // Goal tiles get a 2-pixel accent border and a stronger shadow. This style comes after the
        // hover style, so while a goal tile is hovered its shadow and thickness are the ones
        // shown.
        Styles.Add(new Style(x => x.OfType<Button>().Class("плитка").Class("цель")
            .Template().OfType<Border>().Name("ФонПлитки"))
        {
            Setters =
            {
                Ресурс(Border.BorderBrushProperty, "Акцент"),
                new Setter(Border.BorderThicknessProperty, new Thickness(2)),
                new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 6 18 0 #40000000")),
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("полосаМинус"))
        {
            Setters = { Ресурс(Border.BackgroundProperty, "Минус") }
        });
        // The gear is 22 by 22 and starts fully transparent. MinHeight 0 lets it go below any
        // inherited minimum, and the negative top, bottom and right margins keep it from making
        // the tile's header row taller.
        Styles.Add(new Style(x => x.OfType<Button>().Class("шестерёнка"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 22d),
                new Setter(Layoutable.HeightProperty, 22d),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, -5, -4, -5)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(Visual.OpacityProperty, 0d),
            }
        });
        // While the pointer is anywhere over a tile, its gear becomes half visible at 0.55.
        Styles.Add(new Style(x => x.OfType<Button>().Class("плитка").Class(":pointerover")
            .Descendant().OfType<Button>().Class("шестерёнка"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.55) }
        });
        // Added after the tile-hover style, so when the pointer is on the gear itself, opacity 1
        // overrides 0.55.
        Styles.Add(new Style(x => x.OfType<Button>().Class("шестерёнка").Class(":pointerover"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 1d) }
        });

        // DockPanel fills its last child by default: the top bar is docked to the top and the
        // scroll viewer, added last, takes the remaining space.
        var корень = new DockPanel();
        Content = корень;

        // верхняя строка: подсказка, глаз и меню плиток
        var верх = new Border
        {
            Padding = new Thickness(24, 12, 24, 12),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        DockPanel.SetDock(верх, Dock.Top);
        // Binding to the resource observable rather than reading the brush once keeps the divider
        // line updated when the "Черта" resource changes.
        верх.Bind(Border.BorderBrushProperty, верх.GetResourceObservable("Черта"));
        корень.Children.Add(верх);

        // The hint takes all remaining width, while the eye button and the menu button take only
        // their own width on the right.
        var строка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        верх.Child = строка;

        var подсказка = new TextBlock
        {
            Text = "Взгляд на всё сразу. Каждая плитка открывает свой раздел.",
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center,
        };
        подсказка.Classes.Add("тускло");
        Grid.SetColumn(подсказка, 0);
        строка.Children.Add(подсказка);

        var глаз = new КнопкаГлаза { Margin = new Thickness(0, 0, 8, 0) };
        Grid.SetColumn(глаз, 1);
        строка.Children.Add(глаз);

        var выбор = new Button
        {
            Content = "Что показывать…",
            Height = 28,
            Padding = new Thickness(10, 0, 10, 0),
            FontSize = 12,
        };
        Grid.SetColumn(выбор, 2);
        строка.Children.Add(выбор);

        // The flyout opens under the button with right edges aligned, so it grows leftwards into
        // the bar instead of past the window edge.
        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        меню.Items.Add(Флажок("Капитал", "ПоказыватьКапитал"));
        меню.Items.Add(Флажок("Осталось от дохода", "ПоказыватьОсталось"));
        меню.Items.Add(Флажок("Бюджет месяца", "ПоказыватьБюджет"));
        меню.Items.Add(Флажок("Можно потратить", "ПоказыватьМожно"));
        меню.Items.Add(Флажок("Сколько есть", "ПоказыватьСколькоЕсть"));
        меню.Items.Add(Флажок("Последние записи", "ПоказыватьЗаписи"));
        меню.Items.Add(Флажок("Ближайшие платежи", "ПоказыватьПлатежи"));

        // The reminders checkbox also controls the "Напоминать за…" submenu below, which is
        // enabled only while ПоказыватьНапоминания is true.
        var напоминания = Флажок("Напоминания о списаниях", "ПоказыватьНапоминания");
        ToolTip.SetTip(напоминания, "Плашка над плитками: о списаниях из «Календаря» и задачах на дату — за выбранные дни (ниже), о платеже по кредитке с долгом — так же, но не меньше чем за неделю; об окончании вклада — не меньше чем за две недели; о напоминаниях о платеже — за их собственное «напомнить»");
        меню.Items.Add(напоминания);

        var заСколько = new MenuItem { Header = "Напоминать за…" };
        заСколько.Bind(InputElement.IsEnabledProperty, new Binding("ПоказыватьНапоминания"));
        ToolTip.SetTip(заСколько, "За сколько дней плашка напоминает о списаниях по правилам календаря и задачах на дату. У напоминания о платеже своё «напомнить» — в его окне; у дел с долгой подготовкой — в «Сроках»");
        // Each period is its own radio item bound two-way to its own boolean property, so the item
        // shows as chosen exactly when that property reads true.
        заСколько.Items.Add(Выбор("3 дня", "НапоминатьЗа3Дня"));
        заСколько.Items.Add(Выбор("неделю", "НапоминатьЗаНеделю"));
        заСколько.Items.Add(Выбор("2 недели", "НапоминатьЗа2Недели"));
        заСколько.Items.Add(Выбор("месяц", "НапоминатьЗаМесяц"));
        меню.Items.Add(заСколько);

        меню.Items.Add(Флажок("Скорость трат", "ПоказыватьСкорость"));
        меню.Items.Add(Флажок("Эта неделя по дням", "ПоказыватьНеделю"));
        меню.Items.Add(Флажок("Доход и расход", "ПоказыватьДоходРасход"));
        меню.Items.Add(Флажок("Счета с остатками", "ПоказыватьСчета"));

        var прочность = Флажок("Запас прочности", "ПоказыватьПрочность");
        ToolTip.SetTip(прочность, "Подушка, долги, сбережения одной строкой; щелчок открывает отчёт");
        меню.Items.Add(прочность);

        var итоги = Флажок("Итоги месяца", "ПоказыватьИтоги");
        ToolTip.SetTip(итоги, "С 1-го по 10-е число — итоги прошлого месяца: порядок в учёте и лист на одну страницу; щелчок открывает окно");
        меню.Items.Add(итоги);

        var ритм = Флажок("Ритм трат", "ПоказыватьРитм");
        ToolTip.SetTip(ритм, "Карта дней за последние недели: когда уходят деньги и где в учёте пропуски; щелчок открывает отчёт");
        меню.Items.Add(ритм);

        // Visible only when ЕстьСвоёДело is true, so the option is hidden rather than greyed out
        // when it has nothing to show.
        var товар = Флажок("В товаре", "ПоказыватьТовары");
        товар.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСвоёДело"));
        ToolTip.SetTip(товар, "Остатки товара по себестоимости и продажи месяца; щелчок открывает раздел «Своё дело»");
        меню.Items.Add(товар);

        // Like the goods item, shown only when ЕстьСроки is true.
        var сроки = Флажок("Ближайшие сроки", "ПоказыватьСроки");
        сроки.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСроки"));
        ToolTip.SetTip(сроки, "ОСАГО, ТО, паспорт — что пора и что скоро; щелчок открывает раздел «Сроки»");
        меню.Items.Add(сроки);

        меню.Items.Add(new Separator());

        var приЗапуске = Флажок("Открывать при запуске", "ОткрыватьПриЗапуске");
        ToolTip.SetTip(приЗапуске, "Программа будет начинаться с этой доски, а не с реестра");
        меню.Items.Add(приЗапуске);

        // Attaching the flyout to the button makes a click on "Что показывать…" open the menu.
        выбор.Flyout = меню;

        // сама доска
        var прокрутка = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        // Horizontal scrolling is disabled, so the column is measured at the viewport's width
        // instead of growing sideways; only vertical scrolling remains.
        корень.Children.Add(прокрутка);

        var столбец = new StackPanel { Margin = new Thickness(24, 18, 10, 10) };
        прокрутка.Content = столбец;

        // Each НапоминаниеДоски item is drawn by ВидНапоминания; the whole strip is hidden while
        // ЕстьНапоминания is false.
        var плашка = new ItemsControl
        {
            Margin = new Thickness(0, 0, 14, 12),
            ItemTemplate = new FuncDataTemplate<НапоминаниеДоски>((_, _) => ВидНапоминания()),
        };
        плашка.Bind(ItemsControl.ItemsSourceProperty, new Binding("Напоминания"));
        плашка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьНапоминания"));
        столбец.Children.Add(плашка);

        // The board's item panel comes from ПанельДоски. Each tile view model type below is
        // matched to its own view builder, so adding a tile type needs a matching entry here.
        var доска = new ItemsControl
        {
            Name = "Доска",
            ItemsPanel = new FuncTemplate<Panel?>(ПанельДоски),
        };
        доска.Bind(ItemsControl.ItemsSourceProperty, new Binding("Плитки"));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаКапитала>((_, _) => ВидКапитала()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаОсталось>((_, _) => ВидОсталось()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаБюджета>((_, _) => ВидБюджета()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаМожно>((_, _) => ВидМожно()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаСкорости>((_, _) => ВидСкорости()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаДнейНедели>((_, _) => ВидДнейНедели()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаДоходРасход>((_, _) => ВидДоходРасход()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаДинамики>((_, _) => ВидДинамики()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаЗаписей>((_, _) => ВидЗаписей()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаСчетов>((_, _) => ВидСчетов()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаПлатежей>((_, _) => ВидПлатежей()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаЦели>((_, _) => ВидЦели()));
        доска.DataTemplates.Add(new FuncDataTemplate<СвояПлитка>((_, _) => ВидСвоейПлитки()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаИтогов>((_, _) => ВидИтогов()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаПрочности>((_, _) => ВидПрочности()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаРитма>((_, _) => ВидРитма()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаТоваров>((_, _) => ВидТоваров()));
        доска.DataTemplates.Add(new FuncDataTemplate<ПлиткаСроков>((_, _) => ВидСроков()));
        столбец.Children.Add(доска);

        // The add buttons live in their own РядыПлиток after the board, not among the bound tiles,
        // so they stay at the end regardless of which tiles are shown.
        var ряды = new РядыПлиток();
        столбец.Children.Add(ряды);

        var цель = КнопкаДобавить("Цель накопления…",
            "Цель накопления: сколько нужно, где копим — прогресс и прогноз сами");
        // ДобавитьЦель and ДобавитьВиджет are the click handlers that start adding a goal tile or
        // a custom tile.
        цель.Click += ДобавитьЦель;
        ряды.Children.Add(цель);

        var своя = КнопкаДобавить("Своё число…",
            "Своя плитка: одно число по вашим условиям — сумма, процент или остаток до цели");
        своя.Click += ДобавитьВиджет;
        ряды.Children.Add(своя);

        // The tree is built in code, so Name alone does not register the board; a NameScope set on
        // this control, with "Доска" registered and then completed, is what lets name lookups from
        // this control find it.
        var имена = new NameScope();
        имена.Register("Доска", доска);
        NameScope.SetNameScope(this, имена);
        имена.Complete();
    }

    /// <summary>
    /// The setter's value is a DynamicResourceExtension, so the property is looked up by key in the
    /// resources and follows later changes to that resource.
    /// </summary>
    private static Setter Ресурс(AvaloniaProperty свойство, string ключ) =>
        new(свойство, new DynamicResourceExtension(ключ));

    /// <summary>Пункт меню-флажок, связанный в обе стороны со свойством доски.</summary>
    private static MenuItem Флажок(string заголовок, string путь)
    {
        // StaysOpenOnClick keeps the flyout open after a toggle, so several tiles can be switched
        // in one visit.
        var пункт = new MenuItem
        {
            Header = заголовок,
            ToggleType = MenuItemToggleType.CheckBox,
            StaysOpenOnClick = true,
        };
        // TwoWay writes the user's tick back to the DataContext property named by путь, and a
        // change made on that property updates the tick.
        пункт.Bind(MenuItem.IsCheckedProperty, new Binding(путь) { Mode = BindingMode.TwoWay });
        return пункт;
    }

    /// <summary>Пункт меню-переключатель, связанный в обе стороны со свойством доски.</summary>
    private static MenuItem Выбор(string заголовок, string путь)
    {
        // Same as Флажок but drawn as a radio item; each option still writes only its own bound
        // property.
        var пункт = new MenuItem
        {
            Header = заголовок,
            ToggleType = MenuItemToggleType.Radio,
            StaysOpenOnClick = true,
        };
        пункт.Bind(MenuItem.IsCheckedProperty, new Binding(путь) { Mode = BindingMode.TwoWay });
        return пункт;
    }

    /// <summary>Плитка-кнопка «+ …» в конце доски.</summary>
    private static Button КнопкаДобавить(string текст, string подсказка)
    {
        // The "плитка" class gives this button the tile width, margins and template. Its local
        // MinHeight of 96 takes precedence over the style's 170, so add buttons are shorter than
        // the data tiles.
        var кнопка = new Button { MinHeight = 96 };
        кнопка.Classes.Add("плитка");
        ToolTip.SetTip(кнопка, подсказка);

        var ряд = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        кнопка.Content = ряд;

        // The plus sign and the label both carry the "тускло" class, which keeps the add buttons
        // visually quieter than the data tiles.
        var плюс = new TextBlock { Text = "+", FontSize = 20 };
        плюс.Classes.Add("тускло");
        ряд.Children.Add(плюс);

        var надпись = new TextBlock
        {
            Text = текст,
            FontSize = 13.5,
            VerticalAlignment = VerticalAlignment.Center,
        };
        надпись.Classes.Add("тускло");
        ряд.Children.Add(надпись);

        return кнопка;
    }
}
