// Плитка «Доход и расход — полгода» на главной: столбчатый график по
// месяцам, подпись и итог под ним.
namespace CybeRio.App.Views;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

public partial class РазделГлавной : UserControl
{
    // Шестерёнка плитки «Доход и расход — полгода».
    private Control ШестерёнкаОтчета()
    {
        // The menu opens under the gear button, with its right edge lined up to the button's right
        // edge.
        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        var крупнее = new MenuItem { Header = "Во всю ширину" };
        крупнее.Click += ПереключитьШирину;
        меню.Items.Add(крупнее);
        // Tag holds the tile key "доходрасход". The СкрытьПлитку handler receives this menu item
        // as its sender.
        var скрыть = new MenuItem { Header = "Скрыть с доски", Tag = "доходрасход" };
        скрыть.Click += СкрытьПлитку;
        ToolTip.SetTip(скрыть, "Вернуть можно в «Что показывать…»");
        меню.Items.Add(скрыть);

        // The icon brush is a dynamic resource, so the icon's colour follows a change of the
        // "ТекстТусклый" resource, such as a theme switch, without rebuilding the button.
        var кнопка = new Button
        {
            Classes = { "шестерёнка" },
            Flyout = меню,
            Content = new Значок
            {
                Что = ViewModels.Значки.Действия.Шестерёнка,
                Размер = 13,
                [!Значок.КистьProperty] = new DynamicResourceExtension("ТекстТусклый"),
            },
        };
        ToolTip.SetTip(кнопка, "Настройка плитки");
        // Column 1 is the Auto column of the header grid in ПлиткаОтчетСвоих, so the gear sits to
        // the right of the title.
        Grid.SetColumn(кнопка, 1);
        return кнопка;
    }

    /// <summary>
    /// Builds the tile from bindings on the DataContext: Доска.Сумма, Доска.БезДоходов, Доска.Доход
    /// and Доска.Подпись, plus ДоскаЧастьЦель and ДоскаЧастьШирока for the tile's classes.
    /// </summary>
    private Control ПлиткаОтчетСвоих()
    {
        var итог = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Доска.Сумма"),
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
        };
        // The two classes are bound to opposite values of Доска.БезДоходов ("!" negates it), so
        // exactly one of "минус" and "плюс" is set at a time.
        итог.BindClass("минус", new Binding("Доска.БезДоходов"), null);
        итог.BindClass("плюс", new Binding("!Доска.БезДоходов"), null);

        // Stacks the header, the bar chart, the caption and the total with 8 px gaps. The chart is
        // a single-row UniformGrid, so N month bars share the width equally; with six months, each
        // bar gets a sixth of it.
        var боковина = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                new Grid
                {
                    // The star column stretches to take the title, and the Auto column shrinks to
                    // fit the gear.
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                        new ColumnDefinition(GridLength.Auto),
                    },
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "ДОХОД И РАСХОД — ПОЛГОДА",
                            Classes = { "заголовокПлитки" },
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                        ШестерёнкаОтчета(),
                    }
                },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Доска.Доход", BindingMode.OneWay),
                    Height = 66,
                    ItemsPanel = new FuncTemplate<Panel?>(() => new UniformGrid { Rows = 1 }),
                    ItemTemplate = new FuncDataTemplate<ViewModels.ДоскаМодель.СтолбикМесяца>((с, _) => Столбик(с)),
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Доска.Подпись"),
                    FontSize = 12,
                    Classes = { "тускло" },
                    TextWrapping = TextWrapping.Wrap,
                },
                итог,
            },
        };
        // The whole tile is a Button, so a click anywhere on it outside the gear reaches the tile.
        var плитка = new Button { Classes = { "плитка" }, Content = боковина };
        плитка.BindClass("цель", new Binding("ДоскаЧастьЦель"), null);
        плитка.BindClass("широкая", new Binding("ДоскаЧастьШирока"), null);
        ToolTip.SetTip(плитка, "Открыть отчёт «Куда всё делось»");
        return плитка;
    }

}
