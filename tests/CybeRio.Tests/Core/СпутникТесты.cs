/*
 * Exercises the phone-to-computer link. ЗащищённыйКанал frames a header dictionary and a body over
 * any stream under session keys, and it rejects altered frames. Срп gives both sides the same key
 * only when the code matches. ПротоколОбмена packs and validates pairing keys and makes six-digit
 * codes. A live ПриёмникСпутника on a system-chosen port pairs with КлиентСпутника first by code,
 * then by the returned key.
 */
using System.Numerics;
using System.Security.Cryptography;
using CybeRio.Core;
using Xunit;

namespace CybeRio.Tests.Core;

public class СпутникТесты
{
    /// <summary>
    /// Session keys come from constant inputs, so a sending channel and a receiving channel built
    /// separately hold the same keys.
    /// </summary>
    private static КлючиСессии Ключи() => КлючиСессии.Вывести(new byte[32], new byte[32], Enumerable.Repeat((byte)1, 32).ToArray(), [7]);

    /// <summary>
    /// The boolean picks the sending side. A 150000-byte random body is written and the stream
    /// rewound. The other side then reads the header and the whole body back.
    /// </summary>
    [Fact]
    public async Task Кадр_телефона_компьютер_читает_целым()
    {
        var ключи = Ключи();
        var поток = new MemoryStream();
        var тело = RandomNumberGenerator.GetBytes(150000);
        await new ЗащищённыйКанал(поток, ключи, true).Отправить(new Dictionary<string, string> { ["тип"] = "файл" }, тело, default);
        поток.Position = 0;
        var (заголовок, принято) = await new ЗащищённыйКанал(поток, ключи, false).Принять(default);
        Assert.Equal("файл", заголовок["тип"]);
        Assert.Equal(тело, принято);
    }

    /// <summary>
    /// Flipping one bit 40 bytes before the end of the frame must make Принять throw
    /// ПодменаКадраException instead of returning data.
    /// </summary>
    [Fact]
    public async Task Подменённый_кадр_отвергается()
    {
        var ключи = Ключи();
        var поток = new MemoryStream();
        await new ЗащищённыйКанал(поток, ключи, true).Отправить(new Dictionary<string, string> { ["тип"] = "всё" }, new byte[10], default);
        var байты = поток.ToArray();
        байты[^40] ^= 1;
        await Assert.ThrowsAsync<ПодменаКадраException>(() => new ЗащищённыйКанал(new MemoryStream(байты), ключи, false).Принять(default));
    }

    /// <summary>
    /// The verifier comes from salt, name and code. Each side keeps its private exponent and uses
    /// only the other's public value. The keys agree for the right code and differ for a wrong one.
    /// </summary>
    [Fact]
    public void Стороны_срп_выводят_один_ключ_только_при_одном_коде()
    {
        var соль = RandomNumberGenerator.GetBytes(Срп.ДлинаСоли);
        var v = Срп.Проверитель(соль, "телефон", "123456");
        BigInteger a = Срп.СлучайнаяСтепень(), b = Срп.СлучайнаяСтепень();
        BigInteger A = Срп.ОткрытоеТелефона(a), B = Срп.ОткрытоеКомпьютера(v, b);
        var компьютер = Срп.КлючКомпьютера(A, B, b, v);
        Assert.Equal(компьютер, Срп.КлючТелефона(B, A, a, Срп.X(соль, "телефон", "123456")));
        Assert.NotEqual(компьютер, Срп.КлючТелефона(B, A, a, Срп.X(соль, "телефон", "654321")));
    }

    /// <summary>
    /// Only text from УпаковатьКлюч is accepted; bare base64 and a wrongly sized key both fail.
    /// </summary>
    [Fact]
    public void Ключ_пары_годен_только_с_префиксом_и_длиной()
    {
        Assert.True(ПротоколОбмена.КлючДействителен(ПротоколОбмена.УпаковатьКлюч(new byte[32])));
        Assert.False(ПротоколОбмена.КлючДействителен(Convert.ToBase64String(new byte[32])));
        Assert.False(ПротоколОбмена.КлючДействителен("2:" + Convert.ToBase64String(new byte[16])));
        Assert.Matches(@"^\d{6}$", ПротоколОбмена.НовыйКод());
    }

    /// <summary>
    /// Port 0 lets the system pick a port, read back through приёмник.Порт. The callbacks capture
    /// the code shown for pairing and the key the receiver stores.
    /// </summary>
    [Fact]
    public async Task Телефон_сопрягается_по_коду_и_отдаёт_файлы()
    {
        string? код = null, ключ = null;
        var принято = new List<ПривезённыйФайл>();
        await using var приёмник = new ПриёмникСпутника(new НастройкиПриёмника
        {
            ИмяКомпьютера = "ПК", ИмяБазы = "База", Порт = 0,
            КлючУстройства = _ => ключ, ПоказатьКод = (_, к) => код = к, ЗапомнитьКлюч = (_, к) => ключ = к,
            Принять = ф => { принято.AddRange(ф); return Task.CompletedTask; }, Справочник = () => "справочник",
        });
        приёмник.Запустить();
        // Sending with neither a key nor a code throws НужноСопряжениеException, and it also makes
        // the receiver show a code through ПоказатьКод.
        await Assert.ThrowsAsync<НужноСопряжениеException>(() => КлиентСпутника.Отправить("localhost", приёмник.Порт, "телефон", null, null, []));
        // The captured code pairs the phone. One file is delivered, and the reply carries the
        // reference text and a new key.
        var итог = await КлиентСпутника.Отправить("localhost", приёмник.Порт, "телефон", null, код, [("траты.csv", [1, 2, 3])]);
        Assert.Equal(1, итог.Принято);
        Assert.Equal("справочник", итог.Справочник);
        Assert.Equal([1, 2, 3], принято.Single().Тело);
        // The key from the previous reply alone is enough for a later send, with no code.
        Assert.Equal(1, (await КлиентСпутника.Отправить("localhost", приёмник.Порт, "телефон", итог.НовыйКлюч, null, [("ещё", [4])])).Принято);
    }
}
