/*
 * Forecast tests over a temporary database, seeded four months back, with three earlier months of
 * equal income and spending. They cover "примерки", hypothetical purchases and loans added to the
 * year's forecast. ЗаписатьПримерку returns an error text or null on success, and each entry turns
 * into a row plus a summary. The view tests show РазделПрогноза in a headless window with the
 * Fluent theme and check clicks, the analysis field and which buttons are visible. The constructor
 * opens the session; Dispose closes it before deleting the folder the database file lives in.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Засев;
using CybeRio.Data.Открытие;
using Xunit;

namespace CybeRio.Tests.Планы;

/// <summary>Прогноз и примерка года (работа 25) на базе с тремя месяцами истории.</summary>
[Collection("Окна")]
public sealed class ПрогнозТесты : IDisposable
{
    /// <summary>
    /// Computed once per run. Every date below is an offset from it, so the tests do not depend on
    /// the calendar.
    /// </summary>
    private static readonly DateOnly Сегодня = DateOnly.FromDateTime(DateTime.Today);
    private readonly string _папка = Directory.CreateTempSubdirectory("прогноз-").FullName;
    private readonly СессияБазы _сессия;

    public ПрогнозТесты()
    {
        // Creates the database if it is missing; Сессия is assumed non-null after that.
        _сессия = new ОткрывательБазы().Открыть(Path.Combine(_папка, "Дом.дф"),
            new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;
        using var база = _сессия.СоздатьКонтекст();
        // The seed start date, four months back, comes before all history written below.
        new БазовыйНабор().Засеять(new КонтекстЗасева(база, Сегодня.AddMonths(-4)));
        // Saved before СлужбаОпераций looks up accounts and articles.
        база.SaveChanges();
        var операции = new СлужбаОпераций(база);
        Guid карта = база.Счета.Single(с => с.Название == "Карта").Ид;
        // For м = 1..3, writes income of 10000000 and spending of 6000000 on the date м months
        // back, giving three full months of history.
        for (int м = 1; м <= 3; м++)
        {
            операции.ЗаписатьДоход(Сегодня.AddMonths(-м), карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Зарплата").Ид, 10000000)]);
            операции.ЗаписатьРасход(Сегодня.AddMonths(-м), карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Продукты").Ид, 6000000)]);
        }
    }

    public void Dispose()
    {
        // The session is closed first because the database file is inside the folder being
        // deleted.
        _сессия.Dispose();
        Directory.Delete(_папка, true);
    }

    [Fact]
    public void Примерка_траты_ложится_строкой_и_выводом_а_без_названия_не_пишется()
    {
        var модель = new ПрогнозМодель(_сессия);
        модель.Перечитать();
        модель.ГодВперёд = true;
        var трата = new Примерка { Вид = ВидПримерки.ЕдиничныйРасход, Сумма = 5000000, С = Сегодня.AddDays(1), Название = "Диван" };
        // The same purchase without a name is refused: a non-null result is an error text, and
        // nothing is stored.
        Assert.NotNull(модель.ЗаписатьПримерку(new Примерка { Вид = ВидПримерки.ЕдиничныйРасход, Сумма = 5000000, С = Сегодня.AddDays(1) }));
        Assert.Null(модель.ЗаписатьПримерку(трата));
        var строка = модель.Примерки.Single();
        // The stored row keeps the name, starts enabled and is not greyed out.
        Assert.Equal(("Диван", true, false), (строка.Название, строка.Включена, строка.Тускло));
        Assert.True(строка.МожноСделатьНастоящим);
        Assert.StartsWith("С примерками за год останется", модель.ВыводПримерки);
        модель.ЭтотГод = true;
        // Takes the amount after "≈" in the year summary, up to the semicolon. The phrase is
        // "останется" when money is left and "доходов на" when income falls short.
        var заГод = System.Text.RegularExpressions.Regex.Match(модель.ВыводГода, "(?:останется|доходов на) ≈ ([^;]+);").Groups[1].Value;
        // A shortfall is written with a leading minus. Only the part before the comma is compared,
        // so the fitted summary must open with the year figure's whole part.
        Assert.StartsWith("С примерками за год останется " + (модель.ВыводГода.Contains("доходов на") ? "−" : "") + заГод.Split(',')[0], модель.ВыводПримерки);
    }

    /// <summary>Кредит в примерке: строка с платежом, вывод с платежами; без суммы не пишется; снятая галка гасит вывод.</summary>
    [Fact]
    public void Примерка_кредита_пересчитывает_год()
    {
        var модель = new ПрогнозМодель(_сессия);
        модель.Перечитать();
        модель.ГодВперёд = true;
        var кредит = new Примерка { Вид = ВидПримерки.Кредит, Название = "Машина", Сумма = 50000000, Ставка = 12, Месяцев = 24, С = Сегодня.AddDays(1), НаПокупку = true, ВещьОстаётся = true };
        // A loan without an amount is refused with this exact text.
        Assert.Equal("Сколько берёте в кредит — суммой больше нуля.", модель.ЗаписатьПримерку(new Примерка { Вид = ВидПримерки.Кредит, Название = "Ноль", Ставка = 12, Месяцев = 24, С = Сегодня }));
        Assert.Null(модель.ЗаписатьПримерку(кредит));
        Assert.Contains("платёж", модель.Примерки.Single().Подпись);
        Assert.Contains("платежи по примеренным кредитам", модель.ВыводПримерки);
        // Turns the fitted loan off by its id; the row stays but greys out and the summary
        // disappears.
        модель.ВключитьПримерку(кредит.Ид, false);
        Assert.True(модель.Примерки.Single().Тускло);
        Assert.False(модель.ЕстьВыводПримерки);
    }

    /// <summary>Первая запись базы — в этом же месяце: потраченное в нём идёт в «уже».</summary>
    [Fact]
    public void Траты_первого_месяца_базы_идут_в_уже()
    {
        // A second database in the same folder, seeded from today, so its first record falls in
        // the current month.
        using var сессия = new ОткрывательБазы().Открыть(Path.Combine(_папка, "Новая.дф"), new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;
        using var база = сессия.СоздатьКонтекст();
        new БазовыйНабор().Засеять(new КонтекстЗасева(база, Сегодня));
        база.SaveChanges();
        new СлужбаОпераций(база).ЗаписатьРасход(Сегодня, база.Счета.Single(с => с.Название == "Карта").Ид, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Продукты").Ид, 150000)]);
        // Spending in the base's first month counts as already spent: РасходУже equals the 150000
        // written.
        Assert.Equal(150000, new СлужбаПрогноза(база).Посчитать(Сегодня).РасходУже);
    }

    /// <summary>Раздел прогноза показывает статьи строками; щелчок по строке кладёт статью под лупу.</summary>
    [Fact]
    public async Task Щелчок_по_статье_прогноза_открывает_разбор()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ПрогнозМодель(_сессия);
            модель.Перечитать();
            // The Fluent theme gives the controls templates; the fixed size gives the layout room
            // so points can be hit.
            var окно = new Window { Width = 1200, Height = 900, Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделПрогноза { DataContext = модель } };
            окно.Show();
            // The article rows are Border elements whose Tag is the row model; this finds the one
            // for Продукты.
            var строка = окно.GetLogicalDescendants().OfType<Border>().First(б => б.Tag is СтрокаПрогнозаПоказ { Название: "Продукты" });
            // Под графиком года стоят строки месяцев: строку статьи сначала прокручивают на вид.
            строка.BringIntoView();
            окно.UpdateLayout();
            // Converts a point inside the border into window coordinates, so the simulated press
            // and release land on the row.
            Point точка = строка.TranslatePoint(new Point(5, 5), окно)!.Value;
            окно.MouseDown(точка, MouseButton.Left);
            окно.MouseUp(точка, MouseButton.Left);
            Assert.True(модель.ЕстьРазбор);
        }, CancellationToken.None);
    }

    /// <summary>Разбор статьи переключается полем над ним и закрывается кнопкой «Закрыть» у его заголовка.</summary>
    [Fact]
    public async Task Разбор_статьи_закрывается_кнопкой()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ПрогнозМодель(_сессия);
            модель.Перечитать();
            var окно = new Window { Width = 1200, Height = 900, Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделПрогноза { DataContext = модель } };
            окно.Show();
            // Opening the analysis on Продукты first makes the field above it appear.
            модель.Выбрать(модель.Расходы.First(с => с.Название == "Продукты"));
            окно.UpdateLayout();
            // Выбор в поле над разбором: разбор встаёт на статью, и поле её показывает.
            var поле = окно.GetLogicalDescendants().OfType<ComboBox>().Single(к => к.ItemsSource == модель.СтатьиДляЛупы);
            поле.SelectedItem = модель.Доходы.First(с => с.Название == "Зарплата");
            // Runs queued dispatcher jobs so the selection change reaches the model before the
            // checks.
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Assert.Equal("Зарплата", модель.Разбор!.Заголовок);
            // The field itself must show the chosen article, not only the model.
            Assert.Equal("Зарплата", (поле.SelectionBoxItem as СтрокаПрогнозаПоказ)?.Название);
            var закрыть = окно.GetLogicalDescendants().OfType<Button>().Single(к => к.Content is "Закрыть");
            Assert.True(закрыть.IsEffectivelyVisible);
            // Runs the button's command directly; the analysis must close.
            закрыть.Command!.Execute(null);
            Assert.False(модель.ЕстьРазбор);
        }, CancellationToken.None);
    }

    /// <summary>Раздел показывает год графиком по двенадцати месяцам и кнопки видов примерки.</summary>
    [Fact]
    public async Task Раздел_показывает_год_и_примерку()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ПрогнозМодель(_сессия);
            модель.Перечитать();
            var окно = new Window { Width = 1200, Height = 900, Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделПрогноза { DataContext = модель } };
            окно.Show();
            var график = окно.GetLogicalDescendants().OfType<ГрафикГода>().Single();
            Assert.True(график.IsEffectivelyVisible);
            // The year chart has exactly twelve monthly points.
            Assert.Equal(12, график.Данные!.Count);
            // One of the kind buttons is tagged for a loan.
            Assert.Contains(окно.GetLogicalDescendants().OfType<Button>(), к => к.Tag is ВидПримерки.Кредит);
        }, CancellationToken.None);
    }

    /// <summary>«Сделать настоящим…» видна у разовой траты и кредита впереди; у прошедшего кредита и сдвига трат её нет.</summary>
    [Fact]
    public async Task Сделать_настоящим_только_у_разового_и_кредита_впереди()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ПрогнозМодель(_сессия);
            модель.Перечитать();
            // Four fittings: a purchase next month, a loan starting tomorrow, a loan that started
            // yesterday and a spending shift. All must store without error.
            Assert.Null(модель.ЗаписатьПримерку(new Примерка { Вид = ВидПримерки.Трата, Название = "Диван", Сумма = 2000000, С = Сегодня.AddMonths(1) }));
            Assert.Null(модель.ЗаписатьПримерку(new Примерка { Вид = ВидПримерки.Кредит, Название = "Будет", Сумма = 50000000, Ставка = 12, Месяцев = 24, С = Сегодня.AddDays(1) }));
            Assert.Null(модель.ЗаписатьПримерку(new Примерка { Вид = ВидПримерки.Кредит, Название = "Было", Сумма = 50000000, Ставка = 12, Месяцев = 24, С = Сегодня.AddDays(-1) }));
            Assert.Null(модель.ЗаписатьПримерку(new Примерка { Вид = ВидПримерки.СдвигТрат, Название = "Дороже", Процент = 10, С = Сегодня }));
            var окно = new Window { Width = 1200, Height = 900, Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделПрогноза { DataContext = модель } };
            окно.Show();
            var видны = окно.GetLogicalDescendants().OfType<Button>()
                .Where(к => к.Content is "Сделать настоящим…" && к.IsEffectivelyVisible).Select(к => ((СтрокаПримерки)к.Tag!).Название);
            // Only the purchase and the future loan get a visible button. Sorting makes the check
            // independent of the order on screen.
            Assert.Equal(["Будет", "Диван"], видны.Order());
        }, CancellationToken.None);
    }
}
