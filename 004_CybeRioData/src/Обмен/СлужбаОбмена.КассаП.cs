using System;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    /// <summary>Касса: привязана к счёту и, при необходимости, к проекту.</summary>
    public sealed record КассаП(
        Guid Ид,
        string Название,
        Guid СчётИд,
        Guid? ПроектИд,
        bool Архивная,
        string Примечание,
        int Порядок,
        DateTime Ревизия);

    /// <summary>Семья кассы с необязательным контактом.</summary>
    public sealed record СемьяКлассаП(
        Guid Ид,
        Guid КассаИд,
        string Название,
        Guid? КонтактИд,
        bool Архивная,
        int Порядок,
        DateTime Ревизия);

    /// <summary>Сбор кассы с суммой на семью.</summary>
    public sealed record СборКассыП(
        Guid Ид,
        Guid КассаИд,
        string Название,
        long СНаСемью,
        DateOnly Дата,
        DateOnly? Срок,
        Guid? ПроектИд,
        bool Закрыт,
        string Примечание,
        DateTime Ревизия);

    /// <summary>Взнос семьи по сбору, связанный с операцией.</summary>
    public sealed record ВзносКассыП(
        Guid Ид,
        Guid СборИд,
        Guid СемьяИд,
        Guid ОперацияИд,
        DateTime Ревизия);

#if ПОВТОР // устаревшая копия ЗанятиеСемьиП; построена СлужбаОбмена.ЗанятиеСемьиП.cs
    /// <summary>Занятие человека из семьи с оплатой и ценой.</summary>
    public sealed record ЗанятиеСемьиП(
        Guid Ид,
        Guid ЧеловекИд,
        string Название,
        CybeRio.Core.Сущности.ОплатаЗанятия Оплата,
        long Цена,
        int? ЗанятийВАбонементе,
        Guid? КонтактИд,
        Guid? МестоИд,
        Guid? ПроектИд,
        Guid? СтатьяИд,
        CybeRio.Core.Сущности.ВычетЗанятия Вычет,
        bool Закрыто,
        string Примечание,
        int Порядок,
        DateTime Ревизия);
#endif
}
