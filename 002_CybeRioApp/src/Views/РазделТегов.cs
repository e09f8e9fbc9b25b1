/*
 * Runs the tag rename and merge dialogs and forwards navigation clicks to the tags model taken
 * from DataContext. The rename and merge handlers act only when the model has a selected tag. Both
 * share one dialog helper, which passes the trimmed input to a model operation. The dialog stays
 * open while that operation reports a failure or an error message.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>Переименование и слияние тегов — сквозные правки, но это правка тегов,
/// а не списка целиком, поэтому живут здесь. Операции лежат в модели.</summary>
public partial class РазделТегов : UserControl
{
    public РазделТегов()
    {
        AvaloniaXamlLoader.Load(this);

        // Кнопки подписаны годом запуска, не дожидаясь новогоднего обновления.
        var сейчас = DateTime.Today.Year;
        // Either year button may be absent from the markup. A missing one is skipped, and the
        // other is still labelled with year N or N−1.
        var этотГод = this.FindControl<RadioButton>("ЭтотГод");
        if (этотГод is not null) этотГод.Content = сейчас.ToString();
        var прошлыйГод = this.FindControl<RadioButton>("ПрошлыйГод");
        if (прошлыйГод is not null) прошлыйГод.Content = (сейчас - 1).ToString();
    }

    /// <summary>
    /// This is null whenever DataContext is not a ТегиМодель, so every handler below then does
    /// nothing.
    /// </summary>
    private ТегиМодель? Модель => DataContext as ТегиМодель;

    /// <summary>
    /// The callback receives the trimmed text and returns a count and an optional error message.
    /// Only the message is used here.
    /// </summary>
    private async Task Спросить(string заголовок, string пояснение, string кнопка, string было,
        IReadOnlyList<string>? подсказки,
        Func<string, (int сколько, string? беда)> сделать)
    {
        // A prefix length of 0 lets suggestions appear before any typing. ContainsOrdinal matches
        // the typed text anywhere in a suggestion, case-sensitively.
        var поле = new AutoCompleteBox
        {
            Text = было,
            Width = 280,
            ItemsSource = подсказки ?? [],
            FilterMode = AutoCompleteFilterMode.ContainsOrdinal,
            MinimumPrefixLength = 0,
            PlaceholderText = "#тег"
        };
        var беда = new TextBlock { FontSize = 12, Foreground = Avalonia.Media.Brushes.IndianRed, TextWrapping = Avalonia.Media.TextWrapping.Wrap, IsVisible = false };
        var диалог = new FluentAvalonia.UI.Controls.FAContentDialog
        {
            Title = заголовок,
            Content = new StackPanel { Spacing = 8, MaxWidth = 420, Children =
            {
                new TextBlock { Text = пояснение, TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 12.5 },
                поле,
                беда
            } },
            PrimaryButtonText = кнопка,
            CloseButtonText = "Отмена",
            DefaultButton = FluentAvalonia.UI.Controls.FAContentDialogButton.Primary
        };
        // Пустое имя — не операция: диалог не закрывается.
        диалог.PrimaryButtonClick += async (_, событие) =>
        {
            // The deferral holds back the close decision until the awaited work ends. The finally
            // block completes it even if that work throws.
            var отсрочка = событие.GetDeferral();
            try
            {
                var новый = (поле.Text ?? string.Empty).Trim();
                if (новый.Length == 0) { беда.Text = "Наберите тег — например #отпуск."; беда.IsVisible = true; событие.Cancel = true; return; }
                var итог = await Занятость.ВОкне(поле, "Переписываю тег в записях…", () => сделать(новый), true);
                // If the wrapped run did not succeed, the dialog is kept open without a message.
                if (!итог.Удалось) { событие.Cancel = true; return; }
                if (итог.Значение.беда is not null)
                {
                    беда.Text = итог.Значение.беда;
                    беда.IsVisible = true;
                    событие.Cancel = true;   // пусть пробуют другое имя, а не закрывают молча
                    return;
                }
            }
            finally { отсрочка.Complete(); }
        };
        // Callers discard this task, so the click handlers return at once.
        await диалог.ShowAsync();
    }

    private void ВЛенту(object? отправитель, RoutedEventArgs аргументы) => Модель?.ВЛенту();

    private void КТегуРядом(object? отправитель, RoutedEventArgs аргументы)
    {
        // The tag name travels in the sender's Tag, and senders without a string Tag are ignored.
        if (отправитель is Control { Tag: string тег }) Модель?.Встать(тег);
    }

    private void Переименовать(object? отправитель, RoutedEventArgs аргументы)
    {
        // The input starts with the current label, with no suggestions.
        if (Модель is { Выбранный: { } т } m)
            _ = Спросить("Переименовать тег", $"Тег «{т.Подпись}» будет переписан во всех записях, где он есть. " +
                "Регистр прежнего не важен, новое написание — как наберёте.", "Переименовать", т.Подпись, null, m.Переименовать);
    }

    private void Слить(object? отправитель, RoutedEventArgs аргументы)
    {
        // The input starts empty and suggests the model's other tags as merge targets.
        if (Модель is { Выбранный: { } т } m)
            _ = Спросить("Слить с другим тегом", $"Тег «{т.Подпись}» станет тем, что выберете: где у записи есть оба — " +
                "«" + т.Подпись + "» снимется, где только он — заменится. Нужно, когда один тег написан по-разному.",
                "Слить", string.Empty, m.ДругиеТеги, m.Слить);
    }
}
