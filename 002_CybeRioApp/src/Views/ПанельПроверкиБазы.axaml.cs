/*
 * A panel that shows facts about a database file and runs checks and maintenance on it. Проверить
 * is called with a СессияБазы: it shows records moved by an edit, fills in the file facts, wires
 * the compaction, copy, backup-folder and rollback buttons, and starts the integrity check, whose
 * task is kept in Проверка. Each long operation sets ИдётПроверка while it runs, so the host
 * window can refuse to close and call ПопроситьПодождать instead. A rollback choice puts a path in
 * ОткатитьсяК and then raises ПораЗакрыться. ВернулиЗаписи tells the host whether balances need
 * recounting.
 */
using System.Runtime.CompilerServices;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

/// <summary>
/// Панель проверки целостности файла базы и снятия копии; <see cref="Проверка"/> — задача
/// проверки.
/// </summary>
public partial class ПанельПроверкиБазы : UserControl
{
    public ПанельПроверкиБазы()
    {
        InitializeComponent();
    }

    /// <summary>Задача последней проверки; ещё не запускавшуюся панель отдаёт завершённой.</summary>
    public Task Проверка { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Копия, к которой попросили откатиться (полный путь), или <c>null</c>; выбирают в панели.
    /// </summary>
    public string? ОткатитьсяК { get; private set; }

    /// <summary>
    /// Выбран откат: панель просит закрыть окно.
    /// </summary>
    public event Action? ПораЗакрыться;

    /// <summary>
    /// Вернули ли переехавшие записи на прежние счета; остатки тогда надо пересчитать.
    /// </summary>
    public bool ВернулиЗаписи { get; private set; }

    /// <summary>
    /// Looks for records with УнесённыеПравкой.Найти and shows the block about them only if at
    /// least one is found. It also wires the button that returns them to their former accounts, and
    /// the click handler closes over the found list.
    /// </summary>
    private void ПоказатьУнесённые(СессияБазы сессия)
    {
        List<УнесённаяЗапись> найдено;
        // The context is disposed before any control is touched, so the list is fully loaded at
        // this point and the context is not held open while the panel is shown.
        using (var c = сессия.СоздатьКонтекст())
            найдено = УнесённыеПравкой.Найти(c);

        var блок = this.FindControl<StackPanel>("БлокУнесённых")!;
        // The block is hidden when the list is empty; the early return then leaves its texts and
        // button unwired.
        блок.IsVisible = найдено.Count > 0;
        if (найдено.Count == 0) return;
        this.FindControl<TextBlock>("ПроУнесённые")!.Text =
            "При правке записи со счёта в архиве программа ставила вместо него первый счёт списка, и после " +
            "«Записать» запись переезжала на этот счёт задним числом — его остаток менялся за все годы назад. " +
            "С версии 2.1.27 правка оставляет запись на её счёте. Записи ниже переехали так; их можно вернуть " +
            "на прежние счета — суммы и всё остальное в записях не меняются.";
        this.FindControl<TextBlock>("ИтогиУнесённых")!.Text = ВозвратУнесённых.Итоги(найдено);
        this.FindControl<TextBlock>("СписокУнесённых")!.Text = ВозвратУнесённых.Список(найдено);

        var кнопка = this.FindControl<Button>("КнопкаВозврата")!;
        var итог = this.FindControl<TextBlock>("ИтогВозврата")!;
        // A read-only session keeps the list visible but hides the button, so nothing can be
        // written back.
        кнопка.IsVisible = !сессия.ТолькоЧтение;
        кнопка.Click += async (_, _) =>
        {
            кнопка.IsEnabled = false;
            // Raising the flag for the length of the return stops the host from closing the window
            // halfway through the write.
            ИдётПроверка = true;
            try
            {
                var вернули = await ВозвратУнесённых.Вернуть(кнопка, сессия, найдено);
                if (вернули.Удалось)
                {
                    // `|=` makes the flag sticky: one successful return of 3 records sets it, and
                    // a later return of 0 records cannot clear it.
                    ВернулиЗаписи |= вернули.Значение > 0;
                    итог.Text = "Возвращено: " + ВозвратУнесённых.Записей(вернули.Значение) +
                        ". Остатки пересчитаются, когда окно проверки закроется.";
                }
                else
                {
                    // The button is re-enabled only on failure, so a successful return cannot be
                    // run a second time from this panel.
                    кнопка.IsEnabled = true;
                    // The reason falls back from the exception message to Слова, and then to a
                    // fixed phrase when both are null.
                    итог.Text = "Не вернулось: " + (вернули.Беда?.Message ?? вернули.Слова ?? "причина неизвестна.");
                }
            }
            finally
            {
                ИдётПроверка = false;
            }
            итог.IsVisible = true;
        };
    }

    /// <summary>Можно ли закрывать окно: закрывать на полпути проверки нельзя.</summary>
    public bool ИдётПроверка { get; private set; }

    /// <summary>
    /// These are the buttons that would work on the database while the check holds the context.
    /// Names not found in the markup are skipped by the `is { }` pattern.
    /// </summary>
    private static readonly string[] КнопкиБазы =
        ["КнопкаКопии", "КнопкаСжатия", "КнопкаПапки", "КнопкаРядом", "КнопкаОтката", "КнопкаОткатаТочно",
            "КнопкаФайлаКопии", "КнопкаВозврата"];

    private void КнопкиДоступны(bool можно)
    {
        foreach (var имя in КнопкиБазы)
            if (this.FindControl<Button>(имя) is { } кнопка)
                кнопка.IsEnabled = можно;
    }

    /// <summary>Окно закрывают, пока идёт проверка: скажем, почему его нельзя закрыть.</summary>
    public void ПопроситьПодождать()
    {
        var итог = this.FindControl<SelectableTextBlock>("Итог")!;
        // The Contains test keeps repeated close attempts from appending the same line again. `!=
        // true` also covers a null Text.
        if (итог.Text?.Contains("Дождитесь") != true)
            итог.Text += Environment.NewLine + "Дождитесь конца проверки — прерывать её на полпути нельзя; потом окно можно закрыть.";
    }

    /// <summary>Проверяет файл и наполняет панель: сведения и кнопка копии.</summary>
    public void Проверить(СессияБазы сессия)
    {
        // Moved records are shown first, before the integrity check starts and before its button
        // is disabled together with the rest.
        ПоказатьУнесённые(сессия);
        // The size is read once, before any compaction, and later serves as the "before" figure in
        // the compaction result.
        var размер = сессия.РазмерФайла();
        int операций, счетов;
        (int Вложений, long Байт) вложения;
        using (var контекст = сессия.СоздатьКонтекст())
        {
            операций = контекст.Операции.Count();
            // Group accounts are left out, so only non-group accounts are counted.
            счетов = контекст.Счета.Count(с => !с.ЭтоГруппа);
            вложения = new СлужбаВложений(контекст).Сколько();
        }
        // The first entry is shown as the latest; an empty list gives the no-copies line instead
        // of indexing. Read again after «Снять копию сейчас».
        string копияСтроками()
        {
            var копии = ВрачБазы.Копии(сессия.Путь, сессия.Копии());
            return копии.Count == 0 ? "Копий пока нет."
                : $"Копий в папке «Копии»: {копии.Count}, последняя — {копии[0].Снята.ToLocalTime():dd.MM.yyyy HH:mm}.";
        }
        // The suffix appears only when there are attachments. For example, 4 attachments give ",
        // из них вложений 4 на …", with the size formatted by Размером, while 0 attachments give
        // an empty string.
        var вложенияСтроками = вложения.Вложений > 0
            ? $", из них вложений {вложения.Вложений} на {СлужбаВложений.Размером(вложения.Байт)}"
            : string.Empty;
        var сведения = this.FindControl<SelectableTextBlock>("Сведения")!;
        var основа =
            $"Программа: {ОПрограмме.Подпись}{Environment.NewLine}Файл: {сессия.Путь}{Environment.NewLine}" +
            $"Размер: {СлужбаВложений.Размером(размер)}{вложенияСтроками}{Environment.NewLine}" +
            $"Записей: {операций}, счетов: {счетов}.{Environment.NewLine}";
        сведения.Text = основа + копияСтроками();

        var сжать = this.FindControl<Button>("КнопкаСжатия")!;
        var итогСжатия = this.FindControl<TextBlock>("ИтогСжатия")!;
        // The chained assignment shows or hides the button and its description together, so both
        // appear only for a writable session.
        сжать.IsVisible = this.FindControl<TextBlock>("ПроСжатие")!.IsVisible = !сессия.ТолькоЧтение;
        сжать.Click += async (_, _) =>
        {
            сжать.IsEnabled = false;
            ИдётПроверка = true;
            try
            {
                // If the result has neither Беда nor Удалось, the text stays as it was, and the
                // block is shown only when that text is non-empty.
                var сжато = await Занятость.ПокаИдёт(сжать, "Сжимаю базу…", _ => сессия.Сжать(), сессия: сессия);
                if (сжато.Беда is { } ошибка)
                    итогСжатия.Text = "Сжать не получилось: " + ошибка.Message;
                else if (сжато.Удалось)
                    итогСжатия.Text = сжато.Значение < размер
                        ? $"Сжато: было {СлужбаВложений.Размером(размер)}, стало {СлужбаВложений.Размером(сжато.Значение)}."
                        : "Сжимать нечего: файл уже плотный, " + СлужбаВложений.Размером(сжато.Значение) + ".";
            }
            finally
            {
                ИдётПроверка = false;
                сжать.IsEnabled = true;
                итогСжатия.IsVisible = итогСжатия.Text?.Length > 0;
            }
        };

        var кнопка = this.FindControl<Button>("КнопкаКопии")!;
        var итогКопии = this.FindControl<TextBlock>("ИтогКопии")!;
        кнопка.Click += async (_, _) =>
        {
            кнопка.IsEnabled = false;
            ИдётПроверка = true;
            try
            {
                var снято = await Занятость.ПокаИдёт(кнопка, "Снимаю копию базы…",
                    _ =>
                    {
                        // The fingerprint is computed inside the same busy operation, right after
                        // the copy is written, so the message can show it alongside the path.
                        var путь = сессия.СнятьКопию(просто: true);
                        string? отпечаток = null;
                        // A failure while computing the fingerprint only drops the fingerprint
                        // line. The copy path is still reported.
                        try { отпечаток = ПризнакиФайла.Отпечаток(путь); } catch { /* копия всё равно снята */ }
                        return (путь, отпечаток);
                    },
                    сессия: сессия);
                if (снято.Беда is { } ошибка)
                    итогКопии.Text = "Копию снять не удалось: " + ошибка.Message;
                else if (снято.Удалось)
                    итогКопии.Text = "Копия снята: " + снято.Значение.Item1 +
                        (снято.Значение.Item2 is { } знак
                            ? $"{Environment.NewLine}Отпечаток этой копии: {знак}" +
                              " — если перенесёте её на телефон, там будет тот же."
                            : string.Empty);
            }
            finally
            {
                ИдётПроверка = false;
                кнопка.IsEnabled = true;
                // The facts are rebuilt from the fixed part plus a fresh read of the copies, so
                // the count and the latest date update even when the copy failed.
                сведения.Text = основа + копияСтроками();
                итогКопии.IsVisible = итогКопии.Text?.Length > 0;
            }
        };

        // The folder and rollback handlers are wired before the check starts, so the check's
        // КнопкиДоступны(false) also disables them.
        НастроитьПапкуКопий(сессия);
        НастроитьОткат(сессия);
        // ПроверитьФайл runs synchronously up to its first await. So ИдётПроверка is already true
        // and the buttons are already disabled when Проверить returns, and the host can await
        // Проверка.
        Проверка = ПроверитьФайл(сессия);
    }

    private async Task ПроверитьФайл(СессияБазы сессия)
    {
        var итог = this.FindControl<SelectableTextBlock>("Итог")!;
        var рамка = this.FindControl<Border>("РамкаИтога")!;

        // The flag and the button states are restored in finally, so a failed or refused check
        // still frees the window and the buttons.
        ИдётПроверка = true;
        КнопкиДоступны(false);   // пока проверка идёт, контекст занят — кнопки отвечали бы ошибкой
        итог.Text = "Проверяю файл: страницы, индексы и связи… На большой базе это может занять минуту-другую — окно не зависло.";
        // This starts empty, and a null result also maps to empty. Either way, a check that
        // returns no list is reported as passed.
        IReadOnlyList<string> нарушения = [];
        string? ошибка = null;
        try
        {
            var провер = await Занятость.ПокаИдёт<IReadOnlyList<string>>(this, "Проверяю базу целиком…",
                _ => сессия.ПроверитьЦелостность(), сессия: сессия);
            // An exception takes priority over a refusal, and the refusal's Слова become the
            // reason shown.
            if (провер.Беда is { } воВремя)
                ошибка = воВремя.Message;
            else if (провер.Отказано)
                ошибка = провер.Слова;
            else
                нарушения = провер.Значение ?? [];
        }
        finally
        {
            ИдётПроверка = false;
            КнопкиДоступны(true);
        }

        if (ошибка is not null)
        {
            итог.Text = "Проверить не получилось: " + ошибка;
        }
        else if (нарушения.Count == 0)
        {
            итог.Text = "Проверка пройдена: файл цел, индексы и связи в порядке.";
        }
        else
        {
            // At most the first 20 violations are listed, one per line with a bullet.
            итог.Text = "Проверка нашла повреждения:" + Environment.NewLine +
                string.Join(Environment.NewLine, нарушения.Take(20).Select(б => "  · " + б)) +
                Environment.NewLine + Environment.NewLine +
                "Что делать: закройте программу, отложите копию файла в сторону и откройте базу снова — " +
                "при повреждении программа предложит восстановить из копии или вытащить что можно.";
            // The frame background changes only if the resource exists for the current theme
            // variant and is a brush. Otherwise it stays as it was.
            if (this.TryFindResource("ФонВыходного", ActualThemeVariant, out var фон) && фон is IBrush кисть)
                рамка.Background = кисть;
        }

        // КнопкиДоступны(true) has just enabled every button, so a read-only session disables
        // compaction again.
        if (сессия.ТолькоЧтение && this.FindControl<Button>("КнопкаСжатия") is { } сжать) сжать.IsEnabled = false;
    }

    /// <summary>Меняет папку копий: указанная руками, без неё, и рядом с файлом базы.</summary>
    private void НастроитьПапкуКопий(СессияБазы сессия)
    {
        var путь = this.FindControl<SelectableTextBlock>("ПутьКопий")!;
        // The label always shows what сессия.Копии() reports, so after a change it reflects the
        // folder the session now gives rather than the raw value that was saved.
        void Показать() => путь.Text = сессия.Копии().Папка;
        Показать();
        var бедаПапки = this.FindControl<TextBlock>("БедаПапки")!;

        // null removes the "копии.папка" row, and any other value inserts or updates it. The label
        // is refreshed only after SaveChanges succeeds.
        void ЗаписатьПапку(string? значение)
        {
            using var контекст = сессия.СоздатьКонтекст();
            var строка = контекст.Настройки.FirstOrDefault(н => н.Ключ == "копии.папка");
            if (значение is null)
            {
                if (строка is not null) контекст.Настройки.Remove(строка);
            }
            else if (строка is null)
                контекст.Настройки.Add(new Настройка { Ключ = "копии.папка", Значение = значение });
            else
                строка.Значение = значение;
            контекст.SaveChanges();
            Показать();
        }

        this.FindControl<Button>("КнопкаПапки")!.Click += async (_, _) =>
        {
            // Without a top-level window there is no storage provider, so the click does nothing.
            if (TopLevel.GetTopLevel(this) is not { } окно) return;
            бедаПапки.IsVisible = false;
            try
            {
                var папки = await окно.StorageProvider.OpenFolderPickerAsync(
                    new FolderPickerOpenOptions { Title = "Куда складывать копии базы" });
                // A cancelled picker returns an empty list, and a folder without a local path is
                // ignored. In both cases the setting is not touched.
                if (папки.Count > 0 && папки[0].TryGetLocalPath() is { } выбрана)
                    ЗаписатьПапку(выбрана);
            }
            catch (Exception ошибка)
            {
                // Errors from the picker and from saving the setting land here, and the message
                // says the folder setting was left unchanged.
                бедаПапки.Text = "Эту папку выбрать не удалось — похоже, её уже нет или накопитель недоступен. " +
                    "Папка копий осталась прежней. (" + ошибка.Message + ")";
                бедаПапки.IsVisible = true;
            }
        };
        this.FindControl<Button>("КнопкаРядом")!.Click += (_, _) => ЗаписатьПапку(null);
    }

    /// <summary>Готовые к откату копии базы и переключение на них.</summary>
    private void НастроитьОткат(СессияБазы сессия)
    {
        // The copies are read once, at setup. Both handlers below index into this same list, so a
        // list-box index maps straight onto an entry of копии.
        var копии = ВрачБазы.Копии(сессия.Путь, сессия.Копии());
        var выбор = this.FindControl<StackPanel>("ВыборКопии")!;
        var список = this.FindControl<ListBox>("СписокКопий")!;
        // With no copies, only the "no copies" text is shown; the list and the confirm button stay
        // hidden.
        this.FindControl<TextBlock>("КопийНет")!.IsVisible = копии.Count == 0;
        список.IsVisible = копии.Count > 0;
        this.FindControl<Button>("КнопкаОткатаТочно")!.IsVisible = копии.Count > 0;

        this.FindControl<Button>("КнопкаОтката")!.Click += (_, _) =>
        {
            // Every click rebuilds the list and selects the first entry, then toggles the
            // chooser's visibility.
            список.ItemsSource = копии.Select(к => к.Подпись).ToList();
            список.SelectedIndex = 0;
            выбор.IsVisible = !выбор.IsVisible;
        };

        this.FindControl<Button>("КнопкаОткатаТочно")!.Click += (_, _) =>
        {
            // Without a selection, confirming does nothing, and neither ОткатитьсяК nor
            // ПораЗакрыться is touched.
            if (список.SelectedIndex < 0) return;
            ОткатитьсяК = копии[список.SelectedIndex].Путь;
            ПораЗакрыться?.Invoke();
        };

        // Копия из другого места: архив копии или файл базы, отложенный руками.
        this.FindControl<Button>("КнопкаФайлаКопии")!.Click += async (_, _) =>
        {
            if (TopLevel.GetTopLevel(this) is not { } верхнее) return;
            var выбранные = await верхнее.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Файл копии базы",
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType("Копии базы") { Patterns = ["*.zip", "*.дф"] },
                    new FilePickerFileType("Все файлы") { Patterns = ["*"] }],
            });
            // A cancelled picker or a file without a local path leaves ОткатитьсяК unchanged and
            // keeps the window open.
            if (выбранные.Count == 0 || выбранные[0].TryGetLocalPath() is not { } путь) return;
            // The chosen path is passed on as is. The "Все файлы" filter means it need not be a
            // .zip or .дф file.
            ОткатитьсяК = путь;
            ПораЗакрыться?.Invoke();
        };
    }
}
