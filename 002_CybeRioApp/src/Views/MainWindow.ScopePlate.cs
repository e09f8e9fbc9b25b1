/*
 * Builds the goods tile for the main section's board as a Button whose content is a title row with
 * a settings gear, a bound total, a list of per-item rows and a closing summary line. The gear
 * opens a menu whose two items send their clicks to the shared ПереключитьШирину and СкрытьПлитку
 * handlers. All text comes from compiled bindings to the Товары data of ГлавнаяВьюМодель. Two
 * style classes follow flags on КарточкаТоваров, so the tile's look changes without being rebuilt.
 */
using CybeRio.App.ViewModels;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    private Button СоздатьПлиткуТоваров()
    {
        // The menu items are created first so that the flyout below can list them and the handlers
        // can be attached outside the large initializer.
        var ширина = new MenuItem { Header = "Во всю ширину", [ToolTip.TipProperty] = "Плитка займёт два места в ряду" };
        // AddHandler attaches the shared routed-event handler, which the other tiles can also
        // point their menu items at.
        ширина.AddHandler(MenuItem.ClickEvent, ПереключитьШирину);
        // Only the hide item carries a Tag, and it holds this tile's key string; the width item
        // has none.
        var скрыть = new MenuItem { Header = "Скрыть с доски", Tag = "товары",
            [ToolTip.TipProperty] = "Вернуть можно в «Что показывать…»" };
        скрыть.AddHandler(MenuItem.ClickEvent, СкрытьПлитку);

        // The gear icon is drawn at size 13 with the settings glyph from the action icon set.
        var значок = new Значок { Размер = 13, Что = Значки.Действия.Шестерёнка };
        // The brush comes from a resource observable rather than a single lookup, so the icon
        // picks up a new "ТекстСлабый" value whenever the resource changes.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстСлабый"));

        // The stack puts its four parts 8 px apart. In the row template, the label column takes
        // the leftover width and trims with an ellipsis. The result column has MinWidth 70 and
        // right alignment, so the figures line up from row to row.
        var плитка = new Button
        {
            Classes = { "плитка" },
            Content = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new Grid
                    {
                        // The "*,Auto" layout gives the title all spare width and sizes the gear
                        // column to its content, which keeps the gear at the right edge.
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new TextBlock { Text = "В ТОВАРЕ", Classes = { "заголовокПлитки" },
                                            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center },
                            new Button
                            {
                                [Grid.ColumnProperty] = 1, Classes = { "шестерёнка" }, [ToolTip.TipProperty] = "Настройка плитки",
                                Flyout = new MenuFlyout
                                {
                                    Placement = PlacementMode.BottomEdgeAlignedRight,
                                    Items =
                                    {
                                        ширина,
                                        скрыть,
                                    },
                                },
                                Content = значок,
                            },
                        },
                    },
                    new TextBlock
                    {
                        Classes = { "сумма" },
                        FontSize = 20,
                        FontWeight = Avalonia.Media.FontWeight.SemiBold,
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                        [!TextBlock.TextProperty] = CompiledBinding.Create((ГлавнаяВьюМодель м) => м.Товары.ИтогТекст),
                    },
                    new ItemsControl
                    {
                        Classes = { "сумма" },
                        [!ItemsControl.ItemsSourceProperty] = CompiledBinding.Create((ГлавнаяВьюМодель м) => м.Товары.Строки),
                        ItemTemplate = new FuncDataTemplate<СтрокаТовараПлитки>((_, _) => new Grid
                        {
                            Margin = new Avalonia.Thickness(0, 0, 0, 3),
                            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                            Children =
                            {
                                new TextBlock { FontSize = 12.5, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
                                                [!TextBlock.TextProperty] = CompiledBinding.Create((СтрокаТовараПлитки с) => с.Подпись) },
                                new TextBlock { [Grid.ColumnProperty] = 1, FontSize = 12.5, Classes = { "тускло" }, Margin = new Avalonia.Thickness(8, 0, 8, 0),
                                                [!TextBlock.TextProperty] = CompiledBinding.Create((СтрокаТовараПлитки с) => с.Сроки) },
                                new TextBlock { [Grid.ColumnProperty] = 2, FontSize = 12.5, FontWeight = Avalonia.Media.FontWeight.SemiBold, MinWidth = 70,
                                                TextAlignment = Avalonia.Media.TextAlignment.Right,
                                                [!TextBlock.TextProperty] = CompiledBinding.Create((СтрокаТовараПлитки с) => с.Результат) },
                            },
                        }),
                    },
                    new TextBlock
                    {
                        Classes = { "сумма", "тускло" },
                        FontSize = 11.5,
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                        [!TextBlock.TextProperty] = CompiledBinding.Create((ГлавнаяВьюМодель м) => м.Товары.ИтоговаяСтрока),
                    },
                },
            },
            [ToolTip.TipProperty] = "Открыть раздел «Своё дело»",
        };
        // BindClass adds or removes the "цель" class as the bound flag changes, so styles can mark
        // the tile.
        плитка.BindClass("цель", CompiledBinding.Create((ГлавнаяВьюМодель м) => м.КарточкаТоваров.Цель), null);
        // The "широкая" class follows Расширена, which lets styles or the layout treat this tile
        // as spanning two slots.
        плитка.BindClass("широкая", CompiledBinding.Create((ГлавнаяВьюМодель м) => м.КарточкаТоваров.Расширена), null);
        // The tile is returned unattached, and the caller decides where it is placed.
        return плитка;
    }
}
