/*
 * Builds a medicine card for the family section out of Avalonia controls whose content comes from
 * bindings to the card's data context. The header holds the name and a "⋯" button whose flyout
 * offers edit, stop, resume and delete; the description, the schedule line and a row of stock
 * buttons sit below it. Every button and menu item binds its Tag to Лекарство, so whatever raises
 * a click carries the medicine it belongs to. ПунктМеню builds each flyout item the same way.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using static CybeRio.App.ViewModels.Значки;
using Значок = CybeRio.App.Views.Значок;

namespace CybeRio.App.Views;

public partial class РазделСемьи : UserControl
{
    // Карточка лекарства: название, описание, когда принимать, кнопки запаса и меню.
    private Control СоздатьКарточкуЛекарства()
    {
        var карточка = new Border();
        карточка.Classes.Add("занятие");
        // The "закончилось" class is added or removed as Закончено changes, so styles can mark
        // finished medicines.
        карточка.BindClass("закончилось", new Binding("Закончено"), null);

        var стопка = new StackPanel { Spacing = 3 };
        карточка.Child = стопка;

        // "*,Auto" gives the name all the width the menu button does not need, and the name's
        // ellipsis trimming keeps the button visible.
        var шапка = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        стопка.Children.Add(шапка);

        var название = new TextBlock();
        название.Bind(TextBlock.TextProperty, new Binding("Название"));
        название.FontSize = 13.5;
        название.FontWeight = FontWeight.SemiBold;
        название.TextTrimming = TextTrimming.CharacterEllipsis;
        шапка.Children.Add(название);

        var меню = new Button();
        Grid.SetColumn(меню, 1);
        меню.Classes.Add("мелкая");
        меню.Content = "⋯";
        меню.Bind(TagProperty, new Binding("Лекарство"));
        ToolTip.SetTip(меню, "Изменить, больше не принимает, удалить");

        var пункты = new MenuFlyout();
        пункты.Items.Add(ПунктМеню("Изменить…", ИзменитьЛекарство, Действия.Правка, "Текст"));

        var закрыть = ПунктМеню("Больше не принимает", ЗакрытьЛекарство, КалендарьЗначки.Остановить, "Текст");
        // Visibility follows Принимает here and Закончено on the next item, so which of the two
        // shows depends on both properties.
        закрыть.Bind(IsVisibleProperty, new Binding("Принимает"));
        пункты.Items.Add(закрыть);

        var открыть = ПунктМеню("Снова принимает", ОткрытьЛекарство, КалендарьЗначки.Возобновить, "Текст");
        открыть.Bind(IsVisibleProperty, new Binding("Закончено"));
        пункты.Items.Add(открыть);

        пункты.Items.Add(ПунктМеню("Удалить…", УдалитьЛекарство, Действия.Удаление, "Минус"));
        меню.Flyout = пункты;
        шапка.Children.Add(меню);

        var описание = new TextBlock();
        описание.Bind(TextBlock.TextProperty, new Binding("Описание"));
        описание.FontSize = 11.5;
        описание.Classes.Add("тускло");
        описание.TextWrapping = TextWrapping.Wrap;
        стопка.Children.Add(описание);

        var когда = new TextBlock();
        когда.Bind(TextBlock.TextProperty, new Binding("Когда"));
        когда.Classes.Add("когда");
        // "скоро" and "пора" are toggled by separate bindings, so both classes can be present at
        // once.
        когда.BindClass("скоро", new Binding("Скоро"), null);
        когда.BindClass("пора", new Binding("Пора"), null);
        когда.TextWrapping = TextWrapping.Wrap;
        стопка.Children.Add(когда);

        var запас = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(0, 4, 0, 0)
        };
        // The whole stock row, with both buttons, appears only while Принимает is true.
        запас.Bind(IsVisibleProperty, new Binding("Принимает"));

        var купил = new Button();
        купил.Classes.Add("мелкая");
        купил.Content = "Купил…";
        купил.Bind(TagProperty, new Binding("Лекарство"));
        купил.Click += КупилЛекарство;
        ToolTip.SetTip(купил, "Купили упаковки: запас пополнится, с суммой — расход в ленту");
        запас.Children.Add(купил);

        var осталось = new Button();
        осталось.Classes.Add("мелкая");
        осталось.Content = "Осталось…";
        осталось.Bind(TagProperty, new Binding("Лекарство"));
        осталось.Click += ОсталосьЛекарства;
        ToolTip.SetTip(осталось, "Пересчитали — сколько есть сейчас");
        запас.Children.Add(осталось);

        стопка.Children.Add(запас);
        return карточка;
    }

    /// <summary>
    /// The menu item gets its own Tag binding to Лекарство from the inherited data context, the
    /// given click handler, and a 14-unit icon showing что.
    /// </summary>
    private static MenuItem ПунктМеню(string заголовок, EventHandler<RoutedEventArgs> обработчик, object что, string кисть)
    {
        var пункт = new MenuItem { Header = заголовок };
        пункт.Bind(TagProperty, new Binding("Лекарство"));
        пункт.Click += обработчик;

        var значок = new Значок();
        значок.Размер = 14;
        значок.Что = что;
        // The brush is looked up by resource key as an observable, so the icon's colour changes
        // whenever that resource changes.
        значок.Bind(Значок.КистьProperty, значок.GetResourceObservable(кисть));
        пункт.Icon = значок;
        return пункт;
    }
}
