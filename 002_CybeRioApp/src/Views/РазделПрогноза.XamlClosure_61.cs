/*
 * Builds one Avalonia row for the forecast section in code. The top row holds a round icon, a
 * title and an amount, and the row below holds a bar with a caption. Build_3 creates each control,
 * places it, sets fixed layout values and passes data-driven properties to Привязать, which turns
 * a property description from XamlIlHelpers into a compiled binding. The shared context tracks the
 * current parent: each control is pushed before its bindings are made and popped before its
 * EndInit, so pushes and pops must stay paired and nested in tree order.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;

namespace CybeRio.App.Views {
    public partial class РазделПрогноза : Avalonia.Controls.UserControl {

        private partial class XamlClosure_61 {

            /// <summary>
            /// Returns the finished root grid as object; the context created from serviceProvider
            /// is shared by every binding below.
            /// </summary>
            public static object Build_3(IServiceProvider serviceProvider) {
                CompiledAvaloniaXaml.XamlIlContext.Context<РазделПрогноза> context = CreateContext(serviceProvider);
                Grid rootGrid = new Grid();
                context.IntermediateRoot = rootGrid;
                ((ISupportInitialize)rootGrid).BeginInit();
                context.PushParent(rootGrid);
                // Auto for the icon, star for the title, auto for the amount. In a 300-wide row
                // with a 60-wide amount, the icon takes 24 (18 plus its 6 right margin), so the
                // title gets the remaining 216.
                rootGrid.ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(0d, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0d, GridUnitType.Auto))
                };
                rootGrid.RowDefinitions = new RowDefinitions {
                    new RowDefinition(new GridLength(0d, GridUnitType.Auto)),
                    new RowDefinition(new GridLength(0d, GridUnitType.Auto))
                };
                rootGrid.Margin = new Thickness(0d, 3d, 0d, 3d);
                // The tooltip is bound on the root grid, so it covers the whole row.
                Привязать(context, rootGrid, ToolTip.TipProperty, CompiledAvaloniaXaml.XamlIlHelpers.СвойствоПодсказки());

                Border iconBorder = new Border();
                ((ISupportInitialize)iconBorder).BeginInit();
                rootGrid.Children.Add(iconBorder);
                context.PushParent(iconBorder);
                Grid.SetRow(iconBorder, 0);
                Grid.SetColumn(iconBorder, 0);
                iconBorder.Width = 18d;
                iconBorder.Height = 18d;
                // A radius of 9 is half of the 18 width and height, so with ClipToBounds the icon
                // is cut to a circle.
                iconBorder.CornerRadius = new CornerRadius(9d, 9d, 9d, 9d);
                iconBorder.ClipToBounds = true;
                iconBorder.Margin = new Thickness(0d, 0d, 6d, 0d);
                iconBorder.VerticalAlignment = VerticalAlignment.Center;
                // When the bound value is false the border is not laid out, so the auto column
                // shrinks and the title moves left.
                Привязать(context, iconBorder, Visual.IsVisibleProperty, CompiledAvaloniaXaml.XamlIlHelpers.СвойствоВидимостиЗначка());

                Image iconImage = new Image();
                ((ISupportInitialize)iconImage).BeginInit();
                iconBorder.Child = iconImage;
                context.PushParent(iconImage);
                Привязать(context, iconImage, Image.SourceProperty, CompiledAvaloniaXaml.XamlIlHelpers.СвойствоЗначка());
                // UniformToFill keeps the image's aspect ratio while filling the 18x18 circle,
                // cropping whatever overflows.
                iconImage.Stretch = Stretch.UniformToFill;
                context.PopParent();
                ((ISupportInitialize)iconImage).EndInit();
                context.PopParent();
                ((ISupportInitialize)iconBorder).EndInit();

                TextBlock titleText = new TextBlock();
                ((ISupportInitialize)titleText).BeginInit();
                rootGrid.Children.Add(titleText);
                context.PushParent(titleText);
                Grid.SetRow(titleText, 0);
                Grid.SetColumn(titleText, 1);
                Привязать(context, titleText, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.СвойствоНазвания());
                titleText.FontSize = 12.5;
                // Trims a long title with an ellipsis inside the star column instead of widening
                // the row into the amount.
                titleText.TextTrimming = TextTrimming.CharacterEllipsis;
                context.PopParent();
                ((ISupportInitialize)titleText).EndInit();

                TextBlock amountText = new TextBlock();
                ((ISupportInitialize)amountText).BeginInit();
                rootGrid.Children.Add(amountText);
                context.PushParent(amountText);
                Grid.SetRow(amountText, 0);
                Grid.SetColumn(amountText, 2);
                Привязать(context, amountText, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.СвойствоСуммы());
                amountText.Classes.Add("число");
                amountText.Classes.Add("сумма");
                amountText.FontSize = 12d;
                context.PopParent();
                ((ISupportInitialize)amountText).EndInit();

                StackPanel barPanel = new StackPanel();
                ((ISupportInitialize)barPanel).BeginInit();
                rootGrid.Children.Add(barPanel);
                context.PushParent(barPanel);
                Grid.SetRow(barPanel, 1);
                Grid.SetColumn(barPanel, 0);
                // Spanning all three columns gives the bar row the full width, under the icon as
                // well as the title.
                Grid.SetColumnSpan(barPanel, 3);
                barPanel.Orientation = Orientation.Horizontal;
                barPanel.Spacing = 6d;
                barPanel.Margin = new Thickness(0d, 2d, 0d, 0d);

                Border bar = new Border();
                ((ISupportInitialize)bar).BeginInit();
                barPanel.Children.Add(bar);
                context.PushParent(bar);
                bar.Classes.Add("полоса");
                // The width is bound rather than fixed, so the bar's length follows the source
                // value; Spacing keeps the caption 6 to its right.
                Привязать(context, bar, Layoutable.WidthProperty, CompiledAvaloniaXaml.XamlIlHelpers.СвойствоШириныПолосы());
                context.PopParent();
                ((ISupportInitialize)bar).EndInit();

                TextBlock captionText = new TextBlock();
                ((ISupportInitialize)captionText).BeginInit();
                barPanel.Children.Add(captionText);
                context.PushParent(captionText);
                Привязать(context, captionText, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.СвойствоПодписи());
                captionText.FontSize = 10.5;
                captionText.Classes.Add("тускло");
                captionText.VerticalAlignment = VerticalAlignment.Center;
                context.PopParent();
                ((ISupportInitialize)captionText).EndInit();

                // Closes barPanel and then rootGrid in reverse order of opening, leaving the
                // context's parent stack as it was at entry.
                context.PopParent();
                ((ISupportInitialize)barPanel).EndInit();
                context.PopParent();
                ((ISupportInitialize)rootGrid).EndInit();
                return rootGrid;
            }

            /// <summary>
            /// Binds one target property to one source property.
            /// </summary>
            private static void Привязать(CompiledAvaloniaXaml.XamlIlContext.Context<РазделПрогноза> context, AvaloniaObject target, AvaloniaProperty property, IPropertyInfo source) {
                // A single-step path read through the change-notification accessor, so the target
                // updates when the source raises PropertyChanged.
                CompiledBindingExtension extension = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(source, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                // ProvideValue reads the target property from the context, so it is set only for
                // this call and cleared afterwards to keep a stale value from reaching the next
                // control.
                context.ProvideTargetProperty = property;
                CompiledBinding binding = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                // With no explicit source, the compiled binding resolves against the target's data
                // context.
                target.Bind(property, binding);
            }
        }
    }
}
