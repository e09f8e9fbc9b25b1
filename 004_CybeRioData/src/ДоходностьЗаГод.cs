namespace CybeRio.Data;

/// <summary>
/// Доходность вкладов за двенадцать месяцев по <see cref="ДоходностьВкладов.Посчитать"/>:
/// помесячно, по вкладам и итогом. Деньги — в минорных единицах базовой валюты.
/// </summary>
public sealed record ДоходностьЗаГод(
    DateOnly С,
    DateOnly По,
    IReadOnlyList<МесяцДоходности> Месяцы,
    IReadOnlyList<ВкладДоходности> Вклады,
    long СреднийОстаток,
    long Проценты,
    double? Доходность,
    double? Ставка,
    double? Ключевая,
    double? Инфляция,
    DateOnly? ИнфляцияС,
    DateOnly? ИнфляцияПо,
    IReadOnlyList<string> БезКурса,
    long ОжидаетсяПозже,
    int ВкладовПозже,
    IReadOnlyList<НалогЗаГод> Налоги,
    long НалогЗаОтрезок,
    double? ДоходностьПослеНалога);
