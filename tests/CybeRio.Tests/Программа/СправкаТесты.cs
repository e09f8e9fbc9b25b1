using CybeRio.App.ViewModels;
using Xunit;

namespace CybeRio.Tests.Программа;

/// <summary>Справка: книга со всеми разделами и книга для печати с историей.</summary>
public class СправкаТесты
{
    [Fact]
    public void КнигиНесутВсеРазделыИСвежуюИсторию()
    {
        var книга = File.ReadAllText(КнигаСправки.Путь("2.1.30"));
        const string история = """<main><div class="версия"><a href="в1.html">1</a></div><div class="версия">2</div><footer>""";
        var печать = КнигаДляПечати.Собрать("2.1.30", история);
        foreach (var (_, якорь) in КнигаСправки.Порядок)
        {
            Assert.Contains($"id=\"{якорь}\"", книга);
            Assert.Contains($"href=\"#{якорь}\"", печать);
        }
        // Относительная ссылка истории в книге для печати ведёт на сайт.
        Assert.DoesNotContain("href=\"в1.html\"", печать);
        Assert.Contains("в1.html", печать);
    }
}
