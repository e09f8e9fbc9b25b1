/*
 * Opens one receipt file, either through a picker or from a known path, and puts the parsed
 * receipt into the operation input. Parsing runs under a busy indicator. The first receipt that
 * has line items is passed to ПринятьЧек. Every other outcome ends in an ОтказЧека message, except
 * an image that cannot be read here, which is reported in a dialog instead.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data.ИмпортВыписок;
using CybeRio.Data.ИмпортЧеков;

namespace CybeRio.App.Views;

/// <summary>Открыть чек: PDF или JSON чека ФНС, картинка, письмо ОФД.</summary>
public static class ЧекВКарточку
{
    public static async Task Выбрать(Control откуда, ВводОперации ввод)
    {
        var верх = TopLevel.GetTopLevel(откуда);
        // Without a top-level window there is no storage provider to pick from.
        if (верх == null) return;
        var файлы = await верх.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Чек ФНС: PDF или JSON из «Проверки чеков», картинка чека",
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType("Чек: PDF, JSON, картинка, письмо ОФД") { Patterns = ["*.pdf", "*.json", "*.png", "*.jpg", "*.jpeg", "*.eml", "*.html", "*.htm"] },
                new FilePickerFileType("Все файлы") { Patterns = ["*"] }
            ]
        });
        // A cancelled picker gives an empty list.
        if (файлы.Count == 0) return;
        // The `using` disposes these only when Выбрать ends, after Загрузить has finished with the
        // path.
        using var принесённые = await ПринесённыеФайлы.Принять(файлы);
        await принесённые.СказатьОБедах(верх);
        // Only the first usable path is loaded; if none survived, the problems were already shown
        // above.
        if (принесённые.Пути.Count > 0) await Загрузить(верх, ввод, принесённые.Пути[0]);
    }

    /// <summary>Без диалога выбора: подойдёт и для уже известного пути, и после выбора файла.</summary>
    public static async Task Загрузить(TopLevel верх, ВводОперации ввод, string путь)
    {
        // This check runs before any parsing, so an image is never sent to an unavailable
        // recognizer.
        if (РазборЧека.ПохожНаКартинку(путь) && !РаспознавательTesseract.Доступен)
        {
            await new FAContentDialog
            {
                Title = "Чтение чеков-картинок здесь недоступно",
                Content = "Распознавание картинок пока работает только в Windows-версии программы. PDF и JSON из приложения ФНС читаются везде.",
                CloseButtonText = "Понятно"
            }.ShowAsync(верх);
            return;
        }
        var а = await Занятость.ПокаИдёт(верх, "Читаю чек…", _ =>
        {
            // The recognizer is created and disposed inside the background work, once for each
            // load.
            using var распознаватель = new ЛенивыйРаспознаватель(null);
            var разбор = РазборЧека.РазобратьФайлы([путь], распознаватель);
            // The first receipt with items is preferred, then the first receipt at all. For
            // example, parsed [empty, 5 items, 2 items] gives Большие = 2 and the 5-item receipt.
            return (Большие: разбор.Count(ч => ч.Позиции.Count > 0), Первый: разбор.FirstOrDefault(ч => ч.Позиции.Count > 0) ?? разбор.FirstOrDefault());
        });
        // When Отказано is set, the method returns without any message.
        if (а.Отказано) return;
        var чек = а.Значение.Первый;
        var почему = а.Беда is null ? string.Empty : РазборВыписок.ПочемуНеПрочитался(а.Беда);
        if (чек is null)
        {
            ввод.ОтказЧека(почему.Length > 0
                ? ("Чек не прочитался: " + почему)
                : "Файл не похож на чек ФНС: нужен PDF или JSON из «Проверки чеков» или «Моих чеков» либо картинка чека.");
            return;
        }
        // A receipt with no items but with remarks is rejected, and its first remark is shown as
        // the reason.
        if (чек.Позиции.Count == 0 && чек.Замечания.Count > 0) { ввод.ОтказЧека(чек.Замечания[0]); return; }
        ввод.ПринятьЧек(чек);
        // The receipt is already accepted; this only adds a note that further receipts in the file
        // were skipped.
        if (а.Значение.Большие > 1)
            ввод.ОтказЧека(ввод.ПодсказкаЧека + $" В файле чеков: {а.Значение.Большие}, в карточку лёг первый — остальные грузите через «Загрузить…».");
    }
}
