/*
 * Headless tests that run the import wizards the way the program opens them. They cover migrating
 * an old-version database from the base-picker window, the bank statement wizard, reconciliation
 * by statement file, and loading a receipt file. `Дождаться` and `Пройти` pump the dispatcher by
 * hand, so async work started on the UI thread can finish inside the synchronous `Dispatch` body.
 * `Пройти` also answers every content dialog that appears. `Главное` opens a fresh seeded database
 * in the temporary folder and shows a window bound to the main model. The old-base test instead
 * writes Paradox tables with `СтараяБаза`.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using Avalonia.VisualTree;
using CybeRio.Data.Засев;
using CybeRio.Data.Открытие;
using FluentAvalonia.UI.Controls;
using Xunit;

namespace CybeRio.Tests.Импорт;

/// <summary>Мастера импорта так, как их зовёт программа: окно выбора базы, сверка, реестр.</summary>
[Collection("Окна")]
public sealed class МастераИмпортаТесты : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so every test gets its own temporary
    /// folder, and `Dispose` deletes it.
    /// </summary>
    private readonly Файлы _файлы = new();

    public void Dispose() => _файлы.Dispose();

    /// <summary>
    /// Pumps dispatcher jobs until the async body completes, so its continuations posted to the UI
    /// thread can run; `GetResult` rethrows any failure of the body.
    /// </summary>
    private static void Дождаться(Func<Task> тело)
    {
        var задача = тело();
        while (!задача.IsCompleted) Dispatcher.UIThread.RunJobs();
        задача.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Raises a click on the first button with the given `Name`; `First` throws if there is none.
    /// </summary>
    private static void Нажать(Control окно, string имя) =>
        окно.GetLogicalDescendants().OfType<Button>().First(к => к.Name == имя).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Крошечная старая база: рубль, кошелёк, две статьи, две записи.</summary>
    internal static void СтараяБаза(Файлы файлы)
    {
        // Field specs end in a type letter read by `Файлы.Paradox`. The account references
        // currency 1, and the two movements reference items 7 and 8: one is 150.5 out, one is 1000
        // in. That is why the migration test expects exactly two `Движения`.
        файлы.Paradox("Money", ["ID I", "CODE A", "DESCR A", "CurCurs N"], [1, "RUB", "Рубль", 1.0]);
        файлы.Paradox("Schet", ["ID I", "SchetName A", "ID_Currency I"], [1, "Кошелёк", 1]);
        файлы.Paradox("NOp", ["ID_NOP I", "DESCR A"], [7, "Продукты"], [8, "Зарплата"]);
        файлы.Paradox("NOpM", ["ID_NOP_M I", "ID_NOP I", "Schet I", "IN N", "OUT N", "Valuta I", "DATE_M T"],
            [1, 7, 1, 0.0, 150.5, 1, new DateTime(2005, 4, 3)], [2, 8, 1, 1000.0, 0.0, 1, new DateTime(2005, 4, 5)]);
    }

    [Fact]
    public async Task ИзСтаройВерсии_ПереноситИОткрываетНовуюБазу()
    {
        СтараяБаза(_файлы);
        var новые = Directory.CreateTempSubdirectory("базы").FullName;
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() => Дождаться(async () =>
        {
            // The class handler is registered before the picker is opened, because the import
            // window opens from the click below. When it opens, the handler points the wizard at
            // the Paradox folder, starts the transfer, polls `Готово` every 20 ms and closes the
            // window.
            Window.WindowOpenedEvent.AddClassHandler<ОкноИмпорта>(async (окно, _) =>
            {
                var мастер = (МастерИмпорта)окно.DataContext!;
                мастер.Папка = _файлы.Папка;
                Нажать(окно, "Перенести");
                while (!мастер.Готово) await Task.Delay(20);
                окно.Close();
            });
            // The base list is kept in "базы.json" inside the new temporary folder, and new bases
            // are created in that same folder.
            var окно = new ОкноВыбораБазы(new МенеджерБаз(new СписокБаз(Path.Combine(новые, "базы.json")), новые));
            окно.Show();
            Нажать(окно, "ИзСтаройВерсии");
            while (окно.IsVisible) await Task.Delay(20);
            using var сессия = окно.Выбранная!;
            Assert.Equal(Path.Combine(новые, "Из старой версии.дф"), сессия.Путь);
            using var база = сессия.СоздатьКонтекст();
            Assert.Equal(2, база.Движения.Count());
        }), CancellationToken.None);
    }

    /// <summary>Главное окно над базой с набором (счёт «Карта», статья «Продукты»).</summary>
    private (Window Окно, ГлавнаяМодель Модель, СессияБазы Сессия) Главное()
    {
        // `СоздатьЕслиНет` makes the open create "Дом.дф" in the test folder, and `БазовыйНабор`
        // seeds it with today's date, giving the account "Карта" and the article "Продукты" that
        // later tests look up.
        var сессия = new ОткрывательБазы().Открыть(Path.Combine(_файлы.Папка, "Дом.дф"), new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;
        using (var база = сессия.СоздатьКонтекст())
        {
            new БазовыйНабор().Засеять(new КонтекстЗасева(база, DateOnly.FromDateTime(DateTime.Today)));
            база.SaveChanges();
        }
        var модель = new ГлавнаяМодель(сессия);
        // The theme is added so controls and dialogs get their templates.
        var окно = new Window { DataContext = модель, Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() } };
        окно.Show();
        return (окно, модель, сессия);
    }

    /// <summary>Качает окна, пока работа не кончится; каждое новое окно-диалог отдаёт <paramref name="ответ"/> (он его и закрывает).</summary>
    private static void Пройти(Window окно, Task работа, Action<FAContentDialog> ответ)
    {
        // `HashSet.Add` returns false for a dialog already answered, so each dialog reaches
        // `ответ` once; `ToList` takes the snapshot before `ответ` hides anything.
        var виденные = new HashSet<FAContentDialog>();
        // Pumping stops at the 30-second limit even if the work has not finished; `GetResult` then
        // rethrows the work's failure.
        var до = DateTime.Now.AddSeconds(30);
        while (!работа.IsCompleted && DateTime.Now < до)
        {
            Dispatcher.UIThread.RunJobs();
            foreach (var д in окно.GetVisualDescendants().OfType<FAContentDialog>().Where(виденные.Add).ToList()) ответ(д);
            Thread.Sleep(5);
        }
        работа.GetAwaiter().GetResult();
    }

    /// <summary>Выписка на два счёта: «Завести недостающие» на шаге счетов заводит счета программы, и шаг проходится.</summary>
    [Fact]
    public async Task ВыпискаНаДваСчёта_ЗавестиНедостающие_ПроходитШагСчетов()
    {
        // Builds one payment-order section of a 1CClientBankExchange text file, with the given
        // number, payer account and amount.
        string Документ(string номер, string счёт, string сумма) =>
            $"СекцияДокумент=Платежное поручение\nНомер={номер}\nДата=05.03.2026\nСумма={сумма}\nПлательщикСчет={счёт}\n" +
            $"ПолучательСчет=40702810000000000099\nПолучатель=Кофейня\nНазначение=Кофе\nДатаСписано=05.03.2026\nКонецДокумента\n";
        // The file declares two own accounts, with one document from each: 150.00 and 200.00.
        var путь = _файлы.Текст("kl_to_1c.txt", "1CClientBankExchange\nВерсияФормата=1.03\nДатаНачала=01.03.2026\nДатаКонца=31.03.2026\n" +
            "РасчСчет=40817810000000000001\nРасчСчет=40817810000000000002\n" +
            Документ("1", "40817810000000000001", "150.00") + Документ("2", "40817810000000000002", "200.00") + "КонецФайла\n");
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var (окно, модель, сессия) = Главное();
            using var _ = сессия;
            var мастер = new App.ViewModels.МастерВыписки(модель.Сессия);
            // `Открыть` accepts the file, and the wizard stops on the accounts step.
            Assert.True(мастер.Открыть(путь));
            Assert.True(мастер.ШагСчетов);
            окно.Content = new App.Views.МастерВыписки { DataContext = мастер };
            окно.UpdateLayout();
            // The first file account must be visible as text in the wizard view.
            Assert.Contains(окно.GetVisualDescendants().OfType<TextBlock>(), т => т.Text == "40817810000000000001");
            окно.GetLogicalDescendants().OfType<Button>().Single(к => к.Content is "Завести недостающие")
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // After "Завести недостающие", every file account has a program account selected, and
            // `ПрименитьСчета` then accepts the step.
            Assert.All(мастер.СчетаФайла, с => Assert.NotNull(с.Счёт!.Выбранная));
            Assert.True(мастер.ПрименитьСчета());
        }, CancellationToken.None);
    }

    /// <summary>Вторая выписка с теми же операциями другими словами: строки помечены как загруженные другой выпиской и сняты.</summary>
    [Fact]
    public async Task ВтораяВыписка_ТеЖеОперации_ПовторДругойВыпискиСнят()
    {
        // Both files have the same dates and amounts, and differ only in description wording.
        var первая = _файлы.Текст("первая.csv", "Дата;Сумма;Описание\n05.03.2026;-620,00;Пятёрочка вечер\n05.03.2026;-300,00;Аптека\n");
        var вторая = _файлы.Текст("вторая.csv", "Дата;Сумма;Описание\n05.03.2026;-620,00;PYATEROCHKA\n05.03.2026;-300,00;APTEKA\n");
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var (_, модель, сессия) = Главное();
            using var _ = сессия;
            using var база = модель.СоздатьКонтекст();
            var карта = база.Счета.Single(с => с.Название == "Карта").Ид;
            // Opens a statement wizard on a file and sets its account to "Карта".
            App.ViewModels.МастерВыписки Открыть(string путь)
            {
                var мастер = new App.ViewModels.МастерВыписки(модель.Сессия);
                Assert.True(мастер.Открыть(путь));
                мастер.Счёт.ВстатьНа(карта);
                return мастер;
            }
            var загрузка = Открыть(первая);
            // All rows of the first statement are assigned to "Продукты" and loaded.
            загрузка.Назначить(загрузка.Строки.ToList(), база.Статьи.First(с => с.Название == "Продукты").Ид, "Продукты", false);
            Assert.True(загрузка.ВыполнитьЗагрузку());
            // Every row of the second statement must be flagged as a repeat of another statement
            // and left untaken.
            Assert.All(Открыть(вторая).Строки, с => Assert.True(с.ПовторДругойВыписки && !с.Брать));
        }, CancellationToken.None);
    }

    [Fact]
    public async Task ПоФайлуВыписки_СверяетСоСчётом_ЧужойБанкНеУзнан()
    {
        // The first file has a bank header line and an account number before the table; the second
        // has an unknown header and no data rows.
        var выписка = _файлы.Текст("ренессанс.csv", "Ренессанс Кредит\nСчёт 40817810000000000001\nДата операции;Описание;Сумма\n05.03.2026;Кофе;-150,00\n");
        var чужая = _файлы.Текст("марс.csv", "Банк Марса\nкогда;сколько\n");
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var (окно, модель, сессия) = Главное();
            using var _ = сессия;
            var карта = модель.СоздатьКонтекст().Счета.Single(с => с.Название == "Карта").Ид;
            var заголовки = new List<string?>();
            СверкаПоВыпискеМодель? сверка = null;
            // Records each dialog's title, keeps the first reconciliation model found as dialog
            // content, and hides the dialog so the `ПоФайлуВыписки` task can finish.
            void Ответ(FAContentDialog д) { заголовки.Add(д.Title as string); сверка ??= (д.Content as Control)?.DataContext as СверкаПоВыпискеМодель; д.Hide(); }
            Пройти(окно, ОкноСверки.ПоФайлуВыписки(окно, карта, выписка), Ответ);
            Пройти(окно, ОкноСверки.ПоФайлуВыписки(окно, карта, чужая), Ответ);
            // The first file opens a reconciliation titled with the account name, and the second
            // ends in "Файл не узнан".
            Assert.Equal(["Сверка по выписке: Карта", "Файл не узнан"], заголовки);
            Assert.Equal(карта, сверка!.СчётИд);
        }, CancellationToken.None);
    }

    [Fact]
    public async Task Загрузить_ЧекФнс_ЗаписываетсяМастеромЧеков()
    {
        // The placeholder "ДЕНЬ" is replaced with today's date in yyyy-MM-dd form, so the receipt
        // is dated today.
        var чек = _файлы.Текст("чек.json", """
            [{"ticket":{"document":{"receipt":{"operationType":1,"user":"ООО Ромашка","dateTime":"ДЕНЬT12:30:00",
              "totalSum":25000,"ecashTotalSum":25000,"items":[{"name":"Хлеб","price":25000,"quantity":1,"sum":25000}]}}}}]
            """.Replace("ДЕНЬ", $"{DateTime.Today:yyyy-MM-dd}"));
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var (окно, модель, сессия) = Главное();
            using var _ = сессия;
            CybeRio.App.ViewModels.МастерЧеков? взятый = null;
            // For a dialog whose content is a receipt wizard, the handler sets its account and
            // article, presses the primary button and pumps until `Готово`; every dialog is then
            // hidden.
            Пройти(окно, МастераЗагрузки.Загрузить(окно, модель, [чек]), д =>
            {
                if ((д.Content as Control)?.DataContext is CybeRio.App.ViewModels.МастерЧеков мастер)
                {
                    взятый = мастер;
                    мастер.Счёт.ВстатьНа(модель.СоздатьКонтекст().Счета.Single(с => с.Название == "Карта").Ид);
                    мастер.Статья.ВстатьНа(модель.СоздатьКонтекст().Статьи.First(с => с.Название == "Продукты").Ид);
                    д.GetVisualDescendants().OfType<Button>().First(к => к.Name == "PrimaryButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    while (!мастер.Готово) Dispatcher.UIThread.RunJobs();
                }
                д.Hide();
            });
            using var база = сессия.СоздатьКонтекст();
            // The last operation the wizard loaded must exist in the base.
            Assert.NotNull(база.Операции.Find(взятый!.ПоследняяЗагруженная));
        }, CancellationToken.None);
    }
}
