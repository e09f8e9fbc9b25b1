/*
 * Tests two window flows. In the first, the database chooser opens a newly created file, and
 * App.ПоказатьГлавное puts a visible MainWindow over it whose model holds that same session. In
 * the second, the settings checkbox "Мелкие сюрпризы" writes to the appearance file and a new
 * dialog reads it back. A search for the cat phrase must show the puzzle view only while the
 * option is on. Async results are awaited by running Dispatcher.UIThread.RunJobs inside the
 * synchronous Dispatch body.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using Xunit;

namespace CybeRio.Tests.Программа;

[Collection("Окна")]
public class ГлавноеОкноИНастройкиТесты
{
    /// <summary>Выбор базы отдаёт новую базу, и App открывает над ней главное окно с ГлавнаяМодель.</summary>
    [Fact]
    public async Task Выбор_базы_открывает_главное_окно()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        var папка = Directory.CreateTempSubdirectory("cyberio-").FullName;
        var путь = Path.Combine(папка, "Новая.дф");
        // The database is created and its session disposed at once, leaving only the file for the
        // chooser to open.
        new ОткрывательБазы().Открыть(путь, new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!.Dispose();
        await сеанс.Dispatch(() =>
        {
            // The chooser keeps its list of databases in a json file in the same temp folder.
            var выбор = new ОкноВыбораБазы(new МенеджерБаз(new СписокБаз(Path.Combine(папка, "базы.json"))));
            выбор.Show();
            // Ждём открытия здесь же: async-лямбда отдала бы Dispatch задачу, и проверки после await терялись бы.
            var открыта = выбор.Открыть(путь);
            while (!открыта.IsCompleted) Dispatcher.UIThread.RunJobs();
            // Result is read only after the loop has seen the task complete, so it does not block.
            Assert.True(открыта.Result);
            // The chosen session is disposed at the end of the dispatched body.
            using var сессия = выбор.Выбранная!;
            // A desktop lifetime created here receives the main window from ПоказатьГлавное.
            var рабочийСтол = new ClassicDesktopStyleApplicationLifetime();
            CybeRio.App.App.ПоказатьГлавное(рабочийСтол, сессия);
            // Pending UI jobs run so the window is shown before IsVisible is checked.
            Dispatcher.UIThread.RunJobs();
            var окно = Assert.IsType<MainWindow>(рабочийСтол.MainWindow);
            Assert.True(окно.IsVisible);
            // The window's model must hold the very session that was chosen, not another one
            // opened on the same path.
            Assert.Same(сессия, Assert.IsType<ГлавнаяМодель>(окно.DataContext).Сессия);
        }, CancellationToken.None);
    }

    /// <summary>
    /// «Мелкие сюрпризы», снятые галкой настроек, читаются из файла оформления и новым окном настроек;
    /// без них «кот дома» в поиске головоломку не открывает, с ними — открывает.
    /// </summary>
    [Fact]
    public async Task Кот_дома_в_поиске_только_при_мелких_сюрпризах()
    {
        // The appearance file goes into a new temp folder, so the option starts from that file and
        // not from an earlier test's.
        Environment.SetEnvironmentVariable("CYBERIO_OFORMLENIE",
            Path.Combine(Directory.CreateTempSubdirectory("оформление-").FullName, "оформление.json"));
        using var т = new Обмен.БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            // A plain themed window hosts the dialog; the puzzle view is searched for in its
            // visual tree.
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() } };
            окно.Show();
            var модель = new ГлавнаяМодель(т.Сессия);
            // Finds the single "Мелкие сюрпризы" checkbox in the dialog's "Украшения" section.
            CheckBox Галка(НастройкиДиалог д) => д.Разделы.Single(р => р.Название == "Украшения").Содержимое
                .GetLogicalDescendants().OfType<CheckBox>().Single(г => Equals(г.Content, "Мелкие сюрпризы"));
            // Queued jobs run first, so a puzzle that opened is already in the tree.
            bool Кот()
            {
                Dispatcher.UIThread.RunJobs();
                return окно.GetVisualDescendants().OfType<CybeRio.App.Views.КотДома.ГоловоломкаВид>().Any();
            }

            var диалог = new НастройкиДиалог(модель, окно);
            // Unchecking writes the option at once: the file reads false, and a second dialog
            // shows the box unchecked.
            Галка(диалог).IsChecked = false;
            Assert.False(Оформление.ПрочитатьМелкиеСюрпризы());
            Assert.False(Галка(new НастройкиДиалог(модель, окно)).IsChecked);
            // The search runs when Поиск is set; with the option off, the phrase opens nothing.
            диалог.Поиск = "Кот дома";
            Assert.False(Кот());

            Галка(диалог).IsChecked = true;
            // Поиск is cleared and then set to the lower-case phrase; with the option on, that
            // must open the puzzle.
            диалог.Поиск = "";
            диалог.Поиск = "кот дома";
            Assert.True(Кот());
        }, CancellationToken.None);
    }
}
