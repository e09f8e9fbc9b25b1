/*
 * Shows a dialog for marking a deadline as done or renewed, and calls the given callback once the
 * mark is saved. A deadline tied to a medicine is handed to the medicine purchase dialog instead.
 * For other deadlines, the deadline, the car's latest mileage and the latest existing mark are
 * read through short-lived contexts. The form then suggests the next due date, and the primary
 * button parses the mileage and saves through СлужбаСроков. When the save fails, the dialog stays
 * open and shows the objections.
 */
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using CybeRio.App.Windows;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.App.ViewModels;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

/// <summary>
/// Сроки — страховки, налоги, документы и прочие напоминания.
/// </summary>
/// <see cref="СрокиМодель"/>
public partial class РазделСроков : UserControl
{
    /// <summary>
    /// Shared template that lays out children horizontally and wraps them onto new lines.
    /// </summary>
    static readonly FuncTemplate<Panel?> ПанельПереноса =
        new(() => new WrapPanel { Orientation = Orientation.Horizontal });

    /// <summary>
    /// контекст is called once for each unit of work, and each context is disposed right away. день
    /// preselects the completion date and falls back to today. после runs only after a confirmed,
    /// successful mark.
    /// </summary>
    static async Task ОткрытьОграниченное(Guid срокИд,
        Func<КонтекстБазы> контекст, Action после, DateOnly? день)
    {
        Guid? лекарство;
        using (var контекстЛ = контекст())
            лекарство = new СлужбаСемьи(контекстЛ)
                .ЛекарствоСрока(срокИд);
        // The method returns here whether or not the purchase was confirmed, so the form below
        // never appears for medicine deadlines.
        if (лекарство is { } ид)
        {
            if (await ДиалогЛекарства.Купил(контекст, ид))
                после();
            return;
        }

        Срок срок;
        long? последний;
        DateOnly? последняяОтметка;
        using (var бд = контекст())
        {
            // The entity is read without tracking because it only feeds the form after the context
            // is gone. Машина is loaded for the title, and First throws if the id is missing.
            срок = бд.Сроки.AsNoTracking().Include(с => с.Машина)
                .First(с => с.Ид == срокИд);
            var машинаИд = срок.МашинаИд;
            // Mileage is looked up only for car deadlines, as of today, and serves only as the
            // placeholder hint.
            последний = машинаИд is { } мид
                ? new СлужбаГаража(бд).ПоследнийПробег(мид,
                    DateOnly.FromDateTime(DateTime.Today))?.Км
                : null;
            последняяОтметка = new СлужбаСроков(бд)
                .ПоследняяОтметка(срокИд)?.Дата;
        }
        var дата = new CalendarDatePicker { SelectedDate = (день ??
            DateOnly.FromDateTime(DateTime.Today)).ToDateTime(TimeOnly.MinValue),
            Width = 170 };
        var км = new TextBox
        {
            Width = 170, HorizontalContentAlignment = HorizontalAlignment.Right,
            PlaceholderText = последний is { } л
                ? "было " + СлужбаСроков.Км(л) : "км с одометра",
        };
        var новыйДо = new CalendarDatePicker
        { Width = 170, PlaceholderText = "без даты" };
        var вИсторию = new TextBlock
        { TextWrapping = TextWrapping.Wrap, FontSize = 12,
            Foreground = new SolidColorBrush(Color.Parse("#B87313")),
            IsVisible = false };

        // Becomes true once the user edits the new due date, so later changes to the completion
        // date stop overwriting that edit.
        var датаТронута = false;
        // If the chosen date is earlier than the latest mark, the warning shows and the new date
        // is disabled. For example, with a latest mark of 10.03 and a chosen 01.03, the warning
        // appears. With no marks, the lifted comparison is false.
        DateOnly Проверить()
        {
            var записать = дата.SelectedDate is { } д
                ? DateOnly.FromDateTime(д) : DateOnly.FromDateTime(
                    DateTime.Today);
            var после = записать < последняяОтметка;
            вИсторию.IsVisible = после;
            вИсторию.Text = после
                ? $"Есть отметка позже — от {последняяОтметка:dd.MM.yyyy}: " +
                  "эта ляжет в историю, срок не изменится." : "";
            новыйДо.IsEnabled = !после;
            return записать;
        }
        void Пересчитать()
        {
            var записать = Проверить();
            // Assigning SelectedDate raises the handler below that sets датаТронута, so the flag
            // is reset afterwards to mark the value as computed rather than typed.
            новыйДо.SelectedDate = СлужбаСроков.СледующаяДата(срок, записать)
                ?.ToDateTime(TimeOnly.MinValue);
            датаТронута = false;
        }
        Пересчитать();
        дата.SelectedDateChanged += (_, _) =>
        {
            if (!датаТронута) Пересчитать();
            else Проверить();
        };
        новыйДо.SelectedDateChanged += (_, _) => датаТронута = true;
        датаТронута = false;

        var примечание = new TextBox
        { PlaceholderText = "номер полиса, где делали — по желанию" };
        var беда = new TextBlock
        { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Firebrick,
            IsVisible = false, MaxWidth = 440 };

        // A deadline with neither a month nor a km period is one-off, so an empty new date closes
        // it. Other kinds explain what the next date is counted from.
        var панель = new StackPanel
        {
            Spacing = 10, Width = 440,
            Children =
            {
                new TextBlock { Text =
                    срок.КаждыеМесяцев is null && срок.КаждыеКм is null
                        ? "Срок разовый: впишите новую дату, если она есть " +
                          "(новый паспорт — до какого года), иначе срок закроется."
                        : срок.Вид is ВидСрока.Осаго or ВидСрока.Каско
                        ? "Продлили заранее — новый срок считается от конца прежнего. " +
                          "Если взяли на другой срок, поправьте дату."
                        : срок.Вид == ВидСрока.Налог
                        ? "Следующий срок налога считается от прежнего срока уплаты, " +
                          "а не от дня оплаты. Если он другой, поправьте дату."
                        : срок.Вид == ВидСрока.Кремль
                        ? "Следующее напоминание — от прежнего срока своим числом " +
                          "месяца, а не от дня оплаты. Если оно другое, поправьте дату."
                          : "Следующий срок считается от дня отметки. " +
                            "Если он другой, поправьте дату.",
                    TextWrapping = TextWrapping.Wrap, FontSize = 12,
                    Opacity = 0.8 },
                Поле("Когда сделано", дата),
                вИсторию,
            },
        };
        // The mileage box is added only for car deadlines. When it is absent its text stays empty,
        // which parses to no mileage.
        if (срок.МашинаИд is not null)
            панель.Children.Add(Поле("Пробег, км", км));
        панель.Children.Add(Поле("Теперь до", новыйДо));
        панель.Children.Add(примечание);
        панель.Children.Add(беда);
        var диалог = new FAContentDialog
        {
            Title = "Сделано / продлено — " + срок.Название +
                (срок.Машина is { } м ? $" ({м.Название})" : ""),
            Content = панель, PrimaryButtonText = "Отметить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        диалог.PrimaryButtonClick += (_, событие) =>
        {
            // The deferral holds the dialog while the handler validates and saves, and it is
            // completed on every path at the end.
            var deferral = событие.GetDeferral();
            string? ошибка = null;
            // Пробег пишут группами разрядов: пробелы, в том числе
            // неразрывные, выбрасываются до разбора.
            long? пробег = null;
            // For example, "123 456" becomes "123456" and then 123456, while "12a" produces the
            // error below.
            var цифры = new string((км.Text ?? "")
                .Where(з => !char.IsWhiteSpace(з)).ToArray());
            if (цифры.Length > 0)
            {
                if (long.TryParse(цифры, out var v)) пробег = v;
                else ошибка = "Пробег «" + км.Text + "» — не число.";
            }
            if (ошибка is null)
            {
                using var бд = контекст();
                // A cleared completion date falls back to today, and an empty new due date is
                // passed as null.
                var рез = new СлужбаСроков(бд).Отметить(срокИд,
                    DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today),
                    пробег, новыйДо.SelectedDate is { } нд
                        ? DateOnly.FromDateTime(нд) : null,
                    примечание.Text);
                // The texts of all objections are joined with spaces into a single message.
                if (!рез.Удалось)
                    ошибка = string.Join(" ", рез.Возражения.Select
                        (в => в.Текст));
            }
            беда.Text = ошибка ?? ""; беда.IsVisible = ошибка is not null;
            // Cancelling keeps the dialog open on error. On success it closes with Primary, and
            // после runs.
            событие.Cancel = ошибка is not null; deferral.Complete();
        };
        if (await диалог.ShowAsync() ==
            FAContentDialogResult.Primary) после();
    }
}
