/*
 * Builds a two-line item view in code: a four-column grid row holding one text cell and three
 * right-aligned numeric cells, with a smaller tariff line below it. Every value comes from a
 * Binding path resolved against the inherited data context, so the same tree serves any object
 * exposing those properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
namespace CybeRio.App.Views;
public partial class РазделКвартиры : UserControl {
    private partial class XamlClosure_53 {
        /// <summary>
        /// The service provider is not read, and each call creates a new, independent tree.
        /// </summary>
        public static object Build_6(global::System.IServiceProvider serviceProvider) {
            var panel = new StackPanel {
                Margin = new Thickness(0d, 2d, 0d, 2d)
            };

            // The star column takes whatever width the three Auto columns leave, and each Auto
            // column sizes to its fixed-width TextBlock (74, 80 and 66), so numbers line up across
            // rows.
            var grid = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            panel.Children.Add(grid);

            var name = new TextBlock {
                FontSize = 12d
            };
            Grid.SetColumn(name, 0);
            name.Bind(TextBlock.TextProperty, new Binding("Название"));
            grid.Children.Add(name);

            var volume = new TextBlock {
                Width = 74d,
                TextAlignment = TextAlignment.Right
            };
            Grid.SetColumn(volume, 1);
            volume.Bind(TextBlock.TextProperty, new Binding("Объём"));
            volume.Classes.Add("число");
            grid.Children.Add(volume);

            var sum = new TextBlock {
                Width = 80d,
                TextAlignment = TextAlignment.Right
            };
            Grid.SetColumn(sum, 2);
            sum.Bind(TextBlock.TextProperty, new Binding("Сумма"));
            sum.Classes.Add("число");
            grid.Children.Add(sum);

            var difference = new TextBlock {
                Width = 66d,
                TextAlignment = TextAlignment.Right
            };
            Grid.SetColumn(difference, 3);
            difference.Bind(TextBlock.TextProperty, new Binding("Разница"));
            difference.Classes.Add("число");
            // Adds the "минус" class while РазницаОтрицательна is true and removes it when false,
            // letting styles target negative differences.
            difference.BindClass("минус", new Binding("РазницаОтрицательна"), null);
            grid.Children.Add(difference);

            var tariff = new TextBlock {
                FontSize = 10.5
            };
            tariff.Bind(TextBlock.TextProperty, new Binding("Тариф") { StringFormat = "тариф {0}" });
            tariff.Classes.Add("тускло");
            // Hides the tariff line when Тариф is null or empty, so the format never shows a bare
            // "тариф ".
            tariff.Bind(Visual.IsVisibleProperty, new Binding("Тариф") { Converter = StringConverters.IsNotNullOrEmpty });
            panel.Children.Add(tariff);

            return panel;
        }
    }
}
