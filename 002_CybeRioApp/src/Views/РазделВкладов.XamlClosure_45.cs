/*
 * Builds one summary row entirely in code: a Border drawn with only a top edge, holding a
 * six-column Grid of text blocks. Each text block is bound to a path on whatever data context the
 * row receives, with the sums under `сводка`. Build_3 never reads its service provider and returns
 * the Border as the root.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views
{
    public partial class РазделВкладов : UserControl
    {
        private partial class XamlClosure_45
        {
            public static object Build_3(System.IServiceProvider serviceProvider)
            {
                // Only the top edge is 1 px thick, so stacked rows are divided by a single line.
                var border = new Border
                {
                    BorderThickness = new Thickness(0.0, 1.0, 0.0, 0.0),
                    Padding = new Thickness(16.0, 6.0, 16.0, 6.0)
                };
                // The brush follows the `Черта` resource through an observable, so a later change
                // to that resource recolours the line.
                border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("Черта"));

                // Five columns are fixed at 625 px in total, and column 1 takes the rest. For
                // example, a 900 px row minus 32 px of padding leaves 868 px, so column 1 gets
                // 243.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("170,*,130,105,115,105")
                };
                border.Child = grid;

                var dates = new TextBlock
                {
                    FontSize = 13.0,
                    VerticalAlignment = VerticalAlignment.Center
                };
                dates.Bind(TextBlock.TextProperty, new Binding("даты"));
                // BindClass adds the `тускло` class while the bound value is true and removes it
                // when the value is false.
                dates.BindClass("тускло", new Binding("временнойПоток.Черновик"), null);
                grid.Children.Add(dates);

                var income = new TextBlock
                {
                    FontSize = 13.0,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                // Column indexes start at zero; `dates` has no column set, so it stays in column
                // 0.
                Grid.SetColumn(income, 1);
                income.Bind(TextBlock.TextProperty, new Binding("сводка.Доход"));
                income.Classes.Add("сумма");
                grid.Children.Add(income);

                var expense = new TextBlock
                {
                    FontSize = 13.0,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                Grid.SetColumn(expense, 2);
                expense.Bind(TextBlock.TextProperty, new Binding("сводка.Расход"));
                expense.Classes.Add("сумма");
                grid.Children.Add(expense);

                var balance = new TextBlock
                {
                    FontSize = 13.0,
                    FontWeight = FontWeight.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                Grid.SetColumn(balance, 3);
                balance.Bind(TextBlock.TextProperty, new Binding("сводка.Сальдо"));
                // Here the `тускло` class follows `сводка.ЦветСальдо` rather than a draft flag.
                balance.BindClass("тускло", new Binding("сводка.ЦветСальдо"), null);
                grid.Children.Add(balance);

                var fee = new TextBlock
                {
                    FontSize = 12.5,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                Grid.SetColumn(fee, 4);
                fee.Bind(TextBlock.TextProperty, new Binding("сводка.Комиссия"));
                fee.Classes.Add("тускло");
                grid.Children.Add(fee);

                var hint = new TextBlock
                {
                    FontSize = 12.5,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                Grid.SetColumn(hint, 5);
                hint.Bind(TextBlock.TextProperty, new Binding("подсказкаИсполнения"));
                hint.Classes.Add("тускло");
                // When hidden, the hint still leaves its fixed 105 px column in place.
                hint.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПодсказка"));
                grid.Children.Add(hint);

                return border;
            }
        }
    }
}
