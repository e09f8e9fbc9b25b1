/*
 * Code-behind for an Avalonia UserControl that turns taps, button clicks and key presses into
 * calls on the view model, which it reads from DataContext as ГлубинаМодель. Item handlers find
 * the row or tile that was acted on through the sender control's DataContext and pass it to the
 * model. Epochs and intentions are edited in Форма dialogs shown over the TopLevel. Each dialog's
 * submit callback reads the fields, checks them and returns the result of a model call. Every
 * handler does nothing when the model is absent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.Data;
using System.Collections.Generic;

namespace CybeRio.App.Views;

public partial class РазделГлубины : UserControl
{
    /// <summary>
    /// Recomputed on every access, so handlers always see the current DataContext; it is null when
    /// DataContext is missing or of another type, and each `?.` call then does nothing.
    /// </summary>
    private ГлубинаМодель? Модель => DataContext as ГлубинаМодель;

    private void ПлашкаНажата(object? отправитель, TappedEventArgs событие)
    {
        // The tapped item comes from the control's DataContext, which an item template sets; taps
        // on any other data are ignored.
        var п = (отправитель as Control)?.DataContext as ПлашкаГлубины;
        if (п != null) Модель?.Щёлкнуть(п);
        // Focus returns to this control after the tap, so later keys such as Escape in
        // ПриНажатииКлавиши arrive here.
        Focus();
    }

    private void ПлиткаНажата(object? отправитель, TappedEventArgs событие)
    {
        var п = (отправитель as Control)?.DataContext as ПлиткаСмысла;
        if (п != null) Модель?.НажатьПлитку(п);
        Focus();
    }

    private void Предложить(object? отправитель, RoutedEventArgs событие) => Модель?.Предложить();

    /// <summary>
    /// Undo goes through ОтменаВОкне with this control and ОткудаОтмена.Меню rather than straight
    /// to the model.
    /// </summary>
    private void Отменить(object? отправитель, RoutedEventArgs событие) => ОтменаВОкне.Отменить(this, ОткудаОтмена.Меню);

    private void СкрытьВесть(object? отправитель, RoutedEventArgs событие) => Модель?.СкрытьВесть();

    private void Снять(object? отправитель, RoutedEventArgs событие) => Модель?.Снять();

    private void ОткрытьЗаписи(object? отправитель, RoutedEventArgs событие) => Модель?.ОткрытьЗаписи();

    private void КучаВРеестр(object? отправитель, RoutedEventArgs событие)
    {
        var м = Модель;
        if (м == null || (отправитель as Control)?.DataContext is not КучаГлубины куча) return;
        // Щёлкнуть on the heap's Голова runs before ОткрытьЗаписи, so the records are opened after
        // that selection is applied.
        м.Щёлкнуть(куча.Голова);
        м.ОткрытьЗаписи();
    }

    private void Смыслы(object? отправитель, RoutedEventArgs событие)
    {
        // Opens the same dialog as ДобавитьСмысл and НаборСвои, but with удержание false.
        if (Модель != null) ДиалогСмыслов.Показать(Модель, TopLevel.GetTopLevel(this), удержание: false);
    }

    private void ДобавитьСмысл(object? отправитель, TappedEventArgs событие)
    {
        if (Модель != null) ДиалогСмыслов.Показать(Модель, TopLevel.GetTopLevel(this), удержание: true);
    }

    private void СтрокаРежимаНажата(object? отправитель, TappedEventArgs событие)
    {
        if ((отправитель as Control)?.DataContext is СтрокаРежима р) Модель?.ВыбратьРежим(р);
    }

    private void СтрокаПогодыНажата(object? отправитель, TappedEventArgs событие)
    {
        if ((отправитель as Control)?.DataContext is СтрокаПогоды п) Модель?.ВыбратьСтрокуПогоды(п);
    }

    private void ЗаписиМесяца(object? отправитель, RoutedEventArgs событие) => Модель?.ЗаписиМесяцаВРеестре();

    private void КалендарьВсехТрат(object? отправитель, RoutedEventArgs событие) => Модель?.КалендарьВсехТрат();

    // Месяц: назад, вперёд и снова к теперешнему.
    private void МесяцРаньше(object? отправитель, RoutedEventArgs событие) => Модель?.МесяцРаньше();

    private void МесяцПозже(object? отправитель, RoutedEventArgs событие) => Модель?.МесяцПозже();

    private void МесяцСегодня(object? отправитель, RoutedEventArgs событие) => Модель?.МесяцСегодня();

    // О переломе: принять — завести эпоху с его месяца и его причиной.
    private async void ПринятьПерелом(object? отправитель, RoutedEventArgs событие)
    {
        var м = Модель;
        if (м == null || (отправитель as Control)?.DataContext is not СтрокаПерелома п) return;
        // The break becomes a new epoch: no id, the break's month as start, an empty name, and
        // п.Что shown as the reason.
        await ДиалогЭпохи(м, null, п.Месяц, "", п.Что);
    }

    private void НеТоПерелом(object? отправитель, RoutedEventArgs событие)
    {
        if ((отправитель as Control)?.DataContext is СтрокаПерелома п) Модель?.НеТоПерелом(п);
    }

    // Эпохи: отметка на ленте; записи не меняются.
    private async void ДобавитьЭпоху(object? отправитель, RoutedEventArgs событие)
    {
        var м = Модель;
        if (м == null) return;
        // A new epoch defaults to day 1 of the current month; for example, day 17 of month 3 gives
        // day 1 of month 3 of the same year.
        await ДиалогЭпохи(м, null, new DateOnly(DateTime.Today.Year, DateTime.Today.Month, 1), "", null);
    }

    private async void ИзменитьЭпоху(object? отправитель, RoutedEventArgs событие)
    {
        var м = Модель;
        if (м == null || (отправитель as Control)?.DataContext is not СтрокаЭпохи эпоха) return;
        // Editing prefills the epoch's own start and name and passes no reason, so the explanation
        // has no "Что поменялось" prefix.
        await ДиалогЭпохи(м, эпоха.Ид, эпоха.Начало, эпоха.Название, null);
    }

    private async void УбратьЭпоху(object? отправитель, RoutedEventArgs событие)
    {
        var м = Модель;
        if (м == null || (отправитель as Control)?.DataContext is not СтрокаЭпохи эпоха) return;
        var ф = new Форма { Над = TopLevel.GetTopLevel(this) };
        ф.Пояснение("Её месяцы отойдут предыдущей эпохе. Записи не меняются: эпоха — только ваша отметка на времени.");
        // The removal runs only inside the callback, after the user confirms. It is labelled
        // "удаление эпохи" and carries the epoch's id and name.
        await ф.Показать($"Убрать эпоху «{эпоха.Название}»?", "Убрать",
            () => м.ПравитьЭпохи("удаление эпохи", с => с.Удалить(эпоха.Ид), эпоха.Ид, эпоха.Название));
    }

    /// <summary>
    /// Shared by the new-epoch, accepted-break and edit paths; ид null means Создать and otherwise
    /// Изменить on that id.
    /// </summary>
    private async System.Threading.Tasks.Task ДиалогЭпохи(ГлубинаМодель модель, Guid? ид,
        DateOnly начало, string имя, string? что)
    {
        var ф = new Форма { Над = TopLevel.GetTopLevel(this) };
        var название = ф.Текст("Как назвать", имя, "Малыш, Своя квартира, Школа");
        var дата = ф.Дата("С какого месяца", начало.ToDateTime(TimeOnly.MinValue));
        ф.Пояснение((что == null ? "" : $"Что поменялось: {что}. ")
            + "Эпоха начнётся с первого числа месяца и продлится до начала следующей. Записи не меняются.");
        await ф.Показать(ид == null ? "Эпоха" : $"Эпоха «{имя}»", "Записать", () =>
        {
            // The fields are read when the callback runs, not when the form is built. An empty
            // date picker falls back to today, and a null name becomes "".
            var д = DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today);
            var н = название.Text ?? "";
            return ид == null
                ? модель.ПравитьЭпохи("новая эпоха", с => с.Создать(д, н), null, н)
                : модель.ПравитьЭпохи("изменение эпохи", с => с.Изменить(ид.Value, д, н), ид, н);
        });
    }

    // Сколько из каждых 100 задумано на каждый смысл; дальше руками.
    private async void ЗадатьНамерение(object? отправитель, RoutedEventArgs событие)
    {
        var м = Модель;
        if (м == null) return;
        var форма = new Форма { Над = TopLevel.GetTopLevel(this) };
        // One numeric field for each entry of ДолиДляРуки, prefilled with its Доля in invariant
        // culture and paired with its Смысл as the key.
        var поля = м.ДолиДляРуки().Select(д => (д.Смысл,
            поле: форма.Число(д.Имя + ", %", д.Доля.ToString(System.Globalization.CultureInfo.InvariantCulture)))).ToList();
        форма.Пояснение("Сколько из каждых ста рублей вы задумываете на каждый смысл. Заданное рукой главнее бюджета; «Отменить» вернёт как было.");
        await форма.Показать("Что вы задумываете", "Записать", () =>
        {
            var доли = new Dictionary<Guid, int>();
            foreach (var (смысл, поле) in поля)
            {
                // Blank text counts as "0". " 25 % " trims to "25 %", then loses the % to give 25.
                // "12.5" fails to parse, and "-5" or "150" fail the 0–100 range. The first bad
                // field returns the error text, and the model is not called.
                if (!int.TryParse((string.IsNullOrWhiteSpace(поле.Text) ? "0" : поле.Text).Trim().TrimEnd('%').Trim(),
                    System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var число)
                    || число < 0 || число > 100) return "Доля — целое число от 0 до 100.";
                // The indexer overwrites, so a repeated Смысл keeps the last field's value.
                доли[смысл] = число;
            }
            return м.ЗадатьНамерение(доли);
        });
    }

    private void МераЗапасКакЕсть(object? отправитель, RoutedEventArgs событие)
    {
        Модель?.МераЗапасКакЕсть();
    }

    private void МераБезДобавки(object? отправитель, RoutedEventArgs событие)
    {
        Модель?.МераБезДобавки();
    }

    /// <summary>
    /// Same model call as the intention form, but with null in place of the share dictionary.
    /// </summary>
    private void СноваИзБюджета(object? отправитель, RoutedEventArgs событие) =>
        Модель?.ЗадатьНамерение(null);

    private void ВМастерскую(object? отправитель, RoutedEventArgs событие)
    {
        if (Модель is { } м) м.Вкладка = 0;
    }

    private void НаборЧетыре(object? отправитель, TappedEventArgs событие) =>
        Модель?.ЗавестиНабор(НаборСмыслов.Четыре);

    private void НаборСтупени(object? отправитель, TappedEventArgs событие) =>
        Модель?.ЗавестиНабор(НаборСмыслов.Ступени);

    private void НаборСвои(object? отправитель, TappedEventArgs событие)
    {
        if (Модель is { } м) ДиалогСмыслов.Показать(м, TopLevel.GetTopLevel(this), удержание: true);
    }

    private void ПриНажатииКлавиши(object? отправитель, KeyEventArgs событие)
    {
            // Esc — снять кисть.
            if (событие.Key == Key.Escape && Модель is { Кисть: not null } м)
            {
                // Acts only when a Кисть is set; Handled stops the key from being processed
                // further.
                м.Кисть = null;
                событие.Handled = true;
            }
    }

    private void ПриПоявлении(object? отправитель, VisualTreeAttachmentEventArgs событие)
    {
            // Posted at Loaded priority so the scroll runs after layout has measured the content;
            // scrolling during attachment could use an extent that is not final.
            Dispatcher.UIThread.Post(() => ПрокруткаГодов.ScrollToEnd(), DispatcherPriority.Loaded);
    }
}
