using System;

namespace CybeRio.Data;

/// <summary>
/// Данные лекарства для расчётов и интерфейса.
/// </summary>
public sealed record ДанныеЛекарства(
    string Название,
    decimal ВДень,
    int ВУпаковке,
    decimal Осталось,
    int ЗаДней = 4,
    Guid? СтатьяИд = null,
    string? Примечание = null);
