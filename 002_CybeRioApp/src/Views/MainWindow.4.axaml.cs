/*
 * Lets the person update the program from the main window in three ways: a manual check from a
 * button, a quiet check at startup, and a download-and-install step. The manual check reads the
 * newest version description under a busy indicator and compares its Номер with
 * ПроверкаОбновлений.Текущая. It then shows the result in a dialog with a startup-check checkbox,
 * whose state is saved after the dialog closes. Accepting an offer stores the version in
 * Модель.Обновление, which СкачатьИУстановить reads back, so that property must be set before the
 * install runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Media;
using CybeRio.App.Обновления;
using CybeRio.Core;
using FluentAvalonia.UI.Controls;

namespace CybeRio.App.Views;

/// <summary>
/// Главное окно.
/// </summary>
public partial class MainWindow : Window
{
    #region Обновление программы

    /// <summary>Кнопка «Проверить обновления»: проверка идёт только по просьбе человека.</summary>
    private void ПроверитьОбновления(object? о, RoutedEventArgs а) => ПроверитьОбновление();

    /// <summary>
    /// Проверяет обновление в фоне и, если новая версия есть, предлагает её
    /// скачать, показав что нового. При ошибке сети ничего не требует —
    /// человек может выключить проверку при запуске, и программа работает дальше
    /// </summary>
    private async void ПроверитьОбновление()
    {
        var настройки = ПроверкаОбновлений.Настройки();
        // The checkbox is built before the try so that the dialog shows it after a success and
        // after either kind of failure.
        var флажок = new CheckBox { Content = "Проверять при запуске программы", IsChecked = настройки.ПроверятьПриЗапуске, MinHeight = 0 };

        ОписаниеВерсии? эта = null;
        string итог, разговор;
        try
        {
            // The read goes through Занятость.ПокаЖдём with its cancellation token, so any
            // exception from the read or from БросьБеду lands in the catches below.
            var читали = await Занятость.ПокаЖдём(this,
                "Спрашиваю сайт о новой версии…", ход => ПроверкаОбновлений.Прочитать(ход.Отмена));

            // A refusal or cancellation returns at once, with no dialog and without saving the
            // checkbox.
            if (читали.Отказано || читали.Отменено)
                return;
            читали.БросьБеду();

            var свежая = читали.Значение;
            // A null description, a null Номер, or a number not greater than the current one all
            // fall into the "no updates" branch.
            if (свежая?.Номер is not null && свежая.Номер > ПроверкаОбновлений.Текущая)
            {
                эта = свежая;
                итог = "Есть новая версия";
                // With a non-empty Дата and ЧтоНового, the text reads "Вышла версия X (date):"
                // followed by the trimmed notes; with both empty, it is just "Вышла версия X.".
                разговор = $"Вышла версия {свежая.Версия}" +
                           (свежая.Дата.Length > 0 ? $" ({свежая.Дата})" : string.Empty) +
                           (string.IsNullOrWhiteSpace(свежая.ЧтоНового) ? "." : $":\n{свежая.ЧтоНового.Trim()}");
            }
            else
            {
                итог = "Обновлений нет";
                разговор = $"У вас последняя версия — {ОПрограмме.Номер}.";
            }
        }
        catch (ОбновлениеНеПодлинно ложь)
        {
            итог = "Обновление не прошло проверку подлинности";
            разговор = ложь.Message;
        }
        catch (Exception беда)
        {
            итог = "Не удалось проверить";
            разговор = "Сайт не ответил: нет сети или сайт недоступен. Попробуйте позже.\n\n" + беда.Message;
        }

        // PrimaryButtonText is null unless a newer version was found, which leaves only "Закрыть";
        // its wording depends on ПроверкаОбновлений.Установлена.
        var диалог = new FAContentDialog
        {
            Title = итог,
            Content = new StackPanel
            {
                Spacing = 12,
                Children = { new TextBlock { Text = разговор, TextWrapping = TextWrapping.Wrap, MaxWidth = 440 }, флажок }
            },
            PrimaryButtonText = эта is not null
                ? (ПроверкаОбновлений.Установлена ? "Установить" : "Скачать с сайта") : null,
            CloseButtonText = "Закрыть"
        };

        var ответ = await диалог.ShowAsync();

        // The checkbox is saved whichever button closed the dialog.
        настройки.ПроверятьПриЗапуске = флажок.IsChecked == true;
        ПроверкаОбновлений.Сохранить(настройки);

        if (ответ == FAContentDialogResult.Primary && эта is not null && Модель is not null)
        {
            Модель.Обновление = эта;
            // When installing here is not possible, the accepted offer opens the download page
            // instead.
            if (Модель.МожноУстановить)
                await СкачатьИУстановить();
            else
                ПроверкаОбновлений.ОткрытьСтраницу();          // ставить у себя нельзя — на сайт
        }
    }

    /// <summary>
    /// При открытии окна — «Проверять при запуске программы»: найденная новая версия встаёт
    /// плашкой над разделом; без сети или с неподлинным описанием запуск молчит.
    /// </summary>
    public async void ПроверитьОбновлениеПриЗапуске()
    {
        try
        {
            // Only a non-null result with an existing model sets the banner; every other exception
            // is swallowed.
            if (await ПроверкаОбновлений.ПроверитьПриЗапуске(ПроверкаОбновлений.Настройки()) is { } эта && Модель is not null)
                Модель.Обновление = эта;
        }
        catch (ОбновлениеНеПодлинно ложь)
        {
            Сбой.ЗаписатьТекст(ложь.Message, "проверка обновлений при запуске");
        }
        catch (Exception)
        {
            // Нет сети или сайт не ответил — проверить можно и кнопкой «Проверить обновления».
        }
    }

    /// <summary>
    /// Скачивает и сверяет установщик новой версии, показывая ход загрузки,
    /// затем ставит его и закрывает программу. Если что-то не вышло,
    /// объясняет причину и предлагает скачать с сайта вручную.
    /// </summary>
    private async Task СкачатьИУстановить()
    {
        // Nothing runs unless an accepted or startup-found version is already in the model.
        if (Модель?.Обновление is not { } эта)
            return;

        // The bar stays indeterminate until the first progress report; with Maximum at 1, a report
        // of 0.25 fills a quarter of it.
        var ход = new ProgressBar { Minimum = 0, Maximum = 1, Height = 8, Width = 360, IsIndeterminate = true };
        var пояснение = new TextBlock { Text = $"Скачивается установщик версии {эта.Версия}…",
                                        TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
        var окно = new FAContentDialog
        {
            Title = "Обновление",
            Content = new StackPanel { Spacing = 10, Children = { пояснение, ход } },
            CloseButtonText = "Отмена"
        };
        using var отмена = new System.Threading.CancellationTokenSource();
        // Closing the dialog with "Отмена" cancels the token and so stops the download.
        окно.Closed += (_, _) => отмена.Cancel();

        // The dialog task is left running so that the download proceeds while it is open, and it
        // is awaited last.
        var закрытьДиалог = окно.ShowAsync(); // не ждём: дождёмся в самом конце

        try
        {
            // A Progress<double> created here posts its reports to the UI synchronization context,
            // so the bar is updated on the UI thread.
            var файл = await ПроверкаОбновлений.Скачать(эта,
                new Progress<double>(доля => { ход.IsIndeterminate = false; ход.Value = доля; }),
                отмена.Token);

            пояснение.Text = "Скачано и сверено. Сейчас программа закроется, обновится и откроется снова.";
            // The short pause gives the person time to read the message before the dialog hides.
            await Task.Delay(800);
            окно.Hide();

            var встал = await Занятость.ПокаИдёт(this,
                "Устанавливаю обновление…", _ => ПроверкаОбновлений.Установить(файл));
            встал.БросьБеду();
            // БросьБеду is called first; a refusal after it becomes an InvalidOperationException
            // carrying Слова, handled by the general catch.
            if (встал.Отказано)
                throw new InvalidOperationException(встал.Слова);

            // Shutdown happens only under a classic desktop lifetime; otherwise the method simply
            // finishes.
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime время)
                время.Shutdown();
        }
        catch (OperationCanceledException) when (отмена.IsCancellationRequested)
        {
            // Отмена — это и есть весь разговор
        }
        catch (Exception беда)
        {
            // The progress dialog is hidden before the error dialog so the two are never shown
            // together.
            окно.Hide();

            // Отмена без просьбы человека: сайт не начал отдавать файл вовремя
            var понятно = беда is OperationCanceledException
                ? $"Сайт не начал отдавать файл за " +
                  $"{ПроверкаОбновлений.СрокОтветаНаЗагрузку.TotalSeconds:0} секунд. " +
                  "Попробуйте ещё раз чуть позже."
                : беда.Message;

            // The small developer line shows the exception type and the first stack frame
            // containing "CybeRio" or "System.", or "стек пуст" when there is no stack or no such
            // frame.
            var разговор = new FAContentDialog
            {
                Title = беда is ОбновлениеНеПодлинно
                    ? "Обновление не прошло проверку подлинности"
                    : "Обновить не получилось",
                Content = new StackPanel
                {
                    Spacing = 8,
                    MaxWidth = 440,
                    Children =
                    {
                        new TextBlock { Text = $"{понятно}\n\nМожно скачать с сайта вручную.", TextWrapping = TextWrapping.Wrap },
                        new TextBlock { Text = $"Для разработчика: {беда.GetType().Name} · " +
                                               (беда.StackTrace?.Split('\n').FirstOrDefault(с => с.Contains("CybeRio") || с.Contains("System."))?.Trim() ?? "стек пуст"),
                                        TextWrapping = TextWrapping.Wrap, FontSize = 11, Opacity = 0.6 }
                    }
                },
                PrimaryButtonText = "Открыть сайт",
                CloseButtonText = "Закрыть"
            };
            // The continuation runs on the UI synchronization context, so opening the page after
            // "Открыть сайт" happens on the UI thread.
            await разговор.ShowAsync().ContinueWith(т =>
            {
                if (т.Result == FAContentDialogResult.Primary)
                    ПроверкаОбновлений.ОткрытьСтраницу();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        // The first dialog's task, already hidden or closed by now, is awaited so the method ends
        // only once it has finished.
        await закрытьДиалог;
    }

    #endregion

}
