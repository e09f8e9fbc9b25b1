/*
 * Builds the intended split of money across meanings for a date range, trying three sources in
 * turn: a manual allocation from settings, then budget periods overlapping the range, then actual
 * spending plus savings-goal contributions. The budget path clamps the range to today and assigns
 * each day to one period. It scales each period's planned rows by its share of days, spreads
 * expense plans across meanings in proportion to the article's positive actual balances, and gives
 * leftover income to the reserves meaning. Goal contributions come from ЦелиОтрезка and are added
 * on top in both non-manual paths, while goals skipped there carry a reason string instead of an
 * amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data
{
	/// <summary>
	/// Смыслы — слой раскладки трат.
	/// </summary>
	public sealed partial class СлужбаСмыслов
	{
		/// <summary>
		/// Намерение за отрезок: сначала «рукой» — явная раскладка из настроек;
		/// без неё — бюджеты, пересекающие отрезок; без них — траты и цели отрезка.
		/// </summary>
		public НамерениеСмыслов Намерение(DateOnly с, DateOnly по, DateOnly сегодня)
		{
			var ОСвязанных = Основа();
			var смыслы      = ОСвязанных.Смыслы;
			// With fewer than two meanings there is nothing to split, so no intention is produced.
			if (смыслы.Count < 2) return НамерениеСмыслов.Нет;

			var рукой = Настройки.Глубина.Намерение(dbContext);
			if (рукой.Count > 0)
			{
				var расклад = смыслы.Select(о => new ДоляСмысла(о.Ид, о.Название, о.Цвет, о.Значок, рукой.GetValueOrDefault(о.Ид)))
				                    .ToList();
				// A manual allocation whose sums are all zero or missing for the current meanings
				// is ignored, and the budget path runs instead.
				if (расклад.Any(д => д.Сумма > 0))
				{
					return new(ОткудаНамерение.Рукой, расклад, 0, 0, 0, false, 0, default, [], 0);
				}
			}

			/*
			 * Отрезок обрезаем по сегодня. Цели — только когда сегодня внутри отрезка.
			 */
			var идУСмысла = смыслы.Select(о => о.Ид).ToHashSet();
			var сегодняВОболочке = с <= сегодня && по >= сегодня;
			// The goals check uses the unclamped range, but goals are computed after clamping, so
			// goal months run from с to today; a range wholly in the future ends with по before с
			// and yields nothing.
			if (по > сегодня) по = сегодня;
			if (по < с) return НамерениеСмыслов.Нет;
			var цели = сегодняВОболочке ? ЦелиОтрезка(с, по, сегодня, идУСмысла) : [];

			var периоды = dbContext.ПериодыБюджета.AsNoTracking()
			                      .Where(п => п.ДатаС <= по && п.ДатаПо >= с).ToList();
			if (периоды.Count == 0)
			{
				// Without budgets, the spending path runs only when at least one goal counts;
				// otherwise the empty result still carries the goals so their reasons are
				// returned.
				return цели.Any(ц => ц.ВСчёте) ? ТратыИЦели(с, по, смыслы, цели) : НамерениеСмыслов.Нет with { Цели = цели };
			}
			var дни = периоды.Select(п => п.Ид).ToList();
			var строкиБюджета = dbContext.СтрокиБюджета.AsNoTracking()
			                            .Where(р => дни.Contains(р.ПериодИд)).ToList();
			var статьи = ОСвязанных.Статьи;
			var подсчёт = Посчитать(с, по);

			var суммы = смыслы.ToDictionary(о => о.Ид, _ => 0m);

			// Доходы бюджета берутся вместо фактических, только если доходные строки есть в каждом периоде.
			var unmapped = 0m;
			var расход = 0m;
			var доходы = 0m;
			var строк = 0;
			var спешка  = false;
			var смыслыСтатей = ОСвязанных.СмыслСтатьи;

			// Каждый день отрезка отдаём самому короткому из покрывающих его периодов, при равенстве — позднему.
			var выбран = периоды.ToDictionary(п => п.Ид, _ => 0);
			// Each day of the clamped range is visited once, so a longer period fully covered by
			// shorter ones wins zero days and is skipped below, though its name is still listed in
			// the result.
			for (var день = с; день <= по; день = день.AddDays(1))
			{
				var к = периоды
				        .Where(п => п.ДатаС <= день && день <= п.ДатаПо)
				        .OrderBy(п => п.ДатаПо.DayNumber - п.ДатаС.DayNumber).ThenByDescending(п => п.ДатаС).FirstOrDefault();
				if (к != null)
				{
					выбран[к.Ид]++;
				}
			}

			var выбраныВсе = true;
			foreach (var период in периоды)
			{
				if (выбран[период.Ид] == 0) continue;

				// Доля периода, что пришлась на отрезок: выбранные дни к длине периода.
				double дней = период.ДатаПо.DayNumber - период.ДатаС.DayNumber + 1;
				// Example: a 31-day period with 10 chosen days gives 10/31, so a planned 3100
				// contributes 1000.
				var экстраполяция = (decimal)(выбран[период.Ид] / дней);

				var строкиПериода = строкиБюджета.Where(р => р.ПериодИд == период.Ид).ToList();
				// Only periods that won days reach this check, so a skipped period without income
				// rows does not disable budgeted income.
				if (!строкиПериода.Any(р => р.СтатьяИд is { } ид && статьи.TryGetValue(ид, out var ст) && ст.Тип == ТипСтатьи.Доход)) выбраныВсе = false;
				строк += строкиПериода.Count(р => р.СтатьяИд != null);
				var строкиСоСтатьёй = строкиПериода.Where(р => р.СтатьяИд is { } ид && статьи.ContainsKey(ид)).ToList();

				foreach (var строка in строкиСоСтатьёй)
				{
					var статья = статьи[строка.СтатьяИд!.Value];

					// A row is skipped when another row of the same period has an article in this
					// one's branch (Item1 is the path). Only the deepest rows count, so a parent and
					// its child are never both added.
					if (строкиСоСтатьёй.Any(д => д.СтатьяИд != строка.СтатьяИд
					        && Путь.ВходитВ(статьи[д.СтатьяИд!.Value].Item1, статья.Item1))) continue;

					var план = строка.ПланСумма * экстраполяция;
					if (статья.Тип == ТипСтатьи.Доход)
					{
						спешка = true;
						доходы += план;
						continue;
					}
					расход += план;
					// The article's actual balances from Посчитать are grouped by meaning, and
					// only positive totals are kept, so meanings with a zero or negative net
					// balance get no share.
					var сальдо = подсчёт.СтатьиПоСмыслам
						.Where(п => п.Key.Статья == строка.СтатьяИд)
						.GroupBy(п => п.Key.Смысл)
						.Select(g => (Смысл: g.Key, Сальдо: g.Sum(п => п.Value)))
						.Where(и => и.Сальдо > 0)
						.ToList();
					var всего = сальдо.Sum(и => и.Сальдо);

					// With no positive actual balance, the whole plan goes to the article's own
					// meaning when it is among the current meanings, else to unmapped.
					if (всего <= 0)
					{
						if (смыслыСтатей.GetValueOrDefault(строка.СтатьяИд!.Value) is { } смыслСтатьи
						    && суммы.ContainsKey(смыслСтатьи))
						    суммы[смыслСтатьи] += план;
						else unmapped += план;
						continue;
					}

					foreach (var и in сальдо)
					{
						// Example: a plan of 1000 with balances 300 and 100 splits into 750 and
						// 250; a null or unknown meaning's share goes to unmapped.
						var доля = план * и.Сальдо / всего;
						if (и.Смысл != null && суммы.ContainsKey(и.Смысл.Value))
						{
						    суммы[и.Смысл.Value] += доля;
						    continue;
						}
						unmapped += доля;
					}
				}
			}

			спешка &= выбраныВсе;
			// Budgeted income is used only when some income row was seen and every chosen period
			// had one; otherwise ДоходЗа supplies income for the range.
			var доход     = спешка ? доходы : ДоходЗа(с, по);
			var наЦели = 0m;
			foreach (var c in цели.Where(ц => ц.ВСчёте))
			{
				суммы[c.Смысл!.Value] += c.ЗаОтрезок;
				наЦели += c.ЗаОтрезок;
			}
			// Reserves never go negative; when there is no reserves meaning, or it is not among
			// the current meanings, the remainder is dropped and reported as zero.
			var запасы = Math.Max(0, доход - расход - наЦели);

			// Остаток дохода после трат и целей — смыслу запасов.
			var зап = СмыслЗапасов();
			if (зап != null && суммы.ContainsKey(зап.Value)) суммы[зап.Value] += запасы;
			else запасы = 0;

			// Amounts are rounded to whole numbers with Math.Round, which for decimals rounds
			// halves to even.
			return new НамерениеСмыслов(ОткудаНамерение.Бюджет,
				     смыслы.Select(о => new ДоляСмысла(о.Ид, о.Название, о.Цвет, о.Значок, (long)Math.Round(суммы[о.Ид]))).ToList(),
				     (long)Math.Round(unmapped), (long)Math.Round(расход), (long)Math.Round(доход), спешка,
				     (long)Math.Round(запасы), зап, периоды.OrderBy(п => п.ДатаС).Select(п => п.Название).ToList(), строк) with
			{
				Цели = цели
			};
		}

		/// <summary>
		/// Отрезок без бюджетов: намерение — траты смыслов за отрезок и взносы целей.
		/// </summary>
		private НамерениеСмыслов ТратыИЦели(DateOnly с, DateOnly по, List<Смысл> смыслы,
			List<ЦельВНамерении> цели)
		{
			var подсчёт = Посчитать(с, по);
			var суммы = смыслы.ToDictionary(х => х.Ид, _ => 0m);
			var unmapped = 0m;
			foreach (var ((_, см), сальдо) in подсчёт.СтатьиПоСмыслам)
			{
				if (см != null && суммы.ContainsKey(см.Value)) суммы[см.Value] += сальдо;
				else unmapped += сальдо;
			}
			// Expense is taken before goal contributions are added, so it covers actual balances
			// only; unlike the budget path, negative balances here reduce their meaning's sum.
			var расход = суммы.Values.Sum() + unmapped;
			foreach (var ц in цели.Where(ц => ц.ВСчёте)) суммы[ц.Смысл!.Value] += ц.ЗаОтрезок;

			var доход     = ДоходЗа(с, по);
			var расклад = смыслы.Select(х => new ДоляСмысла(х.Ид, х.Название, х.Цвет, х.Значок, (long)Math.Round(суммы[х.Ид]))).ToList();
			return new(ОткудаНамерение.ТратыИЦели, расклад, (long)Math.Round(unmapped), (long)Math.Round(расход),
				     (long)Math.Round(доход), false, 0, default, [], 0) { Цели = цели };
		}

		/// <summary>
		/// Цели копилок для намерения за отрезок: взнос к сроку, приведённый к длине отрезка.
		/// Цель, что в намерение не входит, несёт причину.
		/// </summary>
		private List<ЦельВНамерении> ЦелиОтрезка(DateOnly с, DateOnly по, DateOnly сегодня,
			HashSet<Guid> смыслы)
		{
			var цели = ЦелиБазы.Прочитать(dbContext);
			if (цели.Count == 0) return [];

			var ид = цели.Select(ц => ц.СчётИд).ToList();
			var счета = dbContext.Счета.AsNoTracking().Where(х => ид.Contains(х.Ид))
			               .Select(х => new { х.Ид, х.Название, х.СмыслИд }).ToList()
			               .ToDictionary(х => х.Ид);
			// Ranges longer than a year skip every goal, because the contribution is derived from
			// today's remaining amount and deadline.
			var длиннееГода = по.DayNumber - с.DayNumber > 366;
			// 30.4375 is the average month length (365.25 / 12); a 31-day range counts as about
			// 1.018 months, so a monthly 5000 becomes about 5092.
			var месяцев = (по.DayNumber - с.DayNumber + 1) / 30.4375;

			var результат = new List<ЦельВНамерении>();
			foreach (var цель in цели)
			{
				// Skipped goals keep their name and deadline but carry zero amounts and a reason.
				ЦельВНамерении Мимо(string почему) =>
					new(цель.Название, цель.Срок, 0, 0, default, почему);

				if (длиннееГода)
				{
					результат.Add(Мимо("отрезок длиннее года, а взнос цели — сегодняшний"));
					continue;
				}
				if (цель.Срок is not { } срок)
				{
					результат.Add(Мимо("без срока: темпа не задаёт"));
					continue;
				}
				if (срок <= сегодня) { результат.Add(Мимо($"срок {срок:dd.MM.yyyy} прошёл")); continue; }
				if (!счета.TryGetValue(цель.СчётИд, out var копилка))
				{
					результат.Add(Мимо("копилки больше нет"));
					continue;
				}
				if (копилка.СмыслИд is not { } смысл || !смыслы.Contains(смысл))
				{
					результат.Add(Мимо($"у копилки «{копилка.Название}» нет смысла"));
					continue;
				}
				if (ЦелиБазы.Отложено(dbContext, цель, сегодня) is not { } отложено)
				{
					результат.Add(Мимо($"у копилки «{копилка.Название}» нет курса к основной валюте"));
					continue;
				}
				if (отложено >= цель.Сумма) { результат.Add(Мимо("уже достигнута")); continue; }

				// Only the part not yet saved is spread to the deadline, and a negative saved
				// amount counts as zero.
				var взнос = ЦелиБазы.КСроку(цель.Сумма - Math.Max(0, отложено), срок, сегодня).НаМесяц;
				результат.Add(new(цель.Название, срок, взнос,
					(long)Math.Round(взнос * месяцев), смысл, null));
			}
			return результат;
		}
	}
}
