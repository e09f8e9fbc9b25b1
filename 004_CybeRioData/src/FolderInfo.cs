/*
 * Declares one immutable record with value equality, used for the namespace's data.
 */
namespace CybeRio.Data;

/// <summary>
/// ВПоказе is nullable, so a missing value stays distinct from zero.
/// </summary>
public sealed record ВалютаПапки(Guid ЕдиницаИд, string Код, int Знаков, long Остаток, long? ВПоказе);
