/*
 * Builds, in code, a single row of the accounts registry: a four-column grid whose parts all take
 * their values from bindings to the row's data context. The columns are, in order, the branch
 * toggle, the account mark, the name and the favourite marker with the balance. Clicking the
 * toggle runs ПереключитьВетвьСчёта. The toggle's Tag holds the row's own data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделРеестра : UserControl
{
    // Строка реестра: уголок ветви, отметка счёта, название (с пометкой архива) и остаток.
    private Control ПостроитьСтрокуСчёта()
    {
        // "Auto,Auto,*,Auto" gives all spare width to the name column, so only the name is
        // squeezed and trimmed while the other three columns keep their content size.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
        };
        строка.Classes.Add("строкаПанели");
        // Indent and background come from the bound item's Отступ and Фон, so the row itself holds
        // no layout logic for nesting or highlighting.
        строка.Bind(Layoutable.MarginProperty, new Binding("Отступ"));
        строка.Bind(Panel.BackgroundProperty, new Binding("Фон"));

        // Уголок: раскрывает и сворачивает ветвь счетов.
        var колонкаВетви = new Panel { Width = 18 };
        Grid.SetColumn(колонкаВетви, 0);
        строка.Children.Add(колонкаВетви);

        var раскрывалка = new Button();
        колонкаВетви.Children.Add(раскрывалка);
        раскрывалка.Classes.Add("раскрывалка");
        раскрывалка.Click += ПереключитьВетвьСчёта;
        раскрывалка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьВетви"));
        // A binding with no path puts the whole data context into Tag, which tells the shared
        // Click handler which item the pressed button belongs to.
        раскрывалка.Bind(Control.TagProperty, new Binding());

        var уголок = new Значок { Размер = 10 };
        раскрывалка.Content = уголок;
        уголок.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));
        // The converter turns the Раскрыта value into the corner icon, so the icon follows the
        // expanded state without any code in the handler.
        уголок.Bind(Значок.ЧтоProperty, new Binding("Раскрыта") { Converter = Уголок.Значок });

        // Отметка счёта: цветной кружок и значок.
        var колонкаОтметки = new Panel { Width = 22 };
        Grid.SetColumn(колонкаОтметки, 1);
        строка.Children.Add(колонкаОтметки);

        // A corner radius of 5 on a 9×9 box exceeds half the side, so the border renders as a
        // circle.
        var кружок = new Border
        {
            Width = 9,
            Height = 9,
            CornerRadius = new CornerRadius(5),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        колонкаОтметки.Children.Add(кружок);
        кружок.Bind(Border.BackgroundProperty, new Binding("Кисть"));
        кружок.Bind(Visual.IsVisibleProperty, new Binding("Совпала"));

        var значокСчёта = new Значок
        {
            Размер = 14,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        колонкаОтметки.Children.Add(значокСчёта);
        значокСчёта.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        значокСчёта.Bind(Значок.КистьProperty, new Binding("Кисть"));
        значокСчёта.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЗначок"));

        // Название счёта; архивный помечается значком и тускнеет.
        var колонкаНазвания = new DockPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(колонкаНазвания, 2);
        строка.Children.Add(колонкаНазвания);

        var значокАрхивности = new Значок
        {
            Размер = 12,
            Margin = new Thickness(0, 0, 5, 0),
            Что = Значки.Действия.Архив,
            VerticalAlignment = VerticalAlignment.Center,
        };
        колонкаНазвания.Children.Add(значокАрхивности);
        DockPanel.SetDock(значокАрхивности, Dock.Left);
        значокАрхивности.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));
        значокАрхивности.Bind(Visual.IsVisibleProperty, new Binding("IsArchived"));
        ToolTip.SetTip(значокАрхивности, "Счёт в архиве. Пока на нём остаток, он виден и без галки «архивные» — сумма группы складывает и его.");

        var наАрхив = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        колонкаНазвания.Children.Add(наАрхив);
        наАрхив.Bind(TextBlock.TextProperty, new Binding("Название"));
        // The "тускло" class is added while IsArchived is true and removed when it is false, which
        // dims archived names through styles.
        наАрхив.BindClass("тускло", new Binding("IsArchived"), null);

        // Избранное и остаток.
        var колонкаРеестра = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 12, 0),
        };
        Grid.SetColumn(колонкаРеестра, 3);
        строка.Children.Add(колонкаРеестра);

        // A fully transparent brush, unlike a null background, makes the whole border
        // hit-testable, so its tooltip shows anywhere over it.
        var избранное = new Border
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            Margin = new Thickness(0, 0, 5, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        колонкаРеестра.Children.Add(избранное);
        избранное.Bind(Visual.IsVisibleProperty, new Binding("IsFavorite"));
        избранное.Bind(ToolTip.TipProperty, new Binding("Folder"));

        var календарь = new Значок
        {
            Размер = 12,
            Что = Значки.Рельса.Календарь,
        };
        избранное.Child = календарь;
        календарь.Bind(Значок.КистьProperty, new DynamicResourceExtension("ТекстТусклый"));

        var остаток = new TextBlock { FontWeight = FontWeight.SemiBold };
        колонкаРеестра.Children.Add(остаток);

        // The balance is split into two runs within one TextBlock, so the kopecks can be styled
        // separately through the "копейки" class while both parts stay on one line.
        var рубли = new Run();
        рубли.Bind(Run.TextProperty, new Binding("Balance.Rub") { Mode = BindingMode.OneWay });
        // Only this first access carries the null-forgiving operator; the later Add reuses the
        // same Inlines collection.
        остаток.Inlines!.Add(рубли);

        var копейки = new Run();
        копейки.Bind(Run.TextProperty, new Binding("Balance.Kop") { Mode = BindingMode.OneWay });
        копейки.Classes.Add("копейки");
        остаток.Inlines.Add(копейки);

        return строка;
    }
}
