/*
 * Builds the visual template for one offspring row in the pets section: a two-column grid with a
 * summary on the left and a "⋯" button on the right that opens a status menu. Everything the row
 * shows comes from bindings to its data context (Имя, Подробности, Когда and the flags Выбыл,
 * Скоро, Пора), so the row keeps no state of its own. The row and each menu item put the bound
 * Запись in their Tag. Menu entries come from ПунктСтатуса, which also attaches the click handler
 * and sizes and colours each icon.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Питомцы питомника. Выбытие — статусы («бронь»/«продан»/«оставлен»).</summary>
public partial class РазделПитомцев : UserControl
{
    /// <summary>Строка детёныша: имя и подробности, срок, меню статусов.</summary>
    private Control СтрокаДетёныша()
    {
        // A brush with zero alpha is invisible but still hit-testable, so a double tap on the
        // empty space between the texts also reaches the row.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 3, 0, 3),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
        };
        // The row's Tag follows the current Запись of its data context.
        строка.Bind(TagProperty, new Binding("Запись"));
        строка.DoubleTapped += ДетёнышДвойнойЩелчок;
        ToolTip.SetTip(строка, "Двойной щелчок — карточка: имя, пол, окрас, фото");

        var сводка = new StackPanel();
        Grid.SetColumn(сводка, 0);
        // The "выбыл" style class is on only while Выбыл is true, so styles can mark departed
        // offspring.
        сводка.BindClass("выбыл", new Binding("Выбыл"), null);
        строка.Children.Add(сводка);

        var заголовок = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        сводка.Children.Add(заголовок);

        var имя = new TextBlock { FontSize = 12.5, FontWeight = FontWeight.SemiBold };
        имя.Bind(TextBlock.TextProperty, new Binding("Имя"));
        заголовок.Children.Add(имя);

        var подробности = new TextBlock { FontSize = 11.5, VerticalAlignment = VerticalAlignment.Center };
        подробности.Bind(TextBlock.TextProperty, new Binding("Подробности"));
        подробности.Classes.Add("тускло");
        заголовок.Children.Add(подробности);

        var когда = new TextBlock { TextWrapping = TextWrapping.Wrap };
        когда.Bind(TextBlock.TextProperty, new Binding("Когда"));
        когда.Classes.Add("когда");
        // Скоро and Пора each toggle their own class independently; both may be on at once.
        когда.BindClass("скоро", new Binding("Скоро"), null);
        когда.BindClass("пора", new Binding("Пора"), null);
        сводка.Children.Add(когда);

        var меню = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        меню.Items.Add(ПунктСтатуса("Бронь…", Забронировать, new Значок { Что = Значки.Замок }));
        меню.Items.Add(ПунктСтатуса("Продан…", Продан, new Значок { Что = Значки.Дело.Продажа }));
        меню.Items.Add(ПунктСтатуса("Оставлен себе", Оставить, new Значок { Что = Значки.Рельса.Главная }));
        меню.Items.Add(ПунктСтатуса("Свободен", Освободить, new Значок { Что = Значки.Действия.Отменить }));
        меню.Items.Add(ПунктСтатуса("Изменить…", ИзменитьДетёныша, new Значок { Что = Значки.Действия.Правка }));
        меню.Items.Add(ПунктСтатуса("Нет с нами", ДетёнышНетСНами, new Значок { Что = Значки.Действия.Архив }));

        var действия = new Button
        {
            Content = "⋯",
            Padding = new Thickness(6, 0, 6, 0),
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Flyout = меню
        };
        Grid.SetColumn(действия, 1);
        ToolTip.SetTip(действия, "Бронь, продан, оставлен");
        строка.Children.Add(действия);

        return строка;
    }

    /// <summary>
    /// Binds the item's Tag to Запись from the item's own data context.
    /// </summary>
    private static MenuItem ПунктСтатуса(string заголовок, EventHandler<RoutedEventArgs> щелчок, Значок значок)
    {
        var пункт = new MenuItem { Header = заголовок, Icon = значок };
        пункт.Click += щелчок;
        пункт.Bind(TagProperty, new Binding("Запись"));
        значок.Размер = 14;
        // The icon brush tracks the "Текст" resource through an observable, so it updates whenever
        // that resource changes.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("Текст"));
        return пункт;
    }
}
