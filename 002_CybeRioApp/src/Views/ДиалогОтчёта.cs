/*
 * Builds a report dialog where the user picks a time span, can tick a names box, and reads a
 * read-only text that the caller's собрать delegate rebuilds on every change. Месяцы and Годы
 * produce the span lists passed to Показать. The primary button puts the current text on the
 * clipboard. The secondary button asks for a PNG path and writes the same text, laid out as a
 * sheet by Картинка. Both buttons keep the dialog open and report the outcome in a small status
 * line under the text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using System.Globalization;

namespace CybeRio.App.Views;

/// <summary>
/// Диалог «Отчёт» — готовый рассказ о финансах за выбранное время.
/// Кнопка «Скопировать текст» идёт первой и главной, а «Сохранить картинку» —
/// вторая: тот же текст, оформленный листом.
/// </summary>
public static class ДиалогОтчёта
{
    /// <summary>
    /// A fixed culture makes month names in the headings come out in Russian whatever the machine's
    /// settings.
    /// </summary>
    private static readonly CultureInfo Русский = CultureInfo.GetCultureInfo("ru-RU");

    public const string ГлазокЗакрыт =
        "Глазок закрыт — на экране текст размыт; «Скопировать» и картинка — с настоящими суммами.";

    public const string ГлазокЗакрытСправка =
        "Глазок закрыт — на экране справка размыта; «Скопировать» — с настоящими суммами.";

    /// <summary>
    /// One selectable span: Подпись is the combo-box label, С and По are the first and last days
    /// included, and Заголовок is the heading that goes with the span.
    /// </summary>
    public sealed record Отрезок(string Подпись, DateOnly С, DateOnly По, string Заголовок);

    /// <summary>
    /// Builds three spans that end no later than сегодня: the current month so far, the whole
    /// previous month, and a rolling year. The rolling year starts the day after the same date
    /// twelve months back. For the 15th it runs from the 16th a year earlier through today, so no
    /// day is counted twice.
    /// </summary>
    public static IReadOnlyList<Отрезок> Месяцы(DateOnly сегодня)
    {
        // The previous month's last day is this first day minus one, so month lengths and leap
        // years need no special handling.
        var месяцНачало = new DateOnly(сегодня.Year, сегодня.Month, 1);
        return
        [
            new Отрезок("этот месяц", месяцНачало, сегодня,
                $"Отчёт за {месяцНачало.ToString("MMMM yyyy", Русский).ToLowerInvariant()}"),
            new Отрезок("прошлый месяц", месяцНачало.AddMonths(-1), месяцНачало.AddDays(-1),
                $"Отчёт за {месяцНачало.AddMonths(-1).ToString("MMMM yyyy", Русский).ToLowerInvariant()}"),
            new Отрезок("12 месяцев", сегодня.AddMonths(-12).AddDays(1), сегодня,
                $"Отчёт за год — с {сегодня.AddMonths(-12).AddDays(1):dd.MM.yyyy} по {сегодня:dd.MM.yyyy}"),
        ];
    }

    /// <summary>
    /// Builds the same kind of spans by calendar year: the current year up to сегодня, the whole
    /// previous year, and the rolling twelve months with a shorter heading.
    /// </summary>
    public static IReadOnlyList<Отрезок> Годы(DateOnly сегодня) =>
    [
        new Отрезок($"{сегодня.Year} год", new DateOnly(сегодня.Year, 1, 1), сегодня,
            $"За {сегодня.Year} год"),
        new Отрезок($"{сегодня.Year - 1} год", new DateOnly(сегодня.Year - 1, 1, 1),
            new DateOnly(сегодня.Year - 1, 12, 31), $"За {сегодня.Year - 1} год"),
        new Отрезок("12 месяцев", сегодня.AddMonths(-12).AddDays(1), сегодня,
            $"С {сегодня.AddMonths(-12).AddDays(1):dd.MM.yyyy} по {сегодня:dd.MM.yyyy}"),
    ];

    /// <summary>
    /// Показывает диалог: выбор отрезка, галка имён и текст отчёта, который
    /// пересобирается при каждой смене; текст копируется или сохраняется картинкой PNG.
    /// </summary>
    public static async Task Показать(Control откуда, string заголовок, string галкаИмён,
        string имяФайла, IReadOnlyList<Отрезок> отрезки,
        Func<Отрезок, bool, string> собрать)
    {
        // The combo shows only the labels, and its index is the link back into отрезки, so the two
        // must stay in the same order.
        var выбор = new ComboBox { ItemsSource = отрезки.Select(х => х.Подпись).ToList(), SelectedIndex = 0, MinWidth = 180 };
        var имена = new CheckBox { Content = галкаИмён };
        var текст = new TextBox
        {
            IsReadOnly = true, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 260,
            FontSize = 12.5
        };
        var итог = new TextBlock
        {
            FontSize = 11.5, Opacity = 0.75, TextWrapping = TextWrapping.Wrap
        };
        текст.Classes.Add("сумма");   // при закрытом глазке текст на экране размыт

        // Глазок закрыт — под текстом строка: копия и картинка идут с настоящими суммами.
        var глазокЗакрытСтрока = new TextBlock
        {
            Text = ГлазокЗакрыт, FontSize = 11.5, Opacity = 0.75,
            TextWrapping = TextWrapping.Wrap,
            IsVisible = TopLevel.GetTopLevel(откуда)?.Classes.Contains("итогиСкрыты") ?? false
        };

        // SelectedIndex can be -1 when nothing is selected, so it is clamped to the first span;
        // this means отрезки needs at least one entry.
        void Пересобрать() => текст.Text = собрать(отрезки[Math.Max(0, выбор.SelectedIndex)], имена.IsChecked == true);
        выбор.SelectionChanged += (_, _) => Пересобрать();
        имена.IsCheckedChanged += (_, _) => Пересобрать();
        // This first call fills the text before the dialog appears, not only after the first
        // change.
        Пересобрать();

        var диалог = new FAContentDialog
        {
            Title = заголовок,
            Content = new StackPanel
            {
                Spacing = 10, Width = 460,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal, Spacing = 10,
                        Children = { new TextBlock { Text = "За", VerticalAlignment = VerticalAlignment.Center }, выбор, имена }
                    },
                    текст, глазокЗакрытСтрока, итог
                }
            },
            PrimaryButtonText = "Скопировать текст", SecondaryButtonText = "Сохранить картинку…", CloseButtonText = "Закрыть"
        };
        диалог.PrimaryButtonClick += async (_, событие) =>
        {
            // Cancelling the click keeps the dialog open, so the user can copy, save or switch
            // spans again.
            событие.Cancel = true;
            // When the window has no clipboard or the text is empty, nothing happens and no status
            // is shown.
            if (TopLevel.GetTopLevel(откуда)?.Clipboard is { } буфер && текст.Text is { Length: > 0 } ткст)
            {
                try
                {
                    // The text goes to the clipboard as a single data-transfer item; a failure is
                    // reported in the status line instead of closing the dialog.
                    var данные = new Avalonia.Input.DataTransfer();
                    var элемент = new Avalonia.Input.DataTransferItem();
                    элемент.SetText(ткст);
                    данные.Add(элемент);
                    await буфер.SetDataAsync(данные);
                    итог.Text = "Скопировано — вставьте в пост или чат.";
                }
                catch (Exception ошибка) { итог.Text = "Не скопировалось: " + ошибка.Message; }
            }
        };
        диалог.SecondaryButtonClick += async (_, событие) =>
        {
            событие.Cancel = true;
            // Empty text or a missing storage provider ends the handler silently, before any
            // picker opens.
            if (текст.Text is not { Length: > 0 } ткст || TopLevel.GetTopLevel(откуда)?.StorageProvider is not { } хранилище) return;
            // The suggested name is the caller's base name, a space, today's date as
            // year-month-day, then .png.
            var файл = await хранилище.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Отчёт картинкой",
                SuggestedFileName = имяФайла + " " + DateTime.Today.ToString("yyyy-MM-dd") + ".png",
                FileTypeChoices = [new FilePickerFileType("Картинка PNG") { Patterns = ["*.png"] }]
            });
            // A null file means the picker was dismissed, so nothing is written.
            if (файл is null) return;
            try
            {
                await using var поток = await файл.OpenWriteAsync();
                // The picture is built from fresh controls fed the plain text, not from the
                // blurred on-screen box, so it carries the real amounts.
                Картинка(ткст).Save(поток, new PngBitmapEncoderOptions());
                итог.Text = "Картинка сохранена — " + файл.Name;
            }
            catch (Exception ошибка) { итог.Text = "Не сохранилось: " + ошибка.Message; }
        };
        await диалог.ShowAsync(TopLevel.GetTopLevel(откуда));
    }

    /// <summary>
    /// Отчёт картинкой — лист шириной 1080 пикселей: строки идут одна за другой
    /// с полем вокруг, первая крупнее и жирнее, внизу — подпись программы.
    /// </summary>
    public static RenderTargetBitmap Картинка(string текст)
    {
        // The width is in device-independent units, and at the 96 DPI used below it is also the
        // pixel width; the 80-unit side padding leaves 920 for text.
        const double Широк = 1080;

        // Splitting on '\n' and trimming '\r' handles both LF and CRLF line endings.
        var строки = текст.Split('\n').Select(с => с.TrimEnd('\r')).ToList();
        var листок = new StackPanel { Spacing = 14 };
        for (var п = 0; п < строки.Count; п++)
        {
            // The first line is the heading at size 52 and bold, the rest are 34; blank lines keep
            // a minimum height of 10 so paragraph gaps survive in the picture.
            листок.Children.Add(new TextBlock
            {
                Text = строки[п],
                FontSize = п == 0 ? 52 : 34,
                FontWeight = п == 0 ? FontWeight.Bold : FontWeight.Normal,
                Foreground = new SolidColorBrush(Color.Parse("#1C1A15"), 1),   // цвета листа фиксированы и не зависят от темы
                TextWrapping = TextWrapping.Wrap, MinHeight = строки[п].Length == 0 ? 10 : 0
            });
        }
        var лист = new Border
        {
            Width = Широк, Background = new SolidColorBrush(Color.Parse("#F6F4EE"), 1),
            Padding = new Thickness(80, 80, 80, 90),
            Child = new StackPanel
            {
                Spacing = 30,
                Children =
                {
                    листок,
                    new TextBlock
                    {
                        Text = "Отчёт собран в программе «Домашние финансы»", FontSize = 24,
                        Foreground = new SolidColorBrush(Color.Parse("#8A8478"), 1)
                    }
                }
            }
        };
        // The sheet is never attached to a window, so layout runs by hand: it is measured at the
        // fixed width with unlimited height, then arranged at the size it asked for.
        лист.Measure(new Avalonia.Size(Широк, double.PositiveInfinity));
        лист.Arrange(new Avalonia.Rect(лист.DesiredSize));
        // The height is rounded up so the last partial row of content is not cut off; at 96 DPI
        // one unit is one pixel.
        var картинка = new RenderTargetBitmap(new PixelSize((int)Широк, (int)Math.Ceiling(лист.DesiredSize.Height)), new Avalonia.Vector(96, 96));
        картинка.Render(лист);
        return картинка;
    }
}
