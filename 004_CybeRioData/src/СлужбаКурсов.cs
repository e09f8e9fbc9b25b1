using System.Collections.Generic;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Справочник цен: переводит сумму из одной единицы учёта в другую на дату.
/// </summary>
public sealed class СлужбаКурсов
{
	private readonly КонтекстБазы _база;

	/// <summary>
	/// Один проход по таблицам — и дальше справочник отвечает из памяти.
	/// </summary>
	private System.Collections.Generic.Dictionary<System.Guid, ЕдиницаУчёта>? _единицы;
	private System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<ЦенаЕдиницы>>? _цены;
	private ЕдиницаУчёта? _базовая;

	public СлужбаКурсов(КонтекстБазы база)
	{
		_база = база;
	}

	private System.Collections.Generic.Dictionary<System.Guid, ЕдиницаУчёта> Единицы =>
		_единицы ??= _база.Единицы.AsNoTracking().ToDictionary(е => е.Ид);

	/// <summary>
	/// Цены каждой единицы по порядку дат.
	///
	/// Цену с нулевым номиналом или нулевой ценой в список не берём.
	/// </summary>
	private System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<ЦенаЕдиницы>> Цены =>
		_цены ??= _база.ЦеныЕдиниц.AsNoTracking()
			.Where(ц => ц.Номинал > 0 && ц.ЦенаВБазовой > 0)
			.OrderBy(ц => ц.Дата)
			.ToList()
			.GroupBy(ц => ц.ЕдиницаИд)
			.ToDictionary(г => г.Key, г => г.ToList());

	/// <summary>
	/// If no unit is marked base, this stays null and is looked up again on every call.
	/// </summary>
	public ЕдиницаУчёта? Базовая => _базовая ??= Единицы.Values.FirstOrDefault(е => е.Базовая);

	public ЕдиницаУчёта? Единица(System.Guid ид) => Единицы.GetValueOrDefault(ид);

	/// <summary>
	/// Drops all three caches, so the next call reads units and prices from the database again.
	/// </summary>
	public void Освежить()
	{
		_единицы = null;
		_цены = null;
		_базовая = null;
	}

	/// <summary>
	/// Переложить сумму из одной единицы в другую на дату.
	///
	/// null — цены на дату нет.
	/// </summary>
	public long? Перевести(long сумма, System.Guid изЕдиницы, System.Guid вЕдиницу, System.DateOnly наДату)
	{
		// The same unit returns the amount unchanged, even when the unit is unknown or has no
		// price.
		if (изЕдиницы == вЕдиницу)
			return сумма;

		return Точно(сумма, изЕдиницы, вЕдиницу, наДату) is decimal р
			? Деньги.ДоМинорной(р)
			: null;
	}

	/// <summary>
	/// Точный перевод — дробная минорная единица выходит как есть.
	/// </summary>
	public decimal? Точно(long сумма, System.Guid изЕдиницы, System.Guid вЕдиницу, System.DateOnly наДату)
	{
		if (изЕдиницы == вЕдиницу)
			return сумма;

		// Zero converts without any price lookup, so it succeeds even when no price is known for
		// the date.
		if (сумма == 0)
			return 0m;

		var изСправочника = Единицы.GetValueOrDefault(изЕдиницы);
		var вСправочник = Единицы.GetValueOrDefault(вЕдиницу);

		if (изСправочника is null || вСправочник is null)
			return null;

		var оТой = ЦенаЗаОдну(изСправочника, наДату);
		var оШтука = ЦенаЗаОдну(вСправочник, наДату);

		// A missing or non-positive price gives no result, so the division below never divides by
		// zero.
		if (оТой is null or <= 0 || оШтука is null or <= 0)
			return null;

		// Divide by the source's minor-unit factor to get whole units, multiply by its price and
		// divide by the target's price to get target units, then scale back to target minor units.
		// Example: 1500 minor units at 2 places is 15.00; at 90 and 1, that gives 1350.00, or
		// 135000 minor units.
		return (decimal) сумма / Деньги.Множитель(изСправочника.ЗнаковПослеЗапятой) * оТой.Value / оШтука.Value * Деньги.Множитель(вСправочник.ЗнаковПослеЗапятой);
	}

	/// <summary>Сумма в базовой валюте — в ней живут все обороты и отчёты.</summary>
	public decimal? ВБазовой(long сумма, System.Guid изЕдиницы, System.DateOnly наДату)
	{
		return Базовая is null
			? null
			: Точно(сумма, изЕдиницы, Базовая.Ид, наДату);
	}

	/// <summary>
	/// Цена одной штуки единицы в базовых штуках.
	/// </summary>
	public decimal? ЦенаЗаОдну(ЕдиницаУчёта единица, System.DateOnly наДату)
	{
		if (единица.Базовая)
			return 1m;

		var цена = ПоследняяНа(единица.Ид, наДату);

		if (цена is null)
			return null;

		var знаковБазовой = Базовая?.ЗнаковПослеЗапятой ?? 2;

		// ЗаОдну is held in base minor units; dividing by the base factor gives whole base units.
		// Without a base unit, 2 places are assumed.
		return цена.ЗаОдну / Деньги.Множитель(знаковБазовой);
	}

	/// <summary>
	/// Есть ли на единицу цена на дату.
	/// </summary>
	public bool ЦенаИзвестна(System.Guid единицаИд, System.DateOnly наДату)
	{
		ЕдиницаУчёта? единица = Единицы.GetValueOrDefault(единицаИд);
		decimal? цена = единица is not null ? ЦенаЗаОдну(единица, наДату) : null;

		return цена is > 0;
	}

	private ЦенаЕдиницы? ПоследняяНа(System.Guid единицаИд, System.DateOnly наДату)
	{
		if (!Цены.TryGetValue(единицаИд, out var цены))
			return null;

		// Список отсортирован — берём последнюю дату, не позже нужной.
		int низ = 0;
		int верх = цены.Count;
		while (низ < верх)
		{
			int середина = низ + (верх - низ) / 2;
			if (цены[середина].Дата <= наДату)
				низ = середина + 1;
			else
				верх = середина;
		}

		// The search stops at the first price dated after the requested day, so the one before it
		// is the newest price on or before that day. Zero means every price is later, and there is
		// no result.
		return низ <= 0 ? null : цены[низ - 1];
	}
}
