using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>
/// Изменение капитала за отрезок, разведённое на деньги и слагаемые: денег на начало и на конец,
/// всё изменение, его известные причины и необъяснённый остаток.
/// </summary>
public sealed record ДеньгиОтдельно(long ДенегНаНачало, long ДенегНаКонец, long Изменение, IReadOnlyList<Слагаемое> Причины, long Необъяснено);

/// <summary>Строка расходов по статьям: статья на своей глубине, сумма, бонусы, записи и сумма прошлого отрезка.</summary>
public sealed record СтрокаРасхода(Статья? Статья, int Глубина, long Минор, long Бонус, int Записей, long? Прошлый, bool НаЛисток = false);

/// <summary>Строка расходов по разрезу (месту, контакту или проекту) и та же сумма отрезка сравнения.</summary>
public sealed record СтрокаРазреза(Guid? Ид, string Название, long Сумма, long ТогдаЖе, int Записей);

/// <summary>Месяц (обрезанный по отрезку) с суммами расходов по статьям и числом не учитываемых записей.</summary>
public sealed record МесяцСтатей(DateOnly Начало, DateOnly Конец, IReadOnlyDictionary<Guid, decimal> ПоСтатьям, int НеУчитываетсяЗаписей);

/// <summary>Составляющая изменения капитала: название, сумма и пояснение.</summary>
public sealed record Слагаемое(string Название, long Сумма, string? Пояснение);

/// <summary>Движение перевода для подсчёта: дата, счёт, единица и сумма.</summary>
public sealed record ДвижениеПодсчёта(DateOnly Дата, Guid СчётИд, Guid ЕдиницаИд, long Сумма);

/// <summary>Часть папки: счёт или вложенная папка с остатком в своей единице и в показе папки.</summary>
public sealed record ЧастьПапки(Guid Ид, string Название, bool Группа, Guid ЕдиницаИд, int Знаков, long Остаток, long? Показанное, long? ЛимитКакВБанке);

/// <summary>Тихий счёт папки: давно без записей.</summary>
public sealed record ТихийСчёт(Guid Ид, string Название, DateOnly? Последняя);
