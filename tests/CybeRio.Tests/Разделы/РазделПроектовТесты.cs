/*
 * Tests for the projects section. One test seeds two projects into a fresh temporary base and
 * shows РазделПроектов in a headless Avalonia window bound to ПроектыМодель. It reads names from
 * the ТекстСПоиском items of the "Дерево" list, then clicks the button labelled "Удалить". The
 * other test checks that collapsing a branch with Переключить carries over to a second
 * ПроектыМодель built over the same session.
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

namespace CybeRio.Tests.Разделы;

[Collection("Окна")]
public class РазделПроектовТесты
{
    /// <summary>Раздел «Проекты» через ПроектыМодель показывает проекты базы; «Удалить» убирает выбранный.</summary>
    [Fact]
    public async Task Раздел_показывает_проекты_и_удаляет_выбранный()
    {
        using var т = new БазаДляТеста();
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            new СлужбаПроектов(база).Создать("Дача");
            new СлужбаПроектов(база).Создать("Ремонт");
        }
        // All control work must run inside Dispatch on the headless session's thread.
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ПроектыМодель(т.Сессия);
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделПроектов { DataContext = модель } };
            окно.Show();
            var дерево = окно.GetLogicalDescendants().OfType<ListBox>().Single(с => с.Name == "Дерево");
            // The names are re-read on each call, so the second assertion sees the tree as it is
            // after the deletion.
            string[] Названия() => дерево.GetLogicalDescendants().OfType<ТекстСПоиском>().Select(т => т.Что ?? "").ToArray();
            Assert.Equal(["Дача", "Ремонт"], Названия());

            // Setting Выбранный directly picks the row that "Удалить" acts on, without a click in
            // the tree.
            модель.Выбранный = модель.Строки.Single(у => у.Название == "Дача");
            окно.GetLogicalDescendants().OfType<Button>()
                .Single(к => к.GetLogicalDescendants().OfType<TextBlock>().Any(т => т.Text == "Удалить"))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            окно.UpdateLayout();
            Assert.Equal(["Ремонт"], Названия());
        }, CancellationToken.None);
    }

    /// <summary>Проекты: свёрнутая ветка остаётся свёрнутой, когда раздел создают заново над той же базой.</summary>
    [Fact]
    public void Свёрнутая_ветка_проектов_помнится_в_новой_модели()
    {
        using var т = new БазаДляТеста();
        using (var база = т.Сессия.СоздатьКонтекст())
            new СлужбаПроектов(база).Создать("Кухня", new СлужбаПроектов(база).Создать("Дом").Запись);
        var модель = new ПроектыМодель(т.Сессия);
        модель.Переключить(модель.Строки.Single(у => у.Название == "Дом"));
        // A fresh model must already hide "Кухня", so the collapsed state outlives the model
        // instance that set it.
        Assert.DoesNotContain(new ПроектыМодель(т.Сессия).Строки, у => у.Название == "Кухня");
    }
}
