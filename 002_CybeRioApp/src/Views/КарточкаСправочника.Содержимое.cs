/*
 * Builds the whole reference-card form in code: class styles first, then a single column of
 * sections, each shown or hidden by a bound flag of the data context, so one layout serves every
 * kind of entry. Every binding names a view-model property as a string, so a misspelt name does
 * not fail at compile time. The button and key handlers cast the data context to КарточкаЦены and
 * call into it. The built panel becomes Content and is then registered in a new name scope with
 * the two text fields.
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
using Avalonia.Platform.Storage;
using Avalonia.Styling;

using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Карточка справочника: одно поле объекта на одну строку.
/// </summary>
public partial class КарточкаСправочника : UserControl
{
    /// <summary>
    /// These three fields are built in code and registered in the control's name scope, so lookups
    /// by name still find them.
    /// </summary>
    internal StackPanel Содержимое = null!;
    /// <summary>
    /// Bound two-way to Название.
    /// </summary>
    internal TextBox ПолеНазвания = null!;
    /// <summary>
    /// Kept as a field so ЦенаКлавиша can put focus back here after Enter adds a price.
    /// </summary>
    internal TextBox ПолеЦены = null!;

    /// <summary>
    /// No XAML is loaded; the entire tree comes from InitializeComponent.
    /// </summary>
    public КарточкаСправочника() => InitializeComponent();

    /// <summary>
    /// The class styles are added before the controls that use "подпись", "сноска" and "крестик",
    /// and the name scope is completed only after Content is set.
    /// </summary>
    private void InitializeComponent()
    {
        Width = 450;

        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("подпись"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 12d),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("ТекстТусклый")),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 4)),
            },
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("сноска"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("ТекстСлабый")),
                new Setter(Layoutable.MarginProperty, new Thickness(2, 5, 0, 0)),
                new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
            },
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("крестик"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 22d),
                new Setter(Layoutable.HeightProperty, 22d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(11)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            },
        });
        ДобавитьСтилиВыбора("значки", new Thickness(0), 11);
        ДобавитьСтилиВыбора("палитра", new Thickness(0, 0, 7, 0), 14);

        var ошибка = new Border
        {
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(12, 9),
            [!Border.BackgroundProperty] = new DynamicResourceExtension("ФонВыходного"),
            [!IsVisibleProperty] = new Binding("ЕстьОшибка"),
            Child = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12.5,
                [!TextBlock.TextProperty] = new Binding("Ошибка"),
                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Минус"),
            },
        };
        Прокрутка.SetПоказыватьПриПоявлении(ошибка, true);

        ПолеНазвания = new TextBox
        {
            Height = 38,
            FontSize = 15,
            VerticalContentAlignment = VerticalAlignment.Center,
            [!TextBox.TextProperty] = new Binding("Название") { Mode = BindingMode.TwoWay },
        };

        ПолеЦены = new TextBox
        {
            [Grid.ColumnProperty] = 2,
            Height = 32,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Right,
            PlaceholderText = "цена за одну",
            [!TextBox.TextProperty] = new Binding("НоваяЦена") { Mode = BindingMode.TwoWay },
        };
        ПолеЦены.KeyDown += ЦенаКлавиша;

        var добавить = new Button
        {
            [Grid.ColumnProperty] = 4,
            Content = "Добавить",
            Height = 32,
            Padding = new Thickness(12, 0),
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        добавить.Click += ДобавитьЦену;

        var загрузить = new Button
        {
            [Grid.ColumnProperty] = 8,
            Content = "Загрузить",
            Height = 32,
            Padding = new Thickness(12, 0),
            HorizontalAlignment = HorizontalAlignment.Right,
            [!IsEnabledProperty] = new Binding("НеГрузится"),
            [!ToolTip.TipProperty] = new Binding("ПодсказкаЗагрузки"),
        };
        загрузить.Click += ЗагрузитьКурсы;

        var безЗначка = new Button
        {
            [Grid.ColumnProperty] = 1,
            Content = "Без значка",
            Padding = new Thickness(8, 2),
            Margin = new Thickness(0, 0, 0, 4),
            FontSize = 11,
            [!IsVisibleProperty] = new Binding("ЕстьЗначок"),
        };
        безЗначка.Click += СнятьЗначок;

        var выбратьФайл = new Button
        {
            Content = "Выбрать файл…",
            Padding = new Thickness(10, 3),
            FontSize = 12,
        };
        выбратьФайл.Click += ВыбратьАватар;

        var убратьКартинку = new Button
        {
            Content = "Убрать картинку",
            Padding = new Thickness(10, 3),
            FontSize = 12,
            [!IsVisibleProperty] = new Binding("ЕстьАватар"),
        };
        убратьКартинку.Click += УбратьАватар;

        Содержимое = new StackPanel
        {
            Spacing = 13,
            Children =
            {
                ошибка,
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьОткуда"),
                    Children =
                    {
                        Подпись("Что заводим"),
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 18,
                            Children =
                            {
                                new RadioButton
                                {
                                    GroupName = "Откуда",
                                    Content = "Валюту из списка",
                                    [!ToggleButton.IsCheckedProperty] = new Binding("ИзСписка") { Mode = BindingMode.TwoWay },
                                },
                                new RadioButton
                                {
                                    GroupName = "Откуда",
                                    Content = "Свою единицу",
                                    [!ToggleButton.IsCheckedProperty] = new Binding("СвояЕдиница") { Mode = BindingMode.TwoWay },
                                },
                            },
                        },
                    },
                },
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьКаталог"),
                    Children =
                    {
                        Подпись("Какую валюту добавить"),
                        new ComboBox
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            MaxDropDownHeight = 360,
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Каталог"),
                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("ВыбранныйПункт"),
                            ItemTemplate = new FuncDataTemplate<ПунктКаталога>((_, _) => ШаблонПунктаКаталога()),
                        },
                        Сноска("Уже заведённую выбирать можно: если она в архиве, вернётся оттуда, а второй такой не появится."),
                    },
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("120,12,*"),
                    [!IsVisibleProperty] = new Binding("ПоказатьКод"),
                    Children =
                    {
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 0,
                            Children =
                            {
                                Подпись("Код"),
                                new TextBox
                                {
                                    Height = 38,
                                    VerticalContentAlignment = VerticalAlignment.Center,
                                    PlaceholderText = "ПАЙ",
                                    [!TextBox.TextProperty] = new Binding("Код") { Mode = BindingMode.TwoWay },
                                },
                            },
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 2,
                            Children =
                            {
                                Подпись("Что это"),
                                new ComboBox
                                {
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("ВидыЕдиниц"),
                                    [!SelectingItemsControl.SelectedItemProperty] = new Binding("ВидЕдиницы"),
                                    ItemTemplate = new FuncDataTemplate<ПунктВидаЕдиницы>((_, _) => ШаблонВидаЕдиницы()),
                                },
                            },
                        },
                    },
                },
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьНазвание"),
                    Children =
                    {
                        Подпись("Название"),
                        ПолеНазвания,
                    },
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,12,120"),
                    [!IsVisibleProperty] = new Binding("ПоказатьОбозначение"),
                    Children =
                    {
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 0,
                            Children =
                            {
                                Подпись("Обозначение"),
                                new TextBox
                                {
                                    Height = 38,
                                    VerticalContentAlignment = VerticalAlignment.Center,
                                    PlaceholderText = "₽, л, кг, шт",
                                    [!TextBox.TextProperty] = new Binding("Обозначение") { Mode = BindingMode.TwoWay },
                                },
                            },
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 2,
                            [!IsVisibleProperty] = new Binding("ПоказатьЗнаки"),
                            Children =
                            {
                                Подпись("Знаков"),
                                new TextBox
                                {
                                    Height = 38,
                                    VerticalContentAlignment = VerticalAlignment.Center,
                                    [!TextBox.TextProperty] = new Binding("Знаков") { Mode = BindingMode.TwoWay },
                                    [!IsEnabledProperty] = new Binding("МожноМенятьЗнаки"),
                                },
                            },
                        },
                    },
                },
                new TextBlock
                {
                    Classes = { "сноска" },
                    Margin = new Thickness(2, -8, 0, 0),
                    [!IsVisibleProperty] = new Binding("ЗнакиЗаперты"),
                    Text = "Точность менять поздно: в этой единице уже записаны числа, и смена знаков переписала бы их все.",
                },
                new TextBlock
                {
                    Classes = { "сноска" },
                    Margin = new Thickness(2, -8, 0, 0),
                    [!IsVisibleProperty] = new Binding("МераВХоду"),
                    Text = "Мера уже в ходу: при смене знаков записанные количества пересчитаются, при уменьшении точности — округлятся.",
                    TextWrapping = TextWrapping.Wrap,
                },
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьЦены"),
                    Spacing = 6,
                    Children =
                    {
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("ЗаголовокЦен"),
                            Classes = { "подпись" },
                        },
                        new Линия
                        {
                            Height = 110,
                            [!Линия.ДанныеProperty] = new Binding("ТочкиЦен"),
                            [!Линия.ЗнаковProperty] = new Binding("ЗнаковЦены"),
                            [!IsVisibleProperty] = new Binding("ЕстьГрафик"),
                            [!Линия.КистьЛинииProperty] = new DynamicResourceExtension("Акцент"),
                            [!Линия.КистьТекстаProperty] = new DynamicResourceExtension("ТекстТусклый"),
                            [!Линия.КистьОсиProperty] = new DynamicResourceExtension("Черта"),
                        },
                        new TextBlock
                        {
                            Classes = { "сноска" },
                            Margin = new Thickness(2, 0, 0, 0),
                            [!IsVisibleProperty] = new Binding("ЦенНет"),
                            Text = "Цен пока нет. Без цены остаток в этой единице не войдёт в капитал и в отчёт «в рублях» — впишите хотя бы одну, на сегодня.",
                        },
                        new ListBox
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Цены"),
                            MaxHeight = 150,
                            Classes = { "цены" },
                            Background = Brushes.Transparent,
                            BorderThickness = new Thickness(0),
                            Padding = new Thickness(0),
                            Styles =
                            {
                                new Style(x => x.OfType<ListBox>().Class("цены").Descendant().OfType<ListBoxItem>())
                                {
                                    Setters =
                                    {
                                        new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                                        new Setter(Layoutable.MinHeightProperty, 0d),
                                        new Setter(Layoutable.MarginProperty, new Thickness(0)),
                                    },
                                },
                            },
                            ItemTemplate = new FuncDataTemplate<СтрокаЦены>((_, _) => ШаблонСтрокиЦены()),
                        },
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("150,8,*,8,Auto"),
                            Margin = new Thickness(0, 2, 0, 0),
                            Children =
                            {
                                new CalendarDatePicker
                                {
                                    [Grid.ColumnProperty] = 0,
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    [!CalendarDatePicker.SelectedDateProperty] = new Binding("ДатаЦены")
                                    {
                                        Mode = BindingMode.TwoWay,
                                        Converter = Дата.Пикер,
                                    },
                                },
                                ПолеЦены,
                                добавить,
                            },
                        },
                        new TextBlock
                        {
                            Classes = { "сноска" },
                            Margin = new Thickness(2, -2, 0, 0),
                            Text = "Правки лягут в базу вместе с карточкой, по кнопке «Сохранить».",
                        },
                        new StackPanel
                        {
                            Spacing = 6,
                            [!IsVisibleProperty] = new Binding("МожноЗагрузить"),
                            Margin = new Thickness(0, 6, 0, 0),
                            Children =
                            {
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("ЗаголовокЗагрузки"),
                                    Classes = { "подпись" },
                                },
                                new Grid
                                {
                                    ColumnDefinitions = new ColumnDefinitions("Auto,6,130,12,Auto,6,130,8,*"),
                                    Children =
                                    {
                                        new TextBlock
                                        {
                                            [Grid.ColumnProperty] = 0,
                                            Text = "с",
                                            VerticalAlignment = VerticalAlignment.Center,
                                        },
                                        new CalendarDatePicker
                                        {
                                            [Grid.ColumnProperty] = 2,
                                            HorizontalAlignment = HorizontalAlignment.Stretch,
                                            [!CalendarDatePicker.SelectedDateProperty] = new Binding("ЗагрузитьС")
                                            {
                                                Mode = BindingMode.TwoWay,
                                                Converter = Дата.Пикер,
                                            },
                                        },
                                        new TextBlock
                                        {
                                            [Grid.ColumnProperty] = 4,
                                            Text = "по",
                                            VerticalAlignment = VerticalAlignment.Center,
                                        },
                                        new CalendarDatePicker
                                        {
                                            [Grid.ColumnProperty] = 6,
                                            HorizontalAlignment = HorizontalAlignment.Stretch,
                                            [!CalendarDatePicker.SelectedDateProperty] = new Binding("ЗагрузитьПо")
                                            {
                                                Mode = BindingMode.TwoWay,
                                                Converter = Дата.Пикер,
                                            },
                                        },
                                        загрузить,
                                    },
                                },
                                new TextBlock
                                {
                                    Classes = { "сноска" },
                                    Margin = new Thickness(2, 0, 0, 0),
                                    [!TextBlock.TextProperty] = new Binding("ИтогЗагрузки"),
                                    [!IsVisibleProperty] = new Binding("ЕстьИтог"),
                                },
                                new TextBlock
                                {
                                    Classes = { "сноска" },
                                    Margin = new Thickness(2, -4, 0, 0),
                                    [!IsVisibleProperty] = new Binding("!ЕстьИтог"),
                                    [!TextBlock.TextProperty] = new Binding("ПодсказкаЗагрузки"),
                                },
                            },
                        },
                    },
                },
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьВидКонтакта"),
                    Children =
                    {
                        Подпись("Кто это"),
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 18,
                            Children =
                            {
                                new RadioButton
                                {
                                    GroupName = "ВидКонтакта",
                                    Content = "Организация",
                                    [!ToggleButton.IsCheckedProperty] = new Binding("Организация") { Mode = BindingMode.TwoWay },
                                },
                                new RadioButton
                                {
                                    GroupName = "ВидКонтакта",
                                    Content = "Человек",
                                    [!ToggleButton.IsCheckedProperty] = new Binding("Человек") { Mode = BindingMode.TwoWay },
                                },
                            },
                        },
                    },
                },
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьЦвет"),
                    Children =
                    {
                        Подпись("Цвет метки"),
                        new ListBox
                        {
                            Classes = { "палитра" },
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Палитра"),
                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("Цвет") { Mode = BindingMode.TwoWay },
                            ItemsPanel = new FuncTemplate<Panel?>(() => ПанельПалитры()),
                            ItemTemplate = new FuncDataTemplate<ЦветМетки>((_, _) => ШаблонЦветаМетки()),
                        },
                    },
                },
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьЗначки"),
                    Children =
                    {
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                            Children =
                            {
                                new TextBlock
                                {
                                    [Grid.ColumnProperty] = 0,
                                    Text = "Значок",
                                    Classes = { "подпись" },
                                },
                                безЗначка,
                            },
                        },
                        new ListBox
                        {
                            Classes = { "значки" },
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Значки"),
                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("Значок") { Mode = BindingMode.TwoWay },
                            MaxHeight = 138,
                            ItemsPanel = new FuncTemplate<Panel?>(() => ПанельЗначков()),
                            ItemTemplate = new FuncDataTemplate<ViewModels.Значок>((_, _) => ШаблонЗначка()),
                        },
                    },
                },
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьУчастника"),
                    Spacing = 6,
                    Children =
                    {
                        Подпись("Своя картинка"),
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 10,
                            Children =
                            {
                                new Border
                                {
                                    Width = 56,
                                    Height = 56,
                                    CornerRadius = new CornerRadius(28),
                                    ClipToBounds = true,
                                    [!Border.BackgroundProperty] = new Binding("ФонАватара"),
                                    Child = new Panel
                                    {
                                        Children =
                                        {
                                            new Значок
                                            {
                                                Размер = 26,
                                                [!Значок.ЧтоProperty] = new Binding("Значок"),
                                                [!Значок.КистьProperty] = new Binding("КистьЗначка"),
                                                [!IsVisibleProperty] = new Binding("ЕстьЗначок"),
                                                HorizontalAlignment = HorizontalAlignment.Center,
                                                VerticalAlignment = VerticalAlignment.Center,
                                            },
                                            new Image
                                            {
                                                [!Image.SourceProperty] = new Binding("КартинкаАватара"),
                                                Stretch = Stretch.UniformToFill,
                                                [!IsVisibleProperty] = new Binding("ЕстьАватар"),
                                            },
                                        },
                                    },
                                },
                                new StackPanel
                                {
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Spacing = 4,
                                    Children =
                                    {
                                        выбратьФайл,
                                        убратьКартинку,
                                    },
                                },
                            },
                        },
                        new TextBlock
                        {
                            Classes = { "сноска" },
                            Margin = new Thickness(2, 0, 0, 0),
                            Text = "PNG, JPEG, GIF, WebP — до двух мегабайт. Лежит в базе, уезжает вместе с ней.",
                        },
                    },
                },
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьУчастника"),
                    Spacing = 4,
                    Children =
                    {
                        new CheckBox
                        {
                            Content = "По умолчанию — ставить его в новые записи",
                            [!ToggleButton.IsCheckedProperty] = new Binding("ПоУмолчанию") { Mode = BindingMode.TwoWay },
                            MinHeight = 0,
                        },
                        new TextBlock
                        {
                            Classes = { "сноска" },
                            Margin = new Thickness(2, 0, 0, 0),
                            Text = "Такой участник один: отметите этого — отметка снимется с прежнего. В карточке записи его всегда можно сменить.",
                        },
                    },
                },
                new StackPanel
                {
                    [!IsVisibleProperty] = new Binding("ПоказатьПримечание"),
                    Children =
                    {
                        Подпись("Примечание"),
                        new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("Примечание") { Mode = BindingMode.TwoWay },
                            Height = 60,
                            AcceptsReturn = true,
                            TextWrapping = TextWrapping.Wrap,
                            PlaceholderText = "можно оставить пустым",
                        },
                    },
                },
            },
        };
        Content = Содержимое;

        var имена = new NameScope();
        имена.Register("Содержимое", Содержимое);
        имена.Register("ПолеНазвания", ПолеНазвания);
        имена.Register("ПолеЦены", ПолеЦены);
        NameScope.SetNameScope(this, имена);
        имена.Complete();
    }

    /// <summary>
    /// Списки-плитки (значки, палитра): прозрачный фон, выбранная плитка обводится цветом текста.
    /// </summary>
    private void ДобавитьСтилиВыбора(string класс, Thickness отступ, double радиус)
    {
        // The list itself loses background, padding and border, so only the tiles show.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class(класс))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
            },
        });
        // Each tile sheds default padding and minimum size; "значки" gets no margin and radius 11,
        // "палитра" a 7-pixel right gap and radius 14.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class(класс).Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, отступ),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(Layoutable.MinWidthProperty, 0d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(радиус)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            },
        });
        // The presenter inside each item template also gets a transparent background, which keeps
        // tiles free of a fill behind the icon or colour swatch.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class(класс).Descendant().OfType<ListBoxItem>()
            .Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
            },
        });
        // Only the selected tile gets a 2-pixel border in the text colour, with the same corner
        // radius as the tile, so the selection shows as an outline and not a fill.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class(класс).Descendant().OfType<ListBoxItem>().Class(":selected")
            .Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension("Текст")),
                new Setter(ContentPresenter.BorderThicknessProperty, new Thickness(2)),
                new Setter(ContentPresenter.CornerRadiusProperty, new CornerRadius(радиус)),
            },
        });
    }

    /// <summary>
    /// Label above a field; its size, colour and bottom margin come from the "подпись" style.
    /// </summary>
    private static TextBlock Подпись(string текст) => new()
    {
        Text = текст,
        Classes = { "подпись" },
    };

    /// <summary>
    /// Small wrapped note under a field, styled by the "сноска" class.
    /// </summary>
    private static TextBlock Сноска(string текст) => new()
    {
        Classes = { "сноска" },
        Text = текст,
    };

    private void ЦенаКлавиша(object? источник, KeyEventArgs e)
    {
        // Other keys, a different source or a data context that is not КарточкаЦены leave the
        // event untouched.
        if (e.Key != Key.Enter
            || источник is not TextBox поле
            || DataContext is not КарточкаЦены карточка)
            return;
        // Marking Enter handled keeps it from reaching other handlers further up the tree once the
        // price is added.
        e.Handled = true;
        // Same call as the «Добавить» button.
        карточка.ДобавитьЦену();
        // Focus goes back to the price box so the next price can be typed right after Enter.
        Фоку.Отправить(ПолеЦены);
    }

    /// <summary>
    /// Click handler of «Добавить».
    /// </summary>
    private void ДобавитьЦену(object? источник, RoutedEventArgs e)
    {
        if (DataContext is КарточкаЦены карточка)
            карточка.ДобавитьЦену();
    }

    /// <summary>
    /// Click handler of «Без значка»; that button is visible only while ЕстьЗначок holds.
    /// </summary>
    private void СнятьЗначок(object? источник, RoutedEventArgs e)
    {
        if (DataContext is КарточкаЦены карточка)
            карточка.Значок = null;
    }

    /// <summary>
    /// This is an async void event handler, so an exception here reaches no caller; a failed file
    /// read or compression is caught and told to the user.
    /// </summary>
    private async void ВыбратьАватар(object? источник, RoutedEventArgs e)
    {
        // GetTopLevel gives null while the card is not in a window, and then nothing is opened.
        if (DataContext is not КарточкаЦены карточка
            || TopLevel.GetTopLevel(this)?.StorageProvider is not { } провайдер)
            return;
        // One file only, filtered to the same four image formats the note under the picture names.
        var файлы = await провайдер.OpenFilePickerAsync(new()
        {
            Title = "Картинка валюты",
            AllowMultiple = false,
            FileTypeFilter =
            [
                new("Картинка") { Patterns = ["*.png", "*.jpg", "*.jpeg", "*.gif", "*.webp"] },
            ],
        });
        // A cancelled picker returns an empty list, and a file with no local path gives null; both
        // leave the picture unchanged.
        string? путь = файлы.Count > 0 ? файлы[0].TryGetLocalPath() : null;
        // A cancelled picker or a file with no local path ends the handler here.
        if (путь is null) return;
        // The file bytes pass through Картинки.Сжать before they reach the view model, so Аватар
        // only ever receives its result. A file that cannot be read or decoded is told to the user.
        try { карточка.Аватар = await Картинки.Сжать(await File.ReadAllBytesAsync(путь)); }
        catch (Exception беда) { await Занятость.Сказать(this, "Не получилось", "Картинка не открылась: " + беда.Message); }
    }

    /// <summary>
    /// Click handler of «Убрать картинку», shown only while ЕстьАватар holds.
    /// </summary>
    private void УбратьАватар(object? источник, RoutedEventArgs e)
    {
        if (DataContext is КарточкаЦены карточка)
            карточка.Аватар = null;
    }
}
