namespace CybeRio.Data;

/// <summary>Что было запланировано на дату и зафиксированный состав дня.</summary>
public sealed record УрокНедели(
    DateOnly Дата,
    TimeOnly? Время,
    Guid ЧеловекИд,
    string Человек,
    Guid ЗанятиеИд,
    string Занятие,
    ДеньЗанятия Что);
