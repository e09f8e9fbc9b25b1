namespace CybeRio.Data;

/// <summary>Одна оплата за ученика (вкладка «Учащиеся»).</summary>
public sealed record ОплатаУченика(DateOnly Дата, long Сумма, string Ученик, string Занятие, string ОтКого);
