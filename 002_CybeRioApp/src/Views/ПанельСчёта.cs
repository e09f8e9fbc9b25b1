/*
 * Builds parts of the account panel in code. Each sum row is a two-column grid whose label, amount
 * and muted note bind to the row's data context. Copy buttons pass the TextBlock kept in their Tag
 * to the clipboard helper. Removing a reconciliation first gets a preview from the account
 * reference, then asks for confirmation with an optional correction checkbox. It runs the removal
 * through Занятость.КопияПеред and rereads the reference, so the panel shows the stored state.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Панель открытого счёта: строки сумм, копирование чисел в буфер и снятие сверки.</summary>
public partial class ПанельСчёта : UserControl
{
    /// <summary>Убирает сверку после подтверждения: спрашивает, убирать ли вместе с поправкой, убирает и показывает ошибку, если не получилось.</summary>
    private async Task ВыбратьПустоту(СправкаСчёта справка)
    {
        var топ = TopLevel.GetTopLevel(this);
        // The main model comes from the top-level window's DataContext. If it is missing, the
        // null-conditional calls below skip every reread.
        var модель = (топ as Control)?.DataContext as ГлавнаяМодель;
        var что = справка.ПредпросмотрУбратьСверку();
        // A null preview means there is nothing to remove, so the reference is only reread.
        if (что is null) { модель?.Справочник.Перечитать(справка.СчётИд); return; }
        var сПоправкой = new CheckBox
        {
            IsChecked = true,
            IsVisible = что.ЕстьПоправка,
            Content = new TextBlock { Text = что.ПодписьПоправки, TextWrapping = TextWrapping.Wrap },
        };
        // Close is the default button, so pressing Enter keeps the reconciliation.
        var спросили = await new FAContentDialog
        {
            Title = "Убрать сверку",
            Content = new StackPanel { Spacing = 10, MaxWidth = 460, Children = { new TextBlock { Text = что.Вопрос, TextWrapping = TextWrapping.Wrap }, сПоправкой } },
            PrimaryButtonText = "Убрать сверку", CloseButtonText = "Оставить", DefaultButton = FAContentDialogButton.Close,
        }.ShowAsync(топ!);
        if (спросили != FAContentDialogResult.Primary) return;
        // The checkbox is hidden when there is no correction, and this check keeps its default
        // true value from taking effect in that case.
        var убрать = сПоправкой.IsChecked == true && что.ЕстьПоправка;
        string? беда = null;
        // The lambda captures the error text in беда. When КопияПеред returns false, that result
        // is never examined and only the reference is reread.
        if (!await Занятость.КопияПеред(this, "тем как убрать сверку,", () => беда = справка.УбратьСверку(убрать, что.СверкаИд, true), "Убираю сверку…", null))
        {
            модель?.Справочник.Перечитать(справка.СчётИд);
            return;
        }
        if (беда is not null)
        {
            await new FAContentDialog { Title = "Не получилось", Content = беда, CloseButtonText = "Понятно" }.ShowAsync(топ!);
            модель?.Справочник.Перечитать(справка.СчётИд);
            return;
        }
        // After a successful removal both the reference and the main model are reread; on failure
        // only the reference is.
        модель?.Справочник.Перечитать(справка.СчётИд);
        модель?.Перечитать();
    }

    /// <summary>Копирует в буфер число из TextBlock, лежащего в Tag нажатой кнопки.</summary>
    private async void Скопировать(object? отправитель, RoutedEventArgs e)
    {
        // Clicks from anything other than a Button whose Tag is a TextBlock are ignored.
        if (отправитель is Button { Tag: TextBlock число }) await ЧислоВБуфер.Скопировать(this, число.Text);
    }

    /// <summary>Строка суммы: подпись и число в одной строке, под ними тусклое пояснение.</summary>
    private static Control СтрокаСуммы()
    {
        var подпись = new TextBlock { FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(подпись, 0);
        подпись.Bind(TextBlock.TextProperty, new Binding("Подпись"));
        подпись.Bind(TextBlock.FontWeightProperty, new Binding("Итоговая") { Converter = Жирность.Шрифта });

        var сумма = new TextBlock();
        Grid.SetColumn(сумма, 1);
        сумма.Bind(TextBlock.TextProperty, new Binding("Сумма"));
        сумма.Classes.Add("число");
        сумма.Classes.Add("сумма");
        сумма.BindClass("минус", new Binding("Минус"), null);
        сумма.BindClass("приход", new Binding("Приход"), null);
        // The label and the amount bind their weight to Итоговая through the same converter, so a
        // total row is emphasised as a whole line.
        сумма.Bind(TextBlock.FontWeightProperty, new Binding("Итоговая") { Converter = Жирность.Шрифта });

        var пояснение = new TextBlock { FontSize = 10.5, Margin = new Thickness(12, 0, 0, 0) };
        пояснение.Bind(TextBlock.TextProperty, new Binding("Пояснение"));
        пояснение.Classes.Add("тускло");
        пояснение.Classes.Add("сумма");
        пояснение.Bind(Visual.IsVisibleProperty, new Binding("ЕстьПояснение"));

        return new StackPanel
        {
            Margin = new Thickness(0, 2, 0, 2),
            Children =
            {
                new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Children = { подпись, сумма } },
                пояснение,
            },
        };
    }
}
