/*
 * Builds the payment-schedule row template and runs the create-credit flow for the credit dialog.
 * Each row is a six-column grid. Its cells bind to the item's number, date and four amount
 * properties, and its opacity follows the item. The nested helper handles the dialog's confirm
 * click. It holds the dialog open while creation runs under a busy overlay inside an undo action,
 * and it keeps the dialog open when no account comes back. After the dialog closes, focus return
 * and tree collapse are posted at background priority.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;

namespace CybeRio.App.Views;

public partial class ДиалогКредита : UserControl
{
    /// <summary>
    /// Строка описи платежей: номер, дата и четыре суммы.
    /// </summary>
    private static readonly FuncDataTemplate<object> ШаблонСтрокиПлатежа = new((_, _) =>
    {
        // The number and date columns are 36 and 96 pixels wide, and the four amount columns split
        // the remaining width equally.
        var сетка = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("36,96,*,*,*,*"),
            Margin = new Thickness(8, 2, 22, 2),
        };
        // Binding opacity to the row item lets each row be dimmed through its own Непрозрачность
        // value.
        сетка.Bind(Visual.OpacityProperty, new Binding("Непрозрачность"));

        // Adds a TextBlock to the grid, puts it in the given column and binds its text to the
        // path, so callers only adjust styling on the returned cell.
        TextBlock Ячейка(int столбец, string путь)
        {
            var ячейка = new TextBlock();
            сетка.Children.Add(ячейка);
            Grid.SetColumn(ячейка, столбец);
            ячейка.Bind(TextBlock.TextProperty, new Binding(путь));
            return ячейка;
        }

        var номер = Ячейка(0, "Номер");
        номер.FontSize = 12.5;
        номер.Classes.Add("тускло");

        Ячейка(1, "Дата").FontSize = 12.5;

        var платёж = Ячейка(2, "Платёж");
        платёж.Classes.Add("число");
        платёж.FontWeight = FontWeight.SemiBold;

        Ячейка(3, "ВДолг").Classes.Add("число");
        Ячейка(4, "Проценты").Classes.Add("число");
        Ячейка(5, "Остаток").Classes.Add("число");

        return сетка;
    });

    /// <summary>
    /// Fields marked null! must be assigned before either handler runs, and заведён stays null
    /// until a confirm creates an account.
    /// </summary>
    private sealed class ЗаведениеКредита
    {
        public ДиалогКредита вид = null!;
        public КредитМодель мастер = null!;
        public ОткрытыйКредит? заведён;

        internal async void Нажалось_подтвердить(FAContentDialog _, FAContentDialogButtonClickEventArgs событие)
        {
            // The deferral makes the dialog wait for the async work, and the finally block
            // completes it on every path.
            var отсрочка = событие.GetDeferral();
            // If заведён is still null after this block, because of a null result or an exception,
            // the click is cancelled and the dialog stays open.
            try
            {
                var итог = await Занятость.ВОкне(вид, "Завожу кредит и раскладываю платежи…",
                    () =>
                    {
                        // The undo action covers the whole creation, and the account is recorded
                        // as its subject only when Завести returns one.
                        using var действие = ЖурналОтмены.Начать("новый кредит");
                        var счёт = мастер.Завести();
                        if (счёт is not null)
                            действие.Предмет<Счёт>(счёт.СчётИд);
                        return счёт;
                    }, true);
                заведён = итог.Значение;
            }
            finally { событие.Cancel = заведён is null; отсрочка.Complete(); }
        }

        /// <summary>
        /// Background priority lets these steps run after the dialog's own closing work has been
        /// processed.
        /// </summary>
        internal void ПослеЗакрытия(FAContentDialog _, EventArgs событие) =>
            Dispatcher.UIThread.Post(() => { вид.ЗабратьФокус(); ВыборВДереве.ЗакрытьРаскрытый(); }, DispatcherPriority.Background);
    }
}
