using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace CybeRio.App.Views
{
    /// <summary>
    /// Вспомогательное к спискам отчётов: строка нажатой кнопки, открытие по Enter
    /// и прокрутка к выбранной строке.
    /// </summary>
    public static class ТаблицаОтчёта
    {
        /// <summary>
        /// Строка, к которой относится нажатая кнопка: её Tag или DataContext.
        /// <para>Событие помечается обработанным.</para>
        /// </summary>
        public static T? СтрокаСтрелки<T>(object? отправитель, RoutedEventArgs аргументы) where T : class
        {
            // Marked handled even when no row is found, so the click never bubbles to the list row
            // underneath.
            аргументы.Handled = true;
            if (отправитель is not Control нажата) return null;
            // Tag wins over DataContext, letting a button point at a row other than its inherited
            // context.
            return (нажата.Tag as T) ?? (нажата.DataContext as T);
        }

        /// <summary>
        /// Enter в списке открывает выбранную строку.
        /// </summary>
        public static void ОткрыватьПоEnter<T>(ListBox? список, Action<T> открыть) where T : class
        {
            // A missing list is tolerated so callers can pass an optional named control unchecked.
            if (список is null) return;
            список.KeyDown += (_, к) =>
            {
                if (к.Key != global::Avalonia.Input.Key.Enter)
                    return;
                // Enter is consumed only when a row of type T is selected; otherwise it still
                // reaches other handlers.
                if (список.SelectedItem is T выбрана) { к.Handled = true; открыть(выбрана); }
            };
        }

        /// <summary>
        /// Прокручивает список к выбранной строке, когда разметка уже обновлена.
        /// </summary>
        public static void ПоказатьВыбранную(ListBox? список)
        {
            if (список is null) return;
            // Background priority runs after pending layout, so the selected item's container
            // exists if it is going to be realized.
            global::Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                // The selection is read when the callback runs, not when it was posted, so a later
                // change wins.
                var выбран = список.SelectedItem;
                if (выбран is null) return;
                /* Если у строки уже есть элемент, показывается он сам; иначе список прокручивается к данным. */
                if (список.ContainerFromItem(выбран) is Control элемент)
                    элемент.BringIntoView();
                else
                    список.ScrollIntoView(выбран);
            }, global::Avalonia.Threading.DispatcherPriority.Background);
        }
    }
}
