/*
 * Covers the program's view settings and taking data from another database. The view tests apply
 * МастерВида to a ГлавнаяМодель, then build a second ГлавнаяМодель over the same session. That
 * shows the choice was stored in the database and did not just stay in the first model. The
 * transfer test uses two independent test databases: a check finds what one lacks, applying copies
 * it, and a second check comes out empty.
 */
using Avalonia;
using Avalonia.Headless;
using CybeRio.App.ViewModels;
using CybeRio.Core.Сущности;
using CybeRio.Data.Унификация;
using CybeRio.Tests.Обмен;
using Xunit;

namespace CybeRio.Tests.Программа;

/// <summary>
/// Shares the window collection, so its headless sessions never overlap with other window tests.
/// </summary>
[Collection("Окна")]
public class ВидИОбслуживаниеТесты
{
    /// <summary>Вид «просто» и гараж, применённые мастером вида, читает из базы новая модель главного окна.</summary>
    [Fact]
    public async Task Вид_программы_сохраняется_в_базе()
    {
        using var т = new БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            // Simple view and garage mode are set on the wizard; nothing is stored until
            // Применить.
            var мастер = new МастерВида(new ГлавнаяМодель(т.Сессия)) { ЭтоПросто = true, Гараж = true };
            мастер.Применить();
            // A new model reads these settings from the database, so its values show what
            // Применить saved.
            var заново = new ГлавнаяМодель(т.Сессия);
            Assert.True(заново.ВидПросто);
            Assert.True(заново.РежимГаража);
            // In simple view the articles section is not offered.
            Assert.False(заново.РазделЕсть(Раздел.Статьи));
            // A wizard built over the reloaded model must start with the stored simple view.
            Assert.True(new МастерВида(заново).ЭтоПросто);
        }, CancellationToken.None);
    }

    /// <summary>«Только квартира» уводит с главной на раздел рельсы, и программа открывается там, где велит «С чего начинать» (реестр).</summary>
    [Fact]
    public async Task Только_квартира_открывает_раздел_рельсы()
    {
        using var т = new БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var главная = new ГлавнаяМодель(т.Сессия);
            // A fresh database opens on the main page.
            Assert.Equal(Раздел.Главная, главная.Открыт);
            // Applying the flat-only choice moves the already open model to the Квартира section.
            new МастерВида(главная) { ЭтоКвартира = true }.Применить();
            Assert.Equal(Раздел.Квартира, главная.Открыт);
            // A new model over the same session opens on Реестр, the start page stored with that
            // choice.
            Assert.Equal(Раздел.Реестр, new ГлавнаяМодель(т.Сессия).Открыт);
        }, CancellationToken.None);
    }

    /// <summary>«Взять из другой базы»: сверка находит недостающий счёт, перенос добавляет его, повторная сверка пуста.</summary>
    [Fact]
    public void Недостающий_счёт_берётся_из_другой_базы()
    {
        using var своя = new БазаДляТеста();
        using var чужая = new БазаДляТеста();
        using (var к = чужая.Сессия.СоздатьКонтекст())
        {
            // The account is added only to the other database, using that database's base unit.
            к.Счета.Add(new Счёт { Ид = Guid.NewGuid(), Название = "Копилка", ЕдиницаИд = к.Единицы.First(е => е.Базовая).Ид });
            к.SaveChanges();
        }
        // в receives, из is the source.
        using var в = своя.Сессия.СоздатьКонтекст();
        using var из = чужая.Сессия.СоздатьКонтекст();
        // The other database has exactly one account that this one lacks.
        Assert.Single(ПеренятьИзБазы.Сверить(в, из).НедостающиеСчета);
        // A default ВыборПереноса copies the missing account, and the report counts one added.
        Assert.Equal(1, ПеренятьИзБазы.Применить(в, из, new ВыборПереноса()).СчетовДобавлено);
        Assert.Contains(в.Счета, с => с.Название == "Копилка");
        // After the transfer nothing is missing, so a repeat check is empty.
        Assert.True(ПеренятьИзБазы.Сверить(в, из).Пусто);
    }
}
