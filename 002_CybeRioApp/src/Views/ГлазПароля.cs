/*
 * Adds a boolean attached property for a TextBox; when it becomes true, the class handler in the
 * static constructor calls Подключить once for that field. Подключить puts a horizontal panel into
 * InnerRightContent holding a Caps Lock warning, a keyboard layout label and an unfocusable toggle
 * button that switches PasswordChar between '\0' and the remembered mask. While the field has
 * focus, a 300 ms DispatcherTimer asks РаскладкаВвода.ПоСистеме for the layout and Caps Lock
 * state. On systems other than Windows, the layout is also guessed from each typed character,
 * using the Shift state saved by a tunnelling KeyDown handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using static CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

/// <summary>
/// Присоединяемое свойство для поля пароля. Справа в поле встают подсказка
/// о раскладке клавиатуры, предупреждение о Caps Lock и кнопка-глаз, которая
/// показывает и прячет пароль.
/// </summary>
public static class ГлазПароля
{
    public static readonly AttachedProperty<bool> ЕстьProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>("Есть", typeof(ГлазПароля));

    public static bool GetЕсть(TextBox поле) => поле.GetValue(ЕстьProperty);
    public static void SetЕсть(TextBox поле, bool значение) => поле.SetValue(ЕстьProperty, значение);

    static ГлазПароля()
    {
        // Разметка вешается только на поля, где свойство включено.
        AvaloniaObjectExtensions.AddClassHandler(ЕстьProperty.Changed, (TextBox поле, AvaloniaPropertyChangedEventArgs e) =>
        {
            // Only a change to true acts; a change to false removes nothing that was attached.
            if (e.NewValue is bool b && b)
                Подключить(поле);
        });
    }

    /// <summary>
    /// Вешает сбоку поля все три штуки разом: раскладку, Caps Lock и глаз.
    /// Пока поле в фокусе, раскладка и Caps Lock опрашиваются по таймеру.
    /// </summary>
    private static void Подключить(TextBox поле)
    {
        // The mask is captured before any toggling, so the field can be hidden again later. A
        // field with no mask ('\0') gets '●' when the eye is closed.
        var скрыто = поле.PasswordChar != '\0' ? поле.PasswordChar : '●';

        var значок = new Значок { Размер = 14, Что = Действия.Глаз };
        значок.Bind(Значок.КистьProperty, поле.GetResourceObservable("ТекстТусклый"));

        var кнопка = new ToggleButton
        {
            Content = значок,
            Width = 28,
            Height = 28,
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 4, 0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            Focusable = false,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        ToolTip.SetTip(кнопка, "Показать пароль");
        кнопка.IsCheckedChanged += (_, _) =>
        {
            // IsChecked is nullable, so a null state counts as hidden.
            var открыта = кнопка.IsChecked == true;
            // In Avalonia, '\0' as PasswordChar turns masking off and shows the plain text.
            поле.PasswordChar = открыта ? '\0' : скрыто;
            значок.Что = открыта ? Действия.ГлазЗакрыт : Действия.Глаз;
            ToolTip.SetTip(кнопка, открыта ? "Скрыть пароль" : "Показать пароль");
        };

        var язык = new TextBlock
        {
            Classes = { "язык" },
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0),
            IsVisible = false
        };
        язык.Bind(TextBlock.ForegroundProperty, поле.GetResourceObservable("ТекстТусклый"));
        ToolTip.SetTip(язык, "Раскладка клавиатуры");

        var капс = new TextBlock
        {
            Classes = { "капс" },
            Text = "Caps Lock",
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 6, 0),
            IsVisible = false
        };
        капс.Bind(TextBlock.ForegroundProperty, поле.GetResourceObservable("Минус"));
        ToolTip.SetTip(капс, "Включён Caps Lock — буквы набираются заглавными");

        var столбик = new StackPanel
        {
            Classes = { "раскладка" },
            Orientation = Orientation.Horizontal,
            Children = { капс, язык, кнопка }
        };

        поле.InnerRightContent = столбик;

        var опрос = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };

        // A null argument means "leave as is". For example, показать(null, true) shows the Caps
        // Lock warning and leaves the label untouched. The layout label is only ever made visible,
        // never hidden again.
        void показать(string? я, bool? к)
        {
            if (я is not null)
            {
                язык.Text = я;
                язык.IsVisible = true;
            }
            if (к.HasValue)
                капс.IsVisible = к.Value;
        }

        bool опросить()
        {
            // A null result from the system query makes this return false, which keeps the timer
            // from starting.
            if (РаскладкаВвода.ПоСистеме() is not { } мера)
                return false;
            показать(мера.Item1, мера.Item2);
            return true;
        }

        void слушать(object? _, FocusChangedEventArgs __)
        {
            // Polling starts only if the first query succeeded. Where the system gives no answer,
            // the timer never runs and only the typed-character guess updates the panel.
            if (опросить())
                опрос.Start();
        }

        // A single poll on attach fills the label before the field first gets focus.
        void подключено(object? _, VisualTreeAttachmentEventArgs __) => опросить();

        void ослабить(object? _, FocusChangedEventArgs __) => опрос.Stop();

        void отключено(object? _, VisualTreeAttachmentEventArgs __) => опрос.Stop();

        опрос.Tick += (_, _) => опросить();
        поле.GotFocus += слушать;
        поле.AttachedToVisualTree += подключено;
        поле.LostFocus += ослабить;
        поле.DetachedFromVisualTree += отключено;

        // TextInputEventArgs модификаторов не несёт, поэтому Shift
        // запоминается на каждом нажатии KeyDown.
        var shift = false;
        // Tunnel routing with handledEventsToo sees every key, even ones the TextBox marks
        // handled. KeyDown arrives before the TextInput it causes, so shift is current when the
        // character is examined.
        поле.AddHandler(InputElement.KeyDownEvent,
            (object? _, KeyEventArgs e) =>
                shift = e.KeyModifiers.HasFlag(KeyModifiers.Shift),
            RoutingStrategies.Tunnel, handledEventsToo: true);

        поле.AddHandler(InputElement.TextInputEvent, (object? _, TextInputEventArgs e) =>
        {
            // Вне Windows раскладка угадывается по последнему набранному символу.
            if (!OperatingSystem.IsWindows() && e.Text is { Length: > 0 })
            {
                // Only the last character of the input is used. For example, pasting "аbc" judges
                // by 'c' alone.
                var (слова, к) = РаскладкаВвода.ПоНабранному(
                    e.Text[^1], shift, OperatingSystem.IsMacOS());
                показать(слова, к);
            }
        }, RoutingStrategies.Tunnel, handledEventsToo: true);
    }
}
