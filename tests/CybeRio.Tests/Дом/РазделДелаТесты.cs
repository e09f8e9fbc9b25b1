/*
 * Drives the «Дело» section both through its view model and in a headless Avalonia window. Items
 * made by a service or by a card become rows of ДелоМодель after Перечитать, and archiving removes
 * the selected item. A purchase deal gives an item stock, and a sale price makes the summary
 * mention markup. Windows carry the FluentAvalonia theme, and all control work runs inside
 * сеанс.Dispatch.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data;
using CybeRio.Tests.Обмен;
using Xunit;

namespace CybeRio.Tests.Дом;

/// <summary>
/// Tests in one xUnit collection run one after another, so window tests never run side by side.
/// </summary>
[Collection("Окна")]
public class РазделДелаТесты
{
    /// <summary>Раздел «Дело» показывает товары базы строками; кнопка архива убирает выбранный из списка.</summary>
    [Fact]
    public async Task Раздел_показывает_товары_и_убирает_в_архив()
    {
        // The context that creates the items is disposed before the model reads them through the
        // session.
        using var т = new БазаДляТеста();
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            new СлужбаТоваров(база).Создать("Мыло");
            new СлужбаТоваров(база).Создать("Сода");
        }
        // The headless session hosts an Avalonia application without a display; controls are used
        // only on its dispatcher.
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ДелоМодель(т.Сессия);
            модель.Перечитать();
            // Без темы у списка нет шаблона, и строки не строятся.
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделДела { DataContext = модель } };
            окно.Show();
            // Row text is gathered from the list's logical descendants and filtered to the two
            // names, so other text blocks do not interfere.
            var список = окно.GetLogicalDescendants().OfType<ListBox>().Single(с => с.Name == "Товары");
            string[] Названия() => список.GetLogicalDescendants().OfType<TextBlock>().Select(т => т.Text ?? "")
                .Where(н => н is "Мыло" or "Сода").ToArray();
            Assert.Equal(["Мыло", "Сода"], Названия());

            // Selection goes through the model, while the click is raised on the real button, so
            // the command bound in the view does the archiving.
            модель.Выбранный = модель.Строки.Single(у => у.Название == "Мыло");
            окно.GetLogicalDescendants().OfType<Button>().Single(к => Equals(к.Content, "В архив"))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Layout is refreshed so the rebuilt rows are counted.
            окно.UpdateLayout();
            Assert.Equal(["Сода"], Названия());
        }, CancellationToken.None);
    }

    /// <summary>Товар, записанный карточкой, встаёт в список раздела; закупка карточкой сделки даёт ему остаток.</summary>
    [Fact]
    public void Карточки_товара_и_сделки_доходят_до_раздела()
    {
        using var т = new БазаДляТеста();
        using var база = т.Сессия.СоздатьКонтекст();
        // With null as the second argument the card makes a new item; after saving, its stock is
        // 0.
        var товар = КарточкаТовара.Новый(база, null);
        товар.Название = "Мыло";
        Assert.True(товар.Сохранить(), товар.Беда);
        var модель = new ДелоМодель(т.Сессия);
        модель.Перечитать();
        Assert.Equal(0m, модель.Строки.Single(у => у.Название == "Мыло").Остаток);

        // A cash account and an expense article give the purchase deal for the saved item
        // somewhere to book it.
        var счёт = ВыборСчёта.Завести(база, "Касса", out _)!;
        var статья = ВыборСтатьи.ЗавестиИлиОживить(база, "Закупка", CybeRio.Core.ТипСтатьи.Расход, out _, out _)!;
        var сделка = КарточкаСделки.Новая(база, ВидСделки.Закупка, товар.Записан);
        сделка.Счёт.ВстатьНа(счёт.Ид);
        сделка.Статья.ВстатьНа(статья.Ид);
        (сделка.Строки[0].Штуки, сделка.Строки[0].Сумма) = ("4", "100");
        // Quantity and sum are set as text, as typed in the card. Buying 4 pieces for 100 raises
        // stock to 4 after Перечитать.
        Assert.True(сделка.Сохранить(), сделка.Беда);
        модель.Перечитать();
        Assert.Equal(4m, модель.Строки.Single(у => у.Название == "Мыло").Остаток);
    }

    /// <summary>Товар с ценой продажи и остатком: колонка «по прайсу» видна, итог раздела называет наценку в остатке.</summary>
    [Fact]
    public void Прайс_товара_с_остатком_виден_в_итоге()
    {
        // Buying 10 pieces for 1500 makes the cost 150 each against a sale price of 300. So
        // ЕстьПрайс is true and the summary names the markup in stock.
        using var т = new БазаДляТеста();
        using var база = т.Сессия.СоздатьКонтекст();
        var товар = КарточкаТовара.Новый(база, null);
        (товар.Название, товар.ЦенаПродажи) = ("Свеча", "300");
        Assert.True(товар.Сохранить(), товар.Беда);
        var счёт = ВыборСчёта.Завести(база, "Касса", out _)!;
        var статья = ВыборСтатьи.ЗавестиИлиОживить(база, "Закупка", CybeRio.Core.ТипСтатьи.Расход, out _, out _)!;
        var сделка = КарточкаСделки.Новая(база, ВидСделки.Закупка, товар.Записан);
        сделка.Счёт.ВстатьНа(счёт.Ид);
        сделка.Статья.ВстатьНа(статья.Ид);
        (сделка.Строки[0].Штуки, сделка.Строки[0].Сумма) = ("10", "1500");
        Assert.True(сделка.Сохранить(), сделка.Беда);
        var модель = new ДелоМодель(т.Сессия);
        модель.Перечитать();
        Assert.True(модель.ЕстьПрайс);
        Assert.Contains("наценка в остатке", модель.Итог);
    }
}
