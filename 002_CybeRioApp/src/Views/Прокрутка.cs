/*
 * Provides an attached flag that, once turned on for a control, makes each later switch of its
 * visibility to true queue a request on the UI dispatcher to bring the control into view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

namespace CybeRio.App.Views;

/// <summary>
/// Ведёт список к появляющемуся элементу.
/// </summary>
public static class Прокрутка
{
    public static readonly AttachedProperty<bool> ПоказыватьПриПоявленииProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>(
            "ПоказыватьПриПоявлении", typeof(Прокрутка));

    static Прокрутка()
    {
        // Every change of this attached property on any Control is routed to Подписаться.
        ПоказыватьПриПоявленииProperty.Changed.AddClassHandler<Control>(Подписаться);
    }

    public static bool GetПоказыватьПриПоявлении(Control где) =>
        где.GetValue(ПоказыватьПриПоявленииProperty);

    public static void SetПоказыватьПриПоявлении(Control где, bool значение) =>
        где.SetValue(ПоказыватьПриПоявленииProperty, значение);

    /// <remarks>
    /// Когда свойство включено, элемент при каждом появлении просит показать
    /// себя; просьба уходит в очередь диспетчера.
    /// </remarks>
    private static void Подписаться(Control кто, AvaloniaPropertyChangedEventArgs событие)
    {
        // Only a new value of true subscribes; false or a non-bool value leaves the control
        // untouched.
        if (событие.NewValue is not bool и || !и) return;
        кто.PropertyChanged += (_, изменение) =>
        {
            // Other property changes and visibility turning off are ignored.
            if (изменение.Property != Visual.IsVisibleProperty
                || изменение.NewValue is not true)
                return;
            // The request is posted, not run inside the change notification, so it runs later from
            // the dispatcher queue.
            Dispatcher.UIThread.Post(() => кто.BringIntoView());
        };
    }
}
