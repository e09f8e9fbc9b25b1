using CybeRio.Core.Сущности;

namespace CybeRio.Data.Обмен;

/// <summary>Записи, которыми службы приложения обмениваются в пакете обмена.</summary>
public static partial class СлужбаОбмена
{

    /// <summary>Карточка животного в пакете обмена.</summary>
    public sealed partial record ПитомецП
    {
    }

    /// <summary>Занятие животного в пакете обмена: роль, статус, поступление, контакты,
    /// родители и цены.</summary>
    public sealed record ЗанятиеЖивотногоП(
        CybeRio.Core.Сущности.РольПитомца Роль,
        CybeRio.Core.Сущности.СтатусПитомца Статус,
        System.DateOnly? ДатаПоступления,
        string? Откуда,
        string? Куратор,
        string? УКого,
        string? Кому,
        string? Хозяин,
        string? Телефон,
        System.Guid? ПомётИд,
        System.Guid? МатьИд,
        System.Guid? ОтецИд,
        string? ОтецЧужой,
        long? Цена,
        long? Задаток,
        long? ЦенаЗанятия);

    /// <summary>Занятие животного в пакете обмена: дата, что и цена.</summary>
    public sealed record ЗанятиеП(
        System.Guid Ид,
        System.Guid ПитомецИд,
        System.DateOnly Дата,
        string Что,
        long Цена,
        string Примечание,
        System.DateTime Ревизия);

    /// <summary>Продукция животного в пакете обмена.</summary>
    public sealed partial record ПродукцияП(
        System.Guid Ид,
        System.Guid ПитомецИд,
        System.DateOnly Дата,
        string Что,
        decimal Количество,
        string Мера,
        long ЦенаЗаЕдиницу,
        string Примечание,
        System.DateTime Ревизия);
}
