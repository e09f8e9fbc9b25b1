/*
 * Builds in code the row template for a deadline list on the family tab, and forwards row actions
 * to the application window. Each row is a grid holding an icon, the title with its date, a
 * "Done…" button and a "⋯" button with a menu. The row, both buttons and every menu item bind
 * their Tag to the row item's "Срок" value. Each handler reads the Обязательство back from the
 * sender's Tag, takes this view's DataContext as ОкноПриложения and calls the matching window
 * method. If either cast fails, the handler does nothing.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.Services;
using CybeRio.App.ViewModels;
using CybeRio.Core.Entities;

namespace CybeRio.App.Views;

/// <summary>Вкладка «Семья»: люди с адресами по месяцам, сроки и календарь месячного бюджета.</summary>
public partial class РазделСемьи : UserControl
{
    public РазделСемьи()
    {
        AvaloniaXamlLoader.Load(this);
    }

    // Строка срока: значок, название с датой, кнопка «Сделано…» и меню действий.
    private IDataTemplate ШаблонСтрокиСрока => new FuncDataTemplate<object>((_, _) => СтрокаСрока());

    // Панель, раскладывающая элементы в строку с переносом.
    private static ITemplate<Panel?> ПанельВСтроку =>
        new FuncTemplate<Panel?>(() => new WrapPanel { Orientation = Orientation.Horizontal });

    private Control СтрокаСрока()
    {
        // The columns are a 22-pixel icon, a title that takes the remaining width, and two
        // auto-sized buttons. The transparent background makes empty parts of the row
        // hit-testable, so a double tap anywhere on the row reaches СрокДвойнойЩелчок.
        var строка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("22,*,Auto,Auto"),
            Margin = new Thickness(0, 2, 0, 2),
            Background = Brushes.Transparent,
        };
        строка.Bind(Control.TagProperty, new Binding("Срок"));
        строка.DoubleTapped += СрокДвойнойЩелчок;

        var значок = new Значок { Размер = 14, VerticalAlignment = VerticalAlignment.Center };
        значок.Bind(Значок.ЧтоProperty, new Binding("Значок"));
        // The brush comes from a resource observable, so the icon follows changes to the
        // "ТекстТусклый" resource instead of keeping a single snapshot.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable("ТекстТусклый"));
        строка.Children.Add(значок);

        var название = new TextBlock { FontSize = 13, TextTrimming = TextTrimming.CharacterEllipsis };
        название.Bind(TextBlock.TextProperty, new Binding("Название"));

        var когда = new TextBlock();
        когда.Bind(TextBlock.TextProperty, new Binding("Когда"));
        когда.Classes.Add("когда");
        // The "скоро" and "пора" style classes are switched on and off by the item's Скоро and
        // Пора values, so styles can colour the date by urgency.
        когда.BindClass("скоро", new Binding("Скоро"), null!);
        когда.BindClass("пора", new Binding("Пора"), null!);

        var текст = new StackPanel();
        текст.Children.Add(название);
        текст.Children.Add(когда);
        Grid.SetColumn(текст, 1);
        строка.Children.Add(текст);

        var сделано = new Button
        {
            Content = "Сделано…",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0),
        };
        Grid.SetColumn(сделано, 2);
        сделано.Classes.Add("мелкая");
        // Tag carries the deadline that ОтметитьСрок needs, because that handler sees only the
        // sender, not the row.
        сделано.Bind(Control.TagProperty, new Binding("Срок"));
        сделано.Click += ОтметитьСрок;
        строка.Children.Add(сделано);

        var ещё = new Button
        {
            Content = "⋯",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 0, 0),
        };
        Grid.SetColumn(ещё, 3);
        ещё.Classes.Add("мелкая");
        ещё.Bind(Control.TagProperty, new Binding("Срок"));
        ToolTip.SetTip(ещё, "Изменить, в архив, удалить");
        var меню = new MenuFlyout();
        меню.Items.Add(ПунктСрока("Изменить…", Значки.Действия.Правка, "Текст", ИзменитьСрок));
        меню.Items.Add(ПунктСрока("В архив", Значки.Действия.Архив, "Текст", СрокВАрхив));
        меню.Items.Add(ПунктСрока("Удалить…", Значки.Действия.Удаление, "Минус", УдалитьСрок));
        ещё.Flyout = меню;
        строка.Children.Add(ещё);

        return строка;
    }

    /// <summary>
    /// Every menu item binds its own Tag, because the handlers cast the MenuItem sender rather than
    /// the "⋯" button. The кисть argument names the resource used for the icon's colour.
    /// </summary>
    private static MenuItem ПунктСрока(string заголовок, ViewModels.Значок что, string кисть, EventHandler<RoutedEventArgs> действие)
    {
        var значок = new Значок { Размер = 14, Что = что };
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable(кисть));
        var пункт = new MenuItem { Header = заголовок, Icon = значок };
        пункт.Bind(Control.TagProperty, new Binding("Срок"));
        пункт.Click += действие;
        return пункт;
    }

    // Двойной щелчок по строке срока — быстро открыть запись о платеже по нему.
    private void СрокДвойнойЩелчок(object? sender, TappedEventArgs e)
    {
        // DataContext here belongs to this view, not to the row, so it gives the application
        // window while Tag supplies the row's deadline.
        if (sender is Control { Tag: Обязательство срок } && DataContext is ОкноПриложения окно)
            окно.ОткрытьОбязательство(срок);
    }

    // Отметить срок платежом.
    private void ОтметитьСрок(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: Обязательство срок } && DataContext is ОкноПриложения окно)
            окно.ОтметитьОбязательство(срок);
    }

    private void ИзменитьСрок(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuItem { Tag: Обязательство срок } && DataContext is ОкноПриложения окно)
            окно.ИзменитьОбязательство(срок);
    }

    /// <summary>
    /// The handler is async void because event handlers must return void. It awaits the window's
    /// archive operation without blocking the UI thread.
    /// </summary>
    private async void СрокВАрхив(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuItem { Tag: Обязательство срок } && DataContext is ОкноПриложения окно)
            await окно.УбратьОбязательствоВАрхивAsync(срок);
    }

    private async void УдалитьСрок(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuItem { Tag: Обязательство срок } && DataContext is ОкноПриложения окно)
            await окно.УдалитьОбязательствоAsync(срок);
    }
}
