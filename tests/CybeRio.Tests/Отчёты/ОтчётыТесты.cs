using Xunit;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Tests.Обмен;

namespace CybeRio.Tests.Отчёты;

public class ОтчётыТесты
{
    [Fact]
    public async Task ПлатёжПоКредиткеЗаписываетсяВКалендарьИУдаляется()
    {
        using var т = new БазаДляТеста();
        var календарь = new КалендарьМодель(т.Сессия);
        календарь.Перечитать();
        await календарь.НовыйПлатёжПоКредиткеСоСтражем(Guid.NewGuid(), "Visa", 10, 5000_00);
        Assert.True(календарь.ЕстьНесохранённое);
        календарь.Сохранить();
        Assert.False(календарь.ЕстьНесохранённое);
        Assert.Single(календарь.Правила);
        Assert.NotEmpty(календарь.Предстоящее);
        Assert.True(календарь.Удалить()!.Удалось);
        Assert.False(календарь.ЕстьКарточка);
    }

    [Fact]
    public void ОтчётПоказываетПрошлыйМесяцЦеликомИШагаетНазад()
    {
        using var т = new БазаДляТеста();
        var отчёт = new ОтчётМодель(т.Сессия);
        отчёт.ПоказатьМесяц(new DateOnly(2024, 2, 15));
        Assert.Equal(new DateOnly(2024, 2, 29), отчёт.Отрезок.По);
        отчёт.Назад();
        Assert.Equal(new DateOnly(2024, 1, 1), отчёт.Отрезок.С);
        Assert.True(отчёт.ЭтоМесяц);
    }
}
