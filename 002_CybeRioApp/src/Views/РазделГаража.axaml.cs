/*
 * Builds the garage section's view in code instead of markup. The header holds action buttons and
 * an archive toggle. The car collection is shown either as tiles or as a list, with an empty-state
 * message. A resizable side card shows the selected car's details. Most controls bind by property
 * name to the section's DataContext, but the card rebinds its own DataContext to "Справка", so
 * section-level properties inside it go through СвязьРаздела to the enclosing UserControl.
 * ДобавитьСтили runs before the tree is built and registers styles keyed to the class names that
 * these controls and the item templates set. Clicks are wired to the class's handler methods.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделГаража : UserControl
{
    /// <summary>
    /// Shared monospace family for the odometer reading, the "число" cells and plate text. The
    /// comma-separated list is tried in order, so a machine without the first font falls back to
    /// the next.
    /// </summary>
    static readonly FontFamily Моно = new("Cascadia Mono, Consolas, monospace");

    /// <summary>
    /// Returns a DynamicResourceExtension, so a property follows the resource key at runtime
    /// instead of copying today's brush. It is used both in "[!Prop] =" bindings and as a Setter
    /// value in ДобавитьСтили.
    /// </summary>
    static DynamicResourceExtension Ресурс(string ключ) => new(ключ);

    /// <summary>
    /// Resolves against the element's own DataContext. Default mode leaves each property's default
    /// in place, so TwoWay is passed explicitly where the view writes back (SelectedItem,
    /// IsChecked, SelectedIndex). Paths starting with "!", such as "!ТратНет", are negated by
    /// Avalonia's binding syntax.
    /// </summary>
    static Binding Связь(string путь, BindingMode режим = BindingMode.Default) => new(путь) { Mode = режим };

    // Свойство модели раздела там, где у ветки свой DataContext.
    static Binding СвязьРаздела(string путь, BindingMode режим = BindingMode.Default) => new("DataContext." + путь)
    {
        Mode = режим,
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
    };

    /// <summary>
    /// The view is built in code, so names are registered by hand in one NameScope. The scope is
    /// attached and completed only after the whole tree exists. The resize handle is given "Панель"
    /// directly: an ElementName binding made before the scope is attached finds no scope.
    /// </summary>
    void InitializeComponent()
    {
        var имена = new NameScope();
        ДобавитьСтили();

        var пробег = new Button
        {
            Classes = { "шапка" },
            [!InputElement.IsEnabledProperty] = Связь("ЕстьВыбор"),
            FontWeight = FontWeight.SemiBold,
            [ToolTip.TipProperty] = "Число с одометра на сегодня или на другой день — по нему считаются ТО по пробегу и расход топлива",
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 7,
                Children =
                {
                    new Значок { Размер = 14, Что = Значки.Рельса.Гараж, [!Значок.КистьProperty] = Ресурс("Текст") },
                    new TextBlock { Text = "Пробег…" },
                },
            },
        };
        пробег.Click += ВнестиПробег;

        var добавить = new Button
        {
            Classes = { "шапка" },
            [ToolTip.TipProperty] = "Завести машину",
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 7,
                Children =
                {
                    new Значок { Размер = 14, Что = Значки.Действия.Добавить, [!Значок.КистьProperty] = Ресурс("Текст") },
                    new TextBlock { Text = "Машина" },
                },
            },
        };
        добавить.Click += Добавить;
        РядДействий.SetПрятать(добавить, 1);

        var изменить = new Button
        {
            Classes = { "шапка" },
            [!InputElement.IsEnabledProperty] = Связь("ЕстьВыбор"),
            Content = "Изменить…",
        };
        изменить.Click += Изменить;
        РядДействий.SetПрятать(изменить, 3);

        var архив = new Button
        {
            Classes = { "шапка" },
            [!InputElement.IsEnabledProperty] = Связь("ЕстьВыбор"),
            [!ContentControl.ContentProperty] = Связь("ПодписьАрхива"),
            [ToolTip.TipProperty] = "Продали — в архив: пробег, сроки и история остаются, сроки машины уходят в архив вместе с ней",
        };
        архив.Click += Архив;
        РядДействий.SetПрятать(архив, 4);

        var удалить = new Button
        {
            Classes = { "шапка" },
            [!InputElement.IsEnabledProperty] = Связь("ЕстьВыбор"),
            Content = "Удалить",
            [ToolTip.TipProperty] = "Удалить машину; есть пробег и сроки — программа спросит, удалять ли их вместе с ней. Проданную лучше «В архив»: история останется",
        };
        удалить.Click += Удалить;
        РядДействий.SetПрятать(удалить, 5);

        var заготовка = new MenuItem
        {
            Header = "Пустая заготовка…",
            [ToolTip.TipProperty] = "Книга Excel со счётчиками и машинами этой базы: впишите даты и числа",
        };
        заготовка.Click += ЗаготовкаExcel;
        var загрузка = new MenuItem
        {
            Header = "Загрузить из Excel…",
            [ToolTip.TipProperty] = "Заполненная таблица (xlsx или csv): покажет, что куда ляжет, и запишет разом",
        };
        загрузка.Click += ЗагрузитьExcel;

        var excel = new Button
        {
            Classes = { "шапка" },
            [ToolTip.TipProperty] = "Показания счётчиков и пробег машин таблицей Excel: пустая заготовка и загрузка заполненной — для истории за годы",
            Flyout = new MenuFlyout
            {
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                Items = { заготовка, загрузка },
            },
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 7,
                Children =
                {
                    new Значок { Размер = 14, Что = Значки.Таблица, [!Значок.КистьProperty] = Ресурс("Текст") },
                    new TextBlock { Text = "Excel…" },
                },
            },
        };
        РядДействий.SetПрятать(excel, 7);

        var ряд = new РядДействий
        {
            [Grid.ColumnProperty] = 0,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
        };
        ряд.Children.Add(пробег);
        ряд.Children.Add(Разделитель());
        ряд.Children.Add(добавить);
        ряд.Children.Add(изменить);
        ряд.Children.Add(архив);
        ряд.Children.Add(удалить);
        ряд.Children.Add(Разделитель());
        ряд.Children.Add(excel);

        var шапка = new Border
        {
            [DockPanel.DockProperty] = Dock.Top,
            Height = 46,
            Padding = new Thickness(10, 0),
            [!Border.BorderBrushProperty] = Ресурс("Черта"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children =
                {
                    ряд,
                    new CheckBox
                    {
                        [Grid.ColumnProperty] = 1,
                        Content = "Показывать архивные",
                        [!ToggleButton.IsCheckedProperty] = Связь("ПоказыватьАрхивные", BindingMode.TwoWay),
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                },
            },
        };

        var плашки = new ListBox
        {
            Classes = { "плашки" },
            [!ItemsControl.ItemsSourceProperty] = Связь("Строки"),
            [!SelectingItemsControl.SelectedItemProperty] = Связь("Выбранная", BindingMode.TwoWay),
            [!Visual.IsVisibleProperty] = Связь("Картинки"),
            ItemsPanel = ПанельРяда,
            ItemTemplate = new FuncDataTemplate<СтрокаМашины>((_, _) => ПостроитьПлитку()),
        };
        плашки.DoubleTapped += СписокДвойнойЩелчок;

        var список = new ListBox
        {
            Name = "Список",
            Classes = { "список" },
            [!ItemsControl.ItemsSourceProperty] = Связь("Строки"),
            [!SelectingItemsControl.SelectedItemProperty] = Связь("Выбранная", BindingMode.TwoWay),
            [!Visual.IsVisibleProperty] = Связь("Списком"),
            ItemTemplate = new FuncDataTemplate<СтрокаМашины>((_, _) => ПостроитьСтроку()),
        };
        имена.Register("Список", список);
        список.DoubleTapped += СписокДвойнойЩелчок;

        var пусто = new StackPanel
        {
            [!Visual.IsVisibleProperty] = Связь("Пусто"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            MaxWidth = 460,
            Spacing = 10,
            Children =
            {
                new TextBlock
                {
                    Text = "Машин пока нет",
                    FontSize = 16,
                    FontWeight = FontWeight.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                },
                new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    Classes = { "тускло" },
                    Text = "Заведите машину кнопкой «Машина» и впишите пробег. Тогда ей можно завести сроки — ОСАГО, КАСКО, ТО по пробегу и по времени, смену шин, — а программа напомнит заранее.",
                },
            },
        };

        var панель = new Border
        {
            Name = "Панель",
            [Grid.ColumnProperty] = 1,
            Width = 426,
            [!Border.BorderBrushProperty] = Ресурс("Черта"),
            BorderThickness = new Thickness(1, 0, 0, 0),
            [!Border.BackgroundProperty] = Ресурс("ФонПанели"),
        };
        имена.Register("Панель", панель);
        панель.Child = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children =
            {
                new РучкаШирины
                {
                    [Grid.ColumnProperty] = 0,
                    Цель = панель,
                    Слева = true,
                    Наименьшая = 360,
                    Наибольшая = 900,
                },
                Карточка(),
            },
        };

        Content = new DockPanel
        {
            [!Panel.BackgroundProperty] = Ресурс("ФонПанели"),
            Children =
            {
                шапка,
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new Panel
                        {
                            [Grid.ColumnProperty] = 0,
                            Children = { плашки, список, пусто },
                        },
                        панель,
                    },
                },
            },
        };

        NameScope.SetNameScope(this, имена);
        имена.Complete();
    }

    /// <summary>
    /// Thin vertical rule between header button groups. A new Border is built on every call because
    /// one control instance can sit in only one parent, and the header uses two of them.
    /// </summary>
    static Border Разделитель() => new()
    {
        Width = 1,
        Height = 20,
        Margin = new Thickness(4, 0),
        [!Border.BackgroundProperty] = Ресурс("Черта"),
    };

    /// <summary>
    /// Builds the side card. The returned ScrollViewer binds its DataContext to "Справка", so every
    /// plain Связь inside it reads from that object, not from the section model. Its own IsVisible
    /// must therefore use СвязьРаздела: a plain "ЕстьСправка" on the same element would be looked
    /// up on Справка itself.
    /// </summary>
    ScrollViewer Карточка()
    {
        // The card's own mileage button shares the ВнестиПробег handler with the header button, so
        // both entry points act the same. It has no ЕстьВыбор binding, because it lives inside the
        // card, whose visibility is governed by ЕстьСправка.
        var пробег = new Button
        {
            Content = "Пробег…",
            Padding = new Thickness(10, 3),
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 8, 0, 0),
        };
        пробег.Click += ВнестиПробег;

        // Placed after the deadlines list rather than inside it, so it stays visible when
        // ЕстьСроки is false and the list hides.
        var срок = new Button
        {
            Classes = { "ссылка" },
            Content = "+ срок машины",
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(0, 4),
            [ToolTip.TipProperty] = "ОСАГО, КАСКО, ТО по пробегу и по времени, смена шин, техосмотр",
        };
        срок.Click += ДобавитьСрок;

        // The picture area appears only when Картинки is set. The silhouette and the photo are
        // stacked in one Panel, and each has its own visibility flag. If both flags were true, the
        // photo Border, added later, would draw over the silhouette.
        var образ = new Panel
        {
            Height = 170,
            [!Visual.IsVisibleProperty] = Связь("Картинки"),
            Children =
            {
                new СилуэтТехники
                {
                    // Body type and colour come from the Справка object, so the silhouette redraws
                    // when the selected car changes.
                    [!СилуэтТехники.ВидProperty] = Связь("Кузов"),
                    [!СилуэтТехники.ЦветProperty] = Связь("Цвет"),
                    [!Visual.IsVisibleProperty] = Связь("ПоказатьРисунок"),
                },
                new Border
                {
                    CornerRadius = new CornerRadius(10),
                    ClipToBounds = true,
                    [!Visual.IsVisibleProperty] = Связь("ПоказатьФото"),
                    Child = new Image
                    {
                        [!Image.SourceProperty] = Связь("Фото"),
                        Stretch = Stretch.UniformToFill,
                    },
                },
            },
        };

        var заголовок = new StackPanel
        {
            Children =
            {
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("Заголовок"),
                    FontSize = 16,
                    FontWeight = FontWeight.SemiBold,
                    TextWrapping = TextWrapping.Wrap,
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("Подзаголовок"),
                    FontSize = 11.5,
                    Classes = { "тускло" },
                    TextWrapping = TextWrapping.Wrap,
                },
            },
        };

        // Odometer block: the large monospace reading, the date it was taken, an average line
        // shown only when ЕстьВСреднем, and then the card's mileage button.
        var одометр = new StackPanel
        {
            Children =
            {
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("Пробег"),
                    FontSize = 24,
                    FontWeight = FontWeight.SemiBold,
                    FontFamily = Моно,
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("ДатаПробега"),
                    FontSize = 12,
                    Classes = { "тускло" },
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("ВСреднем"),
                    [!Visual.IsVisibleProperty] = Связь("ЕстьВСреднем"),
                    FontSize = 12,
                    Margin = new Thickness(0, 4, 0, 0),
                },
                пробег,
            },
        };

        // FuncDataTemplate<СтрокаСрока> matches only items of that type. Each deadline row is
        // built fresh by the СтрокаСрока() method.
        var сроки = new StackPanel
        {
            Children =
            {
                new TextBlock { Text = "СРОКИ МАШИНЫ", Classes = { "заголовокБлока" } },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = Связь("Сроки"),
                    [!Visual.IsVisibleProperty] = Связь("ЕстьСроки"),
                    ItemTemplate = new FuncDataTemplate<СтрокаСрока>((_, _) => СтрокаСрока()),
                },
                срок,
            },
        };

        // Cost block. ОткудаТраты is shown when ЕстьТраты is false, and the expense ItemsControl
        // is shown when it is true, so exactly one of the two appears for a given value.
        var траты = new StackPanel
        {
            Spacing = 3,
            Children =
            {
                new Grid
                {
                    // Title in the star column and the period picker in the Auto column, so the
                    // picker keeps its natural width and the title takes the rest.
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new TextBlock
                        {
                            // The title text is bound rather than fixed, so the model can change
                            // it.
                            [!TextBlock.TextProperty] = Связь("ЗаголовокСтоимости"),
                            Classes = { "заголовокБлока" },
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                        new ComboBox
                        {
                            [Grid.ColumnProperty] = 1,
                            ItemsSource = ГаражМодель.Отрезки,
                            FontSize = 12,
                            MinHeight = 26,
                            Padding = new Thickness(8, 2),
                            [!Visual.IsVisibleProperty] = Связь("!ТратНет"),
                            [!SelectingItemsControl.SelectedIndexProperty] = СвязьРаздела("Отрезок", BindingMode.TwoWay),
                        },
                    },
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("СтоимостьВсего"),
                    FontSize = 20,
                    FontWeight = FontWeight.SemiBold,
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("ОткудаТраты"),
                    FontSize = 12,
                    Classes = { "тускло" },
                    TextWrapping = TextWrapping.Wrap,
                    [!Visual.IsVisibleProperty] = Связь("!ЕстьТраты"),
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("СтоимостьНаКм"),
                    FontSize = 12.5,
                    TextWrapping = TextWrapping.Wrap,
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("СтоимостьВМесяц"),
                    FontSize = 12.5,
                    TextWrapping = TextWrapping.Wrap,
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("Проехала"),
                    FontSize = 11.5,
                    Classes = { "тускло" },
                    TextWrapping = TextWrapping.Wrap,
                },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = Связь("Траты"),
                    [!Visual.IsVisibleProperty] = Связь("ЕстьТраты"),
                    Margin = new Thickness(0, 6, 0, 0),
                    ItemTemplate = ШаблонСтрокиСписка(),
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("РасходТоплива"),
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 4, 0, 0),
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("Потеря"),
                    [!Visual.IsVisibleProperty] = Связь("ЕстьПотеря"),
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 4, 0, 0),
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("ПодсказкаРасхода"),
                    [!Visual.IsVisibleProperty] = Связь("ЕстьПодсказкаРасхода"),
                    FontSize = 11.5,
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.ForegroundProperty] = Ресурс("Минус"),
                    Margin = new Thickness(0, 2, 0, 0),
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = Связь("СоставИтога"),
                    FontSize = 11,
                    Classes = { "тускло" },
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 4, 0, 0),
                },
            },
        };

        // The whole mileage-history section, heading included, hides when ЕстьИстория is false.
        var пробеги = new StackPanel
        {
            [!Visual.IsVisibleProperty] = Связь("ЕстьИстория"),
            Children =
            {
                new TextBlock { Text = "ПРОБЕГ", Classes = { "заголовокБлока" } },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = Связь("История"),
                    ItemTemplate = ШаблонСтрокиПробега(),
                },
            },
        };

        // With horizontal scrolling disabled, children are measured at the panel's width, which
        // lets the wrapping TextBlocks wrap instead of growing sideways. Column 1 is used because
        // column 0 of the panel's grid holds the РучкаШирины resize handle.
        return new ScrollViewer
        {
            [Grid.ColumnProperty] = 1,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            [!StyledElement.DataContextProperty] = Связь("Справка"),
            [!Visual.IsVisibleProperty] = СвязьРаздела("ЕстьСправка"),
            Content = new StackPanel
            {
                Margin = new Thickness(18, 16, 18, 20),
                Spacing = 16,
                Children = { образ, заголовок, одометр, сроки, траты, пробеги },
            },
        };
    }

    /// <summary>
    /// Adds every style to this control's Styles, so they apply to all descendants, including items
    /// created by the templates. It is called before the tree is built. Where two selectors match
    /// with equal specificity, the one added later wins, so each combined-class rule comes after
    /// its base rule.
    /// </summary>
    void ДобавитьСтили()
    {
        // Base look of a list row: transparent fill, bottom rule only, and a 52-pixel minimum
        // height.
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brushes.Transparent),
                new Setter(Border.BorderBrushProperty, Ресурс("Черта")),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                new Setter(Border.PaddingProperty, new Thickness(12, 6)),
                new Setter(Layoutable.MinHeightProperty, 52d),
            },
        });
        // Matches only elements carrying both "строка" and "архивная". Archived rows stay in the
        // list but drop to 0.55 opacity.
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка").Class("архивная"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.55) },
        });
        // Strips the ListBox's own padding, background and border, so the rows define the look.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("список"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
            },
        });
        // Zeroes item padding, margin, minimum height and corner radius, so each row's Border
        // alone sets spacing and height.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("список").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0)),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
            },
        });
        // Selection in list mode is shown by tinting the item's template ContentPresenter with the
        // АкцентФон resource.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("список").Descendant().OfType<ListBoxItem>().Class(":selected")
            .Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Ресурс("АкцентФон")) },
        });
        // Small semibold caption used for block titles such as "СРОКИ МАШИНЫ" and "ПРОБЕГ", with 6
        // pixels below it.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("заголовокБлока"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TextBlock.ForegroundProperty, Ресурс("ТекстСлабый")),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 6)),
            },
        });
        // Default colour and size for the "когда" class.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("когда"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11.5),
                new Setter(TextBlock.ForegroundProperty, Ресурс("ТекстТусклый")),
            },
        });
        // An element with both "когда" and "скоро" switches to the accent colour in semibold. It
        // needs both classes to match.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("когда").Class("скоро"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Ресурс("Акцент")),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            },
        });
        // "когда" plus "пора" uses the Минус resource. It is added after "скоро", so if both
        // classes were present, this colour would win.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("когда").Class("пора"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Ресурс("Минус")),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            },
        });
        // Number cells are right-aligned in the mono font, so digits line up in a column.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("число"))
        {
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBlock.FontFamilyProperty, Моно),
                new Setter(TextBlock.FontSizeProperty, 12d),
            },
        });
        // Tile mode keeps 10 pixels of padding around the whole collection, while removing the
        // ListBox's background and border.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(10)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
            },
        });
        // Each tile item gets a 6-pixel margin and a 12-pixel corner radius matching the tile
        // Border. Vertical stretch lets the tile fill the item's height.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(6)),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch),
            },
        });
        // A transparent presenter in tile mode, so selection is shown only by the tile's border
        // rule below.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>()
            .Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) },
        });
        // Hides the item template part named SelectionIndicator by setting its opacity to 0. The
        // part stays in the layout, so spacing does not change.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>()
            .Template().Is<Control>().Name("SelectionIndicator"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0d) },
        });
        // Fixed 290-pixel tile width with a 1-pixel border and 14,10,14,12 padding.
        Styles.Add(new Style(x => x.OfType<Border>().Class("плашка"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 290d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
                new Setter(Border.BackgroundProperty, Ресурс("ФонГруппы")),
                new Setter(Border.BorderBrushProperty, Ресурс("Черта")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.PaddingProperty, new Thickness(14, 10, 14, 12)),
            },
        });
        // On hover, the tile border takes the ТекстСлабый brush.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>().Class(":pointerover")
            .Descendant().OfType<Border>().Class("плашка"))
        {
            Setters = { new Setter(Border.BorderBrushProperty, Ресурс("ТекстСлабый")) },
        });
        // The selected tile border grows from 1 to 2 pixels, and the padding shrinks by 1 on each
        // side (14,10,14,12 becomes 13,9,13,11). The content therefore stays in place instead of
        // shifting when selection changes.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>().Class(":selected")
            .Descendant().OfType<Border>().Class("плашка"))
        {
            Setters =
            {
                new Setter(Border.BorderBrushProperty, Ресурс("Акцент")),
                new Setter(Border.BorderThicknessProperty, new Thickness(2)),
                new Setter(Border.PaddingProperty, new Thickness(13, 9, 13, 11)),
            },
        });
        // Archived tiles dim to 0.55 opacity, the same as archived list rows.
        Styles.Add(new Style(x => x.OfType<Border>().Class("плашка").Class("архивная"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.55) },
        });
        // The plate uses fixed white and dark colours instead of resources, so it looks the same
        // whatever the theme.
        Styles.Add(new Style(x => x.OfType<Border>().Class("номер"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brushes.White),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF222222)),
                new Setter(Border.BorderThicknessProperty, new Thickness(1.2)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(3)),
                new Setter(Border.PaddingProperty, new Thickness(5, 0, 5, 1)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            },
        });
        // Text inside a "номер" Border gets its own fixed dark brush and mono semibold font,
        // independent of the theme's text colour.
        Styles.Add(new Style(x => x.OfType<Border>().Class("номер").Descendant().OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFF111111)),
                new Setter(TextBlock.FontFamilyProperty, Моно),
                new Setter(TextBlock.FontSizeProperty, 11.5),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            },
        });
        // Header buttons are 30 pixels tall inside the 46-pixel header, leaving room for vertical
        // centring.
        Styles.Add(new Style(x => x.OfType<Button>().Class("шапка"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 30d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 0)),
            },
        });
    }
}
