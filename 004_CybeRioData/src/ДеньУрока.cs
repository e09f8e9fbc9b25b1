namespace CybeRio.Data;

/// <summary>
/// Запоминание состава дня: какое занятие шло в дату и что с ним было.
/// </summary>
public sealed record ДеньУрока(Guid ЗанятиеИд, DateOnly Дата, TimeOnly? Время, ДеньЗанятия Что)
{
    /// <summary>
    /// Set only via initializer; stays false when omitted, and affects record equality.
    /// </summary>
    public bool ВПлане { get; init; }
}
