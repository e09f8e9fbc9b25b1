/*
 * Checks that ОчередьСпутника stores incoming files only in sealed form, and that ПечатьОчереди
 * refuses any seal it cannot open. The first test runs the whole queue: Положить writes the file,
 * Ждущие lists it, and Достать opens it only with the same key. The second test works on the raw
 * seal bytes. xUnit builds a new instance for each test, so every test gets its own temporary
 * folder and random 32-byte key, and Dispose removes the folder with everything in it.
 */
using System.Security.Cryptography;
using System.Text;
using CybeRio.Data.Спутник;
using Xunit;

namespace CybeRio.Tests.Обмен;

/// <summary>Очередь «Входящих» запечатывает присланное ключом базы и открывает только им.</summary>
public class СпутникОчередьТесты : IDisposable
{
    private readonly string _корень = Directory.CreateTempSubdirectory("cyberio-очередь-").FullName;
    private readonly byte[] _ключ = RandomNumberGenerator.GetBytes(32);

    public void Dispose() => Directory.Delete(_корень, true);

    [Fact]
    public void Запись_лежит_запечатанной_и_открывается_своим_ключом()
    {
        var тело = Encoding.UTF8.GetBytes("Дата;Сумма\n2026-03-01;250");
        var очередь = new ОчередьСпутника("база", _корень, _ключ, запечатывать: true);
        ВходящийФайл файл = очередь.Положить([("записи.csv", тело)]).Single();

        Assert.Equal(ВидВходящего.Записи, файл.Вид);
        // Only the sealed copy, the path plus the Печать suffix, may exist on disk; the plain file
        // must not.
        Assert.False(File.Exists(файл.Путь));
        Assert.DoesNotContain("Дата;Сумма", Encoding.UTF8.GetString(File.ReadAllBytes(файл.Путь + ОчередьСпутника.Печать)));
        Assert.Equal(ВидВходящего.Записи, очередь.Ждущие().Single().Вид);
        // A second queue over the same folder with a fresh random key must fail with
        // ФайлНеРаспечатанException instead of returning garbage bytes.
        Assert.Throws<ФайлНеРаспечатанException>(() =>
            new ОчередьСпутника("база", _корень, RandomNumberGenerator.GetBytes(32)).Достать(файл.Путь));
        Assert.Equal(тело, File.ReadAllBytes(очередь.Достать(файл.Путь)));
    }

    [Fact]
    public void Изменённая_печать_не_открывается()
    {
        var печать = ПечатьОчереди.Запечатать(_ключ, ВидВходящего.Чек, [1, 2, 3]);
        var (вид, тело) = ПечатьОчереди.Распечатать(_ключ, печать);
        Assert.Equal((ВидВходящего.Чек, "1,2,3"), (вид, string.Join(",", тело)));
        // Overwrites the byte at index 4 with the value of ВидВходящего.Пакет. The seal must
        // notice the change rather than report a different kind.
        печать[4] = (byte)ВидВходящего.Пакет;
        Assert.Throws<ФайлНеРаспечатанException>(() => ПечатьОчереди.Распечатать(_ключ, печать));
        // Input too short or blank to be a seal gives the same exception, not an index or crypto
        // error.
        Assert.Throws<ФайлНеРаспечатанException>(() => ПечатьОчереди.Распечатать(_ключ, new byte[10]));
    }
}
