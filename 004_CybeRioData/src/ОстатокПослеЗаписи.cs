namespace CybeRio.Data;

/// <summary>
/// Каким остаток на счёте стал бы после записи операции — каждый счёт в своей единице.
/// </summary>
public sealed record ОстатокПослеЗаписи(
    System.Guid СчётИд, string Счёт, string Единица, int Знаков, long Остаток, long? ЛимитКакВБанке = null);
