/*
 * A splash window that stays up for the whole opening of a base and also serves as its busy
 * indicator through IПоказЗанятости. НачатьЗанятость names the current work, Ход updates the
 * detail line and the bar, Итог hides the bar, and Сказать turns the window into a message with a
 * Понятно button. The task that Сказать returns completes on the button click, on Снять, or when
 * the window is closed, so nobody awaiting it is left hanging.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>
/// Заставка открытия базы: имя базы, что сейчас делается, полоса хода.
/// Одна на всё открытие — от пароля до главного окна; долгая работа показывается на ней же.
/// </summary>
public sealed class ОкноЗаставки : Window, IПоказЗанятости
{
    private readonly TextBlock _что;
    private readonly TextBlock _текст;
    private readonly ProgressBar _полоса;
    private readonly Button _понятно;
    /// <summary>
    /// The pending acknowledgement from Сказать. It is null until the first message, which is why
    /// it is null-checked.
    /// </summary>
    private TaskCompletionSource? _понял;

    private ОкноЗаставки(string имяБазы)
    {
        Title = "Домашние финансы";
        Width = 420;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // No title bar and a fixed size; the content border draws the edge instead.
        WindowDecorations = WindowDecorations.None;
        this[!BackgroundProperty] = new DynamicResourceExtension("ФонПанели");
        _что = new TextBlock { Text = "Открываем базу…", FontSize = 13, TextWrapping = TextWrapping.Wrap };
        _полоса = new ProgressBar { IsIndeterminate = true, Height = 6, Minimum = 0, Maximum = 1 };
        _текст = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, IsVisible = false };
        _текст[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ТекстТусклый");
        _понятно = new Button { Content = "Понятно", HorizontalAlignment = HorizontalAlignment.Right, IsVisible = false };
        _понятно.Click += (_, _) => _понял?.TrySetResult();
        Content = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(28, 24),
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("Черта"),
            Child = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new TextBlock { Text = имяБазы, FontSize = 20, FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis },
                    _что, _полоса, _текст, _понятно,
                },
            },
        };
        Closed += (_, _) =>
        {
            // Закрыта lets Показать and Закрыть skip a window that is already closed.
            Закрыта = true;
            _понял?.TrySetResult();
        };
    }

    /// <summary>Заставка базы, ещё не показанная.</summary>
    public static ОкноЗаставки Создать(string имяБазы) => new(имяБазы);

    /// <summary>Заставка базы, сразу на экране.</summary>
    public static ОкноЗаставки Поднять(string имяБазы)
    {
        var заставка = Создать(имяБазы);
        заставка.Show();
        return заставка;
    }

    /// <summary>Заставку уже закрыли.</summary>
    public bool Закрыта { get; private set; }

    /// <summary>Закрыть, если ещё открыта.</summary>
    public void Закрыть()
    {
        if (!Закрыта) Close();
    }

    /// <summary>Началась работа: её название вместо прежнего, полоса снова крутится.</summary>
    public void НачатьЗанятость(string что)
    {
        _что.Text = что;
        _текст.IsVisible = false;
        _понятно.IsVisible = false;
        _полоса.IsVisible = true;
        // Only НачатьЗанятость makes the bar visible again after Итог or Сказать has hidden it;
        // Ход never does.
        _полоса.IsIndeterminate = true;
    }

    public bool Виден => IsVisible;

    public DateTime? ПоказанВ { get; private set; }

    public void Показать()
    {
        // ??= keeps the first show time, and later calls leave it unchanged.
        ПоказанВ ??= DateTime.UtcNow;
        if (!Закрыта && !IsVisible) Show();
    }

    public void Ход(string? текст, double? доля = null)
    {
        // A null text leaves the line as it is, and an empty one hides it.
        if (текст != null) { _текст.Text = текст; _текст.IsVisible = текст.Length > 0; }
        // A fraction switches the bar to a determinate fill on the 0 to 1 range, so 0.25 fills a
        // quarter.
        if (доля is { } д) { _полоса.IsIndeterminate = false; _полоса.Value = д; }
    }

    /// <summary>
    /// Reminders reuse the detail line without touching the bar.
    /// </summary>
    public void Напомнить(string текст) => Ход(текст);

    public void Итог(string? текст)
    {
        _полоса.IsVisible = false;
        if (текст != null) Ход(текст);
    }

    public Task Сказать(string заголовок, string текст)
    {
        Показать();
        _полоса.IsVisible = false;
        _что.Text = заголовок;
        Ход(текст);
        _понятно.IsVisible = true;
        _понятно.Focus();
        // Each message gets a fresh completion source, which the button, Снять or closing the
        // window completes.
        _понял = new TaskCompletionSource();
        return _понял.Task;
    }

    /// <summary>Работа кончилась; заставка остаётся до главного окна.</summary>
    public void Снять()
    {
        _понял?.TrySetResult();
        _понятно.IsVisible = false;
    }
}
