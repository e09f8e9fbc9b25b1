/*
 * Builds three control templates in code for this window, each as a FuncControlTemplate whose
 * lambda creates a fresh visual tree for every control it is applied to. Named parts are
 * registered in the template's name scope so styles and code can reach them by name. Fixed
 * defaults are set at Template priority. Several brushes are instead bound by resource key through
 * СвязатьРесурс, so they follow resource changes. Two templates build a row with a hidden accent
 * stripe and a bordered card with a hidden check mark, and the third is a bare presenter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CybeRio.App.Views
{
    public partial class ОкноНовойБазы : Window
    {
        /// <summary>
        /// Immutable brush shared by every instance of the templates below, so one object can sit
        /// in many visual trees at once.
        /// </summary>
        private static readonly IBrush Прозрачный = new ImmutableSolidColorBrush(16777215u);

        /// <summary>
        /// Binds the property to a resource found by key from the element's position in the tree,
        /// so the value updates when the resource changes or the element is attached.
        /// </summary>
        private static void СвязатьРесурс(StyledElement элемент, AvaloniaProperty свойство, string ключ)
        {
            элемент.Bind(свойство, элемент.GetResourceObservable(ключ));
        }

        private static FuncControlTemplate ШаблонПункта()
        {
            // The lambda runs once per templated control; владелец is not used, and имена is the
            // name scope that named parts go into.
            return new FuncControlTemplate((владелец, имена) =>
            {
                var фон = new Border { Name = "фон" };
                имена.Register("фон", фон);
                // Template-priority values give way to local values and to style setters with
                // state triggers, so such styles can recolour the row.
                фон.SetValue(Border.BackgroundProperty, Прозрачный, BindingPriority.Template);
                фон.SetValue(Border.CornerRadiusProperty, new CornerRadius(7d), BindingPriority.Template);
                фон.SetValue(Layoutable.MarginProperty, new Thickness(0d, 1d, 0d, 1d), BindingPriority.Template);

                var сетка = new Grid();
                фон.Child = сетка;
                // The first column is a fixed 3 pixels for the marker stripe, and the rest of the
                // width goes to the content.
                сетка.ColumnDefinitions = new ColumnDefinitions("3,*");

                // Without a Grid.Column value, the stripe sits in column 0.
                var метка = new Border { Name = "метка" };
                сетка.Children.Add(метка);
                имена.Register("метка", метка);
                СвязатьРесурс(метка, Border.BackgroundProperty, "Акцент");
                метка.SetValue(Border.CornerRadiusProperty, new CornerRadius(2d), BindingPriority.Template);
                // Hidden by default, so the stripe appears only when a higher-priority value turns
                // it on.
                метка.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

                var содержимое = new ContentPresenter();
                сетка.Children.Add(содержимое);
                содержимое.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
                // Forwards the templated control's Content into the presenter.
                содержимое.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                содержимое.SetValue(ContentPresenter.PaddingProperty, new Thickness(9d, 7d, 8d, 7d), BindingPriority.Template);

                return фон;
            });
        }

        private static FuncControlTemplate ШаблонВарианта()
        {
            return new FuncControlTemplate((владелец, имена) =>
            {
                var рамка = new Border { Name = "рамка" };
                имена.Register("рамка", рамка);
                СвязатьРесурс(рамка, Border.BackgroundProperty, "ФонПанели");
                СвязатьРесурс(рамка, Border.BorderBrushProperty, "Черта");
                рамка.SetValue(Border.BorderThicknessProperty, new Thickness(1d), BindingPriority.Template);
                рамка.SetValue(Border.CornerRadiusProperty, new CornerRadius(9d), BindingPriority.Template);
                рамка.SetValue(Decorator.PaddingProperty, new Thickness(14d, 12d, 14d, 12d), BindingPriority.Template);

                var сетка = new Grid();
                рамка.Child = сетка;
                // The check circle's Auto column measures 10 margin plus 18 width, so 28 pixels,
                // and the content gets the remaining width.
                сетка.ColumnDefinitions = new ColumnDefinitions("*,Auto");

                var содержимое = new ContentPresenter();
                сетка.Children.Add(содержимое);
                содержимое.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));

                var отметка = new Border { Name = "отметка" };
                сетка.Children.Add(отметка);
                имена.Register("отметка", отметка);
                отметка.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
                отметка.SetValue(Layoutable.WidthProperty, 18d, BindingPriority.Template);
                отметка.SetValue(Layoutable.HeightProperty, 18d, BindingPriority.Template);
                // A radius of half the 18-pixel size makes the border a circle.
                отметка.SetValue(Border.CornerRadiusProperty, new CornerRadius(9d), BindingPriority.Template);
                отметка.SetValue(Layoutable.MarginProperty, new Thickness(10d, 1d, 0d, 0d), BindingPriority.Template);
                // Top alignment keeps the circle level with the first line of content when that
                // content wraps.
                отметка.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
                отметка.SetValue(Border.BorderThicknessProperty, new Thickness(1.5), BindingPriority.Template);
                СвязатьРесурс(отметка, Border.BorderBrushProperty, "ТекстСлабый");

                var галка = new TextBlock { Name = "галка" };
                отметка.Child = галка;
                имена.Register("галка", галка);
                галка.SetValue(TextBlock.TextProperty, "✓", BindingPriority.Template);
                галка.SetValue(TextBlock.FontSizeProperty, 11d, BindingPriority.Template);
                галка.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                галка.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                СвязатьРесурс(галка, TextBlock.ForegroundProperty, "ФонПанели");
                // The check glyph starts hidden and needs an overriding value to show.
                галка.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

                return рамка;
            });
        }

        private static FuncControlTemplate ШаблонСодержимого()
        {
            return new FuncControlTemplate((владелец, имена) =>
            {
                // The presenter is the entire tree, with no border or padding of its own.
                var содержимое = new ContentPresenter();
                содержимое.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                содержимое.SetValue(ContentPresenter.BackgroundProperty, Прозрачный, BindingPriority.Template);
                // Forwards the templated control's FontSize so the content takes that size.
                содержимое.Bind(ContentPresenter.FontSizeProperty, new TemplateBinding(TemplatedControl.FontSizeProperty));
                return содержимое;
            });
        }
    }
}
