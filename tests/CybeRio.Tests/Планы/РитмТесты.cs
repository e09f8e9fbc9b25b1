/*
 * Checks that the Ритм model rebuilds its day map when switched between spending and income, and
 * that its article filter list can turn filtering on. The constructor creates a fresh database in
 * a temporary folder, seeds it two months back, and records one income three days ago and one
 * expense two days ago. Dispose closes the session and deletes the folder, and xUnit builds a new
 * instance for each test.
 */
using CybeRio.App.ViewModels;
using CybeRio.Data;
using CybeRio.Data.Засев;
using CybeRio.Data.Открытие;
using Xunit;

namespace CybeRio.Tests.Планы;

/// <summary>Отчёт «Ритм» (работа 27): карта дней по тратам и доходам, отбор по статье.</summary>
public sealed class РитмТесты : IDisposable
{
    /// <summary>
    /// Computed once; every date in these tests is relative to it.
    /// </summary>
    private static readonly DateOnly Сегодня = DateOnly.FromDateTime(DateTime.Today);
    private readonly string _папка = Directory.CreateTempSubdirectory("ритм-").FullName;
    private readonly СессияБазы _сессия;

    public РитмТесты()
    {
        // The session lives as long as the test instance; the seeding context below is disposed
        // when the constructor ends.
        _сессия = new ОткрывательБазы().Открыть(Path.Combine(_папка, "Дом.дф"),
            new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;
        using var база = _сессия.СоздатьКонтекст();
        new БазовыйНабор().Засеять(new КонтекстЗасева(база, Сегодня.AddMonths(-2)));
        база.SaveChanges();
        var операции = new СлужбаОпераций(база);
        Guid карта = база.Счета.Single(с => с.Название == "Карта").Ид;
        // An income of 500000 three days back and an expense of 30000 two days back fall on
        // different days, so each mode shows a valued cell only on its own day.
        операции.ЗаписатьДоход(Сегодня.AddDays(-3), карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Зарплата").Ид, 500000)]);
        операции.ЗаписатьРасход(Сегодня.AddDays(-2), карта, [new СтрокаВвода(база.Статьи.First(с => с.Название == "Продукты").Ид, 30000)]);
    }

    public void Dispose()
    {
        // The session is closed before the folder is deleted, so the database file is no longer in
        // use.
        _сессия.Dispose();
        Directory.Delete(_папка, true);
    }

    [Fact]
    public void Смена_показа_перечитывает_карту_и_статьи_отбора()
    {
        // Setting Активен in expense mode fills Клетки at once; no filter is set yet.
        var модель = new РитмМодель(_сессия) { ЭтоРасход = true, Активен = true };
        Assert.False(модель.ЕстьОтбор);
        Assert.Contains(модель.Клетки, к => к.Дата == Сегодня.AddDays(-2) && к.Состояние == СостояниеКлетки.СоЗначением);
        // Switching to income must reread the cells: the expense day loses its value and the
        // income day gains one.
        модель.ЭтоДоход = true;
        Assert.Contains(модель.Клетки, к => к.Дата == Сегодня.AddDays(-3) && к.Состояние == СостояниеКлетки.СоЗначением);
        Assert.DoesNotContain(модель.Клетки, к => к.Дата == Сегодня.AddDays(-2) && к.Состояние == СостояниеКлетки.СоЗначением);
        // Picking the entry at index 1 of the filter list must make ЕстьОтбор true.
        модель.СтатьяОтбора = модель.СтатьиОтбора[1];
        Assert.True(модель.ЕстьОтбор);
    }
}
