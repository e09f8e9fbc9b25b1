namespace CybeRio.App.Обновления;

/// <summary>
/// Настройки проверки обновлений.
/// </summary>
public sealed class НастройкиОбновлений
{
    /// <summary>Версия, от которой пользователь отказался — больше не спрашиваем.</summary>
    public string? ПропущеннаяВерсия { get; set; }

    /// <summary>Проверять ли обновления при запуске.</summary>
    public bool ПроверятьПриЗапуске { get; set; } = true;

    /// <summary>Когда последний раз заглядывали на сайт; null — не заглядывали.</summary>
    public DateTime? ПоследняяПроверкаUtc { get; set; }
}
