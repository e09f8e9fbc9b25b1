/*
 * Records an income and an expense for today on Карта, then shows РазделПотока headless. The
 * current month must be selected by default, and its flow diagram must split into what came in and
 * what was spent. The records are written before the session starts, so the model reads them when
 * it loads.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Отчёты;

/// <summary>Отчёт «Поток» (работа 27): месяц с доходом и расходом раскладывается в диаграмму.</summary>
[Collection("Окна")]
public sealed class ПотокТесты : БазаСНабором
{
    [Fact]
    public async Task Текущий_месяц_выбран_и_его_поток_идёт_из_дохода_в_расход()
    {
        // Uses today's date so the records fall into the month the model picks by default.
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        using (var база = _сессия.СоздатьКонтекст())
        {
            var операции = new СлужбаОпераций(база);
            var карта = база.Счета.Single(с => с.Название == "Карта").Ид;
            операции.ЗаписатьДоход(сегодня, карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Зарплата").Ид, 100000)]);
            операции.ЗаписатьРасход(сегодня, карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Продукты").Ид, 30000)]);
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            // The model is active before the view binds to it.
            var модель = new ПотокМодель(_сессия) { Активен = true };
            var раздел = new РазделПотока { DataContext = модель };
            new Window { Content = раздел }.Show();
            // The first row, the current month, is the selected one.
            Assert.Same(модель.Строки[0], модель.Выбранная);
            // Of the diagrams in the view, the one named ПотокПериода holds the selected period's
            // layout.
            var раскладка = раздел.GetLogicalDescendants().OfType<ДиаграммаПотока>().Single(д => д.Name == "ПотокПериода").Раскладка;
            // The totals match the two recorded amounts, 100000 in and 30000 out.
            Assert.Equal((100000L, 30000L), (раскладка!.Пришло, раскладка.Расходы));
            // At least one ribbon leads into the expenses node.
            Assert.Contains(раскладка.Ленты, л => л.Куда == РаскладкаПотока.КлючРасходы);
        }, CancellationToken.None);
    }
}
