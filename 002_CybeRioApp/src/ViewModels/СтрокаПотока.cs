using System;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Одна строка таблицы «куда всё делось» за период (по умолчанию — месяц).
/// </summary>
public sealed record СтрокаПотока(
    DateOnly? Начало, string Месяц, string Доход, string Расход, string Осталось, bool ОсталосьМинус, string Сберегли,
    bool Идёт = false, string Пояснение = "", string Период = "месяц")
{
    /// <summary>
    /// Empty means no note; a null Пояснение throws here.
    /// </summary>
    public bool ЕстьПояснение => Пояснение.Length > 0;

    /// <summary>Для идущего периода — «идёт», иначе пояснение.</summary>
    public string Пометка => Идёт ? "идёт" : Пояснение;

    /// <summary>
    /// Период follows the masculine "этот", so it must be a masculine noun like "месяц" or "год".
    /// </summary>
    public string ПодсказкаСтроки => "Двойной щелчок или стрелка справа — «Куда всё делось» за этот " + Период;

    public string ПодсказкаСтрелки => "Открыть этот " + Период + " в «Куда всё делось»";
}
