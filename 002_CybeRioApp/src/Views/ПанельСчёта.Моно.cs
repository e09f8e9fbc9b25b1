/*
 * Builds the whole account panel in code rather than markup. It adds four local styles, then
 * assembles sections in a fixed order inside one vertical scroll: header, balance, reconciliation,
 * hint, quick actions, composition, revaluations, balance on a date, attachments and the monthly
 * chart. Nearly every value, visibility flag and style class comes from a binding by property-name
 * string, so all of it resolves against whatever DataContext the control carries. Two text blocks
 * are registered in a private NameScope that is attached to the control and completed once the
 * tree is built. Both copy buttons keep their source TextBlock in Tag and share one click handler.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class ПанельСчёта : UserControl
{
    /// <summary>
    /// The font family string lists comma-separated names. It is used both by the "число" style and
    /// directly by the large balance text, so both render in the same monospace face.
    /// </summary>
    private const string Моно = "Cascadia Mono, Consolas, monospace";

    /// <summary>
    /// Each call adds four more entries to Styles and replaces Content and the name scope. It is
    /// built to run once per control instance.
    /// </summary>
    private void ПостроитьРазметку()
    {
        // Only ТекстОстатка and ТекстНаДату are registered here. Registration must happen before
        // Complete at the end of the method.
        var имена = new NameScope();

        // These styles apply to descendants of this control that carry the matching class. "число"
        // is used only by the balance-on-date text; it right-aligns the text and sets it in the
        // monospace font at 12.5.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("число"))
        {
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBlock.FontFamilyProperty, new FontFamily(Моно)),
                new Setter(TextBlock.FontSizeProperty, 12.5),
            },
        });
        // MinHeight 0 lets these buttons shrink to their content with the 9×3 padding. "быстрая"
        // is used by every quick action and by the button that removes the reconciliation.
        Styles.Add(new Style(x => x.OfType<Button>().Class("быстрая"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(9, 3)),
                new Setter(Layoutable.MinHeightProperty, 0d),
                new Setter(TemplatedControl.FontSizeProperty, 12d),
            },
        });
        // A DynamicResourceExtension used as a setter value keeps following the resource, so the
        // colour changes with the theme. "тихая" is only ever toggled on by a binding and never
        // set statically.
        Styles.Add(new Style(x => x.OfType<Button>().Class("тихая"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("ТекстТусклый")),
            },
        });
        // Used through Заголовок. The 6-unit bottom margin separates a heading from its block; a
        // local Margin, as on заголовокНаДату, overrides it.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("заголовокБлока"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("ТекстСлабый")),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 6)),
            },
        });

        // Шапка: значок счёта (или цветная точка), название и подпись.
        var значокСчёта = new Значок { Размер = 19 };
        значокСчёта.Bind(Значок.КистьProperty, new Binding("КистьСчёта"));
        значокСчёта.Bind(Значок.ЧтоProperty, new Binding("ЗначокСчёта"));
        // The icon and the dot share one Panel and overlap. Which one shows depends entirely on
        // the ЕстьЗначок and НетЗначка flags.
        значокСчёта.Bind(IsVisibleProperty, new Binding("ЕстьЗначок"));
        var точка = new Ellipse { Width = 11, Height = 11 };
        точка.Bind(Shape.FillProperty, new Binding("КистьСчёта"));
        точка.Bind(IsVisibleProperty, new Binding("НетЗначка"));
        // The plate is a fixed 34×34 rounded square whose fill comes from ФонСчёта. The 19-unit
        // icon and the 11-unit dot sit inside it.
        var плашка = new Border
        {
            Width = 34,
            Height = 34,
            CornerRadius = new CornerRadius(9),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new Panel { Children = { значокСчёта, точка } },
        };
        плашка.Bind(Border.BackgroundProperty, new Binding("ФонСчёта"));
        var название = new TextBlock
        {
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        var подпись = new TextBlock { FontSize = 11.5, Classes = { "тускло" } };
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        var шапка = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Children =
            {
                плашка,
                new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { название, подпись } },
            },
        };

        // Остаток крупно, валюта и кнопка копирования.
        var текстОстатка = new TextBlock
        {
            Name = "ТекстОстатка",
            FontSize = 24,
            FontWeight = FontWeight.SemiBold,
            FontFamily = new FontFamily(Моно),
            Classes = { "сумма" },
        };
        // The name is registered in the local scope as well as set on Name. Without this, lookups
        // by name through this control's scope would not find the text.
        имена.Register("ТекстОстатка", текстОстатка);
        текстОстатка.Bind(TextBlock.TextProperty, new Binding("Остаток"));
        // BindClass adds the "минус" class while ОстатокМинус is true and removes it when false.
        // The third argument is null.
        текстОстатка.BindClass("минус", new Binding("ОстатокМинус"), null);
        var валюта = new TextBlock
        {
            FontSize = 15,
            Classes = { "тускло" },
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 3),
        };
        валюта.Bind(TextBlock.TextProperty, new Binding("Валюта"));
        var строкаОстатка = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Bottom,
            Children =
            {
                текстОстатка,
                валюта,
                КнопкаКопии(текстОстатка, 13, VerticalAlignment.Bottom, new Thickness(2, 0, 0, 3)),
            },
        };

        var доступно = new TextBlock { Classes = { "тускло", "сумма" }, FontSize = 13, Margin = new Thickness(0, 2, 0, 0) };
        доступно.Bind(TextBlock.TextProperty, new Binding("ДоступноТекст"));
        // ЕстьЛимит controls both this line and the limit bar in the composition block, so they
        // appear and disappear together.
        доступно.Bind(IsVisibleProperty, new Binding("ЕстьЛимит"));

        // Строка последней сверки.
        var сверкаТекст = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
            Classes = { "тускло" },
        };
        // Columns "*,Auto" give the text all the width the button doesn't take. The text wraps
        // while the button keeps its natural size.
        Grid.SetColumn(сверкаТекст, 0);
        сверкаТекст.Bind(TextBlock.TextProperty, new Binding("СверкаТекст"));
        сверкаТекст.BindClass("минус", new Binding("СверкаРасходится"), null);
        var убратьСверку = new Button
        {
            Classes = { "быстрая" },
            Content = "Убрать сверку",
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(убратьСверку, 1);
        // While СверкаСвежая is true, the button carries both "быстрая" and "тихая". It keeps the
        // compact sizing but loses its background and border and takes the ТекстТусклый colour.
        убратьСверку.BindClass("тихая", new Binding("СверкаСвежая"), null);
        убратьСверку.Click += УбратьСверку;
        // The button needs ЕстьСверка, and the whole row needs МожноСверять. Both must be true for
        // it to show.
        убратьСверку.Bind(IsVisibleProperty, new Binding("ЕстьСверка"));
        ToolTip.SetTip(убратьСверку, "Убрать отметку последней сверки: записи по счёту не меняются, счёт будет считаться по сверке до неё, если она была. Программа сперва спросит");
        var сверка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children = { сверкаТекст, убратьСверку },
        };
        // The row and the "Сверить с банком" quick action share the МожноСверять flag.
        сверка.Bind(IsVisibleProperty, new Binding("МожноСверять"));

        var подсказка = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12 };
        подсказка.Bind(TextBlock.TextProperty, new Binding("Подсказка"));
        подсказка.Bind(IsVisibleProperty, new Binding("ЕстьПодсказка"));
        // A dynamic resource is bound to the foreground so the hint follows the Акцент colour
        // across theme changes.
        подсказка.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Акцент"));

        // Быстрые действия.
        var далиВДолг = БыстраяКнопка(null, ДалиВДолг,
            "Перевод с денежного счёта на этот счёт долга — сумма долга вырастет", "ЭтоДолг");
        // The button is built with null content because its text comes from ДалиВДолгТекст. The
        // same pattern applies to the next two debt buttons, and all three are shown only while
        // ЭтоДолг is true.
        далиВДолг.Bind(ContentControl.ContentProperty, new Binding("ДалиВДолгТекст"));
        var вернулиДолг = БыстраяКнопка(null, ВернулиДолг,
            "Перевод с этого счёта долга на денежный — сумма долга уменьшится", "ЭтоДолг");
        вернулиДолг.Bind(ContentControl.ContentProperty, new Binding("ВернулиДолгТекст"));
        var проститьДолг = БыстраяКнопка(null, ПроститьДолг,
            "Долг гаснет без движения денег: расход с этого счёта, если должны вам, или доход на него, если должны вы", "ЭтоДолг");
        проститьДолг.Bind(ContentControl.ContentProperty, new Binding("ПроститьДолгТекст"));
        // WrapPanel flows the buttons onto new lines when the width runs out, with 6 units between
        // items and between lines. Buttons created without a flag name are always visible; the
        // rest appear only when their named flag is true.
        var действия = new WrapPanel
        {
            Orientation = Orientation.Horizontal,
            ItemSpacing = 6,
            LineSpacing = 6,
            Children =
            {
                БыстраяКнопка("− Расход", БыстрыйРасход, "Записать расход с этого счёта"),
                БыстраяКнопка("+ Доход", БыстрыйДоход, "Записать доход на этот счёт"),
                БыстраяКнопка("⇄ Перевод", БыстрыйПеревод, "Перевести с этого счёта на другой"),
                БыстраяКнопка("Начало…", НачальныйОстаток,
                    "Сколько было при начале учёта: заведёт или поправит запись «начальный остаток»"),
                БыстраяКнопка("Записи в реестре", ВРеестр, "Открыть ленту с отбором по этому счёту"),
                БыстраяКнопка(ЗначокСТекстом(Значки.Банк, "Сверить с банком…"), СверитьСБанком,
                    "Вписать остаток из банка: программа скажет, сошлось ли до копейки, и запомнит сверку", "МожноСверять"),
                БыстраяКнопка("Платёж по карте…", ПравилоПлатежа,
                    "Завести правило календаря: перевод на эту карту к сроку платежа. Сумму и счёт, откуда платите, впишете сами", "ЭтоКарта"),
                далиВДолг,
                вернулиДолг,
                проститьДолг,
                БыстраяКнопка("Досрочное погашение…", ДосрочноеПогашение,
                    "Внесли больше, чем по графику: дата и сумма, что уменьшить — платёж или срок; график впереди пересчитается", "ЭтоКредит"),
                БыстраяКнопка("Сменить ставку…", СменитьСтавку,
                    "Банк сменил ставку: новая ставка и с какой даты; плановые платежи после неё пересчитаются", "ЭтоКредит"),
                БыстраяКнопка("Пересчитать график…", ПересчитатьГрафик,
                    "График разошёлся с банком или «пробное» досрочное удалили: плановые платежи заново от долга на дату — без записей по карте", "ЭтоКредит"),
                БыстраяКнопка("График платежей", ГрафикПлатежей,
                    "Открыть «Отчёты» → «Кредиты» на этом счёте: что оплачено, что впереди, что просрочено, следующий платёж", "ЕстьГрафик"),
                БыстраяКнопка("Кредит в Excel…", КредитВExcel,
                    "Платежи по записям счёта: тело, проценты, остаток долга, проведено или в плане — и итоги", "ЕстьГрафик"),
                БыстраяКнопка(ЗначокСТекстом(Значки.Действия.Весы, "Сверить с брокером…"), СверитьСБрокером,
                    "Вписать стоимость портфеля из отчёта брокера: разница ляжет «изменением стоимости», мимо доходов и расходов", "ЭтоБрокер"),
                БыстраяКнопка(ЗначокСТекстом(Значки.Действия.Переоценка, "Переоценить…"), Переоценить,
                    "Вписать нынешнюю стоимость вещи: разница ляжет записью «изменение стоимости», мимо доходов и расходов", "ЭтоВещь"),
            },
        };

        // The negative top margin cancels part of the outer panel's 18-unit spacing. The caption
        // therefore sits 18 − 8 = 10 units below the actions, visually attaching it to them. It is
        // shown under the same ЕстьГрафик flag as the schedule buttons.
        var графикПодпись = new TextBlock
        {
            FontSize = 11.5,
            Classes = { "тускло" },
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, -8, 0, 0),
        };
        графикПодпись.Bind(TextBlock.TextProperty, new Binding("ГрафикПодпись"));
        графикПодпись.Bind(IsVisibleProperty, new Binding("ЕстьГрафик"));

        // Из чего сложился остаток.
        var состав = new ItemsControl { ItemTemplate = ШаблонСтрокиОтчёта };
        // Each row is rendered by ШаблонСтрокиОтчёта.
        состав.Bind(ItemsControl.ItemsSourceProperty, new Binding("СоставОстатка"));
        // The range is 0 to 1, so ДоляЛимита is a fraction of the limit. For example, 0.25 fills a
        // quarter of the bar.
        var доля = new ProgressBar
        {
            Minimum = 0,
            Maximum = 1,
            Height = 6,
            MinHeight = 6,
            CornerRadius = new CornerRadius(3),
        };
        доля.Bind(RangeBase.ValueProperty, new Binding("ДоляЛимита"));
        // The bar colour is a brush supplied by the bound КистьЛимита rather than a theme
        // resource.
        доля.Bind(TemplatedControl.ForegroundProperty, new Binding("КистьЛимита"));
        var доляПодпись = new TextBlock { FontSize = 10.5, Classes = { "тускло" } };
        доляПодпись.Bind(TextBlock.TextProperty, new Binding("ЛимитПодпись"));
        var лимит = new StackPanel { Margin = new Thickness(0, 6, 0, 0), Spacing = 3, Children = { доля, доляПодпись } };
        лимит.Bind(IsVisibleProperty, new Binding("ЕстьЛимит"));
        var составПодпись = new TextBlock
        {
            FontSize = 11,
            Classes = { "тускло" },
            Margin = new Thickness(0, 8, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        составПодпись.Bind(TextBlock.TextProperty, new Binding("СоставПодпись"));
        // The composition block is always visible. Only its limit part is hidden when there is no
        // limit.
        var блокСостава = new StackPanel
        {
            Children = { Заголовок("ИЗ ЧЕГО СЛОЖИЛСЯ ОСТАТОК"), состав, лимит, составПодпись },
        };

        // Переоценки.
        var переоценки = new ItemsControl { ItemTemplate = ШаблонСтрокиПереоценки };
        переоценки.Bind(ItemsControl.ItemsSourceProperty, new Binding("Переоценки"));
        var блокПереоценок = new StackPanel
        {
            Children =
            {
                Заголовок("ПЕРЕОЦЕНКИ"),
                переоценки,
                new TextBlock
                {
                    FontSize = 10.5,
                    Classes = { "тускло" },
                    Margin = new Thickness(0, 6, 0, 0),
                    TextWrapping = TextWrapping.Wrap,
                    Text = "Переоценка — это запись «изменение стоимости» в реестре. Её можно удалить и там.",
                },
            },
        };
        // The whole block, with its heading and explanatory note, is hidden unless ЕстьПереоценки
        // is true.
        блокПереоценок.Bind(IsVisibleProperty, new Binding("ЕстьПереоценки"));

        // Остаток на дату и пересчёт в другую валюту.
        var дата = new CalendarDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch, Height = 30 };
        Grid.SetColumn(дата, 0);
        // TwoWay writes the picked date back to ДатаОстатка. Conversion goes through Дата.Пикер in
        // both directions.
        дата.Bind(CalendarDatePicker.SelectedDateProperty,
            new Binding("ДатаОстатка") { Mode = BindingMode.TwoWay, Converter = Дата.Пикер });
        var текстНаДату = new TextBlock
        {
            Name = "ТекстНаДату",
            Classes = { "число", "сумма" },
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
        };
        // Registered for the same reason as ТекстОстатка.
        имена.Register("ТекстНаДату", текстНаДату);
        текстНаДату.Bind(TextBlock.TextProperty, new Binding("ОстатокНаДату"));
        var остатокНаДату = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(10, 0, 0, 0),
            Children =
            {
                текстНаДату,
                КнопкаКопии(текстНаДату, 12, VerticalAlignment.Center, new Thickness(4, 0, 0, 0)),
            },
        };
        // The date grid is "150,*". The picker takes a fixed 150 units, and the amount with its
        // copy button gets the rest, starting 10 units in.
        Grid.SetColumn(остатокНаДату, 1);

        // No explicit mode is set on the SelectedItem binding, so it uses that property's default
        // mode. The list comes from Валюты and items are drawn by ШаблонПунктаСправочника.
        var валютаПересчёта = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 30,
            ItemTemplate = ШаблонПунктаСправочника,
        };
        Grid.SetColumn(валютаПересчёта, 0);
        валютаПересчёта.Bind(ItemsControl.ItemsSourceProperty, new Binding("Валюты"));
        валютаПересчёта.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("ВалютаПересчёта"));
        ToolTip.SetTip(валютаПересчёта, "В какой валюте пересчитать остаток — справочно, счёт остаётся в своей единице. Выбор запоминается");
        var вДругойВалюте = new TextBlock
        {
            FontSize = 12,
            Classes = { "тускло", "сумма" },
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
        };
        // This grid also uses "150,*", so the currency box lines up under the date picker and the
        // converted amount lines up under the balance.
        Grid.SetColumn(вДругойВалюте, 1);
        вДругойВалюте.Bind(TextBlock.TextProperty, new Binding("ОстатокВДругойВалюте"));
        var другаяВалюта = new StackPanel
        {
            Spacing = 4,
            Children =
            {
                new TextBlock
                {
                    Text = "В другой валюте",
                    FontSize = 11.5,
                    Classes = { "тускло" },
                    Margin = new Thickness(0, 4, 0, 0),
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("150,*"),
                    Children = { валютаПересчёта, вДругойВалюте },
                },
            },
        };
        // The converted-balance part is hidden when ЕстьДругиеВалюты is false. The date row and
        // heading stay visible.
        другаяВалюта.Bind(IsVisibleProperty, new Binding("ЕстьДругиеВалюты"));

        var заголовокНаДату = Заголовок("ОСТАТОК НА ДАТУ");
        // The local zero margin replaces the style's bottom margin. The panel's Spacing of 8
        // separates the rows instead.
        заголовокНаДату.Margin = new Thickness(0);
        var блокНаДату = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                заголовокНаДату,
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("150,*"),
                    Children = { дата, остатокНаДату },
                },
                другаяВалюта,
            },
        };

        // Вложения.
        var вложения = new ItemsControl { ItemTemplate = ШаблонВложения };
        // The paths go one level deeper, into the object in the Вложения property. Visibility of
        // the whole block is still governed by ЕстьВложения on the outer context.
        вложения.Bind(ItemsControl.ItemsSourceProperty, new Binding("Вложения.Список"));
        var ошибкаВложений = new TextBlock { FontSize = 11 };
        ошибкаВложений.Bind(TextBlock.TextProperty, new Binding("Вложения.Ошибка"));
        // The error text takes its colour from the Минус resource. It shows only while
        // Вложения.ЕстьОшибка is true.
        ошибкаВложений.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Минус"));
        ошибкаВложений.Bind(IsVisibleProperty, new Binding("Вложения.ЕстьОшибка"));
        var блокВложений = new StackPanel { Children = { Заголовок("ВЛОЖЕНИЯ"), вложения, ошибкаВложений } };
        блокВложений.Bind(IsVisibleProperty, new Binding("ЕстьВложения"));

        // Остаток по месяцам за год.
        var линия = new Линия { Height = 110, Classes = { "сумма" } };
        // The chart reads its data from ОстаткиПоМесяцам and Знаков. Its three brushes are theme
        // resources, so they update with the theme.
        линия.Bind(Линия.ДанныеProperty, new Binding("ОстаткиПоМесяцам"));
        линия.Bind(Линия.ЗнаковProperty, new Binding("Знаков"));
        линия.Bind(Линия.КистьЛинииProperty, new DynamicResourceExtension("Акцент"));
        линия.Bind(Линия.КистьТекстаProperty, new DynamicResourceExtension("ТекстТусклый"));
        линия.Bind(Линия.КистьОсиProperty, new DynamicResourceExtension("Черта"));
        var блокИстории = new StackPanel { Children = { Заголовок("ОСТАТОК ПО МЕСЯЦАМ, ГОД"), линия } };
        блокИстории.Bind(IsVisibleProperty, new Binding("ЕстьИстория"));

        // Disabling horizontal scrolling constrains the content to the viewport width. That
        // constraint is what lets the wrapping text blocks and the WrapPanel of actions wrap
        // instead of growing sideways. The order of children below is the on-screen order.
        Content = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = new StackPanel
            {
                Margin = new Thickness(18, 16, 18, 20),
                Spacing = 18,
                Children =
                {
                    шапка,
                    строкаОстатка,
                    доступно,
                    сверка,
                    подсказка,
                    действия,
                    графикПодпись,
                    блокСостава,
                    блокПереоценок,
                    блокНаДату,
                    блокВложений,
                    блокИстории,
                },
            },
        };

        // Attaching the scope to this control makes the two registered names resolvable through
        // it.
        NameScope.SetNameScope(this, имена);
        // After Complete, the scope is marked finished, so any names must be registered before
        // this call.
        имена.Complete();
    }

    /// <summary>
    /// Builds the small section heading with the "заголовокБлока" style.
    /// </summary>
    private static TextBlock Заголовок(string текст) => new() { Text = текст, Classes = { "заголовокБлока" } };

    /// <summary>
    /// Makes one compact action button. The content may be text, a panel, or null when a binding
    /// fills it later. When a flag name is given, visibility follows that property; with null, the
    /// button is always visible. Every button gets the tooltip passed in.
    /// </summary>
    private static Button БыстраяКнопка(object? содержимое, EventHandler<RoutedEventArgs> нажатие, string подсказка,
        string? видимость = null)
    {
        var кнопка = new Button { Classes = { "быстрая" }, Content = содержимое };
        кнопка.Click += нажатие;
        if (видимость is not null)
            кнопка.Bind(IsVisibleProperty, new Binding(видимость));
        ToolTip.SetTip(кнопка, подсказка);
        return кнопка;
    }

    /// <summary>
    /// Returns a 13-unit icon coloured from the Текст resource, followed by the label, 6 units
    /// apart. Each call creates new elements, so the result can be used as button content only
    /// once.
    /// </summary>
    private static StackPanel ЗначокСТекстом(ViewModels.Значок что, string текст)
    {
        var значок = new Значок { Размер = 13, Что = что };
        значок.Bind(Значок.КистьProperty, new DynamicResourceExtension("Текст"));
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { значок, new TextBlock { Text = текст } },
        };
    }

    /// <summary>
    /// Creates a borderless, transparent copy button with a hand cursor. The size sets the icon: 13
    /// next to the large balance and 12 next to the balance on the date. The source TextBlock is
    /// stored in Tag, so the one shared handler can tell the two buttons apart.
    /// </summary>
    private Button КнопкаКопии(TextBlock источник, double размер, VerticalAlignment выравнивание, Thickness отступ)
    {
        var значок = new Значок { Размер = размер, Что = Значки.Действия.Копия };
        значок.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));
        var кнопка = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(3),
            CornerRadius = new CornerRadius(4),
            VerticalAlignment = выравнивание,
            Margin = отступ,
            Cursor = new Cursor(StandardCursorType.Hand),
            Tag = источник,
            Content = значок,
        };
        // Both copy buttons attach this same handler. What differs between them is only the
        // TextBlock held in Tag.
        кнопка.Click += СкопироватьОстаток;
        ToolTip.SetTip(кнопка, "Скопировать число в буфер обмена");
        return кнопка;
    }
}
