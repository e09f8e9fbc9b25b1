using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>
/// Поля формы «Регулярное занятие»: создание и правка.
/// Контакт, место и статья — по <c>Ид</c>.
/// </summary>
public sealed record ДанныеЗанятия(
    string Название,
    ОплатаЗанятия Оплата,
    long Цена,
    int? ЗанятийВАбонементе = null,
    Guid? КонтактИд = null,
    Guid? МестоИд = null,
    Guid? СтатьяИд = null,
    ВычетЗанятия Вычет = ВычетЗанятия.Нет,
    string? Примечание = null,
    string? Расписание = null,
    DateOnly? РасписаниеС = null);
