// Запуск стендов (stubs/) из командной строки — чтобы направить на них саму программу:
//   dotnet run --project stubs/Стенды -- курсы USD=92,5 EUR=99,1 XAU=7500   курс каждой валюты на каждый из последних 400 дней
//   … курсы ethereum/rub=250000                                             цена монеты (CoinGecko) в валюте — так же по дням
//   dotnet run --project stubs/Стенды -- telegram КЛЮЧ                       каждая строка ввода — сообщение боту из чата 1
//   dotnet run --project stubs/Стенды -- vk КЛЮЧ                             каждая строка ввода — сообщение сообществу от человека 1
using System.Globalization;
using CybeRio.Стенды;

СтендHttp стенд;
if (args is ["курсы", .. var курсы])
{
    var ц = new СтендКурсов();
    var сегодня = DateOnly.FromDateTime(DateTime.Today);
    foreach (var пара in курсы)
    {
        var (код, значение) = (пара.Split('=')[0], decimal.Parse(пара.Split('=')[1], CultureInfo.GetCultureInfo("ru-RU")));
        var ряд = new SortedDictionary<DateOnly, decimal>(Enumerable.Range(0, 400).ToDictionary(д => сегодня.AddDays(-д), _ => значение));
        if (код.Split('/') is [var монета, var валюта]) ц.Цены[(монета, валюта)] = ряд; else ц.Курсы[код] = ряд;
    }
    Console.WriteLine($"CYBERIO_CBR_URL={ц.Адрес}");
    Console.WriteLine($"CYBERIO_COINGECKO_URL={ц.Адрес}");
    стенд = ц;
}
else if (args is ["telegram", var ключ])
{
    var т = new СтендTelegram(ключ);
    Console.WriteLine($"CYBERIO_TELEGRAM_URL={т.Адрес}");
    стенд = т;
    await Беседа(строка => т.Написать(1, "Стенд", строка), т.Отправлено);
    return;
}
else if (args is ["vk", var ключВК])
{
    var в = new СтендВКонтакте(ключВК);
    Console.WriteLine($"CYBERIO_VK_URL={в.Адрес}");
    стенд = в;
    await Беседа(строка => в.Написать(1, "Стенд", строка), в.Отправлено);
    return;
}
else { Console.WriteLine("курсы КОД=значение … | telegram КЛЮЧ | vk КЛЮЧ"); return; }
Console.WriteLine("Остановить — Ctrl+C.");
var конец = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; конец.TrySetResult(); };
await конец.Task;
GC.KeepAlive(стенд);

// Каждая строка ввода уходит боту сообщением; через 3 с печатается, что бот ответил.
static async Task Беседа(Action<string> написать, List<(string Кому, string Текст)> отправлено)
{
    for (string? строка; (строка = Console.ReadLine()) is not null;)
    {
        написать(строка);
        await Task.Delay(3000);
        lock (отправлено) foreach (var (кому, текст) in отправлено) Console.WriteLine($"бот → {кому}: {текст}");
        lock (отправлено) отправлено.Clear();
    }
}
