namespace CybeRio.Data;

/// <summary>Одна оплата проекта.</summary>
public sealed record ОплатаПроекта(Guid ОперацияИд, DateOnly Дата, Guid? КонтактИд, Guid? ПроектИд, long Сумма);
