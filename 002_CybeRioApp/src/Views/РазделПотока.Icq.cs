/*
 * Builds in code the row template for the stream section. Its data template lays out each
 * СтрокаПотока item as a rounded bar 32 pixels high, with a name column followed by numeric
 * columns bound to the item's properties, and a separate bare comment text block. Every call of
 * the template factory builds a new control tree. The static entry point passes the control to icj
 * when that is set, and otherwise to icp.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделПотока : UserControl
{
    /// <summary>
    /// When icj is set, it takes over and icp is skipped. Otherwise icp gets a root service
    /// provider created with no parent.
    /// </summary>
    private static void icq(РазделПотока control)
    {
        if (icj != null)
        {
            icj(control);
            return;
        }
        icp(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), control);
    }

    private partial class XamlClosure_60
    {
        public static object Build_1(IServiceProvider serviceProvider)
        {
            // Both template arguments are ignored, so Build_2 builds a new tree for every item the
            // list asks for.
            return new FuncDataTemplate<СтрокаПотока>((_, _) => (Control)Build_2(serviceProvider));
        }

        public static object Build_2(IServiceProvider _)
        {
            var рамка = new Border
            {
                Height = 32D,
                Padding = new Thickness(8D, 0D, 8D, 0D),
            };
            // Binding to the resource observable, instead of reading the resource once, keeps the
            // background in step if the resource changes.
            рамка.Bind(Border.BackgroundProperty, рамка.GetResourceObservable("ФонГруппы"));
            рамка.Margin = new Thickness(0D, 0D, 0D, 2D);
            рамка.CornerRadius = new CornerRadius(4D, 4D, 4D, 4D);

            // Fixed columns take 140+140+140+90+28 = 538 pixels. A 700-pixel row leaves 684 after
            // padding, so the name column gets 146.
            var сетка = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1D, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(140D, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(140D, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(140D, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(90D, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(28D, GridUnitType.Pixel))
                },
                VerticalAlignment = VerticalAlignment.Center
            };
            рамка.Child = сетка;

            var описание = new Run
            {
                [!Run.TextProperty] = new Binding("ОписаниеПериода"),
                FontSize = 11D,
                FontWeight = FontWeight.Normal
            };
            описание.Bind(TextElement.ForegroundProperty, описание.GetResourceObservable("ТекстТусклый"));

            // With no Grid.Column set, this block sits in column 0. The trailing ellipsis cuts
            // from the end, so the dimmed description is lost before the name.
            сетка.Children.Add(new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Inlines =
                {
                    new Run { [!Run.TextProperty] = new Binding("Имя") },
                    new Run { Text = "  " },
                    описание
                }
            });

            // The число and сумма classes are hooks for style selectors and are shared by all
            // three sum columns.
            сетка.Children.Add(new TextBlock
            {
                [Grid.ColumnProperty] = 1,
                [!TextBlock.TextProperty] = new Binding("СуммаИнициируемых"),
                Classes = { "число", "сумма" },
                FontWeight = FontWeight.SemiBold
            });

            сетка.Children.Add(new TextBlock
            {
                [Grid.ColumnProperty] = 2,
                [!TextBlock.TextProperty] = new Binding("СуммаПринятых"),
                Classes = { "число", "сумма" },
                FontWeight = FontWeight.SemiBold
            });

            var отклонённые = new TextBlock
            {
                [Grid.ColumnProperty] = 3,
                [!TextBlock.TextProperty] = new Binding("СуммаОтклонённых"),
                FontWeight = FontWeight.SemiBold,
                Classes = { "число", "сумма" }
            };
            // The минус class follows the ИсходноПоказатель value as it changes. The duplicates
            // column takes the same flag but lacks сумма.
            отклонённые.BindClass("минус", new Binding("ИсходноПоказатель"), null);
            сетка.Children.Add(отклонённые);

            var дубли = new TextBlock
            {
                [Grid.ColumnProperty] = 4,
                [!TextBlock.TextProperty] = new Binding("СуммаДублей"),
                Classes = { "число" }
            };
            дубли.BindClass("минус", new Binding("ИсходноПоказатель"), null);
            сетка.Children.Add(дубли);

            return рамка;
        }

        /// <summary>
        /// Builds a plain text block that shows ТекстКомментария from its data context.
        /// </summary>
        public static object Build_3(IServiceProvider _)
        {
            return new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("ТекстКомментария")
            };
        }
    }
}
