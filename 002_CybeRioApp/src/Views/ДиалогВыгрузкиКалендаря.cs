/*
 * Shows a dialog for choosing a time span, a reminder style and whether planned payments are
 * included, then saves the matching events to an .ics file the user picks. The local functions
 * Посчитать and Собрать read the captured controls and flags. Посчитать recounts the events
 * against the database on every change, updates the summary line and stores the result in события.
 * The export at the end writes that stored list rather than collecting again, so the saved file
 * matches what the summary last showed. Errors while writing appear in a separate message dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.Data;
using CybeRio.Data.Выгрузка;
using System.Text;

namespace CybeRio.App.Views;

/// <summary>
/// Диалог экспорта календаря: срок, напоминания и выгрузка в файл .ics.
/// </summary>
public static class ДиалогВыгрузкиКалендаря
{
    /// <param name="изКвартиры">Диалог открыт со страницы квартиры — показания
    /// и поверку тянем только отсюда: из общего списка квартир их отсекут.</param>
    /// <param name="изСроков">Диалог открыт кнопкой «Сроки в календарь».</param>
    public static async Task Показать(Control откуда, Func<КонтекстБазы> контекст,
                                      string имяБазы, bool изКвартиры = false, bool изСроков = false)
    {
        FAContentDialog видДиалога = new() { Title = "Календарь" };

        // На тёмной подложке кисть FAContentDialog серая — текст вышел бы серым
        // по серому, совсем невидимым. Берём основную кисть темы.
        if (Кисть("FAForeground") is { } основная)
            видДиалога.Resources["TextControlForeground"] = основная;

        // The labels come from the tables at the bottom. Index 1 therefore defaults to three
        // months and to a reminder at 9:00 on the event day.
        ComboBox срок = new() { ItemsSource = Сроки.Select(с => с.Item1), SelectedIndex = 1 };
        ComboBox напоминание = new() { ItemsSource = Напоминания.Select(н => н.Item1), SelectedIndex = 1 };

        ToggleSwitch планы = new() { OnContent = "платежи и поступления по плану", IsChecked = true };

        // Квартирные события флажками не отсекаем: приняли решение везти — везём
        // всё, что лежит за выбранным сроком и относится к этой квартире.
        bool квартира = изКвартиры;
        bool естьСроки = изСроков;

        TextBlock итог = new() { FontStyle = FontStyle.Italic, TextWrapping = TextWrapping.Wrap };
        FAContentDialog окно = видДиалога;

        // Stays null until the first recount. It is overwritten by each later recount and becomes
        // the exact list that gets written to the file.
        IReadOnlyList<СобытиеКалендаря>? события = null;

        // Opens a fresh context for each recount and disposes it at the end. Events are counted by
        // id prefix, and both "rule-" and "plan-" count as plans. Example: two plan events and one
        // "term-" event give "Будет выгружено событий: 3 (платежей и поступлений — 2, сроков —
        // 1)."
        void Посчитать()
        {
            using КонтекстБазы база = контекст();
            ПараметрыКалендаря параметры = Собрать();
            события = ВыгрузкаКалендаря.Собрать(база, параметры);

            int планов = события.Count(с => с.Ид.StartsWith("rule-") || с.Ид.StartsWith("plan-"));
            int показаний = события.Count(с => с.Ид.StartsWith("meters-"));
            int поверок = события.Count(с => с.Ид.StartsWith("verify-"));
            int сроков = события.Count(с => с.Ид.StartsWith("term-"));

            List<string> доли = [];
            if (планов > 0) доли.Add($"платежей и поступлений — {планов}");
            if (показаний > 0) доли.Add($"окон передачи показаний — {показаний}");
            if (поверок > 0) доли.Add($"поверок — {поверок}");
            if (сроков > 0) доли.Add($"сроков — {сроков}");

            // The empty-case sentence adds the meter and term clauses only when those sources are
            // switched on for this dialog.
            итог.Text = события.Count == 0
                ? "За этот срок выгружать нечего: нет ни запланированных записей, ни дат по правилам календаря" +
                  (квартира ? ", ни сроков счётчиков" : "") +
                  (естьСроки ? ", ни сроков с датой." : ".")
                : $"Будет выгружено событий: {события.Count} ({string.Join(", ", доли)}).";

            // Export stays disabled while there is nothing to write.
            окно.IsPrimaryButtonEnabled = события.Count > 0;
        }

        ПараметрыКалендаря Собрать()
        {
            DateOnly сегодня = DateOnly.FromDateTime(DateTime.Today);
            return new ПараметрыКалендаря
            {
                С = сегодня,
                По = сегодня.AddMonths(Сроки[Math.Max(0, срок.SelectedIndex)].Item2),
                Планы = планы.IsChecked == true,
                Показания = квартира,
                Поверка = квартира,
                Сроки = естьСроки,
                Напоминание = Напоминания[Math.Max(0, напоминание.SelectedIndex)].Item2
            };
        }

        // Each change to any of the three controls triggers a new database query through
        // Посчитать.
        планы.IsCheckedChanged += (_, _) => Посчитать();
        срок.SelectionChanged += (_, _) => Посчитать();
        напоминание.SelectionChanged += (_, _) => Посчитать();

        List<Control> поля = [ Строка("Срок", срок), Строка("Напоминания", напоминание), планы ];
        // The divider is only added when apartment or term events can appear beyond the plan
        // toggle.
        if (квартира || естьСроки)
        {
            Border разделитель = new() { Height = 1, Background = new SolidColorBrush(Color.Parse("#3A3F49")) };
            поля.Add(разделитель);
        }
        поля.Add(итог);

        StackPanel тело = new() { Spacing = 12, Width = 360 };
        foreach (Control поле in поля) тело.Children.Add(поле);

        видДиалога.Content = тело;
        видДиалога.PrimaryButtonText = "Выгрузить…";
        видДиалога.CloseButtonText = "Отмена";

        // The first count must run before showing the dialog, so that the summary and the primary
        // button reflect the default choices.
        Посчитать();
        // Cancelling or closing the dialog ends here without touching the file system.
        if (await видДиалога.ShowAsync() != FAContentDialogResult.Primary || события is null) return;

        // The save picker needs the top level hosting the calling control. Without one, the export
        // silently stops.
        TopLevel? верх = TopLevel.GetTopLevel(откуда);
        if (верх is null) return;

        IStorageFile? файл = await верх.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Выгрузка календаря",
            SuggestedFileName = $"Календарь {DateTime.Today:yyyy-MM-dd}.ics",
            DefaultExtension = "ics",
            FileTypeChoices = [ new FilePickerFileType("Календарь") { Patterns = ["*.ics"] } ]
        });
        if (файл is null) return;

        try
        {
            // With await using, resources are disposed in reverse order: the writer is disposed
            // first and flushes the text, then the stream is closed.
            await using Stream поток = await файл.OpenWriteAsync();
            string текст = ВыгрузкаКалендаря.Ics(события, $"CybeRio — {имяБазы}", DateTimeOffset.Now);
            await using StreamWriter писака = new(поток, Encoding.UTF8);
            await писака.WriteAsync(текст);
        }
        catch (Exception ошибка)
        {
            // Any failure in opening the file, building the text or writing it is reported with
            // the exception message instead of propagating.
            await Сказать("Выгрузка не удалась", ошибка.Message);
        }
    }

    /// <summary>
    /// Row order matters because the combo box index selects the row directly.
    /// </summary>
    private static readonly (string Подпись, int Месяцев)[] Сроки =
    [
        ("на месяц", 1), ("на 3 месяца", 3), ("на полгода", 6), ("на год", 12)
    ];

    /// <summary>
    /// Each label pairs with the reminder mode passed to the calendar parameters.
    /// </summary>
    private static readonly (string Подпись, НапоминаниеКалендаря Способ)[] Напоминания =
    [
        ("без напоминаний", НапоминаниеКалендаря.Нет),
        ("в день события, в 9:00", НапоминаниеКалендаря.ВСобытии),
        ("за день, в 9:00", НапоминаниеКалендаря.ЗаДень),
        ("за 3 дня, в 9:00", НапоминаниеКалендаря.ЗаТриДня)
    ];

    /// <summary>
    /// Builds a row with a fixed 110-wide label column (wide enough for «Напоминания»), with the field placed left-aligned in the
    /// second column.
    /// </summary>
    private static Control Строка(string подпись, Control поле)
    {
        Grid строка = new()
        {
            ColumnDefinitions = new ColumnDefinitions("110,*"),
            ColumnSpacing = 8
        };
        строка.Children.Add(new TextBlock { Text = подпись, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });

        Grid.SetColumn(поле, 1);
        поле.HorizontalAlignment = HorizontalAlignment.Left;
        строка.Children.Add(поле);
        return строка;
    }

    /// <summary>
    /// Returns null when there is no application, the key is missing for the current theme variant,
    /// or the resource is not a brush. The caller then keeps the dialog's own brush.
    /// </summary>
    private static IBrush? Кисть(string ключ) =>
        Application.Current?.TryGetResource(ключ, Application.Current.ActualThemeVariant, out object? предмет) == true
            ? предмет as IBrush
            : null;

    /// <summary>
    /// A one-button dialog. The returned task completes when the user closes it.
    /// </summary>
    private static Task Сказать(string заголовок, string текст) =>
        new FAContentDialog { Title = заголовок, Content = new TextBlock { Text = текст, TextWrapping = TextWrapping.Wrap, MaxWidth = 440 }, CloseButtonText = "Понятно" }.ShowAsync();
}
