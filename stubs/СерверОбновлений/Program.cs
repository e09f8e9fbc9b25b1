// Запуск замены сервера обновлений из командной строки: dotnet run --project stubs/СерверОбновлений -- [версия] [порт] [папка пакета]
using CybeRio.Заглушки;

using var сервер = new СерверОбновлений(args.Length > 0 ? args[0] : "99.0",
    args.Length > 2 ? args[2] : null, args.Length > 1 ? int.Parse(args[1]) : 8099);
Console.WriteLine($"Сервер обновлений: {сервер.Адрес}");
Console.WriteLine($"Программу направить сюда: CYBERIO_UPDATES_URL={сервер.Адрес}");
Console.WriteLine("Остановить — Ctrl+C.");
var конец = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; конец.TrySetResult(); };
await конец.Task;
