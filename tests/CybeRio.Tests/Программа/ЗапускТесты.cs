/*
 * Covers getting a database open at start-up. The new-database wizard is followed by the chooser,
 * and a broken sample file is named by the wizard while the new base is still seeded normally.
 * Other tests remove the last database in a folder and find it again, open an encrypted database
 * through the password window, and check a login password. The last one salvages a corrupted file
 * into a new one. Each test works in its own temporary folder, and UI tests run their async body
 * through Дождаться inside one Dispatch so every await resumes within that call.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using Xunit;

namespace CybeRio.Tests.Программа;

/// <summary>Окна Avalonia — по одному сеансу за раз.</summary>
[Collection("Окна")]
public class ЗапускТесты
{
    /// <summary>
    /// Each call returns a new empty temporary folder.
    /// </summary>
    private static string Папка() => Directory.CreateTempSubdirectory("cyberio-").FullName;

    /// <summary>Тело теста в потоке окон до конца: async-лямбда отдала бы Dispatch задачу, и проверки после await терялись бы.</summary>
    private static void Дождаться(Func<Task> тело)
    {
        // The task starts on the UI thread; the loop runs queued UI jobs, which carry its
        // continuations, until it finishes.
        var задача = тело();
        while (!задача.IsCompleted) Dispatcher.UIThread.RunJobs();
        // GetResult rethrows the body's exception unchanged, so a failed assertion fails the test.
        задача.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Creates the file if it is missing and returns its open session; the caller disposes it.
    /// </summary>
    private static СессияБазы НоваяБаза(string путь) =>
        new ОткрывательБазы().Открыть(путь, new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;

    [Fact]
    public async Task ВыборОткрываетБазуСозданнуюМастером()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        var папка = Папка();
        await сеанс.Dispatch(() => Дождаться(async () =>
        {
            var список = new СписокБаз(Path.Combine(папка, "базы.json"));
            // The wizard creates its database in the temp folder under the name "Семья".
            var мастер = new МастерНовойБазы(папка) { Имя = "Семья" };
            // Далее must accept the step once a name is set.
            Assert.True(мастер.Далее());
            await мастер.СоздатьПоШагам();
            Assert.Equal(ШагМастера.Готово, мастер.Шаг);
            // The wizard's own session is closed, so the chooser can open the same file.
            мастер.Сессия!.Dispose();
            // С созданной базой мастер назад не ходит.
            Assert.False(мастер.Назад());

            var окно = new ОкноВыбораБазы(new МенеджерБаз(список));
            окно.Show();
            // The chooser opens the wizard's path and must record it in the list file.
            Assert.True(await окно.Открыть(мастер.Путь));
            using var сессия = окно.Выбранная!;
            Assert.Equal(мастер.Путь, сессия.Путь);
            // The list read back from disk must contain the new path.
            Assert.Contains(список.Прочитать(), б => б.Путь == мастер.Путь);
        }), CancellationToken.None);
    }

    /// <summary>Образец, который не открылся, назван в мастере, а новая база засеяна обычными справочниками.</summary>
    [Fact]
    public async Task НеоткрывшийсяОбразецНазванИБазаЗасеянаОбычно()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        var папка = Папка();
        var образец = Path.Combine(папка, "мусор.дф");
        // A text file with the database extension gives a sample that cannot be opened.
        File.WriteAllText(образец, "не база");
        await сеанс.Dispatch(() => Дождаться(async () =>
        {
            var мастер = new МастерНовойБазы(папка) { Имя = "Вторая" };
            мастер.ВыбратьФайлОбразца(образец);
            Assert.True(мастер.Далее());
            await мастер.СоздатьПоШагам();
            // Jobs still queued after creation run before the step and the message are checked.
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(ШагМастера.Готово, мастер.Шаг);
            // Creation still finishes, and Беда explains that the sample was not taken.
            Assert.StartsWith("Образец не взят.", мастер.Беда);
            using var сессия = мастер.Сессия!;
            using var база = сессия.СоздатьКонтекст();
            // The base has accounts, so the usual seeding ran instead of the sample.
            Assert.NotEmpty(база.Счета);
        }), CancellationToken.None);
    }

    /// <summary>Последняя база папки, убранная из списка, не подбирается в него обратно; «Найти базы в папке» её возвращает.</summary>
    [Fact]
    public void УбраннаяПоследняяБазаНеВозвращаетсяСама()
    {
        var папка = Папка();
        // One database in the folder; its session is closed at once.
        НоваяБаза(Path.Combine(папка, "Одна.дф")).Dispose();
        // Passing the folder lets the manager pick up databases found there into Недавние.
        var менеджер = new МенеджерБаз(new СписокБаз(Path.Combine(папка, "базы.json")), папка);
        // The single found database is selected and then forgotten.
        менеджер.Выбрана = Assert.Single(менеджер.Недавние);
        менеджер.Забыть();
        Assert.True(менеджер.СписокПуст);
        // Only an explicit search of the folder brings it back.
        менеджер.НайтиБазы();
        Assert.Single(менеджер.Недавние);
    }

    [Fact]
    public async Task ОкноПароляОткрываетЗашифрованнуюБазу()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        var путь = Path.Combine(Папка(), "Тайная.дф");
        // The database is created, closed, and then encrypted on disk with the password "тайна".
        НоваяБаза(путь).Dispose();
        ШифрБазы.Зашифровать(путь, "тайна");
        await сеанс.Dispatch(() => Дождаться(async () =>
        {
            // Окно пароля получает пароль, как только откроется.
            Window.WindowOpenedEvent.AddClassHandler<ОкноПароля>((окно, _) =>
            {
                // Types the password into the window's only TextBox and clicks the button named
                // "Открыть".
                окно.GetLogicalDescendants().OfType<TextBox>().Single().Text = "тайна";
                окно.GetLogicalDescendants().OfType<Button>().First(к => к.Name == "Открыть")
                    .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            });
            // The list file sits next to the database.
            var менеджер = new МенеджерБаз(new СписокБаз(Path.Combine(Path.GetDirectoryName(путь)!, "базы.json")));
            // ОткрытьСквозьШифр drives the password window; the test then reads the opened session
            // from менеджер.Открыта.
            Assert.True(await ОкноПароля.ОткрытьСквозьШифр(менеджер, путь, null, null));
            using var сессия = менеджер.Открыта!;
            Assert.True(сессия.Зашифрована);
        }), CancellationToken.None);
    }

    [Fact]
    public void ПарольВходаПодходитТолькоВерный()
    {
        using var сессия = НоваяБаза(Path.Combine(Папка(), "Замок.дф"));
        using var база = сессия.СоздатьКонтекст();
        // With no password set, any input is accepted.
        Assert.True(ПарольБазы.Проверить(база, "что угодно"));
        ПарольБазы.Поставить(база, "ключ");
        Assert.True(ПарольБазы.Установлен(база));
        // Once a password is set, only the exact one is accepted.
        Assert.False(ПарольБазы.Проверить(база, "ключ2"));
        Assert.True(ПарольБазы.Проверить(база, "ключ"));
    }

    /// <summary>Повреждённая база не открывается; «Вытащить что можно» заводит рядом новую, она выбрана и открывается.</summary>
    [Fact]
    public async Task Из_повреждённой_базы_вытаскивается_новая()
    {
        var путь = Path.Combine(Папка(), "Битая.дф");
        НоваяБаза(путь).Dispose();
        // Pooled SQLite connections are cleared so the file is not held open while it is
        // overwritten.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        using (var файл = File.OpenWrite(путь))
        {
            // 4000 random bytes from a fixed seed are written at offset 20000, so the damage is
            // the same on every run.
            var мусор = new byte[4000];
            new Random(1).NextBytes(мусор);
            файл.Position = 20000;
            файл.Write(мусор);
        }
        var менеджер = new МенеджерБаз(new СписокБаз(Path.Combine(Path.GetDirectoryName(путь)!, "базы.json")));
        // Opening fails, and the manager marks the failure as corruption.
        Assert.False(менеджер.Открыть(путь));
        Assert.True(менеджер.БедаПовреждение);

        // Спасти builds a new database from what can be read, and the report says something was
        // recovered.
        var отчёт = await менеджер.Спасти();
        Assert.True(отчёт!.ЧтоТоСпасено);
        Assert.False(менеджер.ЕстьБеда);
        // The new file is created beside the damaged one with the suffix " — спасённое" and
        // becomes the selection.
        Assert.EndsWith("Битая — спасённое.дф", менеджер.Выбрана!.Путь);
        Assert.True(менеджер.ОткрытьВыбранную());
        // Отпустить releases the opened database before the test ends.
        менеджер.Отпустить();
    }
}
