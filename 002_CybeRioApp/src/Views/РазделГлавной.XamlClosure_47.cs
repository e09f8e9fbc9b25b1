/*
 * Builds one tile in code: a Button holding a StackPanel with a title, an optional picture, a fill
 * bar and two amount lines. Each is bound by property name to the tile's DataContext. Bound
 * booleans switch style classes on the Button and the remainder text. Brushes come from dynamic
 * resources, so they follow later resource changes. The finished Button is returned as the tree's
 * root.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views
{
    public partial class РазделГлавной : UserControl
    {
        private partial class XamlClosure_47
        {
            /// <summary>
            /// Each call creates a fresh, independent tree, and its bindings resolve once the
            /// Button receives a DataContext.
            /// </summary>
            public static object Build_24(IServiceProvider serviceProvider)
            {
                var плитка = new Button();
                плитка.Classes.Add("плитка");
                // BindClass adds the class while the bound value is true and removes it when
                // false.
                плитка.BindClass("цель", new Binding("ЭтоЦель"), null);
                плитка.BindClass("широкая", new Binding("Широкая"), null);
                // Tag carries the bound Ид value, so code that gets the Button can tell the tiles
                // apart.
                плитка.Bind(Control.TagProperty, new Binding("Ид"));
                ToolTip.SetTip(плитка, "Изменить или убрать — щелчком");

                var панель = new StackPanel
                {
                    Spacing = 10d
                };
                плитка.Content = панель;

                var заголовок = new TextBlock();
                заголовок.Bind(TextBlock.TextProperty, new Binding("Название")
                {
                    Converter = Верхний.Регистр
                });
                заголовок.Classes.Add("заголовокПлитки");
                панель.Children.Add(заголовок);

                var рамкаКартинки = new Border
                {
                    Height = 96d,
                    CornerRadius = new CornerRadius(7d),
                    ClipToBounds = true,
                    BorderThickness = new Thickness(1d)
                };
                // DynamicResourceExtension looks up the key at runtime and updates the brush if
                // the resource is replaced.
                рамкаКартинки.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("Черта"));
                рамкаКартинки.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ФонГруппы"));
                // When ЕстьКартинка is false the frame and its image are hidden, so the 96-unit
                // gap disappears.
                рамкаКартинки.Bind(Visual.IsVisibleProperty, new Binding("ЕстьКартинка"));
                панель.Children.Add(рамкаКартинки);

                // UniformToFill keeps the aspect ratio while covering the frame, and the frame's
                // ClipToBounds crops the overflow.
                var картинка = new Image
                {
                    Stretch = Stretch.UniformToFill
                };
                картинка.Bind(Image.SourceProperty, new Binding("Картинка"));
                рамкаКартинки.Child = картинка;

                var полоса = new Border
                {
                    Height = 10d,
                    CornerRadius = new CornerRadius(5d)
                };
                полоса.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ФонГруппы"));
                панель.Children.Add(полоса);

                // The origin (0, 0.5) anchors any scaling at the left edge, so the bar shrinks
                // toward the left rather than the centre.
                var заполнение = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    CornerRadius = new CornerRadius(5d),
                    RenderTransformOrigin = new RelativePoint(0d, 0.5, RelativeUnit.Relative)
                };
                заполнение.Bind(Border.BackgroundProperty, new DynamicResourceExtension("Акцент"));
                // A render transform leaves layout untouched, so the strip keeps its full width
                // whatever Доли.Масштаб returns.
                заполнение.Bind(Visual.RenderTransformProperty, new Binding("Доля")
                {
                    Converter = Доли.Масштаб
                });
                полоса.Child = заполнение;

                var сумма = new TextBlock
                {
                    FontSize = 14d,
                    FontWeight = FontWeight.SemiBold
                };
                сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
                сумма.Classes.Add("сумма");
                панель.Children.Add(сумма);

                var остаток = new TextBlock
                {
                    FontSize = 12d,
                    TextWrapping = TextWrapping.Wrap
                };
                остаток.Bind(TextBlock.TextProperty, new Binding("Остаток"));
                остаток.Classes.Add("сумма");
                // The negated binding makes тускло and приход mutually exclusive, and минус is
                // applied independently of both.
                остаток.BindClass("тускло", new Binding("!Приход"), null);
                остаток.BindClass("приход", new Binding("Приход"), null);
                остаток.BindClass("минус", new Binding("ВМинусе"), null);
                панель.Children.Add(остаток);

                return плитка;
            }
        }
    }
}
