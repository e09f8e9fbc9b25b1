/*
 * Builds in code the visual row shown for each article item in a tree list: a bordered two-column
 * grid with a fold button, an icon badge, title texts and a star on the left, and a total on the
 * right. Almost every part is bound by property name to the row's data context, so the row's look
 * follows the item's state. The fold and star buttons carry that item in Tag for their Click
 * handlers, Переключить and Звезда.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделСтатей : UserControl
{
    // Строка статьи в дереве: раскрывалка, значок или цветная точка, название с подсветкой поиска, звезда, пояснение и итог.
    internal Control ПостроитьСтроку()
    {
        var строка = new Border();
        строка.Classes.Add("строка");
        // Each BindClass adds or removes a style class on the border as the named boolean on the
        // item changes, so styles keyed on these classes apply row by row.
        строка.BindClass("ветвь", new Binding("ЕстьДети"), null);
        строка.BindClass("подкраска", new Binding("ЕстьПодкраска"), null);
        строка.BindClass("архивная", new Binding("Архивная"), null);
        строка.BindClass("бросокПеред", new Binding("БросокПеред"), null);
        строка.BindClass("бросокВнутрь", new Binding("БросокВнутрь"), null);
        строка.BindClass("бросокПосле", new Binding("БросокПосле"), null);
        // Selection is taken from the ancestor ListBoxItem's IsSelected rather than from the item,
        // so this class follows the list's own selection.
        строка.BindClass("выбрана", new Binding("IsSelected")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBoxItem) }
        }, null);

        // The star column takes all remaining width while the fixed 240-pixel column holds the
        // total, so totals line up across rows however long the title is.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(240, GridUnitType.Pixel)
            },
            VerticalAlignment = VerticalAlignment.Center
        };
        строка.Child = сетка;

        var слева = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        сетка.Children.Add(слева);
        Grid.SetColumn(слева, 0);
        // The left panel's margin comes from the item's Отступ, so each row can be shifted on its
        // own without changing the grid.
        слева.Bind(Layoutable.MarginProperty, new Binding("Отступ"));

        // The fixed 22-pixel holder keeps its width when the button inside is hidden for items
        // without children, so badges of leaf and branch rows stay aligned.
        var местоРаскрывалки = new Panel { Width = 22 };
        слева.Children.Add(местоРаскрывалки);

        var раскрывалка = new Button();
        местоРаскрывалки.Children.Add(раскрывалка);
        раскрывалка.Classes.Add("раскрывалка");
        раскрывалка.Click += Переключить;
        раскрывалка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьДети"));
        // Tag holds the whole data context, so the Click handler can tell which item was clicked
        // from the button alone.
        раскрывалка.Bind(Control.TagProperty, new Binding());

        var уголок = new Значок { Размер = 11 };
        раскрывалка.Content = уголок;
        уголок.Bind(Значок.КистьProperty, уголок.GetResourceObservable("ТекстТусклый"));
        // The converter turns the Развёрнут value into the glyph the corner icon shows.
        уголок.Bind(Значок.ЧтоProperty, new Binding("Развёрнут") { Converter = ViewModels.Уголок.Значок });

        var плашка = new Border
        {
            Width = 24,
            Height = 24,
            CornerRadius = new CornerRadius(7),
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        слева.Children.Add(плашка);
        плашка.Bind(Border.BackgroundProperty, new Binding("ФонЗначка"));

        var внутриПлашки = new Panel();
        плашка.Child = внутриПлашки;

        var значок = new Значок { Размер = 14 };
        внутриПлашки.Children.Add(значок);
        значок.Bind(Значок.КистьProperty, new Binding("Кисть"));
        значок.Bind(Значок.ЧтоProperty, new Binding("Метка"));
        // Icon and dot share one panel and both use Кисть; ЕстьЗначок and БезЗначка decide which
        // one is visible.
        значок.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЗначок"));

        var точка = new Ellipse { Width = 9, Height = 9 };
        внутриПлашки.Children.Add(точка);
        точка.Bind(Shape.FillProperty, new Binding("Кисть"));
        точка.Bind(Visual.IsVisibleProperty, new Binding("БезЗначка"));

        var тексты = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        слева.Children.Add(тексты);

        var заголовок = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        тексты.Children.Add(заголовок);

        var архив = new Значок
        {
            Размер = 12,
            Что = ViewModels.Значки.Действия.Архив,
            VerticalAlignment = VerticalAlignment.Center
        };
        заголовок.Children.Add(архив);
        архив.Bind(Значок.КистьProperty, архив.GetResourceObservable("ТекстТусклый"));
        архив.Bind(Visual.IsVisibleProperty, new Binding("Архивная"));
        ToolTip.SetTip(архив, "Статья в архиве");

        var название = new ТекстСПоиском { TextTrimming = TextTrimming.CharacterEllipsis };
        заголовок.Children.Add(название);
        название.Bind(ТекстСПоиском.ЧтоProperty, new Binding("Название"));
        // The search text is read from DataContext.Поиск of the nearest UserControl ancestor, not
        // from the item, so every row highlights the same query.
        название.Bind(ТекстСПоиском.ИскомоеProperty, new Binding("DataContext.Поиск")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });

        var звезда = new Button();
        заголовок.Children.Add(звезда);
        звезда.Classes.Add("звезда");
        звезда.BindClass("вкл", new Binding("Избранное"), null);
        звезда.Click += Звезда;
        // As with the fold button, Tag gives the Звезда handler the item whose favourite flag it
        // should change.
        звезда.Bind(Control.TagProperty, new Binding());
        ToolTip.SetTip(звезда, "Избранное: полоса быстрых действий в реестре и верх списков выбора");

        var значокЗвезды = new Значок
        {
            Размер = 13,
            Что = ViewModels.Значки.Звезда
        };
        звезда.Content = значокЗвезды;
        значокЗвезды.Bind(Значок.КистьProperty, значокЗвезды.GetResourceObservable("Акцент"));

        var пояснение = new TextBlock { FontSize = 10.5 };
        тексты.Children.Add(пояснение);
        пояснение.Classes.Add("пояснение");
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        // Taking the colour from a resource observable rather than a fixed value lets it follow
        // changes to the ТекстСлабый resource.
        пояснение.Bind(TextBlock.ForegroundProperty, пояснение.GetResourceObservable("ТекстСлабый"));

        var итог = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };
        сетка.Children.Add(итог);
        Grid.SetColumn(итог, 1);
        итог.Bind(TextBlock.TextProperty, new Binding("Итог"));
        итог.Classes.Add("тускло");
        // Hiding the total when ЕстьИтог is false leaves the 240-pixel column in place, so the
        // title column does not widen.
        итог.Bind(Visual.IsVisibleProperty, new Binding("ЕстьИтог"));

        return строка;
    }
}
