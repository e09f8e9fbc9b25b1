/*
 * Takes appearance and missing items from another database file into the open one, in two stages.
 * The user picks a source from the list of known databases or with a file picker, and "Сверить"
 * opens that source in the background and compares it with the open database through
 * ПеренятьИзБазы.Сверить. Checkboxes then appear only for categories that have something to take.
 * The local functions share the captured state путь, имя and сверка, and every change of source
 * clears the comparison, so Apply needs a fresh result. On Apply the source is opened again,
 * ПеренятьИзБазы.Применить runs with the chosen ВыборПереноса, the model is reread, and a second
 * dialog shows the report or an error strip.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.Data.Открытие;
using CybeRio.Data.Унификация;
using CybeRio.App.ViewModels;
using static CybeRio.App.ViewModels.Значки;

namespace CybeRio.App.Views;

/// <summary>
/// Перенос из другой базы «Домашних финансов». Сначала та база сверяется с открытой по именам.
/// Затем по выбору переносятся значки и цвета тёзок, недостающие счета, статьи, проекты,
/// справочники и валюты, а также настройки вида. Записи той базы не переносятся.
/// </summary>
public static class ДиалогВзятьИзБазы
{
    public static async Task Показать(Window окно, ГлавнаяМодель модель)
    {
        // Keeps only databases marked as found whose path differs, ignoring case, from the open
        // session's path. Indexes in this list match ComboBox indexes, and SelectionChanged relies
        // on that.
        var базы = new СписокБаз().Прочитать()
            .Where(б => б.Найдена && !string.Equals(б.Путь, модель.Сессия.Путь, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // With no other databases the box is disabled, and the placeholder sends the user to the
        // "Файл…" button instead.
        var выбор = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            PlaceholderText = базы.Count == 0 ? "В списке нет других баз — выберите файл кнопкой «Файл…»" : "Из какой базы",
            ItemsSource = базы.Select(б => б.Имя + "   ·   " + б.Папка).ToList(),
            IsEnabled = базы.Count > 0,
        };
        // A null путь means no source is chosen yet; СброситьСверку keeps "Сверить" disabled until
        // it is set.
        string? путь = null;
        string имя = string.Empty;
        var файл = new Button { Content = "Файл…", Padding = new(10, 4), VerticalAlignment = VerticalAlignment.Center };
        ToolTip.SetTip(файл, "База, которой нет в списке: файл .дф с другого компьютера или из копии");
        var строкаБазы = new Grid { ColumnDefinitions = new("*,Auto") };
        Grid.SetColumn(файл, 1);
        файл.Margin = new(8, 0, 0, 0);
        строкаБазы.Children.Add(выбор);
        строкаБазы.Children.Add(файл);

        var сверить = new Button { Content = "Сверить", Padding = new(12, 5), IsEnabled = false, Margin = new(0, 8, 0, 0) };
        var итогТекст = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5, Margin = new(0, 10, 0, 0) };
        var галки = new StackPanel { Spacing = 4, Margin = new(0, 6, 0, 0) };
        var хвостТекст = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11.5, Opacity = .7, Margin = new(0, 8, 0, 0) };
        // One hidden strip is reused for every comparison error; ПоказатьСтоп fills and shows it.
        var стоп = Стоп(окно);
        var оформление = new CheckBox { IsChecked = true };
        var счета = new CheckBox { IsChecked = true };
        var статьи = new CheckBox { IsChecked = true };
        var проекты = new CheckBox { IsChecked = true };
        var справочники = new CheckBox { IsChecked = true };
        var валюты = new CheckBox { IsChecked = true };
        // View settings start unchecked because applying them replaces the open database's own
        // view settings.
        var настройки = new CheckBox { IsChecked = false };
        // Holds the last successful comparison; null means none yet, a failed one, or a source
        // changed since.
        ИтогСверки? сверка = null;
        var диалог = new FAContentDialog
        {
            Title = "Взять из другой базы",
            PrimaryButtonText = "Применить",
            CloseButtonText = "Закрыть",
            IsPrimaryButtonEnabled = false,
            DefaultButton = FAContentDialogButton.Primary,
        };
        диалог.Resources["ContentDialogMaxWidth"] = 640d;

        // Apply is enabled only when a non-empty comparison exists and at least one checked box
        // has a nonzero count. For example, with НастроекВида = 3, every other count 0 and
        // "настройки" unchecked, the button stays disabled. A checked box whose count is 0 adds
        // nothing.
        void ВключитьЛиПрименить()
        {
            диалог.IsPrimaryButtonEnabled = сверка is not null && !сверка.Пусто
                && ((оформление.IsChecked == true && сверка.Оформления > 0)
                || (счета.IsChecked == true && сверка.НедостающиеСчета.Count > 0)
                || (статьи.IsChecked == true && сверка.НедостающиеСтатьи.Count > 0)
                || (проекты.IsChecked == true && сверка.НедостающиеПроекты.Count > 0)
                || (справочники.IsChecked == true && сверка.Справочников > 0)
                || (валюты.IsChecked == true && сверка.НедостающиеВалюты.Count > 0)
                || (настройки.IsChecked == true && сверка.НастроекВида > 0));
        }
        // Every toggle re-evaluates Apply, so unchecking the last useful category disables it at
        // once.
        foreach (var галка in new[] { оформление, счета, статьи, проекты, справочники, валюты, настройки })
            галка.IsCheckedChanged += (_, _) => ВключитьЛиПрименить();

        // Runs after every change of source, so a result from one database can never be applied to
        // another.
        void СброситьСверку()
        {
            сверка = null;
            стоп.IsVisible = false;
            галки.Children.Clear();
            итогТекст.Text = string.Empty;
            хвостТекст.Text = string.Empty;
            сверить.IsEnabled = путь is not null;
            ВключитьЛиПрименить();
        }

        void ДобавитьГалку(CheckBox галка, string подпись, int сколько, string подсказка)
        {
            // Categories with nothing to take get no checkbox in the panel; the checkbox keeps its
            // IsChecked value.
            if (сколько == 0) return;
            галка.Content = $"{подпись} ({сколько})";
            ToolTip.SetTip(галка, подсказка);
            галки.Children.Add(галка);
        }

        выбор.SelectionChanged += (_, _) =>
        {
            // SelectedIndex becomes −1 when the file picker clears the selection; путь and имя
            // then keep the picked file's values.
            if (выбор.SelectedIndex >= 0)
            {
                путь = базы[выбор.SelectedIndex].Путь;
                имя = базы[выбор.SelectedIndex].Имя;
            }
            СброситьСверку();
        };
        файл.Click += async (_, _) =>
        {
            var хранилище = окно.StorageProvider;
            var файлы = await хранилище.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "База, из которой взять",
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType("База «Домашних финансов»") { Patterns = ["*.дф"] }],
            });
            // A cancelled picker gives an empty list, and an item with no local path gives null;
            // both leave the state unchanged.
            var выбранный = файлы.FirstOrDefault()?.TryGetLocalPath();
            if (выбранный is null) return;
            // Picking the open database resets the comparison but keeps путь, so "Сверить" stays
            // tied to the previously chosen source.
            if (string.Equals(выбранный, модель.Сессия.Путь, StringComparison.OrdinalIgnoreCase))
            {
                СброситьСверку();
                итогТекст.Text = "Это открытая сейчас база — брать из неё в неё же нечего.";
                return;
            }
            путь = выбранный;
            имя = System.IO.Path.GetFileNameWithoutExtension(выбранный);
            выбор.SelectedIndex = -1;
            // No list item represents the picked file, so the placeholder shows its name and
            // folder.
            выбор.PlaceholderText = имя + "   ·   " + System.IO.Path.GetDirectoryName(выбранный);
            СброситьСверку();
        };
        сверить.Click += async (_, _) =>
        {
            if (путь is null) return;
            галки.Children.Clear();
            хвостТекст.Text = string.Empty;
            // Copies путь so the background work uses the path from the moment of the click, even
            // if the user changes the source meanwhile.
            var откуда = путь;
            var итог = await Занятость.ПокаИдёт<(ИтогСверки? Итог, string Ошибка)>(сверить, "Сверяю с другой базой…", хода =>
            {
                var (сессия, беда) = ОткрытьЧужую(откуда);
                // If opening fails, ОткрытьЧужую's error text is returned instead of a comparison.
                if (сессия is null) return ((ИтогСверки?)null, беда);
                // The foreign session and both contexts are disposed when the comparison finishes,
                // so Apply must open the source again.
                using (сессия)
                using (var книгаТой = сессия.СоздатьКонтекст())
                using (var контекстЭтой = модель.СоздатьКонтекст())
                    return ((ИтогСверки?)ПеренятьИзБазы.Сверить(контекстЭтой, книгаТой), string.Empty);
            }, null, модель.Сессия);
            // A refused run changes nothing and shows nothing.
            if (итог.Отказано) return;
            if (итог.Беда is not null || итог.Значение.Итог is null)
            {
                сверка = null;
                итогТекст.Text = string.Empty;
                // An exception message takes priority; otherwise the error text from opening the
                // source is shown.
                ПоказатьСтоп(стоп, итог.Беда is Exception беда ? "Не удалось сверить: " + беда.Message : итог.Значение.Ошибка);
                ВключитьЛиПрименить();
                return;
            }
            сверка = итог.Значение.Итог;
            стоп.IsVisible = false;
            // An empty comparison only shows a message, and ВключитьЛиПрименить keeps Apply
            // disabled.
            if (сверка.Пусто)
            {
                итогТекст.Text = $"Брать нечего: всё, что есть в базе «{имя}», здесь уже есть с тем же оформлением.";
            }
            else
            {
                итогТекст.Text = $"Нашлось в базе «{имя}»:";
                ДобавитьГалку(оформление, "Значки и цвета у тёзок", сверка.Оформления, Имена(сверка.ИменаОформления));
                ДобавитьГалку(валюты, "Недостающие валюты и единицы", сверка.НедостающиеВалюты.Count, Имена(сверка.НедостающиеВалюты));
                ДобавитьГалку(счета, "Недостающие счета", сверка.НедостающиеСчета.Count, Имена(сверка.НедостающиеСчета));
                ДобавитьГалку(статьи, "Недостающие статьи", сверка.НедостающиеСтатьи.Count, Имена(сверка.НедостающиеСтатьи));
                ДобавитьГалку(проекты, "Недостающие проекты", сверка.НедостающиеПроекты.Count, Имена(сверка.НедостающиеПроекты));
                ДобавитьГалку(справочники, "Недостающие меры, магазины, контакты, участники", сверка.Справочников, Имена(сверка.ИменаСправочников));
                // This tooltip replaces the usual list of names, because view settings are counted
                // rather than named.
                ДобавитьГалку(настройки, "Настройки вида — колонки, плотность, доска, галки панели", сверка.НастроекВида,
                    "Заменят ваши настройки вида настройками той базы; встанут после переоткрытия базы. Из коробки не отмечено.");
            }
            // The tail lists what cannot be transferred and, cut to 8 names, the items with no
            // namesake in the source.
            var хвост = new List<string>();
            if (сверка.НеПеренести.Count > 0)
                хвост.Add("Не перенести: " + string.Join("; ", сверка.НеПеренести) + ".");
            if (сверка.БезПары.Count > 0)
                хвост.Add("Без пары в той базе (оформление остаётся своим): " + Имена(сверка.БезПары, 8) + ".");
            хвостТекст.Text = string.Join(" ", хвост);
            ВключитьЛиПрименить();
        };

        // A fixed width of 560 fits inside the 640 set for ContentDialogMaxWidth.
        var содержимое = new StackPanel { Width = 560, Spacing = 4 };
        содержимое.Children.Add(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12.5,
            Opacity = .85,
            Text = "Значки и цвета, недостающие счета, статьи, проекты, справочники и валюты — из другой базы, по совпадающим именам. Записи той базы не трогаются и сюда не попадают.",
        });
        содержимое.Children.Add(new TextBlock { Text = "База", FontSize = 12, Opacity = .7, Margin = new(0, 8, 0, 0) });
        содержимое.Children.Add(строкаБазы);
        содержимое.Children.Add(сверить);
        содержимое.Children.Add(стоп);
        содержимое.Children.Add(итогТекст);
        содержимое.Children.Add(галки);
        содержимое.Children.Add(хвостТекст);
        диалог.Content = содержимое;

        // Closing the dialog, or having no comparison or path, ends here without changes.
        if (await диалог.ShowAsync(окно) != FAContentDialogResult.Primary || сверка is null || путь is null)
            return;
        var источник = путь;
        // Reads the checkbox states into plain booleans before the background work starts.
        var выбор_переноса = new ВыборПереноса(
            оформление.IsChecked == true,
            счета.IsChecked == true,
            статьи.IsChecked == true,
            проекты.IsChecked == true,
            справочники.IsChecked == true,
            валюты.IsChecked == true,
            настройки.IsChecked == true);
        // Reopens the source because the comparison's session was already disposed.
        var применено = await Занятость.ПокаИдёт<(ОтчётПереноса? Отчёт, string Ошибка)>(окно, "Беру из другой базы…", _ =>
        {
            var (сессия, беда) = ОткрытьЧужую(источник);
            if (сессия is null) return ((ОтчётПереноса?)null, беда);
            using (сессия)
            using (var книгаТой = сессия.СоздатьКонтекст())
            using (var контекстЭтой = модель.СоздатьКонтекст())
                return ((ОтчётПереноса?)ПеренятьИзБазы.Применить(контекстЭтой, книгаТой, выбор_переноса), string.Empty);
        }, итог =>
        {
            // Rereads the model only when a report exists; a failed transfer leaves the view as it
            // was.
            if (итог.Отчёт is null) return;
            // Сбой перечитывания записывается и не мешает показать итог переноса.
            try { модель.Перечитать(); }
            catch (Exception ошибка) when (ошибка is not OutOfMemoryException) { Сбой.Записать(ошибка, ""); }
        }, модель.Сессия);
        if (применено.Отказано) return;
        // The exception message comes first, then the report text, then the error text from
        // opening the source.
        var показ = new TextBlock { Text = применено.Беда is Exception беда ? "Не удалось перенести: " + беда.Message : применено.Значение.Отчёт is ОтчётПереноса отчёт ? отчёт.Текстом() : применено.Значение.Ошибка, TextWrapping = TextWrapping.Wrap, MaxWidth = 520 };
        Control содержимоеИтога = показ;
        // Failures go into a red stop strip, and success is shown as plain text.
        if (применено.Беда is not null || применено.Значение.Отчёт is null)
        {
            var стопИтога = Стоп(окно);
            ПоказатьСтоп(стопИтога, показ.Text!);
            стопИтога.MaxWidth = 520;
            содержимоеИтога = стопИтога;
        }
        await new FAContentDialog { Title = "Взять из другой базы", Content = содержимоеИтога, CloseButtonText = "Закрыть" }.ShowAsync(окно);
    }

    /// <summary>Стоп-лента диалога: значок остановки и текст цвета «Минус»; скрыта, пока её не покажут.</summary>
    private static Grid Стоп(Window окно)
    {
        // The icon and text bind to the "Минус" resource through observables, so they follow
        // resource changes such as a theme switch.
        var значок = new Значок { Размер = 18, Что = КалендарьЗначки.Остановить, VerticalAlignment = VerticalAlignment.Top, Margin = new(0, 1, 0, 0) };
        значок.Bind(Значок.КистьProperty, окно.GetResourceObservable("Минус"));
        var строка = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12.5, FontWeight = FontWeight.SemiBold };
        строка.Bind(TextBlock.ForegroundProperty, окно.GetResourceObservable("Минус"));
        Grid.SetColumn(строка, 1);
        // Starts hidden; column 0 holds the icon and column 1 the text, and ПоказатьСтоп depends
        // on that order.
        var строкаСтоп = new Grid { ColumnDefinitions = new("Auto,*"), ColumnSpacing = 8, Margin = new(0, 10, 0, 0), IsVisible = false };
        строкаСтоп.Children.Add(значок);
        строкаСтоп.Children.Add(строка);
        return строкаСтоп;
    }

    /// <summary>
    /// Children[1] is the TextBlock only because Стоп adds the icon first and the text second.
    /// </summary>
    private static void ПоказатьСтоп(Grid стоп, string текст)
    {
        ((TextBlock)стоп.Children[1]).Text = текст;
        стоп.IsVisible = true;
    }

    /// <summary>
    /// On failure the session is null and the string carries the message shown to the user.
    /// </summary>
    private static (СессияБазы? Сессия, string Беда) ОткрытьЧужую(string путь)
        => БазаПоОбразцу.ОткрытьОбразец(путь);

    /// <summary>
    /// Joins up to сколько names and counts the rest. For example, 15 names with сколько = 12 give
    /// the first 12 followed by " и ещё 3".
    /// </summary>
    internal static string Имена(IEnumerable<string> имена, int сколько = 12)
    {
        var список = имена.ToList();
        return string.Join(", ", список.Take(сколько)) + (список.Count > сколько ? $" и ещё {список.Count - сколько}" : string.Empty);
    }
}
