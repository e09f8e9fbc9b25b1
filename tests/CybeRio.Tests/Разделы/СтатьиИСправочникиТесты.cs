/*
 * Tests for the article and reference-book sections and their cards, run against a new temporary
 * base for each test. The window tests build a section or card view, bind it to its model, and
 * show it through Показать in a headless Avalonia session. They then drive the screen by raising
 * Click on buttons found in the logical tree and check the model and the visible text. The
 * non-window tests call the models and cards directly: saving, merging, moving, remembering
 * collapsed branches, and writing prices.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Tests.Обмен;
using Xunit;

namespace CybeRio.Tests.Разделы;

[Collection("Окна")]
public class СтатьиИСправочникиТесты
{
    /// <summary>
    /// Each call gets its own window with the FluentAvalonia theme, so the controls have templates
    /// to lay out.
    /// </summary>
    private static Window Показать(Control раздел)
    {
        var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() }, Content = раздел };
        окно.Show();
        return окно;
    }

    /// <summary>Статьи: карточка без названия не пишет, с названием — статья встаёт под выбранной, рядом её разбор; раскрывалка прячет её; ★ видна, когда статья в избранном.</summary>
    [Fact]
    public async Task Раздел_статей_заводит_статью_под_выбранной_и_сворачивает_ветку()
    {
        using var т = new БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new СтатьиМодель(т.Сессия);
            var окно = Показать(new РазделСтатей { DataContext = модель });
            string[] Названия() => окно.GetLogicalDescendants().OfType<ТекстСПоиском>().Select(т => т.Что ?? "").ToArray();
            using (var база = модель.СоздатьКонтекст())
            {
                // A top-level Расход card with no name must refuse to save; the same card then
                // saves once it has a name.
                var карточка = App.ViewModels.КарточкаСтатьи.Новая(база, ТипСтатьи.Расход, null);
                Assert.False(карточка.Сохранить());
                карточка.Название = "Еда";
                Assert.True(карточка.Сохранить());
                // Перечитать with the written id makes "Еда" the selected article.
                модель.Перечитать(карточка.Записана);
                // The second card takes the selected article's id as its parent, so "Сыр" is
                // written under "Еда".
                карточка = App.ViewModels.КарточкаСтатьи.Новая(база, модель.Тип, модель.Выбранная!.Ид);
                карточка.Название = "Сыр";
                Assert.True(карточка.Сохранить());
                модель.Перечитать(карточка.Записана);
            }
            окно.UpdateLayout();
            Assert.Equal("Сыр", модель.Выбранная?.Название);
            Assert.Contains("Сыр", Названия());
            // The empty-state text has to be effectively visible, not just present in the tree, so
            // the new article's breakdown is really shown.
            Assert.Contains(окно.GetLogicalDescendants().OfType<TextBlock>(), т => т.Text == "Записей за этот отрезок нет" && т.IsEffectivelyVisible);

            var еда = модель.Строки.Single(у => у.Название == "Еда");
            // The toggle is found by its "раскрывалка" class and by a Tag that is the very row
            // object for "Еда" (reference equality).
            окно.GetLogicalDescendants().OfType<Button>().Single(к => к.Classes.Contains("раскрывалка") && к.Tag == еда)
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            окно.UpdateLayout();
            Assert.DoesNotContain("Сыр", Названия());

            // ★ по стилям App.axaml: прозрачна, пока статья не в избранном, после щелчка видна
            var приложение = new App.App();
            приложение.Initialize();
            var стили = приложение.Styles.ToList();
            // The styles are taken off the application before they go onto the window, so each
            // style instance has one owner.
            приложение.Styles.Clear();
            окно.Styles.AddRange(стили);
            окно.UpdateLayout();
            // The star is looked up again on each call, in case the tree is rebuilt after the
            // click.
            Button Звезда() => окно.GetLogicalDescendants().OfType<Button>().Single(к => к.Classes.Contains("звезда") && к.Tag is УзелСтатьи { Название: "Еда" });
            Assert.Equal(0, Звезда().Opacity);
            Звезда().RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            окно.UpdateLayout();
            Assert.Equal(1, Звезда().Opacity);
        }, CancellationToken.None);
    }

    /// <summary>Статьи: после «Объединить…» имя ушедшей статьи ведёт в ту, куда её влили.</summary>
    [Fact]
    public void Объединение_статей_ведёт_имя_ушедшей_в_принявшую()
    {
        using var т = new БазаДляТеста();
        var модель = new СтатьиМодель(т.Сессия);
        using var база = модель.СоздатьКонтекст();
        // A local helper writes a top-level Расход article and returns its id. It relies on
        // Записана being set after a successful save.
        Guid Завести(string название)
        {
            var карточка = App.ViewModels.КарточкаСтатьи.Новая(база, ТипСтатьи.Расход, null);
            карточка.Название = название;
            Assert.True(карточка.Сохранить());
            return карточка.Записана!.Value;
        }
        var кафе = Завести("Кафе");
        var продукты = Завести("Продукты");
        // Selecting "Кафе" makes it the article that Объединить merges into "Продукты".
        модель.Перечитать(кафе);
        Assert.True(модель.Объединить(продукты, копияСнята: true).Удалось);
        // After the merge, a lookup by the old name "Кафе" must return the id of "Продукты".
        Assert.Equal(продукты, new CybeRio.Data.СлужбаСтатей(база).ЦельСлитойПоИмени("Кафе", ТипСтатьи.Расход));
    }

    /// <summary>Статьи: свёрнутая ветка остаётся свёрнутой, когда раздел создают заново над той же базой.</summary>
    [Fact]
    public void Свёрнутая_ветка_статей_помнится_в_новой_модели()
    {
        using var т = new БазаДляТеста();
        var модель = new СтатьиМодель(т.Сессия);
        using (var база = модель.СоздатьКонтекст())
        {
            var карточка = App.ViewModels.КарточкаСтатьи.Новая(база, ТипСтатьи.Расход, null);
            карточка.Название = "Еда";
            Assert.True(карточка.Сохранить());
            // Записана from the "Еда" card is passed as the parent, so "Сыр" becomes its child.
            карточка = App.ViewModels.КарточкаСтатьи.Новая(база, ТипСтатьи.Расход, карточка.Записана);
            карточка.Название = "Сыр";
            Assert.True(карточка.Сохранить());
        }
        // Перечитать is called without an id because the articles were written through a separate
        // context after the model was built.
        модель.Перечитать();
        модель.Переключить(модель.Строки.Single(у => у.Название == "Еда"));
        Assert.DoesNotContain(new СтатьиМодель(т.Сессия).Строки, у => у.Название == "Сыр");
    }

    /// <summary>Справочники: магазин без названия карточка не пишет и говорит почему; с названием он в списке и выбран.</summary>
    [Fact]
    public async Task Раздел_справочников_заводит_магазин_через_карточку()
    {
        using var т = new БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            // The initializer opens the Магазины book before the view is bound.
            var модель = new СправочникиМодель(т.Сессия) { Открыт = ВидСправочника.Магазины };
            var окно = Показать(new РазделСправочников { DataContext = модель });
            using (var база = модель.СоздатьКонтекст())
            {
                var карточка = App.ViewModels.КарточкаСправочника.Новая(база, модель.Открыт);
                Assert.False(карточка.Сохранить());
                // ЕстьБеда must be true when the save is refused, so the card has a reason to
                // show.
                Assert.True(карточка.ЕстьБеда);
                карточка.Название = "Рынок";
                Assert.True(карточка.Сохранить());
                модель.Перечитать(карточка.Записана);
            }
            окно.UpdateLayout();
            Assert.Equal("Рынок", модель.Выбрана?.Название);
            Assert.Contains(окно.GetLogicalDescendants().OfType<TextBlock>(), т => т.Text == "Рынок");
        }, CancellationToken.None);
    }

    /// <summary>Справочники: после перечитывания выделение нескольких строк возвращается в список.</summary>
    [Fact]
    public async Task Раздел_справочников_сохраняет_выделение_нескольких_строк()
    {
        using var т = new БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new СправочникиМодель(т.Сессия) { Открыт = ВидСправочника.Магазины };
            var окно = Показать(new РазделСправочников { DataContext = модель });
            // All three shops are written through one context, and the model is re-read once
            // afterwards.
            using (var база = модель.СоздатьКонтекст())
                foreach (var название in new[] { "Рынок", "Лавка", "Киоск" })
                {
                    var карточка = App.ViewModels.КарточкаСправочника.Новая(база, модель.Открыт);
                    карточка.Название = название;
                    Assert.True(карточка.Сохранить());
                }
            модель.Перечитать();
            var список = окно.GetLogicalDescendants().OfType<ListBox>().Single(с => с.Name == "список");
            var двое = модель.Строки.Where(с => с.Название is "Рынок" or "Лавка").Select(с => с.Ид).ToList();
            // Перечитать gets the ids to select again. Both sides are sorted before comparing, so
            // the test does not depend on selection order.
            модель.Перечитать(выделить: двое);
            Assert.Equal(двое.Order(), список.SelectedItems!.OfType<СтрокаСправочника>().Select(с => с.Ид).Order());
            Assert.Equal("Выбрано: 2", модель.ПодписьВыбора);
        }, CancellationToken.None);
    }

    /// <summary>Справочники: «↑» ставит магазин перед соседом, а не оставляет на месте.</summary>
    [Fact]
    public void Справочники_стрелка_ставит_магазин_перед_соседом()
    {
        using var т = new БазаДляТеста();
        var модель = new СправочникиМодель(т.Сессия) { Открыт = ВидСправочника.Магазины };
        using (var база = модель.СоздатьКонтекст())
            foreach (var название in new[] { "Лавка", "Рынок" })
            {
                var карточка = App.ViewModels.КарточкаСправочника.Новая(база, модель.Открыт);
                карточка.Название = название;
                Assert.True(карточка.Сохранить());
            }
        модель.Перечитать();
        // "Рынок" is selected, so Сдвинуть acts on it. An offset of -1 must place it before
        // "Лавка".
        модель.Выбрана = модель.Строки.Single(с => с.Название == "Рынок");

        Assert.True(модель.Сдвинуть(-1).Удалось);
        Assert.Equal(["Рынок", "Лавка"], модель.Строки.Select(с => с.Название));
    }

    /// <summary>Карточка валюты: цена, набранная в поле без «Добавить», пишется по «Сохранить» и видна при новом открытии.</summary>
    [Fact]
    public void Карточка_валюты_пишет_набранную_цену_по_Сохранить()
    {
        using var т = new БазаДляТеста();
        using var база = т.Сессия.СоздатьКонтекст();
        // The KZT unit comes from the catalog; its Запись id is used to open an edit card.
        var тенге = new CybeRio.Data.СлужбаЕдиниц(база).ДобавитьИзКаталога("KZT").Запись!.Value;
        var карточка = App.ViewModels.КарточкаСправочника.Правка(база, ВидСправочника.Единицы, тенге);
        // The price is typed as Russian-style text, "0,18", and ДобавитьЦену is not called;
        // Сохранить alone must write it.
        карточка.НоваяЦена = "0,18";
        Assert.True(карточка.Сохранить());
        // A second edit card reads the base again, so the price has to be stored, not just held by
        // the first card.
        Assert.Equal(0.18m, App.ViewModels.КарточкаСправочника.Правка(база, ВидСправочника.Единицы, тенге).Цены.Single().ЗаОдну);
    }

    /// <summary>Карточка справочника: «×» у цены убирает её из списка, «Убрать картинку» снимает аватар участника.</summary>
    [Fact]
    public async Task Карточка_справочника_убирает_цену_и_картинку()
    {
        using var т = new БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            using var база = т.Сессия.СоздатьКонтекст();
            // The unit card is saved with its defaults untouched, and the test expects that save
            // to succeed.
            var новая = App.ViewModels.КарточкаСправочника.Новая(база, ВидСправочника.Единицы);
            Assert.True(новая.Сохранить());
            var карточка = App.ViewModels.КарточкаСправочника.Правка(база, ВидСправочника.Единицы, новая.Записана!.Value);
            карточка.НоваяЦена = "0,2";
            // ДобавитьЦену puts one price into Цены, so the card shows exactly one "×" button for
            // Single to find.
            Assert.True(карточка.ДобавитьЦену());
            var окно = Показать(new App.Views.КарточкаСправочника { DataContext = карточка });
            окно.GetLogicalDescendants().OfType<Button>().Single(к => Equals(к.Content, "×"))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Empty(карточка.Цены);

            var участник = App.ViewModels.КарточкаСправочника.Новая(база, ВидСправочника.Участники);
            // A 2×2 bitmap at 96 dpi is saved to a memory stream to produce image bytes for
            // ПоставитьАватар.
            var картинка = new Avalonia.Media.Imaging.WriteableBitmap(new PixelSize(2, 2), new Vector(96, 96));
            using var поток = new MemoryStream();
            картинка.Save(поток);
            Assert.True(участник.ПоставитьАватар(поток.ToArray()));
            // The same window is reused with a new card. UpdateLayout builds its controls before
            // the button is searched for.
            окно.Content = new App.Views.КарточкаСправочника { DataContext = участник };
            окно.UpdateLayout();
            окно.GetLogicalDescendants().OfType<Button>().Single(к => Equals(к.Content, "Убрать картинку"))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.False(участник.ЕстьАватар);
        }, CancellationToken.None);
    }
}
