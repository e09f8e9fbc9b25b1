/*
 * Tests the rate loaders against a local stand that serves both the ЦБ rates and the crypto price
 * service. The constructor fills the stand's rates, nominals and prices, and sets both URL
 * variables to its address. The tests cover writing the base's unit prices, direct and cross
 * rates, failures on an unknown code or an empty range, and grouping of error lines.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Курсы;
using CybeRio.Стенды;
using Xunit;

namespace CybeRio.Tests.Обмен;

/// <summary>Загрузчики курсов против стенда ЦБ и сервиса цен на этой машине.</summary>
[Collection("Стенды")]
public class КурсыТесты : IDisposable
{
    /// <summary>
    /// Both dates are computed once from the UTC date: three days back and the day after.
    /// </summary>
    private static readonly DateOnly Д1 = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-3), Д2 = Д1.AddDays(1);
    private readonly СтендКурсов _стенд = new();

    public КурсыТесты()
    {
        _стенд.Курсы["USD"] = new() { [Д1] = 90m, [Д2] = 92m };
        _стенд.Курсы["JPY"] = new() { [Д1] = 60m };
        // A nominal of 100 turns 60 per 100 yen into 0.6 roubles per yen, so JPY to USD at `Д1` is
        // 0.6 / 90.
        _стенд.Номиналы["JPY"] = 100;
        // Gold has a rate only on `Д2`, so its range `Д1`–`Д2` returns just that one date.
        _стенд.Курсы["XAU"] = new() { [Д2] = 7000m };
        _стенд.Цены[("bitcoin", "usd")] = new() { [Д1] = 50000m, [Д2] = 51000m };
        Environment.SetEnvironmentVariable("CYBERIO_CBR_URL", _стенд.Адрес);
        Environment.SetEnvironmentVariable("CYBERIO_COINGECKO_URL", _стенд.Адрес);
    }

    public void Dispose() => _стенд.Dispose();

    [Fact]
    public async Task Обновление_записывает_курсы_единиц_базы()
    {
        using var тест = new БазаДляТеста();
        Guid доллар = Guid.NewGuid();
        using (var база = тест.Сессия.СоздатьКонтекст())
        {
            база.Единицы.Add(new ЕдиницаУчёта { Ид = доллар, Код = "USD", Название = "Доллар", Вид = ВидЕдиницы.Валюта });
            база.SaveChanges();
        }
        // Updates the rates for the units in the base, which is only USD here.
        var итог = await ОбновительКурсов.Обновить(тест.Сессия);
        Assert.True(итог.ЕстьЗаписанное, итог.Сообщение);
        using var проверка = тест.Сессия.СоздатьКонтекст();
        // Цена хранится в копейках базовой единицы.
        Assert.Equal([9000m, 9200m], new СлужбаЕдиниц(проверка).Цены(доллар).Select(ц => ц.ЗаОдну));
        Assert.NotNull(ОбновительКурсов.ПоследнееОбновление(проверка));
    }

    [Fact]
    public async Task Курс_валюты_в_рублях_за_каждую_дату()
    {
        var итог = await new ЗагрузчикКурсовЦБ().Загрузить("USD", "RUB", Д1, Д2);
        Assert.True(итог.Удалось, итог.Сообщение);
        Assert.Equal([(Д1, 90m), (Д2, 92m)], итог.Курсы);
    }

    [Fact]
    public async Task Кросс_через_рубль_с_номиналом_и_металл()
    {
        var иена = await new ЗагрузчикКурсовЦБ().Загрузить("JPY", "USD", Д1, Д1);
        Assert.Equal(0.6m / 90m, иена.Курсы.Single().Курс, 8);
        var золото = await new ЗагрузчикКурсовЦБ().Загрузить("XAU", "RUB", Д1, Д2);
        Assert.Equal([(Д2, 7000m)], золото.Курсы);
    }

    [Fact]
    public async Task Незнакомая_валюта_и_пустой_отрезок_не_удаются()
    {
        Assert.False((await new ЗагрузчикКурсовЦБ().Загрузить("XXX", "RUB", Д1, Д2)).Удалось);
        // A range after the last stand date has no data, so the message starts with "Новых ".
        var пусто = await new ЗагрузчикКурсовЦБ().Загрузить("USD", "RUB", Д2.AddDays(1), Д2.AddDays(1));
        Assert.StartsWith("Новых ", пусто.Сообщение);
    }

    [Fact]
    public async Task Монета_в_чужой_сервису_валюте_через_доллар_ЦБ()
    {
        // Before any KZT rate is on the stand, the coin-to-KZT load fails.
        var итог = await new ЗагрузчикКурсовКрипто().Загрузить("BTC", "KZT", Д1, Д2);
        Assert.False(итог.Удалось);
        _стенд.Курсы["KZT"] = new() { [Д1] = 0.2m };
        итог = await new ЗагрузчикКурсовКрипто().Загрузить("BTC", "KZT", Д1, Д2);
        // KZT is set only on `Д1`, at 0.2. USD to KZT is 90 / 0.2 = 450 on `Д1`, and 92 / 0.2 =
        // 460 on `Д2`, where the `Д1` KZT rate is still used.
        Assert.Equal([(Д1, 50000m * 450m), (Д2, 51000m * 460m)], итог.Курсы);
    }

    [Fact]
    public void Одинаковые_беды_сводятся_в_строку()
    {
        // Errors with the same text are merged into one line, with their codes joined by ", " in
        // the order they came.
        Assert.Equal(["USD, EUR: нет связи", "XAU: нет курса"],
            ИтогОбновленияКурсов.СвестиБеды(["USD: нет связи", "EUR: нет связи", "XAU: нет курса"]));
    }
}
