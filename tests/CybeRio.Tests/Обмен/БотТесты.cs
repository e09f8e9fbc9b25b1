/*
 * Tests the Telegram and VK message channels and the bot receiver against local stand servers. The
 * constructor points CYBERIO_TELEGRAM_URL at the Telegram stand. The channel tests check the cycle
 * of receiving, answering and marking read. The receiver tests feed messages through `ПриёмБота`
 * with a delegate that stands in for database work. A theory checks how message text is parsed
 * into kind, amount and target, and the last test checks that a foreign key is refused.
 */
using CybeRio.Data.Мессенджер;
using CybeRio.Data.Спутник;
using CybeRio.Стенды;
using Xunit;

namespace CybeRio.Tests.Обмен;

/// <summary>Канал Telegram против стенда Bot API на этой машине.</summary>
[Collection("Стенды")]
public class БотТесты : IDisposable
{
    /// <summary>
    /// The stand accepts the key "123:ключ", which the channels below use; the refusal test uses a
    /// different key.
    /// </summary>
    private readonly СтендTelegram _стенд = new("123:ключ");
    private readonly HttpClient _сеть = new();

    /// <summary>
    /// The environment variable is process-wide; the "Стенды" collection keeps these tests from
    /// running at the same time as other stand tests.
    /// </summary>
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
        // Answering does not consume the message: it keeps coming back from `Получить` until
        // `Прочитано` is called.
        Assert.Single(await канал.Получить(default));
        await канал.Прочитано(сообщение, default);
        Assert.Empty(await канал.Получить(default));
    }

    [Fact]
    public async Task Приём_бота_привязывает_телефон_и_кладёт_запись_во_входящие()
    {
        using var тест = new БазаДляТеста();
        var корень = Directory.CreateTempSubdirectory("cyberio-бот-").FullName;
        var канал = new КаналTelegram("123:ключ", _сеть) { Ждать = 0 };
        var черновики = new ЧерновикиБота(new ОчередьСпутника("база", корень));
        string код;
        // A binding code is created in its own context before the receiver starts.
        using (var база = тест.Сессия.СоздатьКонтекст()) код = ПривязкиБота.НовыйКод(база, DateTime.UtcNow);
        // Each database step opens a fresh context, runs the given work and wraps its result in a
        // completed task.
        await using var приём = new ПриёмБота(канал, new ОбработчикБота(канал.Мессенджер, new ОчередьСпутника("база", корень)),
            дело => { using var база = тест.Сессия.СоздатьКонтекст(); return Task.FromResult(дело(база)); }, "база", корень);
        // The first message arrives before binding, then the code, then the same text again. The
        // expected replies are the intro, the binding confirmation, and "already in inbox".
        _стенд.Написать(42, "Аня", "кофе 250");
        _стенд.Написать(42, "Аня", код);
        _стенд.Написать(42, "Аня", "кофе 250");

        Assert.Equal(3, await приём.Заход(default));
        Assert.StartsWith("Этот бот записывает траты", _стенд.Отправлено[0].Item2);
        Assert.StartsWith("Готово, Аня: телефон привязан", _стенд.Отправлено[1].Item2);
        // Drafts are read through a second queue on the same root and base name, so they show what
        // the receiver stored on disk.
        var черновик = Assert.Single(черновики.Последние(канал.Мессенджер, "42", 5));
        // The amount is the typed 250 scaled by 100, as in the theory below, where 85000 gives
        // 8500000.
        Assert.Equal((ВидЗаписиБота.Расход, 25000L, СудьбаЧерновика.ВоВходящих), (черновик.Вид, черновик.Сумма, черновики.Судьба(черновик)));
        Assert.Contains("Запись уже во «Входящих»", _стенд.Отправлено[2].Item2);
        Directory.Delete(корень, true);
    }

    [Fact]
    public async Task Приём_бота_на_стойкую_ошибку_базы_отвечает_и_берёт_следующее()
    {
        var корень = Directory.CreateTempSubdirectory("cyberio-бот-").FullName;
        var канал = new КаналTelegram("123:ключ", _сеть) { Ждать = 0 };
        int раз = 0;
        // The delegate throws `SqliteException` with code 19 synchronously on its first call only,
        // and returns a normal answer afterwards.
        await using var приём = new ПриёмБота(канал, new ОбработчикБота(канал.Мессенджер, new ОчередьСпутника("база", корень)),
            дело => раз++ == 0 ? throw new Microsoft.Data.Sqlite.SqliteException("UNIQUE constraint failed", 19)
                : Task.FromResult(new ОтветБота("42", "Записал")), "база", корень);
        _стенд.Написать(42, "Аня", "кофе 250");
        _стенд.Написать(42, "Аня", "кофе 300");

        // Both messages count as handled: the first gets the failure reply, and the second the
        // normal one.
        Assert.Equal(2, await приём.Заход(default));
        Assert.StartsWith("Не получилось записать", _стенд.Отправлено[0].Item2);
        Assert.Equal("Записал", _стенд.Отправлено[1].Item2);
        Directory.Delete(корень, true);
    }

    [Theory]
    [InlineData("+85000 зарплата", ВидЗаписиБота.Доход, 8500000, null)]
    [InlineData("перевод 5000 карта наличные", ВидЗаписиБота.Перевод, 500000, "наличные")]
    public void Вид_и_сумма_сообщения(string текст, ВидЗаписиБота вид, long сумма, string? куда)
    {
        var понято = РазборСообщения.Разобрать(текст, new DateOnly(2026, 3, 2), 2, out _)!;
        Assert.Equal((вид, сумма, куда), (понято.Вид, понято.Сумма, понято.Куда));
        // Text without an amount gives null and fills the reason via `out`.
        Assert.Null(РазборСообщения.Разобрать("кофе", new DateOnly(2026, 3, 2), 2, out var почему));
        Assert.NotNull(почему);
    }

    [Fact]
    public async Task ВКонтакте_отдаёт_сообщение_из_long_poll_и_отмечает_прочитанным()
    {
        using var стенд = new СтендВКонтакте("ключ-сообщества");
        Environment.SetEnvironmentVariable("CYBERIO_VK_URL", стенд.Адрес);
        var канал = new КаналВКонтакте("ключ-сообщества", _сеть) { Ждать = 0 };
        Assert.Equal("Сообщество стенда", await канал.Проверить(default));
        Assert.Equal("https://vk.me/club7", канал.Ссылка);

        стенд.Написать(5, "Оля", "кофе 250");
        var с = Assert.Single(await канал.Получить(default));
        Assert.Equal(("5", "Оля", "кофе 250"), (с.ОтКого, с.Имя, с.Текст));
        await канал.Ответить(new ОтветБота("5", "Записал"), default);
        await канал.Прочитано(с, default);
        Assert.Equal(("5", "Записал"), Assert.Single(стенд.Отправлено));
        // Marking read sends the message's own id to the VK stand, and afterwards nothing is
        // returned.
        Assert.Equal(("5", с.ИдСообщения), Assert.Single(стенд.Прочитано));
        Assert.Empty(await канал.Получить(default));
    }

    [Fact]
    public async Task Чужой_ключ_не_принят_и_не_повторяется()
    {
        // A key the stand does not know raises `БедаМессенджера` with `Повторить` false.
        var беда = await Assert.ThrowsAsync<БедаМессенджера>(() => new КаналTelegram("999:чужой", _сеть).Проверить(default));
        Assert.StartsWith("Ключ не подходит", беда.Message);
        Assert.False(беда.Повторить);
    }
}
