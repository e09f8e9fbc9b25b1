namespace CybeRio.App.Обновления;

/// <summary>
/// Настройки проверки обновлений.
/// </summary>
public sealed class НастройкиОбновлений
{
    /// <summary>Переменная окружения, переносящая выкладку (описание версии и подпись) на другой адрес, например на замену сервера на этой машине.</summary>
    public const string ПеременнаяВыкладки = "CYBERIO_UPDATES_URL";

    /// <summary>Папка выкладки с косой чертой на конце: из <see cref="ПеременнаяВыкладки"/>, иначе сайт программы.</summary>
    public static string Выкладка => Environment.GetEnvironmentVariable(ПеременнаяВыкладки) is { Length: > 0 } адрес ? адрес : ПодписьВыпуска.Страница;

    /// <summary>Версия, от которой пользователь отказался — больше не спрашиваем.</summary>
    public string? ПропущеннаяВерсия { get; set; }

    /// <summary>Проверять ли обновления при запуске.</summary>
    public bool ПроверятьПриЗапуске { get; set; } = true;

    /// <summary>Когда последний раз заглядывали на сайт; null — не заглядывали.</summary>
    public DateTime? ПоследняяПроверкаUtc { get; set; }
}
