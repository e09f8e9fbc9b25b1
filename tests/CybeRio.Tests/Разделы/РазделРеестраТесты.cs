using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using CybeRio.Data.Повторения;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Разделы;

[Collection("Окна")]
public class РазделРеестраТесты : БазаСНабором
{
    /// <summary>Лента без выбора периода показывает этот месяц — записи тестов ставятся на сегодня.</summary>
    private static DateOnly Сегодня => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>Реестр показывает записи базы строками; поиск оставляет только найденную; удаление отменяется.</summary>
    [Fact]
    public async Task Реестр_показывает_записи_поиск_сужает_удаление_отменяется()
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            var операции = new СлужбаОпераций(база);
            var карта = база.Счета.Single(с => с.Название == "Карта").Ид;
            var продукты = база.Статьи.First(с => с.Название == "Продукты").Ид;
            операции.ЗаписатьРасход(Сегодня, карта, [new СтрокаВвода(продукты, 30000)], примечание: "молоко");
            операции.ЗаписатьРасход(Сегодня, карта, [new СтрокаВвода(продукты, 5000)], примечание: "хлеб");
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

    /// <summary>Лента показывает этот месяц; «Период» → «Прошлый месяц» показывает записи прошлого.</summary>
    [Fact]
    public async Task Период_ленты_показывает_прошлый_месяц()
    {
        var прошлый = DateOnly.FromDateTime(DateTime.Today).AddMonths(-1);
        using (var база = _сессия.СоздатьКонтекст())
            new СлужбаОпераций(база).ЗаписатьРасход(прошлый, база.Счета.Single(с => с.Название == "Карта").Ид,
                [new СтрокаВвода(база.Статьи.First(с => с.Название == "Продукты").Ид, 30000)]);
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГлавнаяМодель(_сессия);
            модель.Перечитать();
            var раздел = new РазделРеестра { DataContext = модель };
            new Window { Content = раздел }.Show();
            Assert.DoesNotContain(модель.Реестр, с => с.ЭтоЗапись);
            var меню = (MenuFlyout)раздел.GetLogicalDescendants().OfType<Button>().Single(к => Equals(к.Content, "Период")).Flyout!;
            меню.Items.OfType<MenuItem>().Single(п => Equals(п.Tag, "прошлыйМесяц")).RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(MenuItem.ClickEvent));
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Assert.Contains(модель.Реестр, с => с.ЭтоЗапись && с.День == прошлый);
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

    /// <summary>Воронка статьи снятой галкой прячет записи статьи; вид «Доходы» оставляет доходы; поиск находит по имени статьи.</summary>
    [Fact]
    public async Task Воронка_вид_и_поиск_по_статье_сужают_ленту()
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            var операции = new СлужбаОпераций(база);
            var карта = база.Счета.Single(с => с.Название == "Карта").Ид;
            операции.ЗаписатьРасход(Сегодня, карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Продукты").Ид, 30000)], примечание: "молоко");
            операции.ЗаписатьДоход(Сегодня, карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Зарплата").Ид, 500000)], примечание: "аванс");
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГлавнаяМодель(_сессия);
            модель.Перечитать();
            string[] Примечания() => модель.Реестр.Where(с => с.ЭтоЗапись).Select(с => с.Примечание).Order().ToArray();
            Assert.Equal(["аванс", "молоко"], Примечания());
            модель.ВоронкаСтатей.Строки.Single(с => с.Подпись.StartsWith("Продукты")).Отмечено = false;
            Assert.Equal(["аванс"], Примечания());
            модель.ВоронкаСтатей.Снять();
            модель.ОтборВида = модель.ВидыЗаписей.Single(п => п.Вид == ВидЗаписей.Доходы);
            модель.Перечитать();
            Assert.Equal(["аванс"], Примечания());
            модель.ОтборВида = модель.ВидыЗаписей[0];
            модель.Поиск = "продукт";
            модель.Перечитать();
            Assert.Equal(["молоко"], Примечания());
        }, CancellationToken.None);
    }

    /// <summary>Плановая запись правила в ленте: ✓ на строке, её можно подтвердить или пропустить срок — подтверждённая становится фактом, пропущенная уходит.</summary>
    [Fact]
    public async Task Плановую_запись_правила_подтверждают_или_пропускают_из_ленты()
    {
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        using (var база = _сессия.СоздатьКонтекст())
        {
            база.Повторения.Add(new Повторение
            {
                Название = "Аренда", Вид = ВидОперации.Расход, Расписание = ВидРасписания.КаждыйДень,
                ДатаНачала = сегодня, СчётИд = база.Счета.Single(с => с.Название == "Карта").Ид,
                СтатьяИд = база.Статьи.First(с => с.Название == "Аренда").Ид, Сумма = 40000,
            });
            база.SaveChanges();
            new СлужбаПовторений(база).Довести(сегодня);
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГлавнаяМодель(_сессия);
            модель.Перечитать();
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделРеестра { DataContext = модель } };
            окно.Show();
            var планы = модель.Реестр.Concat(модель.ЗакреплённаяШапка).Where(с => с.ЭтоЗапись && с.План).OrderBy(с => с.День).ToList();
            Assert.True(планы.Count >= 2);
            Assert.Contains(окно.GetLogicalDescendants().OfType<Button>(), к => к.Content as string == "✓" && к.IsVisible);

            модель.Выбранная = планы[0];
            Assert.True(модель.МожноПодтвердить && модель.МожноПропустить);
            Assert.True(модель.Подтвердить(планы[0].ОперацияИд!.Value).Удалось);
            Assert.Contains(модель.Реестр, с => с.ОперацияИд == планы[0].ОперацияИд && !с.План);

            Assert.True(РазделРеестра.ПропуститьСрок(модель, планы[1].ОперацияИд!.Value).Удалось);
            using var база = _сессия.СоздатьКонтекст();
            Assert.False(база.Операции.Any(о => о.Ид == планы[1].ОперацияИд));
        }, CancellationToken.None);
    }
}
