/*
 * Builds in code a small summary block: a header row with a bound bank text on the left and two
 * bound amounts on the right, then a rounded track with a fill border inside it. All data bindings
 * resolve against the inherited DataContext. The bool полосаМинус toggles style classes on both
 * amounts and on the fill, and долиОхват drives the fill's render transform.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделГлавной : UserControl
{
    private partial class XamlClosure_47
    {
        /// <summary>
        /// Each call builds a fresh, unattached tree and returns its root; the service provider is
        /// not read.
        /// </summary>
        public static object Build_9(IServiceProvider serviceProvider)
        {
            var корень = new StackPanel
            {
                Spacing = 3,
                Margin = new Thickness(0, 0, 0, 8)
            };

            var шапка = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            корень.Children.Add(шапка);

            var банк = new TextBlock { FontSize = 12.5 };
            Grid.SetColumn(банк, 0);
            банк.Bind(TextBlock.TextProperty, new Binding("банкТекст"));
            шапка.Children.Add(банк);

            // Bottom alignment lines up the 11pt and 13pt amounts along their lower edge.
            var доли = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                VerticalAlignment = VerticalAlignment.Bottom
            };
            Grid.SetColumn(доли, 1);
            шапка.Children.Add(доли);

            var расход = new TextBlock
            {
                FontSize = 11,
                Margin = new Thickness(0, 0, 0, 1),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            расход.Bind(TextBlock.TextProperty, new Binding("частьРасход"));
            // Binding the class to полосаМинус and to its negation means that, for a bool value,
            // exactly one of "минус" or "приход" is set at a time.
            расход.BindClass("минус", new Binding("полосаМинус"), null);
            расход.BindClass("приход", new Binding("!полосаМинус"), null);
            доли.Children.Add(расход);

            var приход = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold
            };
            приход.Bind(TextBlock.TextProperty, new Binding("частьПриход"));
            приход.BindClass("минус", new Binding("полосаМинус"), null);
            приход.BindClass("приход", new Binding("!полосаМинус"), null);
            доли.Children.Add(приход);

            var полоса = new Border
            {
                Height = 8,
                CornerRadius = new CornerRadius(4)
            };
            // The resource observable refreshes the track colour if the "ФонГруппы" resource
            // changes, for example on a theme switch.
            полоса.Bind(Border.BackgroundProperty, полоса.GetResourceObservable("ФонГруппы"));
            корень.Children.Add(полоса);

            var заливка = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                CornerRadius = new CornerRadius(4),
                RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative)
            };
            полоса.Child = заливка;
            заливка.Bind(Border.BackgroundProperty, заливка.GetResourceObservable("Акцент"));
            заливка.BindClass("полосаМинус", new Binding("полосаМинус"), null);
            // The converter turns долиОхват into a transform object, because
            // RenderTransformProperty does not accept a plain number.
            заливка.Bind(Visual.RenderTransformProperty, new Binding("долиОхват") { Converter = Доли.Масштаб });

            return корень;
        }
    }
}
