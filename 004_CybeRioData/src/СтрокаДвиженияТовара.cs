namespace CybeRio.Data;

/// <summary>Строка журнала «Товары» — приход или расход по конкретной позиции.</summary>
public sealed record СтрокаДвиженияТовара(DateOnly Дата, ЧтоСТоваром Что, Guid ТоварИд, string Товар,
	 decimal Количество, long Сумма, string Откуда, string Куда, string Кто, string Примечание,
	 Guid? ОперацияИд, Guid? ДвижениеИд, bool План);
