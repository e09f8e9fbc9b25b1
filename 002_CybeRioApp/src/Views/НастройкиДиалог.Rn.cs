/*
 * Event handlers for a settings dialog. They take a copy of the database, set, clear or apply a
 * preset database picture with a live preview, choose how the fractional part is shown, and save
 * or apply default settings across databases. Each handler class holds in public fields the model,
 * controls or dialog it needs. Problems are reported as text in the dialog's explanation line or
 * in a result text block.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

public sealed partial class НастройкиДиалог
{
    private sealed partial class rn
    {
        internal async void fos(object? отправитель, RoutedEventArgs аргументы)
        {
            // The button stays disabled for the whole run so a second click cannot start another
            // copy; the finally block re-enables it even if the busy wrapper throws.
            снять.IsEnabled = false;
            try
            {
                ИтогРаботы<string> итог = await Занятость.ПокаИдёт(
                    снять, "Снимаю копию базы…", _ => модель.Сессия.СнятьКопию(true),
                    null, модель.Сессия, false, false, null);
                // An error is checked before success; when there is no error and Удалось is false,
                // nothing is written to the explanation.
                if (итог.Беда is { } беда)
                {
                    fot._пояснение.Text = $"Копия не снялась: {беда.Message}";
                    return;
                }

                if (итог.Удалось)
                {
                    fow();
                    // Значение is the string returned by СнятьКопию, shown as it is.
                    fot._пояснение.Text = $"Копия снята: {итог.Значение}";
                }
            }
            finally
            {
                снять.IsEnabled = true;
            }
        }
    }

    private sealed class rr
    {
        public Border превью = null!;

        public ГлавнаяМодель модель = null!;

        public TopLevel? окно;

        public НастройкиДиалог fpm = null!;

        /// <summary>
        /// Reacts only to КистьКартинкиБазы changes: the border takes the model's brush, and a
        /// TextBlock child stays visible only while ЕстьКартинкаБазы is false.
        /// </summary>
        internal void fpn(object? отправитель, System.ComponentModel.PropertyChangedEventArgs е)
        {
            if (е.PropertyName != nameof(ГлавнаяМодель.КистьКартинкиБазы))
            {
                return;
            }

            превью.Background = модель.КистьКартинкиБазы;
            if (превью.Child is TextBlock чтоПояснение)
            {
                чтоПояснение.IsVisible = !модель.ЕстьКартинкаБазы;
            }
        }

        internal void fpo(object? отправитель, VisualTreeAttachmentEventArgs аргументы)
        {
            // Removing first keeps exactly one subscription if the preview is attached to the
            // visual tree more than once.
            модель.PropertyChanged -= fpn;
            модель.PropertyChanged += fpn;
            // Calling the handler directly makes the preview show the current picture at once, not
            // only after the next change.
            fpn(null, new System.ComponentModel.PropertyChangedEventArgs(nameof(ГлавнаяМодель.КистьКартинкиБазы)));
        }

        internal void fpp(object? отправитель, VisualTreeAttachmentEventArgs аргументы)
        {
            // Unsubscribing on detach stops the model from holding and updating a preview that is
            // no longer on the tree.
            модель.PropertyChanged -= fpn;
        }

        internal async void fpq(object? отправитель, RoutedEventArgs аргументы)
        {
            // Without a top level there is no storage provider, so the click does nothing.
            if (окно is null)
            {
                return;
            }

            IReadOnlyList<IStorageFile> выбрано = await окно.StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions
                {
                    Title = "Картинка базы",
                    AllowMultiple = false,
                    FileTypeFilter = [
                        new FilePickerFileType("Картинки")
                        {
                            Patterns = ["*.png", "*.jpg", "*.jpeg", "*.gif", "*.bmp", "*.webp"],
                        },
                    ],
                });

            // A cancelled picker returns an empty list.
            if (выбрано.Count == 0)
            {
                return;
            }

            // The whole file is copied into memory because the model takes a byte array; await
            // using disposes the source stream afterwards.
            System.IO.Stream поток = await выбрано[0].OpenReadAsync();
            await using (поток)
            {
                using System.IO.MemoryStream память = new();
                await поток.CopyToAsync(память);
                // An empty string means the picture was accepted; any other text is shown as the
                // reason.
                string беда = модель.ПоставитьКартинкуБазы(память.ToArray());
                if (беда.Length > 0)
                {
                    fpm._пояснение.Text = беда;
                }
            }
        }

        internal void fpr(object? отправитель, RoutedEventArgs аргументы)
        {
            модель.УбратьКартинкуБазы();
        }
    }

    private sealed class rt
    {
        public byte[] png = null!;

        public rr fqd = null!;

        internal void fqe(object? отправитель, RoutedEventArgs аргументы)
        {
            // Hands the preset bytes in png to the model reached through fqd.
            fqd.модель.ПоставитьГотовуюКартинкуБазы(png);
        }
    }

    private sealed partial class ru
    {
        internal void fqf(object? отправитель, RoutedEventArgs аргументы)
        {
            // IsChecked must be exactly true for КакЦелая; false or null both give Подчёркнутая.
            ДробнаяЧасть.ВыбратьТон(тонКакЦелая.IsChecked == true
                ? Настройки.ТонДробной.КакЦелая
                : Настройки.ТонДробной.Подчёркнутая);
        }
    }

    private sealed partial class rv
    {
        public Настройки.РазмерДробной размер;

        internal void fqg(object? отправитель, RoutedEventArgs аргументы)
        {
            // The guard means only a checked option applies its size.
            if (выбор.IsChecked == true)
            {
                ДробнаяЧасть.Выбрать(размер);
            }
        }
    }

    private sealed class rw
    {
        public ГлавнаяМодель модель = null!;

        public TextBlock итог = null!;

        /// <summary>
        /// A new context is created for each click and disposed when the using ends; any exception
        /// becomes the result text.
        /// </summary>
        internal void fqh(object? отправитель, RoutedEventArgs аргументы)
        {
            try
            {
                using КонтекстБазы база = модель.СоздатьКонтекст();
                int сколько = Настройки.ПереносНастроек.СделатьУмолчанием(база);
                итог.Text = $"Сохранено настроек: {сколько}. Новые базы будут открываться с ними.";
            }
            catch (Exception беда)
            {
                итог.Text = $"Не сохранилось: {беда.Message}";
            }
        }

        internal void fqi(object? отправитель, RoutedEventArgs аргументы)
        {
            try
            {
                int сколько;
                using (КонтекстБазы база = модель.СоздатьКонтекст())
                {
                    // The context is disposed before the message is set, so the database is
                    // released by the time the user is asked to reopen it.
                    сколько = Настройки.ПереносНастроек.ПрименитьУмолчания(база);
                }

                итог.Text = $"Применено настроек: {сколько}. Чтобы всё встало на место, откройте базу заново.";
            }
            catch (Exception беда)
            {
                итог.Text = $"Не применилось: {беда.Message}";
            }
        }
    }
}
