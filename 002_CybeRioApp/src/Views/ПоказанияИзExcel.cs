/*
 * Two entry points for the meter-readings spreadsheet. Заготовка asks for a save location, writes
 * a template workbook built from a fresh database context, and reports the outcome in a dialog.
 * Загрузить picks one file, passes it through ПринесённыеФайлы, and hands the first resulting path
 * to ПоказатьИЗаписать. That method reads and matches the table under Занятость.ПокаИдёт and shows
 * a per-row preview. After confirmation it writes in a second busy step, then switches the main
 * model to the section that received more records. Each database step opens its own context and
 * disposes it when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;
using CybeRio.Data.Счётчики;

namespace CybeRio.App.Views;

/// <summary>
/// Заготовка «Показания в Excel» и загрузка заполненной таблицы обратно
/// с показом того, что запишется, и подтверждением.
/// </summary>
public static class ПоказанияИзExcel
{
    /// <summary>
    /// Returns null when the control has no top-level or that top-level's DataContext is not a
    /// ГлавнаяМодель; callers then do nothing.
    /// </summary>
    private static ГлавнаяМодель? Главная(Control откуда)
        => TopLevel.GetTopLevel(откуда)?.DataContext as ГлавнаяМодель;

    /// <summary>
    /// Пустой шаблон со счётчиками и машинами текущей базы.
    /// </summary>
    public static async Task Заготовка(Control откуда)
    {
        if (Главная(откуда) is not { } модель) return;
        if (TopLevel.GetTopLevel(откуда) is not { } верх) return;

        var хранилище = верх.StorageProvider;
        var файл = await хранилище.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Заготовка таблицы показаний",
            SuggestedFileName = "Показания и пробег",
            DefaultExtension = "xlsx",
            ShowOverwritePrompt = true,
            FileTypeChoices = [new FilePickerFileType("Книга Excel") { Patterns = ["*.xlsx"] }],
        });
        // A null file means the user cancelled the picker.
        if (файл is null) return;

        string слова;
        try
        {
            // The context lives until the end of the try block, and the stream is disposed after
            // the workbook is saved into it.
            using var база = модель.СоздатьКонтекст();
            var книга = ТаблицаПоказаний.Заготовка(база);
            await using var куда = await файл.OpenWriteAsync();
            книга.Сохранить(куда);
            слова = $"Заготовка сохранена: {файл.Name}. В ней счётчики и машины этой базы по строке; "
                  + $"впишите дату и число (для истории — строки можно копировать), сохраните и загрузите обратно: "
                  + $"«Excel…» → «Загрузить из Excel…». Правила — на втором листе книги.";
        }
        catch (Exception беда)
        {
            // Any failure, including opening the target file, becomes the dialog text instead of
            // propagating.
            слова = $"Файл не записался: {беда.Message}";
        }

        await new FAContentDialog
        {
            Title = "Заготовка Excel",
            Content = new TextBlock { Text = слова, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440 },
            CloseButtonText = "Понятно",
        }.ShowAsync(верх);
    }

    /// <summary>Выбор файла, чтение «Показания из таблицы» и запись после подтверждения.</summary>
    public static async Task Загрузить(Control откуда)
    {
        if (Главная(откуда) is not { } модель) return;
        if (TopLevel.GetTopLevel(откуда) is not { } верх) return;

        var хранилище = верх.StorageProvider;
        var выбранные = await хранилище.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Таблица показаний и пробега",
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType("Таблица Excel или CSV") { Patterns = ["*.xlsx", "*.csv"] },
                new FilePickerFileType("Все файлы") { Patterns = ["*"] },
            ],
        });
        if (выбранные.Count == 0) return;

        // The using keeps ПринесённыеФайлы alive until the whole preview-and-write flow below has
        // finished. Its problems are reported before checking whether any path is left.
        using var принесённые = await ПринесённыеФайлы.Принять(выбранные);
        await принесённые.СказатьОБедах(верх);
        if (принесённые.Пути.Count == 0) return;
        await ПоказатьИЗаписать(верх, модель, принесённые.Пути[0]);
    }

    /// <summary>
    /// Читает таблицу, показывает, что из неё запишется, и просит подтверждение.
    /// </summary>
    public static async Task<bool> ПоказатьИЗаписать(
        TopLevel верх, ГлавнаяМодель модель, string путь)
    {
        // Reading and matching run as one busy step. An empty or unrecognised table returns early
        // without opening a database, because only matching needs one.
        var прочитано = await Занятость.ПокаИдёт<(РазборТаблицыПоказаний?, IReadOnlyList<ПредложениеСоСпутника>)>(верх, "Читаю таблицу показаний…", _ =>
        {
            var разбор = ТаблицаПоказаний.Прочитать(путь);
            if (разбор is null || разбор.Строки.Count == 0)
                return (разбор, (IReadOnlyList<ПредложениеСоСпутника>)Array.Empty<ПредложениеСоСпутника>());

            // Разбор таблицы базы не требует, сопоставление — требует.
            using var база = модель.СоздатьКонтекст();
            return (разбор, new СлужбаСчётчиков(база).СопоставитьИзТаблицы(разбор.Строки));
        }, null, модель.Сессия);

        // File-access and format errors are checked before the general failure branch, so they get
        // the hint about closing the file in Excel.
        if (прочитано.Беда is IOException or UnauthorizedAccessException or InvalidDataException or System.Xml.XmlException)
        {
            await Сказать(верх, "Таблица не прочиталась", $"Файл не открылся: {прочитано.Беда.Message} Если он открыт в Excel — сохраните и закройте его.");
            return false;
        }
        // The message falls back from the step's own words to the exception text to a fixed
        // phrase.
        if (!прочитано.Удалось)
        {
            await Сказать(верх, "Таблица не прочиталась", прочитано.Слова ?? прочитано.Беда?.Message ?? "Чтение не началось.");
            return false;
        }

        var разбор = прочитано.Значение.Item1;
        if (разбор is null)
        {
            await Сказать(верх, "Это не таблица показаний",
                "В файле нет строки заголовков «Счётчик или машина», «Дата», «Показание или пробег». "
                + "Возьмите заготовку: «Квартира» или «Гараж» → «Excel…» → «Пустая заготовка…».");
            return false;
        }
        // An empty result is reported in one of two ways: template rows that lacked a date and a
        // number, or no rows at all.
        if (разбор.Строки.Count == 0)
        {
            await Сказать(верх, "Таблица пустая", разбор.Незаполненных > 0
                ? $"Ни в одной из {разбор.Незаполненных} строк нет даты и числа — впишите их и загрузите снова."
                : "Под заголовками нет ни одной строки.");
            return false;
        }

        var предложения = прочитано.Значение.Item2;
        // Example: five proposals, one with Отказ and one usable Машина, give годных 4, счётчиков
        // 3, машин 1, мимо 1. The summary then reads "показаний счётчиков — 3, записей пробега —
        // 1" plus one unsuitable row.
        var годных = предложения.Count(п => п.Отказ is null);
        var счётчиков = предложения.Count(п => п.Отказ is null && !п.Машина);
        var машин = годных - счётчиков;
        var мимо = предложения.Count - годных;

        var список = new System.Collections.Generic.List<string>();
        if (счётчиков > 0) список.Add($"показаний счётчиков — {счётчиков}");
        if (машин > 0) список.Add($"записей пробега — {машин}");

        var сводка = (годных > 0 ? $"Запишется: {string.Join(", ", список)}." : "Записывать нечего.")
                   + (мимо > 0 ? $" Не подходит строк: {мимо} — причина под каждой." : string.Empty)
                   + (разбор.Незаполненных > 0 ? $" Незаполненных строк заготовки пропущено: {разбор.Незаполненных}." : string.Empty);

        var строки = new StackPanel { Spacing = 7 };
        foreach (var п in предложения)
        {
            // A refused row with no matched meter shows no number.
            var число = п.Отказ is not null && п.СчётчикИд is null ? string.Empty : п.Число;
            var было = п.БылоТекст is { } текст ? $" · было {текст} на {п.БылоНа:dd.MM.yyyy}" : string.Empty;
            // An unset date is shown blank rather than as the default date.
            var дата = п.Показание.Дата == default ? string.Empty : $"{п.Показание.Дата:dd.MM.yyyy}";
            // The second line shows the refusal first, then the remark, and otherwise the date, a
            // new-meter mark and the previous value.
            var диагноз = п.Отказ ?? п.Замечание
                        ?? дата
                         + (п.Показание.Замена ? " · новый счётчик" : string.Empty)
                         + было;
            строки.Children.Add(new StackPanel
            {
                Opacity = п.Отказ is null ? 1 : 0.55,
                Children =
                {
                    new TextBlock
                    {
                        Text = $"стр. {п.Строка} · «{п.Название}»"
                             + (число.Length > 0 ? $": {число}" : string.Empty)
                             + (п.Отказ is not null && дата.Length > 0 ? $" на {дата}" : string.Empty),
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontSize = 13,
                    },
                    new TextBlock
                    {
                        Text = диагноз,
                        FontSize = 11, Opacity = 0.75, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    },
                },
            });
        }

        var содержимое = new StackPanel { Spacing = 10, Width = 480, Children =
        {
            new TextBlock { Text = сводка, TextWrapping = Avalonia.Media.TextWrapping.Wrap, FontWeight = Avalonia.Media.FontWeight.SemiBold },
            new ScrollViewer { Content = строки, MaxHeight = 420, VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto },
        } };

        // With nothing to write, the primary button gets no text and the close button is the
        // default.
        var диалог = await new FAContentDialog
        {
            Title = "Показания из таблицы",
            Content = содержимое,
            PrimaryButtonText = годных > 0 ? "Записать" : string.Empty,
            CloseButtonText = годных > 0 ? "Отмена" : "Понятно",
            DefaultButton = годных > 0
                ? FAContentDialogButton.Primary
                : FAContentDialogButton.Close,
        }.ShowAsync(верх);
        // Re-checking годных keeps a zero-row table from being written even if the primary result
        // comes back.
        if (диалог != FAContentDialogResult.Primary || годных == 0) return false;

        // All proposals, refused ones included, are passed to ПринятьИзТаблицы in a fresh context.
        var записано = await Занятость.ПокаИдёт(верх, $"Записываю показания ({годных})…", _ =>
        {
            using var база = модель.СоздатьКонтекст();
            return new СлужбаСчётчиков(база).ПринятьИзТаблицы(предложения);
        }, null, модель.Сессия);

        // Error priority: an exception first, then a step that did not run or returned null, then
        // the result's Возражения joined by spaces. Otherwise there is no error.
        var ошибка = записано.Беда switch
        {
            not null => $"Сбой записи: {записано.Беда.Message}",
            _ when !записано.Удалось || записано.Значение is null => записано.Слова ?? "Запись не началась.",
            _ when !записано.Значение.Удалось => string.Join(" ", записано.Значение.Возражения.Select(в => в.Текст)),
            _ => null,
        };
        if (ошибка is not null)
        {
            await Сказать(верх, "Не записалось", ошибка + " Ничего не записано — поправьте таблицу и загрузите снова.");
            return false;
        }

        // Открывается раздел того, чего записано больше: показания — «Квартира», пробег — «Гараж».
        if (счётчиков >= машин || модель.ТолькоКвартира)
        {
            модель.РежимКвартиры = true;
            модель.Открыт = Раздел.Квартира;
            модель.Квартира.Перечитать();
        }
        else
        {
            модель.РежимГаража = true;
            модель.Открыт = Раздел.Гараж;
            модель.Гараж.Перечитать();
        }
        return true;
    }

    /// <summary>
    /// A single-button message dialog shared by all the failure paths above.
    /// </summary>
    private static Task Сказать(TopLevel верх, string заголовок, string текст)
        => new FAContentDialog
        {
            Title = заголовок,
            Content = new TextBlock { Text = текст, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440 },
            CloseButtonText = "Понятно",
        }.ShowAsync(верх);
}
