/*
 * Builds small Avalonia visual trees for РазделГлубины, each call returning a new, independent
 * object. Build_16 and Build_18 produce the same bordered horizontal row of a Значок icon and a
 * 12-point caption, and Build_17 and Build_19 produce the same horizontal WrapPanel. Build_20
 * produces a rounded pill holding a dot, a label and a semibold value. Each builder that binds
 * creates its own context and passes it to Привязать, which must run after the target element
 * exists.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;

namespace CybeRio.App.Views
{
    public partial class РазделГлубины : UserControl
    {
        private partial class XamlClosure_48
        {
            /// <summary>
            /// Builds a compiled binding path with one property step, read through the
            /// INotifyPropertyChanged accessor, so the target updates when the source raises
            /// PropertyChanged, then attaches it to the target.
            /// </summary>
            private static void Привязать(CompiledAvaloniaXaml.XamlIlContext.Context<РазделГлубины> context, AvaloniaObject target, AvaloniaProperty property, IPropertyInfo source)
            {
                var extension = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(source, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // ProvideValue reads the target property from the context, so it is set just
                // before the call and cleared afterwards; without the reset, a later use of the
                // same context would still see this property.
                context.ProvideTargetProperty = property;
                var binding = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                target.Bind(property, binding);
            }

            public static object Build_16(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                var рамка = new Border();
                рамка.Classes.Add("образец");
                // The brush from ahoi feeds both this border and the icon's Кисть, so the frame
                // and the icon follow the same source property.
                Привязать(context, рамка, Border.BackgroundProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahoc());
                Привязать(context, рамка, Border.BorderBrushProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahoi());
                // Uniform one-unit border on all four sides.
                рамка.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
                var строка = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 5d
                };
                рамка.Child = строка;
                // The icon is added to the row before its bindings are attached, so it is already
                // in the tree when Что and Кисть are bound.
                var значок = new Значок { Размер = 13d };
                строка.Children.Add(значок);
                Привязать(context, значок, Значок.ЧтоProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahof());
                Привязать(context, значок, Значок.КистьProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahoi());
                var подпись = new TextBlock();
                строка.Children.Add(подпись);
                // The caption takes its text from ahol and is drawn at 12 points, one point
                // smaller than the 13-unit icon beside it.
                Привязать(context, подпись, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahol());
                подпись.FontSize = 12d;
                return рамка;
            }

            public static object Build_17(IServiceProvider serviceProvider)
            {
                var панель = new WrapPanel();
                // Orientation is set at Template priority rather than as a local value, so a value
                // set locally on the panel overrides it.
                панель.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                return панель;
            }

            /// <summary>
            /// Builds the same tree as Build_16, using the same bindings and sizes; if both should
            /// keep looking alike, a change to one must be made in the other.
            /// </summary>
            public static object Build_18(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                var рамка = new Border();
                рамка.Classes.Add("образец");
                Привязать(context, рамка, Border.BackgroundProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahoc());
                Привязать(context, рамка, Border.BorderBrushProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahoi());
                рамка.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
                var строка = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 5d
                };
                рамка.Child = строка;
                var значок = new Значок { Размер = 13d };
                строка.Children.Add(значок);
                Привязать(context, значок, Значок.ЧтоProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahof());
                Привязать(context, значок, Значок.КистьProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahoi());
                var подпись = new TextBlock();
                строка.Children.Add(подпись);
                Привязать(context, подпись, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahol());
                подпись.FontSize = 12d;
                return рамка;
            }

            public static object Build_19(IServiceProvider serviceProvider)
            {
                // Same panel as Build_17, with horizontal orientation at Template priority.
                var панель = new WrapPanel();
                панель.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                return панель;
            }

            public static object Build_20(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                var рамка = new Border
                {
                    CornerRadius = new CornerRadius(11.0, 11.0, 11.0, 11.0)
                };
                // Only the border brush is bound here; unlike the rows above, the background is
                // left unset.
                Привязать(context, рамка, Border.BorderBrushProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahtj());
                рамка.BorderThickness = new Thickness(1.5, 1.5, 1.5, 1.5);
                // Padding is uneven: 8 on the left, 10 on the right and 2 above and below.
                рамка.Padding = new Thickness(8.0, 2.0, 10.0, 2.0);
                // The margin leaves a gap of 6 to the right and 4 below, and none on the left or
                // top.
                рамка.Margin = new Thickness(0.0, 0.0, 6.0, 4.0);
                var строка = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6d
                };
                рамка.Child = строка;
                // An 8 by 8 ellipse draws a circle, filled from ahtm and centred vertically
                // against the taller text.
                var точка = new Ellipse
                {
                    Width = 8d,
                    Height = 8d
                };
                строка.Children.Add(точка);
                Привязать(context, точка, Shape.FillProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahtm());
                точка.VerticalAlignment = VerticalAlignment.Center;
                var подпись = new TextBlock();
                строка.Children.Add(подпись);
                Привязать(context, подпись, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahtp());
                подпись.FontSize = 12.5d;
                var значение = new TextBlock();
                строка.Children.Add(значение);
                // The value shares the label's 12.5 size but is drawn SemiBold, so it stands out
                // from the label text from ahtp.
                Привязать(context, значение, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.ahts());
                значение.FontSize = 12.5d;
                значение.FontWeight = FontWeight.SemiBold;
                return рамка;
            }
        }
    }
}
