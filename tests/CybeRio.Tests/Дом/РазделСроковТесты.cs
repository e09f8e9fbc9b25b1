/*
 * Saves two expiry records through КарточкаСрока and then shows РазделСроков in a headless window.
 * The test checks that both names appear as text blocks and that the heading of the model's
 * Справка is among the visible ones.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Tests.Обмен;
using Xunit;

namespace CybeRio.Tests.Дом;

[Collection("Окна")]
public class РазделСроковТесты
{
    /// <summary>Раздел «Сроки» показывает сроки базы по спискам и справку выбранного.</summary>
    [Fact]
    public async Task Раздел_показывает_сроки_и_справку_выбранного()
    {
        using var т = new БазаДляТеста();
        // Offsets are in days from today: -1 is already past and 200 is ahead, so there is both an
        // expired record and a future one.
        foreach (var (имя, до) in new[] { ("Паспорт", -1), ("Страховка", 200) })
        {
            using var база = т.Сессия.СоздатьКонтекст();
            var карточка = CybeRio.App.ViewModels.КарточкаСрока.Новый(база, null);
            (карточка.Название, карточка.ДействуетДо) = (имя, DateTime.Today.AddDays(до));
            Assert.True(карточка.Сохранить(), карточка.Беда);
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new СрокиМодель(т.Сессия);
            модель.Перечитать();
            // Без темы у списков нет шаблона, и строки не строятся.
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделСроков { DataContext = модель } };
            окно.Show();
            var тексты = окно.GetLogicalDescendants().OfType<TextBlock>().Select(т => т.Text).ToList();
            Assert.Contains("Паспорт", тексты);
            Assert.Contains("Страховка", тексты);
            // Only effectively visible blocks count, so the reference pane must actually be shown,
            // not just be present in the tree.
            Assert.Contains(модель.Справка!.Заголовок, окно.GetLogicalDescendants().OfType<TextBlock>().Where(т => т.IsEffectivelyVisible).Select(т => т.Text));
        }, CancellationToken.None);
    }
}
