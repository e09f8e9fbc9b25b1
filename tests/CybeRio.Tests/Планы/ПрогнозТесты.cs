using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Засев;
using CybeRio.Data.Открытие;
using Xunit;

namespace CybeRio.Tests.Планы;

/// <summary>Прогноз и примерка года (работа 25) на базе с тремя месяцами истории.</summary>
public sealed class ПрогнозТесты : IDisposable
{
    private static readonly DateOnly Сегодня = DateOnly.FromDateTime(DateTime.Today);
    private readonly string _папка = Directory.CreateTempSubdirectory("прогноз-").FullName;
    private readonly СессияБазы _сессия;

    public ПрогнозТесты()
    {
        _сессия = new ОткрывательБазы().Открыть(Path.Combine(_папка, "Дом.дф"),
            new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;
        using var база = _сессия.СоздатьКонтекст();
        new БазовыйНабор().Засеять(new КонтекстЗасева(база, Сегодня.AddMonths(-4)));
        база.SaveChanges();
        var операции = new СлужбаОпераций(база);
        Guid карта = база.Счета.Single(с => с.Название == "Карта").Ид;
        for (int м = 1; м <= 3; м++)
        {
            операции.ЗаписатьДоход(Сегодня.AddMonths(-м), карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Зарплата").Ид, 10000000)]);
            операции.ЗаписатьРасход(Сегодня.AddMonths(-м), карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Продукты").Ид, 6000000)]);
        }
    }

    public void Dispose()
    {
        _сессия.Dispose();
        Directory.Delete(_папка, true);
    }

    [Fact]
    public void Примерка_траты_ложится_строкой_и_выводом_а_без_названия_не_пишется()
    {
        var модель = new ПрогнозМодель(_сессия);
        модель.Перечитать();
        var трата = new Примерка { Вид = ВидПримерки.ЕдиничныйРасход, Сумма = 5000000, С = Сегодня.AddDays(1), Название = "Диван" };
        Assert.NotNull(модель.ЗаписатьПримерку(new Примерка { Вид = ВидПримерки.ЕдиничныйРасход, Сумма = 5000000, С = Сегодня.AddDays(1) }));
        Assert.Null(модель.ЗаписатьПримерку(трата));
        var строка = модель.Примерки.Single();
        Assert.Equal(("Диван", true, false), (строка.Название, строка.Включена, строка.Тускло));
        Assert.True(строка.МожноСделатьНастоящим);
        Assert.StartsWith("С примерками за год останется", модель.ВыводПримерки);
    }
}
