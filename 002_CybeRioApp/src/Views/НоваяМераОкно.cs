/*
 * Builds a small dialog that creates a unit of measure from a symbol, a name and a count of
 * decimal places from 0 to 3, and returns the new item. Validation and saving are left to
 * НоваяМера.Завести, which runs when the primary button is pressed. If it refuses, its message
 * appears under the fields and the dialog stays open so the input can be corrected. The captured
 * local заведённая carries the result from the click handler back to the caller once ShowAsync
 * finishes.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Маленькое окно заведения новой единицы измерения. Сама запись живёт в <see cref="НоваяМера"/>.
/// </summary>
public static class НоваяМераОкно
{
    /// <summary>Показать окно. Заведённая единица или <c>null</c>, если её не завели.</summary>
    public static async Task<ПунктМеры?> Спросить(Control откуда, CybeRio.Data.КонтекстБазы база)
    {
        // Stays null when the dialog is closed without a successful Завести.
        ПунктМеры? заведённая = null;
        TextBox поОбозначению = new()
        {
            Width = 110,
            Height = 38,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            PlaceholderText = "чашка",
        };
        TextBox поНазванию = new()
        {
            Width = 240,
            Height = 38,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            PlaceholderText = "Чашка",
        };
        // The index equals the number of decimal places: the item "2" at index 2 allows amounts
        // such as 1,25.
        ComboBox знакиВыбор = new()
        {
            Width = 110,
            Height = 38,
            HorizontalAlignment = HorizontalAlignment.Left,
            ItemsSource = new[] { "0", "1", "2", "3" },
            SelectedIndex = 0,
        };
        // Hidden until Завести refuses the input; its colour follows the dynamic resource Минус.
        TextBlock беда = new()
        {
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            FontSize = 12.5,
            IsVisible = false,
            MaxWidth = 380,
            [!TextBlock.ForegroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("Минус"),
        };

        StackPanel panel = new()
        {
            Width = 380,
            Spacing = 10,
        };
        panel.Children.Add(new TextBlock
        {
            Text = "Обозначение пишется в строке записи («3 чашки»), название — в списках. "
                + "Знаки после запятой нужны, если меру дробят: 1,5 кг.",
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            FontSize = 12.5,
        });
        // The captions are passed as empty strings, so each row's caption TextBlock shows no text.
        panel.Children.Add(строка("", поОбозначению));
        panel.Children.Add(строка("", поНазванию));
        panel.Children.Add(строка("", знакиВыбор));
        panel.Children.Add(беда);

        FAContentDialog диалог = new()
        {
            Title = "Новая единица измерения",
            Content = panel,
            PrimaryButtonText = "Завести",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };

        // The deferral is completed in the same handler after Завести; setting Cancel keeps the
        // dialog open after a refusal.
        диалог.PrimaryButtonClick += (_, аргументы) =>
        {
            FluentAvalonia.Core.FADeferral deferral = аргументы.GetDeferral();
            // A SelectedIndex of -1 (nothing selected) is passed as 0 places. Each attempt
            // overwrites заведённая, so a refused attempt leaves it null.
            заведённая = НоваяМера.Завести(
                база,
                поОбозначению.Text ?? string.Empty,
                поНазванию.Text ?? string.Empty,
                знакиВыбор.SelectedIndex < 0 ? 0 : знакиВыбор.SelectedIndex,
                out string? несогласие);
            if (заведённая is null)
            {
                беда.Text = несогласие;
                беда.IsVisible = true;
                аргументы.Cancel = true;
            }

            deferral.Complete();
        };

        // The dialog is anchored to the window that contains откуда; if that top level is not a
        // Window, the cast yields null.
        await диалог.ShowAsync(TopLevel.GetTopLevel(откуда) as Window);
        return заведённая;
    }

    /// <summary>
    /// Stacks a small caption above the field; the caption carries the подпись class for styling.
    /// </summary>
    private static Control строка(string подпись, Control поле)
    {
        StackPanel stack = new() { Spacing = 3 };
        stack.Children.Add(new TextBlock { Text = подпись, FontSize = 11.5, Classes = { "подпись" } });
        stack.Children.Add(поле);
        return stack;
    }
}
