using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.VisualTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.ИмпортВыписок;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Разделы;

/// <summary>Сверка счёта с выпиской банка через окно сверки.</summary>
[Collection("Окна")]
public sealed class СверкаТесты : БазаСНабором
{
    private Guid _карта;

    /// <summary>На «Карте» — расход 500 в день <paramref name="дата"/>; окно сверяет с ней выписку из CSV.</summary>
    private СверкаПоВыпискеМодель Окно(КонтекстБазы база, DateOnly дата, string строкиВыписки)
    {
        _карта = база.Счета.Single(с => с.Название == "Карта").Ид;
        var оп = new Операция { Дата = дата, Вид = ВидОперации.Расход };
        база.Add(оп);
        база.Add(new ДвижениеПоСчёту { ОперацияИд = оп.Ид, СчётИд = _карта, ЕдиницаИд = база.Единицы.Single(е => е.Базовая).Ид, Сумма = -50000 });
        база.SaveChanges();
        var выписка = new ЧитательПростойCsv().Прочитать("Дата;Сумма;Описание\n" + строкиВыписки, 2);
        return new СверкаПоВыпискеМодель(база, _карта, "Карта", выписка, "выписка.csv", 2, "₽");
    }

    /// <summary>Окно сверки на экране: одна строка совпала, недостающая — в кучке «в банке есть».</summary>
    [Fact]
    public async Task Выписка_сверяется_со_счётом()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            Application.Current!.Styles.Add(new FluentAvalonia.Styling.FluentAvaloniaTheme());
            using var база = _сессия.СоздатьКонтекст();
            var модель = Окно(база, День, "01.12.2026;-500,00;Магазин\n02.12.2026;-300,00;Кафе\n");
            var окно = new Window { Height = 800, Content = new ДиалогСверкиПоВыписке { DataContext = модель } };
            окно.Show();
            var тексты = окно.GetVisualDescendants().OfType<TextBlock>().Select(т => т.Text).ToList();

            Assert.Single(модель.Совпало);
            Assert.Contains("В банке есть, у вас нет — 1", тексты);
            Assert.Contains("Кафе", тексты);
            Assert.Equal(-30000, модель.Картина.Осталось);
            Assert.False(модель.ЗаписатьСверку());
        }, CancellationToken.None);
    }

    /// <summary>Запись днём раньше банка — «похоже»; «Взять дату банка» сводит её, и сверка записывается.</summary>
    [Fact]
    public void Дата_берётся_из_банка_и_сверка_записывается()
    {
        using var база = _сессия.СоздатьКонтекст();
        var окно = Окно(база, День.AddDays(-1), "01.12.2026;-500,00;Магазин\n");
        var строка = Assert.Single(окно.Кучки.Single(к => к.Заголовок == "Похоже, но не совпало").Строки);

        окно.ВзятьДату(строка);

        Assert.Empty(окно.Кучки);
        Assert.True(окно.Сошлось);
        Assert.Null(окно.Беда);
    }

    /// <summary>Снятая галка разводит пару: строка банка и запись расходятся по кучкам.</summary>
    [Fact]
    public void Снятая_галка_разводит_пару()
    {
        using var база = _сессия.СоздатьКонтекст();
        var окно = Окно(база, День, "01.12.2026;-500,00;Магазин\n");

        окно.Совпало[0].Отмечена = false;

        Assert.Empty(окно.Совпало);
        Assert.Equal(2, окно.Кучки.Count);
    }

    /// <summary>«Где разошлось» называет строки дня разницы; запись без текста пустого имени не даёт.</summary>
    [Fact]
    public void Где_разошлось_без_пустых_имён()
    {
        using var база = _сессия.СоздатьКонтекст();
        var окно = Окно(база, День, "01.12.2026;-950,00;такси\n");

        Assert.EndsWith("(такси).", окно.ГдеРазошлось);
    }
}
