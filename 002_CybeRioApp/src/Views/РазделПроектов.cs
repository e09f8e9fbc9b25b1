/*
 * Builds the projects section entirely in code: a toolbar with project actions, search and a
 * closed-projects toggle, an explanatory note, a resizable side panel for the selected project, a
 * footer with totals and collapse links, and a scrollable tree list with a context menu.
 * InitializeComponent adds the style rules first, then builds each region, registers the named
 * controls in one NameScope and completes it. Visible state comes from bindings to the DataContext
 * (ЕстьВыбор, Строки, Выбранный, Поиск and others), and clicks go to handlers of the partial class
 * such as Добавить, Изменить and Поднять. Brushes are looked up by resource key through Ресурс, so
 * they follow resource changes at run time.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Path = Avalonia.Controls.Shapes.Path;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделПроектов : UserControl
{
    /// <summary>
    /// Each of these fields is assigned inside a builder method and registered in the NameScope
    /// under the same string as its field name, so lookups by name and direct field access reach
    /// the same control.
    /// </summary>
    private РядДействий ДействияПроектов;
    private TextBox ПоискПроектов;
    private Border ПанельПроектаРамка;
    private ScrollViewer ПрокруткаСписка;
    private DockPanel СодержимоеСписка;
    private ListBox Дерево;

    /// <summary>
    /// Builds the whole control tree; it has to run once, before the control is shown, because
    /// every field above is first assigned here.
    /// </summary>
    private void InitializeComponent()
    {
        var имена = new NameScope();

        ДобавитьСтили();

        var корень = new DockPanel();
        Ресурс(корень, Panel.BackgroundProperty, "ФонПанели");
        Content = корень;

        корень.Children.Add(ВерхняяПанель(имена));
        корень.Children.Add(Пояснение());
        корень.Children.Add(БоковаяПанель(имена));
        корень.Children.Add(Подвал());
        корень.Children.Add(Список(имена));

        NameScope.SetNameScope(this, имена);
        имена.Complete();
    }

    /// <summary>
    /// Rules added later in the collection override earlier ones on the same property, which is why
    /// the selection and drop-marker rules come after the base row, branch and tint rules.
    /// </summary>
    private void ДобавитьСтили()
    {
        // Base list row: 44 pixels tall, 12 pixels of side padding and a 1-pixel bottom rule in
        // the Черта brush.
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Brushes.Transparent),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("Черта")),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                new Setter(Border.PaddingProperty, new Thickness(12, 0)),
                new Setter(Layoutable.HeightProperty, 44d),
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("значокСтроки"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 30d),
                new Setter(Layoutable.HeightProperty, 30d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 10, 0)),
            }
        });
        // With the class плотно on any ancestor, rows shrink from 44 to 32 pixels.
        Styles.Add(new Style(x => x.Class("плотно").Descendant().OfType<Border>().Class("строка"))
        {
            Setters = { new Setter(Layoutable.HeightProperty, 32d) }
        });
        // In the dense mode every control marked втораяСтрока inside a row is hidden, which is
        // what lets the row fit into 32 pixels.
        Styles.Add(new Style(x => x.Class("плотно").Descendant().OfType<Border>().Class("строка")
            .Descendant().Is<Control>().Class("втораяСтрока"))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, false) }
        });
        // Dense row icons shrink from 30 to 24 pixels, with the corner radius and right margin
        // reduced to match.
        Styles.Add(new Style(x => x.Class("плотно").Descendant().OfType<Border>().Class("значокСтроки"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 24d),
                new Setter(Layoutable.HeightProperty, 24d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(6)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 8, 0)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка").Class("ветвь"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ФонГруппы")) }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка").Class("закрыт"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.55) }
        });
        // The tint is bound to Подкраска on the row's own DataContext, so each row can carry its
        // own background brush.
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка").Class("подкраска"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new Binding("Подкраска")) }
        });
        // A selected row gets a 3-pixel accent bar on the left and its left padding drops from 12
        // to 9; 3 + 9 = 12, so the row content stays where it was.
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка").Class("выбрана"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("АкцентФон")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("Акцент")),
                new Setter(Border.BorderThicknessProperty, new Thickness(3, 0, 0, 1)),
                new Setter(Border.PaddingProperty, new Thickness(9, 0, 12, 0)),
            }
        });
        // Drop markers: a 2-pixel accent line on top (before), a 2-pixel bottom line (after), or
        // an accent background with a full 1-pixel frame (inside). Being later in the list, they
        // override the selection look on the border.
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка").Class("бросокПеред"))
        {
            Setters =
            {
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("Акцент")),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 2, 0, 1)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка").Class("бросокПосле"))
        {
            Setters =
            {
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("Акцент")),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 2)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("строка").Class("бросокВнутрь"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("АкцентФон")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("Акцент")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("дерево"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
            }
        });
        // ListBoxItem padding, margin, minimum height and corner radius are zeroed so the row
        // Border decides the row's whole size and look.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("дерево").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0)),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            }
        });
        // The item template's own selection and hover backgrounds are made transparent, so the
        // only visible selection is the выбрана class on the row Border.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("дерево").Descendant().OfType<ListBoxItem>()
            .Class(":selected").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("дерево").Descendant().OfType<ListBoxItem>()
            .Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent) }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("раскрывалка"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 20d),
                new Setter(Layoutable.HeightProperty, 20d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(3)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            }
        });
        // Numbers are right-aligned in a monospaced font family list (Cascadia Mono, then
        // Consolas, then the generic monospace), so digits line up across rows.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("число"))
        {
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBlock.FontFamilyProperty, new FontFamily("Cascadia Mono, Consolas, monospace")),
                new Setter(TextBlock.FontSizeProperty, 12.5),
            }
        });
    }

    /// <summary>
    /// Top bar: the actions row fills column 0 of a *,Auto,Auto grid, with the search box in column
    /// 1 and the closed-projects checkbox in column 2.
    /// </summary>
    private Border ВерхняяПанель(NameScope имена)
    {
        var верх = new Border
        {
            Height = 46,
            Padding = new Thickness(10, 0),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        DockPanel.SetDock(верх, Dock.Top);
        Ресурс(верх, Border.BorderBrushProperty, "Черта");

        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        верх.Child = сетка;

        ДействияПроектов = new РядДействий
        {
            Name = "ДействияПроектов",
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0),
        };
        имена.Register("ДействияПроектов", ДействияПроектов);
        Grid.SetColumn(ДействияПроектов, 0);
        сетка.Children.Add(ДействияПроектов);

        var добавить = new Button { Height = 30, Padding = new Thickness(12, 0) };
        добавить.Click += Добавить;
        // Each action is given a numeric value through the РядДействий.SetПрятать attached
        // property; поднять and опустить are both given 6.
        РядДействий.SetПрятать(добавить, 1);
        // The plus sign is two stroked lines crossing at (8,8) in a 16-unit box; Fill is null so
        // only the stroke shows, and Stretch.Uniform scales it into 13 by 13.
        var плюс = new Path
        {
            Width = 13,
            Height = 13,
            Stretch = Stretch.Uniform,
            Fill = null,
            StrokeThickness = 1.7,
            StrokeLineCap = PenLineCap.Round,
            Data = Geometry.Parse("M8 3.6 L8 12.4 M3.6 8 L12.4 8"),
        };
        Ресурс(плюс, Shape.StrokeProperty, "Текст");
        добавить.Content = Надпись(плюс, new TextBlock { Text = "Проект" });
        ДействияПроектов.Children.Add(добавить);

        var изменить = new Button { Height = 30, Padding = new Thickness(12, 0) };
        изменить.Click += Изменить;
        // Editing, closing, moving and sorting are enabled by ЕстьВыбор, while deleting below has
        // its own flag, МожноУдалить.
        изменить.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        РядДействий.SetПрятать(изменить, 3);
        изменить.Content = Надпись(
            СКистью(new Значок { Размер = 14, Что = Значки.Действия.Правка }, "Текст"),
            new TextBlock { Text = "Изменить…" });
        ДействияПроектов.Children.Add(изменить);

        var закрыть = new Button { Height = 30, Padding = new Thickness(12, 0) };
        закрыть.Click += Закрыть;
        закрыть.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        РядДействий.SetПрятать(закрыть, 4);
        var текстЗакрытия = new TextBlock();
        // The close button's caption is bound to ПодписьЗакрытия rather than fixed text.
        текстЗакрытия.Bind(TextBlock.TextProperty, new Binding("ПодписьЗакрытия"));
        закрыть.Content = Надпись(
            СКистью(new Значок { Размер = 14, Что = Значки.Действия.Архив }, "Текст"),
            текстЗакрытия);
        ДействияПроектов.Children.Add(закрыть);

        var удалить = new Button { Height = 30, Padding = new Thickness(12, 0) };
        удалить.Click += Удалить;
        удалить.Bind(InputElement.IsEnabledProperty, new Binding("МожноУдалить"));
        РядДействий.SetПрятать(удалить, 5);
        удалить.Content = Надпись(
            СКистью(new Значок { Размер = 14, Что = Значки.Действия.Удаление }, "Минус"),
            new TextBlock { Text = "Удалить" });
        ДействияПроектов.Children.Add(удалить);

        var черта = new Border { Width = 1, Height = 20, Margin = new Thickness(4, 0) };
        Ресурс(черта, Border.BackgroundProperty, "Черта");
        ДействияПроектов.Children.Add(черта);

        var поднять = new Button { Height = 30, Width = 32 };
        поднять.Click += Поднять;
        поднять.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        РядДействий.SetПрятать(поднять, 6);
        ToolTip.SetTip(поднять, "Выше среди соседей (Alt+↑)");
        // There is no separate up arrow: the down chevron is mirrored vertically with
        // ScaleTransform(1, -1). The transform origin defaults to the element's centre, so it
        // flips in place.
        var стрелкаВверх = СКистью(new Значок { Размер = 12, Что = Значки.УголокВниз }, "Текст");
        стрелкаВверх.RenderTransform = new ScaleTransform(1, -1);
        поднять.Content = стрелкаВверх;
        ДействияПроектов.Children.Add(поднять);

        var опустить = new Button { Height = 30, Width = 32 };
        опустить.Click += Опустить;
        опустить.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        РядДействий.SetПрятать(опустить, 6);
        ToolTip.SetTip(опустить, "Ниже среди соседей (Alt+↓)");
        опустить.Content = СКистью(new Значок { Размер = 12, Что = Значки.УголокВниз }, "Текст");
        ДействияПроектов.Children.Add(опустить);

        var поАлфавиту = new Button { Height = 30, Padding = new Thickness(10, 0) };
        поАлфавиту.Click += ПоАлфавиту;
        поАлфавиту.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        РядДействий.SetПрятать(поАлфавиту, 7);
        ToolTip.SetTip(поАлфавиту, "Расставить всё дерево по алфавиту — внутри каждой ветви; потом можно двигать руками");
        поАлфавиту.Content = new TextBlock
        {
            Text = "А→Я",
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        ДействияПроектов.Children.Add(поАлфавиту);

        ПоискПроектов = new TextBox
        {
            Name = "ПоискПроектов",
            Width = 220,
            Height = 32,
            MinHeight = 32,
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 14, 0),
            PlaceholderText = "поиск",
        };
        имена.Register("ПоискПроектов", ПоискПроектов);
        Grid.SetColumn(ПоискПроектов, 1);
        // TwoWay, so typing writes Поиск back to the model, and a change of Поиск in the model
        // shows in the box.
        ПоискПроектов.Bind(TextBox.TextProperty, new Binding("Поиск") { Mode = BindingMode.TwoWay });
        // clearButton is the theme class that adds a clear button inside the text box.
        ПоискПроектов.Classes.Add("clearButton");
        сетка.Children.Add(ПоискПроектов);

        var закрытые = new CheckBox
        {
            Content = "Показывать закрытые",
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(закрытые, 2);
        // TwoWay binding of the checkbox to ПоказыватьЗакрытые; the model's flag and the checkbox
        // stay in step both ways.
        закрытые.Bind(ToggleButton.IsCheckedProperty, new Binding("ПоказыватьЗакрытые") { Mode = BindingMode.TwoWay });
        сетка.Children.Add(закрытые);

        return верх;
    }

    /// <summary>
    /// Static, because the note is fixed text with no names or bindings; it is docked to the top
    /// below the toolbar.
    /// </summary>
    private static Border Пояснение()
    {
        var рамка = new Border
        {
            Padding = new Thickness(14, 9),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        DockPanel.SetDock(рамка, Dock.Top);
        Ресурс(рамка, Border.BackgroundProperty, "ФонГруппы");
        Ресурс(рамка, Border.BorderBrushProperty, "Черта");

        var текст = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Text = "Проект собирает вокруг себя расходы и доходы по одной вещи или одному делу: машина, ремонт кухни, поездка. Статьи отвечают, на что ушли деньги, проект — во что обошлось вот это. Ставится в карточке расхода или дохода.",
        };
        текст.Classes.Add("тускло");
        рамка.Child = текст;
        return рамка;
    }

    /// <summary>
    /// The side panel starts 440 pixels wide and is docked to the right.
    /// </summary>
    private Border БоковаяПанель(NameScope имена)
    {
        ПанельПроектаРамка = new Border
        {
            Name = "ПанельПроектаРамка",
            Width = 440,
            BorderThickness = new Thickness(1, 0, 0, 0),
        };
        DockPanel.SetDock(ПанельПроектаРамка, Dock.Right);
        имена.Register("ПанельПроектаРамка", ПанельПроектаРамка);
        // The side panel is shown only while ЕстьСправка is true, and its content is bound to the
        // selected project's Справка.
        ПанельПроектаРамка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСправка"));
        Ресурс(ПанельПроектаРамка, Border.BorderBrushProperty, "Черта");
        Ресурс(ПанельПроектаРамка, Border.BackgroundProperty, "ФонГруппы");

        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        ПанельПроектаРамка.Child = сетка;

        // The width handle sits in the Auto column 0, so it is the leftmost element of the panel.
        // Its limits are 300 and 800, and the 440 starting width lies between them.
        var ручка = new РучкаШирины
        {
            Слева = true,
            Наименьшая = 300,
            Наибольшая = 800,
        };
        Grid.SetColumn(ручка, 0);
        // The handle is given the panel's outer Border as Цель, the Border whose Width is set
        // above.
        ручка.SetValue(РучкаШирины.ЦельProperty, ПанельПроектаРамка);
        сетка.Children.Add(ручка);

        var панель = new ПанельПроекта();
        Grid.SetColumn(панель, 1);
        // ПанельПроекта gets Справка as its DataContext, so it shows whatever object that property
        // holds, not the whole section model.
        панель.Bind(StyledElement.DataContextProperty, new Binding("Справка"));
        сетка.Children.Add(панель);

        return ПанельПроектаРамка;
    }

    /// <summary>
    /// Footer: the summary is docked left and the currency note right, and the link buttons, added
    /// last, fill the space between them.
    /// </summary>
    private Border Подвал()
    {
        var подвал = new Border
        {
            Height = 34,
            Padding = new Thickness(14, 0),
            BorderThickness = new Thickness(0, 1, 0, 0),
        };
        DockPanel.SetDock(подвал, Dock.Bottom);
        Ресурс(подвал, Border.BackgroundProperty, "ФонГруппы");
        Ресурс(подвал, Border.BorderBrushProperty, "Черта");

        var ряд = new DockPanel { VerticalAlignment = VerticalAlignment.Center };
        подвал.Child = ряд;

        var сводка = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontSize = 12.5 };
        DockPanel.SetDock(сводка, Dock.Left);
        сводка.Bind(TextBlock.TextProperty, new Binding("Сводка"));
        сводка.Classes.Add("тускло");
        ряд.Children.Add(сводка);

        var валюта = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontSize = 12.5 };
        DockPanel.SetDock(валюта, Dock.Right);
        валюта.Classes.Add("тускло");
        // StringFormat inserts Валюта into the template, so a value like RUB shows as "суммы в
        // RUB".
        валюта.Bind(TextBlock.TextProperty, new Binding("Валюта") { StringFormat = "суммы в {0}" });
        ряд.Children.Add(валюта);

        var кнопки = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 14,
            Margin = new Thickness(28, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        var свернуть = КнопкаСсылка("Свернуть всё", СвернутьВсё);
        ToolTip.SetTip(свернуть, "Свернуть все ветви. Одну ветвь целиком — правой кнопкой по ней");
        кнопки.Children.Add(свернуть);
        кнопки.Children.Add(КнопкаСсылка("Развернуть всё", РазвернутьВсё));
        ряд.Children.Add(кнопки);

        return подвал;
    }

    /// <summary>
    /// The vertical scrollbar is disabled, so the DockPanel inside gets the viewer's height and
    /// does not grow with the rows. Only horizontal scrolling happens here, and it moves the header
    /// and the tree together.
    /// </summary>
    private ScrollViewer Список(NameScope имена)
    {
        ПрокруткаСписка = new ScrollViewer
        {
            Name = "ПрокруткаСписка",
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        имена.Register("ПрокруткаСписка", ПрокруткаСписка);

        СодержимоеСписка = new DockPanel { Name = "СодержимоеСписка" };
        имена.Register("СодержимоеСписка", СодержимоеСписка);
        ПрокруткаСписка.Content = СодержимоеСписка;

        var шапка = new Border
        {
            Height = 32,
            Padding = new Thickness(12, 0),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        DockPanel.SetDock(шапка, Dock.Top);
        Ресурс(шапка, Border.BorderBrushProperty, "Черта");

        var колонки = new Grid { VerticalAlignment = VerticalAlignment.Center };
        // Star widths 2:1:1:1. At 500 pixels that gives 200, 100, 100, 100. On wide views the
        // three number columns stop at 130, 130 and 140, and the name column never drops below
        // 140.
        колонки.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star), MinWidth = 140 });
        колонки.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 130 });
        колонки.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 130 });
        колонки.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 140 });
        колонки.Children.Add(Шапка("НАЗВАНИЕ", 0));
        var потрачено = Шапка("ПОТРАЧЕНО", 1);
        потрачено.HorizontalAlignment = HorizontalAlignment.Right;
        колонки.Children.Add(потрачено);
        var принесло = Шапка("ПРИНЕСЛО", 2);
        принесло.HorizontalAlignment = HorizontalAlignment.Right;
        колонки.Children.Add(принесло);
        var итог = Шапка("ИТОГ", 3);
        итог.HorizontalAlignment = HorizontalAlignment.Right;
        // The extra 10-pixel right margin on ИТОГ sets it slightly in from the right edge.
        итог.Margin = new Thickness(0, 0, 10, 0);
        колонки.Children.Add(итог);
        шапка.Child = колонки;
        СодержимоеСписка.Children.Add(шапка);

        Дерево = new ListBox { Name = "Дерево" };
        имена.Register("Дерево", Дерево);
        Дерево.Classes.Add("дерево");
        Дерево.Bind(ItemsControl.ItemsSourceProperty, new Binding("Строки"));
        // TwoWay, so clicking a row sets Выбранный in the model, and setting Выбранный in the
        // model moves the highlight.
        Дерево.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Выбранный") { Mode = BindingMode.TwoWay });
        Дерево.DoubleTapped += ДвойнойЩелчок;
        Дерево.ContextFlyout = МенюДерева();
        // Every item gets a freshly built row from СоздатьСтрокуПроекта; the generic
        // FuncDataTemplate matches only items of type УзелПроекта.
        Дерево.ItemTemplate = new FuncDataTemplate<УзелПроекта>((_, _) => СоздатьСтрокуПроекта());
        СодержимоеСписка.Children.Add(Дерево);

        return ПрокруткаСписка;
    }

    /// <summary>
    /// The tree's context menu. Undo and redo are shown only when possible, and the edit, close,
    /// delete, branch and move items mirror the toolbar. Новый проект здесь has no enabled binding,
    /// so it stays clickable with or without a selection.
    /// </summary>
    private MenuFlyout МенюДерева()
    {
        var меню = new MenuFlyout();

        // InputGesture only shows the shortcut text next to the item; the item's click goes to
        // ОтменитьПоследнее.
        var отменить = new MenuItem { InputGesture = ГлавнаяМодель.КлавишиОтмены };
        отменить.Click += ОтменитьПоследнее;
        // FallbackValue false hides the item when the path Отмена.МожноОтменить cannot be
        // resolved, for example while Отмена is null.
        отменить.Bind(Visual.IsVisibleProperty, new Binding("Отмена.МожноОтменить") { FallbackValue = false });
        ToolTip.SetTip(отменить, "Вернуть, как было до последнего действия — здесь или в другом разделе; Ctrl+Z ещё раз отменит предыдущее");
        отменить.Header = ДваТекста("Отмена.ЧтоОтменить", "Отмена.ПодробноОтмены");
        отменить.Icon = СКистью(new Значок { Размер = 15, Что = Значки.Действия.Отменить }, "Текст");
        меню.Items.Add(отменить);

        var повторить = new MenuItem { InputGesture = ГлавнаяМодель.КлавишиПовтора };
        повторить.Click += ПовторитьОтменённое;
        повторить.Bind(Visual.IsVisibleProperty, new Binding("Отмена.МожноПовторить") { FallbackValue = false });
        ToolTip.SetTip(повторить, ГлавнаяМодель.ПодсказкаПовтораВМеню);
        повторить.Header = ДваТекста("Отмена.ЧтоПовторить", "Отмена.ПодробноПовтора");
        повторить.Icon = СКистью(new Значок { Размер = 15, Что = Значки.Действия.Повторить }, "Текст");
        меню.Items.Add(повторить);

        var чертаИстории = new Separator();
        // The separator under the history items follows Отмена.ЕстьИстория, so it is not shown
        // when that flag is false or the path cannot be resolved.
        чертаИстории.Bind(Visual.IsVisibleProperty, new Binding("Отмена.ЕстьИстория") { FallbackValue = false });
        меню.Items.Add(чертаИстории);

        меню.Items.Add(ПунктМеню("Изменить…", Изменить,
            СКистью(new Значок { Размер = 14, Что = Значки.Действия.Правка }, "Текст")));

        // A null header is passed so ПунктМеню leaves Header unset, and the binding to
        // ПодписьЗакрытия on the next lines supplies it.
        var закрыть = ПунктМеню(null, Закрыть,
            СКистью(new Значок { Размер = 14, Что = Значки.Действия.Архив }, "Текст"));
        закрыть.Bind(HeaderedSelectingItemsControl.HeaderProperty, new Binding("ПодписьЗакрытия"));
        меню.Items.Add(закрыть);

        var удалить = ПунктМеню("Удалить", Удалить,
            СКистью(new Значок { Размер = 14, Что = Значки.Действия.Удаление }, "Минус"));
        удалить.Bind(InputElement.IsEnabledProperty, new Binding("МожноУдалить"));
        меню.Items.Add(удалить);

        var свернуть = ПунктМеню("Свернуть ветвь целиком", СвернутьВетвь,
            СКистью(new Значок { Размер = 14, Что = Значки.Действия.Свернуть }, "Текст"));
        свернуть.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        меню.Items.Add(свернуть);

        var развернуть = ПунктМеню("Развернуть ветвь целиком", РазвернутьВетвь,
            СКистью(new Значок { Размер = 14, Что = Значки.Действия.Развернуть }, "Текст"));
        развернуть.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        меню.Items.Add(развернуть);

        var стрелкаВверх = СКистью(new Значок { Размер = 13, Что = Значки.УголокВниз }, "Текст");
        стрелкаВверх.RenderTransform = new ScaleTransform(1, -1);
        var выше = ПунктМеню("Выше среди соседей (Alt+↑)", Поднять, стрелкаВверх);
        выше.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        меню.Items.Add(выше);

        var ниже = ПунктМеню("Ниже среди соседей (Alt+↓)", Опустить,
            СКистью(new Значок { Размер = 13, Что = Значки.УголокВниз }, "Текст"));
        ниже.Bind(InputElement.IsEnabledProperty, new Binding("ЕстьВыбор"));
        меню.Items.Add(ниже);

        меню.Items.Add(new Separator());

        меню.Items.Add(ПунктМеню("Новый проект здесь", Добавить,
            СКистью(new Значок { Размер = 14, Что = Значки.Действия.Добавить }, "Текст")));

        return меню;
    }

    /// <summary>
    /// Builds a menu item with click handler and icon; the header is assigned only when it is not
    /// null, leaving it free for a binding.
    /// </summary>
    private static MenuItem ПунктМеню(object? заголовок, EventHandler<RoutedEventArgs> обработчик, Значок значок)
    {
        var пункт = new MenuItem();
        if (заголовок != null)
            пункт.Header = заголовок;
        пункт.Click += обработчик;
        пункт.Icon = значок;
        return пункт;
    }

    /// <summary>
    /// Two-line header: a main line and a smaller dimmed detail line, each bound to its own path.
    /// FallbackValue "" applies when a path cannot be resolved, and detail longer than 250 pixels
    /// is cut off with an ellipsis.
    /// </summary>
    private static StackPanel ДваТекста(string путь, string путьПодробно)
    {
        var главный = new TextBlock();
        главный.Bind(TextBlock.TextProperty, new Binding(путь) { FallbackValue = "" });

        var подробно = new TextBlock
        {
            FontSize = 11.5,
            MaxWidth = 250,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        подробно.Bind(TextBlock.TextProperty, new Binding(путьПодробно) { FallbackValue = "" });
        подробно.Classes.Add("тускло");

        return new StackPanel { Spacing = 1, Children = { главный, подробно } };
    }

    /// <summary>
    /// Column heading text placed in the given grid column and marked with the шапка class.
    /// </summary>
    private static TextBlock Шапка(string текст, int колонка)
    {
        var надпись = new TextBlock { Text = текст };
        Grid.SetColumn(надпись, колонка);
        надпись.Classes.Add("шапка");
        return надпись;
    }

    /// <summary>
    /// Makes a button look like a link: transparent background, no border, hand cursor and the
    /// Акцент brush as text colour.
    /// </summary>
    private static Button КнопкаСсылка(string текст, EventHandler<RoutedEventArgs> обработчик)
    {
        var кнопка = new Button
        {
            Content = текст,
            FontSize = 11.5,
            Padding = new Thickness(4, 1),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        кнопка.Click += обработчик;
        Ресурс(кнопка, TemplatedControl.ForegroundProperty, "Акцент");
        return кнопка;
    }

    /// <summary>
    /// Icon followed by text in a horizontal row with 7 pixels between them; used as button content
    /// in the toolbar.
    /// </summary>
    private static StackPanel Надпись(Control значок, Control текст) =>
        new StackPanel { Orientation = Orientation.Horizontal, Spacing = 7, Children = { значок, текст } };

    /// <summary>
    /// Binds the icon's Кисть to the given resource key and returns the same icon, so it can be
    /// written inline where an icon is created.
    /// </summary>
    private static Значок СКистью(Значок значок, string ключ)
    {
        Ресурс(значок, Значок.КистьProperty, ключ);
        return значок;
    }

    /// <summary>
    /// Binds the property to the resource observable rather than copying the value once, so the
    /// property changes whenever the resource under that key changes.
    /// </summary>
    private static void Ресурс(Control элемент, AvaloniaProperty свойство, string ключ) =>
        элемент.Bind(свойство, элемент.GetResourceObservable(ключ));
}
