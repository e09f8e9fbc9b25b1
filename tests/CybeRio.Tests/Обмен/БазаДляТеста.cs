using CybeRio.Core.Сущности;
using CybeRio.Data.Открытие;

// Окна Avalonia и фоновые работы программы делят один поток окна: тесты идут по одному.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CybeRio.Tests.Обмен;

/// <summary>Новая база во временном файле: открыта, с базовой единицей RUB; удаляется вместе с папкой.</summary>
internal sealed class БазаДляТеста : IDisposable
{
    private readonly string _папка = Directory.CreateTempSubdirectory("cyberio-").FullName;

    public СессияБазы Сессия { get; }

    public БазаДляТеста()
    {
        var итог = new ОткрывательБазы().Открыть(Path.Combine(_папка, "база.hfdb"), new ПараметрыОткрытия { СоздатьЕслиНет = true });
        Сессия = итог.Сессия ?? throw new InvalidOperationException(итог.Сообщение);
        using var база = Сессия.СоздатьКонтекст();
        if (!база.Единицы.Any(е => е.Базовая))
            база.Единицы.Add(new ЕдиницаУчёта { Ид = Guid.NewGuid(), Код = "RUB", Название = "Рубль", Символ = "₽", Базовая = true });
        база.SaveChanges();
    }

    public void Dispose()
    {
        Сессия.Dispose();
        Directory.Delete(_папка, true);
    }
}
