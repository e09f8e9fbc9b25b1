/*
 * Builds Avalonia controls in code for the family section: a person card and the panel that holds
 * the list. The card's parts read their data through bindings by property name, so they show
 * whatever data context the host gives them.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделСемьи : UserControl
{
    private static partial class ШаблоныРаздела
    {
        public static object ПостроитьКарточкуЧеловека(IServiceProvider services)
        {
            var карточка = new Border();
            карточка.Classes.Add("плашка");
            // The "архивная" class is on the card only while Архивный is true, so styles can mark
            // archived people.
            карточка.BindClass("архивная", new Binding("Архивный"), null);

            var сетка = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("52,12,*")
            };
            карточка.Child = сетка;

            var лицо = new ЛицоЧеловека();
            лицо.Bind(ЛицоЧеловека.ИмяProperty, new Binding("Название"));
            лицо.Bind(ЛицоЧеловека.ЦветProperty, new Binding("Цвет"));
            лицо.Bind(ЛицоЧеловека.ФотоProperty, new Binding("Фото"));
            // This matches the 52-pixel first column, so the face fills it exactly.
            лицо.Размер = 52;
            сетка.Children.Add(лицо);

            var подписи = new StackPanel { Spacing = 3 };
            Grid.SetColumn(подписи, 2);
            сетка.Children.Add(подписи);

            var имя = new TextBlock();
            имя.Bind(TextBlock.TextProperty, new Binding("Название"));
            имя.FontSize = 15;
            имя.FontWeight = FontWeight.SemiBold;
            // Long names stay on one line and end in an ellipsis instead of wrapping.
            имя.TextTrimming = TextTrimming.CharacterEllipsis;
            подписи.Children.Add(имя);

            var описание = new TextBlock();
            описание.Bind(TextBlock.TextProperty, new Binding("О"));
            описание.FontSize = 12;
            описание.Classes.Add("тускло");
            описание.TextWrapping = TextWrapping.Wrap;
            подписи.Children.Add(описание);

            var напоминание = new TextBlock();
            напоминание.Bind(TextBlock.TextProperty, new Binding("Срок"));
            // The line is hidden unless ЕстьСрок is true, so a card with no reminder leaves
            // no empty row.
            напоминание.Bind(Visual.IsVisibleProperty, new Binding("ЕстьСрок"));
            напоминание.Classes.Add("когда");
            напоминание.Classes.Add("сумма");
            // The "скоро" and "пора" classes switch with their bindings, so styles can mark a
            // reminder as near or due.
            напоминание.BindClass("скоро", new Binding("Скоро"), null);
            напоминание.BindClass("пора", new Binding("Пора"), null);
            напоминание.TextWrapping = TextWrapping.Wrap;
            напоминание.MaxLines = 2;
            подписи.Children.Add(напоминание);

            return карточка;
        }

        public static object ПостроитьСписок(IServiceProvider services)
        {
            var панель = new StackPanel();
            // The 8-pixel spacing is set at template priority, so a local value set on the panel
            // takes precedence over it.
            панель.SetValue(StackPanel.SpacingProperty, 8d, BindingPriority.Template);
            return панель;
        }
    }
}
