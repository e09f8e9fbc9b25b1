/*
 * Runs the new-database wizard window on top of the МастерНовойБазы view model taken from
 * DataContext. Keyboard shortcuts, button handlers and pickers all call into that model, and the
 * window only decides when to close and with which ИтогМастера result. Each successful step change
 * goes through ФокусНаШаг, which scrolls back to the top and focuses the control the new step
 * expects. Enter and the Next button share the Дальше path, so both pass the same МожноДалее
 * guard. Closing the window is refused while the model is working or sitting on the creating step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Мастер создания базы: шаги по очереди с «Назад/Далее».
///
/// Важно: прокрутка прижимает КАЖДЫЙ следующий шаг к началу ленты.
/// Иначе при переходе «Далее» пользователь видит середину прошлого шага,
/// а не его вопрос.
/// </summary>
public partial class ОкноНовойБазы : Window
{
    /// <summary>
    /// Конвертер для привязки: при true — полужирное начертание.
    /// </summary>
    public static IValueConverter Полужирный { get; } =
        new FuncValueConverter<bool, FontWeight>(
            да => да ? FontWeight.SemiBold : FontWeight.Normal);

    /// <summary>
    /// Конвертер для привязки: при true — пониженная непрозрачность.
    /// </summary>
    public static IValueConverter Бледно { get; } =
        new FuncValueConverter<bool, double>(да => да ? 0.55 : 1);

    public ОкноНовойБазы()
    {
        InitializeComponent();
        // Tunnel routing lets the window see keys before the focused control does, so it can claim
        // Enter, Escape and Alt+Left first.
        AddHandler(KeyDownEvent, Клавиша, RoutingStrategies.Tunnel);
        Closing += (_, закрытие) =>
        {
            var м = Мастер;
            // This also blocks the title-bar close and Close calls from the handlers below, not
            // just user actions.
            if (м is not null && (м.Работает || м.Шаг == ШагМастера.Создаю))
                закрытие.Cancel = true;
        };
        // Posting at Background priority defers the first focus until the window has opened and
        // laid out its controls.
        Opened += (_, _) => Dispatcher.UIThread.Post(
            ФокусНаШаг, DispatcherPriority.Background);
    }

    private МастерНовойБазы? Мастер => DataContext as МастерНовойБазы;

    private void Клавиша(object? о, KeyEventArgs к)
    {
        var р = Мастер;
        if (р is null || к.Handled) return;
        // Enter внутри выпадающего списка выбирает его пункт, а не откликается.
        var списокОткрыт = (к.Source as Visual)?.FindAncestorOfType<ComboBox>() is { } выпадалка
                           && выпадалка.IsDropDownOpen;
        if (к.Key == Key.Enter && к.KeyModifiers == KeyModifiers.None)
        {
            // Прочие кнопки в фокусе и многострочное поле обрабатывают Enter сами.
            var подУказателем = (к.Source as Button) is { } к2 && к2 is not ToggleButton
                                && к2.Name is not ("КнопкаДалее" or "КнопкаОткрыть");
            var поМногострочному = (к.Source as TextBox) is { AcceptsReturn: true };
            if (списокОткрыт || подУказателем || поМногострочному) return;
            к.Handled = true;
            // On the finished step Enter opens the new base, exactly like the Open button.
            if (р.СозданиеГотово) Close(ИтогМастера.Создана);
            else _ = Дальше();
            return;
        }
        // Escape only closes while step buttons are shown, so it cannot dismiss the window
        // mid-creation.
        if (к.Key == Key.Escape && р.КнопкиШагов && !списокОткрыт)
        {
            к.Handled = true;
            Close();
            return;
        }
        // Alt+← возвращает на предыдущий шаг из любого места окна.
        if (к.Key == Key.Left && к.KeyModifiers == KeyModifiers.Alt)
        {
            к.Handled = true;
            // Focus moves only when the model confirms it actually stepped back.
            if (р.Назад()) ФокусНаШаг();
        }
    }

    /// <summary>
    /// Shared by Enter and the Next button. On the old-version step it closes with Перенос, on the
    /// check step it awaits creation, otherwise it asks the model to advance.
    /// </summary>
    private async Task Дальше()
    {
        var м = Мастер;
        if (м is null || !м.МожноДалее) return;
        if (м.Шаг == ШагМастера.СтараяВерсия)
        {
            Close(ИтогМастера.Перенос);
            return;
        }
        if (м.Шаг == ШагМастера.Проверка)
        {
            // Focus is refreshed after creation finishes, whether it succeeded or not, so the
            // result step gets scrolled into view.
            await м.СоздатьПоШагам();
            ФокусНаШаг();
            return;
        }
        if (м.Далее()) ФокусНаШаг();
    }

    /// <summary>
    /// Прижимает текущий шаг к началу ленты и ставит курсор туда,
    /// где нужно писать — имя в поле.
    /// </summary>
    private void ФокусНаШаг()
    {
        var м = Мастер;
        if (м is null) return;
        this.FindControl<ScrollViewer>("Прокрутка")?.ScrollToHome();
        if (м.Шаг == ШагМастера.Место && this.FindControl<TextBox>("ПолеИмени") is { } поле)
        {
            поле.Focus();
            поле.SelectAll();
        }
        else if (м.Шаг == ШагМастера.Готово)
            this.FindControl<Button>("КнопкаОткрыть")?.Focus();
        else this.FindControl<Button>("КнопкаДалее")?.Focus();
    }

    /// <summary>
    /// The task is discarded; Дальше handles its own guards and returns nothing useful to a click.
    /// </summary>
    private void Далее(object? о, RoutedEventArgs а) => _ = Дальше();

    private void Назад(object? о, RoutedEventArgs а)
    {
        if (Мастер?.Назад() == true) ФокусНаШаг();
    }

    private void Отмена(object? о, RoutedEventArgs а) => Close();

    private void ОтменитьСоздание(object? о, RoutedEventArgs а) => Мастер?.Отменить();

    private void ОткрытьБазу(object? о, RoutedEventArgs а) => Close(ИтогМастера.Создана);

    private void ОткрытьФайл(object? о, RoutedEventArgs а) => Close(ИтогМастера.ОткрытьФайл);

    private void ПерейтиКШагу(object? о, RoutedEventArgs а)
    {
        // Only controls whose Tag holds a ШагМастера value can jump, and focus follows only if the
        // model accepts the jump.
        if (о is Control { Tag: ШагМастера шаг } && Мастер?.Перейти(шаг) == true) ФокусНаШаг();
    }

    /// <summary>Кнопка «Изменить» переходит к шагу, указанному в её Tag.</summary>
    private void Изменить(object? о, RoutedEventArgs а) => ПерейтиКШагу(о, а);

    private async void ВыбратьПапку(object? о, RoutedEventArgs а)
    {
        var м = Мастер;
        if (м is null) return;
        var папка = (await StorageProvider.OpenFolderPickerAsync(
                new FolderPickerOpenOptions { Title = "Где хранить базу", AllowMultiple = false }))
            .FirstOrDefault()?.TryGetLocalPath();
        if (папка is not null) м.Папка = папка;
    }

    private async void ВыбратьОбразец(object? о, RoutedEventArgs а)
    {
        var м = Мастер;
        if (м is null) return;
        var файлы = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "База-образец",
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType("База «Домашних финансов»") { Patterns = ["*.дф"] }
            ]
        });
        // A cancelled picker or a non-local file passes nothing to the model.
        if (файлы.FirstOrDefault()?.TryGetLocalPath() is { } путь) м.ВыбратьФайлОбразца(путь);
    }
}
