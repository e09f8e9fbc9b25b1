/*
 * Shows a dialog for creating or editing a payment reminder, backed by a view model built over a
 * database context that lives for the whole call. Saving runs inside the Save button handler.
 * Deleting is offered only when editing, needs a confirmation, and reports any failure; returns
 * true only after a successful save or delete.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Заведение / правка «Напоминания о платеже».</summary>
public partial class ДиалогНапоминанияПлатежа : UserControl
{
    public ДиалогНапоминанияПлатежа() => InitializeComponent();

    /// <summary>
    /// Показать диалог. <paramref name="ид"/> = null — новое напоминание; <paramref name="день"/> — дата, под
    /// которую предложить первое. Возвращает true, если что-то сохранили или удалили.
    /// </summary>
    public static async Task<bool> Показать(Func<КонтекстБазы> контекст, Guid? ид = null, DateOnly? день = null, Control? откуда = null)
    {
        // The context is disposed only when the method returns, so the model can still use it
        // while saving or deleting after the dialog closes.
        using var база = контекст();
        var модель = new НапоминаниеПлатежаМодель(база, ид, день);
        var диалог = new FAContentDialog
        {
            Title = модель.Заголовок,
            Content = new ДиалогНапоминанияПлатежа { DataContext = модель },
            PrimaryButtonText = "Сохранить",
            SecondaryButtonText = модель.ЭтоПравка ? "Удалить" : string.Empty,
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        диалог.Resources["ContentDialogMaxWidth"] = 560d;
        // If saving fails, the close is cancelled, so the dialog stays open for the user to
        // correct input.
        диалог.PrimaryButtonClick += (_, событие) => { var отсрочка = событие.GetDeferral(); событие.Cancel = !модель.Сохранить(); отсрочка.Complete(); };

        var результат = откуда is null
            ? await диалог.ShowAsync()
            : await диалог.ShowAsync(TopLevel.GetTopLevel(откуда));

        if (результат == FAContentDialogResult.Primary) return true;
        // Cancel or any other close saves nothing.
        if (результат != FAContentDialogResult.Secondary) return false;
        if (!await РазделСроков.Спросить("Удалить напоминание?",
                $"Напоминание «{модель.Название}» пропадёт из «Календаря» и с «Главной». Вернуть — Ctrl+Z.", "Удалить"))
            return false;
        var итог = модель.Удалить();
        // Only a failed delete is reported, with an empty title.
        if (!итог.Удалось) await РазделСроков.Сказать(string.Empty, итог);
        return итог.Удалось;
    }
}
