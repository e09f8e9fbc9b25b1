namespace CybeRio.Data;

/// <summary>Подробности карточки подопечного или ученика: поступление, откуда, люди вокруг и цена занятия.</summary>
public sealed record ПодробностиЗанятия(DateOnly? ДатаПоступления, string? Откуда, string? Куратор, string? УКого,
    string? Хозяин, string? Телефон, long? ЦенаЗанятия);

/// <summary>Сколько подопечных сейчас и за год.</summary>
public sealed record СводкаПодопечных(int Всего, int НаПередержке, int НаЛечении, int ИщутДом,
    int ПристроеноЗаГод, int ПоступилоЗаГод);

/// <summary>Сбор на проект подопечного (или общий): цель, собрано и срок.</summary>
public sealed record СборПодопечных(Guid ПроектИд, Guid? ПитомецИд, string На, long Цель, long Собрано, DateOnly? До);

/// <summary>Деньги занятия за период: получено, потрачено и они же по статьям.</summary>
public sealed record ДеньгиЗанятия(DateOnly С, DateOnly По, long Получено, long Потрачено,
    IReadOnlyList<СтатьяТратМашины> Расходы, IReadOnlyList<СтатьяТратМашины> Доходы)
{
    /// <summary>Сколько потрачено сверх полученного — доложено из своих.</summary>
    public long ИзСвоих => Math.Max(0, Потрачено - Получено);
}

/// <summary>Отчёт по подопечным за период: деньги, движение подопечных, сборы и жертвователи.</summary>
public sealed record ОтчётПодопечных(DateOnly С, DateOnly По, ДеньгиЗанятия Деньги, int Поступило, int Пристроено,
    int ПодОпекой, IReadOnlyList<СборПодопечных> Сборы, IReadOnlyList<(string Кто, long Сумма)> Жертвователи);

/// <summary>Окупаемость помёта: траты, доходы и задатки, детёныши по статусам и выручка проданных.</summary>
public sealed record ОкупаемостьПомёта(long Потрачено, long Получено, long Задатки, int Детёнышей, int Свободно,
    int Бронь, int Продано, int Оставлено, long ПроданоНа)
{
    /// <summary>Получено минус потрачено: больше нуля — помёт окупился.</summary>
    public long Итог => Получено - Потрачено;
}
