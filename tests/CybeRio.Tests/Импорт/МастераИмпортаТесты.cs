using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CybeRio.App.ViewModels;
using CybeRio.App.Views;
using CybeRio.Data.Открытие;
using Xunit;

namespace CybeRio.Tests.Импорт;

/// <summary>Мастера импорта так, как их зовёт программа: окно выбора базы, сверка, реестр.</summary>
[Collection("Окна")]
public sealed class МастераИмпортаТесты : IDisposable
{
    private readonly Файлы _файлы = new();

    public void Dispose() => _файлы.Dispose();

    private static void Дождаться(Func<Task> тело)
    {
        var задача = тело();
        while (!задача.IsCompleted) Dispatcher.UIThread.RunJobs();
        задача.GetAwaiter().GetResult();
    }

    private static void Нажать(Control окно, string имя) =>
        окно.GetLogicalDescendants().OfType<Button>().First(к => к.Name == имя).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Крошечная старая база: рубль, кошелёк, две статьи, две записи.</summary>
    internal static void СтараяБаза(Файлы файлы)
    {
        файлы.Paradox("Money", ["ID I", "CODE A", "DESCR A", "CurCurs N"], [1, "RUB", "Рубль", 1.0]);
        файлы.Paradox("Schet", ["ID I", "SchetName A", "ID_Currency I"], [1, "Кошелёк", 1]);
        файлы.Paradox("NOp", ["ID_NOP I", "DESCR A"], [7, "Продукты"], [8, "Зарплата"]);
        файлы.Paradox("NOpM", ["ID_NOP_M I", "ID_NOP I", "Schet I", "IN N", "OUT N", "Valuta I", "DATE_M T"],
            [1, 7, 1, 0.0, 150.5, 1, new DateTime(2005, 4, 3)], [2, 8, 1, 1000.0, 0.0, 1, new DateTime(2005, 4, 5)]);
    }

    [Fact]
    public async Task ИзСтаройВерсии_ПереноситИОткрываетНовуюБазу()
    {
        СтараяБаза(_файлы);
        var новые = Directory.CreateTempSubdirectory("базы").FullName;
        using var сеанс = HeadlessUnitTestSession.StartNew(typeof(Application));
        await сеанс.Dispatch(() => Дождаться(async () =>
        {
            Window.WindowOpenedEvent.AddClassHandler<ОкноИмпорта>(async (окно, _) =>
            {
                var мастер = (МастерИмпорта)окно.DataContext!;
                мастер.Папка = _файлы.Папка;
                Нажать(окно, "Перенести");
                while (!мастер.Готово) await Task.Delay(20);
                окно.Close();
            });
            var окно = new ОкноВыбораБазы(new МенеджерБаз(new СписокБаз(Path.Combine(новые, "базы.json")), новые));
            окно.Show();
            Нажать(окно, "ИзСтаройВерсии");
            while (окно.IsVisible) await Task.Delay(20);
            using var сессия = окно.Выбранная!;
            Assert.Equal(Path.Combine(новые, "Из старой версии.дф"), сессия.Путь);
            using var база = сессия.СоздатьКонтекст();
            Assert.Equal(2, база.Движения.Count());
        }), CancellationToken.None);
    }
}
