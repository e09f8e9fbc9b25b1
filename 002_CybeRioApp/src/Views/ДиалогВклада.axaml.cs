/*
 * Shows a deposit form in a modal content dialog and returns the created deposit, or null.
 * Показать builds a ВкладМодель over a database context, and the primary button keeps the dialog
 * open until the model's Открыть returns a deposit.
 */
using Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class ДиалогВклада : UserControl
{
    public ДиалогВклада() => InitializeComponent();

    /// <summary>«Счета» → «Вклад, кредит» → «Вклад…»: мастер вклада; «Завести вклад» не закрывает окно, пока ВкладМодель.Беда.</summary>
    public static async Task<ОткрытыйВклад?> Показать(Func<КонтекстБазы> создатьКонтекст)
    {
        // The context is disposed only when Показать returns, after the dialog has closed.
        using var база = создатьКонтекст();
        var мастер = new ВкладМодель(база);
        var вид = new ДиалогВклада { DataContext = мастер };
        ОткрытыйВклад? открыт = null;
        var диалог = new FAContentDialog
        {
            Title = "Вклад с процентами", Content = вид,
            PrimaryButtonText = "Завести вклад", CloseButtonText = "Отмена",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Setting Cancel when Открыть returns null keeps the dialog open so the input can be
        // corrected.
        диалог.PrimaryButtonClick += (_, событие) => событие.Cancel = (открыт = мастер.Открыть()) is null;
        // Task.Yield defers the focus call until after the Opened handler has returned.
        диалог.Opened += async (_, _) => { await Task.Yield(); вид.ЗабратьФокус(); };
        return await диалог.ShowAsync() == FAContentDialogResult.Primary ? открыт : null;
    }

    public void ЗабратьФокус() =>
        this.FindControl<TextBox>("ПолеСуммыВклада")?.Focus();
}
