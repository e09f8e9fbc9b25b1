using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Разделы;

/// <summary>Раздел «Счета» так, как его держит главное окно: СчетаМодель, дерево и панель выбранного счёта.</summary>
[Collection("Окна")]
public sealed class РазделСчетовТесты : БазаСНабором
{
    /// <summary>Новый счёт из карточки встаёт в свою группу, группа складывает остатки, панель показывает его остаток.</summary>
    [Fact]
    public async Task Новый_счёт_в_группе_и_его_панель()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new СчетаМодель(_сессия);
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделСчетов { DataContext = модель } };
            окно.Show();
            using (var база = _сессия.СоздатьКонтекст())
            {
                var карточка = КарточкаСчёта.Новый(база, база.Счета.Single(с => с.Название == "Деньги").Ид, false);
                карточка.Название = "Копилка";
                карточка.Сколько = "100";
                Assert.True(карточка.Сохранить());
                модель.Перечитать(карточка.Записан);
            }
            окно.UpdateLayout();

            var деньги = модель.Строки.Single(у => у.Название == "Деньги");
            Assert.Equal((10000L, 3), (деньги.ПоказанныйОстаток, деньги.Дети.Count));
            Assert.Equal("Копилка", модель.Справка!.Название);
            Assert.StartsWith("100", окно.GetVisualDescendants().OfType<TextBlock>().Single(т => т.Name == "ТекстОстатка").Text);
        }, CancellationToken.None);
    }

    /// <summary>Сверка с банком записывается, панель счёта её видит и снимает.</summary>
    [Fact]
    public void Сверка_записывается_и_снимается_с_панели()
    {
        var модель = new СчетаМодель(_сессия);
        var карта = модель.Строки.Single(у => у.Название == "Карта").Ид;
        using (var база = _сессия.СоздатьКонтекст())
            Assert.True(new СверкаСчёта(база, карта) { ОстатокБанка = "0" }.Записать());
        модель.Перечитать(карта);
        var справка = модель.Справка!;
        Assert.True(справка.ЕстьСверка);

        Assert.Null(справка.УбратьСверку(false, справка.ПредпросмотрУбратьСверку().СверкаИд, копияСнята: true));
        модель.Перечитать(карта);
        Assert.False(модель.Справка!.ЕстьСверка);
    }
}
