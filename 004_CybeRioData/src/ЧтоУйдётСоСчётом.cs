/*
 * Merges one account into a surviving account. First it strips what cannot simply move:
 * СтоимостьПосле on certain operations, repetitions, zero transfers between the two accounts, and
 * duplicate opening balances. Then it re-points every remaining reference from the source to the
 * target and deletes the source. A failing step returns its messages joined by spaces and stops at
 * once, while null means success. SaveChanges runs at several points, so changes saved before a
 * failure stay in place.
 */
using System.Linq.Expressions;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;
using static CybeRio.Data.Пачками;

namespace CybeRio.Data;

/// <summary>Что утащит за собой удаление счёта.</summary>
public sealed record ЧтоУйдётСоСчётом(
	string Название,
	int Записей,
	int Плановых,
	int Связанных,
	bool ЕстьДоговорКредита,
	IReadOnlyList<string> ДругиеСчета,
	string? Отказ = null);

/// <summary>Хозяйство для остатков: учёт и действия.</summary>
public sealed partial class СлужбаСчетов
{
	/// <summary>Сливает один счёт в счёт, который остаётся.</summary>
	public string? Слить(Guid изЧего, Guid воЧто)
	{
		var принёс = СверкиСЧисломПодОбъединение(изЧего, воЧто);
		// A null or empty list skips both the update and the extra save.
		if(принёс is not null && принёс.Count > 0)
		{
			foreach(var к in dbContext.Операции.Where(о => принёс.Contains(о.Ид)).ToList())
			{
				к.СтоимостьПосле = null;
			}
			dbContext.SaveChanges();
		}
		var ныне = DateOnly.FromDateTime(DateTime.Today);
		var рассрочки = new Повторения.СлужбаПовторений(dbContext);
		var записи = new СлужбаОпераций(dbContext);
		// Distinct keeps an id found by both ПравилаМежду and the СтавкаСчётаИд query from being
		// passed to Удалить twice.
		foreach(var рассрочка in ПравилаМежду(изЧего, воЧто)
			.Concat(dbContext.Повторения.AsNoTracking().Where(п => п.СтавкаСчётаИд == изЧего)
			.Select(п => п.Ид).ToList()).Distinct().ToList())
		{
			var убрано = рассрочки.Удалить(рассрочка, ныне);
			if(!убрано.Удалось) { return string.Join(" ", убрано.Возражения.Select(в => в.Текст)); }
		}
		// Only transfers whose second tuple item is 0 are deleted. A non-empty second item of the
		// result counts as a failure.
		if(записи.УдалитьПачкой(ПереводыМежду(изЧего, воЧто).Where(п => п.Item2 == 0).Select(п => п.Item1), null).Item2.Count > 0)
		{ return "Операция не найдена."; }
		// With no opening balance on the target, FirstOrDefault yields a default tuple whose Item1
		// is Guid.Empty, so the source's opening balances are not folded here and move with the
		// other movements below.
		var началоЦели = НачальныеОстатки(воЧто).FirstOrDefault();
		if(началоЦели.Item1 != Guid.Empty)
		{
			var уставка = НачальныеОстатки(изЧего);
			if(уставка.Count > 0)
			{
				var целевая = dbContext.Операции.First(о => о.Ид == началоЦели.Item1);
				var движение = dbContext.Движения.First(д => д.ОперацияИд == началоЦели.Item1 && д.СчётИд == воЧто);
				// For example, a target opening of 100 and source openings of 30 and -10 give 120,
				// and the target date moves back to the earliest source date if that is earlier.
				движение.Сумма += уставка.Sum(у => у.Item3);
				var ранняя = уставка.Min(у => у.Item2);
				if(ранняя < целевая.Дата) { целевая.Дата = ранняя; }
				// The folded sum is saved before the source opening operations are deleted.
				dbContext.SaveChanges();
				foreach(var начало in уставка)
				{
					var убрано = записи.Удалить(начало.Item1);
					if(!убрано.Удалось) { return string.Join(" ", убрано.Возражения.Select(в => в.Текст)); }
				}
				// If the folded amount nets to zero, for example 50 against -50, the target
				// opening operation is removed as well.
				if(движение.Сумма == 0 && !записи.Удалить(началоЦели.Item1).Удалось)
				{ return "Не удалось убрать нулевой начальный остаток."; }
			}
		}
		// The remaining source movements are re-pointed in bulk by Пачками.Поправить, using their
		// (Ид, ОперацияИд) pairs.
		Пачками.Поправить<ДвижениеПоСчёту>(dbContext,
			dbContext.Движения.AsNoTracking().Where(д => д.СчётИд == изЧего)
			.Select(д => new { д.Ид, д.ОперацияИд })
			.AsEnumerable()
			.Select(д => (д.Ид, д.ОперацияИд)).ToList(),
			д => д.СчётИд = воЧто, false);
		var из = dbContext.Счета.First(с => с.Ид == изЧего);
		var во = dbContext.Счета.First(с => с.Ид == воЧто);
		foreach(var план in dbContext.Повторения.Where(п => п.СчётИд == изЧего || п.СчётКудаИд == изЧего).ToList())
		{
			if(план.СчётИд == изЧего) { план.СчётИд = воЧто; }
			if(план.СчётКудаИд == изЧего) { план.СчётКудаИд = воЧто; }
		}
		var разрешаетСлияние = ПереводМеждуВСценарии(изЧего, воЧто);
		foreach(var строка in dbContext.СтрокиСценариев.Where(с => с.СчётИд == изЧего || с.СчётКудаИд == изЧего).ToList())
		{
			// Rows for which the predicate from ПереводМеждуВСценарии holds are deleted instead of
			// being re-pointed.
			if(разрешаетСлияние(строка)) { dbContext.СтрокиСценариев.Remove(строка); continue; }
			if(строка.СчётИд == изЧего) { строка.СчётИд = воЧто; }
			if(строка.СчётКудаИд == изЧего) { строка.СчётКудаИд = воЧто; }
		}
		dbContext.Сверки.RemoveRange(dbContext.Сверки.Where(с => с.СчётИд == изЧего));
		foreach(var твоя in dbContext.Машины.Where(м => м.СчётИд == изЧего).ToList())
		{
			твоя.СчётИд = воЧто;
		}
		foreach(var вложен in dbContext.Вложения.Where(в => в.СчётИд == изЧего).ToList())
		{
			вложен.СчётИд = воЧто;
		}
		foreach(var кассаКласса in dbContext.КассыКлассов.Where(к => к.СчётИд == изЧего).ToList())
		{
			кассаКласса.СчётИд = воЧто;
		}
		foreach(var человек in dbContext.ЛюдиСемьи.Where(ч => ч.СчётИд == изЧего || ч.КотёлИд == изЧего).ToList())
		{
			if(человек.СчётИд == изЧего) { человек.СчётИд = воЧто; }
			if(человек.КотёлИд == изЧего) { человек.КотёлИд = воЧто; }
		}
		foreach(var сроковый in dbContext.Сроки.Where(с => с.СчётИд == изЧего).ToList())
		{
			сроковый.СчётИд = воЧто;
		}
		foreach(var источник in dbContext.Счета.Where(с => с.СчётНачисленияИд == изЧего).ToList())
		{
			// The target itself gets null rather than a reference back to itself.
			источник.СчётНачисленияИд = источник.Ид == воЧто ? null : (Guid?)воЧто;
		}
		// The target takes the source's favourite order only if it was not already a favourite.
		// The source always loses the flag.
		if(из.Избранное && !во.Избранное)
		{
			во.Избранное = true;
			во.ПорядокИзбранного = из.ПорядокИзбранного;
		}
		из.Избранное = false;
		var ключИз = ПараметрыКредитов.Ключ(изЧего);
		var ключВо = ПараметрыКредитов.Ключ(воЧто);
		var своя = dbContext.Настройки.FirstOrDefault(н => н.Ключ == ключИз);
		// The credit setting moves only when the target has none of its own.
		if(своя is not null && !dbContext.Настройки.Any(н => н.Ключ == ключВо))
		{
			dbContext.Настройки.Add(new Настройка { Ключ = ключВо, Значение = своя.Значение });
			dbContext.Настройки.Remove(своя);
		}
		ПамятьСлияний.ПеревестиНастройки(dbContext, изЧего, воЧто);
		ПамятьСлияний.Запомнить(dbContext, "счёт.слит.", изЧего, воЧто);
		// All re-pointing is saved before Удалить removes the source account.
		dbContext.SaveChanges();
		var удалено = Удалить(изЧего);
		return удалено.Удалось ? null : string.Join(" ", удалено.Возражения.Select(в => в.Текст));
	}
}
