/*
 * Drives the budget section in three ways. A headless window over БюджетМодель checks that a plan
 * typed into a row and confirmed with Enter is stored and shown in the remainder under the table.
 * СлужбаБюджета runs directly on a freshly seeded database to check that filling plans from past
 * spending skips a folder's unrefined remainder. A second window checks that the custom period
 * switch lets the end date picker set the model's Отрезок. The window tests write their data
 * before the headless session starts, then do all control work inside one Dispatch call.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Засев;
using CybeRio.Data.Открытие;
using CybeRio.Tests.Обмен;
using Xunit;

namespace CybeRio.Tests.Планы;

/// <summary>
/// Tests in the same named xUnit collection run one after another, not in parallel.
/// </summary>
[Collection("Окна")]
public class РазделБюджетаТесты
{
    /// <summary>Бюджет показывает статью строкой; план, набранный в строке с Enter, записывается в базу и входит в итог под таблицей.</summary>
    [Fact]
    public async Task План_в_строке_записывается_по_Enter()
    {
        using var т = new БазаДляТеста();
        // The article is saved in a short-lived context before the model exists, so Перечитать
        // below finds it.
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            база.Add(new Статья { Ид = Guid.NewGuid(), Название = "Еда", Тип = ТипСтатьи.Расход });
            база.SaveChanges();
        }
        // The headless session hosts Avalonia without a screen; every control call below runs
        // inside its Dispatch.
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new БюджетМодель(т.Сессия);
            // The model has no rows until Перечитать loads them from the session.
            модель.Перечитать();
            // The FluentAvalonia theme gives the controls their templates; the section view
            // reaches the model through DataContext.
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделБюджета { DataContext = модель } };
            окно.Show();
            // Exactly one TextBox carries the class "план", the one for the single article; Single
            // fails if the view renders more or none.
            var поле = окно.GetLogicalDescendants().OfType<TextBox>().Single(п => п.Classes.Contains("план"));
            // The field takes an expression: "1000+500" must be stored as 1500.
            поле.Text = "1000+500";
            // Enter is raised as a KeyDown event on the field itself, and that is what commits the
            // typed plan.
            поле.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter, Source = поле });
            // The written plan uses a comma decimal and a non-breaking space as the group
            // separator; replacing that space lets the literal "1 500,00" match.
            Assert.Equal("1 500,00", модель.Строки.Single(с => с.Название == "Еда").ЗаписанныйПлан.Replace('\u00a0', ' '));
            Assert.True(модель.ЕстьПлан);
            // With nothing spent, what is left equals the whole plan, 1 500,00; the line must be
            // visible and must not carry the "минус" class.
            Assert.Contains(окно.GetLogicalDescendants().OfType<TextBlock>(), т => т.Text?.Replace('\u00a0', ' ') == "· останется 1 500,00" && т.IsEffectivelyVisible && !т.Classes.Contains("минус"));
        }, CancellationToken.None);
    }

    /// <summary>«Заполнить из обычного» ставит план статье, но не остатку папки «без уточнения»: план папки считал бы и траты её статей.</summary>
    [Fact]
    public void Заполнить_из_обычного_не_ставит_план_остатку_папки()
    {
        // Each run gets its own temporary folder, deleted in finally even when an assertion fails.
        var папка = Directory.CreateTempSubdirectory("бюджет-").FullName;
        try
        {
            // СоздатьЕслиНет makes the opener create the file; the test relies on Сессия being set
            // and dereferences it with !.
            using var сессия = new ОткрывательБазы().Открыть(Path.Combine(папка, "Дом.дф"), new ПараметрыОткрытия { СоздатьЕслиНет = true }).Сессия!;
            using var база = сессия.СоздатьКонтекст();
            // The current month runs from its first day с to по, the day before the first of next
            // month; a 30-day month gives 1 to 30.
            var сегодня = DateOnly.FromDateTime(DateTime.Today);
            var с = new DateOnly(сегодня.Year, сегодня.Month, 1);
            var по = с.AddMonths(1).AddDays(-1);
            // БазовыйНабор seeds the standard articles and accounts, dated two months back, which
            // supplies "Продукты", "Продукты домой" and "Карта" looked up by name below.
            new БазовыйНабор().Засеять(new КонтекстЗасева(база, с.AddMonths(-2)));
            база.SaveChanges();
            Guid продукты = база.Статьи.Single(х => х.Название == "Продукты").Ид;
            Guid домой = база.Статьи.Single(х => х.Название == "Продукты домой").Ид;
            Guid карта = база.Счета.Single(х => х.Название == "Карта").Ид;
            var операции = new СлужбаОпераций(база);
            // Last month has 300000 on "Продукты" itself and 100000 on "Продукты домой"; this
            // month has 50000 on "Продукты". Only last month is a past period below.
            операции.ЗаписатьРасход(с.AddMonths(-1).AddDays(4), карта, [new СтрокаВвода(продукты, 300000)]);
            операции.ЗаписатьРасход(с.AddMonths(-1).AddDays(5), карта, [new СтрокаВвода(домой, 100000)]);
            операции.ЗаписатьРасход(с, карта, [new СтрокаВвода(продукты, 50000)]);
            var служба = new СлужбаБюджета(база);
            // The chosen composition holds only "Продукты домой"; the second list is empty.
            служба.ВыбратьСостав([домой], []);
            (DateOnly, DateOnly)[] прошлые = [(с.AddMonths(-1), с.AddDays(-1))];
            // Plans are filled from the current period's view, then the view is built again to
            // read the total back.
            служба.ЗаполнитьИзОбычного(служба.Показать(с, по, прошлые, сегодня));
            // Only "Продукты домой" got a plan, its 100000 from last month; had the remainder of
            // "Продукты" also received a plan, the total would be larger.
            Assert.Equal(100000, служба.Показать(с, по, прошлые, сегодня).ПланВсего);
        }
        finally
        {
            // The session and context are already disposed here, since their using scope ends with
            // the try block.
            Directory.Delete(папка, true);
        }
    }

    /// <summary>«Свой» отрезок: переключатель открывает даты, дата конца из поля становится концом отрезка.</summary>
    [Fact]
    public async Task Свой_отрезок_задаётся_датами_в_разделе()
    {
        using var т = new БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            // This database has no articles added, so the section opens on its default period.
            var модель = new БюджетМодель(т.Сессия);
            модель.Перечитать();
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = new РазделБюджета { DataContext = модель } };
            окно.Show();
            // Checking the "Свой" radio button must switch the model into custom-period mode
            // through the binding.
            окно.GetLogicalDescendants().OfType<RadioButton>().Single(р => (string?)р.Content == "Свой").IsChecked = true;
            Assert.True(модель.ЭтоСвой);
            // The last CalendarDatePicker in the section is taken as the end date; it must be
            // visible once custom mode is on.
            var по = окно.GetLogicalDescendants().OfType<CalendarDatePicker>().Last();
            Assert.True(по.IsEffectivelyVisible);
            // An end 40 days after the current start is chosen.
            var конец = модель.Отрезок.С.AddDays(40);
            // The picker takes a DateTime at midnight; the model must turn it back into the
            // DateOnly end of Отрезок.
            по.SelectedDate = конец.ToDateTime(TimeOnly.MinValue);
            Assert.Equal(конец, модель.Отрезок.По);
        }, CancellationToken.None);
    }
}
