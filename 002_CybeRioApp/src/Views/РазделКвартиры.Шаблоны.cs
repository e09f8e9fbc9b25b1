/*
 * Builds the apartment section's item templates in code: a meter tile, a compact meter row, a
 * reconciliation row against a receipt, and a reading history row. Every value comes from a
 * binding path resolved against the item being shown. Archive, warning and mismatch states switch
 * style classes through BindClass instead of setting colours directly. The tile and the row share
 * one icon builder. The history row wires its remove button to УбратьПоказание, which is why only
 * that builder is an instance method.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Плашка и строка счётчика, строка сверки с квитанцией и строка истории показаний.</summary>
public partial class РазделКвартиры
{
    /// <summary>
    /// The tile shows either one large number or one line per zone, chosen by ОдноТабло and
    /// МногоЗон, then the date and unit, the consumption and the warning.
    /// </summary>
    private static Control ВидПлашки()
    {
        var плашка = new Border { Classes = { "плашка" } };
        // Adds the архивная class while Архивный is true; null! is passed as the third argument.
        плашка.BindClass("архивная", new Binding("Архивный"), null!);
        // The warning wraps to at most two lines and is hidden unless ЕстьВнимание is true; the
        // минус class is added while Тревога is true.
        var внимание = new TextBlock { Classes = { "внимание" }, TextWrapping = TextWrapping.Wrap, MaxLines = 2, [!TextBlock.TextProperty] = new Binding("Внимание"), [!Visual.IsVisibleProperty] = new Binding("ЕстьВнимание") };
        внимание.BindClass("минус", new Binding("Тревога"), null!);
        // The single-value binding has no path, so its converter receives the whole СтрокаСчётчика
        // and shows a dash when Значение is null. Zone lines format each value once, with that
        // zone's Знаков, without bindings.
        плашка.Child = new StackPanel
        {
            Spacing = 4,
            Children =
            {
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { ЗначокВида(), new TextBlock { FontSize = 15, FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, [!TextBlock.TextProperty] = new Binding("Название") } } },
                // Одно табло — число без даты (Значение, Знаков), как у зон: дата — строкой «КогдаИМера» ниже.
                new TextBlock { FontSize = 20, FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace"), TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding { Converter = new FuncValueConverter<СтрокаСчётчика?, string>(с => с?.Значение is { } ч ? СлужбаСчётчиков.Показать(ч, с.Знаков) : "—") }, [!Visual.IsVisibleProperty] = new Binding("ОдноТабло") },
                // У счётчика с зонами — по строке на зону: подпись и число, как в карточке счётчика.
                new ItemsControl { [!ItemsControl.ItemsSourceProperty] = new Binding("Зоны"), [!Visual.IsVisibleProperty] = new Binding("МногоЗон"), ItemTemplate = new FuncDataTemplate<ЗонаТабло>((з, _) => new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("58,Auto"),
                    Children =
                    {
                        new TextBlock { FontSize = 11.5, Classes = { "тускло" }, VerticalAlignment = VerticalAlignment.Center, Text = з.Подпись },
                        new TextBlock { [Grid.ColumnProperty] = 1, FontSize = 20, FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace"), Text = з.Значение is { } ч ? СлужбаСчётчиков.Показать(ч, з.Знаков) : "—" },
                    },
                }) },
                new TextBlock { FontSize = 12, Classes = { "тускло" }, [!TextBlock.TextProperty] = new Binding("КогдаИМера") },
                new TextBlock { FontSize = 12.5, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Расход"), [!Visual.IsVisibleProperty] = new Binding("ЕстьРасход") },
                внимание,
            },
        };
        return плашка;
    }

    /// <summary>
    /// Compact layout: icon, name and last value on the first line; the warning under the name and
    /// the date and unit under the value.
    /// </summary>
    private static Control ВидСтроки()
    {
        var строка = new Border { Classes = { "строка" } };
        строка.BindClass("архивная", new Binding("Архивный"), null!);
        var внимание = new TextBlock { FontSize = 11, Classes = { "внимание" }, TextTrimming = TextTrimming.CharacterEllipsis, [Grid.RowProperty] = 1, [Grid.ColumnProperty] = 1, [!TextBlock.TextProperty] = new Binding("Внимание"), [!Visual.IsVisibleProperty] = new Binding("ЕстьВнимание") };
        внимание.BindClass("минус", new Binding("Тревога"), null!);
        // Widths 34, star and Auto give the icon a fixed slot and let the name be cut with an
        // ellipsis rather than push the value out.
        строка.Child = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("34,*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Children =
            {
                ЗначокВида(),
                new TextBlock { [Grid.ColumnProperty] = 1, FontSize = 13.5, TextTrimming = TextTrimming.CharacterEllipsis, [!TextBlock.TextProperty] = new Binding("Название") },
                new TextBlock { [Grid.ColumnProperty] = 2, Classes = { "число" }, [!TextBlock.TextProperty] = new Binding("Последнее") },
                внимание,
                new TextBlock { [Grid.RowProperty] = 1, [Grid.ColumnProperty] = 2, FontSize = 11, Classes = { "тускло" }, [!TextBlock.TextProperty] = new Binding("КогдаИМера") },
            },
        };
        return строка;
    }

    /// <summary>Значок вида счётчика цветом его вида.</summary>
    private static Значок ЗначокВида()
    {
        // The icon kind uses indexer binding syntax and the brush a separate Bind call; they read
        // the item's Значок and КистьВида.
        var значок = new Значок { Размер = 15, VerticalAlignment = VerticalAlignment.Center, [!Значок.ЧтоProperty] = new Binding("Значок") };
        значок.Bind(Значок.КистьProperty, new Binding("КистьВида"));
        return значок;
    }

    /// <summary>Столбцы те же, что у заголовков сверки: месяц, счётчик, квитанция, разница.</summary>
    private static Control ВидСверки()
    {
        // The difference is right-aligned at a fixed width and gets the минус class while
        // Расхождение is true.
        var разница = new TextBlock { [Grid.ColumnProperty] = 3, Width = 66, Classes = { "число" }, TextAlignment = TextAlignment.Right, [!TextBlock.TextProperty] = new Binding("Разница") };
        разница.BindClass("минус", new Binding("Расхождение"), null!);
        // The star column takes the month, and the fixed widths 74, 80 and 66 keep the numeric
        // columns aligned with the header row.
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
            Children =
            {
                new TextBlock { FontSize = 12, [!TextBlock.TextProperty] = new Binding("Месяц") },
                new TextBlock { [Grid.ColumnProperty] = 1, Width = 74, Classes = { "число" }, TextAlignment = TextAlignment.Right, [!TextBlock.TextProperty] = new Binding("ПоСчётчику") },
                new TextBlock { [Grid.ColumnProperty] = 2, Width = 80, Classes = { "число" }, TextAlignment = TextAlignment.Right, [!TextBlock.TextProperty] = new Binding("ВКвитанции") },
                разница,
            },
        };
    }

    /// <summary>Строка показания с кнопкой «убрать»: кнопка несёт строку в Tag.</summary>
    private Control ВидПоказания()
    {
        // A Binding with no path gives Tag the whole row object, which УбратьПоказание reads back
        // as a СтрокаПоказания.
        var убрать = new Button { Content = "✕", Padding = new Thickness(0), Width = 22, Height = 22, Background = Brushes.Transparent, BorderThickness = new Thickness(0), FontSize = 11, [Grid.ColumnProperty] = 4, [!TagProperty] = new Binding() };
        убрать.Click += УбратьПоказание;
        ToolTip.SetTip(убрать, "Убрать это показание");
        // The last column is 26 wide so it can hold the 22 by 22 remove button.
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("84,*,Auto,Auto,26"),
            Margin = new Thickness(0, 2, 0, 2),
            Children =
            {
                new TextBlock { FontSize = 12, VerticalAlignment = VerticalAlignment.Center, [!TextBlock.TextProperty] = new Binding("Дата") },
                new TextBlock { [Grid.ColumnProperty] = 1, Classes = { "число" }, HorizontalAlignment = HorizontalAlignment.Left, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Значение") },
                new TextBlock { [Grid.ColumnProperty] = 2, Classes = { "число" }, [!TextBlock.TextProperty] = new Binding("Расход") },
                new TextBlock { [Grid.ColumnProperty] = 3, FontSize = 11, Classes = { "тускло" }, Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, [!TextBlock.TextProperty] = new Binding("Примечание") },
                убрать,
            },
        };
    }
}
