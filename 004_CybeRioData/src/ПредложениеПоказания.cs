/*
 * Immutable record pairing a ПоказаниеИзПисьма with an optional counter id, prior value and date.
 */
using Счётчики = CybeRio.Data.Счётчики;
using CybeRio.Core;

namespace CybeRio.Data;

public sealed record ПредложениеПоказания(
	Счётчики.ПоказаниеИзПисьма Показание,
	Guid? СчётчикИд,
	string Название,
	decimal? Было,
	DateOnly? БылоНа,
	string Отказ)
{
	/// <summary>
	/// Computed on each read: true exactly when СчётчикИд is null.
	/// </summary>
	public bool НовыйСчётчик => СчётчикИд is null;
	public string? БылоТекст { get; init; }
}
