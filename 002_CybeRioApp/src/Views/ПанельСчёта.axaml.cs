/*
 * Backs an account info panel whose DataContext is a СправкаСчёта. Each button handler reads that
 * context and passes its СчётИд to a dialog or window helper, sometimes along with other values
 * from the context. Some handlers instead call the ГлавнаяМодель found on the top level's
 * DataContext. Handlers do nothing when either the context or that model is absent. Loan changes
 * refresh the model's Кредиты only after the dialog reports success.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>
/// Панель справки по счёту — остаток и действия над счётом.
/// </summary>
public partial class ПанельСчёта : UserControl
{
    public ПанельСчёта()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Evaluated on each access, so every handler sees the current DataContext; it is null for any
    /// other type, which makes handlers no-ops.
    /// </summary>
    private СправкаСчёта? Справка => DataContext as СправкаСчёта;

    private void ВРеестр(object? о, RoutedEventArgs а) { if (Справка is { } с && TopLevel.GetTopLevel(this)?.DataContext is ГлавнаяМодель м) м.ПоказатьСчётВРеестре(с.СчётИд); }
    private void БыстрыйРасход(object? о, RoutedEventArgs а) { if (Справка is { } с) БыстраяЗапись.Открыть(this, ВидОперации.Расход, с.СчётИд); }
    private void БыстрыйДоход(object? о, RoutedEventArgs а) { if (Справка is { } с) БыстраяЗапись.Открыть(this, ВидОперации.Доход, с.СчётИд); }
    private void БыстрыйПеревод(object? о, RoutedEventArgs а) { if (Справка is { } с) БыстраяЗапись.Открыть(this, ВидОперации.Перевод, с.СчётИд); }
    private void НачальныйОстаток(object? о, RoutedEventArgs а) { if (Справка is { } с) БыстраяЗапись.НачальныйОстаток(this, с.СчётИд); }

    /// <summary>
    /// Switches the main model to the Календарь section first, then awaits the calendar creating a
    /// credit-card payment for this account.
    /// </summary>
    private async void ПравилоПлатежа(object? о, RoutedEventArgs а)
    {
        // Binds the panel data and a non-null ДеньПлатежа together, so accounts without a payment
        // day stop here.
        if (Справка is not { ДеньПлатежа: { } день } с) return;
        if (TopLevel.GetTopLevel(this)?.DataContext is not ГлавнаяМодель модель) return;
        модель.Открыть(Раздел.Календарь);
        await модель.Календарь.НовыйПлатёжПоКредиткеСоСтражем(с.СчётИд, с.Название, день, с.ДолгПоКарте);
    }

    private void ДалиВДолг(object? о, RoutedEventArgs а) { if (Справка is { } с) БыстраяЗапись.ДолгПереводом(this, с.СчётИд, true); }
    private void ПроститьДолг(object? о, RoutedEventArgs а) { if (Справка is { } с) БыстраяЗапись.ПроститьДолг(this, с.СчётИд, с.ДолгМинус); }
    private void ВернулиДолг(object? о, RoutedEventArgs а) { if (Справка is { } с) БыстраяЗапись.ДолгПереводом(this, с.СчётИд, false); }
    private void КредитВExcel(object? о, RoutedEventArgs а) { if (Справка is { } с) КнигаКредита.Отчёт(this, с.СоздатьКонтекст, с.СчётИд); }
    /// <summary>
    /// The three loan handlers share ИзменитьКредит: prepayment passes ставка false, rate change
    /// passes true, and recalculation passes false with пересчёт true.
    /// </summary>
    private void ДосрочноеПогашение(object? о, RoutedEventArgs а) => _ = ИзменитьКредит(false);
    private void СменитьСтавку(object? о, RoutedEventArgs а) => _ = ИзменитьКредит(true);
    private void ПересчитатьГрафик(object? о, RoutedEventArgs а) => _ = ИзменитьКредит(false, true);

    /// <summary>
    /// Shows the loan-change dialog dated today and calls Кредиты.ПослеПересчёта only when the
    /// dialog returns true, so a cancelled dialog leaves the loan data unrefreshed.
    /// </summary>
    private async Task ИзменитьКредит(bool ставка, bool пересчёт = false)
    {
        if (Справка is not { } с) return;
        if (TopLevel.GetTopLevel(this)?.DataContext is not ГлавнаяМодель модель) return;
        var сделано = await ДиалогИзмененияКредита.Показать(с.СоздатьКонтекст, с.СчётИд, ставка,
            DateOnly.FromDateTime(DateTime.Today), TopLevel.GetTopLevel(this), пересчёт);
        if (!сделано) return;
        модель.Кредиты.ПослеПересчёта();
    }
    private void ГрафикПлатежей(object? о, RoutedEventArgs а) { if (Справка is { } с) ((TopLevel.GetTopLevel(this)?.DataContext) as ГлавнаяМодель)?.ПоказатьКредитВОтчётах(с.СчётИд); }
    private void СверитьСБанком(object? о, RoutedEventArgs а) { if (Справка is { } с) ОкноСверки.Открыть(this, с.СчётИд); }
    private void УбратьСверку(object? о, RoutedEventArgs а) { if (Справка is { } с) _ = ВыбратьПустоту(с); }
    private void СверитьСБрокером(object? о, RoutedEventArgs а) { if (Справка is { } с) Переоценка.Открыть(this, с.СчётИд, true); }
    private void Переоценить(object? о, RoutedEventArgs а) { if (Справка is { } с) Переоценка.Открыть(this, с.СчётИд, false); }

    /// <summary>
    /// The clicked button carries its item in Tag; nothing opens if the Tag is not a
    /// ВложениеВПанели or Вложения is null.
    /// </summary>
    private void ОткрытьВложение(object? отправитель, RoutedEventArgs аргументы)
    {
        if ((отправитель as Button)?.Tag is ВложениеВПанели вложение
           && Справка is { } с)
            с.Вложения?.Открыть(вложение);
    }

    private void ОтменитьПереоценку(object? отправитель, RoutedEventArgs аргументы)
    {
        if ((отправитель as Button)?.Tag is СтрокаПереоценки строка
           && Справка is { } с)
            _ = Отменить(с, строка);
    }

    private static async Task Отменить(СправкаСчёта справка, СтрокаПереоценки строка)
    {
        // Close is the default button, so only an explicit Primary choice continues to the
        // removal.
        if (await new FAContentDialog
        {
            Title = "Отменить переоценку",
            Content = new TextBlock { Text = $"Переоценка от {строка.Дата} на {строка.Сумма} будет удалена, и остаток вернётся к прежнему. Продолжить?", TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = "Отменить переоценку",
            CloseButtonText = "Оставить", DefaultButton = FAContentDialogButton.Close
        }.ShowAsync() != FAContentDialogResult.Primary) return;
        // A non-null result from ОтменитьПереоценку is the failure reason and is shown in a second
        // dialog; null means the revaluation was removed.
        if (справка.ОтменитьПереоценку(строка) is { } причина)
            await new FAContentDialog { Title = "Не получилось", Content = причина, CloseButtonText = "Понятно" }.ShowAsync();
    }
}
