/*
 * Drives the tabs of the reports section through the flags of ГлавнаяМодель in a headless Avalonia
 * session, on the UI thread via Dispatch. Most tests start from ОтчётыСРасходом, which records one
 * expense and opens the reports on День's month. They then switch a tab, show its view in a window
 * so bindings run, and follow the jumps to other tabs, to the ledger (ЭтоРеестр) or to the
 * articles section. The "Окна" collection makes xUnit run these window tests one after another.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Отчёты;

/// <summary>Вкладки «Отчётов», переключаемые флагами главной модели (работы 26 и 27).</summary>
[Collection("Окна")]
public sealed class ВкладкиОтчётовТесты : БазаСНабором
{
    /// <summary>
    /// Writes a 50000 expense under Продукты on the Карта account dated День. The context is
    /// disposed before the model is built, so the model reads the saved record from its own
    /// context. Then it opens the reports on that month.
    /// </summary>
    private ГлавнаяМодель ОтчётыСРасходом()
    {
        using (var база = _сессия.СоздатьКонтекст())
            new СлужбаОпераций(база).ЗаписатьРасход(День, база.Счета.Single(с => с.Название == "Карта").Ид,
                [new СтрокаВвода(база.Статьи.First(с => с.Название == "Продукты").Ид, 50000)]);
        var модель = new ГлавнаяМодель(_сессия) { Открыт = Раздел.Отчёты };
        модель.Отчёт.ПоказатьМесяц(День);
        return модель;
    }

    /// <summary>Единица, выбранная в «Статьях рядом», становится единицей «Куда всё делось» и зависимых отчётов.</summary>
    [Fact]
    public async Task Единица_статей_рядом_идёт_в_отчёт()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            using (var база = _сессия.СоздатьКонтекст())
            {
                // The extra unit is saved before the model is built, so Перечитать lists it among
                // the report's units.
                база.Единицы.Add(new CybeRio.Core.Сущности.ЕдиницаУчёта { Ид = Guid.NewGuid(), Код = "USD", Название = "Доллар", Символ = "$", Вид = CybeRio.Core.ВидЕдиницы.Валюта });
                база.SaveChanges();
            }
            var модель = ОтчётыСРасходом();
            модель.Отчёт.Перечитать();
            var доллар = модель.Отчёт.Единицы.Single(е => е.Название.StartsWith("USD"));
            // Choosing the unit in "Статьи рядом" must hand the same instance to the main report.
            модель.Рядом.ВЧём = доллар;
            Assert.Same(доллар, модель.Отчёт.ВЧём);
        }, CancellationToken.None);
    }

    /// <summary>«Сколько есть» берёт отрезок «Куда всё делось»; вкладка активна одна, «Подписки» без полосы отрезка.</summary>
    [Fact]
    public async Task Сколько_есть_считает_отрезок_отчёта()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = ОтчётыСРасходом();
            // Raising one tab flag clears the others, so only one tab is active.
            модель.ЭтоОтчётОстатков = true;
            Assert.False(модель.ЭтоОтчётКуда);
            new Window { Content = new РазделОстатков { DataContext = модель.Остатки } }.Show();
            // The single 50000 expense is what makes the summary start with a drop of 500.
            Assert.StartsWith("Стало меньше на 500", модель.Остатки.Сводка);
            модель.ЭтоОтчётПодписок = true;
            Assert.False(модель.ЭтоОтчётОстатков);
            // The subscriptions tab has no period bar.
            Assert.False(модель.ЕстьПолосаОтрезка);
        }, CancellationToken.None);
    }

    /// <summary>«Движение по счетам»: у карты ушло 500, справка по строке, переход к счёту открывает ленту.</summary>
    [Fact]
    public async Task Движение_по_счетам_ведёт_к_записям_счёта()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = ОтчётыСРасходом();
            модель.ЭтоОтчётДвижения = true;
            new Window { Content = new РазделДвиженияСчетов { DataContext = модель.ДвижениеСчетов } }.Show();
            var карта = модель.ДвижениеСчетов.Строки.Single(с => с.Название == "Карта");
            Assert.StartsWith("500", карта.Ушло);
            модель.ДвижениеСчетов.Выбранная = карта;
            // Selecting a row is enough to make the help text available.
            Assert.True(модель.ДвижениеСчетов.ЕстьСправка);
            // Jumping to the account switches the main model to the ledger.
            модель.ДвижениеСчетов.ПерейтиКСчёту();
            Assert.True(модель.ЭтоРеестр);
        }, CancellationToken.None);
    }

    /// <summary>Карта «Ритма» с клавиатуры: Enter выделяет день, второй Enter открывает его в ленте.</summary>
    [Fact]
    public async Task Ритм_второй_Enter_открывает_день()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = ОтчётыСРасходом();
            модель.ЭтоОтчётРитма = true;
            var раздел = new РазделРитма { DataContext = модель.Ритм };
            new Window { Content = раздел }.Show();
            var карта = раздел.GetLogicalDescendants().OfType<КартаДней>().Single();
            // Raises KeyDown straight on the day map, so no focus handling is involved.
            void Нажать(Key клавиша) => карта.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = клавиша });
            // Starting from the date of the last cell, presses Up once per day until День is
            // reached. The number of presses depends on how many days the map shows after День.
            for (var д = карта.Клетки![^1].Дата; д > День; д = д.AddDays(-1)) Нажать(Key.Up);
            Нажать(Key.Enter);
            // The first Enter only selects the day and updates the range text; the ledger stays
            // closed.
            Assert.StartsWith("1 декабря 2026", модель.Ритм.СтрокаДиапазона);
            Assert.False(модель.ЭтоРеестр);
            Нажать(Key.Enter);
            Assert.True(модель.ЭтоРеестр);
        }, CancellationToken.None);
    }

    /// <summary>«Личная инфляция» считает отрезок «Куда всё делось» сразу, без сдвига отрезка.</summary>
    [Fact]
    public async Task Инфляция_сразу_считает_отрезок_отчёта()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            // Built without the helper, so there is no spending to compare. The tab must show its
            // empty message as soon as it is switched on, without a change of period.
            var модель = new ГлавнаяМодель(_сессия) { Открыт = Раздел.Отчёты };
            модель.ЭтоОтчётИнфляции = true;
            Assert.Equal("Сравнивать пока нечего", модель.Инфляция.Главное);
        }, CancellationToken.None);
    }

    /// <summary>Переходы между отчётами: месяц «Доходов и расходов» — в «Куда всё делось», разбор статьи — в «Что дальше».</summary>
    [Fact]
    public async Task Отчёты_переходят_друг_в_друга()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = ОтчётыСРасходом();
            модель.ЭтоОтчётПотока = true;
            // Takes the last row that has a start date; rows without Начало cannot be opened.
            var строка = модель.Поток.Строки.Last(с => с.Начало is not null);
            модель.Поток.Открыть(строка);
            Assert.True(модель.ЭтоОтчётКуда);
            // Opening a month moves the "Куда всё делось" period to start at that row's start.
            Assert.Equal(строка.Начало, модель.Отчёт.Отрезок.С);

            модель.Открыт = Раздел.Статьи;
            // Selecting the first article fills Разбор, which the next line relies on.
            модель.Классификатор.Выбранная = модель.Классификатор.Строки[0];
            модель.Классификатор.Разбор!.ПоказатьВОтчёте();
            // Both the section and the forecast tab must change.
            Assert.True(модель.Открыт == Раздел.Отчёты && модель.ЭтоОтчётПрогноз);
        }, CancellationToken.None);
    }

    /// <summary>Переходы из отчётов в ленту: статья «Глубины» за срок, платёж кредита (счёт и запись), разбор статьи.</summary>
    [Fact]
    public async Task Отчёты_ведут_в_ленту()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = ОтчётыСРасходом();
            // A separate context, used only to look up ids for the jumps.
            using var база = _сессия.СоздатьКонтекст();
            var карта = база.Счета.Single(с => с.Название == "Карта").Ид;
            // Single requires the helper's expense to be the only movement on the card.
            var запись = база.Движения.Single(д => д.СчётИд == карта).ОперацияИд;
            // Calls the jump delegate with the article and a one-day range, День to День.
            модель.Глубина.ВРеестр!(база.Статьи.First(с => с.Название == "Продукты").Ид, День, День);
            Assert.True(модель.ЭтоРеестр);
            Assert.Contains(модель.Реестр, с => с.ОперацияИд == запись);

            модель.Открыт = Раздел.Отчёты;
            // Going back to the reports first makes the credit jump start from that section. The
            // jump must open the ledger and select the given operation.
            модель.Кредиты.ПоказатьЗапись!(карта, запись);
            Assert.True(модель.ЭтоРеестр);
            Assert.Equal(запись, модель.Выбранная?.ОперацияИд);

            модель.Открыт = Раздел.Статьи;
            модель.Классификатор.Выбранная = модель.Классификатор.Строки[0];
            модель.Классификатор.Разбор!.ПоказатьВРеестре();
            Assert.True(модель.ЭтоРеестр);
        }, CancellationToken.None);
    }
}
