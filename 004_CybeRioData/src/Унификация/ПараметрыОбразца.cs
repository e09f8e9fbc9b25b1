namespace CybeRio.Data.Унификация;

/// <summary>Параметры взятия образца: дата и что в него включать.</summary>
public sealed record ПараметрыОбразца(DateOnly НаДату, bool Остатки = false, bool Правила = false, bool СчётчикиИМашины = false);
