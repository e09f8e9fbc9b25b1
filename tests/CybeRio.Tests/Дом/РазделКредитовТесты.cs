/*
 * Opens a loan through СлужбаКредитов and then checks the credits tab in a headless window. Both
 * tests use the same setup: one money account filling both account slots, and an annuity of
 * 120_000_00 minor units with 12 payments, the first a month after issue. КредитыМодель gets a
 * delegate for the current day, so the schedule does not depend on when the test runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Кредиты;
using CybeRio.Tests.Обмен;
using Xunit;

namespace CybeRio.Tests.Дом;

[Collection("Окна")]
public class РазделКредитовТесты
{
    /// <summary>Вкладка «Кредиты» показывает название выбранного кредита и его график строками.</summary>
    [Fact]
    public async Task Вкладка_показывает_график_кредита()
    {
        using var т = new БазаДляТеста();
        var выдан = new DateOnly(2026, 1, 15);
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            var карта = new СлужбаСчетов(база).Создать("Карта", база.Единицы.Single().Ид, ВидСчёта.Деньги).Запись!.Value;
            // An empty Возражения means the loan was accepted as given.
            Assert.Empty(new СлужбаКредитов(база).Открыть(new ДанныеКредита("Сбер", new ПараметрыКредита(120_000_00L, 12m, выдан,
                выдан.AddMonths(1), 12, ВидПлатежа.Аннуитетный), карта, карта, null, true, null, false, null, null, null), new(2026, 4, 20)).Возражения);
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            // The delegate fixes "today" for the model; Активен is set before the model is bound
            // to the view.
            var модель = new КредитыМодель(т.Сессия, () => new DateOnly(2026, 5, 20)) { Активен = true };
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделКредитов { DataContext = модель } };
            окно.Show();
            Assert.Contains(окно.GetLogicalDescendants().OfType<TextBlock>(), т => т.Text == "Сбер");
            var график = окно.GetLogicalDescendants().OfType<ListBox>().Single(с => с.Name == "График");
            // There are 13 list items for 12 payments, so the schedule holds one row beyond the
            // payments.
            Assert.Equal(13, график.ItemCount);
        }, CancellationToken.None);
    }

    /// <summary>Правый щелчок по графику открывает меню строки с пунктами: у темы нет шаблона ContextMenu,
    /// и меню на нём вставало пустым окном.</summary>
    [Fact]
    public async Task Меню_строки_графика_открывается_с_пунктами()
    {
        // Same loan as above, opened without checking objections.
        using var т = new БазаДляТеста();
        var выдан = new DateOnly(2026, 1, 15);
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            var карта = new СлужбаСчетов(база).Создать("Карта", база.Единицы.Single().Ид, ВидСчёта.Деньги).Запись!.Value;
            new СлужбаКредитов(база).Открыть(new ДанныеКредита("Сбер", new ПараметрыКредита(120_000_00L, 12m, выдан,
                выдан.AddMonths(1), 12, ВидПлатежа.Аннуитетный), карта, карта, null, true, null, false, null, null, null), new(2026, 4, 20));
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new КредитыМодель(т.Сессия, () => new DateOnly(2026, 5, 20)) { Активен = true };
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделКредитов { DataContext = модель } };
            окно.Show();
            // Picks the first row that can be opened and is not a service row, so the menu offers
            // that row's actions.
            модель.ВыбраннаяСтрока = модель.Строки.First(с => с.МожноОткрыть && !с.Служебная);
            var график = окно.GetLogicalDescendants().OfType<ListBox>().Single(с => с.Name == "График");
            // Raising ContextRequested and then running pending dispatcher jobs opens the flyout
            // as a right click would. A positive item width shows the item was actually laid out.
            график.RaiseEvent(new Avalonia.Input.ContextRequestedEventArgs());
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            var открыть = ((MenuFlyout)график.ContextFlyout!).Items.OfType<MenuItem>().First();
            Assert.Equal("Открыть платёж…", открыть.Header);
            Assert.True(открыть.Bounds.Width > 0);
        }, CancellationToken.None);
    }
}
