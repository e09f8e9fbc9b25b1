/*
 * Builds parts of the credit-section view in code: a text block showing the first loan's amount, a
 * horizontal wrap panel, and a row with both loans' rates. Every data binding goes through
 * ПривязкаКРезультату, which turns a getter lambda into a one-step compiled binding resolved with
 * the Build method's service provider. Each getter casts its source to РезультатСравненияКредитов,
 * so the bound object must be of that type.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using CybeRio.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделКредитов : UserControl
{
    private partial class XamlClosure_54
    {
        public static object Build_1(IServiceProvider serviceProvider)
        {
            var текст = new TextBlock();
            текст.Bind(TextBlock.TextProperty,
                ПривязкаКРезультату(serviceProvider, "Сумма", obj => ((РезультатСравненияКредитов)obj).Кредит1Сумма, typeof(string)));
            return текст;
        }

        public static object Build_2(IServiceProvider serviceProvider)
        {
            var панель = new WrapPanel();
            // These values use Template priority, so a local value set on the panel later takes
            // precedence over them.
            панель.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            панель.SetValue(WrapPanel.ItemSpacingProperty, 18d, BindingPriority.Template);
            панель.SetValue(WrapPanel.LineSpacingProperty, 4d, BindingPriority.Template);
            return панель;
        }

        public static object Build_3(IServiceProvider serviceProvider)
        {
            var панель = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };

            var ставка1 = new TextBlock();
            панель.Children.Add(ставка1);
            ставка1.Bind(TextBlock.TextProperty,
                ПривязкаКРезультату(serviceProvider, "Кредит1Ставка", obj => ((РезультатСравненияКредитов)obj).Кредит1Ставка, typeof(string)));
            ставка1.FontSize = 12.5;
            // The foreground follows the "ТекстТусклый" resource as an observable, so it updates
            // if that resource changes or becomes reachable once the block joins the tree.
            ставка1.Bind(TextBlock.ForegroundProperty, ставка1.GetResourceObservable("ТекстТусклый"));

            var ставка2 = new TextBlock();
            панель.Children.Add(ставка2);
            ставка2.Bind(TextBlock.TextProperty,
                ПривязкаКРезультату(serviceProvider, "Кредит2Ставка", obj => ((РезультатСравненияКредитов)obj).Кредит2Ставка, typeof(string)));
            ставка2.FontSize = 12.5;
            ставка2.FontWeight = FontWeight.SemiBold;
            // Adds the "сумма" class while IsКредит2Лучше is true and removes it when the value
            // turns false.
            ставка2.BindClass("сумма",
                ПривязкаКРезультату(serviceProvider, "IsКредит2Лучше", obj => ((РезультатСравненияКредитов)obj).IsКредит2Лучше, typeof(bool)),
                null);

            return панель;
        }

        private static CompiledBinding ПривязкаКРезультату(IServiceProvider serviceProvider, string имя, Func<object, object> получить, Type тип)
        {
            // The setter lambda ignores writes, so values only flow from the result object to the
            // control; the INPC accessor picks up changes when the source raises PropertyChanged.
            var расширение = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(new ClrPropertyInfo(имя, получить, (_, __) => { }, тип),
                    PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            return расширение.ProvideValue(serviceProvider);
        }
    }
}
