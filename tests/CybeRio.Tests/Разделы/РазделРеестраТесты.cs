using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Разделы;

[Collection("Окна")]
public class РазделРеестраТесты : БазаСНабором
{
    /// <summary>Реестр показывает записи базы строками; поиск оставляет только найденную; удаление отменяется.</summary>
    [Fact]
    public async Task Реестр_показывает_записи_поиск_сужает_удаление_отменяется()
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            var операции = new СлужбаОпераций(база);
            var карта = база.Счета.Single(с => с.Название == "Карта").Ид;
            var продукты = база.Статьи.First(с => с.Название == "Продукты").Ид;
            операции.ЗаписатьРасход(День, карта, [new СтрокаВвода(продукты, 30000)], примечание: "молоко");
            операции.ЗаписатьРасход(День, карта, [new СтрокаВвода(продукты, 5000)], примечание: "хлеб");
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГлавнаяМодель(_сессия);
            модель.Перечитать();
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделРеестра { DataContext = модель } };
            окно.Show();
            var список = окно.GetLogicalDescendants().OfType<ListBox>().Single(с => с.Name == "СписокРеестра");
            string[] Примечания() => список.GetLogicalDescendants().OfType<TextBlock>().Select(т => т.Text ?? "")
                .Where(н => н is "молоко" or "хлеб").Order().ToArray();
            Assert.Equal(["молоко", "хлеб"], Примечания());

            модель.Поиск = "молоко";
            модель.Перечитать();
            окно.UpdateLayout();
            Assert.Equal(["молоко"], Примечания());

            using (ЖурналОтмены.Начать("удаление записи"))
            using (var база = _сессия.СоздатьКонтекст())
                new СлужбаОпераций(база).Удалить(база.Операции.Single(о => о.Примечание == "молоко").Ид);
            модель.Перечитать();
            Assert.Empty(Примечания());
            Assert.True(модель.ОтменитьПоследнее().Удалось);
            модель.Перечитать();
            окно.UpdateLayout();
            Assert.Equal(["молоко"], Примечания());
        }, CancellationToken.None);
    }

    /// <summary>Запись карточкой — одно действие журнала: отмена убирает её из ленты, повтор возвращает.</summary>
    [Fact]
    public async Task Запись_карточкой_отменяется_и_повторяется()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГлавнаяМодель(_сессия);
            модель.Открыть(Раздел.Реестр);
            using (var база = _сессия.СоздатьКонтекст())
            {
                var ввод = new ВводРасхода(база) { Сколько = "70", Примечание = "сыр" };
                ввод.Откуда.ВстатьНа(база.Счета.Single(с => с.Название == "Карта").Ид);
                ввод.Статья.ВстатьНа(база.Статьи.First(с => с.Название == "Продукты").Ид);
                Assert.True(ввод.Сохранить(), ввод.Беда);
            }
            модель.Перечитать();
            bool ЕстьСыр() => модель.Реестр.Any(с => с.Примечание == "сыр");
            Assert.True(ЕстьСыр());
            Assert.True(модель.ОтменитьПоследнее().Удалось);
            Assert.False(ЕстьСыр());
            Assert.True(модель.ПовторитьОтменённое().Удалось);
            Assert.True(ЕстьСыр());
        }, CancellationToken.None);
    }
}
