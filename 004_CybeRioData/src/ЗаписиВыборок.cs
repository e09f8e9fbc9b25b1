namespace CybeRio.Data;

// Строки выборок: позиционные записи вместо безымянных типов, чтобы запрос переводился в SQL.

/// <summary>Движение по счёту в отборе отчёта.</summary>
public sealed record MovementRow6<TИд, TДата, TСчёт, TЕдиница, TСумма, TУчастник>(
    TИд Ид, TДата Дата, TСчёт СчётИд, TЕдиница ЕдиницаИд, TСумма Сумма, TУчастник УчастникИд);

/// <summary>Движение записи по счёту: сумма и дата.</summary>
public sealed record MovementRecord<TОперация, TСчёт, TСумма, TДата>(TОперация ОперацияИд, TСчёт СчётИд, TСумма Сумма, TДата Дата);

/// <summary>Движение: его запись и счёт.</summary>
public sealed record MovementInfo<TИд, TОперация, TСчёт>(TИд Ид, TОперация ОперацияИд, TСчёт СчётИд);

/// <summary>Строка записи вместе со строкой разбиения.</summary>
public sealed record OperationFlatRow<TИд, TВид, TСтатья, TСумма, TДата, TПримечание, TПримечаниеСтроки>(
    TИд Ид, TВид Вид, TСтатья СтатьяИд, TСумма Сумма, TДата Дата, TПримечание Примечание, TПримечаниеСтроки ПримечаниеСтроки);

/// <summary>Строка записи с единицей её счёта.</summary>
public sealed record OperationItem<TВид, TСтатья, TСумма, TДата, TЕдиница>(TВид Вид, TСтатья СтатьяИд, TСумма Сумма, TДата Дата, TЕдиница ЕдиницаИд);

/// <summary>Строка записи с участником.</summary>
public sealed record ParticipantOperationRow<TИд, TВид, TДата, TУчастник, TСтатья, TСумма>(
    TИд Ид, TВид Вид, TДата Дата, TУчастник УчастникИд, TСтатья СтатьяИд, TСумма Сумма);

/// <summary>Строка записи с участником и единицей её счёта.</summary>
public sealed record ParticipantOperationItem<TВид, TДата, TУчастник, TСтатья, TСумма, TЕдиница>(
    TВид Вид, TДата Дата, TУчастник УчастникИд, TСтатья СтатьяИд, TСумма Сумма, TЕдиница ЕдиницаИд);

/// <summary>Запись со всеми её привязками.</summary>
public sealed record OperationProjection<TИд, TВид, TДата, TУчастник, TКонтакт, TМагазин, TПроект, TСтатья, TГруппа, TСумма>(
    TИд Ид, TВид Вид, TДата Дата, TУчастник УчастникИд, TКонтакт КонтактИд, TМагазин МагазинИд, TПроект ПроектИд,
    TСтатья СтатьяИд, TГруппа ГруппаИд, TСумма Сумма);

/// <summary>Запись: дата и примечание.</summary>
public sealed record OperationRow5<TИд, TДата, TПримечание>(TИд Ид, TДата Дата, TПримечание Примечание);

/// <summary>Строка разбиения: статья, сумма и примечание.</summary>
public sealed record SplitRow3<TИд, TСтатья, TСумма, TПримечание>(TИд Ид, TСтатья СтатьяИд, TСумма Сумма, TПримечание Примечание);

/// <summary>Сумма по ключу.</summary>
public sealed record OperationSum<TИд, TСумма>(TИд Ид, TСумма Сумма);

/// <summary>Счёт: вид, вне итогов ли и название.</summary>
public sealed record AccountRow<TИд, TВид, TВнеИтогов, TНазвание>(TИд Ид, TВид Вид, TВнеИтогов ВнеИтогов, TНазвание Название);

/// <summary>Счёт для картины смыслов.</summary>
public sealed record AccountItemRow<TИд, TНазвание, TВид, TСмысл, TАрхивный, TПорядок>(
    TИд Ид, TНазвание Название, TВид Вид, TСмысл СмыслИд, TАрхивный Архивный, TПорядок Порядок);

/// <summary>Статья для картины смыслов.</summary>
public sealed record ArticleRow3<TИд, TРодитель, TНазвание, TПорядок, TСмысл, TАрхивная>(
    TИд Ид, TРодитель РодительИд, TНазвание Название, TПорядок Порядок, TСмысл СмыслИд, TАрхивная Архивная);

/// <summary>Узел дерева товаров.</summary>
public sealed record ProductNode<TИд, TНазвание, TРодитель>(TИд Ид, TНазвание Название, TРодитель РодительИд);

/// <summary>Ид и название.</summary>
public sealed record IdNamePair<TИд, TНазвание>(TИд Ид, TНазвание Название);

/// <summary>Посещение: дата и был ли.</summary>
public sealed record AttendanceEntry<TДата, TБыл>(TДата Дата, TБыл Был);

/// <summary>Разбор расписания занятия: дни, ждущие времени, и готовые пары день–время.</summary>
internal struct ParseState
{
    public List<DayOfWeek> ждут;
    public List<(DayOfWeek, TimeOnly?)> итог;
}

/// <summary>Поиск смысла статьи вверх по родителям: статьи и уже найденное.</summary>
internal struct MeaningState
{
    public Dictionary<Guid, Guid?> итог;
    public Dictionary<Guid, (Guid? СмыслИд, Guid? РодительИд)> статьи;
}

/// <summary>Цель, переносимая в намерение: название и срок.</summary>
internal struct TargetHolder
{
    public (string Название, DateOnly? Срок) цель;
}
