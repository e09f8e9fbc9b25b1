/*
 * Checks the project panel inside the projects section. The data is written first through the
 * services: a project "Дача", one expense line tied to it, and a second one turned into a planned
 * record. A headless window then shows РазделПроектов, and selecting the only project brings up
 * ПанельПроекта, whose buttons are clicked by their content. One test conducts the planned
 * milestone and watches the project total grow. The other follows "Записи в реестре" into the main
 * model's register, filtered to the project.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data;
using CybeRio.Tests.Службы;
using Xunit;

namespace CybeRio.Tests.Разделы;

[Collection("Окна")]
public sealed class ПроектПанельТесты : БазаСНабором
{
    /// <summary>Панель проекта в разделе: строка расхода с проектом — в итоге, плановая запись — вехой; «Провести» переносит её в потраченное.</summary>
    [Fact]
    public async Task Панель_проекта_показывает_план_и_проводит_веху()
    {
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        using (var база = _сессия.СоздатьКонтекст())
        {
            // Создать returns a result whose Запись holds the new project's id.
            var проект = new СлужбаПроектов(база).Создать("Дача").Запись!.Value;
            var карта = база.Счета.Single(с => с.Название == "Карта").Ид;
            var статья = база.Статьи.First(с => с.Название == "Продукты").Ид;
            var операции = new СлужбаОпераций(база);
            // 150000 is spent on the project today.
            операции.ЗаписатьРасход(сегодня, карта, [new СтрокаВвода(статья, 150000, проект)]);
            // A second expense of 400000 is written and at once made planned, so it stays out of
            // the total and becomes a milestone.
            операции.Запланировать(операции.ЗаписатьРасход(сегодня, карта, [new СтрокаВвода(статья, 400000, проект)]).Запись!.Value, true);
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ПроектыМодель(_сессия);
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделПроектов { DataContext = модель } };
            окно.Show();
            // Selecting the row fills Справка; UpdateLayout lets the panel appear before it is
            // looked up.
            модель.Выбранный = модель.Строки.Single();
            окно.UpdateLayout();
            // Only the real expense counts: −150000.
            Assert.Equal(-150000, модель.Строки.Single().Итог);
            var панель = окно.GetLogicalDescendants().OfType<ПанельПроекта>().Single();
            Assert.True(панель.IsEffectivelyVisible);
            // The one milestone is dated today, so it is already due.
            Assert.True(Assert.Single(модель.Справка!.Вехи).ПораПровести);

            // Clicking "Провести" turns the planned record into a real one.
            панель.GetLogicalDescendants().OfType<Button>().Single(к => Equals(к.Content, "Провести"))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Empty(модель.Справка!.Вехи);
            // Spent now includes it: −150000 − 400000 = −550000, and no milestones remain.
            Assert.Equal(-550000, модель.Строки.Single().Итог);
        }, CancellationToken.None);
    }

    /// <summary>«Записи в реестре» панели проекта открывает ленту с записями только этого проекта.</summary>
    [Fact]
    public async Task Записи_в_реестре_ведут_в_ленту_по_проекту()
    {
        using (var база = _сессия.СоздатьКонтекст())
        {
            var проект = new СлужбаПроектов(база).Создать("Дача").Запись!.Value;
            var карта = база.Счета.Single(с => с.Название == "Карта").Ид;
            var статья = база.Статьи.First(с => с.Название == "Продукты").Ид;
            // Two expenses on День: 150000 on the project and 70000 without one.
            new СлужбаОпераций(база).ЗаписатьРасход(День, карта, [new СтрокаВвода(статья, 150000, проект)]);
            new СлужбаОпераций(база).ЗаписатьРасход(День, карта, [new СтрокаВвода(статья, 70000)]);
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            // The main model opens on Проекты; the section view gets its Дела model.
            var модель = new ГлавнаяМодель(_сессия) { Открыт = Раздел.Проекты };
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделПроектов { DataContext = модель.Дела } };
            окно.Show();
            модель.Дела.Выбранный = модель.Дела.Строки.Single();
            окно.UpdateLayout();
            // Clicking the panel's button must switch the main model to the register.
            окно.GetLogicalDescendants().OfType<ПанельПроекта>().Single().GetLogicalDescendants().OfType<Button>()
                .Single(к => Equals(к.Content, "Записи в реестре")).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.True(модель.ЭтоРеестр);
            // Only one operation row remains, the project's 150000; the 70000 line without the
            // project is left out.
            Assert.Equal(150000, Assert.Single(модель.Реестр, с => с.ОперацияИд is not null).РасходСумма);
        }, CancellationToken.None);
    }
}
