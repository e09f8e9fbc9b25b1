/*
 * Lets the user pick which bank-and-term suggestions from account names to apply to the deposits
 * model. The handler asks the model for suggestions and, when there are none, calls Перечитать and
 * stops. Otherwise it builds one checkbox per suggestion, shows a confirmation dialog, and passes
 * only the still-checked suggestions to Подставить. An error from Подставить is shown in a second
 * dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Input;
using CybeRio.App.ViewModels;
using CybeRio.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>Раздел блока «Вклады».</summary>
public partial class РазделВкладов : UserControl
{
    // Банк и срок из названий счетов: предложения разбора показываются
    // списком с галками, отмеченные подставляются.
    private async void Названия_ШаблонаВкладов(object? отправитель, RoutedEventArgs е)
    {
        // Without a ВкладыМодель as DataContext the click does nothing.
        if (DataContext is not ВкладыМодель модель)
            return;
        var список = модель.Предложения();
        // No dialog opens when there is nothing to propose.
        if (список.Count == 0)
        {
            модель.Перечитать();
            return;
        }
        // Each checkbox is paired with its suggestion so its state can be mapped back after the
        // dialog closes.
        var отмеченные = new List<(CheckBox флажок, ПредложениеВклада предложение)>();
        var панель = new StackPanel { Spacing = 4 };
        foreach (var п in список)
        {
            // Every box starts checked, so pressing Подставить without changes applies all
            // suggestions.
            var флажок = new CheckBox
            {
                IsChecked = true,
                Content = new TextBlock
                {
                    Text = ВкладыМодель.Подпись(п),
                    TextWrapping = TextWrapping.Wrap,
                },
            };
            отмеченные.Add((флажок, п));
            панель.Children.Add(флажок);
        }
        var подробно = new DockPanel { MaxWidth = 620 };
        var поясн = new TextBlock
        {
            Text = "Банк найден в названии счёта или его группы, дата окончания — в названии "
                   + "счёта. Уже заполненное не меняется. Снимите галку там, где программа ошиблась; "
                   + "поправить потом можно в карточке счёта.",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 10),
        };
        // Docking the explanation at the top lets the scroll viewer take the remaining height.
        DockPanel.SetDock(поясн, Dock.Top);
        подробно.Children.Add(поясн);
        подробно.Children.Add(new ScrollViewer
        {
            Content = панель,
            MaxHeight = 420,   // много счетов — с прокруткой, без этого диалог вырастает за окно
        });
        var ответ = await new FAContentDialog
        {
            Title = "Банк и срок из названий",
            Content = подробно,
            PrimaryButtonText = "Подставить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        }.ShowAsync();
        // Cancel or any other way of closing applies nothing.
        if (ответ != FAContentDialogResult.Primary)
            return;
        // Comparing with true counts a null IsChecked as unchecked.
        var выбранные = отмеченные
            .Where(г => г.флажок.IsChecked == true)
            .Select(г => г.предложение)
            .ToList();
        try
        {
            модель.Подставить(выбранные);
        }
        catch (Exception ош)
        {
            // The exception is caught here so it does not escape this async void handler.
            await new FAContentDialog
            {
                Title = "Не получилось",
                Content = "Ничего не записано: " + ош.Message,
                CloseButtonText = "Понятно",
            }.ShowAsync();
        }
    }
}
