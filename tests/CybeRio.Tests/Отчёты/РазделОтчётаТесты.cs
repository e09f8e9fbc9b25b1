/*
 * Shows РазделОтчёта headless over a month with one recorded expense. It checks that the "Расходы"
 * list holds that article with its amount, and that the filter panel is bound to the model's
 * Отбор.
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

/// <summary>«Куда ушло» с панелью отбора (работа 24), отрисованный без экрана.</summary>
[Collection("Окна")]
public sealed class РазделОтчётаТесты : БазаСНабором
{
    [Fact]
    public async Task Раздел_показывает_расход_месяца_и_панель_отбора()
    {
        // The expense falls on the day after День. The check relies on that day being in the month
        // shown by ПоказатьМесяц(День).
        using (var база = _сессия.СоздатьКонтекст())
            new СлужбаОпераций(база).ЗаписатьРасход(День.AddDays(1), база.Счета.Single(с => с.Название == "Карта").Ид,
                [new СтрокаВвода(база.Статьи.First(с => с.Название == "Продукты").Ид, 50000)]);
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ОтчётМодель(_сессия);
            модель.ПоказатьМесяц(День);
            // Активен is set after the month is chosen, before the view is attached.
            модель.Активен = true;
            var раздел = new РазделОтчёта { DataContext = модель };
            new Window { Content = раздел }.Show();
            var расходы = раздел.GetLogicalDescendants().OfType<ItemsControl>().Single(с => с.Name == "Расходы");
            // The list items are СтатьяПотока objects; one must carry Продукты with exactly 50000.
            Assert.Contains(расходы.Items, с => с is СтатьяПотока { Название: "Продукты", Сумма: 50000 });
            Assert.Same(модель.Отбор, раздел.GetLogicalDescendants().OfType<ПанельОтбора>().Single().DataContext);
        }, CancellationToken.None);
    }
}
