/*
 * Two test classes. The first drives "Обновить курсы" of the reference section against the rate
 * stand. It checks the success message, and then, once the stand is gone, the connection message.
 * It also checks that the update runs by itself when the main model is built with the
 * update-on-open flag set. The second drives the main model and the settings dialog: the shown
 * binding code, the incoming banner after a satellite delivery, and forgetting the undo journal.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Мессенджер;
using CybeRio.Стенды;
using Xunit;

namespace CybeRio.Tests.Обмен;

/// <summary>«Обновить курсы» раздела «Справочники» против стенда ЦБ: курсы пишутся, без сайта — своё сообщение.</summary>
[Collection("Стенды")]
public class КурсыСправочниковТесты
{
    [Fact]
    public async Task Обновить_курсы_пишет_курсы_а_без_сайта_говорит_почему()
    {
        using var т = new БазаДляТеста();
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            база.Единицы.Add(new ЕдиницаУчёта { Ид = Guid.NewGuid(), Код = "USD", Название = "Доллар", Символ = "$", Вид = ВидЕдиницы.Валюта });
            база.SaveChanges();
        }
        // The stand is disposed by hand further down, so the second update runs with nothing
        // listening at the address.
        var стенд = new СтендКурсов();
        стенд.Курсы["USD"] = new() { [DateOnly.FromDateTime(DateTime.Today)] = 92.5m };
        Environment.SetEnvironmentVariable("CYBERIO_CBR_URL", стенд.Адрес);
        var модель = new СправочникиМодель(т.Сессия);
        await модель.ОбновитьКурсы();
        Assert.StartsWith("Обновлены курсы", модель.СостояниеКурсов);
        using (var база = т.Сессия.СоздатьКонтекст()) Assert.NotEmpty(база.ЦеныЕдиниц);

        стенд.Dispose();
        // EUR is added before the second update, which then runs without the stand; its status
        // must contain "не удалось соединиться".
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            база.Единицы.Add(new ЕдиницаУчёта { Ид = Guid.NewGuid(), Код = "EUR", Название = "Евро", Символ = "€", Вид = ВидЕдиницы.Валюта });
            база.SaveChanges();
        }
        await модель.ОбновитьКурсы();
        Assert.Contains("не удалось соединиться", модель.СостояниеКурсов);
    }

    /// <summary>С галкой «Обновлять при открытии базы» курсы читаются при открытии базы, без «Обновить курсы».</summary>
    [Fact]
    public async Task С_галкой_курсы_обновляются_при_открытии_базы()
    {
        using var т = new БазаДляТеста();
        using (var база = т.Сессия.СоздатьКонтекст())
        {
            база.Единицы.Add(new ЕдиницаУчёта { Ид = Guid.NewGuid(), Код = "USD", Название = "Доллар", Символ = "$", Вид = ВидЕдиницы.Валюта });
            база.SaveChanges();
        }
        using var стенд = new СтендКурсов();
        стенд.Курсы["USD"] = new() { [DateOnly.FromDateTime(DateTime.Today)] = 92.5m };
        Environment.SetEnvironmentVariable("CYBERIO_CBR_URL", стенд.Адрес);
        // The flag is set through a separate model instance, so the test relies on it outlasting
        // that instance.
        new СправочникиМодель(т.Сессия).ОбновлятьПриОткрытии = true;
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var главная = new ГлавнаяМодель(т.Сессия);
            while (главная.Справочники.ОбновляемКурсы) Dispatcher.UIThread.RunJobs();
            Assert.StartsWith("Обновлены курсы", главная.Справочники.СостояниеКурсов);
        }, CancellationToken.None);
    }
}

/// <summary>Главная модель и настройки бота в окне.</summary>
[Collection("Окна")]
public class НастройкиБотаТесты
{
    /// <summary>«Показать код привязки» показывает действующий код, который бот примет от телефона.</summary>
    [Fact]
    public async Task Код_привязки_из_настроек_действует()
    {
        using var т = new БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var окно = new Window { Styles = { new FluentAvalonia.Styling.FluentAvaloniaTheme() } };
            окно.Show();
            // Builds the settings dialog over the main model and the shown window, and takes the
            // content of the messenger section by its title.
            var раздел = new НастройкиДиалог(new ГлавнаяМодель(т.Сессия), окно).Разделы.Single(р => р.Название == "Телефон через мессенджер").Содержимое;
            var кнопка = раздел.GetLogicalDescendants().OfType<Button>().Single(к => Equals(к.Content, "Показать код привязки"));
            кнопка.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // The code is the only text block in the same `StackPanel` as the button.
            var код = ((StackPanel)кнопка.Parent!).Children.OfType<TextBlock>().Single().Text;
            using var база = т.Сессия.СоздатьКонтекст();
            Assert.Equal(ПривязкиБота.ДействующийКод(база, DateTime.UtcNow), код);
            // The shown code must equal the binding code currently valid in the base, and be four
            // characters long.
            Assert.Equal(4, код!.Length);
        }, CancellationToken.None);
    }

    /// <summary>Приём пакета забывает журнал отмены; главная модель переживает это без падения.</summary>
    /// <summary>Пришедшее со спутника сразу показывает плашку «Входящих» главного окна.</summary>
    [Fact]
    public async Task Пришедшее_со_спутника_показывает_плашку_входящих()
    {
        using var т = new БазаДляТеста();
        var корень = Directory.CreateTempSubdirectory("спутник-").FullName;
        // The satellite queue root is redirected to a temporary folder; the `finally` clears the
        // variable and deletes the folder.
        CybeRio.Data.Спутник.ОчередьСпутника.УвестиКорень(корень);
        try
        {
            using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
            await сеанс.Dispatch(() =>
            {
                var модель = new ГлавнаяМодель(т.Сессия);
                Assert.False(модель.ЕстьВходящиеСпутника); // пустая очередь — плашки нет
                // One file is put into the queue, and the arrival callback is invoked by hand;
                // `RunJobs` then lets the model react.
                модель.Спутник.Очередь.Положить([("трата.json", "{}"u8.ToArray())]);
                модель.Спутник.Пришло!();
                Dispatcher.UIThread.RunJobs();
                Assert.True(модель.ЕстьВходящиеСпутника);
            }, CancellationToken.None);
        }
        finally { Environment.SetEnvironmentVariable(CybeRio.Data.Спутник.ОчередьСпутника.ПеременнаяКорня, null); Directory.Delete(корень, true); }
    }

    [Fact]
    public async Task Забытый_журнал_отмены_не_роняет_главную_модель()
    {
        using var т = new БазаДляТеста();
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() =>
        {
            var модель = new ГлавнаяМодель(т.Сессия);
            // The journal is forgotten after the main model exists; pumping jobs lets any reaction
            // run, and the undo banner must stay hidden.
            т.Сессия.Отмена.Забыть();
            Dispatcher.UIThread.RunJobs();
            Assert.False(модель.ЕстьПлашкаОтмены);
        }, CancellationToken.None);
    }
}
