/*
 * Builds the credits tab's whole visual tree in code, with no XAML: local styles first, then a
 * root with a bottom hint strip and two stacked layers, an empty-state message and the schedule
 * section, whose visibility flags are mutually exclusive. Every text and visibility comes from
 * bindings with plain paths, so they read from whatever DataContext the control gets. The schedule
 * section has a credit header bar, a summary and a payment table. The ListBox and its fixed-width
 * table are kept in fields and registered by name. The control's click, key and menu handlers are
 * wired here but implemented elsewhere.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Вкладка «Кредиты» — список кредитов и график выбранного.</summary>
public partial class РазделКредитов : UserControl
{
    /// <summary>
    /// Assigned in ТаблицаГрафика. Null until ПостроитьРазметку has run.
    /// </summary>
    private DockPanel Таблица = null!;
    private ListBox График = null!;

    /// <summary>
    /// Styles are added before any child exists, so the class selectors apply from the first
    /// layout. Name registrations happen inside РазделГрафика, so SetNameScope and Complete come
    /// after it.
    /// </summary>
    private void ПостроитьРазметку()
    {
        ДобавитьСтили();
        var имена = new NameScope();
        var корень = new DockPanel();
        Ресурс(корень, Panel.BackgroundProperty, "ФонПанели");
        Content = корень;
        // The root DockPanel fills its last child into the remaining space. The bottom strip is
        // added first so it keeps its docked 34-pixel strip and the layers panel fills the rest.
        корень.Children.Add(НижняяСтрока());
        // A plain Panel overlays its children. НетКредитов and ЕстьКредиты decide which of the two
        // layers is visible.
        var слои = new Panel();
        корень.Children.Add(слои);
        слои.Children.Add(ПустойРаздел());
        слои.Children.Add(РазделГрафика(имена));
        NameScope.SetNameScope(this, имена);
        имена.Complete();
    }

    /// <summary>
    /// Class-based styles for this control. A row, tile or capsule only gets its look when its
    /// template sets the matching class.
    /// </summary>
    private void ДобавитьСтили()
    {
        Styles.Add(Стиль(x => x.OfType<TextBlock>().Class("число"),
            new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right),
            new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            new Setter(TextBlock.FontFamilyProperty, new FontFamily("Cascadia Mono, Consolas, monospace")),
            new Setter(TextBlock.FontSizeProperty, 12.5)));
        Styles.Add(Стиль(x => x.OfType<TextBlock>().Class("шапка"),
            new Setter(TextBlock.FontSizeProperty, 11d),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("ТекстСлабый")),
            new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right)));
        Styles.Add(Стиль(x => x.OfType<TextBlock>().Class("подпись"),
            new Setter(TextBlock.FontSizeProperty, 11d),
            new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("ТекстСлабый"))));
        Styles.Add(Стиль(x => x.OfType<TextBlock>().Class("итог"),
            new Setter(TextBlock.FontSizeProperty, 16d),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold)));
        Styles.Add(Стиль(x => x.OfType<Border>().Class("плитка"),
            new Setter(Layoutable.WidthProperty, 196d),
            new Setter(Decorator.PaddingProperty, new Thickness(12, 8)),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(6)),
            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ФонГруппы"))));
        Styles.Add(Стиль(x => x.OfType<Border>().Class("строка"),
            new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("Черта")),
            new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
            new Setter(Decorator.PaddingProperty, new Thickness(12, 5)),
            new Setter(Border.BackgroundProperty, Brushes.Transparent)));
        // Adds only a background for borders carrying both "строка" and "служебная". Padding and
        // bottom line still come from the plain "строка" style.
        Styles.Add(Стиль(x => x.OfType<Border>().Class("строка").Class("служебная"),
            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ФонГруппы"))));
        Styles.Add(Стиль(x => x.OfType<ListBox>().Class("список"),
            new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
            new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0))));
        // Strips ListBoxItem padding, margin, min height and corner radius inside "список" lists,
        // so a row template can span the full width and its height fits the row's own content.
        Styles.Add(Стиль(x => x.OfType<ListBox>().Class("список").Descendant().OfType<ListBoxItem>(),
            new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
            new Setter(Layoutable.MarginProperty, new Thickness(0)),
            new Setter(Layoutable.MinHeightProperty, 0d),
            new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
            new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch)));
        // ":selected" is the pseudo-class. Template() reaches the ContentPresenter inside the item
        // template, so the selected row's background becomes АкцентФон.
        Styles.Add(Стиль(x => x.OfType<ListBox>().Class("список").Descendant().OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>(),
            new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("АкцентФон"))));
        Styles.Add(Стиль(x => x.OfType<Border>().Class("капсула"),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
            new Setter(Decorator.PaddingProperty, new Thickness(8, 1)),
            new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right)));
        Styles.Add(Стиль(x => x.OfType<Border>().Class("капсула").Child().OfType<TextBlock>(),
            new Setter(TextBlock.FontSizeProperty, 11.5),
            new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("ТекстТусклый"))));
        // Capsule state classes stack on the base capsule style. Only the text colour, weight and
        // background change; size and alignment stay.
        Styles.Add(Стиль(x => x.OfType<Border>().Class("капсула").Class("оплачен").Child().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Приход"))));
        Styles.Add(Стиль(x => x.OfType<Border>().Class("капсула").Class("просрочен"),
            new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(Color.FromUInt32(0x2EC8402Fu)))));
        Styles.Add(Стиль(x => x.OfType<Border>().Class("капсула").Class("просрочен").Child().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Минус")),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold)));
        Styles.Add(Стиль(x => x.OfType<Border>().Class("капсула").Class("следующий"),
            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("АкцентФон"))));
        Styles.Add(Стиль(x => x.OfType<Border>().Class("капсула").Class("следующий").Child().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Акцент")),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold)));
        Styles.Add(new СтилиСтрокОтчёта());
    }

    /// <summary>
    /// Wraps a selector function and any number of setters into a Style. With no setters the style
    /// matches but changes nothing.
    /// </summary>
    private static Style Стиль(Func<Selector?, Selector> выбор, params Setter[] установки)
    {
        var стиль = new Style(выбор);
        foreach (var установка in установки)
            стиль.Setters.Add(установка);
        return стиль;
    }

    /// <summary>
    /// Binds the property to a resource observable instead of reading the value once, so the
    /// element follows later changes of that resource, for example a theme switch.
    /// </summary>
    private static void Ресурс(StyledElement элемент, AvaloniaProperty свойство, string ключ) =>
        элемент.Bind(свойство, элемент.GetResourceObservable(ключ));

    /// <summary>
    /// Bottom strip. The "*,Auto" grid gives the right column the currency label at its natural
    /// width, and the hint takes what is left and trims with an ellipsis.
    /// </summary>
    private static Border НижняяСтрока()
    {
        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var подсказка = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
            Classes = { "тускло" },
            TextTrimming = TextTrimming.CharacterEllipsis,
            Text = "Двойной щелчок, Enter или стрелка справа у выбранной строки — открыть запись платежа",
            [!Visual.IsVisibleProperty] = new Binding("ЕстьКредиты"),
        };
        Grid.SetColumn(подсказка, 0);
        сетка.Children.Add(подсказка);
        var валюта = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12.5,
            Classes = { "тускло" },
            [!Visual.IsVisibleProperty] = new Binding("ЕстьКредиты"),
            [!TextBlock.TextProperty] = new Binding("ВалютаКредита") { StringFormat = "суммы в {0}" },
        };
        Grid.SetColumn(валюта, 1);
        сетка.Children.Add(валюта);

        var полоса = new Border
        {
            Height = 34,
            Padding = new Thickness(14, 0),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = сетка,
        };
        DockPanel.SetDock(полоса, Dock.Bottom);
        Ресурс(полоса, Border.BackgroundProperty, "ФонГруппы");
        Ресурс(полоса, Border.BorderBrushProperty, "Черта");
        return полоса;
    }

    /// <summary>
    /// Shown only while НетКредитов is true. MaxWidth 560 keeps the wrapped hint readable on wide
    /// windows.
    /// </summary>
    private static StackPanel ПустойРаздел()
    {
        var пусто = new StackPanel
        {
            Margin = new Thickness(40),
            Spacing = 8,
            MaxWidth = 560,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            [!Visual.IsVisibleProperty] = new Binding("НетКредитов"),
        };
        пусто.Children.Add(new TextBlock { Text = "Кредитов пока нет.", FontSize = 15, TextWrapping = TextWrapping.Wrap });
        пусто.Children.Add(new TextBlock
        {
            Classes = { "тускло" },
            TextWrapping = TextWrapping.Wrap,
            Text = "Заведите кредит: «Счета» → «Вклад, кредит» → «Кредит…» — здесь появится график платежей: что оплачено, что впереди и что просрочено.",
        });
        return пусто;
    }

    /// <summary>
    /// Both header bars dock to the top in the order added, so the panel sits above the summary.
    /// The table, added last, fills the remaining height.
    /// </summary>
    private DockPanel РазделГрафика(NameScope имена)
    {
        var раздел = new DockPanel { [!Visual.IsVisibleProperty] = new Binding("ЕстьКредиты") };
        раздел.Children.Add(ПанельКредита());
        раздел.Children.Add(СводкаКредита());
        раздел.Children.Add(ТаблицаГрафика(имена));
        return раздел;
    }

    /// <summary>
    /// The "Auto,*,Auto…" layout leaves column 1 as an empty stretching gap, which pushes the
    /// checkbox, buttons and eye toggle to the right edge.
    /// </summary>
    private Border ПанельКредита()
    {
        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto,Auto,Auto,Auto") };

        // The combo box and the title share column 0. Their visibility is bound to
        // НесколькоКредитов and its negation, so exactly one of them shows.
        var выбор = new ComboBox
        {
            MinWidth = 240,
            Height = 32,
            VerticalAlignment = VerticalAlignment.Center,
            ItemTemplate = new FuncDataTemplate<КредитВСписке>((_, _) => ЭлементКредита()),
            [!ItemsControl.ItemsSourceProperty] = new Binding("Кредиты"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("ВыбранныйКредит"),
            [!Visual.IsVisibleProperty] = new Binding("НесколькоКредитов"),
        };
        Grid.SetColumn(выбор, 0);
        ToolTip.SetTip(выбор, "Какой кредит показать");
        сетка.Children.Add(выбор);

        var название = new TextBlock
        {
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("НазваниеКредита"),
            [!Visual.IsVisibleProperty] = new Binding("!НесколькоКредитов"),
        };
        Grid.SetColumn(название, 0);
        сетка.Children.Add(название);

        var закрытые = new CheckBox
        {
            Content = "и закрытые",
            Margin = new Thickness(12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            [!ToggleButton.IsCheckedProperty] = new Binding("ПоказыватьЗакрытые") { Mode = BindingMode.TwoWay },
            [!Visual.IsVisibleProperty] = new Binding("ЕстьЗакрытые"),
        };
        Grid.SetColumn(закрытые, 2);
        ToolTip.SetTip(закрытые, "Показать в списке и кредиты, чьи счета убраны в архив");
        сетка.Children.Add(закрытые);

        сетка.Children.Add(КнопкаКредита(3, "Досрочное погашение…", Досрочно,
            "Внесли сверх графика: перевод на счёт кредита и пересчёт плановых платежей — меньше платёж или короче срок"));
        сетка.Children.Add(КнопкаКредита(4, "Сменить ставку…", СменитьСтавку,
            "Банк изменил ставку с даты: плановые платежи после неё пересчитаются при прежнем сроке"));
        сетка.Children.Add(КнопкаКредита(5, "Пересчитать график…", ПересчитатьГрафик,
            "Плановые платежи заново от долга на дату — без записей по карте; долг по банку другой — разница поправкой по сверке"));
        сетка.Children.Add(КнопкаДействия(6, "В Excel…", ВExcel,
            "Тот же отчёт книгой Excel: договор, строки по записям, итоги"));

        // Column 7 is the last of the eight defined columns.
        var глаз = new КнопкаГлаза { Margin = new Thickness(10, 0, 0, 0) };
        Grid.SetColumn(глаз, 7);
        сетка.Children.Add(глаз);

        var полоса = new Border
        {
            Padding = new Thickness(16, 8),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = сетка,
        };
        DockPanel.SetDock(полоса, Dock.Top);
        Ресурс(полоса, Border.BorderBrushProperty, "Черта");
        return полоса;
    }

    /// <summary>
    /// Shared button factory: places the button in the given grid column, hooks Click and sets the
    /// tooltip. The Excel button uses it directly, so it has no right margin and no ЕстьКредиты
    /// binding of its own.
    /// </summary>
    private static Button КнопкаДействия(int столбец, string текст, EventHandler<RoutedEventArgs> нажатие, string подсказка)
    {
        var кнопка = new Button
        {
            Content = текст,
            Height = 28,
            Padding = new Thickness(10, 0),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(кнопка, столбец);
        кнопка.Click += нажатие;
        ToolTip.SetTip(кнопка, подсказка);
        return кнопка;
    }

    /// <summary>
    /// Credit buttons add an 8-pixel gap to the next button and hide themselves when ЕстьКредиты is
    /// false.
    /// </summary>
    private static Button КнопкаКредита(int столбец, string текст, EventHandler<RoutedEventArgs> нажатие, string подсказка)
    {
        var кнопка = КнопкаДействия(столбец, текст, нажатие, подсказка);
        кнопка.Margin = new Thickness(0, 0, 8, 0);
        кнопка[!Visual.IsVisibleProperty] = new Binding("ЕстьКредиты");
        return кнопка;
    }

    /// <summary>
    /// Summary bar. Contract items and the explanation text are bound to ЕстьПунктыДоговора and its
    /// negation, so one replaces the other.
    /// </summary>
    private Border СводкаКредита()
    {
        var столбик = new StackPanel { Spacing = 10 };

        столбик.Children.Add(new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => ПанельПунктовДоговора()),
            ItemTemplate = new FuncDataTemplate<ПунктДоговора>((_, _) => ЭлементПунктаДоговора()),
            [!ItemsControl.ItemsSourceProperty] = new Binding("ПунктыДоговора"),
            [!Visual.IsVisibleProperty] = new Binding("ЕстьПунктыДоговора"),
        });
        столбик.Children.Add(new TextBlock
        {
            FontSize = 12,
            Classes = { "тускло" },
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("ПояснениеДоговора"),
            [!Visual.IsVisibleProperty] = new Binding("!ЕстьПунктыДоговора"),
        });

        // Tiles wrap onto a new line when the window is narrower than their combined width, with
        // 10 pixels between tiles and lines.
        var плитки = new WrapPanel { Orientation = Orientation.Horizontal, ItemSpacing = 10, LineSpacing = 10 };
        плитки.Children.Add(Плитка("Выплачено тела", "ВыплаченоТела"));
        плитки.Children.Add(Плитка("Выплачено процентов", "ВыплаченоПроцентов"));
        плитки.Children.Add(Плитка("Осталось долга", "ОсталосьДолга"));
        var проценты = Плитка("Осталось процентов по плану", "ОсталосьПроцентов");
        ToolTip.SetTip(проценты, "Проценты плановых платежей графика — сколько ещё отдать банку сверх тела");
        плитки.Children.Add(проценты);
        плитки.Children.Add(ПлиткаСледующего());
        столбик.Children.Add(плитки);

        var ход = new StackPanel
        {
            Spacing = 3,
            MaxWidth = 1020,
            HorizontalAlignment = HorizontalAlignment.Left,
            [!Visual.IsVisibleProperty] = new Binding("ЕстьПрогресс"),
        };
        // The range 0..1 means ДоляВыплаченного is a fraction. For example 0.25 fills a quarter of
        // the 560-pixel bar, about 140 pixels.
        var полоска = new ProgressBar
        {
            Minimum = 0,
            Maximum = 1,
            Width = 560,
            HorizontalAlignment = HorizontalAlignment.Left,
            Height = 6,
            MinHeight = 6,
            CornerRadius = new CornerRadius(3),
            [!RangeBase.ValueProperty] = new Binding("ДоляВыплаченного"),
        };
        Ресурс(полоска, TemplatedControl.ForegroundProperty, "Приход");
        ход.Children.Add(полоска);
        ход.Children.Add(new TextBlock
        {
            FontSize = 11.5,
            Classes = { "сумма", "тускло" },
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("ПодписьПрогресса"),
        });
        столбик.Children.Add(ход);

        var полоса = new Border
        {
            Padding = new Thickness(16, 12),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = столбик,
        };
        DockPanel.SetDock(полоса, Dock.Top);
        Ресурс(полоса, Border.BorderBrushProperty, "Черта");
        return полоса;
    }

    /// <summary>
    /// A labelled value tile. The value text is bound to the given path, so any view-model property
    /// can fill it.
    /// </summary>
    private static Border Плитка(string подпись, string путь)
    {
        var столбик = new StackPanel { Spacing = 2 };
        столбик.Children.Add(new TextBlock { Text = подпись, Classes = { "подпись" } });
        столбик.Children.Add(new TextBlock { Classes = { "сумма", "итог" }, [!TextBlock.TextProperty] = new Binding(путь) });
        return new Border { Classes = { "плитка" }, Child = столбик };
    }

    /// <summary>
    /// Next-payment tile. When ЕстьСледующийПлатёж is true it shows the amount and a "date · state"
    /// line. Otherwise only the state text shows, in bold. Width 240 is a local value, so it beats
    /// the 196 set by the "плитка" style.
    /// </summary>
    private static Border ПлиткаСледующего()
    {
        var столбик = new StackPanel { Spacing = 2 };
        столбик.Children.Add(new TextBlock { Text = "Следующий платёж", Classes = { "подпись" } });

        var сумма = new TextBlock
        {
            Classes = { "сумма", "итог" },
            [!TextBlock.TextProperty] = new Binding("СледующийПлатёж"),
            [!Visual.IsVisibleProperty] = new Binding("ЕстьСледующийПлатёж"),
        };
        // BindClass adds "минус" to the element while СледующийПросрочен is true and removes it
        // when false.
        сумма.BindClass("минус", new Binding("СледующийПросрочен"), null!);
        столбик.Children.Add(сумма);

        var когда = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            [!Visual.IsVisibleProperty] = new Binding("ЕстьСледующийПлатёж"),
            Inlines = new InlineCollection
            {
                new Run { [!Run.TextProperty] = new Binding("ДатаСледующего") },
                new Run(" · "),
                new Run { [!Run.TextProperty] = new Binding("СостояниеСледующего") },
            },
        };
        когда.BindClass("минус", new Binding("СледующийПросрочен"), null!);
        столбик.Children.Add(когда);

        столбик.Children.Add(new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("СостояниеСледующего"),
            [!Visual.IsVisibleProperty] = new Binding("!ЕстьСледующийПлатёж"),
        });

        return new Border { Classes = { "плитка" }, Width = 240, Child = столбик };
    }

    /// <summary>
    /// Builds the payment table: a header row plus the ListBox of schedule rows inside a
    /// horizontally scrolling viewer.
    /// </summary>
    private ScrollViewer ТаблицаГрафика(NameScope имена)
    {
        // Eight columns but seven titles. The last 28-pixel column has no header text.
        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("44,100,*,*,*,*,158,28") };
        string[] заголовки = ["№", "ДАТА", "ПЛАТЁЖ", "ПРОЦЕНТЫ", "ТЕЛО", "ОСТАТОК ДОЛГА", "СОСТОЯНИЕ"];
        for (int i = 0; i < заголовки.Length; i++)
        {
            var заголовок = new TextBlock { Text = заголовки[i], Classes = { "шапка" } };
            // Only "№" and "ДАТА" are left-aligned. The "шапка" style right-aligns the numeric
            // column titles.
            if (i < 2)
                заголовок.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetColumn(заголовок, i);
            шапка.Children.Add(заголовок);
        }
        var рамкаШапки = new Border
        {
            Padding = new Thickness(12, 6),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = шапка,
        };
        DockPanel.SetDock(рамкаШапки, Dock.Top);
        Ресурс(рамкаШапки, Border.BorderBrushProperty, "Черта");

        График = new ListBox
        {
            Name = "График",
            Classes = { "список" },
            ItemTemplate = new FuncDataTemplate<СтрокаГрафикаКредита>((_, _) => ЭлементСтрокиГрафика()),
            ContextFlyout = МенюГрафика(),
            [!ItemsControl.ItemsSourceProperty] = new Binding("СтрокиГрафика"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("ВыбраннаяСтрока") { Mode = BindingMode.TwoWay },
        };
        // Registered under the same name as its Name property, so a name lookup in this control's
        // scope finds it once Complete has run.
        имена.Register("График", График);
        График.DoubleTapped += ОткрытьСтроку;
        График.KeyDown += КлавишаГрафика;
        График.KeyUp += МенюСКлавиатуры;

        // Fixed width of 800, left-aligned. A viewport narrower than that gets a horizontal
        // scrollbar from the enclosing ScrollViewer.
        Таблица = new DockPanel
        {
            Name = "Таблица",
            Width = 800,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        имена.Register("Таблица", Таблица);
        Таблица.Children.Add(рамкаШапки);
        Таблица.Children.Add(График);

        var прокрутка = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = Таблица,
        };
        // ПодогнатьТаблицу runs on every size change of the viewport.
        прокрутка.SizeChanged += ПодогнатьТаблицу;
        return прокрутка;
    }

    /// <summary>
    /// Context menu of the schedule list. Every item hides or shows through its own bound flag, and
    /// the Opening handler runs each time before the menu appears.
    /// </summary>
    private MenuFlyout МенюГрафика()
    {
        var меню = new MenuFlyout();
        меню.Opening += МенюГрафикаОткрывается;

        var открыть = ПунктМеню(МенюОткрыть, "МожноОткрыть",
            "Карточка записи — та же, что из ленты: сумма, дата, счёт, проценты",
            Иконка(new Значок { Размер = 15, Что = Значки.Действия.Правка }, "Текст"));
        // Unlike the other items, the header text of this one is bound, so the view model can word
        // it.
        открыть[!MenuItem.HeaderProperty] = new Binding("ЗаголовокОткрыть");
        открыть.FontWeight = FontWeight.SemiBold;
        // InputGesture only shows "Enter" next to the header. It does not register a key binding.
        открыть.InputGesture = KeyGesture.Parse("Enter");
        меню.Items.Add(открыть);

        var провести = ПунктМеню(МенюПровести, "МожноПровести",
            "Платёж случился: перевод тела и проценты проводятся вместе — войдут в остатки счёта оплаты и долга",
            Иконка(new Значок { Размер = 14, Что = Значки.Галочка }, "Приход"));
        провести.Header = "Провести";
        меню.Items.Add(провести);

        var просроченные = ПунктМеню(МенюПровестиПросроченные, "ЕстьПросроченные",
            "Все платежи с прошедшей датой, что стоят в плане, — каждый своей датой по графику, вместе с процентами",
            Иконка(new Значок { Размер = 14, Что = Значки.Галочка }, "Приход"));
        просроченные[!MenuItem.HeaderProperty] = new Binding("ЗаголовокПросроченных");
        меню.Items.Add(просроченные);

        var отменить = ПунктМеню(МенюОтменить, "МожноОтменить",
            "Платёж обратно в план — перевод тела и проценты; остатки долга и счёта оплаты изменятся",
            Иконка(new Значок { Размер = 15, Что = Значки.Действия.Откат }, "Текст"));
        отменить.Header = "Отменить проведение…";
        меню.Items.Add(отменить);

        // The separator is bound to the same flag as the item below it, so it never shows without
        // that item.
        меню.Items.Add(new Separator { [!Visual.IsVisibleProperty] = new Binding("МожноВЛенту") });

        var вЛенту = ПунктМеню(МенюВЛенту, "МожноВЛенту",
            "Лента с отбором по счёту кредита, курсор — на этой записи",
            Иконка(new Значок { Размер = 15, Что = Значки.Рельса.Операции }, "Текст"));
        вЛенту.Header = "Показать в ленте";
        меню.Items.Add(вЛенту);

        return меню;
    }

    /// <summary>
    /// Builds a menu item with an icon, a tooltip, a Click handler and visibility bound to the
    /// named flag. The header is set by the caller, either as fixed text or through a binding.
    /// </summary>
    private static MenuItem ПунктМеню(EventHandler<RoutedEventArgs> нажатие, string видимость, string подсказка, Значок значок)
    {
        var пункт = new MenuItem
        {
            Icon = значок,
            [!Visual.IsVisibleProperty] = new Binding(видимость),
        };
        пункт.Click += нажатие;
        ToolTip.SetTip(пункт, подсказка);
        return пункт;
    }

    /// <summary>
    /// Binds the icon's brush to the named resource and returns the same icon, so it can be used
    /// inline in a ПунктМеню call.
    /// </summary>
    private static Значок Иконка(Значок значок, string кисть)
    {
        Ресурс(значок, Значок.КистьProperty, кисть);
        return значок;
    }
}
