using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>
/// Enter в конце строки чека создаёт следующую строку.
/// Срабатывает только из AutoCompleteBox-поля с включённой привязкой
/// <see cref="ВключёнProperty"/> — повсеместно это поле статьи в строке чека.
/// Скрытые вложения статьи, поиск и поля примечаний Enter не захватывают.
/// </summary>
public static class НоваяСтрокаПоEnter
{
    /// <summary>Включает Enter в поле; выставляется разметкой XAML у AutoCompleteBox статьи.</summary>
    public static readonly AttachedProperty<bool> ВключёнProperty =
        AvaloniaProperty.RegisterAttached<AutoCompleteBox, bool>(
            "Включён", typeof(НоваяСтрокаПоEnter));

    /// <summary>
    /// Помечает поле суммы строки чека: простой Enter в нём, если там не выражение,
    /// добавляет следующую строку.
    /// </summary>
    public static readonly AttachedProperty<bool> СуммаСтрокиProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>(
            "СуммаСтроки", typeof(НоваяСтрокаПоEnter));

    /// <summary>Enter нажат, строка ждёт отпускания — тогда ввод добавляется.</summary>
    private static readonly AttachedProperty<bool> ЖдёмОтпусканияProperty =
        AvaloniaProperty.RegisterAttached<AutoCompleteBox, bool>(
            "ЖдёмОтпускания", typeof(НоваяСтрокаПоEnter));

    public static bool GetСуммаСтроки(TextBox поле) => поле.GetValue(СуммаСтрокиProperty);

    public static void SetСуммаСтроки(TextBox поле, bool значение) => поле.SetValue(СуммаСтрокиProperty, значение);

    public static bool GetВключён(AutoCompleteBox поле) => поле.GetValue(ВключёнProperty);

    public static void SetВключён(AutoCompleteBox поле, bool значение) => поле.SetValue(ВключёнProperty, значение);

    static НоваяСтрокаПоEnter()
    {
        ВключёнProperty.Changed.AddClassHandler<AutoCompleteBox>((поле, е) =>
        {
            // Handlers are removed first so that toggling the property back to true never
            // subscribes twice, and setting it to false leaves the field with no handlers.
            поле.RemoveHandler(InputElement.KeyDownEvent, Нажатие);
            поле.RemoveHandler(InputElement.KeyUpEvent, Отпускание);
            if (е.NewValue is bool и && и)
            {
                // The tunnel route with handledEventsToo lets this handler see Enter before the
                // AutoCompleteBox consumes it. It also sees Enter when the box has already marked
                // it handled.
                поле.AddHandler(InputElement.KeyDownEvent, Нажатие,
                    Avalonia.Interactivity.RoutingStrategies.Tunnel, handledEventsToo: true);
                поле.AddHandler(InputElement.KeyUpEvent, Отпускание,
                    Avalonia.Interactivity.RoutingStrategies.Bubble, handledEventsToo: true);
            }
        });
    }

    /// <summary>Simple Enter: без Shift / Ctrl / Alt и прочих модификаторов.</summary>
    private static bool ПростойEnter(KeyEventArgs событие) =>
        событие.Key == Key.Enter && событие.KeyModifiers == KeyModifiers.None;

    private static void Нажатие(object? отправитель, KeyEventArgs событие)
    {
        if (отправитель is not AutoCompleteBox поле)
            return;
        // Список подсказок открыт — Enter выбирает подсказку штатно, не добавляет часть.
        bool ждёмОтпускания = ПростойEnter(событие) && !поле.IsDropDownOpen
            && поле.DataContext is ЧастьЧека or ВводОперации { Составной: false };
        // The flag is rewritten on every key-down. Any other key, or Enter while the dropdown is
        // open, clears a pending Enter.
        поле.SetValue(ЖдёмОтпусканияProperty, ждёмОтпускания);
        if (ждёмОтпускания)
            событие.Handled = true;
    }

