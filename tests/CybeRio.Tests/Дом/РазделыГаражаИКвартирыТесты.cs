/*
 * Headless UI tests for the garage and apartment sections. Each test seeds a test database through
 * the service classes in a context that is closed before the UI reads it. It then builds the
 * section's view model, shows its view in a themed window, and compares the visible names before
 * and after the archive button is clicked. Every window test runs its body inside `Dispatch`, so
 * controls are created and driven on the headless UI thread. The last test drives the meter card's
 * new-unit flow directly on its model, without a window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Tests.Обмен;
using Xunit;

namespace CybeRio.Tests.Дом;

/// <summary>
/// xUnit runs the tests of one collection one at a time, so these window tests never overlap with
/// other classes in the "Окна" collection.
/// </summary>
[Collection("Окна")]
public class РазделыГаражаИКвартирыТесты
{
    /// <summary>Окно с темой (без неё у списков нет шаблонов) и названия из данного набора, что видны в разделе.</summary>
    private static string[] Видно(Window окно, params string[] названия) =>
        окно.GetLogicalDescendants().OfType<TextBlock>().Where(т => т.IsEffectivelyVisible)
            .Select(т => т.Text ?? "").Where(названия.Contains).Distinct().Order().ToArray();

    /// <summary>
    /// Wraps a section in a window that has the FluentAvalonia theme, and shows it so layout runs
    /// and `IsEffectivelyVisible` reflects the live tree.
    /// </summary>
    private static Window Показать(Control раздел)
    {
        var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = раздел };
        окно.Show();
        return окно;
    }

    /// <summary>Гараж показывает машины базы; «В архив» убирает выбранную из списка.</summary>
    [Fact]
    public async Task Гараж_показывает_машины_и_убирает_в_архив()
    {
        // Both cars are written through `СлужбаГаража` in a context that is disposed before the
        // headless session starts, so the model reads them fresh through the session.
        using var т = new БазаДляТеста();
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            new СлужбаГаража(база).Создать(new ДанныеМашины("Лада"));
            new СлужбаГаража(база).Создать(new ДанныеМашины("Газель"));
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГаражМодель(т.Сессия);
            // `Перечитать` loads the rows from the base seeded above before the view binds to
            // `Строки`.
            модель.Перечитать();
            var окно = Показать(new РазделГаража { DataContext = модель });
            // `Видно` sorts its result, so the expected order is alphabetical and does not depend
            // on the order of the list.
            Assert.Equal(["Газель", "Лада"], Видно(окно, "Газель", "Лада"));

            // Selection is set on the model, and the click is raised as a routed event on the
            // single button whose content is "В архив"; `Single` fails if that caption is missing
            // or repeated.
            модель.Выбранная = модель.Строки.Single(м => м.Название == "Лада");
            окно.GetLogicalDescendants().OfType<Button>().Single(к => Equals(к.Content, "В архив"))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Layout has to be updated so the archived car's text block has left the tree before
            // `Видно` looks again.
            окно.UpdateLayout();
            Assert.Equal(["Газель"], Видно(окно, "Газель", "Лада"));
        }, CancellationToken.None);
    }

    /// <summary>Квартира показывает счётчики базы (в окне передачи без показаний — «Пора передать»; «сняты» — только при показании этого месяца); «В архив» убирает выбранный из списка.</summary>
    [Fact]
    public async Task Квартира_показывает_счётчики_и_убирает_в_архив()
    {
        using var т = new БазаДляТеста();
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            // "Вода" gets a transfer window from day 1 to day 31, which covers any day of the
            // month, so with no readings its help text starts with "Пора передать"; "Свет" has no
            // window.
            new СлужбаСчётчиков(база).Создать(new ДанныеСчётчика("Вода", ВидСчётчика.ХолоднаяВода, ПередаватьС: 1, ПередаватьПо: 31));
            new СлужбаСчётчиков(база).Создать(new ДанныеСчётчика("Свет", ВидСчётчика.Электричество));
        }
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new КвартираМодель(т.Сессия);
            модель.Перечитать();
            var окно = Показать(new РазделКвартиры { DataContext = модель });
            Assert.Equal(["Вода", "Свет"], Видно(окно, "Вода", "Свет"));

            модель.Выбранный = модель.Строки.Single(с => с.Название == "Вода");
            окно.UpdateLayout();
            // Selecting a meter fills `Справка`; its service-article text must appear exactly once
            // among the visible text blocks.
            Assert.Single(Видно(окно, модель.Справка!.СтатьяУслуги));
            Assert.StartsWith("Пора передать", модель.Справка.Передача);
            // «Нет» без показания этого месяца (окно далеко впереди) — дни передачи, а не «сняты».
            var свет = new Счётчик { ПередаватьС = 20, ПередаватьПо = 25 };
            // A reading dated today makes the second `РазборСчётчика` see a reading for this
            // month, so the text ends in "сняты" rather than listing the transfer days.
            ПоказаниеСчётчика[] сегодня = [new() { СчётчикИд = свет.Ид, Дата = DateOnly.FromDateTime(DateTime.Today) }];
            Assert.Equal("Передавать показания с 20-го по 25-е.", new СправкаСчётчика(свет,
                new РазборСчётчика(свет.Ид, null, [], [], СостояниеПередачи.Нет, null), null, null, 2, "₽").Передача);
            Assert.EndsWith("этого месяца — сняты.", new СправкаСчётчика(свет,
                new РазборСчётчика(свет.Ид, сегодня[0], сегодня, [], СостояниеПередачи.Нет, null), null, null, 2, "₽").Передача);
            окно.GetLogicalDescendants().OfType<Button>().Single(к => Equals(к.Content, "В архив"))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            окно.UpdateLayout();
            Assert.Equal(["Свет"], Видно(окно, "Вода", "Свет"));
        }, CancellationToken.None);
    }

    /// <summary>Ввод показаний: смена даты пересчитывает подсказку о прошлом показании, даже если текст поля прежний.</summary>
    [Fact]
    public async Task Квартира_подсказка_показания_следует_за_датой()
    {
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            // The history holds two readings: 100 on 10 Jan 2025 and 200 on 10 Mar 2025.
            var история = new List<(DateOnly, decimal[], bool)> { (new DateOnly(2025, 1, 10), [100m], false), (new DateOnly(2025, 3, 10), [200m], false) };
            (Guid, string, int, string, int, List<(DateOnly, decimal[], bool)>, int?) вода = (Guid.NewGuid(), "Вода", 0, "м³", 1, история, null);
            var дата = new CalendarDatePicker { SelectedDate = new DateTime(2025, 4, 1) };
            var поле = new TextBox();
            var прошлое = new TextBlock();
            // The private static `ПодключитьЗону` is invoked through reflection, with the tuple
            // and controls in the order of its parameters; it wires the date picker and field to
            // the `прошлое` text block.
            typeof(РазделКвартиры).GetMethod("ПодключитьЗону", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!
                .Invoke(null, [вода, 0, дата, null, поле, new CheckBox(), прошлое, new TextBlock()]);
            // With the picker on 1 Apr 2025, the latest earlier reading is 10 Mar, so the hint
            // shows 200.
            поле.Text = "150";
            // Flushes the queued dispatcher work so the handlers have updated `прошлое.Text`
            // before the assert.
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Assert.StartsWith("прошлое: 200 м³ · 10.03.2025", прошлое.Text);
            // Only the date changes and the field still holds "150"; the latest reading before 1
            // Feb is 10 Jan, so the hint must switch to 100.
            дата.SelectedDate = new DateTime(2025, 2, 1);
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Assert.StartsWith("прошлое: 100 м³ · 10.01.2025", прошлое.Text);
        }, CancellationToken.None);
    }

    /// <summary>Карточка счётчика: пункт «+ Новая единица измерения…» раскрывает поля, «Завести единицу» ставит новую меру.</summary>
    [Fact]
    public void Карточка_счётчика_заводит_новую_единицу()
    {
        using var т = new БазаДляТеста();
        using var база = т.Сессия.СоздатьКонтекст();
        // A new card over an open context; choosing the last entry of `Меры` makes the new-unit
        // fields visible.
        var карточка = КарточкаСчётчика.Новый(база);
        карточка.МераВыбор = карточка.Меры.Last();
        Assert.True(карточка.НоваяВидна);
        карточка.НоваяОбозначение = "куб";
        карточка.НоваяНазвание = "Кубик";
        // `ЗавестиМеру` returns true, selects the new measure named "обозначение — название", and
        // hides the fields again.
        Assert.True(карточка.ЗавестиМеру());
        Assert.Equal("куб — Кубик", карточка.МераВыбор.Название);
        Assert.False(карточка.НоваяВидна);
    }
}
