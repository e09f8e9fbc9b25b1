/*
 * Builds the visual tree for one row as a five-column grid whose controls take their values from
 * the row's data context through bindings. The owning МастерВыписки instance is looked up from the
 * service provider so that checkbox clicks go to its ГалочкаСменилась handler. While Редактировать
 * is true, the checkbox is disabled and the date and subject texts get the "тускло" class. Column
 * 3 stacks two texts in one cell, and the second is shown only when НужнаСтатья is true.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CybeRio.App.Views;

public partial class МастерВыписки : UserControl
{
    private partial class XamlClosure_30
    {
        public static object Build_6(IServiceProvider param)
        {
            // The cast throws if the root object is not a МастерВыписки, because the click handler
            // below needs that instance.
            var root = (МастерВыписки)((IRootObjectProvider)param.GetService(typeof(IRootObjectProvider))!).RootObject;

            var grid = new Grid();
            var columnDefinitions = new ColumnDefinitions();
            // One Auto column, three fixed-pixel columns and one Star column: with a 600-pixel row
            // and a 20-pixel checkbox, the Star column gets 600 − 20 − 64 − 220 − 110 = 186
            // pixels.
            columnDefinitions.Add(new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)));
            columnDefinitions.Add(new ColumnDefinition(new GridLength(64.0, GridUnitType.Pixel)));
            columnDefinitions.Add(new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)));
            columnDefinitions.Add(new ColumnDefinition(new GridLength(220.0, GridUnitType.Pixel)));
            columnDefinitions.Add(new ColumnDefinition(new GridLength(110.0, GridUnitType.Pixel)));
            grid.ColumnDefinitions = columnDefinitions;
            grid.VerticalAlignment = VerticalAlignment.Center;

            var checkBox = new CheckBox();
            grid.Children.Add(checkBox);
            Grid.SetColumn(checkBox, 0);
            // TwoWay means that ticking the box writes the new value back to ВыбранаДляЗагрузки on
            // the data context.
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("ВыбранаДляЗагрузки") { Mode = BindingMode.TwoWay });
            checkBox.MinWidth = 0.0;
            checkBox.Margin = new Thickness(0.0, 0.0, 6.0, 0.0);
            // The leading "!" negates the bound value, so the checkbox is disabled exactly while
            // Редактировать is true.
            checkBox.Bind(InputElement.IsEnabledProperty, new Binding("!Редактировать"));
            // The last argument is false, so the handler is skipped if an earlier handler has
            // already marked Click as handled.
            checkBox.AddHandler(Button.ClickEvent, new EventHandler<RoutedEventArgs>(root.ГалочкаСменилась), RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
            ToolTip.SetTip(checkBox, "Брать ли эту операцию в загрузку");

            var dateText = new TextBlock();
            grid.Children.Add(dateText);
            Grid.SetColumn(dateText, 1);
            dateText.Bind(TextBlock.TextProperty, new Binding("Дата"));
            dateText.FontSize = 12.0;
            dateText.VerticalAlignment = VerticalAlignment.Center;
            // The class is added while Редактировать is true and removed when it turns false; the
            // subject text below follows the same rule.
            dateText.BindClass("тускло", new Binding("Редактировать"), null);

            var descriptionPanel = new StackPanel();
            grid.Children.Add(descriptionPanel);
            Grid.SetColumn(descriptionPanel, 2);
            descriptionPanel.VerticalAlignment = VerticalAlignment.Center;
            descriptionPanel.Margin = new Thickness(0.0, 0.0, 10.0, 0.0);

            var subjectText = new TextBlock();
            descriptionPanel.Children.Add(subjectText);
            subjectText.Bind(TextBlock.TextProperty, new Binding("ОбъектВыписки"));
            subjectText.FontSize = 12.5;
            subjectText.TextTrimming = TextTrimming.CharacterEllipsis;
            subjectText.BindClass("тускло", new Binding("Редактировать"), null);

            var accountText = new TextBlock();
            descriptionPanel.Children.Add(accountText);
            accountText.Bind(TextBlock.TextProperty, new Binding("ИмяСчётаВыписки"));
            accountText.FontSize = 10.5;
            // Unlike the date and subject, this line carries "тускло" all the time, not just in
            // edit mode.
            accountText.Classes.Add("тускло");
            accountText.TextTrimming = TextTrimming.CharacterEllipsis;
            accountText.Bind(Visual.IsVisibleProperty, new Binding("РажСуммаВернаСправке"));

            // A plain Panel overlays its children, so both texts share one cell and can be drawn
            // over each other.
            var categoryPanel = new Panel();
            grid.Children.Add(categoryPanel);
            Grid.SetColumn(categoryPanel, 3);
            categoryPanel.VerticalAlignment = VerticalAlignment.Center;
            categoryPanel.Margin = new Thickness(0.0, 0.0, 10.0, 0.0);

            var categoryText = new TextBlock();
            categoryPanel.Children.Add(categoryText);
            categoryText.Bind(TextBlock.TextProperty, new Binding("РажСчёт"));
            categoryText.FontSize = 12.0;
            categoryText.TextTrimming = TextTrimming.CharacterEllipsis;
            // DynamicResourceExtension keeps the brush in step if the "Акцент" resource changes at
            // runtime.
            categoryText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Акцент"));

            var missingCategoryText = new TextBlock();
            categoryPanel.Children.Add(missingCategoryText);
            missingCategoryText.Text = "нужна статья";
            missingCategoryText.FontSize = 12.0;
            missingCategoryText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Минус"));
            // Only this text's visibility is bound; the category text above stays visible
            // underneath it.
            missingCategoryText.Bind(Visual.IsVisibleProperty, new Binding("НужнаСтатья"));

            var amountText = new TextBlock();
            grid.Children.Add(amountText);
            Grid.SetColumn(amountText, 4);
            amountText.Bind(TextBlock.TextProperty, new Binding("Сумма"));
            amountText.FontSize = 12.5;
            amountText.VerticalAlignment = VerticalAlignment.Center;
            amountText.HorizontalAlignment = HorizontalAlignment.Right;
            // The families are tried in order, with the generic monospace as the final fallback,
            // so the digits line up from row to row.
            amountText.FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace");
            amountText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Минус"));
            // The "приход" class follows ЭтоПриход, while the foreground comes from the "Минус"
            // resource set above.
            amountText.BindClass("приход", new Binding("ЭтоПриход"), null);

            return grid;
        }
    }
}
