/*
 * Handles the main window's menu and button clicks. These cover switching satellite reception on
 * and off, sorting the satellite inbox, and restoring and saving window size and position in
 * "окно.json". They also open sections, help and key dialogs, act on the update and conflict-copy
 * banners, set the base picture, write to the author, and save the whole base as one exchange file
 * for a phone. Most handlers first look for the main view model in DataContext or Модель and do
 * nothing without it. Longer async work is started from void event handlers by discarding the
 * returned task. The inbox flow loops, reopening its dialog after each handled item, and reseals
 * opened envelopes in a finally block once the loop ends.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using CybeRio.App.Обновления;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Спутник;

namespace CybeRio.App.Views;

/// <summary>Главное окно: загрузка нужных разделов, обмен файлами базы.</summary>
public partial class MainWindow : Window
{
    private void ПереключитьПриёмСпутника(object? отправитель, RoutedEventArgs аргументы)
    {
        // Without a ГлавнаяМодель in DataContext the click is ignored and the flag is left as it
        // was.
        if (DataContext is not ГлавнаяМодель модель)
        {
            return;
        }

        // The flag is flipped before anything else, so switching reception off ends right here and
        // only switching it on shows the instructions dialog.
        модель.ПриёмСпутникаВключён = !модель.ПриёмСпутникаВключён;
        if (!модель.ПриёмСпутникаВключён)
        {
            return;
        }

        // Own addresses are joined with ", "; if none are found the string is empty and the
        // manual-address paragraph is dropped from the dialog text below.
        var адреса = string.Join(", ", КлиентСпутника.СвоиАдреса());
        // Two newline characters, used as a blank line between paragraphs of the dialog text.
        var пустуюСтроку = new string('\n', 2);

        // Уже сопряжённые телефоны этой базы.
        var сопряжены = new List<string>();
        // The context lives only for this read and is disposed at once; the empty list created
        // above is replaced by the service's result.
        using (var контекст = модель.СоздатьКонтекст()) { сопряжены = СлужбаСпутника.Устройства(контекст); }
        // Zero paired devices gives the note that a code will appear on the first send; otherwise
        // the device names are listed, comma-separated.
        var сказкаОСопряжении = сопряжены.Count == 0
            ? "Сопряжённых телефонов у этой базы пока нет — при первой отправке здесь появится код."
            : "С этой базой уже сопряжены и пришлют без кода: " + string.Join(", ", сопряжены) + ".";
        var диалог = new FAContentDialog
        {
            Title = "Приём со спутника включён",
            Content = new TextBlock
            {
                Text =
                    "Телефон найдёт компьютер сам — кнопкой «На компьютер» в спутнике."
                    + пустуюСтроку + сказкаОСопряжении + пустуюСтроку
                    + "С каждой связью телефон получает снимок итогов: остатки денег, «можно потратить», бюджет и последние записи. Не нужно — выключите «Отдавать сводку на спутник» в этом же меню."
                    + пустуюСтроку
                    + (адреса.Length > 0 ? "Адрес этого компьютера для ручного ввода: " + адреса + "." + пустуюСтроку : "")
                    + "Если телефон не находит: проверьте, что сеть компьютера в Windows помечена как «частная» (Параметры → Сеть и Интернет → свойства сети), и что брандмауэр разрешил программе частные сети.",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 430,
            },
            CloseButtonText = "Понятно",
        };
        // The dialog is not awaited; the handler returns immediately and the dialog's result is
        // not used.
        _ = диалог.ShowAsync(this);
    }

    private void СкрытьВходящиеСпутника(object? отправитель, RoutedEventArgs аргументы)
    {
        // Hiding goes through the model; with no ГлавнаяМодель the click does nothing.
        if (DataContext is ГлавнаяМодель модель)
        {
            модель.СкрытьВходящие();
        }
    }

    private void ПоказатьВходящиеСпутника(object? отправитель, RoutedEventArgs аргументы)
    {
        // Starts the async inbox flow from a synchronous event handler and discards the task.
        _ = ВходящиеСпутника();
    }

    /// <summary>
    /// Показывает «Входящие» и раздаёт выбранное по видам; после каждого файла
    /// список перечитывается и окно открывается снова.
    /// </summary>
    internal async Task ВходящиеСпутника()
    {
        if (DataContext is not ГлавнаяМодель модель)
        {
            return;
        }

        // The finally block runs even if sorting throws. A resealing failure is only written to
        // the log, so it cannot replace an exception coming out of the loop.
        try
        {
            await ВходящиеСпутника(модель);
        }
        finally
        {
            // После просмотра открытые конверты запечатываются снова.
            try { модель.Спутник.Очередь.ЗапечататьОткрытые(); }
            catch (Exception беда) { ПриёмСпутника.Журнал.Пиши($"входящие не запечатались: {беда.Message}"); }
        }
    }

    /// <summary>
    /// Each pass builds a fresh inbox model from the queue, so items extracted, marked processed or
    /// removed on the previous pass drop out. The loop ends when the inbox is empty or when the
    /// dialog closes without a chosen row.
    /// </summary>
    private async Task ВходящиеСпутника(ГлавнаяМодель модель)
    {
        var очередь = модель.Спутник.Очередь;
        while (true)
        {
            var модельВходящих = new МодельВходящих(модель.Спутник.Очередь);
            // An empty inbox ends the loop and falls through to refreshing the inbox indicator at
            // the end.
            if (модельВходящих.Пусто)
            {
                break;
            }

            // Set either by a row's own "sort" action or, after the dialog closes with the primary
            // button, from the list's current selection.
            СтрокаВходящего? разобрать = null;
            var список = new СписокВходящих { DataContext = модельВходящих };
            var диалог = new FAContentDialog
            {
                Title = "Входящие со спутника",
                Content = список,
                PrimaryButtonText = "Разобрать выбранное",
                CloseButtonText = "Позже",
                DefaultButton = FAContentDialogButton.Primary,
            };
            // A row action records its row and closes the dialog. The dialog result is then not
            // Primary, but разобрать is already set, so the check below keeps this row.
            список.РазобратьСтроку = строка => { разобрать = строка; диалог.Hide(); };
            // Removing a row takes it out of the queue and rereads the list in place. If that
            // empties the list the dialog closes with no choice, so the loop breaks below.
            список.УбратьСтроку = строка =>
            {
                модель.Спутник.Очередь.Убрать(строка.Файл.Путь);
                модельВходящих.Перечитать();
                if (модельВходящих.Пусто)
                {
                    диалог.Hide();
                }
            };

            var результат = await диалог.ShowAsync(this);
            // The selection is used only when the primary button closed the dialog and no row
            // action picked a row first. Выбранная may be null, and that also ends the loop.
            if (разобрать is null && результат == FAContentDialogResult.Primary)
            {
                разобрать = модельВходящих.Выбранная;
            }
            if (разобрать is null)
            {
                break;
            }

            // Only unsealing failures from Достать are caught here; any other exception leaves the
            // loop through the outer finally.
            ФайлНеРаспечатанException? нечитаем = null;
            try
            {
                // Receipts and savings entries are taken out as whole groups. Every receipt path,
                // or every entry path, in the inbox is extracted, not only the chosen row, because
                // the wizard below gets them all at once.
                if (разобрать.Файл.Вид == ВидВходящего.Чек)
                {
                    // Кучу чеков скармливают мастеру целиком.
                    foreach (var путь in модельВходящих.ПутиЧеков())
                    {
                        очередь.Достать(путь);
                    }
                }
                else if (разобрать.Файл.Вид == ВидВходящего.Сбережение)
                {
                    // Кучу взносов — тоже скопом, в одно окно.
                    foreach (var путь in модельВходящих.ПутиЗаписей())
                    {
                        очередь.Достать(путь);
                    }
                }
                else
                {
                    очередь.Достать(разобрать.Файл.Путь);
                }
            }
            catch (ФайлНеРаспечатанException беда)
            {
                нечитаем = беда;
            }

            // If any extraction failed, the reason is shown and nothing is imported on this pass.
            // The loop then reopens the inbox, where the file can be removed.
            if (нечитаем is not null)
            {
                var диалогОшибки = new FAContentDialog { Title = "Файл не открылся" };
                диалогОшибки.Content = new TextBlock
                {
                    Text = нечитаем.Message + " Его можно убрать из «Входящих» и прислать с телефона заново.",
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 460,
                };
                диалогОшибки.CloseButtonText = "Понятно";
                await диалогОшибки.ShowAsync(this);
            }
            else if (разобрать.Файл.Вид == ВидВходящего.Пакет)
            {
                // The package is marked processed only when the import reports success; on refusal
                // or failure it stays in the inbox.
                if (await ПринятьПакетИзФайла(разобрать.Файл.Путь))
                {
                    модель.Спутник.Очередь.ПометитьОбработанным(разобрать.Файл.Путь);
                }
            }
            else if (разобрать.Файл.Вид == ВидВходящего.Показания)
            {
                // Same rule for meter readings: processed only if the wizard returns true.
                if (await МастераЗагрузки.ПоказанияСоСпутника(this, модель, разобрать.Файл.Путь))
                {
                    модель.Спутник.Очередь.ПометитьОбработанным(разобрать.Файл.Путь);
                }
            }
            else if (разобрать.Файл.Вид == ВидВходящего.Чек)
            {
                // The same receipt list that was extracted above goes to the wizard and, on
                // success, every path in it is marked processed.
                var пути = модельВходящих.ПутиЧеков();
                // Отказанный мастер — фото остаются во «Входящих».
                if (!await МастераЗагрузки.Чеки(this, модель, пути))
                {
                    // Skips the marking and starts the next pass, so the inbox reopens with the
                    // photos still listed.
                    continue;
                }
                foreach (var путь in пути)
                {
                    модель.Спутник.Очередь.ПометитьОбработанным(путь);
                }
            }
            else if (разобрать.Файл.Вид == ВидВходящего.Сбережение)
            {
                // All savings entries are merged into one file for a single statement import. The
                // call returns the merged file's path and the source paths it covers.
                var (путьСклейки, пути) = ОчередьСпутника.СклеитьЗаписи(модельВходящих.ПутиЗаписей());
                try
                {
                    // The source entries are marked processed only when the statement wizard
                    // succeeds.
                    if (await МастераЗагрузки.Выписка(this, модель, путьСклейки))
                    {
                        foreach (var путь in пути)
                        {
                            модель.Спутник.Очередь.ПометитьОбработанным(путь);
                        }
                    }
                }
                finally
                {
                    // The merged file is removed afterwards unless its path is one of the source
                    // paths, in which case deleting it would delete an inbox file. An IOException
                    // while deleting is ignored; other exceptions propagate.
                    if (!пути.Contains(путьСклейки))
                    {
                        try { File.Delete(путьСклейки); } catch (IOException) { }
                    }
                }
            }
            else if (await МастераЗагрузки.Выписка(this, модель, разобрать.Файл.Путь))
            {
                модель.Спутник.Очередь.ПометитьОбработанным(разобрать.Файл.Путь);
            }
        }

        // Once the loop ends, for any reason other than an exception, the model refreshes its
        // inbox state.
        модель.ОбновитьВходящие(true);
    }

    /// <summary>Окно — прежнего размера и там, где его закрыли (окно.json).</summary>
    private void ВернутьСостояниеОкна()
    {
        // No saved record means the window keeps its default size and placement.
        var запись = ОкноПрограммы.Прочитать("окно.json");
        if (запись is null)
        {
            return;
        }
        // Size and position are restored only when both stored dimensions reach the window's
        // minimum. For example, with a minimum width of 800, a stored width of 300 is ignored
        // along with the stored position.
        if (запись.Ширина >= MinWidth && запись.Высота >= MinHeight)
        {
            Width = запись.Ширина;
            Height = запись.Высота;
            var точка = new PixelPoint(запись.X, запись.Y);
            // Место восстанавливается, только если под ним есть экран.
            if (Screens.All.Any(э => э.WorkingArea.Contains(точка)))
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Position = точка;
            }
        }
        // The maximized flag is applied even when the stored size was rejected, so leaving
        // maximized then returns to the default normal size.
        if (запись.Развёрнуто)
        {
            WindowState = WindowState.Maximized;
        }
    }

    /// <summary>Запоминает размер и место окна (окно.json).</summary>
    private void ЗапомнитьСостояниеОкна()
    {
        // Развёрнутое окно хранит размеры и место из прежней записи.
        var прежнее = ОкноПрограммы.Прочитать("окно.json");
        // Only the Normal and Maximized states are saved; in any other state nothing is written
        // and the previous file stays as it is.
        if (WindowState == WindowState.Normal)
        {
            ОкноПрограммы.Записать(new СостояниеОкна(false, Position.X, Position.Y, Width, Height), "окно.json");
        }
        else if (WindowState == WindowState.Maximized)
        {
            // When maximized, Position, Width and Height describe the maximized window, so the
            // previous normal geometry is kept. With no previous record the current position and
            // 1280×800 are used instead.
            ОкноПрограммы.Записать(new СостояниеОкна(true, прежнее?.X ?? Position.X, прежнее?.Y ?? Position.Y,
                прежнее?.Ширина ?? 1280, прежнее?.Высота ?? 800), "окно.json");
        }
    }

    /// <summary>
    /// Each of these handlers opens one section by its Раздел value.
    /// </summary>
    private void ОткрытьГлавную(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Главная);
    private void ОткрытьРеестр(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Реестр);
    private void ОткрытьСчета(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Счета);
    private void ОткрытьСтатьи(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Статьи);
    private void ОткрытьПроекты(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Проекты);
    private void ОткрытьДело(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Дело);
    private void ОткрытьКвартиру(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Квартира);
    private void ОткрытьСроки(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Сроки);
    private void ОткрытьГараж(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Гараж);
    private void ОткрытьПитомцев(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Питомцы);
    private void ОткрытьСемью(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Семья);
    private void ОткрытьГлубину(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Глубина);
    private void ОткрытьСправочники(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Справочники);
    private void ОткрытьОтчёты(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Отчёты);
    private void ОткрытьБюджет(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Бюджет);
    private void ОткрытьСценарии(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Сценарии);
    private void ОткрытьКалендарь(object? отправитель, RoutedEventArgs аргументы) => Открыть(Раздел.Календарь);
    private void ЧтоЗдесьДелать(object? отправитель, RoutedEventArgs аргументы) => ПоказатьСправку();

    private void ПоказатьСправку()
    {
        // Help needs an open section and a guide map for that section; if either is missing the
        // command does nothing.
        if (Модель?.Открыт is not { } раздел)
        {
            return;
        }
        if (Путеводитель.Для(раздел) is not { } карта)
        {
            return;
        }
        ДиалогСправки.Показать(карта, раздел);
    }

    /// <summary>Окно с сочетаниями клавиш для открытого раздела.</summary>
    private void ОткрытьКлавиши(object? отправитель, RoutedEventArgs аргументы)
    {
        if (Модель is { } модель)
        {
            // Opens the key dialog for whatever section is open, passing null as the second
            // argument.
            ДиалогКлавиш.Показать(модель.Открыт, null);
        }
    }

    /// <summary>
    /// Событие пришло из открытого диалога или из всплывающего слоя поверх
    /// окна — окну его не обрабатывать.
    /// </summary>
    private bool ИзДиалога(object? откуда)
    {
        // Any open dialog reported by ОтменаВОкне counts, whatever the source. Otherwise the
        // source visual, or one of its ancestors, must be an FAContentDialog or an OverlayLayer. A
        // null or non-Visual source is treated as coming from the window.
        if (ОтменаВОкне.ОткрытДиалог(this, true))
        {
            return true;
        }
        return откуда is Visual visual
            && (visual.FindAncestorOfType<FAContentDialog>(includeSelf: true) is not null
                || visual.FindAncestorOfType<OverlayLayer>(includeSelf: true) is not null);
    }

    /// <summary>Событие пришло из поля ввода или изнутри него.</summary>
    private static bool ИзПоляВвода(object? откуда)
    {
        // True for a TextBox itself or for any visual nested inside one, such as its inner
        // presenter.
        return откуда is TextBox || откуда is Visual visual && visual.FindAncestorOfType<TextBox>() is not null;
    }

    /// <summary>Смена открытой базы.</summary>
    private void СменитьБазу(object? отправитель, RoutedEventArgs аргументы) => App.СменитьБазу();

    /// <summary>Своя гамма — диалог выбора цветов; применяется, если его подтвердили.</summary>
    private async void СвояГамма(object? отправитель, RoutedEventArgs аргументы)
    {
        if (DataContext is not ГлавнаяМодель модель)
        {
            return;
        }
        // The custom palette is applied only when the dialog returns true; cancelling leaves the
        // current colors.
        if (await ДиалогГаммы.Показать(this, null))
        {
            модель.ПрименитьСвоюГамму();
        }
    }

    private void ОткрытьСайт(object? о, RoutedEventArgs а) => ПроверкаОбновлений.ОткрытьСтраницу(null);

    /// <summary>Как на самом деле запущена отрисовка: где живут списки и подсказки, рисует ли видеокарта.</summary>
    internal static string ОтрисовкаСейчас()
    {
        // Program.Применённые is null when the rendering options were not applied on this system,
        // and a fixed message is returned then.
        if (Program.Применённые is not { } применённые)
        {
            return "Сейчас: эти ручки на вашей системе не участвуют.";
        }
        var списки = применённые.OverlayPopups ? "внутри окна" : "отдельными окнами";
        // Software rendering is reported whenever Software appears anywhere in the mode list, even
        // if other modes are listed too.
        var рисование = применённые.RenderingMode.Contains(Avalonia.Win32RenderingMode.Software) ? "вычислениями, без видеокарты" : "видеокартой";
        return $"Сейчас программа запущена так: списки и подсказки — {списки}, рисование — {рисование}. " +
            "Если после перезапуска здесь не то, что выбрано выше, — напишите автору.";
    }

    /// <summary>Письмо автору: через почтовую программу, а если её нет — показать адрес.</summary>
    private async void Написать(object? о, RoutedEventArgs а)
    {
        // With a mail program present, a mail link built by АдресПисьма from Сбой.Хвост(1500) is
        // opened; otherwise the address dialog is shown.
        if (ПроверкаОбновлений.ЕстьПочтоваяПрограмма())
        {
            ПроверкаОбновлений.ОткрытьСтраницу(ПроверкаОбновлений.АдресПисьма(Сбой.Хвост(1500)));
            return;
        }
        await ПоказатьАдресАвтора();
    }

    /// <summary>Адрес и тема письма — чтобы написать с любой почты.</summary>
    private async Task ПоказатьАдресАвтора()
    {
        const string адрес = "info@author.example";
        var тема = ПроверкаОбновлений.ТемаПисьма();
        var панель = new StackPanel { Spacing = 8, MaxWidth = 440 };
        панель.Children.Add(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Text = "На этом компьютере не нашлось почтовой программы, которая открывает письма по ссылке. Напишите с любой почты — с сайта или с телефона:",
        });
        // The address and subject sit in read-only text boxes, so they can be selected and copied
        // by hand but not edited.
        панель.Children.Add(new TextBox { Name = "АдресАвтора", Text = адрес, IsReadOnly = true });
        панель.Children.Add(new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "В теме укажите версию и систему — так письмо быстрее разберётся:" });
        панель.Children.Add(new TextBox { Name = "ТемаАвтору", Text = тема, IsReadOnly = true });
        var действие = await new FAContentDialog
        {
            Title = "Написать автору",
            Content = панель,
            PrimaryButtonText = "Скопировать адрес",
            SecondaryButtonText = "Всё же открыть почтовую программу",
            CloseButtonText = "Закрыть",
            DefaultButton = FAContentDialogButton.Primary,
        }.ShowAsync(this);
        // Secondary opens the mail link anyway. Primary copies only the address, not the subject,
        // and only when a clipboard exists. Close does nothing.
        if (действие == FAContentDialogResult.Secondary)
        {
            ПроверкаОбновлений.ОткрытьСтраницу(ПроверкаОбновлений.АдресПисьма(Сбой.Хвост(1500)));
        }
        else if (действие == FAContentDialogResult.Primary && Clipboard is { } буфер)
        {
            // The address goes to the clipboard as a text item inside a DataTransfer.
            var передача = new Avalonia.Input.DataTransfer();
            var item = new Avalonia.Input.DataTransferItem();
            item.SetText(адрес);
            передача.Add(item);
            await буфер.SetDataAsync(передача);
        }
    }

    private async void ВзятьИзБазы(object? о, RoutedEventArgs а)
    {
        if (DataContext is ГлавнаяМодель модель)
        {
            await ДиалогВзятьИзБазы.Показать(this, модель);
        }
    }

    private void СказатьСпасибо(object? о, RoutedEventArgs а) => ПроверкаОбновлений.ОткрытьСтраницу("https://author.example/cyberio/#спасибо");

    private void Выйти(object? о, RoutedEventArgs а) => Close();

    private void ОткрытьСтраницуЗагрузки(object? о, RoutedEventArgs а) => ПроверкаОбновлений.ОткрытьСтраницу(Модель?.Обновление?.Страница);

    private void ОбновлениеПозже(object? о, RoutedEventArgs а)
    {
        if (Модель is { } модель)
        {
            // Clears the pending update in the model only; unlike skipping a version, nothing is
            // saved to settings.
            модель.Обновление = null;
        }
    }

    private void КонфликтныеКопииПонятно(object? о, RoutedEventArgs а)
    {
        if (Модель is { } модель)
        {
            // Cleared to an empty array rather than null.
            модель.КонфликтныеКопии = Array.Empty<string>();
        }
    }

    private void ПапкаКонфликтныхКопий(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель)
        {
            return;
        }
        // The folder holding the open base file. GetDirectoryName returns null for a root path,
        // and then nothing is opened.
        var папка = Path.GetDirectoryName(модель.Сессия.Путь);
        if (папка is null)
        {
            return;
        }
        try
        {
            // UseShellExecute hands the folder path to the system shell, which opens it in the
            // file manager.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(папка) { UseShellExecute = true });
        }
        catch (Exception)
        {
            // Папка не открылась — ничего не делаем.
        }
    }

    private void ПропуститьВерсию(object? о, RoutedEventArgs а)
    {
        // Continues only when there is a model with a pending update.
        if (Модель is not { Обновление: { } описание })
        {
            return;
        }
        // Settings are loaded, the update's version is recorded as skipped and saved, and then the
        // banner is cleared.
        var настройки = ПроверкаОбновлений.Настройки();
        настройки.ПропущеннаяВерсия = описание.Версия;
        ПроверкаОбновлений.Сохранить(настройки);
        Модель.Обновление = null;
    }

    private void УстановитьОбновление(object? о, RoutedEventArgs а)
    {
        _ = СкачатьИУстановить();
    }

    private void ПарольБазы(object? отправитель, RoutedEventArgs аргументы)
    {
        _ = ПоставитьПароль();
    }

    private void КартинкаБазы(object? отправитель, RoutedEventArgs аргументы)
    {
        _ = ВыбратьКартинкуБазы();
    }

    private void УбратьКартинкуБазы(object? отправитель, RoutedEventArgs аргументы)
    {
        // Does nothing when there is no model.
        Модель?.УбратьКартинкуБазы();
    }

    /// <summary>Картинка базы — из файла; не подошла — объясняем почему.</summary>
    private async Task ВыбратьКартинкуБазы()
    {
        if (Модель is null)
        {
            return;
        }
        // A single image file, filtered by the listed extensions.
        var файлы = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Картинка базы",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Картинки") { Patterns = new[] { "*.png", "*.jpg", "*.jpeg", "*.gif", "*.bmp", "*.webp" } },
            },
        });
        // A cancelled picker returns an empty list.
        if (файлы.Count == 0)
        {
            return;
        }
        // The file is copied fully into memory because the model takes a byte array. An empty
        // returned string means the picture was accepted; any other text is the reason shown to
        // the user.
        await using var поток = await файлы[0].OpenReadAsync();
        using var память = new MemoryStream();
        await поток.CopyToAsync(память);
        var ошибка = Модель.ПоставитьКартинкуБазы(память.ToArray());
        if (ошибка.Length > 0)
        {
            await new FAContentDialog
            {
                Title = "Картинка не подошла",
                Content = ошибка,
                CloseButtonText = "Понятно",
            }.ShowAsync(this);
        }
    }

    private void ПринятьПакет(object? отправитель, RoutedEventArgs аргументы)
    {
        _ = ПринятьПакетОбмена();
    }

    private void ПакетДляТелефона(object? отправитель, RoutedEventArgs аргументы)
    {
        _ = СохранитьПакетДляТелефона();
    }

    /// <summary>Вся база одним файлом — чтобы передать на телефон любым путём.</summary>
    private async Task СохранитьПакетДляТелефона()
    {
        if (Модель is not { } модель)
        {
            return;
        }
        // The suggested name is built from the current local time.
        var файл = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Пакет для телефона",
            SuggestedFileName = ПакетПробыDeX.ИмяФайлаДляТелефона(DateTime.Now),
            FileTypeChoices = new[]
            {
                new FilePickerFileType("Пакет обмена «Домашних финансов»") { Patterns = new[] { "*.дфп" } },
            },
        });
        // Null when the picker was cancelled or the chosen file has no local path; either way
        // nothing is saved.
        var путь = файл?.TryGetLocalPath();
        if (путь is null)
        {
            return;
        }
        // The build runs under a busy indicator. The work opens its own context, writes the
        // package bytes to the chosen path and returns the file size in bytes.
        var итог = await Занятость.ПокаИдёт<long>(this, "Собираю пакет…", _ =>
        {
            using var контекст = модель.СоздатьКонтекст();
            File.WriteAllBytes(путь, СлужбаСпутника.СобратьПакетБазы(контекст, модель.ИмяБазы, модель.Сессия.ИдентификаторБазы, true));
            return new FileInfo(путь).Length;
        }, null, модель.Сессия, false, false, null);
        // A refused or cancelled run ends silently; an error is shown as its message in the dialog
        // below.
        if (итог.Отказано)
        {
            return;
        }
        // Size is shown in megabytes as bytes / 1024 / 1024 with format "0.#". For example, 5 767
        // 168 bytes gives 5.5 МБ.
        var диалог = new FAContentDialog
        {
            Title = итог.Беда is null ? "Пакет для телефона готов" : "Пакет не собрался",
            Content = new TextBlock
            {
                Text = итог.Беда is { } беда
                    ? беда.Message
                    : $"{Path.GetFileName(путь)}, {итог.Значение / 1024d / 1024d:0.#} МБ — вся база, без вложений.\n\n"
                        + "Отправьте файл туда, где его возьмёт телефон: на облачный диск, себе в мессенджер или письмом. На телефоне — кнопка обмена в рельсе → «Принять пакет с компьютера…» (или «Открыть с помощью» → «ДФ · DeX-проба» прямо из мессенджера). Записи сведутся в обе стороны, как при обмене по Wi-Fi.",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = ВысотаБезШапкиРаздела,
            },
            CloseButtonText = "Понятно",
        };
        await диалог.ShowAsync();
    }
}
