using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Выгрузка;
using CybeRio.Data.Повторения;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Планы;

/// <summary>Календарь и .ics (работа 32), итоги месяца (33), вклады (29), сценарии (31).</summary>
[Collection("Окна")]
public sealed class КалендарьВкладыИтогиТесты : БазаСНабором
{
    private static Guid Счёт(КонтекстБазы база, string имя) => база.Счета.Single(с => с.Название == имя).Ид;
    private static Guid Статья(КонтекстБазы база, string имя) => база.Статьи.First(с => с.Название == имя).Ид;

    [Fact]
    public async Task Регулярный_платёж_виден_в_разделе_и_выгружается_в_ics_событием_на_каждую_дату()
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            база.Повторения.Add(new Повторение
            {
                Название = "Аренда", Вид = ВидОперации.Расход, Расписание = ВидРасписания.Ежемесячно, ДеньМесяца = 5,
                ДатаНачала = new DateOnly(2027, 1, 1), СчётИд = Счёт(база, "Карта"), СтатьяИд = Статья(база, "Аренда"), Сумма = 40000,
            });
            база.SaveChanges();
            new СлужбаПовторений(база).Довести(DateOnly.FromDateTime(DateTime.Today));
            var события = ВыгрузкаКалендаря.Собрать(база, new ПараметрыКалендаря { С = new DateOnly(2027, 1, 1), По = new DateOnly(2027, 3, 31), Планы = true });
            var текст = ВыгрузкаКалендаря.Ics(события, "CybeRio — Дом", DateTimeOffset.Now);
            Assert.Equal(3, текст.Split("BEGIN:VEVENT").Length - 1);
            Assert.Contains("DTSTART;VALUE=DATE:20270205", текст);
            Assert.Contains("Аренда", текст);
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new КалендарьМодель(_сессия);
            модель.Перечитать();
            var раздел = new РазделКалендаря { DataContext = модель };
            new Window { Content = раздел }.Show();
            var список = раздел.GetLogicalDescendants().OfType<ListBox>().Single(с => с.Name == "СписокПравил");
            Assert.Equal("Аренда", Assert.IsType<Повторение>(Assert.Single(список.Items)).Название);
        }, CancellationToken.None);
    }

    /// <summary>«Повторять…» в меню записи ленты: запись становится правилом в её число месяца, календарь даёт его сроки.</summary>
    [Fact]
    public void Повторять_запись_заводит_ежемесячное_правило_и_его_сроки_в_предстоящем()
    {
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var дата = new DateOnly(сегодня.Year, сегодня.Month, 10).AddMonths(-1);
        Guid? правило;
        using (var база = _сессия.СоздатьКонтекст())
        {
            var запись = new СлужбаОпераций(база).ЗаписатьРасход(дата, Счёт(база, "Карта"), [new СтрокаВвода(Статья(база, "Интернет"), 60000)]).Запись!.Value;
            Assert.Null(new СлужбаПовторений(база).ДваСчёта(запись));
            правило = new СлужбаПовторений(база).ИзЗаписи(запись, сегодня).Запись;
        }
        var модель = new КалендарьМодель(_сессия);
        модель.Перечитать(правило);
        Assert.Equal("Интернет", модель.Название);
        Assert.Equal(Enumerable.Range(1, 4).Select(м => дата.AddMonths(м)).Where(д => д >= сегодня && д <= сегодня.AddMonths(3)),
            модель.Предстоящее.Select(с => с.Дата));
        Assert.All(модель.Предстоящее, с => Assert.Equal(60000, с.Сумма));
    }

    /// <summary>«Показать в ленте» проведённой записи после сегодня (платёж по кредиту): лента встаёт на неё в группе «Вперёд».</summary>
    [Fact]
    public async Task Проведённая_запись_после_сегодня_показывается_в_ленте()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            Guid карта, запись;
            using (var база = _сессия.СоздатьКонтекст())
            {
                карта = Счёт(база, "Карта");
                запись = new СлужбаОпераций(база).ЗаписатьРасход(DateOnly.FromDateTime(DateTime.Today).AddDays(10), карта,
                    [new СтрокаВвода(Статья(база, "Интернет"), 60000)]).Запись!.Value;
            }
            var модель = new ГлавнаяМодель(_сессия);
            Assert.True(модель.ПоказатьЗаписьСчётаВЛенте(карта, запись));
            Assert.Equal(запись, модель.Выбранная?.ОперацияИд);
        }, CancellationToken.None);
    }

    /// <summary>Сетка месяца: дни правила и напоминание о платеже; правило сценария считает строки сценария
    /// (в .ics и в «Предстоящем»); правило правится в карточке и удаляется.</summary>
    [Fact]
    public void Сетка_месяца_правка_и_удаление_правила_сценария()
    {
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var месяц = new DateOnly(сегодня.Year, сегодня.Month, 1).AddMonths(1);
        var правило = new Повторение { Название = "Получка", ДеньМесяца = 10, ДатаНачала = месяц };
        using (var база = _сессия.СоздатьКонтекст())
        {
            var сценарий = new Сценарий { Название = "Получка" };
            база.Сценарии.Add(сценарий);
            база.СтрокиСценариев.AddRange(
                new СтрокаСценария { СценарийИд = сценарий.Ид, Вид = ВидОперации.Доход, СчётИд = Счёт(база, "Карта"), СтатьяИд = Статья(база, "Зарплата"), СуммаФормула = "50000" },
                new СтрокаСценария { СценарийИд = сценарий.Ид, Порядок = 1, Вид = ВидОперации.Расход, СчётИд = Счёт(база, "Карта"), СтатьяИд = Статья(база, "Интернет"), СуммаФормула = "700" });
            правило.СценарийИд = сценарий.Ид;
            база.Повторения.Add(правило);
            база.Сроки.Add(new CybeRio.Core.Сущности.Срок { Название = "Свет", Вид = ВидСрока.Напоминание, ДействуетДо = месяц.AddDays(19), КаждыеМесяцев = 1 });
            база.SaveChanges();
            var события = ВыгрузкаКалендаря.Собрать(база, new ПараметрыКалендаря { С = месяц, По = месяц.AddDays(27), Планы = true });
            Assert.EndsWith("Получка (2 записи)", Assert.Single(события).Заголовок);
        }
        var модель = new КалендарьМодель(_сессия);
        модель.Листать(1);
        модель.Перечитать(правило.Ид);
        Assert.Equal("Получка", модель.ДниСетки.Single(д => д.Дата == месяц.AddDays(9)).ПланПодсказка);
        Assert.Equal("Свет", модель.ДниСетки.Single(д => д.Дата == месяц.AddDays(19)).СрокПодпись);
        модель.День = "12";
        модель.Сохранить();
        Assert.Equal("Получка", модель.ДниСетки.Single(д => д.Дата == месяц.AddDays(11)).ПланПодсказка);
        Assert.True(модель.Удалить()!.Удалось);
        Assert.Empty(модель.Правила);
        модель.Листать(1);
        Assert.Equal("Свет", модель.ДниСетки.Single(д => д.Дата == месяц.AddMonths(1).AddDays(19)).СрокПодпись);
    }

    /// <summary>«Повторять» сценария открывает в календаре новое правило этого сценария.</summary>
    [Fact]
    public async Task Повторять_сценарий_открывает_в_календаре_новое_правило()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var главная = new ГлавнаяМодель(_сессия);
            главная.Сценарии.Новый();
            главная.Сценарии.Повторять();
            Assert.True(главная.Календарь.ЭтоНовое);
            Assert.Equal("Новый сценарий", главная.Календарь.Название);
            главная.Календарь.Сохранить();
            Assert.NotEmpty(главная.Календарь.Предстоящее);
        }, CancellationToken.None);
    }

    /// <summary>Правка кредита, вкладов, тегов и новые курсы тут же перечитывают открытые «Счета».</summary>
    [Fact]
    public async Task Правки_в_других_разделах_перечитывают_открытые_счета()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГлавнаяМодель(_сессия) { Открыт = Раздел.Счета };
            var было = модель.Справочник.Подсчётов;
            модель.Кредиты.ПослеПересчёта();
            модель.Вклады.ПослеИзменения!();
            модель.Теги.ПослеИзменения!();
            модель.Справочники.КурсыОбновлены!();
            Assert.Equal(было + 4, модель.Справочник.Подсчётов);
        }, CancellationToken.None);
    }

    /// <summary>Календарь спрашивает, прежде чем бросить правленую карточку: пока вопрос открыт, карточка цела.</summary>
    [Fact]
    public async Task Новое_правило_поверх_правленой_карточки_спрашивает()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГлавнаяМодель(_сессия);
            new Window { Content = new РазделКалендаря { DataContext = модель.Календарь } }.Show();
            модель.Сценарии.Новый();
            модель.Сценарии.Повторять();
            модель.Календарь.Название = "Аренда";
            модель.Сценарии.Повторять();
            Assert.NotNull(модель.Календарь.Страж);
            Assert.Equal("Аренда", модель.Календарь.Название);
        }, CancellationToken.None);
    }

    [Fact]
    public void Итоги_месяца_считают_приход_и_расход_месяца()
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            var операции = new СлужбаОпераций(база);
            операции.ЗаписатьДоход(День.AddDays(2), Счёт(база, "Карта"), [new СтрокаВвода(Статья(база, "Зарплата"), 100000)]);
            операции.ЗаписатьРасход(День.AddDays(3), Счёт(база, "Карта"), [new СтрокаВвода(Статья(база, "Продукты"), 130000)]);
        }
        var итоги = new ИтогиМесяцаМодель(_сессия, День.AddDays(10), День.AddMonths(1));
        Assert.Equal(("1\u00a0000 ₽", "1\u00a0300 ₽", "−300 ₽"), (итоги.Пришло, итоги.Ушло, итоги.Осталось));
        Assert.True(итоги.ОсталосьМинус);
    }

    /// <summary>Ставка в карточке счёта заводит правило процентов и его плановые доходы; снятая ставка их убирает.</summary>
    [Fact]
    public void Ставка_счёта_заводит_плановые_проценты_а_снятая_убирает()
    {
        using var база = _сессия.СоздатьКонтекст();
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        var карта = Счёт(база, "Карта");
        new СлужбаОпераций(база).ЗаписатьДоход(сегодня.AddYears(-1), карта, [new СтрокаВвода(Статья(база, "Зарплата"), 100000000)]);
        var счета = new СлужбаСчетов(база);
        Assert.True(счета.ОформитьСтавку(карта, 1200, 1, null, null, null).Удалось);
        var правило = база.Повторения.Single(п => п.СтавкаСчётаИд == карта);
        var плановые = база.Операции.Where(о => о.ПовторениеИд == правило.Ид).SelectMany(о => о.Движения).ToList();
        Assert.NotEmpty(плановые);
        Assert.All(плановые, д => Assert.True(д.СчётИд == карта && д.Сумма > 0));
        счета.ОформитьСтавку(карта, null, null, null, null, null);
        Assert.False(база.Операции.Any(о => о.ПовторениеИд == правило.Ид && !о.Подтверждена && о.Дата >= сегодня));
    }

    [Fact]
    public async Task Открытый_вклад_виден_в_разделе_а_нулевая_сумма_не_открывает()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            using (var база = _сессия.СоздатьКонтекст())
            {
                var вклад = new ВкладМодель(база, День) { Название = "Вклад Сбер", Сумма = "0", Месяцев = "6", Ставка = "16" };
                вклад.Источник.ВстатьНаЗаписанный(Счёт(база, "Карта"));
                Assert.Null(вклад.Открыть());
                Assert.StartsWith("Сколько кладёте", вклад.Беда);
                var диалог = new ДиалогВклада { DataContext = вклад };
                new Window { Content = диалог }.Show();
                Assert.Contains(диалог.GetLogicalDescendants().OfType<TextBlock>(), т => т.Text == вклад.Беда && т.IsVisible);
                вклад.Сумма = "300000";
                Assert.NotNull(вклад.Открыть());
                Assert.False(база.Повторения.Any(п => п.СтавкаСчётаИд != null));
            }
            var модель = new ВкладыМодель(_сессия, () => День);
            модель.Перечитать();
            var раздел = new РазделВкладов { DataContext = модель };
            new Window { Content = раздел }.Show();
            var таблица = раздел.GetLogicalDescendants().OfType<ListBox>().Single(с => с.Name == "ТаблицаВкладов");
            var строка = Assert.IsType<СтрокаВклада>(Assert.Single(таблица.Items));
            Assert.Equal(("Вклад Сбер", "16 %"), (строка.Название, строка.Ставка));
        }, CancellationToken.None);
    }

    /// <summary>«Вклад, кредит» в «Счетах» предлагает оба мастера; «▸» у вклада в «Отчётах» ведёт к его счёту.</summary>
    [Fact]
    public async Task Мастера_вклада_и_кредита_в_счетах_и_вклад_ведёт_к_счёту()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГлавнаяМодель(_сессия);
            var счета = new РазделСчетов { DataContext = модель.Справочник };
            new Window { Content = счета }.Show();
            var кнопка = счета.GetLogicalDescendants().OfType<Button>().Single(к => (string?)к.Content == "Вклад, кредит");
            Assert.Equal(["Вклад…", "Кредит…"], ((MenuFlyout)кнопка.Flyout!).Items.Cast<MenuItem>().Select(п => (string?)п.Header));
            using (var база = _сессия.СоздатьКонтекст())
            {
                var вклад = new ВкладМодель(база) { Название = "Вклад Сбер", Сумма = "300000", Ставка = "16" };
                вклад.Источник.ВстатьНаЗаписанный(Счёт(база, "Карта"));
                Assert.NotNull(вклад.Открыть());
            }
            модель.Открыт = Раздел.Отчёты;
            модель.Вклады.Перечитать();
            модель.Вклады.Открыть(модель.Вклады.Вклады.Single());
            Assert.Equal(Раздел.Счета, модель.Открыт);
            Assert.Equal("Вклад Сбер", модель.Справочник.Выбранный?.Название);
        }, CancellationToken.None);
    }

    [Fact]
    public async Task Сценарий_без_названия_не_пишется_и_раздел_говорит_почему()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new СценарииМодель(_сессия);
            var раздел = new РазделСценариев { DataContext = модель };
            new Window { Content = раздел }.Show();
            модель.Новый();
            модель.Название = "";
            Assert.False(модель.Сохранить());
            Assert.Contains(раздел.GetLogicalDescendants().OfType<TextBlock>(), т => т.Text == модель.Беда && т.IsVisible && модель.Беда.Length > 0);
        }, CancellationToken.None);
    }
}
