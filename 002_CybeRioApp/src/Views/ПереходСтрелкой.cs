/*
 * Attached boolean flags mark fields in a receipt row, and Down-arrow handlers hooked up through
 * those flags move focus between the fields. Setting ВЦену on a ПолеВыбора makes the key reveal
 * the quantity row and then focus a ВКомментарий-marked TextBox. Setting ВКомментарий on a TextBox
 * makes the key focus the nearest Комментарий-marked control bound to the same item.
 */
namespace CybeRio.App.Views;

using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;

/// <summary>Переход фокуса по стрелке Вниз между полями строки чека.</summary>
public static class ПереходСтрелкой
{
    /// <summary>Поле, из которого стрелка Вниз переводит фокус в поле комментария той же строки.</summary>
    public static readonly AttachedProperty<bool> ВКомментарийProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>(
            "ВКомментарий", typeof(ПереходСтрелкой), false, false);

    /// <summary>Поле комментария, в которое переводится фокус.</summary>
    public static readonly AttachedProperty<bool> КомментарийProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>(
            "Комментарий", typeof(ПереходСтрелкой), false, false);

    /// <summary>Поле выбора статьи, из которого стрелка Вниз показывает строку количества и переводит фокус в поле цены.</summary>
    public static readonly AttachedProperty<bool> ВЦенуProperty =
        AvaloniaProperty.RegisterAttached<ПолеВыбора, bool>(
            "ВЦену", typeof(ПереходСтрелкой), false, false);

    public static bool GetВКомментарий(TextBox поле) => поле.GetValue(ВКомментарийProperty);
    public static void SetВКомментарий(TextBox поле, bool значение) => поле.SetValue(ВКомментарийProperty, значение);
    public static bool GetКомментарий(Control поле) => поле.GetValue(КомментарийProperty);
    public static void SetКомментарий(Control поле, bool значение) => поле.SetValue(КомментарийProperty, значение);
    public static bool GetВЦену(ПолеВыбора поле) => поле.GetValue(ВЦенуProperty);
    public static void SetВЦену(ПолеВыбора поле, bool значение) => поле.SetValue(ВЦенуProperty, значение);

    static ПереходСтрелкой()
    {
        // Removing the handler before re-adding it means that setting true repeatedly leaves a
        // single subscription, and setting false leaves none.
        ВЦенуProperty.Changed.AddClassHandler<ПолеВыбора>((поле, е) =>
        {
            поле.RemoveHandler(InputElement.KeyDownEvent, ИзСтатьи);
            // Tunnel routing lets this handler see the key before elements inside the field do.
            if (е.NewValue is true) поле.AddHandler(InputElement.KeyDownEvent, ИзСтатьи, RoutingStrategies.Tunnel);
        });

        ВКомментарийProperty.Changed.AddClassHandler<TextBox>((поле, е) =>
        {
            поле.RemoveHandler(InputElement.KeyDownEvent, Стрелка);
            // handledEventsToo keeps the handler running even when an earlier handler has already
            // marked the key as handled.
            if (е.NewValue is true) поле.AddHandler(InputElement.KeyDownEvent, Стрелка, RoutingStrategies.Bubble, handledEventsToo: true);
        });
    }

    private static void ИзСтатьи(object? отправитель, KeyEventArgs событие)
    {
        // Only a plain Down press with no modifiers is acted on. Any other key passes through
        // untouched.
        if (событие.Key != Key.Down || событие.KeyModifiers != KeyModifiers.None) return;
        if (отправитель is not ПолеВыбора поле) return;
        // The key is taken over only when the list is closed and an item is selected. Otherwise it
        // is left to the field.
        if (поле.DataContext is not ВыборВДереве { Открыт: false, Выбранная: not null }) return;
        if (поле.GetVisualParent() is not Control строка) return;
        if (строка.DataContext is not ЧастьЧека часть) return;
        // The key is consumed once every check passes, even if no target field is found later.
        событие.Handled = true;
        if (!часть.ПоказатьСтрокуКоличества) часть.ПереключитьКоличество();
        // If the first toggle still leaves the row hidden while СКоличеством is false, a second
        // toggle is made.
        if (!часть.ПоказатьСтрокуКоличества && !часть.СКоличеством) часть.ПереключитьКоличество();
        // Loaded priority defers the search until pending layout work has run, so a just-revealed
        // row's TextBox can be visible by then.
        Dispatcher.UIThread.Post(() =>
        {
            // The target is the first visible ВКомментарий-marked TextBox under the row whose
            // DataContext is this same part object.
            var цена = строка.GetVisualDescendants().OfType<TextBox>().FirstOrDefault(т => GetВКомментарий(т) && т.IsEffectivelyVisible && ReferenceEquals(т.DataContext, часть));
            цена?.Focus();
            цена?.SelectAll();
        }, DispatcherPriority.Loaded);
    }

    private static void Стрелка(object? отправитель, KeyEventArgs событие)
    {
        if (событие.Key != Key.Down || событие.KeyModifiers != KeyModifiers.None) return;
        if (отправитель is not TextBox поле || !GetВКомментарий(поле)) return;

        // Walks up the ancestors so the nearest container holding a comment field is checked
        // first.
        for (var найдены = поле.GetVisualParent(); найдены != null; найдены = найдены.GetVisualParent())
        {
            // The climb stops at the first ancestor bound to a different item, which keeps focus
            // inside the current row.
            if (найдены is StyledElement найдена && !Equals(найдена.DataContext, поле.DataContext)) return;
            // The comment field must be visible and enabled. A hidden or disabled one is skipped,
            // and the climb continues upward.
            if (найдены.GetVisualDescendants().OfType<Control>().FirstOrDefault(к => GetКомментарий(к) && к.IsEffectivelyVisible && к.IsEffectivelyEnabled) is { } коммент)
            {
                коммент.Focus();
                событие.Handled = true;
                return;
            }
        }
    }
}
