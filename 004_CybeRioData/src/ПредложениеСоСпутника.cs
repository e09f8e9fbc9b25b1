/*
 * Immutable record wrapping a ПоказаниеСпутника with an int Знаков, and optional init-only extras
 * such as Строка.
 */
using Счётчики = CybeRio.Data.Счётчики;
using CybeRio.Core;

namespace CybeRio.Data;

public sealed record ПредложениеСоСпутника(
	ПоказаниеСпутника Показание,
	Guid? СчётчикИд,
	string Название,
	int Знаков,
	decimal? Было,
	DateOnly? БылоНа,
	string Отказ)
{
	public string? Замечание { get; init; }
	/// <summary>
	/// Starts as an empty string, not null, unlike the other text properties.
	/// </summary>
	public string Число { get; init; } = string.Empty;
	public string? БылоТекст { get; init; }
	public bool Машина { get; init; }
	public bool Питомец { get; init; }
	public int? Строка { get; init; }
}
