/*
 * Event handlers for the garage section. Each one reads the ГаражМодель from DataContext and,
 * usually, its selected row. It opens a short-lived КонтекстБазы from модель.СоздатьКонтекст and
 * makes the change through СлужбаГаража, СлужбаСроков or a РазделСроков dialog. модель.Перечитать
 * runs only after success; a failed ИтогЗаписи is shown with РазделСроков.Сказать and the list is
 * left as it was. The mileage dialog keeps its state in an ОкноПробега filled here and wired to
 * the dialog's events. The Excel buttons forward to the partial methods ОткрытьЗаготовку and
 * ОткрытьЗагрузку.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>Кнопки раздела «Гараж»: машины через их карточку и службу гаража, сроки машины через службу сроков.</summary>
public partial class РазделГаража
{
    /// <summary>
    /// Null when DataContext is not a ГаражМодель; every handler returns early in that case.
    /// </summary>
    private ГаражМодель? Модель => DataContext as ГаражМодель;

    /// <summary>
    /// A null id makes Карточка build a blank card through КарточкаМашины.Новая.
    /// </summary>
    private void Добавить(object? о, RoutedEventArgs а) => _ = Карточка(null);

    private void Изменить(object? о, RoutedEventArgs а)
    {
        // Without a selected row, nothing opens.
        if (Модель?.Выбранная is { } строка)
            _ = Карточка(строка.Ид);
    }

    /// <summary>
    /// TappedEventArgs is a RoutedEventArgs, so the double tap can reuse Изменить unchanged.
    /// </summary>
    private void СписокДвойнойЩелчок(object? о, TappedEventArgs а) => Изменить(о, а);

    /// <summary>Карточка машины в диалоге; неудавшееся сохранение оставляет диалог открытым.</summary>
    private async Task Карточка(Guid? ид)
    {
        if (Модель is not { } модель)
            return;
        using КонтекстБазы база = модель.СоздатьКонтекст();
        // The context stays open for the whole dialog, because the card and its Сохранить work
        // through it; it is disposed when Карточка returns.
        var карточка = ид is { } правим ? КарточкаМашины.Правка(база, правим) : КарточкаМашины.Новая(база);
        // The mileage field is shown only for a new car; the card does not edit mileage for an
        // existing car.
        var пробег = РазделСроков.ПодписанноеПоле("Пробег, км", РазделСроков.Поле("Пробег"));
        пробег.IsVisible = карточка.ЭтоНовая;
        // Фото машины — файлом с диска; «Убрать» — пока оно есть.
        var выбрать = new Button { Content = "Фото…" };
        // Reads the whole chosen file into memory and passes the bytes to the card.
        выбрать.Click += async (_, _) =>
        {
            var файлы = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFilePickerAsync(
                new Avalonia.Platform.Storage.FilePickerOpenOptions { Title = "Фото машины", FileTypeFilter = [Avalonia.Platform.Storage.FilePickerFileTypes.ImageAll] });
            // A cancelled picker returns an empty list, which leaves the photo unchanged.
            if (файлы.Count == 0) return;
            // Only the first chosen file is used.
            await using var поток = await файлы[0].OpenReadAsync();
            using var память = new System.IO.MemoryStream();
            await поток.CopyToAsync(память);
            карточка.ПоставитьФото(память.ToArray());
        };
        // ЕстьФото and Фото are string-path bindings, so they resolve against the DataContext the
        // dialog gives its content.
        var убрать = new Button { Content = "Убрать фото", [!IsVisibleProperty] = new Binding("ЕстьФото") };
        убрать.Click += (_, _) => карточка.УбратьФото();
        var фото = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 6 };
        фото.Children.AddRange([new Image { MaxHeight = 90, [!Image.SourceProperty] = new Binding("Фото") }, выбрать, убрать]);
        // The card's Сохранить is handed to the dialog as its save step; only a true result
        // reloads the list, and карточка.Записан goes to Перечитать.
        if (await РазделСроков.ДиалогКарточки(карточка.Заголовок, карточка, карточка.Сохранить,
                РазделСроков.ПодписанноеПоле("Название", РазделСроков.Поле("Название")),
                РазделСроков.ПодписанноеПоле("Госномер", РазделСроков.Поле("Госномер")),
                РазделСроков.ПодписанноеПоле("Вид", РазделСроков.Выбор("Виды", "ВыбранныйВид")),
                пробег,
                РазделСроков.ПодписанноеПоле("Счёт трат", РазделСроков.Выбор("Счета", "СчётВыбор")),
                РазделСроков.ПодписанноеПоле("Проект", РазделСроков.Выбор("Проекты", "ПроектВыбор")),
                РазделСроков.ПодписанноеПоле("Примечание", РазделСроков.Поле("Примечание")),
                РазделСроков.ПодписанноеПоле("Фото", фото)))
            модель.Перечитать(карточка.Записан);
    }

    /// <summary>
    /// async void because it is an event handler; the using block closes the context before
    /// Перечитать runs.
    /// </summary>
    private async void Архив(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || модель.Выбранная is not { } строка)
            return;
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            // Passing the negation of Архивная makes this a toggle: an archived car is restored
            // and an active one is archived.
            ИтогЗаписи итог = new СлужбаГаража(база).Архивировать(строка.Ид, !строка.Архивная);
            if (!итог.Удалось)
            {
                // The error has an empty title; returning here skips the reload.
                await РазделСроков.Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    /// <summary>Удаляет машину с пробегом и сроками; перед этим модель снимает копию базы.</summary>
    private async void Удалить(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || модель.Выбранная is not { } строка)
            return;
        (int пробег, int сроки) история;
        // История gives the counts of mileage records and deadlines for the car; they are used
        // only to word the question.
        using (КонтекстБазы база = модель.СоздатьКонтекст())
            история = new СлужбаГаража(база).История(строка.Ид);
        // (0, 0) gives the short question; for example, (12, 3) names both counts and suggests
        // archiving instead.
        string вопрос = история is (0, 0)
            ? $"«{строка.Название}» уйдёт из гаража."
            : $"«{строка.Название}» уйдёт вместе с записями пробега ({история.пробег}) и сроками ({история.сроки}). Проданную лучше «В архив».";
        if (!await РазделСроков.Спросить("Удалить машину?", вопрос, "Удалить"))
            return;
        // The deletion itself goes through the model and not through a context opened in this
        // handler.
        ИтогЗаписи итог = модель.УдалитьСИсторией(строка.Ид);
        if (!итог.Удалось)
        {
            await РазделСроков.Сказать("", итог);
            return;
        }
        модель.Перечитать();
    }

    /// <summary>Пробег выбранной машины на день: подсказка о соседних записях, проверка числа службой гаража.</summary>
    private async void ВнестиПробег(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || модель.Выбранная is not { } строка)
            return;
        // ОкноПробега holds the dialog's controls and the car's history; all fields are set before
        // any event is wired.
        var окно = new ОкноПробега
        {
            модель = модель,
            машина = строка.Ид,
            дата = new CalendarDatePicker { SelectedDate = DateTime.Today },
            км = new TextBox(),
            прошлое = new TextBlock { FontSize = 12, Opacity = 0.8 },
            проехали = new TextBlock { FontSize = 12, IsVisible = false },
            беда = new TextBlock { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap, IsVisible = false },
        };
        // History is loaded once as (Дата, Км) pairs sorted by date; the context closes before the
        // dialog opens, so the window works on this snapshot.
        using (КонтекстБазы база = модель.СоздатьКонтекст())
            окно.пробег = new СлужбаГаража(база).Пробег(строка.Ид).Select(п => (п.Дата, п.Км)).OrderBy(п => п.Дата).ToList();
        окно.км.TextChanged += окно.ПриВводе;
        окно.дата.SelectedDateChanged += окно.ПриСменеДаты;
        // Fills the hint texts for today's date before the dialog is first shown.
        окно.Обновить();
        var диалог = new FAContentDialog
        {
            Title = "Пробег: " + строка.Название,
            Content = new StackPanel
            {
                Spacing = 6,
                Children =
                {
                    РазделСроков.ПодписанноеПоле("День", окно.дата),
                    РазделСроков.ПодписанноеПоле("Пробег, км", окно.км),
                    окно.прошлое, окно.проехали, окно.беда,
                },
            },
            PrimaryButtonText = "Записать",
            CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Once the dialog opens and when Записать is pressed, control passes to the window's own
        // handlers.
        диалог.Opened += окно.ПриОткрытии;
        диалог.PrimaryButtonClick += окно.ПриЗаписи;
        // Reloads only when the dialog closed through the primary button.
        if (await диалог.ShowAsync() == FAContentDialogResult.Primary)
            модель.Перечитать();
    }

    private async void ДобавитьСрок(object? о, RoutedEventArgs а)
    {
        // The car's id goes in as the third argument and no deadline id is given; any non-null
        // result reloads the list.
        if (Модель is { } модель && модель.Выбранная is { } строка
            && await РазделСроков.Карточка(null, null, строка.Ид, this, модель.СоздатьКонтекст) is not null)
            модель.Перечитать();
    }

    private async void ИзменитьСрок(object? о, RoutedEventArgs а)
    {
        // The deadline id is the Tag of the clicked control, so each row's button carries its own
        // Guid; a Tag that is not a Guid does nothing.
        if (Модель is { } модель && (о as Control)?.Tag is Guid ид
            && await РазделСроков.Карточка(null, ид, null, this, модель.СоздатьКонтекст) is not null)
            модель.Перечитать();
    }

    private void СрокДвойнойЩелчок(object? о, TappedEventArgs а) => ИзменитьСрок(о, а);

    private void ОтметитьСрок(object? о, RoutedEventArgs а)
    {
        // Not awaited; Отметка receives the reload as a callback instead of returning a result.
        if (Модель is { } модель && (о as Control)?.Tag is Guid ид)
            _ = РазделСроков.Отметка(модель.СоздатьКонтекст, ид, () => модель.Перечитать());
    }

    private async void СрокВАрхив(object? о, RoutedEventArgs а)
    {
        if (Модель is not { } модель || (о as Control)?.Tag is not Guid ид)
            return;
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            // Unlike Архив for a car, this call only archives and does not toggle.
            ИтогЗаписи итог = new СлужбаСроков(база).Архивировать(ид);
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    private async void УдалитьСрок(object? о, RoutedEventArgs а)
    {
        // The user confirms first; the context is opened only after agreeing.
        if (Модель is not { } модель || (о as Control)?.Tag is not Guid ид
            || !await РазделСроков.Спросить("Удалить срок?", "Срок уйдёт вместе с историей отметок. Ненужный, но с историей, лучше отправить в архив.", "Удалить"))
            return;
        using (КонтекстБазы база = модель.СоздатьКонтекст())
        {
            ИтогЗаписи итог = new СлужбаСроков(база).Удалить(ид);
            if (!итог.Удалось)
            {
                await РазделСроков.Сказать("", итог);
                return;
            }
        }
        модель.Перечитать();
    }

    /// <summary>
    /// Both Excel handlers only forward to the partial methods declared below.
    /// </summary>
    private void ЗаготовкаExcel(object? о, RoutedEventArgs а) => ОткрытьЗаготовку();

    private void ЗагрузитьExcel(object? о, RoutedEventArgs а) => ОткрытьЗагрузку();

    /// <summary>Заготовка и загрузка Excel — в ПоказанияИзExcel (РазделыExcel.cs), которому нужна ГлавнаяМодель.</summary>
    partial void ОткрытьЗаготовку();

    partial void ОткрытьЗагрузку();
}
