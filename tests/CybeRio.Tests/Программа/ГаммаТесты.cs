/*
 * Exercises a custom colour scheme from end to end. Seeds are written to a scheme file and read
 * back, and a broken file yields null. The readability guard corrects a palette whose accent is
 * too close to the panel background. Storing the seeds in the appearance settings makes them
 * report the custom scheme. The appearance file path is set through an environment variable before
 * anything is written.
 */
using Avalonia.Media;
using CybeRio.App;
using CybeRio.Data.Настройки;
using Xunit;

namespace CybeRio.Tests.Программа;

/// <summary>Своя гамма: семена из файла, страж читаемости и запись в оформление.</summary>
public class ГаммаТесты
{
    [Fact]
    public void СвояГаммаЧитаетсяИзФайлаВыправляетсяИВключается()
    {
        var папка = Directory.CreateTempSubdirectory("гамма-").FullName;
        // Оформление is pointed at a file inside this temp folder, so the writes below land there.
        Environment.SetEnvironmentVariable("CYBERIO_OFORMLENIE", Path.Combine(папка, "оформление.json"));
        var путь = Path.Combine(папка, "моя.гамма.json");
        // Акцент почти как фон — на панели его не прочесть.
        ФайлГаммы.Записать(путь, "моя", new СеменаГаммы("#E8E4DA", "#EDE8DF", "#9E3B2A"));
        // A file that is not JSON must read back as null rather than throw.
        File.WriteAllText(Path.Combine(папка, "битая.гамма.json"), "{ не json");
        Assert.Null(ФайлГаммы.Прочитать(Path.Combine(папка, "битая.гамма.json")));
        // The name and seeds written above are read back; Value unwraps the non-null result.
        var (имя, семена) = ФайлГаммы.Прочитать(путь)!.Value;

        // The palette is first derived without the guard; Выправить then corrects it and lists
        // what it changed in Правки.
        var итог = СтражГаммы.Выправить(ВыводГаммы.ИзСемянБезСтража(семена));
        Assert.NotEmpty(итог.Правки);
        // After correction, the light accent on the panel background reaches a contrast of at
        // least 4.5.
        Assert.True(СтражГаммы.Контраст(итог.Палитра.Светлая["Акцент"], итог.Палитра.Светлая["ФонПанели"]) >= 4.5);

        // Storing seeds switches the scheme to Своя; null is passed as the second argument both
        // here and when reading.
        Оформление.ЗаписатьСемена(семена, null);
        Assert.Equal(ЦветоваяСхема.Своя, Оформление.ПрочитатьСхему());
        Assert.Equal(семена, Оформление.ПрочитатьСемена(null));
        Assert.Equal("моя", имя);
    }
}
