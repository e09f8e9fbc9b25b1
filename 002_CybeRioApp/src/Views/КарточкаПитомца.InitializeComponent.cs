/*
 * Builds the pet card form in code. It first registers local styles, then creates the photo
 * buttons and pickers, and stacks rows of fields inside a height-limited scroll viewer. Most
 * controls bind by path to the data context, and whole sections show or hide through boolean
 * bindings. Static helpers build the labels, fields, grid rows and bound inputs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

namespace CybeRio.App.Views;

public partial class КарточкаПитомца : UserControl
{
    private void InitializeComponent()
    {
        Width = 500;

        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("подпись"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 12d),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("ТекстТусклый")),
                new Setter(MarginProperty, new Thickness(0, 0, 0, 4)),
            },
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("сноска"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("ТекстСлабый")),
                new Setter(MarginProperty, new Thickness(2, 5, 0, 0)),
                new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
            },
        });
        Styles.Add(new Style(x => x.OfType<ComboBox>())
        {
            Setters = { new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch) },
        });
        // Палитра окрасов: кружки без фона и рамок, выбранный обведён цветом текста.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("палитра"))
        {
            Setters =
            {
                new Setter(ListBox.BackgroundProperty, Brushes.Transparent),
                new Setter(ListBox.PaddingProperty, new Thickness(0)),
                new Setter(ListBox.BorderThicknessProperty, new Thickness(0)),
            },
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("палитра").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(ListBoxItem.PaddingProperty, new Thickness(0)),
                new Setter(MarginProperty, new Thickness(0, 0, 3, 3)),
                new Setter(MinHeightProperty, 0d),
                new Setter(MinWidthProperty, 0d),
                new Setter(ListBoxItem.CornerRadiusProperty, new CornerRadius(15)),
                new Setter(ListBoxItem.BackgroundProperty, Brushes.Transparent),
            },
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("палитра").Descendant().OfType<ListBoxItem>()
            .Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) },
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("палитра").Descendant().OfType<ListBoxItem>()
            .Class(":selected").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension("Текст")),
                new Setter(ContentPresenter.BorderThicknessProperty, new Thickness(2)),
                new Setter(ContentPresenter.CornerRadiusProperty, new CornerRadius(15)),
            },
        });

        var своёФото = new Button
        {
            Content = "Своё фото…",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };
        своёФото.Click += ВыбратьФото;
        ToolTip.SetTip(своёФото, "Фото своего питомца вместо рисунка — на плашке и в панели");

        var убратьФото = new Button
        {
            Content = "Убрать фото",
            [!IsVisibleProperty] = new Binding("ЕстьФото"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };
        убратьФото.Click += УбратьФото;

        var вид = Выбор("Виды", "Вид");
        вид.MaxDropDownHeight = 420;
        вид.ItemTemplate = ШаблонВида();

        var палитра = new ListBox
        {
            Classes = { "палитра" },
            [!ItemsControl.ItemsSourceProperty] = new Binding("Окрасы"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("Окрас", BindingMode.TwoWay),
            ItemsPanel = ПанельПалитры(),
            ItemTemplate = ШаблонОкраса(),
        };

        var пол = Выбор("ПунктыПола", "Пол");
        пол.ItemTemplate = ШаблонПола();

        var клиника = Выбор("Клиники", "Клиника");
        клиника.ItemTemplate = ШаблонСвязи();

        var проект = Выбор("Проекты", "Проект");
        проект.ItemTemplate = ШаблонСвязи();

        var головы = Ввод("СколькоГолов", "12");
        головы.Width = 120;
        головы.HorizontalAlignment = HorizontalAlignment.Left;
        головы.HorizontalContentAlignment = HorizontalAlignment.Right;

        var цена = Ввод("ЦенаЗанятия", "1500");
        цена.HorizontalContentAlignment = HorizontalAlignment.Right;

        Content = new ScrollViewer
        {
            MaxHeight = 600,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = new StackPanel
            {
                Spacing = 12,
                Margin = new Thickness(0, 0, 12, 0),
                Children =
                {
                    Ряд("*,10,150",
                        new Panel
                        {
                            Height = 104,
                            Children =
                            {
                                new СилуэтПитомца
                                {
                                    [!СилуэтПитомца.ВидProperty] = new Binding("КлючВида"),
                                    [!СилуэтПитомца.ОкрасProperty] = new Binding("КлючОкраса"),
                                    [!IsVisibleProperty] = new Binding("БезФото"),
                                },
                                new Border
                                {
                                    CornerRadius = new CornerRadius(8),
                                    ClipToBounds = true,
                                    [!IsVisibleProperty] = new Binding("ЕстьФото"),
                                    Child = new Image
                                    {
                                        [!Image.SourceProperty] = new Binding("Фото"),
                                        Stretch = Stretch.UniformToFill,
                                    },
                                },
                            },
                        },
                        ВКолонке(new StackPanel
                        {
                            Spacing = 6,
                            VerticalAlignment = VerticalAlignment.Center,
                            Children = { своёФото, убратьФото },
                        }, 2)),

                    Ряд("*,10,*",
                        Поле("Кто", Выбор("ВариантыКто", "Кто")),
                        ВКолонке(Поле("Вид", вид), 2)),

                    new StackPanel
                    {
                        [!IsVisibleProperty] = new Binding("БезФото"),
                        Children = { Подпись("Окрас на рисунке"), палитра },
                    },

                    Ряд("*,10,*",
                        Поле("Имя", Ввод("Имя", "Барсик; у группы — «Куры», «Аквариум»")),
                        ВКолонке(Поле("Порода", Ввод("Порода", "по желанию")), 2)),

                    new StackPanel
                    {
                        [!IsVisibleProperty] = new Binding("ЭтоГруппа"),
                        Children =
                        {
                            Подпись("Сколько голов"),
                            головы,
                            Сноска("Группа — одна плашка: куры, рыбки в аквариуме, ульи. Траты считаются и на голову."),
                        },
                    },

                    Ряд("*,10,*",
                        Поле("Пол", пол),
                        ВКолонке(Поле("День рождения",
                            new CalendarDatePicker
                            {
                                [!CalendarDatePicker.SelectedDateProperty] = new Binding("ДеньРождения", BindingMode.TwoWay),
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                PlaceholderText = "по желанию",
                            },
                            new CheckBox
                            {
                                Content = "точно не знаем — примерно",
                                [!CheckBox.IsCheckedProperty] = new Binding("ДатаПримерная", BindingMode.TwoWay),
                                FontSize = 12,
                                Margin = new Thickness(0, 2, 0, 0),
                            }), 2)),

                    new StackPanel
                    {
                        [!IsVisibleProperty] = new Binding("ЭтоНовый"),
                        Children =
                        {
                            new StackPanel
                            {
                                [!IsVisibleProperty] = new Binding("!ЭтоГруппа"),
                                Children =
                                {
                                    Подпись("Вес сейчас — по желанию"),
                                    new TextBox
                                    {
                                        [!TextBox.TextProperty] = new Binding("Вес", BindingMode.TwoWay),
                                        Width = 170,
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        HorizontalContentAlignment = HorizontalAlignment.Right,
                                        [!TextBox.PlaceholderTextProperty] = new Binding("ПодсказкаВеса"),
                                    },
                                },
                            },
                        },
                    },

                    Ряд("*,10,*",
                        Поле("Чип или клеймо", Ввод("Чип", "по желанию")),
                        ВКолонке(Поле("Ветклиника — место", клиника), 2)),

                    new StackPanel
                    {
                        Children =
                        {
                            new CheckBox
                            {
                                Content = "Завести проект питомца — по нему соберутся его траты",
                                [!CheckBox.IsCheckedProperty] = new Binding("ЗавестиПроект", BindingMode.TwoWay),
                                [!IsVisibleProperty] = new Binding("ЭтоНовый"),
                            },
                            new StackPanel
                            {
                                [!IsVisibleProperty] = new Binding("ПоказатьПроект"),
                                Children = { Подпись("Проект питомца"), проект },
                            },
                            Сноска("Корм, ветеринар, уход — записи с проектом питомца: сколько он обходится в месяц. К проекту же прикладывают ветпаспорт и договоры."),
                        },
                    },

                    new StackPanel
                    {
                        [!IsVisibleProperty] = new Binding("ЕстьСроки"),
                        Children =
                        {
                            Подпись("Сроки — программа напомнит заранее"),
                            new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("Сроки"),
                                ItemTemplate = ШаблонСрока(),
                            },
                            Сноска("Первое напоминание — через свой повтор от сегодня. Помните дату последней прививки — поправьте в сроке, двойной щелчок в панели."),
                        },
                    },

                    new StackPanel
                    {
                        [!IsVisibleProperty] = new Binding("ЭтоПриют"),
                        Spacing = 8,
                        Children =
                        {
                            Ряд("150,10,*",
                                Поле("Поступил", new CalendarDatePicker
                                {
                                    [!CalendarDatePicker.SelectedDateProperty] = new Binding("Поступил", BindingMode.TwoWay),
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                }),
                                ВКолонке(Поле("Откуда", Ввод("Откуда", "подобрали у метро, отказались хозяева")), 2)),
                            Ряд("*,10,*",
                                Поле("Куратор", Ввод("Куратор", "кто ведёт")),
                                ВКолонке(Поле("На передержке у", Ввод("Передержка", "по желанию")), 2)),
                        },
                    },

                    new StackPanel
                    {
                        [!IsVisibleProperty] = new Binding("ЭтоУченик"),
                        Spacing = 8,
                        Children =
                        {
                            Ряд("*,10,*,10,110",
                                Поле("Хозяин", Ввод("Хозяин", "имя")),
                                ВКолонке(Поле("Телефон", Ввод("ТелефонХозяина", "+7 …")), 2),
                                ВКолонке(Поле("Занятие, ₽", цена), 4)),
                            Сноска("Оплаты хозяина — «Оплата…» в разделе: они ложатся доходом с проектом ученика; кто не заплатил — видно сразу."),
                        },
                    },

                    Поле("Заметка", Ввод("Заметка", "характер, аллергия, чем кормим")),

                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("Ошибка"),
                        [!IsVisibleProperty] = new Binding("ЕстьОшибка"),
                        TextWrapping = TextWrapping.Wrap,
                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Минус"),
                    },
                },
            },
        };
    }

    private static TextBlock Подпись(string текст) => new() { Text = текст, Classes = { "подпись" } };

    private static TextBlock Сноска(string текст) => new() { Classes = { "сноска" }, Text = текст };

    private static StackPanel Поле(string подпись, params Control[] ввод)
    {
        var поле = new StackPanel();
        поле.Children.Add(Подпись(подпись));
        поле.Children.AddRange(ввод);
        return поле;
    }

    private static Grid Ряд(string колонки, params Control[] ячейки)
    {
        var ряд = new Grid { ColumnDefinitions = new ColumnDefinitions(колонки) };
        ряд.Children.AddRange(ячейки);
        return ряд;
    }

    /// <summary>
    /// Sets the attached Grid column and returns the same control so it nests inline; column 2
    /// skips the 10-pixel spacer in "*,10,*".
    /// </summary>
    private static T ВКолонке<T>(T элемент, int колонка) where T : Control
    {
        Grid.SetColumn(элемент, колонка);
        return элемент;
    }

    private static TextBox Ввод(string путь, string подсказка) => new()
    {
        [!TextBox.TextProperty] = new Binding(путь, BindingMode.TwoWay),
        PlaceholderText = подсказка,
    };

    /// <summary>
    /// Items come from the список path; the selection writes back two-way to the выбранное path.
    /// </summary>
    private static ComboBox Выбор(string список, string выбранное) => new()
    {
        [!ItemsControl.ItemsSourceProperty] = new Binding(список),
        [!SelectingItemsControl.SelectedItemProperty] = new Binding(выбранное, BindingMode.TwoWay),
    };
}
