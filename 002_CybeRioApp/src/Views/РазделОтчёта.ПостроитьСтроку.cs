/*
 * Builds, in code, the visual for one report row: a name cell with an expand button and two text
 * runs, six number cells and a jump arrow, laid out in an eight-column grid inside a Border. Every
 * part binds to the row's data context, and the menu item, the expander, the arrow and the Border
 * also bind Tag to that context as a whole. The registry can be opened three ways (context menu,
 * arrow click and double tap), each wired to its own handler, while the expander's click goes to
 * Переключить. Three column widths are read from the enclosing ListBox's data context so that rows
 * share them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделОтчёта : UserControl
{
    // строка одного отдела/категории: заголовок слева, помесячные ячейки справа.
    private Control ПостроитьСтроку()
    {
        // An empty Binding has no path, so Tag holds the row's data item itself; the expander, the
        // arrow and the Border get their Tag the same way.
        var показатьВРеестре = new MenuItem
        {
            Header = "Показать записи в реестре",
            [!TagProperty] = new Binding(),
            // значок записей — как у строки «В реестре» в карточке категории, без
            // которого почти одинаковые меню двух мест (карточка и отчёт) не отличить
            Icon = new Значок
            {
                Размер = 14,
                Что = Значки.Рельса.Операции,
                [!Значок.КистьProperty] = new DynamicResourceExtension("Текст"),
            },
        };
        // The context-menu way into the registry; the arrow and the double tap use their own
        // handlers, ВРеестрСтрелкой and ВРеестр.
        показатьВРеестре.Click += ВРеестрИзМеню;

        // ветвь — «зайти глубже»: даёт и раскрыть строку, и провалиться в
        // подмножество по её строкам. Строка-лист стрелку не показывает.
        var раскрывалка = new Button
        {
            Classes = { "раскрывалка" },
            [!IsVisibleProperty] = new Binding("діти"),
            [!TagProperty] = new Binding(),
            Content = new Значок
            {
                Размер = 11,
                [!Значок.КистьProperty] = new DynamicResourceExtension("ТекстТусклый"),
                [!Значок.ЧтоProperty] = new Binding("Свёрнута")
                {
                    Converter = Уголок.Значок,
                },
            },
        };
        // The button's glyph is picked from Свёрнута by the Уголок.Значок converter, so the icon
        // follows the collapsed state without the row being rebuilt.
        раскрывалка.Click += Переключить;

        // Goes in the last, 28-pixel column (index 7).
        var стрелка = new КнопкаПерехода
        {
            [Grid.ColumnProperty] = 7,
            [!TagProperty] = new Binding(),
            // подсказка на сам элемент стрелки, как у строки в карточке категории —
            // у всей строки уже есть своя (тоже про реестр), и у двух построек по
            // соседству пояснения не должны быть одинаковыми
            [!ToolTip.TipProperty] = new Binding("ПодсказкаРеестр"),
        };
        стрелка.Click += ВРеестрСтрелкой;

        // Eight columns in all: index 0 stretches for the name, indexes 1 to 3 are fixed at 118
        // pixels, 4 to 6 are added below with shared widths, and 7 holds the arrow; the
        // Grid.Column values of the children follow this order.
        var сетка = new Grid
        {
            VerticalAlignment = VerticalAlignment.Center,
            ColumnDefinitions =
            {
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(118, GridUnitType.Pixel),
                new ColumnDefinition(118, GridUnitType.Pixel),
                new ColumnDefinition(118, GridUnitType.Pixel),
            },
        };
        // These three widths are bound, not fixed; since every row built here reads the same
        // properties of the same ListBox's data context, a change there moves the column in all
        // rows together.
        сетка.ColumnDefinitions.Add(КолонкаОтчёта("КолонкиЯчеек"));
        сетка.ColumnDefinitions.Add(КолонкаОтчёта("КолонкаБонусов"));
        сетка.ColumnDefinitions.Add(КолонкаОтчёта("КолонкаПлана"));
        сетка.ColumnDefinitions.Add(new ColumnDefinition(28, GridUnitType.Pixel));

        // The 22-pixel sub-column keeps its width even when the expander is hidden, so leaf and
        // branch names start at the same x within the margin set by РасходныйОтступ.
        сетка.Children.Add(new Grid
        {
            [Grid.ColumnProperty] = 0,
            ColumnDefinitions =
            {
                new ColumnDefinition(22, GridUnitType.Pixel),
                new ColumnDefinition(1, GridUnitType.Star),
            },
            VerticalAlignment = VerticalAlignment.Center,
            [!MarginProperty] = new Binding("РасходныйОтступ"),
            Children =
            {
                new Panel
                {
                    [Grid.ColumnProperty] = 0,
                    Width = 22,
                    Children = { раскрывалка },
                },
                new TextBlock
                {
                    [Grid.ColumnProperty] = 1,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Margin = new Thickness(0, 0, 8, 0),
                    Inlines =
                    {
                        new Run
                        {
                            // Имя and Фазы are two runs of one TextBlock separated by three
                            // spaces, so CharacterEllipsis trims them as a single line when column
                            // 0 is narrow.
                            [!Run.TextProperty] = new Binding("Имя"),
                        },
                        new Run { Text = "   " },
                        new Run
                        {
                            [!Run.TextProperty] = new Binding("Фазы"),
                            FontSize = 10.5,
                            [!TextElement.ForegroundProperty] = new DynamicResourceExtension("ТекстТусклый"),
                        },
                    },
                },
            },
        });
        сетка.Children.Add(new TextBlock
        {
            [Grid.ColumnProperty] = 1,
            [!TextBlock.TextProperty] = new Binding("ЕстьГости"),
            Classes = { "число", "сумма" },
        });
        сетка.Children.Add(new TextBlock
        {
            [Grid.ColumnProperty] = 2,
            [!TextBlock.TextProperty] = new Binding("ДоляГостей"),
            Classes = { "число", "сумма", "тускло" },
        });
        var доход = new TextBlock
        {
            [Grid.ColumnProperty] = 3,
            [!TextBlock.TextProperty] = new Binding("Доход"),
            Classes = { "число", "сумма" },
        };
        // Each class is toggled by its own bound value, so ВМинусе and ЭтоДоход can style the
        // income cell independently of each other.
        доход.BindClass("минус", new Binding("ВМинусе"), null);
        доход.BindClass("приход", new Binding("ЭтоДоход"), null);
        сетка.Children.Add(доход);
        сетка.Children.Add(new TextBlock
        {
            [Grid.ColumnProperty] = 4,
            [!TextBlock.TextProperty] = new Binding("РасходСемейный"),
            Classes = { "число", "тускло" },
        });
        сетка.Children.Add(new TextBlock
        {
            [Grid.ColumnProperty] = 5,
            [!TextBlock.TextProperty] = new Binding("РасходПоездка"),
            Classes = { "число", "сумма", "тускло" },
            [ToolTip.TipProperty] = "Оплачено бонусами, баллами, сертификатом",
        });
        // плановый расход из ⚙ Бюджет: план и «из плана»; красным — перерасход
        // за период. Колонка без шапки, как оценка: план до и после фактов.
        var план = new TextBlock
        {
            [Grid.ColumnProperty] = 6,
            [!TextBlock.TextProperty] = new Binding("ПланРасход"),
            Classes = { "число", "сумма", "тускло" },
        };
        // Reuses the минус class of the Доход cell, so overspending against the plan is styled the
        // same way as a negative income.
        план.BindClass("минус", new Binding("Перерасход"), null);
        план[ToolTip.TipProperty] = "План из бюджета; красным — потрачено больше плана";
        сетка.Children.Add(план);
        сетка.Children.Add(стрелка);

        var строка = new Border
        {
            Classes = { "строкаСтатьи", "строкаОтчёта" },
            [!TagProperty] = new Binding(),
            [ToolTip.TipProperty] = "Двойной щелчок или стрелка справа — показать эти записи в реестре",
            ContextFlyout = new MenuFlyout
            {
                Items = { показатьВРеестре },
            },
            Child = сетка,
        };
        // Follows the same діти value that makes the expander visible, so branch styling and the
        // expander always appear together.
        строка.BindClass("ветвь", new Binding("діти"), null);
        // The Border's tooltip names this double tap and the arrow as the ways into the registry.
        строка.DoubleTapped += ВРеестр;
        return строка;

        ColumnDefinition КолонкаОтчёта(string свойство)
        {
            var колонка = new ColumnDefinition();
            // A ColumnDefinition is not a visual, so сетка is passed as the anchor. The
            // FindAncestor search starts from the grid, finds the ListBox holding the row and
            // reads a path such as DataContext.КолонкаПлана.
            колонка.Bind(ColumnDefinition.WidthProperty, new Binding("DataContext." + свойство)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ListBox),
                },
            }, сетка);
            return колонка;
        }
    }
}
