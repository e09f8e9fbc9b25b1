/*
 * Shows one month's budget plan and forwards its buttons to the БюджетМодель held in DataContext;
 * each of them does nothing when DataContext is something else. A tunnel-phase key handler turns
 * text boxes with the "план" class into an editor: Escape restores the recorded amount and Enter
 * commits it. On Enter, the (Вид, Ид) keys of later plannable rows are captured before the plan is
 * assigned. A background-priority callback then looks those keys up again and focuses the first
 * usable plan box it finds. The composition button opens a dialog over a selection from the model
 * and applies that selection only on the primary button.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>
/// План месяца: факт по категориям, по которому проходит срок, и, к нему, столько,
/// чтобы вся сумма проходила за этот месяц.
/// </summary>
public partial class РазделБюджета : UserControl
{
    public РазделБюджета()
    {
        InitializeComponent();
        // Registering the handler in the constructor keeps it for the control's whole life, and
        // Tunnel routing runs it before bubbling handlers inside the row.
        AddHandler(KeyDownEvent, КлавишаВПлане, RoutingStrategies.Tunnel);
    }

    private БюджетМодель? Модель => DataContext as БюджетМодель;

    /// <summary>
    /// Enter записывает план и переводит на строку ниже, Escape - отменяет правку план.
    /// Перехват на туннеле, потому что иначе Enter и дальше отдаст кнопка
    /// "стандартная" в этом окне.
    /// </summary>
    private void КлавишаВПлане(object? отправитель, KeyEventArgs аргументы)
    {
        // The key counts only without modifiers, so Shift+Enter and similar passes through. The
        // source may be the TextBox itself (the true argument) or a descendant of it, and the box
        // needs the "план" class.
        if (аргументы.KeyModifiers != KeyModifiers.None ||
            аргументы.Source is not Visual источник ||
            (источник as TextBox ?? источник.FindAncestorOfType<TextBox>(true))
            is not { } поле || !поле.Classes.Contains("план"))
        {
            return;
        }

        // Without the row's display item or the model, the key goes on untouched.
        if (поле.DataContext is not СтрокаБюджетаПоказ строка ||
            DataContext is not БюджетМодель модель)
        {
            return;
        }

        if (аргументы.Key == Key.Escape)
        {
            // Привязка уже вернула строке записанное, текст в поле только ждет,
            // чтобы его снесли с экрана.
            поле.Text = строка.ЗаписанныйПлан;
            // Selecting the restored text lets the next keystroke replace it, and Handled stops
            // Escape from travelling further.
            поле.SelectAll();
            аргументы.Handled = true;
            return;
        }

        if (аргументы.Key != Key.Enter)
        {
            return;
        }

        // Enter is handled before validation, so even a rejected amount never reaches outer Enter
        // handlers.
        аргументы.Handled = true;
        string суммой = поле.Text ?? string.Empty;

        if (!модель.МожноЗаписатьПлан(суммой))
        {
            // A rejected amount stays in the box, selected for retyping, and focus does not move.
            поле.SelectAll();
            return;
        }

        // Keys are taken before План is set, because rows are matched later by (Вид, Ид) and not
        // by index. If the edited row is at index 2 and rows 3 and 5 are plannable, дальше holds
        // their two keys; an index of -1 would make Skip(0) take every plannable row.
        int номер = модель.Строки.IndexOf(строка);
        List<(ВидСтрокиБюджета Вид, Guid Ид)> дальше = модель.Строки.Skip(номер + 1)
            .Where(с => с.МожноПланировать)
            .Select(Ключ)
            .ToList();
        (ВидСтрокиБюджета Вид, Guid Ид) своя = Ключ(строка);

        строка.План = суммой;

        // Строка встает на место только на следующем снимке, а переходить
        // нужно по тому, что получилось.
        Dispatcher.UIThread.Post(
            () => КПлануСтроки(дальше, своя),
            DispatcherPriority.Background);
    }

    private static (ВидСтрокиБюджета Вид, Guid Ид) Ключ(СтрокаБюджетаПоказ строка) =>
        (строка.Вид, строка.Ид);

    private void КПлануСтроки(
        IReadOnlyList<(ВидСтрокиБюджета Вид, Guid Ид)> дальше,
        (ВидСтрокиБюджета Вид, Guid Ид) своя)
    {
        if (this.FindControl<ItemsControl>("СтрокиБюджета") is not { } список ||
            Модель is not { } модель)
        {
            return;
        }

        // Later rows are tried in their captured order, and the edited row comes last. The first
        // key still in the list whose container has an enabled plan box gets focus; if none
        // qualifies, focus stays where it was.
        foreach ((ВидСтрокиБюджета Вид, Guid Ид) ключ in дальше.Append(своя))
        {
            int номер = модель.Строки.ToList().FindIndex(
                с => (с.Вид, с.Ид) == ключ);

            if (номер >= 0 && ПолеПлана(список, номер) is { } поле)
            {
                поле.Focus();
                поле.SelectAll();
                return;
            }
        }
    }

    private static TextBox? ПолеПлана(ItemsControl список, int номер)
    {
        // With no container at that index there is no box to find, so the caller moves on to the
        // next key.
        if (номер < 0 || список.ContainerFromIndex(номер) is not Control строка)
        {
            return null;
        }

        return строка.GetVisualDescendants().OfType<TextBox>()
            .FirstOrDefault(т => т.Classes.Contains("план") && т.IsEffectivelyEnabled);
    }

    /// <summary>
    /// Navigation and fill buttons only forward to the model, and the null-conditional makes them
    /// no-ops without a БюджетМодель.
    /// </summary>
    private void Назад(object? отправитель, RoutedEventArgs аргументы) => Модель?.Назад();

    private void Вперёд(object? отправитель, RoutedEventArgs аргументы) => Модель?.Вперёд();

    private void Сегодняшний(object? отправитель, RoutedEventArgs аргументы) =>
        Модель?.Сегодняшний();

    private void ИзОбычного(object? отправитель, RoutedEventArgs аргументы) =>
        Модель?.ЗаполнитьИзОбычного();

    private void ИзПрошлого(object? отправитель, RoutedEventArgs аргументы) =>
        Модель?.КакВПрошлом();

    private void ПеренестиОстатки(object? отправитель, RoutedEventArgs аргументы) =>
        Модель?.ПеренестиОстатки();

    private void ОтменитьПеренос(object? отправитель, RoutedEventArgs аргументы) =>
        Модель?.ОтменитьПеренос();

    private void ВыбратьСостав(object? отправитель, RoutedEventArgs аргументы) => Состав();

    private async Task Состав()
    {
        if (Модель is not { } модель)
        {
            return;
        }

        // The dialog edits выбор. Cancelling or any non-primary close simply leaves it unapplied.
        ВыборСостава выбор = модель.НачатьВыборСостава();

        FAContentDialog диалог = new()
        {
            Title = "Состав бюджета",
            Content = new ДиалогСоставаБюджета { DataContext = выбор },
            PrimaryButtonText = "Готово",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };

        // Состав подбирают, глядя на свои желания месяц за месяцем, широкому
        // окну тут есть место.
        диалог.Resources["ContentDialogMaxWidth"] = 760d;

        if (await диалог.ShowAsync() == FAContentDialogResult.Primary)
        {
            модель.ПринятьСостав(выбор);
        }
    }

    private void Стереть(object? отправитель, RoutedEventArgs аргументы) =>
        Модель?.СтеретьПлан();
}
