using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Значки = CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

/// <summary>Строка со справочником по фокусу: список из всего, что есть, и сразу сам, без дрожания буквой.</summary>
/// <remarks>
/// Обычно <see cref="AutoCompleteBox"/> сужает список по набранному тексту. Здесь при входе в поле
/// отбор снимается и раскрывается весь список. Исходный отбор возвращается, когда список закрылся
/// или текст в поле изменился.
/// </remarks>
public static class СписокПоФокусу
{
    /// <summary>Включает для поля показ полного списка при входе.</summary>
    public static readonly AttachedProperty<bool> ВключёнProperty = AvaloniaProperty.RegisterAttached<AutoCompleteBox, bool>(
        "Включён", typeof(СписокПоФокусу));
    public static bool GetВключён(AutoCompleteBox поле) => поле.GetValue(ВключёнProperty);
    public static void SetВключён(AutoCompleteBox поле, bool значение) => поле.SetValue(ВключёнProperty, значение);

    static СписокПоФокусу()
    {
        ВключёнProperty.Changed.AddClassHandler<AutoCompleteBox>((поле, аргументы) =>
        {
            if (аргументы.NewValue is bool включён && включён)
            {
                // Без единой буквы: иначе при пустом поле список не раскроется.
                поле.MinimumPrefixLength = 0;
                // Исходный отбор поля запоминается, чтобы вернуть его после показа всего списка.
                Фильтры.Remove(поле);
                // ConditionalWeakTable.Add throws on an existing key, so the old entry is removed
                // first. The filter mode is captured once, when the property turns on. A later
                // FilterMode change made while the list is shown is overwritten on restore.
                Фильтры.Add(поле, поле.FilterMode);
                поле.GotFocus += Раскрыть;
                поле.GotFocus += Вошли;
                поле.LostFocus += Потеряли;
                // Момент закрытия: чтобы то же нажатие не раскрыло список снова.
                поле.DropDownClosed += Закрылся;
                // Щелчок по полю с закрытым списком тоже раскрывает весь список.
                поле.AddHandler(InputElement.PointerReleasedEvent, Щёлкнули, RoutingStrategies.Bubble);
                // Туннелем и вместе с уже обработанными: первое отпускание после входа выделяет текст.
                поле.AddHandler(InputElement.PointerReleasedEvent, ВыделитьПоВходу, RoutingStrategies.Tunnel, handledEventsToo: true);
                ВводКасанием.Следить(поле);
                поле.TextChanged += Набирают;
                // Уголок-значок справа в текстовом поле шаблона.
                поле.TemplateApplied += ПоставитьУголок;
                поле.AttachedToVisualTree += ПрицепилиКДереву;
            }
            else
            {
                // Turning the property off only unsubscribes. FilterMode and MinimumPrefixLength
                // keep the values they have at that moment.
                поле.GotFocus -= Раскрыть;
                поле.GotFocus -= Вошли;
                поле.LostFocus -= Потеряли;
                поле.DropDownClosed -= Закрылся;
                поле.RemoveHandler(InputElement.PointerReleasedEvent, Щёлкнули);
                поле.RemoveHandler(InputElement.PointerReleasedEvent, ВыделитьПоВходу);
                ВводКасанием.НеСледить(поле);
                поле.TextChanged -= Набирают;
                поле.TemplateApplied -= ПоставитьУголок;
                поле.AttachedToVisualTree -= ПрицепилиКДереву;
            }
        });
    }

    /// <summary>Шаблон применён: уголок ставится в его текстовое поле.</summary>
    private static void ПоставитьУголок(object? отправитель, TemplateAppliedEventArgs аргументы)
    {
        if (отправитель is AutoCompleteBox поле)
            Пометить(поле, аргументы.NameScope.Find<TextBox>("PART_TextBox"));
    }

    /// <summary>Поле прицепили к дереву: уголок ставится позже, когда текстовое поле уже найдётся
    /// среди потомков.</summary>
    private static void ПрицепилиКДереву(object? отправитель, VisualTreeAttachmentEventArgs аргументы)
    {
        if (отправитель is AutoCompleteBox поле)
            Dispatcher.UIThread.Post(() => Пометить(поле, null), DispatcherPriority.Default);
    }

    private static void Пометить(AutoCompleteBox поле, TextBox? изШаблона)
    {
        var коробка = изШаблона ?? поле.GetVisualDescendants().OfType<TextBox>().FirstOrDefault();
        // TemplateApplied and AttachedToVisualTree can both reach this method, so an existing
        // right-hand content is a signal to stop. This keeps a second call from adding another
        // arrow and leaves any other content in place.
        if (коробка is null || коробка.InnerRightContent is not null)
            return;
        // The icon is not hit-testable, so clicks on it fall through to the text box.
        var значок = new Значок { Размер = 14, Что = Значки.УголокВниз,
            Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            IsHitTestVisible = false };
        значок.Classes.Add("уголокСписка");
        коробка.InnerRightContent = значок;
    }

