/*
 * Builds in code the visual template of one row in the accounts register, for an account or a
 * group. The root Border toggles style classes from boolean flags on the row's DataContext. Its
 * four-column grid holds the name block, the balance and the currency. Most bindings resolve
 * against the row's own item. Two bindings reach up the visual tree instead: selection comes from
 * the enclosing ListBoxItem, and the search text comes from the enclosing UserControl. Themed
 * brushes are attached through Ресурс, so they follow resource changes instead of being read once.
 */
namespace CybeRio.App.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

public partial class РазделСчетов : UserControl
{
    /// <summary>Строка реестра: счёт или группа с суммой и признаками.</summary>
    private Control СтрокаСчёта()
    {
        // Each BindClass adds or removes its style class as the bound boolean changes. The
        // register's styles can then restyle the row for the group and archived flags, the
        // Подкраска flag and the three БросокПеред/Внутрь/После flags without extra code here.
        var строка = new Border();
        строка.Classes.Add("строка");
        строка.BindClass("группа", new Binding("ЭтоГруппа"), null);
        строка.BindClass("архивная", new Binding("Архивная"), null);
        строка.BindClass("подкраска", new Binding("Подкраска"), null);
        строка.BindClass("бросокПеред", new Binding("БросокПеред"), null);
        строка.BindClass("бросокВнутрь", new Binding("БросокВнутрь"), null);
        строка.BindClass("бросокПосле", new Binding("БросокПосле"), null);
        // Selection is read from the ancestor ListBoxItem rather than the view model, so the
        // "выбрана" class tracks the list's own selection state.
        строка.BindClass("выбрана", new Binding("IsSelected")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBoxItem) }
        }, null);

        // Column 0 takes whatever width is left after the fixed 140-pixel balance column 2 and the
        // 50-pixel currency column 3.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,140,50"),
            VerticalAlignment = VerticalAlignment.Center
        };
        строка.Child = сетка;

        // ClipToBounds keeps a long name block from drawing into the balance column. Margin bound
        // to Отступ shifts the whole block per row.
        var имяСчёта = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
            ClipToBounds = true,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(имяСчёта, 0);
        имяСчёта.Bind(Layoutable.MarginProperty, new Binding("Отступ"));
        сетка.Children.Add(имяСчёта);

        // The fixed 22-pixel slot keeps its width even when the button inside is hidden on rows
        // without ЕстьДети, so icons and names stay aligned across rows.
        var местоРаскрывалки = new Panel { Width = 22 };
        Grid.SetColumn(местоРаскрывалки, 0);
        имяСчёта.Children.Add(местоРаскрывалки);

        var раскрывалка = new Button();
        раскрывалка.Classes.Add("раскрывалка");
        раскрывалка.Click += Переключить;
        раскрывалка.Bind(IsVisibleProperty, new Binding("ЕстьДети"));
        // An empty Binding path puts the row's data item itself into Tag, where the Click handler
        // can read it from the sender.
        раскрывалка.Bind(TagProperty, new Binding());
        var уголок = new Значок { Размер = 11 };
        Ресурс(уголок, Значок.КистьProperty, "ТекстТусклый");
        // The Уголок.Значок converter turns the Свернуто flag into the glyph shown on the toggle.
        уголок.Bind(Значок.ЧтоProperty, new Binding("Свернуто") { Converter = Уголок.Значок });
        раскрывалка.Content = уголок;
        местоРаскрывалки.Children.Add(раскрывалка);

        var значокСтроки = new Border { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(значокСтроки, 1);
        значокСтроки.Classes.Add("значокСтроки");
        значокСтроки.Bind(Border.BackgroundProperty, new Binding("ФонЗначка"));
        имяСчёта.Children.Add(значокСтроки);

        // The Panel stacks its three layers in the same spot. Each layer has its own visibility
        // flag, so the view model's flags decide which of them appear.
        var слои = new Panel();
        значокСтроки.Child = слои;

        var свой = new Значок { Размер = 17 };
        свой.Bind(Значок.КистьProperty, new Binding("Цвет"));
        свой.Bind(Значок.ЧтоProperty, new Binding("ЗначокСчёта"));
        свой.Bind(IsVisibleProperty, new Binding("ЕстьЗначок"));
        слои.Children.Add(свой);

        var точка = new Ellipse { Width = 10, Height = 10 };
        точка.Bind(Shape.FillProperty, new Binding("Цвет"));
        точка.Bind(IsVisibleProperty, new Binding("ПоказатьТочку"));
        слои.Children.Add(точка);

        var папка = new Значок { Размер = 17 };
        Ресурс(папка, Значок.КистьProperty, "ТекстТусклый");
        папка.Bind(Значок.ЧтоProperty, new Binding("ЗначокГруппы"));
        папка.Bind(IsVisibleProperty, new Binding("ЭтоГруппа"));
        слои.Children.Add(папка);

        var текст = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(текст, 2);
        имяСчёта.Children.Add(текст);

        var заголовок = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            ColumnSpacing = 6
        };
        текст.Children.Add(заголовок);

        var вАрхиве = new Значок
        {
            Размер = 12,
            Что = Значки.Действия.Архив,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(вАрхиве, 0);
        Ресурс(вАрхиве, Значок.КистьProperty, "ТекстТусклый");
        вАрхиве.Bind(IsVisibleProperty, new Binding("Архивная"));
        ToolTip.SetTip(вАрхиве, "Счёт в архиве");
        заголовок.Children.Add(вАрхиве);

        // The name is trimmed with an ellipsis, and its tooltip shows the full text. Искомое is
        // bound to DataContext.Поиск of the nearest UserControl ancestor, so every row highlights
        // against the one search string of the section.
        var имя = new ТекстСПоиском { TextTrimming = TextTrimming.CharacterEllipsis };
        Grid.SetColumn(имя, 1);
        имя.Bind(ТекстСПоиском.ЧтоProperty, new Binding("Имя"));
        имя.Bind(ToolTip.TipProperty, new Binding("Имя"));
        имя.Bind(ТекстСПоиском.ИскомоеProperty, new Binding("DataContext.Поиск")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        заголовок.Children.Add(имя);

        var скрепка = new Значок
        {
            Размер = 12,
            Что = Значки.Скрепка,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(скрепка, 2);
        Ресурс(скрепка, Значок.КистьProperty, "ТекстТусклый");
        скрепка.Bind(IsVisibleProperty, new Binding("ЕстьВложения"));
        ToolTip.SetTip(скрепка, "Есть вложения — они в панели справа");
        заголовок.Children.Add(скрепка);

        // Like the toggle, the star carries the row item in Tag for its Click handler. The "вкл"
        // class reflects Избранный.
        var звезда = new Button();
        Grid.SetColumn(звезда, 3);
        звезда.Classes.Add("звезда");
        звезда.BindClass("вкл", new Binding("Избранный"), null);
        звезда.Click += Звезда;
        звезда.Bind(TagProperty, new Binding());
        // The "!" prefix negates the bound value, so the star is hidden on group rows.
        звезда.Bind(IsVisibleProperty, new Binding("!ЭтоГруппа"));
        ToolTip.SetTip(звезда, "Избранное: полоса быстрых действий в реестре и верх списков выбора");
        var звёздочка = new Значок { Размер = 13, Что = Значки.Звезда };
        Ресурс(звёздочка, Значок.КистьProperty, "Акцент");
        звезда.Content = звёздочка;
        заголовок.Children.Add(звезда);

        // Clipping keeps the type and reconciliation captions from overflowing the name column
        // when the row is narrow.
        var втораяСтрока = new StackPanel { Orientation = Orientation.Horizontal, ClipToBounds = true };
        втораяСтрока.Classes.Add("втораяСтрока");
        текст.Children.Add(втораяСтрока);

        var тип = new TextBlock { FontSize = 10.5 };
        тип.Bind(TextBlock.TextProperty, new Binding("ТипТекст"));
        тип.Classes.Add("сумма");
        Ресурс(тип, TextBlock.ForegroundProperty, "ТекстСлабый");
        втораяСтрока.Children.Add(тип);

        // A single caption carries three state classes (сверено, ждёт, нарушена), each bound to
        // its own flag. Its colour is left to the styles.
        var сверка = new TextBlock { FontSize = 10.5 };
        сверка.Bind(TextBlock.TextProperty, new Binding("СверкаТекст"));
        сверка.Bind(IsVisibleProperty, new Binding("ЕстьСверка"));
        сверка.Classes.Add("подписьСверки");
        сверка.BindClass("сверено", new Binding("Сверено"), null);
        сверка.BindClass("ждёт", new Binding("ЖдётСверки"), null);
        сверка.BindClass("нарушена", new Binding("СверкаНарушена"), null);
        втораяСтрока.Children.Add(сверка);

        // A Transparent background, unlike a null one, makes the whole panel hit-testable, so the
        // balance tooltip shows over gaps as well as over the digits.
        var остаток = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent
        };
        Grid.SetColumn(остаток, 2);
        остаток.Classes.Add("сумма");
        остаток.Bind(ToolTip.TipProperty, new Binding("ПодсказкаОстатка"));
        сетка.Children.Add(остаток);

        var перваяСтрока = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        остаток.Children.Add(перваяСтрока);

        // The calendar marker also gets a Transparent background so its tooltip responds across
        // the whole border area. It appears only when ЕстьПлановые is true.
        var календарь = new Border
        {
            Background = Brushes.Transparent,
            Margin = new Thickness(0, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        календарь.Bind(IsVisibleProperty, new Binding("ЕстьПлановые"));
        календарь.Bind(ToolTip.TipProperty, new Binding("ПодсказкаПлановых"));
        var значокКалендаря = new Значок { Размер = 13, Что = Значки.Рельса.Календарь };
        Ресурс(значокКалендаря, Значок.КистьProperty, "ТекстТусклый");
        календарь.Child = значокКалендаря;
        перваяСтрока.Children.Add(календарь);

        // The amount is made of two Runs, one for the integer part and one for the fraction, so
        // the "копейки" class can style the fraction on its own. OneWay is set explicitly, so text
        // only flows from the view model.
        var сумма = new TextBlock { FontWeight = FontWeight.SemiBold };
        сумма.BindClass("минус", new Binding("Отрицательный"), null);
        var целые = new Run();
        целые.Bind(Run.TextProperty, new Binding("ОстатокЦелые") { Mode = BindingMode.OneWay });
        сумма.Inlines!.Add(целые);
        var копейки = new Run();
        копейки.Bind(Run.TextProperty, new Binding("ОстатокКопейки") { Mode = BindingMode.OneWay });
        копейки.Classes.Add("копейки");
        сумма.Inlines.Add(копейки);
        перваяСтрока.Children.Add(сумма);

        // This Panel under the sum shares the "втораяСтрока" class with the caption line in the
        // name column, so both second lines can be styled alike.
        var подСуммой = new Panel();
        подСуммой.Classes.Add("втораяСтрока");
        остаток.Children.Add(подСуммой);

        // The converted balance is right-aligned to sit under the main amount and is trimmed if it
        // outgrows the 140-pixel column.
        var вВалюте = new TextBlock
        {
            FontSize = 10.5,
            HorizontalAlignment = HorizontalAlignment.Right,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        вВалюте.Bind(TextBlock.TextProperty, new Binding("ОстатокВВалюте"));
        вВалюте.Bind(IsVisibleProperty, new Binding("ЕстьОстатокВВалюте"));
        Ресурс(вВалюте, TextBlock.ForegroundProperty, "ТекстТусклый");
        подСуммой.Children.Add(вВалюте);

        var валюта = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The currency sits in the fixed 50-pixel column with a left margin of 10. Its text is
        // trimmed, and the tooltip repeats the full value.
        Grid.SetColumn(валюта, 3);
        валюта.Bind(TextBlock.TextProperty, new Binding("Валюта"));
        валюта.Bind(ToolTip.TipProperty, new Binding("Валюта"));
        валюта.Classes.Add("тускло");
        сетка.Children.Add(валюта);

        return строка;
    }

    /// <summary>
    /// Binds the property to the resource observable for the key, looked up from the target
    /// control's resource scope. The value updates whenever that resource changes, for example on a
    /// theme switch.
    /// </summary>
    private static void Ресурс(Control цель, AvaloniaProperty свойство, string ключ)
        => цель.Bind(свойство, цель.GetResourceObservable(ключ));
}
