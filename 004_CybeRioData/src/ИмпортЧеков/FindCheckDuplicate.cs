namespace CybeRio.Data.ИмпортЧеков;

/// <summary>Кандидат-совпадение для дополнения из QR на имеющийся чек.</summary>
public sealed record КандидатДополнения(Guid Ид, DateOnly Дата, long Сумма, string Подпись);
