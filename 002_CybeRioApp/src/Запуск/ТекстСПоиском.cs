/*
 * A TextBlock that rebuilds its inlines from Что whenever Что or Искомое changes. Case-insensitive
 * matches of the trimmed search text get a gold background, and runs starting inside a hashtag
 * span from Хештеги.Места are underlined. On pointer release it hit-tests the click against the
 * laid-out text and, if Хештеги.ТегНа finds a tag there, raises the bubbling ТегНажат event.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>Данные нажатого тега.</summary>
public sealed class ТегНажатДанные(RoutedEvent событие, string тег) : RoutedEventArgs(событие)
{
    public string Тег { get; } = тег;
}

/// <summary>
/// Текст строки с подсветкой искомого и тегами: совпадения с <see cref="Искомое"/> подсвечены,
/// «#тег» подчёркнут, щелчок по нему поднимает <see cref="ТегНажатEvent"/>.
/// </summary>
public class ТекстСПоиском : TextBlock
{
    public static readonly StyledProperty<string?> ЧтоProperty = AvaloniaProperty.Register<ТекстСПоиском, string?>(nameof(Что));
    public static readonly StyledProperty<string?> ИскомоеProperty = AvaloniaProperty.Register<ТекстСПоиском, string?>(nameof(Искомое));
    public static readonly RoutedEvent<ТегНажатДанные> ТегНажатEvent =
        RoutedEvent.Register<ТекстСПоиском, ТегНажатДанные>("ТегНажат", RoutingStrategies.Bubble);

    /// <summary>Показываемый текст.</summary>
    public string? Что { get => GetValue(ЧтоProperty); set => SetValue(ЧтоProperty, value); }

    /// <summary>Что подсветить (без учёта регистра).</summary>
    public string? Искомое { get => GetValue(ИскомоеProperty); set => SetValue(ИскомоеProperty, value); }

    /// <summary>
    /// Lets theme styles written for TextBlock apply to this subclass.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(TextBlock);

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs изменение)
    {
        base.OnPropertyChanged(изменение);
        if (изменение.Property == ЧтоProperty || изменение.Property == ИскомоеProperty) Разложить();
    }

    private void Разложить()
    {
        // Inlines can be null at first; it is cleared on every rebuild, so old runs never pile up.
        Inlines ??= [];
        Inlines.Clear();
        var текст = Что ?? string.Empty;
        var искомое = Искомое?.Trim() ?? string.Empty;
        var теги = Хештеги.Места(текст);
        for (var н = 0; н < текст.Length;)
        {
            var тег = теги.FirstOrDefault(т => т.Место <= н && н < т.Место + т.Длина);
            // Example: text "abcab" searched for "ab" gives the runs "ab" (gold), "c", "ab"
            // (gold). An empty or blank search makes every run one character long.
            var найдено = искомое.Length > 0 && string.Compare(текст, н, искомое, 0, искомое.Length, StringComparison.CurrentCultureIgnoreCase) == 0;
            var длина = найдено ? искомое.Length : 1;
            var run = new Run(текст.Substring(н, Math.Min(длина, текст.Length - н)));
            if (найдено) run.Background = Brushes.Gold;
            if (тег.Тег is not null) run.TextDecorations = Avalonia.Media.TextDecorations.Underline;
            Inlines.Add(run);
            // Advancing by the actual run length ends the loop exactly at the end of the text.
            н += run.Text!.Length;
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs событие)
    {
        base.OnPointerReleased(событие);
        var текст = Что ?? string.Empty;
        // Padding is subtracted because layout coordinates start inside it.
        var место = TextLayout.HitTestPoint(событие.GetPosition(this) - new Point(Padding.Left, Padding.Top));
        if (!место.IsInside) return;
        var тег = Хештеги.ТегНа(текст, место.TextPosition);
        if (тег is null) return;
        RaiseEvent(new ТегНажатДанные(ТегНажатEvent, тег));
        // Marked handled once a tag click has been reported.
        событие.Handled = true;
    }
}