    private static void Отпускание(object? отправитель, KeyEventArgs событие)
    {
        // Only a key-up that follows a matching key-down on this same field acts. An Enter pressed
        // elsewhere and released here is ignored.
        if (отправитель is not AutoCompleteBox поле || !ПростойEnter(событие)
            || !поле.GetValue(ЖдёмОтпусканияProperty))
        {
            return;
        }
        // The flag is cleared before adding, so a repeated key-up cannot add a second line.
        поле.SetValue(ЖдёмОтпусканияProperty, false);
        событие.Handled = true;
        Добавить(поле);
    }

    /// <summary>
    /// Enter в поле статьи: в простом вводе набранное разбивается на строки и курсор
    /// встаёт в последнюю; в составном в запись, найденную среди предков поля,
    /// добавляется новая строка. Курсор встаёт в поле статьи новой строки.
    /// </summary>
    public static ЧастьЧека? Добавить(AutoCompleteBox поле)
    {
        // Простой ввод: разбить набранное на строки и встать в последнюю.
        if (поле.DataContext is ВводОперации простой && !простой.Составной)
        {
            // Only the expense input fills values from the line's caption. Other simple inputs go
            // straight to splitting.
            ВводРасхода? расход = простой as ВводРасхода;
            if (расход != null)
                расход.ПодставитьПоПодписиСтроки();
            простой.Разбить();
            // If splitting produced no lines, there is nowhere to put the cursor, so null is
            // returned.
            if (простой.Части.Count == 0)
                return null;
            ЧастьЧека новая = простой.Части[^1];
            ПоставитьКурсор(TopLevel.GetTopLevel(поле), новая);
            return новая;
        }

        // Составная операция: запись ищется среди предков поля.
        ВводОперации? ввод = null;
        Visual? корень = null;
        // The search starts at the field itself and stops at the nearest ancestor that holds a
        // ВводОперации.
        for (Visual? п = поле; п != null; п = п.GetVisualParent())
        {
            if (п is not null && п.DataContext is ВводОперации хозяин)
            {
                ввод = хозяин;
                корень = п;
                break;
            }
        }
        // A field outside any operation record adds nothing and returns null.
        if (ввод == null || корень == null)
            return null;
        (поле.DataContext as ЧастьЧека)?.ПодставитьПоПодписи();
        ЧастьЧека новый = ввод.ДобавитьЧасть();
        ПоставитьКурсор(корень, новый);
        return новый;
    }

