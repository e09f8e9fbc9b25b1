/*
 * Builds the trial screen in code. On the left is a scrollable rail of icon buttons; on the right,
 * a status line sits above a stack of overlapping section panels. Each section panel and rail
 * button is tied to a boolean on the view model, such as ЭтоГараж, so the model decides which
 * section shows and which button is highlighted. Rail clicks go through ПоказатьРаздел, which
 * loads the model on first use, asks it to show the section, then stores the label in Выбран.
 * Report tabs are radio buttons bound two-way to the model's report flags, so a tab click both
 * updates the model and switches the visible sheet.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Windowing;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// Пробный экран: рельса разделов, строка состояния, полоса вкладок отчётов.
public partial class РазделыПробыDeX : UserControl
{
    /// <summary>
    /// Each handler passes a fixed label to ПоказатьРаздел, and that label is what ends up in
    /// Выбран.
    /// </summary>
    private async void ОткрытьГлавную(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Главная");
    private async void ОткрытьРеестр(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Реестр");
    private async void ОткрытьДело(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Дело");
    private async void ОткрытьКвартиру(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Квартира");
    private async void ОткрытьГараж(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Гараж");
    private async void ОткрытьСемью(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Семья");
    private async void ОткрытьПитомцев(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Питомцы");
    private async void ОткрытьСроки(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Сроки");
    private async void ОткрытьСправочники(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Справочники");
    private async void ОткрытьОтчёты(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Отчёты");
    private async void ОткрытьБюджет(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Бюджет");
    private async void ОткрытьСценарии(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Сценарии");
    private async void ОткрытьКалендарь(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Календарь");
    private async void ОткрытьСчета(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Счета");
    private async void ОткрытьСтатьи(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Статьи");
    private async void ОткрытьПроекты(object? sender, RoutedEventArgs e) => ПоказатьРаздел("Проекты");

    /// <summary>Первый показ ждёт загрузку страницы: иначе, уложившись в кадр, стартует до данных.</summary>
    private async void ПоказатьРаздел(string раздел)
    {
        if (DataContext is РазделыViewModel вм)
        {
            if (!вм.выбран)
                await вм.Загрузить();
            вм.Показать(раздел);
        }

        // Выбран is set only after Показать has run. An empty label, or a DataContext that is not
        // a РазделыViewModel, leaves it unchanged.
        if (!string.IsNullOrEmpty(раздел) && DataContext is РазделыViewModel выбор)
            выбор.Выбран = раздел;
    }

    /// <summary>Разделы нового интерфейса; заметки остаются в окне заметок, «Вещи» в окне разноски.</summary>
    public static bool РазделСобран(string ярлык) => ярлык is
        "Главная" or "Реестр" or "Дело" or "Квартира" or "Семья" or "Сроки" or
        "Бюджет" or "Календарь" or "Отчёты" or "Справочники" or "Сценарии"
        || ЭтоНовый(ярлык);

    /// <summary>Раздел открывается как третья кнопка в общей рельсе.</summary>
    public static bool ЭтоНовый(string ярлык) => ярлык is "Гараж" or "Питомцы" or "Насчёт денег";

    /// <summary>
    /// The styles are added before the tree is built. The name scope is attached and completed
    /// last, so the registered ПунктВерсии item can be looked up by name.
    /// </summary>
    private void InitializeComponent()
    {
        var имена = new NameScope();

        Styles.Add(new Style(x => x.OfType<Button>().Class("рельса"))
        {
            Setters =
            {
                new Setter(WidthProperty, 46d),
                new Setter(HeightProperty, 44d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(5)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("ТекстТусклый")),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("рельса").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("ФонГруппы")) }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("рельса").Class("выбран"))
        {
            Setters = { new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("Акцент")) }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("рельса").Class("выбран").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("АкцентФон")) }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("рельса").Descendant().OfType<Значок>())
        {
            Setters =
            {
                new Setter(Значок.РазмерProperty, 20d),
                new Setter(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый")),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("рельса").Class("выбран").Descendant().OfType<Значок>())
        {
            Setters = { new Setter(Значок.КистьProperty, new DynamicResourceExtension("Акцент")) }
        });

        var сетка = new Grid { ColumnDefinitions = new ColumnDefinitions("54,*") };

        // Рельса разделов
        var рельса = new StackPanel
        {
            Margin = new Thickness(0, 8, 0, 8),
            Spacing = 4,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        рельса.Children.Add(КнопкаРельсы("ЭтоГлавная", "ЕстьГлавная", ОткрытьГлавную, "Главная — взгляд на всё сразу", Значки.Рельса.Главная));
        рельса.Children.Add(КнопкаРельсы("ЭтоРеестр", null, ОткрытьРеестр, "Операции", Значки.Рельса.Операции));
        рельса.Children.Add(КнопкаРельсы("ЭтоСчета", "ЕстьСчета", ОткрытьСчета, "Счета", Значки.Рельса.Счета));
        рельса.Children.Add(КнопкаРельсы("ЭтоСтатьи", "ЕстьСтатьи", ОткрытьСтатьи, "Статьи", Значки.Рельса.Статьи));
        рельса.Children.Add(КнопкаРельсы("ЭтоПроекты", "ЕстьПроекты", ОткрытьПроекты, "Проекты", Значки.Рельса.Проекты));
        рельса.Children.Add(КнопкаРельсы("ЭтоДело", "ЕстьДело", ОткрытьДело, "Своё дело — товары", Значки.Рельса.Дело));
        рельса.Children.Add(КнопкаРельсы("ЭтоКвартира", "ЕстьКвартира", ОткрытьКвартиру, "Квартира — счётчики", Значки.Рельса.Квартира));
        рельса.Children.Add(КнопкаРельсы("ЭтоГараж", "ЕстьГараж", ОткрытьГараж, "Гараж — машины, пробег, их сроки", Значки.Рельса.Гараж));
        рельса.Children.Add(КнопкаРельсы("ЭтоСемья", "ЕстьСемья", ОткрытьСемью, "Семья — дети: во что обходятся, занятия, сроки, карманные", Значки.Рельса.Семья));
        рельса.Children.Add(КнопкаРельсы("ЭтоПитомцы", "ЕстьПитомцы", ОткрытьПитомцев, "Питомцы — сроки ухода, вес и во что обходятся", Значки.Рельса.Питомцы));
        рельса.Children.Add(КнопкаРельсы("ЭтоСроки", "ЕстьСроки", ОткрытьСроки, "Сроки — страховки, документы, ТО, налоги", Значки.Рельса.Сроки));
        рельса.Children.Add(КнопкаРельсы("ЭтоСправочники", "ЕстьСправочники", ОткрытьСправочники, "Справочники", Значки.Рельса.Справочники));
        рельса.Children.Add(КнопкаРельсы("ЭтоОтчёты", null, ОткрытьОтчёты, "Отчёты", Значки.Рельса.Отчёты));
        рельса.Children.Add(КнопкаРельсы("ЭтоБюджет", "ЕстьБюджет", ОткрытьБюджет, "Бюджет — план трат на отрезок", Значки.Рельса.Бюджет));
        рельса.Children.Add(КнопкаРельсы("ЭтоСценарии", "ЕстьСценарии", ОткрытьСценарии, "Сценарии — цепочки записей по шаблону", Значки.Рельса.Сценарии));
        рельса.Children.Add(КнопкаРельсы("ЭтоКалендарь", "ЕстьКалендарь", ОткрытьКалендарь, "Календарь — регулярные платежи", Значки.Рельса.Календарь));

        var черта = new Border { Height = 1, Margin = new Thickness(10, 8, 10, 8) };
        черта.Bind(Border.BackgroundProperty, new DynamicResourceExtension("Черта"));
        рельса.Children.Add(черта);

        var обмен = new Button { Content = new Значок { Что = Значки.Спутник } };
        обмен.Classes.Add("рельса");
        ToolTip.SetTip(обмен, "Обмен с компьютером: по домашней сети или пакетом — через облачный диск, мессенджер, почту");
        обмен.Flyout = new MenuFlyout
        {
            Items =
            {
                Пункт("Обменяться по домашнему Wi-Fi…", Обменяться),
                new Separator(),
                Пункт("Отправить пакет на компьютер…", ОтправитьПакет),
                Пункт("Принять пакет с компьютера…", ПринятьПакет),
            }
        };
        рельса.Children.Add(обмен);

        var версия = new MenuItem { Name = "ПунктВерсии", IsEnabled = false };
        имена.Register("ПунктВерсии", версия);
        var база = new Button { Content = new Значок { Что = Значки.Рельса.База } };
        база.Classes.Add("рельса");
        ToolTip.SetTip(база, "База: принести или унести файлом, начать заново, номер версии");
        база.Flyout = new MenuFlyout
        {
            Items =
            {
                Пункт("База — принести или унести файлом…", ВестиБазу),
                Пункт("Начать заново…", НачатьЗаново),
                new Separator(),
                версия,
            }
        };
        рельса.Children.Add(база);

        var рамкаРельсы = new Border
        {
            BorderThickness = new Thickness(0, 0, 1, 0),
            Child = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = рельса
            }
        };
        Grid.SetColumn(рамкаРельсы, 0);
        рамкаРельсы.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("Черта"));
        сетка.Children.Add(рамкаРельсы);

        // Правая часть: строка состояния и разделы
        var правая = new DockPanel();
        Grid.SetColumn(правая, 1);

        var значокСостояния = new Значок { Размер = 12, VerticalAlignment = VerticalAlignment.Center };
        значокСостояния.Bind(Значок.ЧтоProperty, new Binding("ЗначокСостояния"));
        значокСостояния.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));

        var состояние = new TextBlock
        {
            FontSize = 11.5,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        состояние.Bind(TextBlock.TextProperty, new Binding("Состояние"));
        состояние.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ТекстТусклый"));

        var подпись = new TextBlock { FontSize = 11.5, VerticalAlignment = VerticalAlignment.Center };
        подпись.Bind(TextBlock.TextProperty, new Binding("ПодписьСостояния"));
        подпись.Classes.Add("тускло");

        var строкаСостояния = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7,
            VerticalAlignment = VerticalAlignment.Center
        };
        строкаСостояния.Children.Add(значокСостояния);
        строкаСостояния.Children.Add(состояние);
        строкаСостояния.Children.Add(подпись);

        var рамкаСостояния = new Border
        {
            Height = 24,
            Padding = new Thickness(14, 0, 14, 0),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = строкаСостояния
        };
        DockPanel.SetDock(рамкаСостояния, Dock.Top);
        рамкаСостояния.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ФонГруппы"));
        рамкаСостояния.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("Черта"));
        правая.Children.Add(рамкаСостояния);

        var разделы = new Panel();
        var реестр = new РазделРеестра();
        реестр.Bind(IsVisibleProperty, new Binding("ЭтоРеестр"));
        разделы.Children.Add(реестр);
        разделы.Children.Add(Ящик("ЭтоГлавная", new РазделГлавной(), "Главная"));
        разделы.Children.Add(Ящик("ЭтоСчета", new РазделСчетов(), "Счета"));
        разделы.Children.Add(Ящик("ЭтоСтатьи", new РазделСтатей(), "Статьи"));
        разделы.Children.Add(Ящик("ЭтоПроекты", new РазделПроектов(), "Проекты"));
        разделы.Children.Add(Ящик("ЭтоДело", new РазделДела(), "Дело"));
        разделы.Children.Add(Ящик("ЭтоКвартира", new РазделКвартиры(), "Квартира"));
        разделы.Children.Add(Ящик("ЭтоСроки", new РазделСроков(), "Сроки"));
        разделы.Children.Add(Ящик("ЭтоГараж", new РазделГаража(), "Гараж"));
        разделы.Children.Add(Ящик("ЭтоСемья", new РазделСемьи(), "Семья"));
        разделы.Children.Add(Ящик("ЭтоПитомцы", new РазделПитомцев(), "Питомцы"));
        разделы.Children.Add(Ящик("ЭтоСправочники", new РазделСправочников(), "Справочники"));
        разделы.Children.Add(Ящик("ЭтоБюджет", new РазделБюджета(), "Бюджет"));
        разделы.Children.Add(Ящик("ЭтоСценарии", new РазделСценариев(), "Сценарии"));
        разделы.Children.Add(Ящик("ЭтоКалендарь", new РазделКалендаря(), "Календарь"));

        // Отчёты: полоса вкладок, шапка и сами отчёты
        var отчёты = new DockPanel();
        отчёты.Bind(IsVisibleProperty, new Binding("ЭтоОтчёты"));

        var полоса = new ПолосаВкладок { Промежуток = 22, VerticalAlignment = VerticalAlignment.Bottom };
        полоса.Children.Add(Вкладка("Куда всё делось", "ОтчётКудаДелось", null, ""));
        полоса.Children.Add(Вкладка("Сколько есть", "ОтчётОстатки", "ВсеОтчёты", ""));
        полоса.Children.Add(Вкладка("Движение по счетам", "ОтчётДвижение", "ВсеОтчёты", ""));
        полоса.Children.Add(Вкладка("Вещи и вложения", "ОтчётВещи", "ВсеОтчёты", ""));
        полоса.Children.Add(Вкладка("Что дальше", "ОтчётПрогноз", "ВсеОтчёты", ""));
        полоса.Children.Add(Вкладка("Личная инфляция", "ОтчётИнфляция", null, ""));
        полоса.Children.Add(Вкладка("Ритм", "ОтчётРитм", "ВсеОтчёты", null));
        полоса.Children.Add(Вкладка("Кредиты", "ОтчётКредиты", "ВсеОтчёты", null));

        var рамкаПолосы = new Border
        {
            MinHeight = 42,
            Padding = new Thickness(16, 0, 16, 0),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = полоса
        };
        DockPanel.SetDock(рамкаПолосы, Dock.Top);
        рамкаПолосы.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ФонГруппы"));
        рамкаПолосы.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("Черта"));
        отчёты.Children.Add(рамкаПолосы);

        var шапка = new ШапкаОтчёта();
        шапка.Bind(DataContextProperty, new Binding("Отчёт"));
        var рамкаШапки = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Child = шапка };
        DockPanel.SetDock(рамкаШапки, Dock.Top);
        рамкаШапки.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("Черта"));
        рамкаШапки.Bind(IsVisibleProperty, new Binding("ЕстьШапкаОтчёта"));
        отчёты.Children.Add(рамкаШапки);

        var листы = new Panel();
        листы.Children.Add(Ящик("ОтчётКудаДелось", new РазделОтчёта(), "Отчёт"));
        листы.Children.Add(Ящик("ОтчётВещи", new РазделВещей(), "Вещи"));
        листы.Children.Add(Ящик("ОтчётПрогноз", new РазделПрогноза(), "Прогноз"));
        листы.Children.Add(Ящик("ОтчётОстатки", new РазделОстатков(), "Остатки"));
        листы.Children.Add(Ящик("ОтчётИнфляция", new РазделИнфляции(), "Инфляция"));
        листы.Children.Add(Ящик("ОтчётПрочность", new РазделПрочности(), "Прочность"));
        листы.Children.Add(Ящик("ОтчётРитм", new РазделРитма(), "Ритм"));
        листы.Children.Add(Ящик("ОтчётДвижение", new РазделДвиженияСчетов(), "ДвижениеСчетов"));
        листы.Children.Add(Ящик("ОтчётКредиты", new РазделКредитов(), "Кредиты"));
        отчёты.Children.Add(листы);

        разделы.Children.Add(отчёты);

        var отмена = new ПлашкаОтмены { VerticalAlignment = VerticalAlignment.Bottom };
        отмена.Bind(IsVisibleProperty, new Binding("ЕстьОтмена"));
        разделы.Children.Add(отмена);

        правая.Children.Add(разделы);
        сетка.Children.Add(правая);

        Content = сетка;

        NameScope.SetNameScope(this, имена);
        имена.Complete();
    }

    /// <summary>
    /// The выбор argument names the model flag that toggles the выбран class, and the styles above
    /// turn that class into accent colours. A null видимость leaves the button always visible;
    /// otherwise visibility follows a flag such as ЕстьСчета.
    /// </summary>
    private static Button КнопкаРельсы(string выбор, string? видимость, EventHandler<RoutedEventArgs> нажатие, string подсказка, ViewModels.Значок что)
    {
        var кнопка = new Button();
        кнопка.Classes.Add("рельса");
        кнопка.BindClass("выбран", new Binding(выбор), null);
        if (видимость is not null)
            кнопка.Bind(IsVisibleProperty, new Binding(видимость));
        кнопка.Click += нажатие;
        ToolTip.SetTip(кнопка, подсказка);
        кнопка.Content = new Значок { Что = что };
        return кнопка;
    }

    private static MenuItem Пункт(string заголовок, EventHandler<RoutedEventArgs> нажатие)
    {
        var пункт = new MenuItem { Header = заголовок };
        пункт.Click += нажатие;
        return пункт;
    }

    /// <summary>
    /// The wrapper carries the visibility binding, while the section's DataContext is narrowed to
    /// the model property named by данные. For example, Ящик("ЭтоГараж", …, "Гараж") shows the
    /// garage view when ЭтоГараж is true and hands it the model's Гараж.
    /// </summary>
    private static Panel Ящик(string видимость, Control раздел, string данные)
    {
        var ящик = new Panel();
        ящик.Bind(IsVisibleProperty, new Binding(видимость));
        раздел.Bind(DataContextProperty, new Binding(данные));
        ящик.Children.Add(раздел);
        return ящик;
    }

    /// <summary>
    /// The shared GroupName makes the tabs mutually exclusive. The TwoWay binding writes a click
    /// back to a flag such as ОтчётРитм, which the matching sheet in листы uses for its own
    /// visibility. A null коротко skips the short name, and a null видимость keeps the tab always
    /// shown.
    /// </summary>
    private static RadioButton Вкладка(string текст, string отмечена, string? видимость, string? коротко)
    {
        var вкладка = new RadioButton { GroupName = "ОтчётыПробы", Content = текст };
        вкладка.Classes.Add("вкладка");
        if (коротко is not null)
            ПолосаВкладок.SetКороткоеИмя(вкладка, коротко);
        вкладка.Bind(ToggleButton.IsCheckedProperty, new Binding(отмечена) { Mode = BindingMode.TwoWay });
        if (видимость is not null)
            вкладка.Bind(IsVisibleProperty, new Binding(видимость));
        return вкладка;
    }
}
