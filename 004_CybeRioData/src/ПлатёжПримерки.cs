namespace CybeRio.Data;

/// <summary>Платёж примерки: дата, сумма платежа, проценты и долг.</summary>
public sealed record ПлатёжПримерки(DateOnly Дата, long Платёж, long Проценты, long Долг);
