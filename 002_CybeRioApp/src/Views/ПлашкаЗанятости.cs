/*
 * Overlays a full-window busy panel on a window's overlay layer and implements IПоказЗанятости.
 * Поставить adds it invisible, and Показать dims the window and shows the card; Напомнить, Итог
 * and Сказать call Показать first and then reshape the card, while Ход only changes text and
 * progress. Сказать returns a task that completes when «Понятно» is pressed, when Понять or
 * Клавиша ends the wait, or when Снять removes the panel. The optional cancel callback runs from
 * the «Отменить» button, which then disables itself.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;

namespace CybeRio.App.Views;

/// <summary>
/// Плашка «идёт работа» поверх окна: заголовок, полоса хода, пояснение, напоминание,
/// кнопки «Отменить» и «Понятно».
/// </summary>
public sealed partial class ПлашкаЗанятости : Border, IПоказЗанятости
{
    /// <summary>
    /// The layer the panel lives in; its size drives measuring, and Снять removes the panel from
    /// it.
    /// </summary>
    private readonly OverlayLayer _слой;
    private readonly Border _карточка;
    private readonly TextBlock _заголовок;
    private readonly TextBlock _текст;
    private readonly TextBlock _напоминание;
    private readonly ProgressBar _полоса;
    private readonly Button _отмена;
    private readonly Button _понятно;
    /// <summary>
    /// Completion source for the current «Понятно» wait, null until Сказать is first called; every
    /// path completes it with TrySetResult, so completing it twice is harmless.
    /// </summary>
    private TaskCompletionSource? _понял;

    private ПлашкаЗанятости(OverlayLayer слой, string что, Action? отменить)
    {
        _слой = слой;
        // A transparent background, unlike a null one, makes the whole full-window border
        // hit-testable, so it takes pointer input meant for the window beneath even before the
        // card is shown.
        Background = Brushes.Transparent;
        // The highest z-order keeps the panel above other children of the overlay layer.
        ZIndex = int.MaxValue;
        Focusable = false;
        // If creating the wait cursor throws, the error is ignored and the panel keeps its default
        // cursor.
        try { Cursor = new Cursor(StandardCursorType.Wait); } catch { }

        _заголовок = new TextBlock { Text = что, FontSize = 14, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        _полоса = new ProgressBar { IsIndeterminate = true, Height = 6, MinWidth = 260, Minimum = 0, Maximum = 1 };
        _текст = new TextBlock { FontSize = 12.5, TextWrapping = TextWrapping.Wrap, IsVisible = false };
        // Colors come from dynamic resources, so they follow theme changes while the panel is
        // open.
        _текст[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("ТекстТусклый");
        _напоминание = new TextBlock { FontSize = 12.5, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap, IsVisible = false };
        _напоминание[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Минус");
        _отмена = new Button { Content = "Отменить", Padding = new Thickness(14, 4), HorizontalAlignment = HorizontalAlignment.Right, IsVisible = отменить != null };
        // The button disables itself and shows a cancelling note before calling back, so repeated
        // clicks cannot trigger the callback again.
        _отмена.Click += (_, _) =>
        {
            _отмена.IsEnabled = false;
            Ход("Отменяю…");
            отменить?.Invoke();
        };
        _понятно = new Button { Content = "Понятно", Padding = new Thickness(18, 5), HorizontalAlignment = HorizontalAlignment.Right, IsVisible = false };
        _понятно.Click += (_, _) => _понял?.TrySetResult();

        _карточка = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(26, 20),
            MinWidth = 320, MaxWidth = 480,
            Margin = new Thickness(16),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsVisible = false,
            Child = new StackPanel
            {
                Spacing = 10,
                Children = { _заголовок, _полоса, _текст, _напоминание, _отмена, _понятно },
            },
        };
        _карточка[!Border.BackgroundProperty] = new DynamicResourceExtension("ФонПанели");
        _карточка[!Border.BorderBrushProperty] = new DynamicResourceExtension("Черта");
        Child = _карточка;
    }

    /// <summary>Поставить на верхний слой окна; если слоя нет, плашки нет.</summary>
    public static ПлашкаЗанятости? Поставить(TopLevel верх, string что, Action? отменить)
    {
        // Returns null when the top level has no overlay layer, which callers must handle. The
        // added panel stays invisible until Показать.
        var слой = OverlayLayer.GetOverlayLayer(верх);
        if (слой is null) return null;
        var плашка = new ПлашкаЗанятости(слой, что, отменить);
        слой.Children.Add(плашка);
        return плашка;
    }

    /// <summary>На всё окно: при неограниченном месте — не меньше размера слоя.</summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        // With infinite constraints the size grows at least to the layer's current bounds; with
        // finite ones it takes all the available space.
        var размер = base.MeasureOverride(availableSize);
        var ш = double.IsInfinity(availableSize.Width)
            ? Math.Max(размер.Width, _слой.Bounds.Width) : availableSize.Width;
        var в = double.IsInfinity(availableSize.Height)
            ? Math.Max(размер.Height, _слой.Bounds.Height) : availableSize.Height;
        return new Size(ш, в);
    }

    /// <summary>Показана ли плашка.</summary>
    public bool Виден { get; private set; }

    /// <summary>Когда плашка показана (UTC).</summary>
    public DateTime? ПоказанВ { get; private set; }

    public string Заголовок => _заголовок.Text ?? string.Empty;

    public string Текст => _текст.Text ?? string.Empty;

    /// <summary>Текст напоминания; пусто, если его нет.</summary>
    public string Напоминание => _напоминание.IsVisible
        ? _напоминание.Text ?? string.Empty
        : string.Empty;

    /// <summary>Ждёт ли плашка нажатия «Понятно».</summary>
    public bool ЖдётПонятно => _понял is { Task.IsCompleted: false };

    /// <summary>
    /// Later calls change nothing, so ПоказанВ records the first showing only.
    /// </summary>
    public void Показать()
    {
        if (Виден) return;
        Виден = true;
        ПоказанВ = DateTime.UtcNow;
        Background = Затемнение;
        _карточка.IsVisible = true;
    }

    /// <summary>{текст} только в текст работы, {доля} только в полосу; null в поле не трогаем.</summary>
    public void Ход(string? текст, double? доля = null)
    {
        // An empty string clears and hides the explanation, while null keeps it.
        if (текст != null) { _текст.Text = текст; _текст.IsVisible = текст.Length > 0; }
        // Any fraction switches the bar from indeterminate to determinate for good; with Minimum 0
        // and Maximum 1, a value of 0.25 shows a quarter.
        if (доля is { } д) { _полоса.IsIndeterminate = false; _полоса.Value = д; }
    }

    /// <summary>
    /// The reminder stays visible until Сказать hides it.
    /// </summary>
    public void Напомнить(string текст)
    {
        Показать();
        _напоминание.Text = текст;
        _напоминание.IsVisible = true;
    }

    /// <summary>Свернуть в один итог без ожидания.</summary>
    public void Итог(string? текст)
    {
        // Hides the progress bar and cancel button; null text keeps the current explanation.
        Показать();
        _полоса.IsVisible = false;
        _отмена.IsVisible = false;
        if (текст != null) Ход(текст);
    }

    /// <summary>Показать пояснение и ждать, пока человек нажмёт «Понятно».</summary>
    public Task Сказать(string заголовок, string текст)
    {
        // Hides progress, cancel and reminder, so only the title, the explanation and «Понятно»
        // remain.
        Показать();
        _полоса.IsVisible = false;
        _отмена.IsVisible = false;
        _напоминание.IsVisible = false;
        _заголовок.Text = заголовок;
        Ход(текст);
        _понятно.IsVisible = true;
        /// <summary>Курсор обычный: человек читает, а не ждёт.</summary>
        Cursor = Cursor.Default;
        /// <summary>Фокус на «Понятно» — через очередь диспетчера, чтобы Enter и пробел доходили до кнопки.</summary>
        Dispatcher.UIThread.Post(() => _понятно.Focus());
        // Each call creates a fresh source, so ЖдётПонятно, Понять and the button act on the
        // latest wait.
        _понял = new TaskCompletionSource();
        return _понял.Task;
    }

    public void Понять() => _понял?.TrySetResult();

    /// <summary>Пока ждём «Понятно», клавиши дальше не идут; Esc, Enter и пробел её нажимают.</summary>
    internal bool Клавиша(KeyEventArgs е)
    {
        // Returns false and lets the key through unless a «Понятно» wait is pending.
        if (!ЖдётПонятно) return false;
        е.Handled = true;
        // Key-up events and other keys are swallowed as well; only a key-down of Esc, Enter or
        // Space ends the wait.
        if (е.RoutedEvent == InputElement.KeyDownEvent && е.Key is Key.Escape or Key.Enter or Key.Space)
            Понять();
        return true;
    }

    /// <summary>Снять: работа кончилась.</summary>
    public void Снять()
    {
        // Any pending wait is completed first, so code awaiting Сказать continues after the panel
        // is removed.
        _понял?.TrySetResult();
        _слой.Children.Remove(this);
    }

    /// <summary>
    /// Semi-transparent black used to dim the window once the panel is shown.
    /// </summary>
    private static readonly IBrush Затемнение = new SolidColorBrush(Color.FromArgb(0x48, 0, 0, 0));
}
