/*
 * Builds one row of the runs list as a four-column grid whose cells take their values from
 * bindings to the row's data context, so one call serves any item. The cancel button holds that
 * item in its Tag and sends clicks to ОтменитьЗапуск.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.Core.Models;
using CybeRio.Data;
using CybeRio.Data.Repositories;
using System.Text.Json;

namespace CybeRio.App.Views;

public partial class РазделСценариев
{
    // Строка списка запусков: дата, описание, число записей и кнопка отмены запуска.
    private Control СоздатьСтрокуЗапуска()
    {
        // The 90-wide columns fix the date and count positions, the star column gives the
        // description the remaining width, and Auto fits the button.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("90,*,90,Auto"),
            Margin = new Thickness(0, 2, 0, 2),
            ColumnSpacing = 8
        };

        var дата = new TextBlock
        {
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The format pads day and month to two digits and prints a four-digit year.
        дата.Bind(TextBlock.TextProperty, new Binding("Дата") { StringFormat = "{0:dd.MM.yyyy}" });
        Grid.SetColumn(дата, 0);
        сетка.Children.Add(дата);

        // Ellipsis trimming keeps long descriptions inside the star column.
        var описание = new TextBlock
        {
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        описание.Classes.Add("тускло");
        описание.Bind(TextBlock.TextProperty, new Binding("Описание"));
        Grid.SetColumn(описание, 1);
        сетка.Children.Add(описание);

        var записей = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        записей.Classes.Add("тускло");
        // A count of 12 shows as "записей: 12".
        записей.Bind(TextBlock.TextProperty, new Binding("ЧислоЗаписей") { StringFormat = "записей: {0}" });
        Grid.SetColumn(записей, 2);
        сетка.Children.Add(записей);

        var отменить = new Button
        {
            Content = "Отменить запуск"
        };
        отменить.Classes.Add("мини");
        отменить.Click += ОтменитьЗапуск;
        // A Binding without a path binds the whole data context, so Tag holds this row's item.
        отменить.Bind(Control.TagProperty, new Binding());
        ToolTip.SetTip(отменить, "Удалить все записи этого запуска разом");
        Grid.SetColumn(отменить, 3);
        сетка.Children.Add(отменить);

        return сетка;
    }
}
