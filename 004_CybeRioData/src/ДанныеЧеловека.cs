using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>Данные формы «Учащийся» / «Родитель» (общая per-row структура).</summary>
public sealed record ДанныеЧеловека(
    string Название,
    DateOnly? ДатаРождения = null,
    Guid? МестоИд = null,
    int? Класс = null,
    string? Цвет = null,
    Guid? ПроектИд = null,
    string? Примечание = null,
    ЖильёРодителя Жильё = ЖильёРодителя.Выбрано,
    Guid? ВрачИд = null,      // только для Учащегося
    Guid? КонтактИд = null,   // только для Родителя
    string? Телефон = null);  // только для Родителя
