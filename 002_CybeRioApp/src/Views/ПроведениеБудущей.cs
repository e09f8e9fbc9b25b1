using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>
/// Спрашивает, нужно ли провести запись сегодняшним числом вместо её будущей
/// даты.
/// </summary>
public static class ПроведениеБудущей
{
    /// <summary>
    /// Спросить, нужно ли провести запись сегодня, а не этой её датой.
    /// Резолюция: null — отмена правки, true — провести сегодняшним числом,
    /// false — оставить дату как есть (и без вопроса, если дата не в будущем).
    /// </summary>
    public static async Task<bool?> Спросить(Control откуда, DateOnly дата, string? что)
    {
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // Today or earlier returns false without showing the dialog, so callers keep the date as
        // is.
        if (дата <= сегодня) return false;

        // An empty description or a lone dash is shown as a generic label rather than quoted.
        var подпись = string.IsNullOrWhiteSpace(что) || что == "—"
            ? "Эта запись"
            : $"Запись «{что}»";
        var dialog = new FAContentDialog
        {
            Title = "Провести раньше срока?",
            Content = new TextBlock
            {
                Text = $"{подпись} стоит на {дата:dd.MM.yyyy} — это позже сегодняшнего дня. "
                     + $"Проведённая этой датой, она войдёт в остатки счетов только {дата:dd.MM.yyyy}, "
                     + "а до тех пор будет помечена значком у остатка.\n\n"
                     + "Если деньги уже пришли или ушли — проведите сегодняшним числом.",
                MaxWidth = 440,
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = "Сегодняшним числом",
            SecondaryButtonText = $"Оставить {дата:dd.MM}",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };

        // Anything other than Primary or Secondary, including closing the dialog, yields null,
        // meaning the edit is cancelled.
        return await dialog.ShowAsync(TopLevel.GetTopLevel(откуда)) switch
        {
            FAContentDialogResult.Primary => true,
            FAContentDialogResult.Secondary => false,
            _ => null,
        };
    }
}
