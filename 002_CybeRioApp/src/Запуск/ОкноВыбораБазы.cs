/*
 * A start-up window for picking, creating, importing, finding or repairing a base. Everything is
 * bound to a МенеджерБаз, set as DataContext, which holds the recent list, the selection, the
 * error texts and the opened session. Every button action goes through Кнопка, which runs one
 * action at a time. Opening a file always passes through Открыть: first the cipher password, then
 * the login check, then Выбранная is set and the window closes. The creation and import wizards
 * hand back an open session, which is registered with the manager and closes the window the same
 * way. Closing without a choice leaves Выбранная null.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CybeRio.App.ViewModels;
using CybeRio.Data.Открытие;

namespace CybeRio.App.Views;

/// <summary>
/// Выбор базы при запуске: недавние базы, новая база, файл с диска.
/// Закрывается с открытой базой в <see cref="Выбранная"/> — или без неё, если базу не выбрали.
/// </summary>
public sealed class ОкноВыбораБазы : Window
{
    private readonly МенеджерБаз _менеджер;
    /// <summary>
    /// True while a button action is being awaited. Clicks that arrive meanwhile are dropped, not
    /// queued.
    /// </summary>
    private bool _занято;

    public ОкноВыбораБазы(МенеджерБаз менеджер)
    {
        _менеджер = менеджер;
        DataContext = менеджер;
        Title = "Домашние финансы — выбор базы";
        Width = 760;
        Height = 520;
        MinWidth = 480;
        MinHeight = 360;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        this[!BackgroundProperty] = new DynamicResourceExtension("ФонОкна");

        var список = new ListBox
        {
            Name = "СписокБаз",
            ItemTemplate = new FuncDataTemplate<СтрокаБазы>((_, _) => Строка(), true),
            [!ListBox.ItemsSourceProperty] = new Binding(nameof(МенеджерБаз.Недавние)),
            [!ListBox.SelectedItemProperty] = new Binding(nameof(МенеджерБаз.Выбрана)) { Mode = BindingMode.TwoWay },
        };
        // Double-tapping a row opens it in the same way as the Открыть button. The task is
        // discarded, so its outcome is not awaited here.
        список.DoubleTapped += (_, _) => _ = ОткрытьВыбранную();
        var пусто = new TextBlock
        {
            Text = "Баз пока нет. Создайте новую или откройте файл базы.",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 8),
            Classes = { "тускло" },
            [!IsVisibleProperty] = new Binding(nameof(МенеджерБаз.СписокПуст)),
        };
        var беда = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding(nameof(МенеджерБаз.Беда)),
            [!IsVisibleProperty] = new Binding(nameof(МенеджерБаз.ЕстьБеда)),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Минус"),
        };
        var совет = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12.5,
            [!TextBlock.TextProperty] = new Binding(nameof(МенеджерБаз.Совет)),
            [!IsVisibleProperty] = new Binding(nameof(МенеджерБаз.ЕстьБеда)),
        };
        var весть = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12.5,
            Classes = { "тускло" },
            [!TextBlock.TextProperty] = new Binding(nameof(МенеджерБаз.Весть)),
            [!IsVisibleProperty] = new Binding(nameof(МенеджерБаз.ЕстьВесть)),
        };
        var открыть = Кнопка("Открыть", () => ОткрытьВыбранную());
        открыть.Name = "Открыть";
        открыть.Classes.Add("accent");
        // IsDefault lets Enter open the selected base. The button is enabled only while
        // МожноОткрыть is true.
        открыть.IsDefault = true;
        открыть[!IsEnabledProperty] = new Binding(nameof(МенеджерБаз.МожноОткрыть));
        var новая = Кнопка("Новая база…", () => СоздатьНовую());
        новая.Name = "НоваяБаза";
        var файл = Кнопка("Открыть файл…", () => ОткрытьФайл());
        var забыть = Кнопка("Убрать из списка", () => { _менеджер.Забыть(); return Task.CompletedTask; });
        забыть[!IsEnabledProperty] = new Binding(nameof(МенеджерБаз.ЕстьВыбор));
        // The list location is read once here, so the tooltip does not follow later changes to
        // ГдеСписок.
        ToolTip.SetTip(забыть, "Запись уходит из списка баз (" + менеджер.ГдеСписок + "); сама база остаётся на диске");
        var старая = Кнопка("Из старой версии…", () => ИзСтаройВерсии());
        старая.Name = "ИзСтаройВерсии";
        старая.HorizontalAlignment = HorizontalAlignment.Right;
        var найти = Кнопка("Найти базы в папке", () => { _менеджер.НайтиБазы(); return Task.CompletedTask; });
        // Повреждённую базу не открыть: что из неё читается, переносится в новый файл рядом.
        var спасти = Кнопка("Вытащить что можно…", () => Спасти());
        спасти.HorizontalAlignment = HorizontalAlignment.Left;
        // The salvage and restore-from-copy buttons show only while БедаПовреждение is true.
        спасти[!IsVisibleProperty] = new Binding(nameof(МенеджерБаз.БедаПовреждение));
        ToolTip.SetTip(спасти, "Завести рядом новую базу и перенести в неё всё, что читается из повреждённой; сама она останется как есть");
        var изКопии = Кнопка("Восстановить из копии…", () => ИзКопии());
        изКопии.HorizontalAlignment = HorizontalAlignment.Left;
        изКопии[!IsVisibleProperty] = new Binding(nameof(МенеджерБаз.БедаПовреждение));
        ToolTip.SetTip(изКопии, "Положить на место повреждённой базы её резервную копию (архив из папки «Копии» или файл базы); копия сперва проверяется, прежний файл остаётся рядом с пометкой");

        var низ = new StackPanel { Spacing = 6, Margin = new Thickness(0, 12, 0, 0) };
        низ.Children.Add(беда);
        низ.Children.Add(совет);
        низ.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Children = { спасти, изКопии } });
        низ.Children.Add(весть);
        низ.Children.Add(старая);
        низ.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Children = { найти, забыть, файл, новая, открыть },
        });
        var шапка = new TextBlock { Text = "Какую базу открыть?", FontSize = 20, FontWeight = FontWeight.SemiBold, Margin = new Thickness(0, 0, 0, 12) };
        DockPanel.SetDock(шапка, Dock.Top);
        DockPanel.SetDock(низ, Dock.Bottom);
        DockPanel.SetDock(пусто, Dock.Top);
        // Docked children are laid out in order: шапка, низ and пусто take their edges first, and
        // список, added last, fills the rest.
        Content = new DockPanel { Margin = new Thickness(24, 20), Children = { шапка, низ, пусто, список } };
    }

    /// <summary>Открытая база, с которой окно закрылось.</summary>
    public СессияБазы? Выбранная { get; private set; }

    private static Control Строка()
    {
        var имя = new TextBlock { FontWeight = FontWeight.SemiBold, [!TextBlock.TextProperty] = new Binding(nameof(СтрокаБазы.Имя)) };
        var пояснение = new TextBlock
        {
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Classes = { "тускло" },
            [!TextBlock.TextProperty] = new Binding(nameof(СтрокаБазы.Пояснение)),
        };
        // Картинка базы («Картинка базы» в настройках) — слева от имени, когда она есть.
        var картинка = new Border
        {
            Width = 36, Height = 36, CornerRadius = new CornerRadius(8), Margin = new Thickness(0, 0, 10, 0),
            [!Border.BackgroundProperty] = new Binding(nameof(СтрокаБазы.КистьКартинки)),
            [!IsVisibleProperty] = new Binding(nameof(СтрокаБазы.ЕстьКартинка)),
        };
        // Row layout: the picture square, then the name above the explanation. The picture is
        // hidden when the row has none.
        return new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4, 3),
            Children = { картинка, new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { имя, пояснение } } } };
    }

    private Button Кнопка(string текст, System.Func<Task> дело)
    {
        var кнопка = new Button { Content = текст, Margin = new Thickness(8, 4, 0, 0) };
        кнопка.Click += async (_, _) =>
        {
            if (_занято) return;
            _занято = true;
            // finally clears the flag even when the action throws, so one failure does not lock
            // every button.
            try { await дело(); }
            finally { _занято = false; }
        };
        return кнопка;
    }

    private Task ОткрытьВыбранную() =>
        _менеджер.Выбрана is { Найдена: true } строка ? Открыть(строка.Путь) : Task.CompletedTask;

    /// <summary>Открыть файл базы: пароль шифра, затем пароль входа; открылась — окно закрывается с ней.</summary>
    public async Task<bool> Открыть(string путь)
    {
        // The whole window is disabled while passwords are asked, and finally re-enables it on
        // every exit.
        IsEnabled = false;
        try
        {
            // On success, ОткрытьСквозьШифр leaves the session in _менеджер.Открыта. A false
            // result or a missing session ends the method here with false.
            if (!await ОкноПароля.ОткрытьСквозьШифр(_менеджер, путь, this, null) || _менеджер.Открыта is not { } сессия)
                return false;
            if (!await ОкноПароля.Пропустить(сессия))
            {
                // A failed login check releases the session through the manager, so the base is
                // not left open.
                _менеджер.Отпустить();
                return false;
            }
            // Выбранная is set before Close, so whoever waits for the window to close finds it.
            Выбранная = сессия;
            Close();
            return true;
        }
        finally
        {
            IsEnabled = true;
        }
    }

    private async Task Спасти()
    {
        IsEnabled = false;
        string? беда = null;
        // The error message is kept and shown only after the window is enabled again.
        try { await _менеджер.Спасти(); }
        catch (System.Exception сбой) { беда = сбой.Message; }
        finally { IsEnabled = true; }
        if (беда is not null) await Занятость.Сказать(this, "Вытащить не получилось", беда);
    }

    /// <summary>Повреждённая база — из резервной копии (ВрачБазы): негодная копия базу не трогает; годная открывается.</summary>
    private async Task ИзКопии()
    {
        // Needs the manager's ПутьБеды; without it the click does nothing.
        if (_менеджер.ПутьБеды is not { } путь) return;
        var файлы = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Файл копии базы",
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("Копии базы") { Patterns = ["*.zip", "*.дф"] }],
        });
        if (файлы.FirstOrDefault()?.TryGetLocalPath() is not { } копия) return;
        // Restoring runs on a worker thread with проверить set. If it throws, the message is shown
        // and the base is not opened.
        try { await Task.Run(() => ВрачБазы.ВосстановитьИзФайла(копия, путь, "повреждена", проверить: true)); }
        catch (System.Exception сбой) { await Занятость.Сказать(this, "Восстановить не получилось", сбой.Message); return; }
        // The restored file goes through the usual password steps.
        await Открыть(путь);
    }

    private async Task ОткрытьФайл()
    {
        var файлы = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Файл базы",
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("База «Домашних финансов»") { Patterns = ["*.дф"] }],
        });
        if (файлы.FirstOrDefault()?.TryGetLocalPath() is { } путь)
            await Открыть(путь);
    }

    /// <summary>Мастер новой базы; созданная база открывается сразу.</summary>
    public async Task СоздатьНовую()
    {
        var мастер = new МастерНовойБазы(_менеджер.ПапкаДляНовой);
        var итог = await new ОкноНовойБазы { DataContext = мастер }.ShowDialog<ИтогМастера?>(this);
        // The wizard can end by asking to open an existing file instead, which switches to the
        // file picker.
        if (итог == ИтогМастера.ОткрытьФайл)
        {
            await ОткрытьФайл();
            return;
        }
        // A null Сессия means no base was created, and the window stays open.
        if (мастер.Сессия is not { } сессия) return;
        // Принять records the session under the trimmed name before the window closes with it.
        _менеджер.Принять(сессия, мастер.Имя.Trim());
        Выбранная = сессия;
        Close();
    }

    /// <summary>Мастер переноса базы старой версии; перенесённая база открывается сразу, как новая.</summary>
    public async Task ИзСтаройВерсии()
    {
        var мастер = new МастерИмпорта { ПапкаНовой = _менеджер.ПапкаДляНовой };
        await new ОкноИмпорта(мастер).ShowDialog(this);
        if (мастер.Создана is not { } сессия) return;
        // The list name comes from the new file's name without its extension, so «Дом.дф» gives
        // «Дом».
        _менеджер.Принять(сессия, Path.GetFileNameWithoutExtension(сессия.Путь));
        Выбранная = сессия;
        Close();
    }
}
