/*
 * Builds the meter section's whole interface in code, with no markup: class-keyed styles, a header
 * row of actions, a reminder strip, meters shown either as tiles or as a list, and a details panel
 * whose width can be dragged. Both item views bind to the same rows and the same two-way
 * selection, so switching views keeps the chosen meter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;
using System.Runtime.InteropServices;

namespace CybeRio.App.Views;

public partial class РазделКвартиры : UserControl
{
    /// <summary>
    /// Named and registered in the name scope at the end of InitializeComponent, so lookups by
    /// "Список" and "Панель" resolve only after имена.Complete() runs.
    /// </summary>
    private ListBox Список;
    /// <summary>
    /// This is the width handle's target; the handle limits it to 340–900.
    /// </summary>
    private Border Панель;

    /// <summary>
    /// The details scroller takes Справка as its DataContext. Its visibility binding therefore has
    /// to reach up to the control's own DataContext to read ЕстьСправка.
    /// </summary>
    private void InitializeComponent()
    {
        var имена = new NameScope();

        Styles.Add(new Style(x => x.OfType<Border>().Class("строка"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brushes.Transparent),
                new Setter(Border.BorderBrushProperty, Ресурс("Черта")),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                new Setter(Border.PaddingProperty, new Thickness(12, 6, 12, 6)),
                new Setter(Layoutable.MinHeightProperty, 52d),
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка").Class("архивная"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.55) }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("список"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("список").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0)),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("список").Descendant().OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Ресурс("АкцентФон")) }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("число"))
        {
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBlock.FontFamilyProperty, new FontFamily("Cascadia Mono, Consolas, monospace")),
                new Setter(TextBlock.FontSizeProperty, 12d),
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("заголовокБлока"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TextBlock.ForegroundProperty, Ресурс("ТекстСлабый")),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 6)),
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(10)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(6)),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch),
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>().Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>().Template().Is<Control>().Name("SelectionIndicator"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0d) }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("плашка"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 270d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
                new Setter(Border.BackgroundProperty, Ресурс("ФонГруппы")),
                new Setter(Border.BorderBrushProperty, Ресурс("Черта")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.PaddingProperty, new Thickness(14, 12, 14, 12)),
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>().Class(":pointerover").Descendant().OfType<Border>().Class("плашка"))
        {
            Setters = { new Setter(Border.BorderBrushProperty, Ресурс("ТекстСлабый")) }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("плашки").Descendant().OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Class("плашка"))
        {
            Setters =
            {
                new Setter(Border.BorderBrushProperty, Ресурс("Акцент")),
                new Setter(Border.BorderThicknessProperty, new Thickness(2)),
                new Setter(Border.PaddingProperty, new Thickness(13, 11, 13, 11)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("плашка").Class("архивная"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.55) }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("внимание"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Акцент")) }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("внимание").Class("минус"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Минус")) }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("шапка"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 30d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 0, 12, 0)),
            }
        });

        var кнопкаПоказаний = new Button
        {
            Classes = { "шапка" },
            FontWeight = FontWeight.SemiBold,
            Content = Надпись(new Значок { Размер = 14, Что = Значки.Рельса.Квартира }, "Внести показания…"),
        };
        кнопкаПоказаний.Click += ВнестиПоказания;
        ToolTip.SetTip(кнопкаПоказаний, "Показания всех счётчиков на одну дату — как их переписывают раз в месяц");

        var кнопкаДобавить = new Button
        {
            Classes = { "шапка" },
            Content = Надпись(new Значок { Размер = 14, Что = Значки.Действия.Добавить }, "Счётчик"),
        };
        кнопкаДобавить.Click += Добавить;
        ToolTip.SetTip(кнопкаДобавить, "Завести счётчик: вода, свет, газ, тепло");
        РядДействий.SetПрятать(кнопкаДобавить, 1);

        var кнопкаИзменить = new Button { Classes = { "шапка" }, Content = "Изменить…" };
        кнопкаИзменить.Click += Изменить;
        кнопкаИзменить.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        РядДействий.SetПрятать(кнопкаИзменить, 3);

        var кнопкаАрхив = new Button { Classes = { "шапка" } };
        кнопкаАрхив.Click += Архив;
        кнопкаАрхив.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        кнопкаАрхив.Bind(ContentControl.ContentProperty, new Binding("ПодписьАрхива"));
        РядДействий.SetПрятать(кнопкаАрхив, 4);
        ToolTip.SetTip(кнопкаАрхив, "Снятый счётчик (заменили, съехали) уходит из списка; его показания и расход остаются");

        var кнопкаУдалить = new Button { Classes = { "шапка" }, Content = "Удалить" };
        кнопкаУдалить.Click += Удалить;
        кнопкаУдалить.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        РядДействий.SetПрятать(кнопкаУдалить, 5);
        ToolTip.SetTip(кнопкаУдалить, "Удаляется только счётчик без показаний — с историей его убирают в архив");

        var кнопкаКалендарь = new Button
        {
            Classes = { "шапка" },
            Content = Надпись(new Значок { Размер = 14, Что = Значки.Рельса.Календарь }, "В календарь…"),
        };
        кнопкаКалендарь.Click += ВКалендарь;
        РядДействий.SetПрятать(кнопкаКалендарь, 6);
        ToolTip.SetTip(кнопкаКалендарь, "Окна передачи показаний и сроки поверки — файлом для Outlook, Календаря Windows, Google или телефона");

        var пунктЗаготовка = new MenuItem { Header = "Пустая заготовка…" };
        пунктЗаготовка.Click += ЗаготовкаExcel;
        ToolTip.SetTip(пунктЗаготовка, "Книга Excel со счётчиками и машинами этой базы: впишите даты и числа");

        var пунктЗагрузить = new MenuItem { Header = "Загрузить из Excel…" };
        пунктЗагрузить.Click += ЗагрузитьExcel;
        ToolTip.SetTip(пунктЗагрузить, "Заполненная таблица (xlsx или csv): покажет, что куда ляжет, и запишет разом");

        var кнопкаExcel = new Button
        {
            Classes = { "шапка" },
            Flyout = new MenuFlyout
            {
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                Items = { пунктЗаготовка, пунктЗагрузить },
            },
            Content = Надпись(new Значок { Размер = 14, Что = Значки.Таблица }, "Excel…"),
        };
        РядДействий.SetПрятать(кнопкаExcel, 7);
        ToolTip.SetTip(кнопкаExcel, "Показания счётчиков и пробег машин таблицей Excel: пустая заготовка и загрузка заполненной — для истории за годы");

        var ряд = new РядДействий
        {
            [Grid.ColumnProperty] = 0,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
            Children =
            {
                кнопкаПоказаний,
                Черточка(),
                кнопкаДобавить,
                кнопкаИзменить,
                кнопкаАрхив,
                кнопкаУдалить,
                Черточка(),
                кнопкаКалендарь,
                кнопкаExcel,
            }
        };

        var архивные = new CheckBox
        {
            [Grid.ColumnProperty] = 1,
            Content = "Показывать архивные",
            VerticalAlignment = VerticalAlignment.Center,
        };
        архивные.Bind(ToggleButton.IsCheckedProperty, new Binding("ПоказыватьАрхивные") { Mode = BindingMode.TwoWay });

        var шапка = new Border
        {
            [DockPanel.DockProperty] = Dock.Top,
            Height = 46,
            Padding = new Thickness(10, 0, 10, 0),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children = { ряд, архивные },
            },
        };
        шапка.Bind(Border.BorderBrushProperty, Ресурс("Черта"));

        var сообщение = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5 };
        сообщение.Bind(TextBlock.TextProperty, new Binding("Напоминание"));

        var полоса = new Border
        {
            [DockPanel.DockProperty] = Dock.Top,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(14, 8, 14, 8),
            Child = сообщение,
        };
        полоса.Bind(Visual.IsVisibleProperty, new Binding("ЕстьНапоминание"));
        полоса.Bind(Border.BackgroundProperty, Ресурс("ФонГруппы"));
        полоса.Bind(Border.BorderBrushProperty, Ресурс("Черта"));

        var плашки = new ListBox
        {
            Classes = { "плашки" },
            ItemsPanel = ПанельПереноса,
            ItemTemplate = new FuncDataTemplate<СтрокаСчётчика>((_, _) => ВидПлашки()),
        };
        плашки.Bind(ItemsControl.ItemsSourceProperty, new Binding("Строки"));
        плашки.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Выбранный") { Mode = BindingMode.TwoWay });
        плашки.DoubleTapped += СписокДвойнойЩелчок;
        плашки.Bind(Visual.IsVisibleProperty, new Binding("Картинки"));

        Список = new ListBox
        {
            Name = "Список",
            Classes = { "список" },
            ItemTemplate = new FuncDataTemplate<СтрокаСчётчика>((_, _) => ВидСтроки()),
        };
        имена.Register("Список", Список);
        Список.Bind(ItemsControl.ItemsSourceProperty, new Binding("Строки"));
        Список.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Выбранный") { Mode = BindingMode.TwoWay });
        Список.DoubleTapped += СписокДвойнойЩелчок;
        Список.Bind(Visual.IsVisibleProperty, new Binding("Списком"));

        var пусто = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            MaxWidth = 440,
            Spacing = 10,
            Children =
            {
                new TextBlock
                {
                    Text = "Счётчиков пока нет",
                    FontSize = 16,
                    FontWeight = FontWeight.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                },
                new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    Classes = { "тускло" },
                    Text = "Заведите счётчики воды, света, газа или тепла кнопкой «Счётчик» и раз в месяц вносите показания. Программа посчитает расход, напомнит, когда передавать, и сверит расход с тем, что насчитали в квитанции.",
                },
            }
        };
        пусто.Bind(Visual.IsVisibleProperty, new Binding("Пусто"));

        var слева = new Panel
        {
            [Grid.ColumnProperty] = 0,
            Children = { плашки, Список, пусто },
        };

        var название = new TextBlock { FontSize = 16, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        название.Bind(TextBlock.TextProperty, new Binding("Заголовок"));
        var описание = new TextBlock { FontSize = 11.5, Classes = { "тускло" } };
        описание.Bind(TextBlock.TextProperty, new Binding("Подзаголовок"));

        var последнее = new TextBlock
        {
            FontSize = 24,
            FontWeight = FontWeight.SemiBold,
            FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace"),
            TextWrapping = TextWrapping.Wrap,
        };
        последнее.Bind(TextBlock.TextProperty, new Binding("Последнее"));
        var датаПоследнего = new TextBlock { FontSize = 12, Classes = { "тускло" } };
        датаПоследнего.Bind(TextBlock.TextProperty, new Binding("ДатаПоследнего"));
        var предупреждение = new TextBlock { FontSize = 12, Margin = new Thickness(0, 4, 0, 0) };
        предупреждение.Bind(TextBlock.TextProperty, new Binding("Предупреждение"));
        предупреждение.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПредупреждение"));

        var расход = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5 };
        расход.Bind(TextBlock.TextProperty, new Binding("Средний"));
        расход.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСредний"));
        расход.BindClass("минус", new Binding("РасходМинус"), null);

        var поверка = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5 };
        поверка.Bind(TextBlock.TextProperty, new Binding("Поверка"));
        поверка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПоверка"));
        поверка.BindClass("минус", new Binding("ПоверкаТревога"), null);

        var передача = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5 };
        передача.Bind(TextBlock.TextProperty, new Binding("Передача"));
        передача.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПередача"));
        передача.BindClass("минус", new Binding("ПередачаТревога"), null);

        var кнопкаПоказание = new Button
        {
            Content = "Показание…",
            Padding = new Thickness(10, 3, 10, 3),
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        кнопкаПоказание.Click += ПоказаниеОдного;
        ToolTip.SetTip(кнопкаПоказание, "Внести показание этого счётчика на любую дату — и поправить уже внесённое");

        var столбики = new Столбики
        {
            Height = 110,
            ПодписьСейчас = "По счётчику",
            ПодписьТогда = "в квитанции следующего месяца",
        };
        столбики.Bind(Столбики.ДанныеProperty, new Binding("Столбики"));
        столбики.Bind(Столбики.ЗнаковProperty, new Binding("Знаков"));
        столбики.Bind(Столбики.ЗнакЕдиницыProperty, new Binding("Мера"));
        столбики.Bind(Столбики.КистьСейчасProperty, Ресурс("Акцент"));
        столбики.Bind(Столбики.КистьТогдаProperty, Ресурс("Черта"));
        столбики.Bind(Столбики.КистьТекстаProperty, Ресурс("ТекстТусклый"));
        столбики.Bind(Столбики.КистьОсиProperty, Ресурс("Черта"));

        var блокГрафика = new StackPanel
        {
            Children =
            {
                new TextBlock { Text = "РАСХОД ПО МЕСЯЦАМ", Classes = { "заголовокБлока" } },
                столбики,
            }
        };
        блокГрафика.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСтолбики"));

        var пояснениеСверки = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11.5, Classes = { "тускло" } };
        пояснениеСверки.Bind(TextBlock.TextProperty, new Binding("СтатьяУслуги"));

        var заголовкиСверки = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
            Margin = new Thickness(0, 4, 0, 0),
            Children =
            {
                new TextBlock { [Grid.ColumnProperty] = 0, Text = "месяц показаний", FontSize = 10.5, Classes = { "тускло" } },
                new TextBlock { [Grid.ColumnProperty] = 1, Text = "счётчик", FontSize = 10.5, Classes = { "тускло" }, Width = 74, TextAlignment = TextAlignment.Right },
                new TextBlock { [Grid.ColumnProperty] = 2, Text = "квитанция", FontSize = 10.5, Classes = { "тускло" }, Width = 80, TextAlignment = TextAlignment.Right },
                new TextBlock { [Grid.ColumnProperty] = 3, Text = "разница", FontSize = 10.5, Classes = { "тускло" }, Width = 66, TextAlignment = TextAlignment.Right },
            }
        };
        заголовкиСверки.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСверка"));

        var строкиСверки = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<СтрокаСверки>((_, _) => ВидСверки()),
        };
        строкиСверки.Bind(ItemsControl.ItemsSourceProperty, new Binding("Сверка"));
        строкиСверки.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСверка"));

        var строкиПоказаний = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<СтрокаПоказания>((_, _) => ВидПоказания()),
        };
        строкиПоказаний.Bind(ItemsControl.ItemsSourceProperty, new Binding("Показания"));

        var блокПоказаний = new StackPanel
        {
            Children =
            {
                new TextBlock { Text = "ПОКАЗАНИЯ", Classes = { "заголовокБлока" } },
                строкиПоказаний,
            }
        };
        блокПоказаний.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПоказания"));

        var карточка = new StackPanel
        {
            Margin = new Thickness(18, 16, 18, 20),
            Spacing = 16,
            Children =
            {
                new StackPanel { Children = { название, описание } },
                new StackPanel { Children = { последнее, датаПоследнего, предупреждение } },
                new StackPanel { Spacing = 4, Children = { расход, передача, поверка } },
                кнопкаПоказание,
                блокГрафика,
                new StackPanel
                {
                    Spacing = 4,
                    Children =
                    {
                        new TextBlock { Text = "СВЕРКА С КВИТАНЦИЕЙ", Classes = { "заголовокБлока" } },
                        пояснениеСверки,
                        заголовкиСверки,
                        строкиСверки,
                    }
                },
                блокПоказаний,
            }
        };

        var подробно = new ScrollViewer
        {
            [Grid.ColumnProperty] = 1,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = карточка,
        };
        подробно.Bind(StyledElement.DataContextProperty, new Binding("Справка"));
        подробно.Bind(Visual.IsVisibleProperty, new Binding("DataContext.ЕстьСправка")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });

        Панель = new Border
        {
            [Grid.ColumnProperty] = 1,
            Name = "Панель",
            Width = 406,
            BorderThickness = new Thickness(1, 0, 0, 0),
        };
        имена.Register("Панель", Панель);
        Панель.Bind(Border.BorderBrushProperty, Ресурс("Черта"));
        Панель.Bind(Border.BackgroundProperty, Ресурс("ФонПанели"));

        var ручка = new РучкаШирины
        {
            [Grid.ColumnProperty] = 0,
            Слева = true,
            Наименьшая = 340,
            Наибольшая = 900,
        };
        ручка.SetValue(РучкаШирины.ЦельProperty, Панель);

        Панель.Child = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children = { ручка, подробно },
        };

        var корень = new DockPanel
        {
            Children =
            {
                шапка,
                полоса,
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children = { слева, Панель },
                },
            }
        };
        корень.Bind(Panel.BackgroundProperty, Ресурс("ФонПанели"));
        Content = корень;

        NameScope.SetNameScope(this, имена);
        имена.Complete();
    }

    /// <summary>
    /// Dynamic lookup, so brushes follow a theme switch at runtime instead of freezing at build
    /// time.
    /// </summary>
    private static DynamicResourceExtension Ресурс(string ключ) => new(ключ);

    private static StackPanel Надпись(Значок значок, string текст)
    {
        значок.Bind(Значок.КистьProperty, Ресурс("Текст"));
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7,
            Children = { значок, new TextBlock { Text = текст } },
        };
    }

    private static Border Черточка()
    {
        // Width 1 makes it a vertical separator between groups in the action row.
        var черта = new Border { Width = 1, Height = 20, Margin = new Thickness(4, 0, 4, 0) };
        черта.Bind(Border.BackgroundProperty, Ресурс("Черта"));
        return черта;
    }
}
