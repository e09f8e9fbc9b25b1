/*
 * Tests update checking against a local СерверОбновлений, release-signature checks with a
 * throwaway P-256 key, the Linux desktop-shortcut rewrite, and the hand-off between the old and
 * the new copy after an update. The network checks read a process-wide environment variable, so
 * they share one test and reset the variable in finally. That keeps other tests from seeing a
 * leftover address.
 */
using System.Security.Cryptography;
using CybeRio.App;
using CybeRio.App.Обновления;
using CybeRio.Заглушки;
using Xunit;

namespace CybeRio.Tests.Обновления;

/// <summary>Обновление программы; переменная окружения выкладки общая — все проверки сети в одном тесте.</summary>
public class ОбновленияТесты
{
    [Fact]
    public async Task Чужая_подпись_отвергается_а_молчащий_сервер_даёт_сбой_сети()
    {
        using var сервер = new СерверОбновлений("99.0", Directory.CreateTempSubdirectory().FullName);
        // Points ПроверкаОбновлений at the local server. It must be set before the first Проверить
        // call.
        Environment.SetEnvironmentVariable(НастройкиОбновлений.ПеременнаяВыкладки, сервер.Адрес);
        try
        {
            // The local server's release is not accepted as authentic, and the rejection carries
            // the fixed description text.
            var отказ = await Assert.ThrowsAsync<ОбновлениеНеПодлинно>(() => ПроверкаОбновлений.Проверить());
            Assert.Equal(ОбновлениеНеПодлинно.ТекстОписания, отказ.Message);
            // «Проверять при запуске программы» выключено — при запуске сайт не спрашивается.
            Assert.Null(await ПроверкаОбновлений.ПроверитьПриЗапуске(new НастройкиОбновлений { ПроверятьПриЗапуске = false }));
            // Stopping the server early turns the next check into a network failure
            // (HttpRequestException), not an authenticity failure.
            сервер.Dispose();
            await Assert.ThrowsAsync<HttpRequestException>(() => ПроверкаОбновлений.Проверить());
        }
        finally { Environment.SetEnvironmentVariable(НастройкиОбновлений.ПеременнаяВыкладки, null); }
    }

    [Fact]
    public void Номер_версии_сравнивается_числами_а_нечитаемый_не_считается()
    {
        // Compared as numbers, 1.10 is greater than 1.9. As strings, "1.10" would sort before
        // "1.9".
        Assert.True(new ОписаниеВерсии { Версия = "1.10" }.Номер > new Version(1, 9));
        // A version with a text suffix does not parse, so Номер is null and such a release is
        // never counted as newer.
        Assert.Null(new ОписаниеВерсии { Версия = "1.10-бета" }.Номер);
    }

    [Fact]
    public void Подпись_сходится_только_своим_ключом_над_теми_же_байтами()
    {
        using var ключ = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var данные = "{\"версия\":\"2.0\"}"u8.ToArray();
        var подпись = ПодписьВыпуска.Подписать(данные, ключ);
        var открытый = ПодписьВыпуска.ОткрытыйИз(ключ);
        // A garbage line before the signature must not stop verification with the matching public
        // key.
        Assert.True(ПодписьВыпуска.Проверить(данные, "не-base64!\n" + подпись, открытый));
        // Without an explicit key, Проверить uses its own key, which this freshly made key cannot
        // match.
        Assert.False(ПодписьВыпуска.Проверить(данные, подпись));
        // Flips the low bit of the second-to-last data byte, so the signature no longer covers
        // these bytes.
        данные[^2] ^= 1;
        Assert.False(ПодписьВыпуска.Проверить(данные, подпись, открытый));
    }

    [Fact]
    public void После_замены_ярлык_Linux_ведёт_на_новую_папку_а_чужой_не_трогается()
    {
        var корень = Directory.CreateTempSubdirectory().FullName;
        var дом = Directory.CreateTempSubdirectory().FullName;
        var ярлык = Path.Combine(дом, ".local", "share", "applications", "domashnie-finansy.desktop");
        Directory.CreateDirectory(Path.GetDirectoryName(ярлык)!);
        // The template in the install folder carries the __EXE__ and __ICON__ placeholders that
        // the rewrite fills in.
        File.WriteAllText(Path.Combine(корень, "domashnie-finansy.desktop"), "Exec=__EXE__\nIcon=__ICON__");
        File.WriteAllText(ярлык, "Exec=/другая/CybeRio.App");
        // With толькоСвой set, a shortcut whose Exec points elsewhere is left alone and the call
        // returns false.
        Assert.False(ПроверкаОбновлений.ОбновитьЯрлыкLinux(корень, дом, толькоСвой: true));
        Assert.True(ПроверкаОбновлений.ОбновитьЯрлыкLinux(корень, дом));
        // The rewrite puts the executable path from корень into Exec and the icon name into Icon.
        Assert.Equal($"Exec={корень}/CybeRio.App\nIcon=domashnie-finansy", File.ReadAllText(ярлык));
    }

    [Fact]
    public void Новая_копия_узнаёт_прежнюю_по_ключу_запуска()
    {
        // The launch arguments must carry the current process id, because ПрежняяКопия parses them
        // back to the id of the copy that started the update.
        var запуск = ПроверкаОбновлений.ЗапускПослеОбновления("/tmp/CybeRio", мак: false);
        Assert.Equal(Environment.ProcessId, Program.ПрежняяКопия([.. запуск.ArgumentList]));
    }
}
