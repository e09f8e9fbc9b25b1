using CybeRio.Core;

using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаТоваров
	{
	public static ИтогТоваров Итог(IReadOnlyList<СтрокаТовара> строки) => new(
		строки.Count,
		строки.Sum(с => с.ВТоваре),
		строки.Sum(с => с.Продажи),
		строки.Sum(с => с.Заработано),
		строки.Sum(с => с.ПоПрайсу ?? 0),
		строки.Where(с => с.ПоПрайсу is not null).Sum(с => с.ВТоваре));

	/// <summary>Обозначения единиц измерения: Ид → обозначение.</summary>
	private Dictionary<Guid, string> МерыТоваров()
		{
		Dictionary<Guid, string> обозначения =
			dbContext.ЕдиницыИзмерения.AsNoTracking().ToDictionary(е => е.Ид, е => е.Обозначение);
		// Products with no unit id are left out, so callers treat them as unit-less; a unit id
		// missing from the table falls back to "шт".
		return dbContext.Товары.AsNoTracking()
			.Select(т => new { т.Ид, т.ЕдиницаИзмеренияИд })
			.ToList()
			.Where(т => т.ЕдиницаИзмеренияИд is not null)
			.ToDictionary(т => т.Ид, т => обозначения.GetValueOrDefault(т.ЕдиницаИзмеренияИд!.Value, "шт"));
		}

	/// <summary>
	/// Переводит количество строки в единицу измерения товара по мере веса/объёма.
	/// При той же мере или без меры у товара — число как есть; если перевода нет — ноль.
	/// </summary>
	private static decimal ВМереТовара(
		decimal количество, Guid? единицаСтроки, Guid товарИд,
		Dictionary<Guid, string> мерыТоваров, Dictionary<Guid, string> обозначения)
		{
		if (количество == 0) return 0;
		if (!мерыТоваров.TryGetValue(товарИд, out string? мераТовара)) return количество;
		// A row without a unit, or with an unknown unit id, is treated as already in the product's
		// unit.
		string мераСтроки = единицаСтроки is Guid и
			&& обозначения.TryGetValue(и, out string? о) ? о : мераТовара;
		if (string.Equals(мераСтроки, мераТовара, StringComparison.OrdinalIgnoreCase)) return количество;
		// A null from РодствоМер.Перевести (no conversion between the two units) becomes zero, so
		// an unconvertible row adds nothing rather than its raw number.
		return РодствоМер.Перевести(количество, мераСтроки, мераТовара) ?? 0;
		}

	/// <summary>
	/// Стоит ли ненулевое количество строки в чужой мере, которую нельзя перевести
	/// в меру товара — такое сравнивать с запасом товара нельзя.
	/// </summary>
	private static bool ЧужаяМера(
		long? количество, Guid? единицаСтроки, Guid товарИд,
		Dictionary<Guid, string> мерыТоваров, Dictionary<Guid, string> обозначения)
		{
		// Only products with a unit can be flagged; zero or missing quantities never count as a
		// foreign unit.
		if (количество is null or 0 || !мерыТоваров.TryGetValue(товарИд, out string? мераТовара)) return false;
		string мераСтроки = единицаСтроки is Guid и
			&& обозначения.TryGetValue(и, out string? о) ? о : мераТовара;
		return !string.Equals(мераСтроки, мераТовара, StringComparison.OrdinalIgnoreCase) &&
			РодствоМер.Перевести(1, мераСтроки, мераТовара) is null;
		}

	/// <summary>Названия всех мест: Ид → название.</summary>
	private Dictionary<Guid, string> ИменаМест() =>
		dbContext.МестаТовара.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название);
	}
