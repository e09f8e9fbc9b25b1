using CybeRio.Data.Мессенджер;
using CybeRio.Стенды;
using Xunit;

namespace CybeRio.Tests.Обмен;

/// <summary>Канал Telegram против стенда Bot API на этой машине.</summary>
[Collection("Стенды")]
public class БотТесты : IDisposable
{
    private readonly СтендTelegram _стенд = new("123:ключ");
    private readonly HttpClient _сеть = new();

    public БотТесты() => Environment.SetEnvironmentVariable("CYBERIO_TELEGRAM_URL", _стенд.Адрес);

    public void Dispose()
    {
        _стенд.Dispose();
        _сеть.Dispose();
    }

    [Fact]
    public async Task Сообщение_приходит_ответ_уходит_прочитанное_не_возвращается()
    {
        var канал = new КаналTelegram("123:ключ", _сеть) { Ждать = 0 };
        Assert.Equal("Бот стенда", await канал.Проверить(default));
        Assert.Equal("https://t.me/stand_bot", канал.Ссылка);

        _стенд.Написать(42, "Аня", "кофе 250");
        var сообщение = Assert.Single(await канал.Получить(default));
        Assert.Equal(("42", "Аня", "кофе 250"), (сообщение.ОтКого, сообщение.Имя, сообщение.Текст));
        await канал.Ответить(new ОтветБота("42", "Записал"), default);
        Assert.Equal(("42", "Записал"), Assert.Single(_стенд.Отправлено));
        Assert.Single(await канал.Получить(default));
        await канал.Прочитано(сообщение, default);
        Assert.Empty(await канал.Получить(default));
    }

    [Fact]
    public async Task Чужой_ключ_не_принят_и_не_повторяется()
    {
        var беда = await Assert.ThrowsAsync<БедаМессенджера>(() => new КаналTelegram("999:чужой", _сеть).Проверить(default));
        Assert.StartsWith("Ключ не подходит", беда.Message);
        Assert.False(беда.Повторить);
    }
}
