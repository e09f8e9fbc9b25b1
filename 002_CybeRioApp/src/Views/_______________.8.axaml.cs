using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>
/// Раздел «Календарь».
/// </summary>
public partial class РазделКалендаря : UserControl
{
    /// <summary>
    /// The path is resolved against each list item's DataContext.
    /// </summary>
    private static Control ПостроитьТекстСвойства(string путь)
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(путь)
        };
    }

    private static Control ПостроитьТусклыйМоноширинныйТекст()
    {
        // An empty Binding targets the item itself, so its string form is shown; the font list
        // falls back left to right when a face is missing.
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(),
            FontSize = 12,
            Classes = { "тускло" },
            FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace")
        };
    }

    /// <summary>Одна сумма уточняющегося платежа: подставлена прошлая; null — закрыто без подтверждения.</summary>
    internal static async Task<string?> СпроситьСумму(long прошлая, int знаков, string единица, string название)
    {
        var поле = new TextBox
        {
            Text = Деньги.ДляПравки(прошлая, знаков),
            Width = 200,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            FontFamily = new FontFamily("Cascadia Mono, Consolas, monospace"),
        };
        var диалог = new FAContentDialog
        {
            Title = "Сколько на этот раз?",
            Content = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new TextBlock { Text = "«" + название + "»: сумма уточняется каждый раз. Подставлена прошлая — поправьте, если пришло иначе.", TextWrapping = TextWrapping.Wrap, MaxWidth = 400 },
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            поле,
                            new TextBlock { Text = единица, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center },
                        },
                    },
                },
            },
            PrimaryButtonText = "Подтвердить",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Selecting the prefilled previous amount lets typing replace it outright.
        диалог.Opened += (_, _) =>
        {
            поле.Focus();
            поле.SelectAll();
        };
        // Returns the raw text without parsing it, or null when cancelled.
        return (await диалог.ShowAsync()) == FAContentDialogResult.Primary ? поле.Text : null;
    }
}
