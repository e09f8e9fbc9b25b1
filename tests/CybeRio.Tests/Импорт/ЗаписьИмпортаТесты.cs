using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.ИмпортВыписок;
using CybeRio.Data.ИмпортЧеков;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace CybeRio.Tests.Импорт;

/// <summary>Запись импортированного в базу: чеки и квитанции, журнал загрузок.</summary>
public sealed class ЗаписьИмпортаТесты : IDisposable
{
    private readonly Файлы _файлы = new();
    private readonly СессияБазы _сессия;
    private readonly Guid _счёт, _статья;

    public ЗаписьИмпортаТесты()
    {
        _сессия = new ОткрывательБазы().Открыть(Path.Combine(_файлы.Папка, "Дом.дф"), new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;
        using var база = _сессия.СоздатьКонтекст();
        var рубль = new ЕдиницаУчёта { Название = "Рубль", Код = "RUB" };
        var счёт = new Счёт { Название = "Карта", ЕдиницаИд = рубль.Ид };
        var статья = new Статья { Название = "Еда" };
        база.AddRange(рубль, счёт, статья);
        база.SaveChanges();
        (_счёт, _статья) = (счёт.Ид, статья.Ид);
    }

    public void Dispose()
    {
        _сессия.Dispose();
        _файлы.Dispose();
    }

    [Fact]
    public void ЧекИКвитанция_СтановятсяРасходамиСЧастями_ПовторНеПишется()
    {
        var чек = _файлы.Текст("чек.json", """
            {"operationType":1,"user":"ООО Ромашка","dateTime":"2026-03-05T12:30:00","totalSum":25000,"fiscalDriveNumber":"1","fiscalDocumentNumber":"2","fiscalSign":"3",
             "items":[{"name":"Хлеб","price":5000,"quantity":2,"sum":10000},{"name":"Сыр","price":15000,"quantity":1,"sum":15000}]}
            """);
        var квитанция = _файлы.Pdf("квитанция.pdf", "КВИТАНЦИЯ", "06.03.2026 09:00", "Получатель УК Дом", "Детали платежа",
            "Холодная вода 300,00", "Итого 300,00");
        var разобраны = РазборЧека.РазобратьФайлы([чек, квитанция], ЗаглушкаРаспознавателя.Экземпляр);
        using var база = _сессия.СоздатьКонтекст();
        var служба = new СлужбаИмпортаЧеков(база);
        Assert.All(разобраны, р => Assert.True(служба.Записать(р, _счёт, _статья).Удалось));
        Assert.False(служба.Записать(разобраны[0], _счёт, _статья).Удалось);

        var операции = база.Операции.Include(о => о.Разбиение).OrderBy(о => о.Дата).ToList();
        Assert.All(операции, о => Assert.Equal(ВидОперации.Расход, о.Вид));
        Assert.Equal([["Хлеб · 2 × 50,00", "Сыр"], ["Холодная вода"]],
            операции.Select(о => о.Разбиение.OrderBy(р => р.Порядок).Select(р => р.Примечание).ToArray()));
    }
}
