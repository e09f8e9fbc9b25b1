using CybeRio.Core;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
#if ПОВТОР // повтор ПродукцияП; построена СлужбаОбмена.ПитомецП.cs
/// <summary>
/// Количество is decimal, so it can be fractional, while ЦенаЗаЕдиницу is a whole long.
/// </summary>
public sealed record ПродукцияП(
  Guid Ид, Guid ПитомецИд, DateOnly Дата, string Что,
  decimal Количество, string Мера, long ЦенаЗаЕдиницу, string Примечание, DateTime Ревизия);
#endif
/// <summary>
/// Изменение is a signed int and can be negative.
/// </summary>
public sealed record ПоголовьеП(
  Guid Ид, Guid ПитомецИд, DateOnly Дата, int Изменение, string Причина, DateTime Ревизия);
public sealed record ВесП(
  Guid Ид, Guid ПитомецИд, DateOnly Дата, long Граммы, string Примечание, DateTime Ревизия);
/// <summary>
/// Every Было and Стало field is nullable, so each may carry a date, a mileage, both or neither.
/// </summary>
public sealed record ОтметкаП(
  Guid Ид, Guid СрокИд, DateOnly Дата, long? Км, DateOnly? БылоДо, long? БылоКм,
  DateOnly? СталоДо, long? СталоКм, string Примечание, DateTime Ревизия);
public sealed record ЕдиницаП(
  Guid Ид, string Код, string Название, string Символ, int Знаков, ВидЕдиницы Вид);
}
