/*
 * Marks a deadline as done through a dialog. It reads the deadline without tracking. A deadline
 * tied to a medicine goes to the medicine purchase dialog instead; any other deadline gets fields
 * for the mark day, the next due date, the mileage and a note. The Отметить button parses the
 * input and calls СлужбаСроков.Отметить on the same context that was opened here. A refusal
 * cancels the click, so the dialog stays open and shows the objections. после runs only after a
 * successful mark or purchase.
 */
using Avalonia.Controls;
using CybeRio.Data;
using FluentAvalonia.UI.Controls;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

public partial class РазделСроков
{
    /// <summary>
    /// «Сделано»: день отметки (сегодня), пробег — у срока машины, новый срок (по повтору от дня
    /// отметки) и примечание. Служба сроков записывает отметку; отказ остаётся в диалоге.
    /// </summary>
    internal static async Task Отметка(Func<КонтекстБазы> контекст, Guid срокИд, Action после)
    {
        using var база = контекст();
        var срок = база.Сроки.AsNoTracking().FirstOrDefault(с => с.Ид == срокИд);
        if (срок is null)
            return;
        // Срок «Купить …» лекарства закрывается покупкой лекарства, а не этой отметкой.
        if (new СлужбаСемьи(база).ЛекарствоСрока(срокИд) is { } лекарство)
        {
            // The medicine dialog gets the context factory, not the open база. после is called
            // only when that dialog reports a purchase, and in either case this dialog is never
            // shown.
            if (await ДиалогЛекарства.Купил(контекст, лекарство))
                после();
            return;
        }
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var день = new CalendarDatePicker { SelectedDate = DateTime.Today };
        var новыйДо = new CalendarDatePicker
        {
            SelectedDate = СлужбаСроков.ПовторПосле(срок, сегодня)?.ToDateTime(TimeOnly.MinValue),
        };
        var км = new TextBox { IsVisible = срок.МашинаИд is not null };
        var строкаКм = ПодписанноеПоле("Пробег, км", км);
        // The label row is hidden together with the box, so a deadline without МашинаИд shows no
        // mileage line at all.
        строкаКм.IsVisible = км.IsVisible;
        var примечание = new TextBox();
        var беда = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Foreground = Avalonia.Media.Brushes.IndianRed, IsVisible = false };
        var диалог = new FAContentDialog
        {
            Title = "Сделано: " + срок.Название,
            Content = new StackPanel
            {
                Spacing = 6,
                Children =
                {
                    ПодписанноеПоле("День отметки", день),
                    ПодписанноеПоле("Следующий срок", новыйДо),
                    строкаКм,
                    ПодписанноеПоле("Примечание", примечание),
                    беда,
                },
            },
            PrimaryButtonText = "Отметить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        диалог.PrimaryButtonClick += (_, событие) =>
        {
            long? пробег = null;
            // Whitespace is stripped before parsing, so «87 450» becomes 87450. An empty box
            // leaves пробег null.
            var текст = new string((км.Text ?? string.Empty).Where(з => !char.IsWhiteSpace(з)).ToArray());
            if (км.IsVisible && текст.Length > 0)
            {
                if (!long.TryParse(текст, out var число))
                {
                    (беда.Text, беда.IsVisible, событие.Cancel) = ("Пробег — число километров: «87450».", true, true);
                    return;
                }
                пробег = число;
            }
            var итог = new СлужбаСроков(база).Отметить(срокИд,
                DateOnly.FromDateTime(день.SelectedDate ?? DateTime.Today), пробег,
                новыйДо.SelectedDate is { } до ? DateOnly.FromDateTime(до) : null,
                string.IsNullOrWhiteSpace(примечание.Text) ? null : примечание.Text.Trim());
            if (!итог.Удалось)
            {
                (беда.Text, беда.IsVisible, событие.Cancel) = (string.Join(" ", итог.Возражения.Select(в => в.Текст)), true, true);
                // Clearing the tracker drops whatever the failed attempt left tracked, so a second
                // press starts from the database state.
                база.ChangeTracker.Clear();
            }
        };
        if (await диалог.ShowAsync() == FAContentDialogResult.Primary)
            после();
    }
}
