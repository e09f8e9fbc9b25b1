/*
 * Application startup and the opening of a database, for both the desktop and the single-view (DeX
 * probe) lifetimes. OnFrameworkInitializationCompleted applies the saved appearance settings, then
 * picks a branch. Desktop shows either the OpenSSL error window or the database chooser, and then
 * the previous-crash report. Single view builds the probe screen inside safe-area padding. Opening
 * on desktop goes from Показать, which raises or reuses one splash, to a posted Открыть.
 * ПоказатьСПаролем puts the password check in front of that path, and a refused password goes back
 * to the chooser.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using FluentAvalonia.Styling;
using Avalonia.Styling;
using Microsoft.Data.Sqlite;

namespace CybeRio.App;

public partial class App : Application
{
    private static Avalonia.Styling.Styles? _полосыВсегда;
    private static bool _текстОконПодключён;
    /// <summary>
    /// Comma-separated font family lists; Avalonia uses the first family in the list that exists on
    /// the system.
    /// </summary>
    private const string ШрифтОкон = "Segoe UI Variable Text, Segoe UI, Inter";
    private const string ШрифтЧёткий = "Segoe UI, Inter";

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Subscribed first, before any settings are read or windows built, so exceptions the UI
        // dispatcher does not handle during the rest of startup also reach Сбой.Записать.
        Dispatcher.UIThread.UnhandledException += (_, событие) =>
            Сбой.Записать(событие.Exception, "исключение в потоке интерфейса");

        // Appearance, crispness, scrollbars and colour scheme are applied before any window is
        // created, so the first window already uses them.
        ПрименитьОформление(CybeRio.Data.Настройки.Оформление.Прочитать());
        Чётко = CybeRio.Data.Настройки.Оформление.ПрочитатьЧётко();
        ПрименитьПолосыПрокрутки(CybeRio.Data.Настройки.Оформление.ПрочитатьПолосыВсегда());
        ПрименитьСхему(CybeRio.Data.Настройки.Оформление.ПрочитатьСхему());
        ПодключитьТекстОкон();
        КнопкаГлаза.ПрятатьПодсказкиСумм();

        // Animation is allowed only for the desktop or single-view lifetimes, and only when the
        // second item returned by ПрочитатьОтрисовку is false. ХодАнимации.Включена is a separate,
        // user-level switch.
        ХодАнимации.Разрешена = ApplicationLifetime is IClassicDesktopStyleApplicationLifetime or ISingleViewApplicationLifetime
            && !CybeRio.Data.Настройки.Оформление.ПрочитатьОтрисовку().Item2;
        ХодАнимации.Включена = CybeRio.Data.Настройки.Оформление.ПрочитатьАнимацию();

        // Без OpenSSL программа честно останавливается и показывает, чего не хватает.
        // Базу на диске не трогаем в любом из двух исходов.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime рабочийСтол && Program.НетOpenSsl)
        {
            // Program.НетOpenSsl is checked before Запуститься, so no database is opened or listed
            // when the library is missing.
            ПоказатьНетOpenSsl(рабочийСтол);
        }
        else if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            Запуститься(desktop);
            // Runs after Запуститься has chosen the main window, so the crash report opens as an
            // extra window on top of the normal start.
            РассказатьОПрошломСбое();
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime single)
        {
            // On a single-view platform the probe screen is the whole interface, padded so that it
            // stays clear of system bars and cutouts.
            single.MainView = СБезопаснымиОтступами(ЭкранПробыDeX());
        }

        base.OnFrameworkInitializationCompleted();
    }

    private static Control СБезопаснымиОтступами(Control содержимое)
    {
        // The insets manager can only be found once the border is attached to a top level, which
        // is why padding is set in Loaded. If there is no insets manager, the padding stays zero.
        var рамка = new Border { Child = содержимое };
        рамка.Loaded += (_, _) =>
        {
            var отступы = TopLevel.GetTopLevel(рамка)?.InsetsManager;
            if (отступы is null) return;
            рамка.Padding = отступы.SafeAreaPadding;
            отступы.SafeAreaChanged += (_, событие) => рамка.Padding = событие.SafeAreaPadding;
        };
        return рамка;
    }

    /// <summary>
    /// Every probe file lives in one folder under LocalApplicationData. The steps run in order: a
    /// one-time reset, swapping in a dropped database, opening or creating the database, then
    /// either a diagnostic rescue screen or the sections view. Any exception not caught earlier
    /// ends in a plain scrollable text of that exception.
    /// </summary>
    private static Control ЭкранПробыDeX()
    {
        try
        {
            var папка = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "CybeRio.Dex");
            System.IO.Directory.CreateDirectory(папка);
            var путьБазы = System.IO.Path.Combine(папка, "Демо.дф");

            // Старый файл стирается один раз под новое поколение.
            var маркер = System.IO.Path.Combine(папка, "поколение.метка");
            // If the marker file is missing or holds other text, the database file is deleted once
            // and the marker is rewritten. After that, later launches skip the deletion.
            if (!System.IO.File.Exists(маркер) || System.IO.File.ReadAllText(маркер).Trim() != "2")
            {
                // A failed delete is ignored and the marker is still written, so the reset is not
                // retried on the next launch.
                try { System.IO.File.Delete(путьБазы); }
                catch { /* занят или нет файла — дальше откроет/заселит как есть */ }
                System.IO.File.WriteAllText(маркер, "2");
            }

            // Подкинутая база встаёт на место текущей, текущая отставляется как прежняя.
            var подкинутая = System.IO.Path.Combine(папка, "подкидыш.дф");
            // Before the move, the previous "прежняя" copy and its sidecars are deleted, and the
            // current database plus its -wal, -shm and -journal files are moved aside. Each of
            // those steps swallows its own failure. The final move of the dropped file is
            // unguarded, so its failure goes to the outer catch.
            if (System.IO.File.Exists(подкинутая))
            {
                var прежняя = System.IO.Path.Combine(папка, "прежняя.дф");
                try { System.IO.File.Delete(прежняя); } catch (Exception) {}
                try { if (System.IO.File.Exists(путьБазы)) System.IO.File.Move(путьБазы, прежняя); } catch (Exception) {}
                foreach (var хвост in new[] { "-wal", "-shm", "-journal" })
                {
                    try { System.IO.File.Delete(прежняя + хвост); } catch (Exception) {}
                    try { if (System.IO.File.Exists(путьБазы + хвост)) System.IO.File.Move(путьБазы + хвост, прежняя + хвост); } catch (Exception) {}
                }
                System.IO.File.Move(подкинутая, путьБазы);
            }

            // СоздатьЕслиНет lets a first launch create an empty database. The name comes from
            // ИмяБазыПробы.Прочитать for the folder, or falls back to "Демо".
            var базы = new CybeRio.Data.Открытие.ОткрывательБазы().Открыть(путьБазы,
                new CybeRio.Data.Открытие.ПараметрыОткрытия
                {
                    СоздатьЕслиНет = true,
                    ИмяБазы = CybeRio.App.Views.ИмяБазыПробы.Прочитать(папка) ?? "Демо",
                });
            var сессия = базы.Сессия;
            // A null session means the opener failed. The diagnostic text then collects the
            // opener's outcome and message, a reflection and expression-tree check of the
            // УдаленоUtc property on Вложение, and a direct SQLite open. Together these show
            // whether the failure lies in model metadata, in SQLite itself, or in the opener.
            if (сессия is null)
            {
                {
                    var диагноз = $"проба v4 · {путьБазы}\n\n" +
                        $"База не открылась: {базы.Исход}\n{базы.Сообщение}\n\n";
                    var типВложения = typeof(CybeRio.Core.Сущности.Вложение);
                    диагноз += "GetProperty(УдаленоUtc) у Вложения: " +
                        (типВложения.GetProperty("УдаленоUtc")?.DeclaringType?.Name ?? "НЕ НАЙДЕНО") + "\n";
                    диагноз += "Свойства Вложения: " + string.Join(", ",
                        типВложения.GetProperties().Select(п => п.Name)) + "\n";
                    try
                    {
                        var param = System.Linq.Expressions.Expression.Parameter(типВложения, "з");
                        System.Linq.Expressions.Expression.Property(param, "УдаленоUtc");
                        диагноз += "Expression.Property: ок\n\n";
                    }
                    catch (Exception eExpr) { диагноз += "Expression.Property: " + eExpr.Message + "\n\n"; }
                    try
                    {
                        // Initialises the SQLitePCL native provider before the direct connection,
                        // so this check does not depend on whatever initialisation the opener
                        // does.
                        SQLitePCL.Batteries_V2.Init();
                        using var cn = new Microsoft.Data.Sqlite.SqliteConnection(
                            "Data Source=" + путьБазы);
                        cn.Open();
                        // Reaching this line means the file opens with plain SQLite, which points
                        // the fault at the opener stack rather than the file.
                        диагноз += "Прямое подключение SQLite: открылось — беда выше по стеку открывателя.";
                    }
                    catch (Exception eSql) { диагноз += "Прямое подключение SQLite:\n" + eSql; }
                    return ЭкранСпасения(диагноз, папка, путьБазы, маркер);
                }
            }
            var модель = new ГлавнаяМодель(сессия);
            РазделыПробыDeX? разделыДляКопии = null;
            // The activatable lifetime is an optional feature. Where the platform does not offer
            // it, the clean-close mark is never toggled on background or foreground switches.
            var жизньАктивации = Application.Current?.TryGetFeature(
                typeof(IActivatableLifetime)) as IActivatableLifetime;
            if (жизньАктивации is not null)
            {
                // Уход в фон отмечает чистое закрытие, возврат снимает отметку.
                жизньАктивации.Deactivated += (_, событие) =>
                {
                    // Going to the background marks a clean close, because the process may be
                    // killed there without any further callback. Returning clears the mark and
                    // takes a fresh opening copy.
                    if (событие.Kind == ActivationKind.Background)
                        try { сессия.ОтметитьЧистоеЗакрытие(true); } catch (Exception) { }
                };
                жизньАктивации.Activated += (_, событие) =>
                {
                    if (событие.Kind != ActivationKind.Background) return;
                    try { сессия.ОтметитьЧистоеЗакрытие(false); } catch (Exception) { }
                    // A copy is taken only if the sections view is already attached to a top
                    // level. This skips activations that arrive before it is built or loaded.
                    if (TopLevel.GetTopLevel(разделыДляКопии) is not null)
                        СнятьКопиюПриОткрытии(разделыДляКопии, сессия);
                };
            }
            // Each action delegate receives the control it was called from as its anchor, and
            // shares the same model and folder, or the database path and marker for starting over.
            var разделы = new РазделыПробыDeX
            {
                DataContext = модель,
                Обмен = якорь => ОбменПробыDeX.Провести(якорь, модель, папка),
                БазаФайлом = якорь => БазаПробыDeX.Вести(якорь, модель, папка),
                Заново = якорь => ОбменПробыDeX.НачатьЗаново(якорь, путьБазы, маркер),
                ОтправитьПакетДело = якорь => ПакетПробыDeX.Отправить(якорь, модель, папка),
                ПринятьПакетДело = якорь => ПакетПробыDeX.Принять(якорь, модель, папка, null),
            };
            разделыДляКопии = разделы;
            // Копия при открытии снимается один раз, при первой загрузке разделов.
            var копияЗаказана = false;
            разделы.Loaded += (_, _) =>
            {
                if (копияЗаказана) return;
                копияЗаказана = true;
                СнятьКопиюПриОткрытии(разделы, сессия);
                ПакетПробыDeX.Принимать(
                    путь => ПакетПробыDeX.Принять(разделы, модель, папка, путь),
                    беда => ПакетПробыDeX.СказатьНеПришёл(разделы, беда));
            };
            return разделы;
        }
        catch (Exception e)
        {
            // Any failure while preparing or opening the probe becomes a readable text screen, so
            // the single view never stays blank.
            return new ScrollViewer
            {
                Content = new TextBlock
                {
                    Text = "Проба не взлетела:\n\n" + e,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(16),
                    FontSize = 12,
                },
            };
        }
    }

    /// <summary>
    /// The rescue screen docks the explanation and the buttons to the top. The diagnostic
    /// ScrollViewer is added last, so it fills the remaining space.
    /// </summary>
    private static Control ЭкранСпасения(string диагноз, string папка, string путьБазы, string маркер)
    {
        // Выходы: открыть базу из файла, вернуть прежнюю, начать заново; ниже — подробности беды.
        var кнопки = new StackPanel
        {
            Orientation = Avalonia.Layout.Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(16, 8),
        };
        var открыть = new Button { Content = "Открыть базу из файла…" };
        открыть.Click += (_, _) =>
        {
            if (Avalonia.Controls.TopLevel.GetTopLevel(открыть) is { } top)
                БазаПробыDeX.ОткрытьИзФайла(top, папка);
        };
        кнопки.Children.Add(открыть);
        var прежняя = System.IO.Path.Combine(папка, "прежняя.дф");
        // Whether the return button appears is decided once, when the screen is built, by whether
        // a "прежняя" file exists at that moment.
        if (System.IO.File.Exists(прежняя))
        {
            var вернуть = new Button { Content = "Вернуть прежнюю базу…" };
            // The task is discarded. ВернутьПрежнюю catches its own file errors and reports them
            // in a dialog.
            вернуть.Click += (_, _) => _ = ВернутьПрежнюю(вернуть, путьБазы, прежняя);
            кнопки.Children.Add(вернуть);
        }
        var заново = new Button { Content = "Начать заново…" };
        заново.Click += (_, _) => _ = ОбменПробыDeX.НачатьЗаново(заново, путьБазы, маркер);
        кнопки.Children.Add(заново);
        var объяснение = new TextBlock
        {
            Text = "База пробы не открылась. Данные никуда не делись, а выходы — вот они: " +
                "открыть базу из файла, вернуть прежнюю или начать с пустой. Подробности беды — ниже, их можно прислать в отклике.",
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(16, 14, 16, 0),
        };
        DockPanel.SetDock(объяснение, Dock.Top);
        DockPanel.SetDock(кнопки, Dock.Top);
        var панель = new DockPanel();
        панель.Children.Add(объяснение);
        панель.Children.Add(кнопки);
        панель.Children.Add(new ScrollViewer
        {
            Content = new TextBlock { Text = диагноз, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(16), FontSize = 12 },
        });
        return панель;
    }

    /// <summary>
    /// Возврат прежней базы: не открывшийся файл не стирается, а отставляется
    /// под имя ".битая-&lt;дата&gt;".
    /// </summary>
    private static async Task ВернутьПрежнюю(Control якорь, string путьБазы, string прежняя)
    {
        var верх = TopLevel.GetTopLevel(якорь);
        var спросить = new FluentAvalonia.UI.Controls.FAContentDialog
        {
            Title = "Вернуть прежнюю базу?",
            Content = new TextBlock
            {
                Text = "Не открывшийся файл будет отставлен рядом (не удалён), а прежняя база пробы вернётся на место.",
                TextWrapping = TextWrapping.Wrap, MaxWidth = 420,
            },
            PrimaryButtonText = "Вернуть", CloseButtonText = "Отмена",
        };
        // Closing the dialog any way other than the primary button leaves every file untouched.
        if (await спросить.ShowAsync(верх) != FluentAvalonia.UI.Controls.FAContentDialogResult.Primary)
            return;
        string итог;
        try
        {
            // The suffix is local time to the minute. A second return within the same minute
            // overwrites the earlier set, because these moves pass overwrite as true.
            var битое = путьБазы + ".битая-" + DateTime.Now.ToString("yyyyMMdd-HHmm");
            if (System.IO.File.Exists(путьБазы)) System.IO.File.Move(путьБазы, битое, true);
            foreach (var хвост in new[] { "-wal", "-shm", "-journal" })
                if (System.IO.File.Exists(путьБазы + хвост))
                    System.IO.File.Move(путьБазы + хвост, битое + хвост, true);
            // This move does not overwrite. It succeeds because the database path was moved away
            // just before. If any step throws, the moves already done stay in place, and the
            // message reports the exception text.
            System.IO.File.Move(прежняя, путьБазы);
            foreach (var хвост in new[] { "-wal", "-shm", "-journal" })
                if (System.IO.File.Exists(прежняя + хвост))
                    System.IO.File.Move(прежняя + хвост, путьБазы + хвост, true);
            // The running session keeps its open handle, so the swapped file takes effect only
            // after the app is restarted.
            итог = "Готово. Закройте приложение (смахните из недавних) и откройте снова — вернётся прежняя база.";
        }
        catch (Exception e)
        {
            итог = "Вернуть не получилось: " + e.Message;
        }
        var ответ = new FluentAvalonia.UI.Controls.FAContentDialog
        {
            Title = "Прежняя база",
            Content = new TextBlock { Text = итог, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
            CloseButtonText = "Понятно",
        };
        await ответ.ShowAsync(верх);
    }

    /// <summary>
    /// Если прошлый запуск оборвался, показывает окно с его аварийным следом.
    /// След забывается в любом случае.
    /// </summary>
    private static void РассказатьОПрошломСбое()
    {
        // The trace is forgotten before the abnormal-exit check. A trace left by a normal close is
        // discarded silently, and each trace is reported at most once.
        var след = Сбой.Прошлое();
        if (след is null) return;
        Сбой.Забыть();

        // Обычное закрытие след тоже оставляет; окно показываем только при обрыве.
        if (!Сбой.ПрошлыйЗапускОборвался)
            return;

        var окно = Views.ОкноБеды.Собрать(
            "Прошлый раз программа закрылась сама",
            "Записанное не потерялось: каждая операция сохраняется сразу, а не при выходе. Ниже — что именно случилось; этот текст стоит переслать разработчику. Закройте окно, и программа откроется как обычно.",
            Сбой.ПутьПрошлого(),
            Обрезать(след),
            "Полный текст лежит в файле по пути выше.");
        окно.Show();
    }

    private static string Обрезать(string след)
    {
        var строки = след.TrimEnd().Replace("\r\n", "\n").Split('\n');
        return строки.Length <= 24 ? след : string.Join('\n', строки[^24..]);
    }

    /// <summary>
    /// Order of choice: a file named on the command line, then the most recent database from the
    /// list if its file still exists, and otherwise the chooser window.
    /// </summary>
    private void Запуститься(IClassicDesktopStyleApplicationLifetime рабочийСтол)
    {
        var бумага = ФайлИзКоманднойСтроки(рабочийСтол.Args);
        if (бумага is not null) { ОткрытьСразу(рабочийСтол, бумага, изКоманднойСтроки: true); return; }

        var последняя = new CybeRio.Data.Открытие.СписокБаз(null).Сразу();
        if (последняя is not null && System.IO.File.Exists(последняя.Путь))
        {
            ОткрытьСразу(рабочийСтол, последняя.Путь, изКоманднойСтроки: false);
            return;
        }
        var выбор = СоздатьОкноВыбора();
        // OnExplicitShutdown stops the app from exiting when the chooser closes before the main
        // window exists. The chooser is not shown explicitly here, because the desktop lifetime
        // shows MainWindow itself when startup finishes.
        рабочийСтол.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        рабочийСтол.MainWindow = выбор;
        выбор.Closed += (_, _) =>
        {
            var выбранная = выбор.Выбранная;
            if (выбранная is not null) Показать(рабочийСтол, выбранная);
            else if (!Views.ОбновлениеВыполнение.УходимНаОбновление) рабочийСтол.Shutdown();
        };
    }

    private static void ПоказатьНетOpenSsl(IClassicDesktopStyleApplicationLifetime рабочийСтол)
    {
        // An empty command means no install command is known for this system, and the generic
        // advice text is used instead.
        var команда = ШифрованиеLinux.Команда();
        var окно = Views.ОкноБеды.Собрать(
            "Нужна библиотека OpenSSL",
            Environment.Version >= ШифрованиеLinux.ЧетвёртаяС
                ? "Программе нужна библиотека шифрования OpenSSL 3 или 4: через неё идут сеть, обновления и пароль базы. В системе не найдена ни одна."
                : "Программе нужна библиотека шифрования OpenSSL 3: через неё идут сеть, обновления и пароль базы. В системе её нет (Fedora 45 и новее ставят только OpenSSL 4).",
            команда.Length > 0
                ? команда
                : "Установите пакет OpenSSL 3 (файл libssl.so.3) из репозитория вашей системы.",
            "Не найдена библиотека: " + string.Join(", ", ШифрованиеLinux.Искомые(Environment.Version)),
            команда.Length > 0
                ? "Выполните эту команду в терминале и запустите программу снова. OpenSSL 4 она не заменяет; базы и настройки не затронуты."
                : "Затем запустите программу снова. Базы и настройки не затронуты.");
        рабочийСтол.MainWindow = окно;
        // With OnMainWindowClose, closing this window ends the program.
        рабочийСтол.ShutdownMode = ShutdownMode.OnMainWindowClose;
        окно.Show();
    }

    private static void ПоказатьБеду(IClassicDesktopStyleApplicationLifetime рабочийСтол,
        string путь, string беда, string? совет)
    {
        // Like the OpenSSL window, this becomes the main window, so dismissing it exits the app.
        var окно = Views.ОкноБеды.Собрать("Не удалось открыть базу",
            "Программа не смогла открыть файл, который вы выбрали.", путь, беда, совет);
        рабочийСтол.MainWindow = окно;
        рабочийСтол.ShutdownMode = ShutdownMode.OnMainWindowClose;
        окно.Show();
    }

    private static void ПоказатьВыбор(IClassicDesktopStyleApplicationLifetime рабочийСтол)
    {
        var выбор = СоздатьОкноВыбора();
        рабочийСтол.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        рабочийСтол.MainWindow = выбор;
        выбор.Closed += (_, _) =>
        {
            var выбранная = выбор.Выбранная;
            if (выбранная is not null) Показать(рабочийСтол, выбранная);
            else if (!Views.ОбновлениеВыполнение.УходимНаОбновление) рабочийСтол.Shutdown();
        };
        // Show is called explicitly here because this chooser appears after startup, when the
        // lifetime no longer shows MainWindow by itself.
        выбор.Show();
    }

    /// <summary>
    /// Запрос пароля перед главным окном: главное окно создаётся только после
    /// сверки, при отказе снова показывается выбор базы.
    /// </summary>
    private static async Task ПоказатьСПаролем(IClassicDesktopStyleApplicationLifetime рабочийСтол,
        CybeRio.Data.Открытие.СессияБазы сессия, ОкноЗаставки? заставка = null)
    {
        // Explicit shutdown keeps the app alive while the password prompt is the only window open.
        рабочийСтол.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        bool ключ;
        try
        {
            ключ = await ОкноПароля.Пропустить(сессия);
        }
        catch
        {
            // If the prompt throws, the session is disposed before the exception is rethrown, so a
            // failed prompt does not leave an open database.
            сессия.Dispose();
            throw;
        }
        if (ключ) Показать(рабочийСтол, сессия, заставка);
        else
        {
            // A refused password closes the splash, releases the session and returns to the
            // chooser.
            заставка?.Закрыть();
            сессия.Dispose();
            ПоказатьВыбор(рабочийСтол);
        }
    }

    public static void ПоказатьГлавное(IClassicDesktopStyleApplicationLifetime рабочийСтол,
        CybeRio.Data.Открытие.СессияБазы сессия)
    {
        // Public entry for callers that hold an already-verified session and no splash, so a new
        // splash is raised.
        Показать(рабочийСтол, сессия, null);
    }

    private static void Показать(IClassicDesktopStyleApplicationLifetime рабочийСтол,
        CybeRio.Data.Открытие.СессияБазы сессия, ОкноЗаставки? заставка = null)
    {
        // Одна заставка на всё открытие: переданная используется дальше, иначе поднимается новая.
        if (заставка is null || заставка.Закрыта)
            заставка = ОкноЗаставки.Поднять(System.IO.Path.GetFileNameWithoutExtension(сессия.Путь));
        else
        {
            заставка.НачатьЗанятость("Открываем базу…");
            if (!заставка.IsVisible) заставка.Show();
        }
        // Posting at Background priority lets the splash render before Открыть does its heavy work
        // on the same UI thread.
        Dispatcher.UIThread.Post(() => Открыть(рабочийСтол, сессия, заставка), DispatcherPriority.Background);
    }

    private static void ПредложитьВозвратУнесённых(MainWindow окно, CybeRio.Data.Открытие.СессияБазы сессия)
    {
        // Read-only sessions never get the offer, since accepting it would require writing to the
        // database.
        if (сессия.ТолькоЧтение) return;
        Dispatcher.UIThread.Post(async () =>
        {
            // An InvalidOperationException is taken to mean the window is already gone and is
            // ignored. Any other exception is recorded rather than crashing the app.
            try { await ВозвратУнесённых.ПредложитьПриОткрытии(окно); }
            catch (InvalidOperationException) { } // главное окно закрыли до того, как предложение открылось
            catch (Exception беда) { Сбой.Записать(беда); }
        }, DispatcherPriority.Background);
    }

    private static void ПредложитьВид(MainWindow окно, CybeRio.Data.Открытие.СессияБазы сессия)
    {
        if (сессия.ТолькоЧтение) return;
        try
        {
            // A short-lived context is used only for the check and for Спросить. Any error there
            // means no panel is shown.
            using var контекст = сессия.СоздатьКонтекст();
            if (!ВидПрограммы.НадоСпросить(контекст)) return;
            ВидПрограммы.Спросить(контекст, надо: false);
        }
        catch (Exception) { return; }

        // The panel needs the main window's model, so it is skipped when the DataContext is not a
        // ГлавнаяМодель.
        if (окно.DataContext is not ГлавнаяМодель модель) return;

        // Posted at Background priority, so the panel opens only after the main window has
        // finished its current layout pass.
        Dispatcher.UIThread.Post(async () =>
        {
            try { await ПанельВида.Показать(модель, окно); }
            catch (InvalidOperationException) { } // главное окно закрыли до открытия панели
        }, DispatcherPriority.Background);
    }
}
