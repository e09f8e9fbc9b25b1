/*
 * Builds the visual tree for one row of the project list in code: a bordered row whose four-column
 * grid holds a header (expand button, icon or picture, name and description), a plan figure, a
 * fact figure and a total. Every shown value comes from bindings against the row's data context,
 * so the same tree shows whichever item it is bound to. Style classes toggled by bindings carry
 * the row's visual states. The expand button passes clicks to Переключить, with the bound item in
 * its Tag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Mixins;
using Avalonia.Input.GestureRecognizers;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Threading;
using System;
using System.Text.Json;
using Avalonia.Data;
namespace CybeRio.App.Views;
public partial class РазделПроектов : UserControl
{
    /// <summary>
    /// Each call builds a new, independent tree. Only resources looked up by key are shared between
    /// rows.
    /// </summary>
    private Control СоздатьСтрокуПроекта()
    {
        var строка = new Border();
        строка.Classes.Add("строка");
        // BindClass adds the class while the bound property is true and removes it when false. The
        // three бросок classes are toggled independently, each by its own property.
        строка.BindClass("ветвь", new Binding("ЕстьДети"), null);
        строка.BindClass("подкраска", new Binding("Подкраска"), null);
        строка.BindClass("закрыт", new Binding("Закрыт"), null);
        строка.BindClass("бросокПеред", new Binding("БросокПеред"), null);
        строка.BindClass("бросокВнутрь", new Binding("БросокВнутрь"), null);
        строка.BindClass("бросокПосле", new Binding("БросокПосле"), null);
        // IsSelected is read from the enclosing ListBoxItem, not from the data item, so this class
        // only applies when the row is hosted inside a ListBoxItem.
        строка.BindClass("выбрана", new Binding("IsSelected")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBoxItem) }
        }, null);
        строка.Bind(ToolTip.TipProperty, new Binding("Подсказка"));

        var сетка = new Grid { VerticalAlignment = VerticalAlignment.Center };
        // The header column takes twice the star share of each figure column but never shrinks
        // below 140 px. Example: at 500 px the 2:1:1:1 split gives 200/100/100/100, all within
        // limits; on wider rows columns 1–3 stop at their caps.
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star), MinWidth = 140 });
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 130 });
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 130 });
        сетка.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 140 });
        строка.Child = сетка;

        var заголовок = new Grid { VerticalAlignment = VerticalAlignment.Center };
        // Fixed 22 px for the expander and 40 px for the icon badge; the text takes the rest.
        заголовок.ColumnDefinitions = new ColumnDefinitions
        {
            new ColumnDefinition(new GridLength(22, GridUnitType.Pixel)),
            new ColumnDefinition(new GridLength(40, GridUnitType.Pixel)),
            new ColumnDefinition(new GridLength(1, GridUnitType.Star))
        };
        Grid.SetColumn(заголовок, 0);
        // The whole header, expander included, shifts by the Отступ margin.
        заголовок.Bind(Layoutable.MarginProperty, new Binding("Отступ"));
        сетка.Children.Add(заголовок);

        // A fixed-width holder keeps its 22 px even when the button inside is hidden, so leaf rows
        // and branch rows line up their icons.
        var место = new Panel { Width = 22 };
        Grid.SetColumn(место, 0);
        заголовок.Children.Add(место);

        var раскрывалка = new Button();
        раскрывалка.Classes.Add("раскрывалка");
        раскрывалка.Click += Переключить;
        раскрывалка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьДети"));
        // A Binding with no path yields the data context itself, which lets Переключить tell which
        // item was clicked.
        раскрывалка.Bind(Control.TagProperty, new Binding());
        место.Children.Add(раскрывалка);

        var уголок = new Значок { Размер = 11 };
        // A resource observable is used so the brush follows later changes to the resource.
        уголок.Bind(Значок.КистьProperty, уголок.GetResourceObservable("ТекстТусклый"));
        // The converter turns the Развёрнут flag into the glyph to draw.
        уголок.Bind(Значок.ЧтоProperty, new Binding("Развёрнут") { Converter = CybeRio.App.ViewModels.Уголок.Значок });
        раскрывалка.Content = уголок;

        // ClipToBounds crops the UniformToFill picture to the badge's bounds.
        var значокСтроки = new Border { VerticalAlignment = VerticalAlignment.Center, ClipToBounds = true };
        Grid.SetColumn(значокСтроки, 1);
        значокСтроки.Classes.Add("значокСтроки");
        значокСтроки.Bind(Border.BackgroundProperty, new Binding("ФонЗначка"));
        заголовок.Children.Add(значокСтроки);

        // The Panel stacks the icon and the picture in the same cell. Which one shows depends on
        // their own visibility flags.
        var слои = new Panel();
        значокСтроки.Child = слои;

        var значок = new Значок { Размер = 16 };
        значок.Bind(Значок.КистьProperty, new Binding("КистьЗначка"));
        значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        значок.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЗначок"));
        слои.Children.Add(значок);

        var картинка = new Image { Stretch = Stretch.UniformToFill };
        картинка.Bind(Image.SourceProperty, new Binding("Картинка"));
        картинка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьКартинка"));
        слои.Children.Add(картинка);

        var текст = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(текст, 2);
        заголовок.Children.Add(текст);

        var перваяСтрока = new DockPanel();
        текст.Children.Add(перваяСтрока);

        var скрепка = new Значок
        {
            Margin = new Thickness(6, 0, 0, 0),
            Размер = 12,
            Что = CybeRio.App.ViewModels.Значки.Скрепка,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The clip is docked right and added before the name, so the name, as the last child,
        // fills the remaining width and trims with an ellipsis.
        DockPanel.SetDock(скрепка, Dock.Right);
        скрепка.Bind(Значок.КистьProperty, скрепка.GetResourceObservable("ТекстТусклый"));
        скрепка.Bind(Visual.IsVisibleProperty, new Binding("ЕстьВложения"));
        ToolTip.SetTip(скрепка, "Есть вложения — они в панели справа");
        перваяСтрока.Children.Add(скрепка);

        var название = new ТекстСПоиском
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        название.Bind(ТекстСПоиском.ЧтоProperty, new Binding("Название"));
        // The search text comes from the nearest UserControl ancestor's DataContext, not from the
        // row item, so every row highlights the same query.
        название.Bind(ТекстСПоиском.ИскомоеProperty, new Binding("DataContext.Поиск")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        перваяСтрока.Children.Add(название);

        var втораяСтрока = new TextBlock { FontSize = 10.5, TextTrimming = TextTrimming.CharacterEllipsis };
        втораяСтрока.Bind(TextBlock.TextProperty, new Binding("Описание"));
        втораяСтрока.Classes.Add("втораяСтрока");
        // The foreground is taken from a resource, so it follows changes to that resource.
        втораяСтрока.Bind(TextBlock.ForegroundProperty, втораяСтрока.GetResourceObservable("ТекстСлабый"));
        текст.Children.Add(втораяСтрока);

        var план = new TextBlock();
        Grid.SetColumn(план, 1);
        план.Bind(TextBlock.TextProperty, new Binding("План"));
        план.Classes.Add("число");
        план.Classes.Add("тускло");
        сетка.Children.Add(план);

        var факт = new TextBlock();
        Grid.SetColumn(факт, 2);
        факт.Bind(TextBlock.TextProperty, new Binding("Факт"));
        факт.Classes.Add("число");
        факт.Classes.Add("тускло");
        сетка.Children.Add(факт);

        var итог = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 4,
            Margin = new Thickness(0, 0, 10, 0)
        };
        Grid.SetColumn(итог, 3);
        // When ЕстьЧисла is false the whole total hides, including the "≈" mark.
        итог.Bind(Visual.IsVisibleProperty, new Binding("ЕстьЧисла"));
        сетка.Children.Add(итог);

        var примерно = new TextBlock { Text = "≈" };
        примерно.Classes.Add("число");
        примерно.Classes.Add("тускло");
        // Inside the total, the "≈" mark shows only for rows flagged Приблизительно.
        примерно.Bind(Visual.IsVisibleProperty, new Binding("Приблизительно"));
        итог.Children.Add(примерно);

        var остаток = new TextBlock();
        остаток.Bind(TextBlock.TextProperty, new Binding("ИтогСтрокой"));
        остаток.Classes.Add("число");
        // The минус and приход classes are driven by two separate flags, so each can be styled on
        // its own.
        остаток.BindClass("минус", new Binding("ИтогМинус"), null);
        остаток.BindClass("приход", new Binding("ИтогПлюс"), null);
        итог.Children.Add(остаток);

        // The caller receives the outer Border; all bindings resolve once it is given a data
        // context.
        return строка;
    }
}
