using CybeRio.Core;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Долги по кошельку по месяцам (прогноз раздела «Баланс»). Совершённые долги берутся из
/// операций‑трат с оплатой с бюджетного счёта и движением по долговому счёту. Срочные долги
/// берутся из будущих сроков повторений‑трат между бюджетным и долговым счётом.
/// </summary>
public static class ДолгиПоКошельку
{
	/// <summary>
	/// Долги за месяцы интервала [с; по] по операциям‑тратам с заданным признаком подтверждения,
	/// в базовой валюте. По месяцу — (накоплено, срочные) долга в минорных единицах.
	/// </summary>
	public static Dictionary<DateOnly, (long Накоплено, long Срочные)> ПоМесяцам(КонтекстБазы база,
		DateOnly с, DateOnly по, bool подтверждённые)
	{
		var долги = new Dictionary<DateOnly, (long, long)>();
		// A reversed range yields an empty result.
		if (по < с) return долги;

		Dictionary<Guid, ВидСчёта> виды = база.Счета.AsNoTracking()
			.Select(сч => new { сч.Ид, сч.Вид })
			.ToDictionary(х => х.Ид, х => х.Вид);

		var движения =
			база.Операции.AsNoTracking()
				.Join(база.Движения.AsNoTracking(), о => о.Ид, д => д.ОперацияИд,
					(о, д) => new { о, д })
				.Where(х => х.о.Вид == ВидОперации.Расход && х.о.Подтверждена == подтверждённые
					&& х.о.Дата >= с && х.о.Дата <= по)
				.Select(х => new { х.о.Ид, х.о.Дата, х.д.СчётИд, х.д.ЕдиницаИд, х.д.Сумма })
				.ToList();

		var службаКурсов = new СлужбаКурсов(база);
		foreach (var группа in
			движения.GroupBy(х => х.Ид))
		{
			// Only operations with exactly one budget-account movement count; none or several
			// means the payment leg is ambiguous, so the operation is skipped.
			var в = группа
				.Where(х => виды.GetValueOrDefault(х.СчётИд) == ВидСчёта.Деньги).ToList();
			if (в.Count != 1) continue;
			if (!группа.Any(х => виды.GetValueOrDefault(х.СчётИд) == ВидСчёта.Долг)) continue; // не долговая

			var оплаты = в[0];
			if (оплаты.Сумма == 0) continue;
			decimal? сумма = службаКурсов.ВБазовой(Math.Abs(оплаты.Сумма), оплаты.ЕдиницаИд, оплаты.Дата);
			if (сумма is null) continue;
			long долг = Деньги.ДоМинорной(сумма.Value);
			// Months are keyed by their first day, so a payment on the 17th lands on the 1st of
			// that month.
			var начало = new DateOnly(оплаты.Дата.Year, оплаты.Дата.Month, 1);
			var (накоплено, срочные) = долги.GetValueOrDefault(начало);
			// The sign of the budget movement chooses the bucket: zero or above goes to accrued,
			// negative to upcoming. The absolute value was converted, so both buckets only grow.
			долги[начало] = оплаты.Сумма >= 0
				? (накоплено + долг, срочные)
				: (накоплено, срочные + долг);
		}
		return долги;
	}

	/// <summary>
	/// Срочные будущие долги по месяцам из ещё не заведённых сроков повторений‑трат между
	/// бюджетным и долговым счётом, переведённые в базовую валюту на дату <paramref name="сегодня"/>.
	/// </summary>
	public static Dictionary<DateOnly, (long Накоплено, long Срочные)> ПоСрокам(КонтекстБазы база,
		IEnumerable<Повторения.Срок> сроки, DateOnly сегодня)
	{
		var долги = new Dictionary<DateOnly, (long, long)>();
		var будущие = сроки.Where(с => с.Вид == ВидОперации.Расход
			&& с.Состояние == СостояниеСрока.НеЗаведено && с.Сумма > 0).ToList();
		// Returns early so no accounts or repeats are loaded.
		if (будущие.Count == 0) return долги;

		Dictionary<Guid, (Guid Ид, ВидСчёта Вид, Guid ЕдиницаИд)> виды = база.Счета.AsNoTracking()
			.Select(сч => new { сч.Ид, сч.Вид, сч.ЕдиницаИд })
			.ToDictionary(х => х.Ид, х => (х.Ид, х.Вид, х.ЕдиницаИд));
		List<Guid> ид = будущие.Select(с => с.ПовторениеИд).Distinct().ToList();
		Dictionary<Guid, (Guid Ид, Guid? СчётИд, Guid? СчётКудаИд)> повторения = база.Повторения.AsNoTracking()
			.Where(п => ид.Contains(п.Ид))
			.Select(п => new { п.Ид, п.СчётИд, п.СчётКудаИд })
			.ToDictionary(п => п.Ид, п => (п.Ид, п.СчётИд, п.СчётКудаИд));

		var службаКурсов = new СлужбаКурсов(база);
		foreach (Повторения.Срок срок in будущие)
		{
			if (!повторения.TryGetValue(срок.ПовторениеИд, out var п)) continue;
			// A repeat missing either account cannot be classified.
			if (п.СчётИд is not { } спис || п.СчётКудаИд is not { } кудаИд) continue;
			if (!виды.TryGetValue(спис, out var вСписания) || !виды.TryGetValue(кудаИд, out var вЗачисления)) continue;
			bool долгаяТрата = вСписания.Вид == ВидСчёта.Деньги && вЗачисления.Вид == ВидСчёта.Долг;
			bool страхДоплата = вСписания.Вид == ВидСчёта.Долг && вЗачисления.Вид == ВидСчёта.Деньги;
			if (!долгаяТрата && !страхДоплата) continue; // не долговой кошелёк

			// Converts at today's rate, not at the term's date, using the debiting account's unit.
			decimal? сумма = службаКурсов.ВБазовой(срок.Сумма, вСписания.ЕдиницаИд, сегодня);
			if (сумма is null) continue;
			long долг = Деньги.ДоМинорной(сумма.Value);
			var начало = new DateOnly(срок.Дата.Year, срок.Дата.Month, 1);
			var (накоплено, срочные) = долги.GetValueOrDefault(начало);
			// A term from a debt account into a budget account adds to accrued; one from a budget
			// account into a debt account adds to upcoming.
			долги[начало] = страхДоплата
				? (накоплено + долг, срочные)
				: (накоплено, срочные + долг);
		}
		return долги;
	}
}