    /// <summary>
    /// Клавиши карточки операции: Enter с клавишей команды записывает ввод и закрывает
    /// карточку; простой Enter в поле суммы строки чека (если там не выражение)
    /// добавляет следующую строку, а в пустой последней строке убирает её и записывает ввод.
    /// </summary>
    public static void ПодключитьКарточку(FAContentDialog окно, ВводОперации ввод)
    {
        bool закрывается = false;
        ЧастьЧека? ждёт = null;
        bool записатьЖдёт = false;
        // Once closing has begun, the flag stays set. Later Enter presses in this dialog are then
        // ignored.
        окно.Closing += (_, _) => closing();

        void closing()
            => закрывается = true;

        // Нажатие Enter ловится туннелем, до обработки в самих полях.
        окно.AddHandler(InputElement.KeyDownEvent, keyDown,
            Avalonia.Interactivity.RoutingStrategies.Tunnel);

        void keyDown(object? _, KeyEventArgs клавиша)
        {
            if (клавиша.Key != Key.Enter || закрывается)
                return;
            // Command plus Enter is only marked on key-down. Saving waits for key-up, so the
            // release does not land in whatever control gets focus after the dialog closes.
            if (КлавишаКоманды.Ровно(клавиша.KeyModifiers))
            {
                записатьЖдёт = true;
                клавиша.Handled = true;
                return;
            }
            // If the amount field holds an expression, Enter is left to the field so the
            // calculator can evaluate it.
            if (клавиша.KeyModifiers == KeyModifiers.None
                && TopLevel.GetTopLevel(окно)?.FocusManager?.GetFocusedElement()
                    is TextBox { DataContext: ЧастьЧека новая } поле
                && НоваяСтрокаПоEnter.GetСуммаСтроки(поле)
                && !Калькулятор.ЭтоВыражение(поле.Text))
            {
                // Строку добавит отпускание Enter.
                ждёт = новая;
                клавиша.Handled = true;
            }
        }

        // Пара Enter вниз и вверх (как у поля статьи): записывать — на отпускании.
        окно.AddHandler(InputElement.KeyUpEvent, keyUp,
            Avalonia.Interactivity.RoutingStrategies.Tunnel);

        void keyUp(object? _, KeyEventArgs клавиша)
        {
            // Key-up for Enter is handled here regardless of its modifiers. Only the flags set on
            // key-down decide what happens.
            if (клавиша.Key != Key.Enter)
                return;
            if (записатьЖдёт)
            {
                записатьЖдёт = false;
                клавиша.Handled = true;
                НоваяСтрокаПоEnter.Записать(окно, ввод);
                return;
            }
            // Нажатие в поле суммы отметило строку:
            if (ждёт is not { } новая)
                return;
            ждёт = null;
            клавиша.Handled = true;
            // A line marked just before closing is dropped, but the key is still consumed.
            if (закрывается)
                return;
            // An empty line is removed only when it is the last one and at least one other line
            // remains. A lone empty line instead gets a new line after it.
            if (новая.Статья.Статья == null && string.IsNullOrWhiteSpace(новая.Сколько)
                && string.IsNullOrWhiteSpace(новая.Примечание) && новая.Количество == null
                && ввод.Части.Count > 1 && ввод.Части[^1] == новая)
            {
                // Последняя строка пуста: убрать её и записать.
                ввод.УбратьЧасть(новая);
                НоваяСтрокаПоEnter.Записать(окно, ввод);
                return;
            }
            // Values from the caption are filled in before the next line is created, so the
            // finished line is complete when focus leaves it.
            новая.ПодставитьПоПодписи();
            ЧастьЧека новый = ввод.ДобавитьЧасть();
            ПолеВыбора.ПоставитьКурсор(окно, новый.Статья);
        }
    }

    /// <summary>Закрепить набранное в полях карточки и, если предупреждать не о чем и ввод сохранён, закрыть её.</summary>
    private static void Записать(FAContentDialog окно, ВводОперации ввод)
    {
        // Text still being typed is committed first. Otherwise the warning check and the save
        // would miss the last edit.
        ШтамповкаКарточки.ЗакрепитьНабранное(TopLevel.GetTopLevel(окно));
        if (ввод.НадоПредупредить())
            return;
        if (ввод.Сохранить())
            окно.Hide(FAContentDialogResult.Primary);
    }

    /// <summary>
    /// Поставить курсор в поле статьи строки, когда разметка новой строки будет готова.
    /// </summary>
    private static void ПоставитьКурсор(Visual? корень, ЧастьЧека строка)
    {
        if (корень == null)
            return;
        // Posting at Loaded priority delays the search until the new line's visuals are created
        // and laid out.
        Dispatcher.UIThread.Post(() =>
        {
            ПолеВыбора? поле = корень.GetVisualDescendants().OfType<ПолеВыбора>()
                .FirstOrDefault(п => п.DataContext == строка.Статья && п.IsEffectivelyVisible);
            if (поле == null)
                return;
            // Focus goes to the inner TextBox, because the caret lives there rather than in the
            // ПолеВыбора.
            TextBox? вводСтатьи = поле.GetVisualDescendants().OfType<TextBox>().FirstOrDefault();
            if (вводСтатьи == null)
                return;
            вводСтатьи.Focus();
        }, DispatcherPriority.Loaded);
    }
}