    /// <summary>Вошли в поле – список раскрывается весь, с выделением текста.</summary>
    private static void Раскрыть(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is AutoCompleteBox поле)
            Раскрыть(поле, выделять: true);
    }

    /// <summary>Позже, в фоне: если поле ещё в фокусе и список не закрылся только что, снимает отбор
    /// и раскрывает весь список.</summary>
    private static void Раскрыть(AutoCompleteBox поле, bool выделять)
    {
        // The work is posted at Background priority so it runs after the control finishes its own
        // focus and pointer handling. By then focus may have moved on, so it is checked again
        // inside.
        Dispatcher.UIThread.Post(() =>
        {
            // Focus normally sits on the inner text box, so keyboard focus within the field counts
            // as being in it.
            if (!поле.IsFocused && !поле.IsKeyboardFocusWithin)
                return;
            // A close within the last 300 ms usually comes from the same press that refocused or
            // clicked the field. Reopening then would make the list flash shut and open again.
            if (ЗакрылсяТолькоЧто(поле))
                return;
            // Only the focus path selects text. A click on an already focused field opens the list
            // without changing the selection.
            if (выделять && поле.Text is { Length: > 0 }
                && поле.GetVisualDescendants().OfType<TextBox>().FirstOrDefault() is { } коробка)
                ВводКасанием.ВыделитьЕслиНеПальцем(поле, коробка);
            ПоказатьВсё(поле);
            поле.IsDropDownOpen = true;
        }, DispatcherPriority.Background);
    }

    /// <summary>Вход в поле помечается: первое отпускание указателя после него выделит текст.</summary>
    private static void Вошли(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is not AutoCompleteBox поле)
            return;
        Взяли.Remove(поле);
        Взяли.Add(поле, true);
    }

    /// <summary>Фокус ушёл – пометка входа снимается.</summary>
    private static void Потеряли(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is AutoCompleteBox поле)
            Взяли.Remove(поле);
    }

    /// <summary>Первое отпускание указателя после входа: пометка снимается, непустой текст выделяется.</summary>
    private static void ВыделитьПоВходу(object? отправитель, PointerReleasedEventArgs аргументы)
    {
        // Only the first release after gaining focus selects the text. Later clicks place the
        // caret normally.
        if (отправитель is not AutoCompleteBox поле || !Взяли.TryGetValue(поле, out _))
            return;
        Взяли.Remove(поле);
        // An empty field has nothing to select, so the search for the text box is skipped.
        if (поле.Text is { Length: > 0 } && поле.GetVisualDescendants().OfType<TextBox>().FirstOrDefault() is { } коробка)
        {
            ВводКасанием.ВыделитьЕслиНеПальцем(поле, коробка);
        }
    }

    /// <summary>После закрытия окно еще может мелькнуть тем же нажатием.</summary>
    private static void Закрылся(object? отправитель, EventArgs аргументы)
    {
        if (отправитель is AutoCompleteBox поле)
        {
            Закрытия.Remove(поле);
            // The raw Stopwatch timestamp is stored boxed. ЗакрылсяТолькоЧто casts it back to long
            // to measure the elapsed time.
            Закрытия.Add(поле, Stopwatch.GetTimestamp());
            ВернутьОтбор(поле);
        }
    }

    /// <summary>Щелчок по полю с закрытым списком раскрывает весь список без выделения.</summary>
    private static void Щёлкнули(object? отправитель, PointerReleasedEventArgs аргументы)
    {
        // While the list is open a click is left to the control. Clicks right after a close are
        // ignored for the same reason as in Раскрыть.
        if (отправитель is AutoCompleteBox поле && !поле.IsDropDownOpen && !ЗакрылсяТолькоЧто(поле))
            Раскрыть(поле, выделять: false);
    }

    /// <summary>Текст изменился с тех пор, как снят отбор, – отбор возвращается.</summary>
    private static void Набирают(object? отправитель, Avalonia.Controls.TextChangedEventArgs аргументы)
    {
        // Any difference from the text saved when the filter was lifted restores filtering,
        // including deleting text. Null and empty count as equal, so a null-to-empty change does
        // not restore it.
        if (отправитель is AutoCompleteBox поле && Открытые.TryGetValue(поле, out var был)
            && !string.Equals((string?)был ?? "", поле.Text ?? "", StringComparison.Ordinal))
            ВернутьОтбор(поле);
    }

    /// <summary>Снимает отбор и запоминает текст, при котором он снят.</summary>
    private static void ПоказатьВсё(AutoCompleteBox поле)
    {
        // Remove before Add, because Add throws on a duplicate key. Reopening refreshes the saved
        // text.
        Открытые.Remove(поле);
        Открытые.Add(поле, поле.Text ?? "");
        // None shows every item whatever the current text is.
        поле.FilterMode = AutoCompleteFilterMode.None;
    }

    /// <summary>Возвращает отбор, запомненный при включении.</summary>
    private static void ВернутьОтбор(AutoCompleteBox поле)
    {
        // Removing the saved text first means later typing does not restore the filter a second
        // time. If no mode was saved, FilterMode is left as it is.
        Открытые.Remove(поле);
        if (Фильтры.TryGetValue(поле, out var фильтр) && фильтр is AutoCompleteFilterMode вид)
            поле.FilterMode = вид;
    }

    /// <summary>
    /// Список закрылся меньше 300 мс назад.
    /// </summary>
    private static bool ЗакрылсяТолькоЧто(AutoCompleteBox поле) =>
        Закрытия.TryGetValue(поле, out var момент) && Stopwatch.GetElapsedTime((long)момент) < TimeSpan.FromMilliseconds(300);

    /// <summary>Поля, в которые только что вошли.</summary>
    private static readonly ConditionalWeakTable<AutoCompleteBox, object> Взяли = new();
    /// <summary>Момент закрытия списка по секундомеру.</summary>
    private static readonly ConditionalWeakTable<AutoCompleteBox, object> Закрытия = new();
    /// <summary>Текст, при котором снят отбор.</summary>
    private static readonly ConditionalWeakTable<AutoCompleteBox, object> Открытые = new();
    /// <summary>Исходный отбор каждого поля.</summary>
    private static readonly ConditionalWeakTable<AutoCompleteBox, object> Фильтры = new();
}
