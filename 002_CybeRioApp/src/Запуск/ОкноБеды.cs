/*
 * Builds an error window with a headline, an explanation, an optional path, read-only monospaced
 * details, optional advice, and copy and close buttons. Собрать only assembles the window, and the
 * private constructor leaves Собрать as the only way to get one.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CybeRio.App.Views;

/// <summary>
/// Окно беды: что случилось, где, подробности (их можно скопировать) и что делать дальше.
/// </summary>
public sealed class ОкноБеды : Window
{
    private ОкноБеды() { }

    /// <summary>Собрать окно; показывает его вызывающий.</summary>
    /// <param name="заголовок">что случилось — одной строкой.</param>
    /// <param name="пояснение">что это значит для человека.</param>
    /// <param name="путь">файл или команда, о которых речь.</param>
    /// <param name="беда">подробности — текст ошибки.</param>
    /// <param name="совет">что делать дальше.</param>
    public static ОкноБеды Собрать(string заголовок, string пояснение, string? путь, string беда, string? совет)
    {
        var окно = new ОкноБеды
        {
            Title = заголовок,
            Width = 620,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
        };
        // The background is a dynamic resource, so it follows changes to that resource.
        окно[!BackgroundProperty] = new DynamicResourceExtension("ФонОкна");
        var подробности = new TextBox
        {
            Text = беда,
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new FontFamily("Consolas,monospace"),
            FontSize = 12,
            MaxHeight = 320,
        };
        var скопировать = new Button { Content = "Скопировать подробности" };
        скопировать.Click += async (_, _) =>
        {
            // Clipboard can be null, and then the click does nothing. When a path is given, the
            // copied text is the path, a blank line, then the details.
            if (окно.Clipboard is { } буфер)
                await буфер.SetTextAsync(string.IsNullOrEmpty(путь) ? беда : путь + "\n\n" + беда);
        };
        // IsDefault and IsCancel make both Enter and Esc close the window.
        var закрыть = new Button { Content = "Закрыть", IsDefault = true, IsCancel = true };
        закрыть.Click += (_, _) => окно.Close();
        var панель = new StackPanel { Spacing = 12, Margin = new Thickness(24, 20) };
        панель.Children.Add(new TextBlock { Text = заголовок, FontSize = 18, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap });
        панель.Children.Add(new TextBlock { Text = пояснение, TextWrapping = TextWrapping.Wrap });
        // The path and the advice are left out entirely when they are null or empty.
        if (!string.IsNullOrEmpty(путь))
            панель.Children.Add(new SelectableTextBlock { Text = путь, TextWrapping = TextWrapping.Wrap, FontSize = 12.5, Classes = { "тускло" } });
        панель.Children.Add(подробности);
        if (!string.IsNullOrEmpty(совет))
            панель.Children.Add(new TextBlock { Text = совет, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold });
        панель.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Right,
            Children = { скопировать, закрыть },
        });
        окно.Content = панель;
        return окно;
    }
}
