namespace CybeRio.Data.Повторения;

/// <summary>Строка состава правила.</summary>
public sealed record СтрокаСоставаПравила(
    Guid СтатьяИд,
    long Сумма,
    Guid? ПроектИд = null,
    string? Примечание = null,
    long? Количество = null,
    Guid? ЕдиницаИзмеренияИд = null,
    int? СкидкаСотых = null,
    Guid? ТоварИд = null,
    Guid? МестоИд = null);
