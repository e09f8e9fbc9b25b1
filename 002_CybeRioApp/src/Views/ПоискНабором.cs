/*
 * Adds type-to-search to a ComboBox: when the Включён attached property becomes true, tunnelling
 * text-input and key-down handlers are attached, and setting it false removes them. Each list
 * stores its own typed text and the time of the last keystroke in private attached properties.
 * Keystrokes arriving within a second of the previous one extend that text; after a longer pause,
 * typing starts over. Every change stores the text and selects the first item whose caption starts
 * with it, ignoring case under the current culture. Backspace removes the last character and
 * Escape clears the text.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Поиск в выпадающем списке набором букв: выбирается первый пункт, подпись которого
/// начинается с набранного. Набранное копится секунду и выбрасывается по Esc.
/// </summary>
public static class ПоискНабором
{
    /// <summary>
    /// Default false; the static constructor reacts to every change of this value on any ComboBox.
    /// </summary>
    public static readonly AttachedProperty<bool> ВключёнProperty =
        AvaloniaProperty.RegisterAttached<Avalonia.Controls.ComboBox, bool>(
            "Включён", typeof(ПоискНабором), false);

    public static bool GetВключён(Avalonia.Controls.ComboBox кто) => кто.GetValue(ВключёнProperty);
    public static void SetВключён(Avalonia.Controls.ComboBox кто, bool значение) => кто.SetValue(ВключёнProperty, значение);

    private static readonly TimeSpan Живёт = TimeSpan.FromSeconds(1);

    private static readonly AttachedProperty<string> НабраноProperty =
        AvaloniaProperty.RegisterAttached<Avalonia.Controls.ComboBox, string>(
            "Набрано", typeof(ПоискНабором), string.Empty);

    /// <summary>
    /// The default DateTime is far in the past, so the first keystroke on a list always starts from
    /// an empty buffer.
    /// </summary>
    private static readonly AttachedProperty<DateTime> КогдаProperty =
        AvaloniaProperty.RegisterAttached<Avalonia.Controls.ComboBox, DateTime>(
            "Когда", typeof(ПоискНабором), default);

    static ПоискНабором()
    {
        ВключёнProperty.Changed.AddClassHandler<Avalonia.Controls.ComboBox>((список, событие) =>
        {
            if (событие.GetNewValue<bool>())
            {
                // Tunnel routing runs these handlers before bubbling ones, so setting Handled
                // keeps the ComboBox from also reacting to the key or text.
                список.AddHandler(InputElement.TextInputEvent, Набрали, Avalonia.Interactivity.RoutingStrategies.Tunnel);
                список.AddHandler(InputElement.KeyDownEvent, Клавиша, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            }
            else
            {
                // The same delegates that were added are removed, so toggling the property off and
                // on leaves exactly one pair attached.
                список.RemoveHandler(InputElement.TextInputEvent, Набрали);
                список.RemoveHandler(InputElement.KeyDownEvent, Клавиша);
            }
        });
    }

    /// <summary>Стирает по одной букве; по Esc набранное забывается.</summary>
    private static void Клавиша(object? отправитель, KeyEventArgs событие)
    {
        if (отправитель is not Avalonia.Controls.ComboBox список) return;
        // Escape clears the buffer but is not marked handled, so it still reaches the ComboBox.
        if (событие.Key == Key.Escape)
        {
            Забыть(список);
            return;
        }
        if (событие.Key != Key.Back) return;

        // If the last keystroke was more than a second ago, the buffer counts as empty. For
        // example, "ab" typed just now becomes "a" and the first item starting with "a" is
        // selected.
        var набрано = Свежее(список);
        Искать(список, набрано.Length <= 0 ? набрано : набрано[..^1]);
        // Backspace is consumed even when nothing was erased or matched.
        событие.Handled = true;
    }

    /// <summary>
    /// Введённый текст дописывается к набранному; решает первая буква введённого.
    /// </summary>
    private static void Набрали(object? отправитель, TextInputEventArgs событие)
    {
        if (отправитель is not Avalonia.Controls.ComboBox список) return;
        if (событие.Text is not { Length: > 0 } новое) return;

        // Only the first character is checked; a multi-character input that starts with a letter
        // is appended whole.
        var буква = новое[0];
        // Только буквы, цифры и пробел; скобки и препинание не набираются.
        if (!char.IsLetterOrDigit(буква) && буква != ' ') return;

        // Handled is set only on a match, so unmatched text continues to the ComboBox. The buffer
        // keeps the unmatched text regardless.
        if (Искать(список, Свежее(список) + новое)) событие.Handled = true;
    }

    /// <summary>Набранное складывается, пока прошло не больше секунды; позже — с нуля.</summary>
    private static string Свежее(Avalonia.Controls.ComboBox список)
        => DateTime.UtcNow - список.GetValue(КогдаProperty) <= Живёт
            ? список.GetValue(НабраноProperty)
            : string.Empty;

    private static void Забыть(Avalonia.Controls.ComboBox список)
        => список.SetValue(НабраноProperty, string.Empty);

    /// <summary>
    /// Первый пункт, подпись которого начинается с набранного. Подпись пункта
    /// <see cref="ПунктМеры"/> — его название, у приглашения <see cref="НоваяМера"/> — пустая.
    /// </summary>
    private static bool Искать(Avalonia.Controls.ComboBox список, string набрано)
    {
        // Text and time are stored before the search, so a keystroke with no match still extends
        // the one-second window.
        список.SetValue(НабраноProperty, набрано);
        список.SetValue(КогдаProperty, DateTime.UtcNow);
        // An empty buffer never changes the selection.
        if (набрано.Length == 0) return false;

        // ItemsSource is a non-generic sequence, hence the Cast; a null source is searched as
        // empty.
        var совпал = (список.ItemsSource ?? System.Array.Empty<object?>())
            .Cast<object?>()
            .FirstOrDefault(п => Подпись(п).StartsWith(набрано, StringComparison.CurrentCultureIgnoreCase));
        // Without a match, the current selection stays.
        if (совпал is null) return false;

        список.SelectedItem = совпал;
        return true;
    }

    /// <summary>
    /// Caption used for matching: ПунктМеры by Название (empty for the invitation item), null as
    /// empty, and anything else by ToString.
    /// </summary>
    private static string Подпись(object? пункт) => пункт switch
    {
        ПунктМеры м => НоваяМера.ЭтоПриглашение(м) ? string.Empty : м.Название,
        null => string.Empty,
        _ => пункт.ToString() ?? string.Empty,
    };
}
