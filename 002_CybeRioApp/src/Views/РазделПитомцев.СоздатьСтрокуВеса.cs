/*
 * Builds one row of the pet weight list and removes a record when its button is clicked. The row
 * is a grid whose date, weight and change texts bind to the row's data context. The button's Tag
 * also binds to that context, so the click handler can find which record to delete by its Ид and
 * then call Перечитать on the model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

public partial class РазделПитомцев : UserControl
{
    private Control СоздатьСтрокуВеса()
    {
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("84,*,Auto,26"),
            Margin = new Thickness(0, 2, 0, 2)
        };

        var дата = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(дата, 0);
        дата.Bind(TextBlock.TextProperty, new Binding("Дата"));
        строка.Children.Add(дата);

        var вес = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Grid.SetColumn(вес, 1);
        вес.Bind(TextBlock.TextProperty, new Binding("Вес"));
        вес.Classes.Add("число");
        строка.Children.Add(вес);

        var изменение = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(изменение, 2);
        изменение.Bind(TextBlock.TextProperty, new Binding("Изменение"));
        изменение.Classes.Add("тускло");
        строка.Children.Add(изменение);

        var убрать = new Button
        {
            Content = "✕",
            Padding = new Thickness(0),
            Width = 22,
            Height = 22,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        Grid.SetColumn(убрать, 3);
        убрать.Click += УбратьВес;
        // A Binding with no path binds to the whole data context, which УбратьВес reads back as a
        // СтрокаВеса.
        убрать.Bind(Control.TagProperty, new Binding());
        ToolTip.SetTip(убрать, "Убрать эту запись веса");
        строка.Children.Add(убрать);

        return строка;
    }

    /// <summary>Убрать запись веса, чья кнопка нажата.</summary>
    private void УбратьВес(object? о, Avalonia.Interactivity.RoutedEventArgs а)
    {
        // Does nothing if the sender's Tag is not a СтрокаВеса or Модель is null.
        if ((о as Control)?.Tag is not CybeRio.App.ViewModels.СтрокаВеса вес || Модель is not { } модель) return;
        using (var база = модель.СоздатьКонтекст())
            база.ВесПитомцев.Where(в => в.Ид == вес.Ид).ExecuteDelete();
        модель.Перечитать();
    }
}
