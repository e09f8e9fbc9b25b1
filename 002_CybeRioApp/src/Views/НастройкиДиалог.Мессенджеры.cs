/*
 * Builds two panels for the settings dialog: messenger bots and database backups. The messenger
 * panel lets the user toggle between two channel blocks. In each block a key is verified against
 * the service, saved on this computer and the bot restarted, or the bot is stopped. The panel also
 * shows a linking code and lists linked phones with their default account and participant. Every
 * read or write opens its own short-lived database context from `модель.СоздатьКонтекст()`, so no
 * context outlives a single action. The backup panel stores folder, retention count and name
 * prefix as `Настройки` rows and refreshes its facts after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using System.Diagnostics;
using CybeRio.App.ViewModels;
using CybeRio.Data;
using CybeRio.Data.Мессенджер;
using CybeRio.Data.Открытие;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.Views;

public sealed partial class НастройкиДиалог
{
    /// <summary>Подключение мессенджеров: какой канал включён и чем он заряжен.</summary>
    private StackPanel Мессенджеры(ГлавнаяМодель модель)
    {
        // Identifies the current database when reading and writing bot keys held on this computer.
        var ид = модель.Сессия.ИдентификаторБазы;
        var люди = new StackPanel { Spacing = 5, Margin = new Thickness(0, 4, 0, 0) };
        // Declared before assignment so the lambda can call itself, which the "Отвязать" button
        // does to rebuild the list after unlinking.
        Action обновитьЛюдей = null!;
        обновитьЛюдей = () =>
        {
            // Rebuilds the list from scratch on every call, reading accounts, bindings and active
            // participants in one context.
            люди.Children.Clear();
            using var c = модель.СоздатьКонтекст();
            var счета = ПодборДляБота.ХодовыеСчета(c, 30);
            var привязки = ПривязкиБота.Прочитать(c);
            // The first entry, `Guid.Empty`, means "no participant". It is always present, so a
            // count of 1 means there are no real participants.
            var участники = new List<(Guid? Ид, string Имя)> { (Guid.Empty, "— никто из участников —") };
            участники.AddRange(
                СлужбаСправочников.Упорядочить(c.Участники.AsNoTracking().Where(у => !у.Архивный).ToList())
                    .Select(у => ((Guid?)у.Ид, у.Название)));
            if (привязки.Count == 0)
            {
                люди.Children.Add(Тускло("Привязанных телефонов пока нет."));
                return;
            }
            foreach (var п in привязки)
            {
                // `FindIndex` gives -1 when the bound account is not among the loaded accounts,
                // which leaves the box with no selection.
                var выбор = new ComboBox
                {
                    ItemsSource = счета.Select(с => с.Название).ToList(), MinWidth = 180, FontSize = 12.5,
                    SelectedIndex = счета.FindIndex(с => с.Ид == п.СчётИд),
                };
                // The guard ignores the -1 index that clearing a selection produces. Each change
                // is saved at once in its own context.
                выбор.SelectionChanged += (_, _) =>
                {
                    if (выбор.SelectedIndex < 0) return;
                    using var с = модель.СоздатьКонтекст();
                    ПривязкиБота.ЗадатьСчёт(с, п.Мессенджер, п.ОтКого, счета[выбор.SelectedIndex].Ид);
                };
                Пояснить(выбор,
                    $"С какого счёта записи {п.Имя} из коробки: у каждого человека свой — у жены её карта.");
                ComboBox? кто = null;
                // The participant box appears only when at least one real participant exists
                // beyond the "nobody" entry.
                if (участники.Count > 1)
                {
                    using var кс = модель.СоздатьКонтекст();
                    var сейчас = ПривязкиБота.Участник(кс, п);
                    var ch = new ComboBox
                    {
                        ItemsSource = участники.Select(у => у.Имя).ToList(), MinWidth = 140, FontSize = 12.5,
                        SelectedIndex = Math.Max(0, участники.FindIndex(у => у.Ид == сейчас)),
                    };
                    ch.SelectionChanged += (_, _) =>
                    {
                        if (ch.SelectedIndex < 0) return;
                        using var c = модель.СоздатьКонтекст();
                        ПривязкиБота.ЗадатьУчастника(c, п.Мессенджер, п.ОтКого, участники[ch.SelectedIndex].Ид);
                    };
                    кто = ch;
                    Пояснить(кто, $"Кто из участников {п.Имя}: его чеки и записи с общего счёта лягут с этим «Кто». У личного счёта «Кто» — его хозяин (карточка счёта, «Чей счёт»).");
                }
                var отвязать = Кнопка("Отвязать");
                отвязать.Click += (_, _) =>
                {
                    using var c = модель.СоздатьКонтекст();
                    ПривязкиБота.Отвязать(c, п.Мессенджер, п.ОтКого);
                    обновитьЛюдей();
                };
                var ряд = new WrapPanel { ItemSpacing = 8, LineSpacing = 4 };
                ряд.Children.Add(new TextBlock
                {
                    Text = $"{п.Имя} · {п.Мессенджер}", MinWidth = 170, VerticalAlignment = VerticalAlignment.Center,
                });
                ряд.Children.Add(выбор);
                if (кто is not null) ряд.Children.Add(кто);
                ряд.Children.Add(отвязать);
                люди.Children.Add(ряд);
            }
        };
        обновитьЛюдей();
        // The list is refreshed again each time it is attached to the visual tree, so reopening
        // the page shows bindings made by the bot in the meantime.
        люди.AttachedToVisualTree += (_, _) => обновитьЛюдей();

        var обновить = Кнопка("Обновить");
        обновить.Click += (_, _) => обновитьЛюдей();

        // The amounts checkbox reads its initial state once. Each toggle is written immediately,
        // and only an explicit `true` counts as on.
        Func<bool> суммыВключены = () =>
        {
            using var c = модель.СоздатьКонтекст();
            return ПривязкиБота.СуммыВключены(c);
        };
        Action<bool> включитьСуммы = в =>
        {
            using var c = модель.СоздатьКонтекст();
            ПривязкиБота.ВключитьСуммы(c, в);
        };
        var суммы = new CheckBox { Content = "Бот показывает суммы", IsChecked = суммыВключены() };
        суммы.IsCheckedChanged += (_, _) => включитьСуммы(суммы.IsChecked == true);

        var кнопкиМессенджеров = new List<ToggleButton>();

        // Builds one channel block. `тг` selects the placeholder, the bot-setup page opened, the
        // step number in the empty-key prompt, and whether the result is cast to `КаналВКонтакте`
        // for its extra setup notes.
        Control блокМессенджера(string мессенджер, bool тг)
        {
            // Holds the bot's link after a successful check. Its row stays hidden until the link
            // is non-empty.
            var ссылка = new SelectableTextBlock { Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
            var скопировать = Кнопка("Скопировать");
            скопировать.Click += async (_, _) =>
            {
                var clipboard = TopLevel.GetTopLevel(скопировать)?.Clipboard;
                if (clipboard is not null && ссылка.Text is { Length: > 0 } текст)
                {
                    var data = new DataTransfer();
                    var item = new DataTransferItem();
                    item.SetText(текст);
                    data.Add(item);
                    await clipboard.SetDataAsync(data);
                }
            };
            var ссылкаРяд = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                IsVisible = false,
                Children = { ссылка, скопировать },
            };
            var итог = Тускло("");
            // Привязки в базе есть, а ключа на этом компьютере нет — подсказка, что делать.
            if (КлючиБота.ПрочитатьДля(ид, мессенджер, null) is null)
                using (var c = модель.СоздатьКонтекст()) итог.Text = ПривязкиБота.ПодсказкаБезКлюча(ПривязкиБота.Прочитать(c), мессенджер) ?? "";
            var ключ = Ввод(тг ? "123456789:…" : "vk1.a.…");

            var открыть = Кнопка(тг ? "Открыть BotFather" : "Открыть мои сообщества");
            открыть.Click += (_, _) =>
            {
                try
                {
                    // The page opens through the shell. Any failure to start it is caught, so the
                    // dialog stays as it was.
                    Process.Start(new ProcessStartInfo(тг ? "https://t.me/BotFather" : "https://vk.com/groups?tab=admin")
                    {
                        UseShellExecute = true,
                    });
                }
                catch
                {
                }
            };

            var проверить = Кнопка("Проверить и включить");
            проверить.Click += async (_, _) =>
            {
                var текст = ключ.Text?.Trim() ?? string.Empty;
                // A blank or whitespace-only key only prompts the user; nothing is checked or
                // saved.
                if (текст.Length == 0)
                {
                    итог.Text = $"Вставьте ключ (шаг {(тг ? "2" : "3")}).";
                    return;
                }
                // The button stays disabled until the `finally` block, which prevents overlapping
                // checks.
                проверить.IsEnabled = false;
                итог.Text = "Проверяю ключ…";
                var настройка = new НастройкаБота(мессенджер, текст, true, null, null);
                try
                {
                    // The check is cancelled after 30 seconds, and that cancellation is reported
                    // by the `OperationCanceledException` branch.
                    using var отмена = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                    var канал = ГлавнаяМодель.КаналБота(настройка, null);
                    var имя = await канал.Проверить(отмена.Token);
                    // The key is saved only after the check succeeds, together with the bot name
                    // and link the channel reported.
                    КлючиБота.Записать(ид, настройка with { ИмяБота = имя, Ссылка = канал.Ссылка }, null);
                    ссылка.Text = канал.Ссылка ?? string.Empty;
                    ссылкаРяд.IsVisible = ссылка.Text.Length > 0;
                    // The running bot for this messenger is stopped before bots are started again,
                    // so the new key takes effect.
                    await модель.ОстановитьБота(мессенджер);
                    модель.ЗапуститьБота();
                    IReadOnlyList<string> настроено = (канал as КаналВКонтакте)?.Настроено ?? Array.Empty<string>();
                    итог.Text = "✓ Бот " + ИмяБотаДляПоказа(имя)
                        + " на связи: сообщения забираются, пока программа открыта. Теперь — «Показать код привязки»."
                        + (настроено.Count > 0 ? "\n" + string.Join("\n", настроено) : string.Empty);
                }
                catch (БедаМессенджера беда)
                {
                    // The handlers go from most to least specific: a messenger error shows its own
                    // message, a timeout names the messenger, and anything else shows the
                    // exception text.
                    итог.Text = "✕ " + беда.Message;
                }
                catch (OperationCanceledException)
                {
                    итог.Text = $"✕ {мессенджер} не ответил за полминуты — проверьте интернет и повторите.";
                }
                catch (Exception ошибка)
                {
                    итог.Text = "✕ Не получилось: " + ошибка.Message;
                }
                finally
                {
                    проверить.IsEnabled = true;
                }
            };

            var выключить = Кнопка("Выключить");
            выключить.Click += async (_, _) =>
            {
                // Stops the bot first, then saves the stored settings with `Включён = false` while
                // keeping the key. If nothing is stored, only the bot is stopped.
                await модель.ОстановитьБота(мессенджер);
                var настройка = КлючиБота.ПрочитатьДля(ид, мессенджер, null);
                if (настройка is not null)
                    КлючиБота.Записать(ид, настройка with { Включён = false }, null);
                итог.Text = "Бот выключен — ключ сохранён на этом компьютере; «Проверить и включить» включит снова.";
            };

            var кнопки = new WrapPanel { ItemSpacing = 8, LineSpacing = 4 };
            кнопки.Children.Add(открыть);
            кнопки.Children.Add(проверить);
            кнопки.Children.Add(выключить);
            return new StackPanel
            {
                Spacing = 6,
                Children = { ключ, кнопки, итог, ссылкаРяд },
            };
        }

        var переключатели = new WrapPanel { ItemSpacing = 8, LineSpacing = 4 };
        var блоки = new StackPanel { Spacing = 8 };
        // Buttons and blocks are added in the same order, so button i always controls block i;
        // `выбратьМессенджер` depends on that pairing.
        foreach (var (мессенджер, тг) in new[] { ("Telegram", true), ("ВКонтакте", false) })
        {
            var кнопка = new ToggleButton { Content = мессенджер };
            // The tooltip is recomputed on each hover from the bot's current state; an empty state
            // removes the tooltip.
            кнопка.PointerEntered += (_, _) => ToolTip.SetTip(кнопка, модель.СостояниеБотаДля(мессенджер) is { Length: > 0 } с ? с : null);
            кнопкиМессенджеров.Add(кнопка);
            переключатели.Children.Add(кнопка);
            var блок = блокМессенджера(мессенджер, тг);
            блок.IsVisible = false;
            блоки.Children.Add(блок);
        }

        void выбратьМессенджер(int номер)
        {
            for (var и = 0; и < кнопкиМессенджеров.Count; и++)
            {
                // Exactly one button ends up checked and only its block is visible. A negative
                // index would hide all of them.
                кнопкиМессенджеров[и].IsChecked = и == номер;
                блоки.Children[и].IsVisible = и == номер;
            }
        }

        for (var н = 0; н < кнопкиМессенджеров.Count; н++)
        {
            // Copies the loop variable so each handler keeps its own index.
            var номер = н;
            кнопкиМессенджеров[номер].Click += (_, _) =>
            {
                // The handler acts only when the click left the button checked. Clicking the
                // already-active button unchecks it and leaves the visible block unchanged.
                if (кнопкиМессенджеров[номер].IsChecked == true) выбратьМессенджер(номер);
            };
        }

        // Что боты говорят о связи — обеими строкой (СостояниеБота); пусто — строки нет.
        var состояние = Тускло(string.Empty);
        // Both bindings read the same `СостояниеБота` on the main model. The converter hides the
        // line when the status is null or empty.
        состояние.Bind(TextBlock.TextProperty, new Binding("СостояниеБота") { Source = модель, StringFormat = "Связь: {0}" });
        состояние.Bind(Visual.IsVisibleProperty, new Binding("СостояниеБота") { Source = модель, Converter = StringConverters.IsNotNullOrEmpty });

        // Код привязки: телефон отправляет боту эти 4 цифры (ПривязкиБота.ДействующийКод), и бот привязывает его.
        var код = new TextBlock { FontSize = 26, FontWeight = FontWeight.Bold };
        var показатьКод = Кнопка("Показать код привязки");
        показатьКод.Click += (_, _) =>
        {
            using var c = модель.СоздатьКонтекст();
            // Each click asks for a fresh code stamped with the current UTC time and shows it in
            // large type.
            код.Text = ПривязкиБота.НовыйКод(c, DateTime.UtcNow);
        };

        return new StackPanel
        {
            Spacing = 8,
            Children = { переключатели, состояние, блоки, new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Children = { показатьКод, код } }, суммы, люди, обновить },
        };
    }

    /// <summary>Резервные копии базы: куда складывать, сколько хранить и как называть.</summary>
    private StackPanel КопииБазы(ГлавнаяМодель модель, TopLevel? окно)
    {
        var путьКопий = new SelectableTextBlock { TextWrapping = TextWrapping.Wrap };
        var факты = Тускло("");
        // Retention choices are fixed to these five counts; the selected value is saved as text
        // under the `копии.хранить` key.
        var хранить = new ComboBox { ItemsSource = new[] { 3, 5, 10, 20, 50 }, MinWidth = 100 };
        var приставка = Ввод("");

        РезервныеКопии копии() => модель.Сессия.Копии();

        // Re-reads the backup settings, then shows the folder path and a summary built from
        // `Осмотреть()` on that snapshot.
        void показать()
        {
            var к = копии();
            путьКопий.Text = к.Папка;
            факты.Text = РезервныеКопии.Подпись(к.Осмотреть());
        }

        // A null value deletes the setting so the default applies again. Otherwise the row is
        // inserted or updated. Changes are saved before `показать` re-reads the effective
        // settings.
        void записать(string ключ, string? значение)
        {
            using (var c = модель.СоздатьКонтекст())
            {
                var настройка = c.Настройки.FirstOrDefault(х => х.Ключ == ключ);
                if (значение is null)
                {
                    if (настройка is not null) c.Настройки.Remove(настройка);
                }
                else if (настройка is null)
                {
                    c.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
                }
                else
                {
                    настройка.Значение = значение;
                }
                c.SaveChanges();
            }
            показать();
        }

        var выбрать = Кнопка("Выбрать папку…");
        выбрать.Click += async (_, _) =>
        {
            if (окно is null) return;
            var папки = await окно.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = "Куда складывать копии базы",
            });
            // Only the first chosen folder is used, and only when it maps to a local path;
            // otherwise nothing is saved.
            if (папки.Count > 0)
            {
                var путь = папки[0].TryGetLocalPath();
                if (путь is not null) записать(РезервныеКопии.КлючПапки, путь);
            }
        };

        var поУмолчанию = Кнопка("По умолчанию");
        поУмолчанию.Click += (_, _) => записать(РезервныеКопии.КлючПапки, null);

        хранить.SelectionChanged += (_, _) =>
        {
            if (хранить.SelectedItem is int сколько) записать("копии.хранить", сколько.ToString());
        };

        // The prefix is cleaned on leaving the field. An empty result, or one equal to the
        // built-in prefix, removes the stored value. The field then shows the prefix actually in
        // effect after that change.
        приставка.LostFocus += (_, _) =>
        {
            var имя = РезервныеКопии.Очистить(приставка.Text ?? string.Empty);
            var к = копии();
            записать("копии.имя", имя.Length == 0 || имя == к.ПриставкаИзКоробки ? null : имя);
            приставка.Text = копии().Приставка;
        };

        показать();
        приставка.Text = копии().Приставка;
        хранить.SelectedItem = копии().Хранить;

        // Копия сейчас — как «Снять копию сейчас» в «Проверить базу…».
        var снять = Кнопка("Снять копию сейчас");
        // The button is disabled while the copy runs. After the refresh, an error replaces the
        // facts line with the failure message.
        снять.Click += async (_, _) =>
        {
            снять.IsEnabled = false;
            var снято = await Занятость.ПокаИдёт(снять, "Снимаю копию базы…", _ => модель.Сессия.СнятьКопию(просто: true), сессия: модель.Сессия);
            показать();
            if (снято.Беда is { } ошибка) факты.Text = "Копию снять не удалось: " + ошибка.Message;
            снять.IsEnabled = true;
        };

        var кнопки = new WrapPanel { ItemSpacing = 8, LineSpacing = 4 };
        кнопки.Children.Add(выбрать);
        кнопки.Children.Add(поУмолчанию);
        кнопки.Children.Add(снять);
        return new StackPanel
        {
            Spacing = 6,
            Children = { путьКопий, кнопки, факты, хранить, приставка },
        };
    }
}
