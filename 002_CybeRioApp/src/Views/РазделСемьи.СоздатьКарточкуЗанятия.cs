/*
 * Builds in code the card for one activity item in the family section. It is a bordered vertical
 * stack whose title, schedule, price, next day, debt, note, day strip and today-buttons each bind
 * by name to a property of the item's data context. The constructor first initializes the
 * generated component and then fits item templates and panels to the two named lists. Every menu
 * entry and today-button comes from one of two helpers. Each helper binds the control's Tag to
 * "Занятие" and attaches a click handler, so the clicked control carries its activity. Optional
 * parts and entries show or hide through boolean bindings such as "Закончилось", "Идёт" and
 * "МожноПерерыв".
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделСемьи : UserControl
{
    public РазделСемьи()
    {
        // This must run before the assignments below, because it is what fills the named fields
        // СписокКасс and СписокЛюдей.
        InitializeComponent();
        СписокКасс.ItemTemplate = ШаблонКассы();
        СписокКасс.ItemsPanel = ПанельКасс();
        // A new person card is built for each СтрокаЧеловека item. The item argument is discarded
        // and null! is passed to the builder instead. The cast gives FuncDataTemplate the Control
        // it expects.
        СписокЛюдей.ItemTemplate = new FuncDataTemplate<СтрокаЧеловека>((_, _) => (Control)ШаблоныРаздела.ПостроитьКарточкуЧеловека(null!));
        // A FuncTemplate is used so that each use creates its own panel, since a single panel
        // instance cannot belong to two parents.
        СписокЛюдей.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)ШаблоныРаздела.ПостроитьСписок(null!));
    }

    /// <summary>Карточка занятия: название с меню действий, расписание, цена и ближайший день,
    /// долг, заметка, полоска дней и кнопки на сегодня.</summary>
    private Control СоздатьКарточкуЗанятия()
    {
        var карточка = new Border();
        карточка.Classes.Add("занятие");
        // The "закончилось" class is present only while Закончилось evaluates to true, so styles
        // keyed on it apply only to finished activities.
        карточка.BindClass("закончилось", new Binding("Закончилось"), null);

        var стопка = new StackPanel { Spacing = 3 };
        карточка.Child = стопка;

        // Шапка: название и кнопка меню.
        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        // The two-column grid gives the title all remaining width, where it trims with an
        // ellipsis. The menu button sits at the right at its own size.
        стопка.Children.Add(шапка);

        var название = new TextBlock
        {
            FontSize = 13.5,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        шапка.Children.Add(название);

        var кнопкаМеню = new Button { Content = "⋯" };
        Grid.SetColumn(кнопкаМеню, 1);
        кнопкаМеню.Classes.Add("мелкая");
        // The activity object is bound into Tag here and on every menu item, so each click handler
        // gets it from the sender without walking the tree.
        кнопкаМеню.Bind(TagProperty, new Binding("Занятие"));
        ToolTip.SetTip(кнопкаМеню, "Отметить другой день, изменить, закончилось, удалить");
        шапка.Children.Add(кнопкаМеню);

        // Visibility rules for the entries below: "Оплата…" and "Снова ходим" appear only when
        // Закончилось is true, "Закончилось — не ходим" only when Идёт is true, and "Перерыв…"
        // only when МожноПерерыв is true. The remaining entries are always listed.
        var меню = new MenuFlyout();

        меню.Items.Add(ПунктМеню("Отметить другой день…", ОтметитьДень,
            new Значок { Что = Значки.КалендарьЗначки.Даты }));

        var оплата = ПунктМеню("Оплата…", Оплата, new Значок { Что = Значки.Капитал.Деньги });
        оплата.Bind(IsVisibleProperty, new Binding("Закончилось"));
        ToolTip.SetTip(оплата, "Закончилось, а долг остался — записать оплату");
        меню.Items.Add(оплата);

        var изЛенты = ПунктМеню("Уже в ленте — выбрать запись…", ИзЛенты,
            new Значок { Что = Значки.Рельса.Операции });
        ToolTip.SetTip(изЛенты, "Оплата уже в ленте — пришла выпиской банка или через бота: отнести эту запись к занятию, второй раз не вводить");
        меню.Items.Add(изЛенты);

        var перерыв = ПунктМеню("Перерыв…", Перерыв, new Значок { Что = Значки.КалендарьЗначки.Пауза });
        перерыв.Bind(IsVisibleProperty, new Binding("МожноПерерыв"));
        ToolTip.SetTip(перерыв, "Каникулы, болеет, уехали: дни по расписанию с … по … не считаются");
        меню.Items.Add(перерыв);

        меню.Items.Add(ПунктМеню("Изменить…", ИзменитьЗанятие,
            new Значок { Что = Значки.Действия.Правка }));

        var закрыть = ПунктМеню("Закончилось — не ходим", ЗакрытьЗанятие,
            new Значок { Что = Значки.КалендарьЗначки.Остановить });
        закрыть.Bind(IsVisibleProperty, new Binding("Идёт"));
        меню.Items.Add(закрыть);

        var открыть = ПунктМеню("Снова ходим", ОткрытьЗанятие,
            new Значок { Что = Значки.КалендарьЗначки.Возобновить });
        открыть.Bind(IsVisibleProperty, new Binding("Закончилось"));
        меню.Items.Add(открыть);

        // "Минус" replaces the default "Текст" resource key, so only the delete icon takes a
        // different brush.
        меню.Items.Add(ПунктМеню("Удалить…", УдалитьЗанятие,
            new Значок { Что = Значки.Действия.Удаление }, "Минус"));

        // Button.Flyout opens this menu when the button is clicked, so no separate click handler
        // is attached to кнопкаМеню.
        кнопкаМеню.Flyout = меню;

        // Расписание.
        var расписание = new TextBlock { FontSize = 11.5, TextWrapping = TextWrapping.Wrap };
        расписание.Bind(TextBlock.TextProperty, new Binding("Расписание"));
        расписание.Bind(IsVisibleProperty, new Binding("ЕстьРасписание"));
        расписание.Classes.Add("тускло");
        стопка.Children.Add(расписание);

        // Цена и ближайший день.
        var строкаЦены = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        стопка.Children.Add(строкаЦены);

        var цена = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
        цена.Classes.Add("сумма");
        цена.Classes.Add("тускло");
        цена.Bind(TextBlock.TextProperty, new Binding("Цена"));
        строкаЦены.Children.Add(цена);

        // The 8-pixel left margin keeps the next-day text apart from a price that wraps up to it.
        var когда = new TextBlock { Margin = new Thickness(8, 0, 0, 0) };
        Grid.SetColumn(когда, 1);
        когда.Bind(TextBlock.TextProperty, new Binding("Когда"));
        когда.Bind(IsVisibleProperty, new Binding("ЕстьКогда"));
        когда.Classes.Add("когда");
        когда.Classes.Add("сумма");
        // "скоро" and "пора" are toggled by two independent bindings, so both classes can be set
        // at once if both properties are true.
        когда.BindClass("скоро", new Binding("Скоро"), null);
        когда.BindClass("пора", new Binding("Пора"), null);
        строкаЦены.Children.Add(когда);

        // Долг.
        var долг = new TextBlock { FontSize = 11.5, TextWrapping = TextWrapping.Wrap };
        долг.Classes.Add("сумма");
        долг.Bind(TextBlock.TextProperty, new Binding("Долг"));
        долг.Bind(IsVisibleProperty, new Binding("ЕстьДолг"));
        стопка.Children.Add(долг);

        // Заметка.
        var заметка = new TextBlock { FontSize = 11.5, TextWrapping = TextWrapping.Wrap };
        заметка.Bind(TextBlock.TextProperty, new Binding("Заметка"));
        заметка.Bind(IsVisibleProperty, new Binding("ЕстьЗаметка"));
        заметка.Classes.Add("тускло");
        стопка.Children.Add(заметка);

        // Полоска дней.
        var полоска = new ItemsControl
        {
            Margin = new Thickness(0, 2, 0, 0),
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)ПостроитьПанельДней()),
            ItemTemplate = new FuncDataTemplate<ДеньНаПолоске>((_, _) => ПостроитьКнопкуДня())
        };
        // Each ДеньНаПолоске in Полоска gets its own button from ПостроитьКнопкуДня, laid out in a
        // panel from ПостроитьПанельДней. The whole strip hides when ЕстьПолоска is false.
        полоска.Bind(ItemsControl.ItemsSourceProperty, new Binding("Полоска"));
        полоска.Bind(IsVisibleProperty, new Binding("ЕстьПолоска"));
        стопка.Children.Add(полоска);

        // Кнопки на сегодня.
        var сегодня = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(0, 4, 0, 0)
        };
        // The today-row uses the same "Идёт" flag as the close entry in the menu, so it disappears
        // once an activity is finished.
        сегодня.Bind(IsVisibleProperty, new Binding("Идёт"));
        стопка.Children.Add(сегодня);

        var был = КнопкаСегодня(Был, "Сегодня — было");
        // The labels of the first two buttons come from bindings, so the view model can change
        // their text. The last two buttons get fixed text below.
        был.Bind(ContentControl.ContentProperty, new Binding("ПодписьБыл"));
        сегодня.Children.Add(был);

        var пропустил = КнопкаСегодня(Пропустил, "Сегодня — пропуск: у абонемента занятие сгорает");
        пропустил.Bind(ContentControl.ContentProperty, new Binding("ПодписьПропустил"));
        сегодня.Children.Add(пропустил);

        var кнопкаОплаты = КнопкаСегодня(Оплата, "Записать оплату с проектом занятия: свою — расходом, от ученика — доходом");
        кнопкаОплаты.Content = "Оплата…";
        сегодня.Children.Add(кнопкаОплаты);

        var кнопкаИзЛенты = КнопкаСегодня(ИзЛенты, "Оплата уже в ленте — пришла выпиской банка или через бота: выбрать запись и отнести к занятию");
        кнопкаИзЛенты.Content = "Из ленты…";
        сегодня.Children.Add(кнопкаИзЛенты);

        return карточка;
    }

    /// <summary>
    /// Icon size and brush are set here rather than by callers. The brush binds to a resource
    /// observable keyed by кисть, so it follows later changes to that resource, for example a theme
    /// switch.
    /// </summary>
    private MenuItem ПунктМеню(string заголовок, EventHandler<RoutedEventArgs> обработчик, Значок значок, string кисть = "Текст")
    {
        var пункт = new MenuItem { Header = заголовок, Icon = значок };
        пункт.Bind(TagProperty, new Binding("Занятие"));
        пункт.Click += обработчик;
        значок.Размер = 14;
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable(кисть));
        return пункт;
    }

    /// <summary>
    /// The button is returned without content, so each caller must either set Content or bind it.
    /// </summary>
    private Button КнопкаСегодня(EventHandler<RoutedEventArgs> обработчик, string подсказка)
    {
        var кнопка = new Button();
        кнопка.Classes.Add("мелкая");
        кнопка.Bind(TagProperty, new Binding("Занятие"));
        кнопка.Click += обработчик;
        ToolTip.SetTip(кнопка, подсказка);
        return кнопка;
    }
}
