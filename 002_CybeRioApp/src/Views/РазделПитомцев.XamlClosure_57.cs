/*
 * Builds the row templates for the РазделПитомцев view. Build_7 and Build_9 each return a
 * four-column grid with a date, a description, an amount and a small remove button. Build_8
 * returns one wrapping line of text. Every builder first makes a context from the service
 * provider, then sets its root as IntermediateRoot, and does all its construction between
 * BeginInit and EndInit. All bindings go through Привязка, and ОформитьКнопкуУдаления gives both
 * remove buttons the same look.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CompiledAvaloniaXaml;

namespace CybeRio.App.Views;

public partial class РазделПитомцев : UserControl
{
    private partial class XamlClosure_57
    {
        /// <summary>
        /// The grid becomes IntermediateRoot before anything is added, so any binding made during
        /// construction resolves against this row's context.
        /// </summary>
        public static object Build_7(IServiceProvider serviceProvider)
        {
            var ctx = CreateContext(serviceProvider);
            var grid = new Grid();
            ctx.IntermediateRoot = grid;
            grid.BeginInit();
            // Column widths are 84 px for the date, star for the description (it takes the width
            // left over), Auto for the amount and 26 px for the 22 px button, which leaves 4 px of
            // slack.
            grid.ColumnDefinitions = new ColumnDefinitions("84,*,Auto,26");
            grid.Margin = new Thickness(0, 2, 0, 2);

            var дата = new TextBlock();
            grid.Children.Add(дата);
            Grid.SetColumn(дата, 0);
            дата.Bind(TextBlock.TextProperty, Привязка(ctx, TextBlock.TextProperty, XamlIlHelpers.akxd()));
            дата.FontSize = 12;
            дата.VerticalAlignment = VerticalAlignment.Center;

            var описание = new TextBlock();
            grid.Children.Add(описание);
            Grid.SetColumn(описание, 1);
            описание.Bind(TextBlock.TextProperty, Привязка(ctx, TextBlock.TextProperty, XamlIlHelpers.akxg()));
            описание.FontSize = 12.5;
            // Because the description sits in the star column, text wider than the space left is
            // cut and ends with an ellipsis instead of pushing the amount aside.
            описание.TextTrimming = TextTrimming.CharacterEllipsis;
            описание.VerticalAlignment = VerticalAlignment.Center;

            var сумма = new TextBlock();
            grid.Children.Add(сумма);
            Grid.SetColumn(сумма, 2);
            сумма.Bind(TextBlock.TextProperty, Привязка(ctx, TextBlock.TextProperty, XamlIlHelpers.akxj()));
            сумма.Classes.Add("число");

            var кнопка = new Button();
            grid.Children.Add(кнопка);
            Grid.SetColumn(кнопка, 3);
            кнопка.Content = "✕";
            // Every row hands its clicks to the same method on the root view, while each button
            // gets its own Tag through the binding on the next line.
            кнопка.AddHandler(Button.ClickEvent, ctx.RootObject.УбратьЗанятие, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            кнопка.Bind(Control.TagProperty, Привязка(ctx, Control.TagProperty, XamlIlHelpers.akxm()));
            ОформитьКнопкуУдаления(кнопка, "Убрать занятие");

            // EndInit comes after all children and bindings are in place, so the grid settles once
            // with the full row.
            grid.EndInit();
            return grid;
        }

        /// <summary>
        /// Passing a null path binds Text to the data context object itself rather than to one of
        /// its properties.
        /// </summary>
        public static object Build_8(IServiceProvider serviceProvider)
        {
            var ctx = CreateContext(serviceProvider);
            var text = new TextBlock();
            ctx.IntermediateRoot = text;
            text.BeginInit();
            text.Bind(TextBlock.TextProperty, Привязка(ctx, TextBlock.TextProperty, null));
            text.FontSize = 12;
            text.TextWrapping = TextWrapping.Wrap;
            text.Margin = new Thickness(0, 1, 0, 1);
            text.EndInit();
            return text;
        }

        public static object Build_9(IServiceProvider serviceProvider)
        {
            var ctx = CreateContext(serviceProvider);
            var grid = new Grid();
            ctx.IntermediateRoot = grid;
            grid.BeginInit();
            // Uses the same column layout and margins as Build_7.
            grid.ColumnDefinitions = new ColumnDefinitions("84,*,Auto,26");
            grid.Margin = new Thickness(0, 2, 0, 2);

            var дата = new TextBlock();
            grid.Children.Add(дата);
            Grid.SetColumn(дата, 0);
            дата.Bind(TextBlock.TextProperty, Привязка(ctx, TextBlock.TextProperty, XamlIlHelpers.akyc()));
            дата.FontSize = 12;
            дата.VerticalAlignment = VerticalAlignment.Center;

            var описание = new TextBlock();
            grid.Children.Add(описание);
            Grid.SetColumn(описание, 1);
            описание.FontSize = 12.5;
            описание.TextTrimming = TextTrimming.CharacterEllipsis;
            описание.VerticalAlignment = VerticalAlignment.Center;

            // The description is built from two bound runs joined by a literal separator, for
            // example "A · B". Trimming applies to the whole line.
            var первая = new Run();
            первая.Bind(Run.TextProperty, Привязка(ctx, Run.TextProperty, XamlIlHelpers.akyf()));
            описание.Inlines!.Add(первая);

            var разделитель = new Run { Text = " · " };
            описание.Inlines!.Add(разделитель);

            var вторая = new Run();
            вторая.Bind(Run.TextProperty, Привязка(ctx, Run.TextProperty, XamlIlHelpers.akyi()));
            описание.Inlines!.Add(вторая);

            var сумма = new TextBlock();
            grid.Children.Add(сумма);
            Grid.SetColumn(сумма, 2);
            сумма.Bind(TextBlock.TextProperty, Привязка(ctx, TextBlock.TextProperty, XamlIlHelpers.akyl()));
            сумма.Classes.Add("число");

            var кнопка = new Button();
            grid.Children.Add(кнопка);
            Grid.SetColumn(кнопка, 3);
            кнопка.Content = "✕";
            кнопка.AddHandler(Button.ClickEvent, ctx.RootObject.УбратьПродукцию, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            кнопка.Bind(Control.TagProperty, Привязка(ctx, Control.TagProperty, XamlIlHelpers.akyo()));
            ОформитьКнопкуУдаления(кнопка, "Убрать запись");

            grid.EndInit();
            return grid;
        }

        private static void ОформитьКнопкуУдаления(Button кнопка, string подсказка)
        {
            кнопка.Padding = new Thickness(0);
            кнопка.Width = 22;
            кнопка.Height = 22;
            // The alpha byte is 0, so the brush is fully transparent white. The button stays
            // invisible against the row but still has a brush rather than none.
            кнопка.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            кнопка.BorderThickness = new Thickness(0);
            кнопка.FontSize = 11;
            кнопка.HorizontalAlignment = HorizontalAlignment.Right;
            ToolTip.SetTip(кнопка, подсказка);
        }

        /// <summary>
        /// With a null path, Привязка makes a binding with no path. Otherwise it makes a one-step
        /// path read through a property-change accessor, so the target updates when the source
        /// raises PropertyChanged.
        /// </summary>
        private static BindingBase Привязка(XamlIlContext.Context<РазделПитомцев> ctx, AvaloniaProperty свойство, IPropertyInfo? путь)
        {
            var extension = путь == null
                ? new CompiledBindingExtension()
                : new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(путь, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
            // ProvideValue reads the target property from the context, so it has to be set just
            // before the call and cleared right after. Otherwise the next binding made on the same
            // context would see a stale target.
            ctx.ProvideTargetProperty = свойство;
            var binding = extension.ProvideValue(ctx);
            ctx.ProvideTargetProperty = null;
            return binding;
        }
    }
}
