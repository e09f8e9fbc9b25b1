/*
 * Main application window: it manages the section rail, ties the window to the main model and runs
 * the close sequence. When the DataContext changes, the window moves its model subscriptions over,
 * hooks the satellite callbacks and the session lock event, and refreshes which sections are
 * visible. Satellite and lock events arrive on background threads and are posted to the UI thread
 * before any dialog is shown. Closing runs in several steps. Each attempt passes through
 * ОтказатьВЗакрытии, and the first allowed close is cancelled so the once-a-day copy can be taken
 * under Занятость; Close() is then called again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using FluentAvalonia.UI.Controls;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using CybeRio.App.ViewModels;
using CybeRio.Data.Открытие;
using CybeRio.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using System.Linq;
using Avalonia.Threading;
using System.Runtime.InteropServices;
using Avalonia.Platform;
using Avalonia.Markup.Xaml;

namespace CybeRio.App.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The section header is shown only while the window is at least this tall (480 units).
        /// Below that it is hidden to save vertical space.
        /// </summary>
        public const double ВысотаБезШапкиРаздела = 480d;

        /// <summary>
        /// Set on the first close attempt that reaches the copy handler, so the copy is tried at
        /// most once per window. It is also set after a close-without-write, so the copy handler
        /// skips a session that is already closed.
        /// </summary>
        private bool _копияПриЗакрытииСнята;
        /// <summary>
        /// True only while the pre-close copy is running. During that time ОтказатьВЗакрытии hides
        /// the window instead of letting it close.
        /// </summary>
        private bool копияПриЗакрытииИдёт;
        /// <summary>
        /// When set and still checking, closing is refused and the panel is asked to make the user
        /// wait.
        /// </summary>
        private ПанельПроверкиБазы? проверкаБазы;

        public MainWindow()
        {
            InitializeComponent();
            ДробнаяЧасть.Следить(this);
            // Tag clicks bubbling up from any ТекстСПоиском inside the window open that tag in the
            // current model. Nothing happens if there is no model.
            AddHandler(ТекстСПоиском.ТегНажатEvent,
                (_, е) => Модель?.ОткрытьТег(е.Тег));

            SizeChanged += (_, е) =>
            {
                // The header is looked up by name on every resize, and its visibility flips
                // exactly at ВысотаБезШапкиРаздела.
                if (this.FindControl<Avalonia.Controls.Border>("ШапкаРаздела") is { } ш)
                    ш.IsVisible = е.NewSize.Height >= ВысотаБезШапкиРаздела;
            };

            // Рельса разделов ужимается, когда разделам не хватает её высоты, и
            // возвращается полной, когда места снова хватает.
            Рельса.LayoutUpdated += (_, _) => УложитьРельсу();
            // Scrolling or resizing the rail's scroller re-evaluates whether the arrows are needed
            // and which of them can be pressed.
            ПрокруткаРельсы.ScrollChanged += (_, _) => ПоказатьСтрелкиРельсы();

            DataContextChanged += (_, _) =>
            {
                // The PropertyChanged subscription moves from the old model to the new one, so a
                // replaced model no longer drives this window's rail.
                if (модельРельсы != null)
                    модельРельсы.PropertyChanged -= РазделСменился;
                модельРельсы = DataContext as ГлавнаяМодель;
                if (модельРельсы != null)
                    модельРельсы.PropertyChanged += РазделСменился;
                ПоказатьРазделыВида();
            };

            // Tunnel routing lets the window see wheel and key events before the child controls
            // under the pointer or focus.
            AddHandler(PointerWheelChangedEvent, Колесо, RoutingStrategies.Tunnel);
            AddHandler(KeyDownEvent, Клавиша, RoutingStrategies.Tunnel);
            // The saved window state is restored in the constructor, before the window is shown.
            // It is saved again on every close attempt.
            ВернутьСостояниеОкна();
            Closing += (_, _) => ЗапомнитьСостояниеОкна();
            DataContextChanged += (_, _) => ПодключитьСпутник();
            DataContextChanged += (_, _) => ПодключитьЗамок();
            DataContextChanged += (_, _) =>
            {
                if (DataContext is ГлавнаяМодель м)
                    КнопкаГлаза.Подключить(this, м.ИтогиСкрыты);
            };

            // Окно закрылось — приём со спутника и бот останавливаются
            Closed += (_, _) =>
            {
                if (DataContext is ГлавнаяМодель м)
                {
                    // Both shutdowns are started without being awaited, because the window is
                    // already gone.
                    _ = м.Спутник.Выключить();
                    _ = м.ОстановитьБота(null);
                }
            };
            Closing += (_, e) =>
            {
                if (ОтказатьВЗакрытии())
                    e.Cancel = true;
            };
            // Перед закрытием — копия базы, если сегодня она ещё не снималась:
            // закрытие отменяется, копия снимается под занятостью, после чего
            // окно закрывается заново.
            Closing += async (_, e) =>
            {
                // This handler runs after the refusal handler, so a close that was already
                // cancelled is left alone. Once the flag is set, the second Close() passes
                // straight through.
                if (e.Cancel || _копияПриЗакрытииСнята
                    || DataContext is not ГлавнаяМодель м) return;
                _копияПриЗакрытииСнята = true;
                // A session that is closed or read-only gets no copy, so the window closes at
                // once.
                if (м.Сессия.Закрыта || м.Сессия.ТолькоЧтение) return;
                // Cancel is set before the first await so the framework sees it synchronously. The
                // real close happens through the Close() call below.
                e.Cancel = true;
                копияПриЗакрытииИдёт = true;
                try
                {
                    await Занятость.ПокаИдёт(this, "Снимаю копию базы перед закрытием…",
                        _ => м.Сессия.СнятьКопиюРазВДень(), null, м.Сессия);
                }
                finally
                {
                    // The flag is cleared in finally, so a failing copy still lets the following
                    // Close() proceed.
                    копияПриЗакрытииИдёт = false;
                }
                Close();
            };
        }

        // Рельса разделов ужалась до кнопок — читается из её класса `тесно`.
        public bool РельсаУжата => Рельса.Classes.Contains("тесно");

        /// Высота, которой рельсе не хватило перед ужатием: полной она
        /// становится снова, лишь когда места столько же.
        private double рельсеНужноОбычно = 0;
        /// <summary>
        /// Compacts the rail with hysteresis. Example: the rail is 400 tall and its sections plus
        /// bottom need 450, so it becomes compact and remembers 450. It grows back only when the
        /// height reaches 450 again; at 449 it stays compact, which stops it flipping between the
        /// two layouts.
        /// </summary>
        private void УложитьРельсу()
        {
            // До первого измерения высота нулевая — укладывать нечего.
            double высота = Рельса.Bounds.Height;
            // Before the first layout pass the height is 0, and comparing against it would compact
            // the rail for no reason.
            if (высота <= 0) return;
            double нужно = РазделыРельсы.DesiredSize.Height
                         + НизРельсы.DesiredSize.Height;
            if (!РельсаУжата)
            {
                // The 0.5 margin absorbs layout rounding, so a rail that fits exactly is not
                // compacted.
                if (нужно > высота + 0.5)
                {
                    рельсеНужноОбычно = нужно;
                    Рельса.Classes.Add("тесно");
                }
            }
            else if (высота >= рельсеНужноОбычно)
                Рельса.Classes.Remove("тесно");
            // The arrows are recalculated on every layout pass, because compacting changes the
            // content height.
            ПоказатьСтрелкиРельсы();
        }

        /// Стрелки колонки разделов — только когда она обрезана; каждая доступна,
        /// если в её сторону есть куда прокрутить.
        private void ПоказатьСтрелкиРельсы()
        {
            var проб = ПрокруткаРельсы;
            // While the arrows are shown they take their own heights and margins from the
            // viewport. Adding them back compares the content against the space available without
            // arrows, so showing them cannot by itself make them unnecessary.
            double низ = (РельсаВыше.IsVisible
                            ? РельсаВыше.Bounds.Height + РельсаВыше.Margin.Top
                            + РельсаНиже.Bounds.Height + РельсаНиже.Margin.Bottom
                            : 0);
            bool обрезка = проб.Extent.Height > проб.Viewport.Height + низ + 0.5;
            if (РельсаВыше.IsVisible != обрезка)
            {
                РельсаВыше.IsVisible = РельсаНиже.IsVisible = обрезка;
                // Showing or hiding the arrows changes the viewport. The selected button is
                // brought into view after that layout settles, at background priority.
                Dispatcher.UIThread.Post(ДовестиВыбранныйРаздел,
                    DispatcherPriority.Background);
            }
            // Each arrow is enabled only if there is more than half a unit left to scroll in its
            // direction.
            РельсаВыше.IsEnabled = проб.Offset.Y > 0.5;
            РельсаНиже.IsEnabled
                = проб.Offset.Y + проб.Viewport.Height < проб.Extent.Height - 0.5;
        }

        /// <summary>
        /// Scrolls up by 80% of the visible height, clamped at 0. Example: viewport 300 and offset
        /// 100 gives max(0, 100 − 240) = 0.
        /// </summary>
        private void РельсаВышеЩелчок(object? sender, RoutedEventArgs e)
            => ПрокруткаРельсы.Offset = new Avalonia.Vector(0,
                Math.Max(0, ПрокруткаРельсы.Offset.Y - ПрокруткаРельсы.Viewport.Height * 0.8));

        /// <summary>
        /// Scrolls down by 80% of the viewport, clamped so the offset never passes Extent −
        /// Viewport.
        /// </summary>
        private void РельсаНижеЩелчок(object? sender, RoutedEventArgs e)
            => ПрокруткаРельсы.Offset = new Avalonia.Vector(0,
                Math.Min(ПрокруткаРельсы.Extent.Height - ПрокруткаРельсы.Viewport.Height,
                    ПрокруткаРельсы.Offset.Y + ПрокруткаРельсы.Viewport.Height * 0.8));

        // Раздел сменился — кнопка выбранного раздела прокручивается в поле зрения.
        private ГлавнаяМодель? модельРельсы;
        /// <summary>
        /// A change of the open section re-centres the rail on its button. Changes to the view
        /// flags, or to any property whose name starts with "Режим", recompute which buttons are
        /// visible.
        /// </summary>
        private void РазделСменился(object? sender, PropertyChangedEventArgs е)
        {
            if (е.PropertyName == nameof(ГлавнаяМодель.Открыт))
                Dispatcher.UIThread.Post(ДовестиВыбранныйРаздел, DispatcherPriority.Background);
            if (е.PropertyName is nameof(ГлавнаяМодель.ПолныйВид) or nameof(ГлавнаяМодель.СвоёДело) or nameof(ГлавнаяМодель.ТолькоКвартира) || е.PropertyName?.StartsWith("Режим") == true)
                ПоказатьРазделыВида();
        }

        // Кнопки рельсы разделов, убранных видом программы или не ведомых («Что ещё ведёте»), не видны.
        private void ПоказатьРазделыВида()
        {
            // Only buttons whose Tag parses as a Раздел name are touched. Other rail children keep
            // their own visibility.
            if (модельРельсы is not { } м) return;
            foreach (var к in РазделыРельсы.Children.OfType<Button>())
                if (к.Tag is string имя && Enum.TryParse<Раздел>(имя, out var раздел))
                    к.IsVisible = м.ТолькоКвартира ? раздел is Раздел.Квартира or Раздел.Реестр or Раздел.Статьи or Раздел.Отчёты or Раздел.Календарь || раздел == Раздел.Сроки && м.РежимСроков
                        : м.РазделЕсть(раздел) && раздел switch
                    {
                        Раздел.Гараж => м.РежимГаража, Раздел.Питомцы => м.РежимПитомцев, Раздел.Семья => м.РежимСемьи,
                        Раздел.Квартира => м.РежимКвартиры, Раздел.Дело => м.СвоёДело, Раздел.Сроки => м.РежимСроков,
                        Раздел.Глубина => м.РежимГлубины, _ => true,
                    };
        }

        private void ДовестиВыбранныйРаздел()
        {
            // The first visible button with the выбран class is scrolled into view. If none is
            // selected, nothing moves.
            if (РазделыРельсы.Children.OfType<Button>().FirstOrDefault(
                    к => к.IsVisible && к.Classes.Contains("выбран")) is { } к)
                к.BringIntoView();
        }

        /// <summary>
        /// Decides whether a close must wait, and the checks run in order. While the pre-close copy
        /// runs, the window is hidden and the close refused. Then Занятость may refuse it. Then a
        /// running database check asks the user to wait. Only if none of these apply does it return
        /// false.
        /// </summary>
        public bool ОтказатьВЗакрытии()
        {
            if (копияПриЗакрытииИдёт)
            {
                Hide();
                return true;
            }
            if (Занятость.Отказать())
                return true;
            // Идёт проверка базы — закрытие ждёт её конца.
            if (проверкаБазы is { } проверка && проверка.ИдётПроверка)
            {
                проверка.ПопроситьПодождать();
                return true;
            }
            return false;
        }

        /// Окно кода сопряжения открыто — закрывается, когда устройство
        /// сопрягается
        private FAContentDialog? окноКода;
        /// <summary>
        /// The session whose ЗамокПерехвачен is subscribed, kept so it can be unsubscribed when the
        /// DataContext changes.
        /// </summary>
        private СессияБазы? сессияЗамка;
        /// <summary>
        /// Prevents a second takeover dialog while one is already on screen.
        /// </summary>
        private bool перехватНаЭкране;

        /// Спутник обращается к окну из фонового потока — всё показывается
        /// через поток интерфейса
        private void ПодключитьСпутник()
        {
            // Each callback posts its work to the UI thread, because the satellite calls them from
            // background threads.
            if (DataContext is not ГлавнаяМодель модель)
                return;
            модель.Спутник.ПоказатьКод = (устройство, код) =>
                Dispatcher.UIThread.Post(() => ПоказатьКодСпутника(устройство, код));
            модель.Спутник.Сопряжено = _ =>
                Dispatcher.UIThread.Post(() => окноКода?.Hide());
            модель.Спутник.Пояснить = (устройство, текст) =>
                Dispatcher.UIThread.Post(() => ПояснитьСопряжение(устройство, текст));
            модель.Спутник.ПакетФоном = async собрать =>
            {
                // The satellite's packet builder runs under Занятость like other long work. If
                // Занятость refuses, the phone gets a "busy" exception. Otherwise any failure from
                // the work is rethrown by БросьБеду, and its value is returned.
                var итог = await Занятость.ПокаИдёт(this, "Телефон забирает базу…",
                    _ => собрать(), null, модель.Сессия);
                if (итог.Отказано)
                    throw new ПриёмСпутника.КомпьютерЗанят(
                        "компьютер сейчас занят другой работой — повторите обмен через минуту");
                итог.БросьБеду();
                return итог.Значение;
            };
            модель.БедаПриёмаСпутника = текст =>
                Dispatcher.UIThread.Post(() =>
                {
                    // The error dialog is shown without awaiting it, so the posted callback
                    // returns at once.
                    _ = new FAContentDialog
                    {
                        Title = "Приём со спутника не включился",
                        Content = new TextBlock
                        {
                            Text = текст,
                            TextWrapping = TextWrapping.Wrap,
                            MaxWidth = 400,
                        },
                        CloseButtonText = "Понятно",
                    }.ShowAsync(this);
                });
        }

        /// Базу перехватили в другом месте — событие приходит из фонового потока
        private void ПодключитьЗамок()
        {
            // The previous session is unsubscribed before the new one is taken, so a replaced
            // session cannot raise the dialog for this window.
            if (сессияЗамка != null)
                сессияЗамка.ЗамокПерехвачен -= ЗамокПерехвачен;
            сессияЗамка = (DataContext as ГлавнаяМодель)?.Сессия;
            if (сессияЗамка == null) return;
            сессияЗамка.ЗамокПерехвачен += ЗамокПерехвачен;
            // Замок уже чужой к моменту подключения — показать сразу
            if (сессияЗамка.ЧужойЗамок is { } чужой)
                ЗамокПерехвачен(чужой);
        }

        /// <summary>
        /// Captures the session that was current when the event fired. ПоказатьПерехват compares it
        /// with the model's current session and drops stale events.
        /// </summary>
        private void ЗамокПерехвачен(СведенияОЗамке держатель)
        {
            var сессия = сессияЗамка;
            Dispatcher.UIThread.Post(
                () => _ = ПоказатьПерехват(сессия!, держатель));
        }

        // Закрытие без записи: сессия закрывается через ЗакрытьБезЗаписи, после чего
        // окно закрывают
        private async System.Threading.Tasks.Task ПоказатьПерехват(
            СессияБазы сессия, СведенияОЗамке держатель)
        {
            // Duplicate or late events are ignored, as are sessions that are already closed.
            if (перехватНаЭкране || сессия == null || сессия.Закрыта)
                return;
            if (Модель?.Сессия != сессия)
                return;//база уже закрыта кнопкой — перехват приплыл позже
            перехватНаЭкране = true;
            try
            {
                // When the holder is this same machine (compared case-insensitively), the text
                // names another window. Otherwise it names the computer, plus the user if that
                // name is not empty.
                string кто = держатель.Устройство.Equals(Environment.MachineName,
                    StringComparison.OrdinalIgnoreCase)
                    ? "в другом окне программы на этом компьютере"
                    : "на компьютере «" + держатель.Устройство + "»"
                      + (держатель.Пользователь.Length > 0
                        ? " (пользователь " + держатель.Пользователь + ")" : "");
                var диалог = new FAContentDialog
                {
                    Title = "Базу открыли в другом месте",
                    Content = new TextBlock
                    {
                        Text = $"База «{Path.GetFileNameWithoutExtension(сессия.Путь)}» открыта {кто} — пока этот компьютер спал "
                               + "или терял связь с папкой базы, она показалась там свободной."
                               + Environment.NewLine + Environment.NewLine
                               + "Работать с одной базой в двух местах сразу нельзя: записи перемешаются, файл может испортиться. "
                               + "Всё, что записано здесь до сих пор, уже в файле. Закройте базу здесь — программа закроется, "
                               + "ничего больше в файл не записав. Продолжите там или закройте базу там и откройте здесь заново.",
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                        MaxWidth = 460,
                    },
                    PrimaryButtonText = "Закрыть без записи",
                    CloseButtonText = "Оставить открытой",
                    DefaultButton = FAContentDialogButton.Primary,
                };
                // Anything but the primary button leaves the base open and the window running.
                if (await диалог.ShowAsync(this) != FAContentDialogResult.Primary)
                    return;
                var м = Модель;
                // The session is checked again after the dialog, because the user may have closed
                // the base while it was open.
                if (м == null || м.Сессия != сессия || сессия.Закрыта)
                    return;//пока ждали, базу закрыли кнопкой
                // Фоновая работа с базой получает до минуты на окончание, чтобы не
                // оборваться закрытой сессией
                for (int ждём = 0; сессия.ЗанятаФоном && ждём < 600; ждём++)
                    await System.Threading.Tasks.Task.Delay(100);
                await м.Спутник.Выключить();
                await м.ОстановитьБота(null);
                // The satellite and bot are stopped first, then the session closes without
                // writing. The copy flag keeps the Closing handler from touching the closed
                // session.
                сессия.ЗакрытьБезЗаписи();
                // И копию не снимать в прощании с закрытой сессией
                _копияПриЗакрытииСнята = true;
                Close();
            }
            finally
            {
                перехватНаЭкране = false;
            }
        }

        /// Пояснение к следующему коду сопряжения: показывается над кодом в его окне
        private string? пояснениеКода;

        /// <summary>
        /// If this device's code dialog is already showing, it is hidden so the new explanation can
        /// appear with the code next time. The text is stored for the next ПоказатьКодСпутника,
        /// which uses it once.
        /// </summary>
        private void ПояснитьСопряжение(string устройство, string текст)
        {
            if (окноКода != null
                && кодНаЭкране?.StartsWith(устройство + "|", StringComparison.Ordinal) == true)
                окноКода.Hide();//код уже на экране — пояснение покажется с ним заново
            пояснениеКода = текст;
            // At background priority, if a dialog for this device is still on screen, the window
            // is brought forward.
            Dispatcher.UIThread.Post(() =>
            {
                if (окноКода != null
                    && кодНаЭкране?.StartsWith(устройство + "|", StringComparison.Ordinal) == true)
                    ВывестиВперёд();
            }, DispatcherPriority.Background);
        }

        /// Код сопряжения на экране в виде «устройство|код»: тот же вопрос только
        /// выводит окно вперёд, новый код заменяет прежнее окно.
        private string? кодНаЭкране;

        /// <summary>
        /// Shows the pairing code for a device. The same device and code just re-activate the
        /// existing dialog; a different code replaces it. The code is split after its third
        /// character for display (for example "123456" becomes "123 456"), so it must have at least
        /// three characters.
        /// </summary>
        private void ПоказатьКодСпутника(string устройство, string код)
        {
            // The stored explanation is taken and cleared, so it appears on only one dialog.
            string? пояснение = пояснениеКода;
            пояснениеКода = null;
            if (окноКода != null && кодНаЭкране == устройство + "|" + код)
            {
                ВывестиВперёд();
                return;//то же открытие — дребезг вопроса не гасит и не возвращает
            }
            // Any earlier dialog is hidden before the new one replaces it.
            окноКода?.Hide();
            var окно = окноКода = new FAContentDialog
            {
                Title = "Спутник просит сопряжения",
                Content = new Avalonia.Controls.StackPanel
                {
                    Spacing = 10,
                    Width = 380,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = пояснение ?? "",
                            IsVisible = пояснение != null,
                            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                            FontSize = 13,
                            FontWeight = FontWeight.SemiBold,
                        },
                        new TextBlock
                        {
                            Text = $"Устройство «{устройство}» хочет присылать записи в эту базу. "
                                   + "Если это ваш телефон — введите на нём код:",
                            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                            FontSize = 13,
                        },
                        new TextBlock
                        {
                            Text = код[..3] + " " + код[3..],
                            FontSize = 40,
                            FontWeight = FontWeight.Bold,
                            HorizontalAlignment = HorizontalAlignment.Center,
                        },
                        new TextBlock
                        {
                            Text = "Окно закроется само, когда телефон подключится. " +
                                   "Не ваш телефон — просто закройте.",
                            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                            FontSize = 12,
                            Classes = { "тускло" },
                        },
                    },
                },
                CloseButtonText = "Закрыть",
            };
            кодНаЭкране = устройство + "|" + код;
            // The state is cleared only if this dialog is still the current one, so an older
            // dialog closing late does not wipe a newer one's key.
            окно.Closed += (_, _) => { if (окноКода == окно) { окноКода = null; кодНаЭкране = null; } };
            ВывестиВперёд();
            _ = окно.ShowAsync(this);
        }

        /// <summary>
        /// Restores a minimized window before activating it, so the pairing dialog is actually
        /// seen.
        /// </summary>
        private void ВывестиВперёд()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }

        private async void ОткрытьНастройки(object отправитель, RoutedEventArgs аргументы)
        {
            if (DataContext is not ГлавнаяМодель м)
                return;
            // The settings dialog receives the model and this window, and is awaited until it
            // closes.
            await new НастройкиДиалог(м, this).Показать(this);
        }

        private async void ОткрытьВид(object отправитель, RoutedEventArgs аргументы)
        {
            if (DataContext is ГлавнаяМодель м)
                await ПанельВида.Показать(м, null);
        }

        /// Список сопряжённых спутников: забыть устройство целиком — следующая
        /// запись с него снова попросит код
        private async void СопряжённыеСпутники(object отправитель, RoutedEventArgs аргументы)
        {
            if (DataContext is not ГлавнаяМодель м)
                return;
            // The loop shows the list again after each forget, reading it fresh each time. It
            // exits when the list is empty or the user closes without choosing.
            for (;;)
            {
                List<string> устройства;
                // A short-lived context is used only for the read. It is disposed before any
                // dialog opens.
                using (КонтекстБазы контекст = м.СоздатьКонтекст())
                    устройства = CybeRio.Data.Спутник.СлужбаСпутника.Устройства(контекст);
                if (устройства.Count == 0)
                {
                    await new FAContentDialog
                    {
                        Title = "Сопряжённых спутников нет",
                        Content = "Пара создаётся при первой отправке с телефона: включите " +
                                  "«Принимать со спутника», нажмите на телефоне «На компьютер» — " +
                                  "здесь появится код.",
                        CloseButtonText = "Понятно",
                    }.ShowAsync(this);
                    return;
                }
                // The first device is preselected, so the primary button has a target right away.
                var список = new ListBox { ItemsSource = устройства, SelectedIndex = 0, MaxHeight = 300 };
                var окно = new FAContentDialog
                {
                    Title = "Сопряжённые спутники",
                    Content = new StackPanel
                    {
                        Spacing = 8,
                        Width = 380,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = "Эти телефоны могут присылать записи в базу. Забытый телефон при " +
                                       "следующей отправке снова попросит код.",
                                TextWrapping = TextWrapping.Wrap,
                                FontSize = 12.5,
                            },
                            список,
                        },
                    },
                    PrimaryButtonText = "Забыть выбранный",
                    CloseButtonText = "Закрыть",
                };
                if (await окно.ShowAsync(this) != FAContentDialogResult.Primary
                    || список.SelectedItem is not string выбранное)
                {
                    return;
                }
                // A new context is used for the removal. The next iteration then reloads the
                // shortened list.
                using (КонтекстБазы контекст = м.СоздатьКонтекст())
                    CybeRio.Data.Спутник.СлужбаСпутника.ЗабытьУстройство(контекст, выбранное);
            }
        }

        private void ПереключитьПакетСпутника(object? отправитель, RoutedEventArgs аргументы)
        {
            // Each toggle flips the model flag; with no model, nothing happens.
            if (DataContext is ГлавнаяМодель м) м.ПакетСпутникаВключён = !м.ПакетСпутникаВключён;
        }

        private void ПереключитьСводкуСпутника(object? отправитель, RoutedEventArgs аргументы)
        {
            if (DataContext is ГлавнаяМодель м) м.СводкаСпутникаВключена = !м.СводкаСпутникаВключена;
        }

        /// Последние строки текста с пометкой, сколько их всего
        private static string ХвостСтрок(string текст, int строк)
        {
            // Splits on '\n' only. Example: five lines with строк = 3 gives "… показаны последние
            // 3 строк из 5" followed by the last three lines. A trailing newline counts as one
            // empty last line.
            var строки = текст.Split('\n');
            return строки.Length <= строк
                ? текст
                : $"… показаны последние {строк} строк из {строки.Length}\n"
                  + string.Join("\n", строки[^строк..]);
        }

        /// Журнал связи со спутником — диагностика «пришло ли» и «почему не принялось»;
        /// текст выделяем мышью или копируем кнопкой
        private async void ЖурналСвязиСпутника(object? отправитель, RoutedEventArgs аргументы)
        {
            // Only the last 400 lines are shown.
            string текст = ХвостСтрок(ПриёмСпутника.Журнал.Прочитать(), 400);
            if (текст.Length == 0)
                текст = "Журнал пока пуст: обмена с телефоном ещё не было.\n" +
                        "Включите приём («Принимать со спутника…»), попробуйте связь с телефона — шаги лягут сюда.";
            var поле = new TextBox
            {
                Text = текст,
                IsReadOnly = true,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.NoWrap,
                FontFamily = new FontFamily("Consolas,monospace"),
                FontSize = 12,
                MinWidth = 520,
                MaxHeight = 420,
            };
            // Putting the caret at the end scrolls the box to the newest lines.
            поле.CaretIndex = текст.Length;//к последним строкам — обрезка сверху
            var диалог = new FAContentDialog
            {
                Title = "Журнал связи со спутником",
                Content = поле,
                PrimaryButtonText = "Скопировать",
                CloseButtonText = "Закрыть",
            };
            // The copy puts the shown text, header line included, on the clipboard as plain text.
            // This is skipped when there is no clipboard.
            if (await диалог.ShowAsync(this) == FAContentDialogResult.Primary
                && Clipboard is { } буфер)
            {
                var обмен = new DataTransfer();
                var элемент = new DataTransferItem();
                элемент.SetText(текст);
                обмен.Add(элемент);
                await буфер.SetDataAsync(обмен);
            }
        }
    }
}
