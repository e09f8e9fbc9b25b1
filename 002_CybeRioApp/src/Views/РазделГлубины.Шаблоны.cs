/*
 * Builds, in code, the controls for the depth section: a row with a marker, a name and a
 * planned-versus-actual caption, a row with a name, a share bar and a step with depth, and a
 * horizontal wrap panel. Each builder creates fresh controls whose bindings carry only paths, so
 * every value resolves against the DataContext the returned control receives. The builders share
 * no state and can be called in any order.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class РазделГлубины : UserControl
{
    /// <summary>
    /// Nothing is cached here, so each call returns an independent control tree.
    /// </summary>
    private static class Шаблоны
    {
        // Строка понятия: маркер, название и «задумано … · на деле …».
        public static Control BuildСтроки()
        {
            // The marker takes its natural width, the name gets a fixed 98 pixels and the caption
            // takes the rest. The 3-pixel bottom margin spaces consecutive rows.
            var сетка = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(98, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                },
                Margin = new Thickness(0, 0, 0, 3),
            };

            var маркер = new Ellipse
            {
                Width = 9,
                Height = 9,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 7, 0),
            };
            // The marker's fill is taken directly from ЭлементЛента on the row item.
            маркер.Bind(Shape.FillProperty, new Binding("ЭлементЛента"));
            сетка.Children.Add(маркер);

            var название = new TextBlock
            {
                FontSize = 12.5,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // A long name is cut with an ellipsis inside the 98-pixel column instead of widening
            // it.
            Grid.SetColumn(название, 1);
            название.Bind(TextBlock.TextProperty, new Binding("Наз"));
            сетка.Children.Add(название);

            var подпись = new TextBlock
            {
                FontSize = 12.5,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(подпись, 2);
            сетка.Children.Add(подпись);

            // The caption is built from runs in this order: dim label, bold Уг, dim separator
            // label, bold Лиц, then dim Рас. The single-space strings keep the words apart.
            var строки = подпись.Inlines!;
            строки.Add(new Run("задумано") { Classes = { "тускло" } });
            строки.Add(" ");

            var задумано = new Run { FontWeight = FontWeight.SemiBold };
            // These runs bind one-way, so the caption follows source changes and never writes
            // back.
            задумано.Bind(Run.TextProperty, new Binding("Уг") { Mode = BindingMode.OneWay });
            строки.Add(задумано);
            строки.Add(" ");

            строки.Add(new Run("· на деле") { Classes = { "тускло" } });
            строки.Add(" ");

            var наДеле = new Run { FontWeight = FontWeight.SemiBold };
            наДеле.Bind(Run.TextProperty, new Binding("Лиц") { Mode = BindingMode.OneWay });
            строки.Add(наДеле);
            строки.Add(" ");

            var расхождение = new Run { Classes = { "тускло" } };
            // StringFormat puts a middle dot before the value, so a Рас of 5 shows as "· 5".
            расхождение.Bind(Run.TextProperty, new Binding("Рас") { Mode = BindingMode.OneWay, StringFormat = "· {0}" });
            строки.Add(расхождение);

            return сетка;
        }

        // Строка грани: подпись, брус доли и ступень с глубиной.
        public static Control BuildБрусзвена()
        {
            // This uses the same fixed 98-pixel name column as BuildСтроки. The bar stretches
            // across the middle, and the step summary gets 104 pixels.
            var сетка = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(98, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(104, GridUnitType.Pixel)),
                },
                Margin = new Thickness(0, 0, 0, 3),
            };

            var название = new TextBlock
            {
                Classes = { "тускло" },
                FontSize = 12.5,
                HorizontalAlignment = HorizontalAlignment.Right,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
            };
            название.Bind(TextBlock.TextProperty, new Binding("Наз"));
            сетка.Children.Add(название);

            var брус = new БрусСтупени
            {
                Height = 18,
                Margin = new Thickness(8, 0, 8, 0),
            };
            Grid.SetColumn(брус, 1);
            // The bar's share comes through the nested path ЭлементЛента.Доля, but its colour
            // comes from Цвет on the row item itself.
            брус.Bind(БрусСтупени.ДоляProperty, new Binding("ЭлементЛента.Доля"));
            брус.Bind(БрусСтупени.ЦветProperty, new Binding("Цвет"));
            // The stroke brush tracks the ТекстСлабый resource as an observable, so it updates
            // when that resource changes. The lookup starts from the bar's own place in the tree.
            брус.Bind(БрусСтупени.КистьШтрихаProperty, брус.GetResourceObservable("ТекстСлабый"));
            сетка.Children.Add(брус);

            var итог = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(итог, 2);
            сетка.Children.Add(итог);

            var ступень = new TextBlock
            {
                Classes = { "сумма" },
                FontSize = 12.5,
                FontWeight = FontWeight.SemiBold,
            };
            ступень.Bind(TextBlock.TextProperty, new Binding("Ступень"));
            итог.Children.Add(ступень);

            var глубина = new TextBlock
            {
                Classes = { "тускло" },
                FontSize = 12.5,
            };
            // Depth follows the step with the same dot prefix, so a Глубина of 3 reads "· 3", 4
            // pixels after the step.
            глубина.Bind(TextBlock.TextProperty, new Binding("Глубина") { StringFormat = "· {0}" });
            итог.Children.Add(глубина);

            return сетка;
        }

        // Панель элементов: перенос по горизонтали.
        public static Control BuildПанели()
        {
            // Children flow left to right and wrap onto a new line when the width runs out.
            return new WrapPanel { Orientation = Orientation.Horizontal };
        }
    }
}
