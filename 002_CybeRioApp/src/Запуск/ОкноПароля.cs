/*
 * Asks for a database password in a small non-modal window and runs the retry loop around it. Each
 * static entry point creates the window and keeps awaiting Ждать, which gets the next password
 * typed, or null once the window is closed. A wrong password goes through НеПодошёл and the loop
 * waits again. The window is closed in finally on every exit. ОткрытьСквозьШифр first tries the
 * file without a password off the UI thread and only asks when the result says it is encrypted;
 * Пропустить checks a password stored in the database.
 */
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;

namespace CybeRio.App.Views;

/// <summary>
/// Окно пароля: пароль зашифрованного файла базы или вход по паролю в незашифрованную.
/// Неверный пароль не закрывает окно — оно говорит об этом и ждёт новый.
/// </summary>
public sealed class ОкноПароля : Window
{
    private readonly TextBox _пароль;
    private readonly TextBlock _беда;
    /// <summary>
    /// Completed by the Открыть click (with the text) or by closing (with null). Ждать replaces it
    /// once it has completed, so each wait gets a fresh task.
    /// </summary>
    private TaskCompletionSource<string?> _ответ = new();

    private ОкноПароля(string имяБазы, string пояснение)
    {
        Title = "Пароль базы";
        Width = 420;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        this[!BackgroundProperty] = new DynamicResourceExtension("ФонПанели");
        _пароль = new TextBox { PasswordChar = '●', Height = 36, VerticalContentAlignment = VerticalAlignment.Center, Name = "Пароль" };
        _беда = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5, IsVisible = false };
        _беда[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Минус");
        var открыть = new Button { Content = "Открыть", IsDefault = true, Name = "Открыть" };
        // A null Text becomes an empty string, so an empty password is still an answer and is not
        // mistaken for closing.
        открыть.Click += (_, _) => _ответ.TrySetResult(_пароль.Text ?? string.Empty);
        var отмена = new Button { Content = "Отмена", IsCancel = true };
        отмена.Click += (_, _) => Close();
        Content = new StackPanel
        {
            Spacing = 12,
            Margin = new Thickness(24, 20),
            Children =
            {
                new TextBlock { Text = имяБазы, FontSize = 18, FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis },
                new TextBlock { Text = пояснение, TextWrapping = TextWrapping.Wrap, FontSize = 12.5, Classes = { "тускло" } },
                _пароль,
                _беда,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { открыть, отмена } },
            },
        };
        Opened += (_, _) => _пароль.Focus();
        // Closing gives null to a pending wait. If the task already holds a password, TrySetResult
        // does nothing, so the close in finally is harmless.
        Closed += (_, _) => _ответ.TrySetResult(null);
    }

    /// <summary>Ждать пароль; null — окно закрыли.</summary>
    private Task<string?> Ждать()
    {
        // Without a fresh source, a second wait would return the previous password at once and the
        // retry loop would spin on it.
        if (_ответ.Task.IsCompleted) _ответ = new TaskCompletionSource<string?>();
        // Shown only on the first wait; later waits reuse the window already on screen.
        if (!IsVisible) Show();
        return _ответ.Task;
    }

    /// <summary>Пароль не подошёл: сказать и ждать новый.</summary>
    private void НеПодошёл(string текст)
    {
        _беда.Text = текст;
        _беда.IsVisible = true;
        // Selecting the old text lets the next typing replace it.
        _пароль.SelectAll();
        _пароль.Focus();
    }

    /// <summary>
    /// Открыть базу через менеджер; у зашифрованного файла спросить пароль и повторять, пока не подойдёт.
    /// Истина — база открыта (<see cref="МенеджерБаз.Открыта"/>); ложь — не открылась или пароль не дали
    /// (причина — в <see cref="МенеджерБаз.Беда"/>).
    /// </summary>
    public static async Task<bool> ОткрытьСквозьШифр(МенеджерБаз менеджер, string путь, Window? владелец, ОкноЗаставки? заставка)
    {
        заставка?.НачатьЗанятость("Открываем базу…");
        заставка?.Показать();
        // The first attempt uses no password and runs on a background thread; only the Зашифрована
        // outcome leads to the prompt.
        var итог = await Task.Run(() => МенеджерБаз.ОткрытьВФоне(путь));
        if (итог.Исход != ИсходОткрытия.Зашифрована)
            return менеджер.РазложитьИтог(путь, итог);

        заставка?.Hide();
        var окно = new ОкноПароля(Path.GetFileNameWithoutExtension(путь), "Файл базы зашифрован. Введите пароль — без него базу не открыть.");
        try
        {
            while (true)
            {
                var пароль = await окно.Ждать();
                if (пароль is null)
                    return менеджер.РазложитьИтог(путь, итог);
                // Disabling the window blocks further clicks while the background attempt runs.
                окно.IsEnabled = false;
                итог = await Task.Run(() => МенеджерБаз.ОткрытьВФоне(путь, пароль));
                окно.IsEnabled = true;
                // Success and any other failure both leave the loop; only a wrong password asks
                // again.
                if (итог.Исход != ИсходОткрытия.НеверныйПароль)
                    break;
                окно.НеПодошёл("Пароль не подошёл. Проверьте раскладку и Caps Lock.");
            }
        }
        finally
        {
            окно.Close();
        }
        // Reached only through the break, so the splash comes back only after a password was
        // accepted.
        заставка?.Показать();
        return менеджер.РазложитьИтог(путь, итог);
    }

    /// <summary>
    /// Вход по паролю в незашифрованную базу (замок на программу). Истина — пускаем: пароля нет,
    /// файл зашифрован (пароль уже спрошен) или введён верный; ложь — окно закрыли.
    /// </summary>
    public static async Task<bool> Пропустить(СессияБазы сессия)
    {
        // An encrypted file already had its password asked when it was opened.
        if (сессия.Зашифрована) return true;
        using (var контекст = сессия.СоздатьКонтекст())
            if (!ПарольБазы.Установлен(контекст)) return true;
        var окно = new ОкноПароля(Path.GetFileNameWithoutExtension(сессия.Путь), "База закрыта паролем. Введите его, чтобы войти.");
        try
        {
            while (await окно.Ждать() is { } пароль)
            {
                // Each attempt uses its own short-lived context.
                using var контекст = сессия.СоздатьКонтекст();
                if (ПарольБазы.Проверить(контекст, пароль)) return true;
                окно.НеПодошёл("Пароль не подходит.");
            }
            return false;
        }
        finally
        {
            окно.Close();
        }
    }
}
