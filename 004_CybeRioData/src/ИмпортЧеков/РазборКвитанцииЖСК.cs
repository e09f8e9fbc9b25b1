/*
 * Turns the extracted lines of a housing-cooperative utility bill into a parsed receipt. Разобрать
 * first passes each page to Таблица, which finds the service table header by word positions and
 * turns its rows into items, returning the table total and summed benefits through ref parameters.
 * It then joins all lines into one text and reads the billing period, monthly charge, amount due,
 * debt or overpayment and payment in month with the generated regexes. Next it reconciles these
 * figures, adding a debt line or an overpayment offset. Recipient, INN, account number, due date
 * and the meter readings from Показания are filled in last.
 */
using System.Globalization;
using System.Text.RegularExpressions;

using CybeRio.Core;
using CybeRio.Data.ИмпортВыписок;
using CybeRio.Data.Счётчики;

namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Кварплата: квитанция из «Личного кабинета» ЖСК/ТСЖ. Текст уже извлечён (PdfPig или Tesseract по скану).
/// Сумма услуг сверяется с «Начислено за месяц»; долг прошлых месяцев идёт отдельной строкой,
/// переплата зачитывается «не деньгами».
/// </summary>
public static partial class РазборКвитанцииЖСК
{
	/// <summary>
	/// Index plus one is the month number; Период matches only these lowercase nominative forms, so
	/// any other spelling gives no period.
	/// </summary>
	private static readonly string[] Месяцы =
		{ "январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август",
		  "сентябрь", "октябрь", "ноябрь", "декабрь" };

	/// <summary>Это квитанция из «Личного кабинета» ЖСК — есть подписи таблицы
	/// («Вид платежа», «Льготы», «Нач.»), итог к оплате или переплата и ФЛС.</summary>
	public static bool ЭтоКвитанцияЖСК(string текст) =>
		текст.Contains("Вид платежа", StringComparison.OrdinalIgnoreCase)
		&& текст.Contains("Льготы", StringComparison.OrdinalIgnoreCase)
		&& текст.Contains("Нач.", StringComparison.OrdinalIgnoreCase)
		&& (текст.Contains("Итого к оплате", StringComparison.OrdinalIgnoreCase)
			|| текст.Contains("Итого переплата", StringComparison.OrdinalIgnoreCase))
		&& текст.Contains("ФЛС", StringComparison.Ordinal);

	/// <summary>Разбор квитанции по пути к pdf.</summary>
	public static РазобранныйЧек Разобрать(string путь) =>
		Разобрать(ЧтениеPdf.Страницы(путь), Path.GetFileName(путь));

	/// <summary>То же по уже прочитанным страницам строк.</summary>
	public static РазобранныйЧек Разобрать(List<List<СтрокаPdf>> страницы, string? файл)
	{
		List<string> Замечания = new();
		List<string> Наблюдения = new();
		List<ПозицияЧека> Позиции = new();
		long? Итог = null; // строка ИТОГО таблицы услуг
		// Accumulated across all pages through the ref parameter of Таблица and reported once as
		// an observation.
		long Льготы = 0;
		foreach (List<СтрокаPdf> Страница in страницы)
			Таблица(Страница, Позиции, ref Итог, ref Льготы);

		// Lines are trimmed, blanks dropped and joined with newlines, so the multiline
		// ПолучательПлатежа regex sees one PDF row per line.
		string Весь = string.Join("\n", страницы.SelectMany(с => с)
			.Select(с => с.Текст.Trim()).Where(с => с.Length > 0));
		(int Месяц, int Год) = Период(Весь);
		// «Начислено за [месяц]» — прописью и с годом.
		long? НачисленоЗаМесяц = Копейки(Поле(НачисленоЗа(), Весь));
		// «Итого переплата» — та же сумма с минусом.
		Match МИтог = ИтогоКОплате().Match(Весь);
		// The Unicode minus is replaced so Копейки accepts it; the word «переплата» then forces a
		// negative value whatever sign is printed, e.g. «Итого переплата 150,00» becomes -15000.
		long? ИтогВМесяце = МИтог.Success ? Копейки(МИтог.Groups[2].Value.Replace('−', '-')) : null;
		if (ИтогВМесяце is { } И && МИтог.Groups[1].Value.StartsWith("перепл", StringComparison.OrdinalIgnoreCase))
			ИтогВМесяце = -Math.Abs(И);
		// «Долг на DATE» / «Переплата на DATE» — по знаку: долг +, переплата −.
		Match МДолг = ДолгНа().Match(Весь);
		// An unparsable amount counts as zero debt; «Переплата» makes the value negative.
		long Долг = МДолг.Success ? Копейки(МДолг.Groups[3].Value.Replace('−', '-')) ?? 0 : 0;
		if (МДолг.Success && МДолг.Groups[1].Value.StartsWith("Переплат", StringComparison.OrdinalIgnoreCase))
			Долг = -Math.Abs(Долг);
		// Date label reused in the debt line name and the observations; empty when no «Долг на»
		// line exists.
		string ДолгНаДату = МДолг.Success ? $"на {МДолг.Groups[2].Value}" : string.Empty;
		// «Оплачено в [месяце]» уменьшает долг.
		Match МОплачено = ОплаченоВ().Match(Весь);
		// Only a positive payment applies: with «Долг на 01.05.2024 5000,00» and «Оплачено в мае
		// 2024 3000,00», Долг drops from 500000 to 200000 kopecks after the observation records
		// both figures.
		if (МОплачено.Success && Копейки(МОплачено.Groups[2].Value) is { } Опл && Опл > 0)
		{
			Наблюдения.Add((МДолг.Success ? $"{(Долг < 0 ? "Переплата" : "Долг")} " : "Оплачено")
				+ (МДолг.Success ? $"{ДолгНаДату} {Деньги.Показать(Math.Abs(Долг))}, оплачено" : string.Empty)
				+ $" в {МОплачено.Groups[1].Value} {Деньги.Показать(Опл)}.");
			// This subtraction also runs without a debt line, so a payment alone leaves Долг
			// negative and it is then treated like an overpayment below.
			Долг -= Опл;
			ДолгНаДату += " с оплаченным в " + МОплачено.Groups[1].Value;
			// Removes the leading space left when ДолгНаДату started out empty.
			ДолгНаДату = ДолгНаДату.TrimStart();
		}
		// Computed after all pages; it is the last fallback for the monthly amount and the figure
		// checked against it.
		long СуммаУслуг = Позиции.Sum(п => п.Сумма);
		// По месяцу: начислено за месяц → иначе ИТОГО таблицы → иначе сумма услуг.
		long Месяц2 = НачисленоЗаМесяц ?? Итог ?? СуммаУслуг;
		// With no parsed services, a single generic item carrying the whole monthly amount is
		// added, unless that amount is zero.
		if (Позиции.Count == 0)
		{
			Замечания.Add("В квитанции не нашлось ни одной услуги.");
			if (Месяц2 > 0) Позиции.Add(new ПозицияЧека("Жилищно-коммунальные услуги", Месяц2, 1m, Месяц2));
		}
		else if (СуммаУслуг == Месяц2)
			Наблюдения.Add($"Услуги сходятся с начисленным за месяц: {Деньги.Показать(Месяц2)}");
		else
			Замечания.Add($"Услуги дают {Деньги.Показать(СуммаУслуг)}, а начислено за месяц — "
				+ $"{Деньги.Показать(Месяц2)}: расхождение {Деньги.Показать(Месяц2 - СуммаУслуг, 2, true)}.");
		// Zero here means either nothing was found or the bill itself shows zero.
		if (Месяц2 == 0) Замечания.Add("Не нашлось, сколько начислено за месяц.");
		if (Льготы > 0)
			Наблюдения.Add($"Льготы {Деньги.Показать(Льготы)} — скидкой в строках услуг: "
				+ "цена — тариф, сумма — к оплате после льготы.");

		// «Итого к оплате» расходится с начисленным: долг прошлых месяцев — отдельной строкой,
		// переплата — зачётом «не деньгами».
		string Хвост = string.Empty;
		// Part of the charge covered by an earlier overpayment; it is moved from Безналичными to
		// Бонусами, so the two always add up to Месяц2.
		long ЗачтеноПереплатой = 0;
		// Keeps the monthly charge alone when the receipt total is raised to include the debt.
		long? ИтогаБезДолга = null;
		if (ИтогВМесяце is { } ИтогVal && ИтогVal != Месяц2)
		{
			// The overpayment case accepts the due amount either clamped at zero or raw, while
			// debt must add up exactly; e.g. charge 400000, Долг -50000, due 350000 matches, and
			// Долг -500000 with due 0 matches through Math.Max(0, -100000).
			if (Долг < 0 && (ИтогVal == Math.Max(0, Месяц2 + Долг) || ИтогVal == Месяц2 + Долг)
				|| Долг > 0 && Долг + Месяц2 == ИтогVal)
			{
				string Начислено = Деньги.Показать(Месяц2);
				string Итого = Деньги.Показать(ИтогVal);
				if (Долг > 0)
				{
					// Долг прошлых месяцев строкой: начислено + долг = к оплате.
					Позиции.Add(new ПозицияЧека($"Долг прошлых месяцев · {ДолгНаДату}", Долг, 1m, Долг) { ДолгПрошлых = true });
					// The receipt total becomes the amount due, and the plain monthly charge is
					// kept separately.
					ИтогаБезДолга = Месяц2;
					Месяц2 = ИтогVal;
					Наблюдения.Add($"Начислено {Начислено} + долг {ДолгНаДату} {Деньги.Показать(Долг)}"
						+ $" = к оплате {Итого}: долг — строкой «Долг прошлых месяцев».");
					Хвост = $" · с долгом {Деньги.Показать(Долг)}";
				}
				else
				{
					// Прошлая переплата зачтена этим месяцем: итого = начислено − переплата.
					ЗачтеноПереплатой = Math.Min(-Долг, Месяц2);
					if (-Долг > Месяц2)
						Наблюдения.Add($"Переплата {ДолгНаДату} {Деньги.Показать(-Долг)} больше начисленного "
							+ $"{Начислено}: платить нечего, всё начисленное — «не деньгами» (заплачено раньше).");
					else
						Наблюдения.Add($"Начислено {Начислено} − переплата {ДолгНаДату} {Деньги.Показать(-Долг)}"
							+ $" = к оплате {Итого}: со счёта — {Итого}, переплата — «не деньгами».");
					Хвост = $" · переплата {Деньги.Показать(-Долг)} зачтена";
				}
			}
			else
			{
				// An unexplained difference changes no amounts; the receipt keeps the monthly
				// charge and only notes the amount due.
				Хвост = $" · к оплате {Деньги.Показать(ИтогVal)}";
				Замечания.Add($"К оплате {Деньги.Показать(ИтогVal)}, а начислено за месяц "
					+ $"{Деньги.Показать(Месяц2)} — разница не объясняется ни долгом, ни переплатой, проверьте квитанцию.");
			}
		}

		// Each of these falls back to text (empty string or «Оплата ЖКУ») when the pattern does
		// not match.
		string Кому = Получатель(Весь);
		string ИннПолучателя = Поле(Инн(), Весь);
		string НомерФлс = Поле(Флс(), Весь);
		string Период2 = Месяц > 0 ? $"{Месяцы[Месяц - 1]} {Год}" : string.Empty;
		// Due date is the 10th of the month after the period, e.g. March 2024 gives 10 April 2024;
		// without a period the date after «КВИТАНЦИЯ» is used, or null.
		DateOnly? Дата = Месяц > 0
			? new DateOnly(Год, Месяц, 1).AddMonths(1).AddDays(9) // за месяц — до 10-го числа следующего
			: ДатаКвитанции(Весь);
		if (Месяц == 0) Замечания.Add("Расчётный период в квитанции не нашёлся.");
		// The own fingerprint combines account number and period, e.g. «жск:123456|2024-03», and
		// is null if either is missing; readings are dated the last day of the period month.
		РазобранныйЧек Квитанция = new(ВидЧека.Приход, Кому, ИннПолучателя, Дата, string.Empty, Месяц2, Позиции,
			Наблюдения, Замечания)
		{
			Безналичными = Месяц2 - ЗачтеноПереплатой,
			Бонусами = ЗачтеноПереплатой,
			МестоРасчётов = Кому, Файл = файл, Услуги = true,
			ИтогБезДолга = ИтогаБезДолга,
			Документ = ВидДокумента.СчётКОплате,
			Примечание = (Период2.Length > 0 ? $"ЖКУ за {Период2}" : "Квитанция ЖКУ") + Хвост,
			СвойОтпечаток = НомерФлс.Length > 0 && Месяц > 0 ? $"жск:{НомерФлс}|{Год:0000}-{Месяц:00}" : null,
			Показания = Месяц > 0 ? Показания(страницы, файл, Кому,
				new DateOnly(Год, Месяц, 1).AddMonths(1).AddDays(-1)) : null
		};
		return Квитанция;
	}

	/// <summary>
	/// Разбор таблицы услуг по координатам подписей шапки (порядок колонок у ЖСК
	/// Вид/Объем/Тариф/Работы/Нач./Перерасчет/…/льготы/…/Всего).
	/// </summary>
	private static void Таблица(List<СтрокаPdf> страница, List<ПозицияЧека> позиции, ref long? поИтого, ref long льготыВсего)
	{
		// Only the first row containing the whole words Вид, Объем or Объём, and Всего counts as
		// the header; pages without it add nothing.
		int ш = страница.FindIndex(с => Есть(с, "Вид") && (Есть(с, "Объем") || Есть(с, "Объём")) && Есть(с, "Всего"));
		if (ш < 0) return;
		IReadOnlyList<СловоPdf> Шапка = страница[ш].Слова;
		// Left edge sits 30 units left of «Вид»; the local X returns NaN for a caption missing
		// from the header.
		double лево = X("Вид") - 30, право;
		double X(string что) => Шапка.FirstOrDefault(с => Равно(с.Текст, что))?.Лево ?? double.NaN;
		double тариф = X("Тариф"), объём = X("Объем"), нач = X("Нач."),
			льготы = X("Льготы"), всего = X("Всего");
		// Тариф, Нач. and Всего are required; Объём and Льготы are optional, and NaN columns are
		// removed before numbers are matched to the nearest caption. The right edge is the nearest
		// caption more than 5 units right of «Всего», or «Всего» plus 40.
		if (double.IsNaN(тариф) || double.IsNaN(всего) || double.IsNaN(нач)) return;
		// В части шаблонов подпись — «Объём».
		if (double.IsNaN(объём)) объём = X("Объём");
		// Правая граница таблицы — первая подпись шапки правее «Всего».
		право = Шапка.Where(с => с.Лево > всего + 5).Select(с => с.Лево).DefaultIfEmpty(всего + 40).Min() - 1;
		// Отрицательные строки — перерасчёты: их разносим по услугам после таблицы.
		List<(string Название, long Сумма)> Долги = new();
		(string Имя, double Лево)[] Столбцы = new (string Имя, double Лево)[]
			{ ("тариф", тариф), ("объём", объём), ("нач", нач), ("льготы", льготы), ("всего", всего) }
			.Where(к => !double.IsNaN(к.Лево)).ToArray();

		// Rows after the header are read until ИТОГО; words outside the left and right edges are
		// ignored.
		foreach (СтрокаPdf С in страница.Skip(ш + 1))
		{
			List<СловоPdf> Ряд = С.Слова.Where(с => с.Лево >= лево && с.Лево < право).ToList();
			if (Ряд.Count == 0) continue;
			// ИТОГО is recognised only as the first word kept in the row.
			bool Итоговая = Равно(Ряд[0].Текст, "ИТОГО");
			// Слова левее «Объёма» (без него — «Тарифа») — название услуги, числа привязываются
			// к столбцу по ближайшей подписи шапки.
			List<string> Название = new();
			Dictionary<string, string> Ячейки = new();
			foreach (СловоPdf c in Ряд)
			{
				// MinNumber ignores NaN, so a missing «Объём» falls back to «Тариф»; once any
				// number has filled a cell, later words never join the name.
				if (c.Лево < double.MinNumber(тариф, объём) - 15 && Ячейки.Count == 0)
					Название.Add(c.Текст);
				else
				{
					// A word counts as a number if it starts with a digit after any leading minus;
					// it goes to the caption nearest by left edge, and TryAdd keeps the first
					// number per column.
					string v = c.Текст.TrimStart('-', '−');
					if (v.Length > 0 && char.IsDigit(v[0]))
						Ячейки.TryAdd(Столбцы.MinBy(к => Math.Abs(к.Лево - c.Лево)).Имя,
							c.Текст.Replace('−', '-'));
				}
			}
			if (Итоговая)
			{
				// Итого по столбцу — не строка услуги.
				поИтого = Ячейки.TryGetValue("всего", out string? ВсегоИтого) ? Копейки(ВсегоИтого) : null;
				break;
			}

			// Stars, colons and commas from the printed layout are stripped from the ends of the
			// name.
			string Текст = string.Join(" ", Название).Trim(' ', '*', ':', ',');
			// Rows without a name or without a parsable «Всего» are skipped.
			if (Текст.Length > 0 && Ячейки.TryGetValue("всего", out string? ВсегоСтроки) && Копейки(ВсегоСтроки) is { } Сумма)
			{
				if (Сумма < 0)
					Долги.Add((Текст, Сумма));
				else
				{
					// Price falls back to the row sum when the tariff is absent or unparsable, and
					// volume falls back to 1 when absent or not positive.
					long ЦенаКоп = Ячейки.TryGetValue("тариф", out string? ТекстТарифа) ? (Копейки(ТекстТарифа) ?? Сумма) : Сумма;
					(decimal Расход, string Мера) = Ячейки.TryGetValue("объём", out string? ТекстОбъёма) ? Объём(ТекстОбъёма) : (1m, string.Empty);
					if (Расход <= 0) Расход = 1;
					long? НачИз = Ячейки.TryGetValue("нач", out string? ТекстНач) ? Копейки(ТекстНач) : null;
					// Benefit is «Нач.» minus «Всего» when the charge is larger, otherwise the
					// «Льготы» column clamped at zero.
					long ЛьготаКоп = НачИз is { } Вместо && Вместо > Сумма
						? Вместо - Сумма
						: Ячейки.TryGetValue("льготы", out string? ТекстЛьгот) ? Math.Max(0, Копейки(ТекстЛьгот) ?? 0) : 0;
					int? Скидка = null;
					string Пометка = Текст;
					if (ЛьготаКоп > 0 && Сумма > 0)
					{
						long Начислено = НачИз ?? Сумма + ЛьготаКоп;
						// Скидка в сотых процента — от тарифа × объём, если он сходится
						// с начисленным до 1 %, иначе от начисленного.
						decimal ДоЛьготы = ЦенаКоп * Расход;
						// Example: tariff 2500 × volume 40 = 100000 agrees with charged 100000,
						// sum 80000, so the denominator is 100000 and the discount is (1 − 0.8) ×
						// 10000 = 2000 hundredths, i.e. 20 %.
						decimal Знаменатель = Math.Abs(ДоЛьготы - Начислено) <= Начислено / 100m && ДоЛьготы > Сумма ? ДоЛьготы : Начислено;
						if (Знаменатель > Сумма) Скидка = (int)Math.Round((1m - (decimal)Сумма / Знаменатель) * 10000m, MidpointRounding.AwayFromZero);
						else Пометка += $" · льгота {Деньги.Показать(ЛьготаКоп)}";
						// Only benefits on rows with a positive sum enter the total.
						льготыВсего += ЛьготаКоп;
					}
					else if (ЛьготаКоп > 0)
						Пометка += $" · льгота {Деньги.Показать(ЛьготаКоп)}";
					позиции.Add(new(Пометка, ЦенаКоп, Расход, Сумма) { Мера = Мера, СкидкаСотых = Скидка });
				}
			}
		}

		// Отрицательная строка вычитается из одноимённой услуги, а если такой нет — из самой крупной.
		foreach ((string НазваниеДолга, long Долг) in Долги)
		{
			// Matches the name before the first « · » ignoring case, and only where the service
			// stays non-negative; otherwise the largest service is tried.
			int ИндексУслуги = позиции.FindIndex(п => п.Название.Split(" · ")[0].Equals(НазваниеДолга, StringComparison.CurrentCultureIgnoreCase)
				&& п.Сумма + Долг >= 0);
			if (ИндексУслуги < 0 && позиции.Count > 0) ИндексУслуги = позиции.IndexOf(позиции.MaxBy(п => п.Сумма)!);
			// If even the largest service would go negative, the recalculation row is dropped.
			if (ИндексУслуги >= 0 && позиции[ИндексУслуги].Сумма + Долг >= 0)
			{
				ПозицияЧека Услуга = позиции[ИндексУслуги];
				// The sum changes, so the discount percent moves into the name and is cleared,
				// e.g. 2000 becomes « · льгота 20 %».
				позиции[ИндексУслуги] = Услуга with { Сумма = Услуга.Сумма + Долг,
					Название = Услуга.Название + (Услуга.СкидкаСотых is { } лс ? $" · льгота {лс / 100m:0.##} %" : string.Empty) + " · " + НазваниеДолга + " " + Деньги.Показать(Долг, 2, true),
					СкидкаСотых = null };
			}
		}
	}

	/// <summary>Объём из ячейки таблицы: число и единица измерения.</summary>
	private static (decimal Расход, string Мера) Объём(string текст)
	{
		// Leading number is the volume and the rest the unit; a failed match or parse gives (1,
		// empty).
		Match М = ОбъёмСМерой().Match(текст.Trim());
		if (!М.Success || !decimal.TryParse(М.Groups[1].Value.Replace(',', '.'),
			NumberStyles.Float, CultureInfo.InvariantCulture, out decimal единиц)) return (1, string.Empty);
		// Dots are trimmed from the ends, so «куб.м.» becomes «куб.м» before the mapping.
		string мера = М.Groups[2].Value.Trim(' ', '.');
		мера = мера.ToLowerInvariant() switch
		{
			"м2" or "кв.м" => "м²",
			"м3" or "куб.м" or "кб.м" => "м³",
			"гкал" => "Гкал",
			_ => мера
		};
		return (единиц, мера);
	}

	/// <summary>
	/// Показания счётчиков, записанные в самой квитанции: строки «ГВС/ХВС/ЭЭ/ЭЛ/ГАЗ номер
	/// предыдущие текущие» под шапкой с «Предыдущ…», дата поверки — строкой ниже.
	/// </summary>
	public static ПоказанияИзПисьма? Показания(IReadOnlyList<List<СтрокаPdf>> страницы,
		string файл, string откуда, DateOnly дата)
	{
		List<ПоказаниеИзПисьма> Были = new();
		foreach (List<СтрокаPdf> Страница in страницы)
		{
			// The first row with «Прибор» or «Услуга» is the header; the page is skipped unless
			// that row has a word starting with «Предыдущ».
			int Ш = Страница.FindIndex(с => Есть(с, "Прибор") || Есть(с, "Услуга"));
			if (Ш < 0 || !Страница[Ш].Слова.Any(с => с.Текст.StartsWith("Предыдущ", StringComparison.OrdinalIgnoreCase)))
				continue;
			// Meter lines are looked for only in the 12 rows below the header.
			for (int r = Ш + 1; r < Страница.Count && r <= Ш + 12; r++)
				if (СтрокаСчётчика().Match(Страница[r].Текст) is { Success: true } М)
				{
					// «ЭЛ» — то же, что «ЭЭ».
					string ВидСчётчика = М.Groups[1].Value.ToUpperInvariant() is "ЭЭ" or "ЭЛ" ? "ЭЭ" : М.Groups[1].Value.ToUpperInvariant();
					// Group 4 is the current reading; group 2 is the meter number and the previous
					// reading in group 3 is not stored.
					string Прибор = М.Groups[4].Value;
					if (decimal.TryParse(Прибор.Replace(',', '.'), NumberStyles.Float,
						CultureInfo.InvariantCulture, out decimal показание))
					{
						// Decimal places are counted from the text, e.g. «123,450» gives 3.
						int знаков = Прибор.Contains('.') || Прибор.Contains(',')
							? Прибор.Length - Прибор.IndexOfAny(['.', ',']) - 1 : 0;
						// Поверка — на следующей строке: «поверка 12.09.2032».
						DateOnly? ПоверкаДо = null;
						// Verification date is taken only from the line directly below the meter
						// line.
						if (r + 1 < Страница.Count && Поверка().Match(Страница[r + 1].Текст) is { Success: true } п
							&& DateOnly.TryParseExact(п.Groups[1].Value, "dd.MM.yyyy", CultureInfo.InvariantCulture,
								DateTimeStyles.None, out DateOnly д))
							ПоверкаДо = д;
						Были.Add(new(М.Groups[2].Value, ВидСчётчика, показание, знаков) { Поверка = ПоверкаДо });
					}
				}
		}
		// Null when no page yielded a reading; otherwise every reading is attributed to the file
		// and recipient.
		return Были.Count == 0 ? null : new(файл, дата, откуда, Были) { ИзСчёта = true };
	}

	// Получатель платежа — строка перед ИНН, с сокращением организационной формы.
	private static string Получатель(string весь)
	{
		// First line where text precedes «ИНН» and a digit; the text before it is the name.
		Match м = ПолучательПлатежа().Match(весь);
		string имя = м.Success ? м.Groups[1].Value.Trim().TrimEnd(',') : string.Empty;
		имя = Regex.Replace(имя, "Жилищно-строительный кооператив", "ЖСК", RegexOptions.IgnoreCase);
		// A group starting with lowercase «ж» gives ТСЖ, any other gives ТСН.
		имя = Regex.Replace(имя, "Товарищество собственников (жилья|недвижимости)",
			м2 => м2.Groups[1].Value.StartsWith('ж') ? "ТСЖ" : "ТСН", RegexOptions.IgnoreCase);
		return имя.Length > 0 ? имя : "Оплата ЖКУ";
	}

	// Расчётный период: месяц прописью и год; (0, 0), если не нашёлся.
	private static (int Месяц, int Год) Период(string весь)
	{
		Match м = ПериодКвитанции().Match(весь);
		if (!м.Success) return (0, 0);
		// An unknown month word gives IndexOf −1, so месяц is 0 and the period is (0, 0).
		int месяц = Array.IndexOf(Месяцы, м.Groups[1].Value.ToLowerInvariant()) + 1;
		return месяц <= 0 ? (0, 0) : (месяц, int.Parse(м.Groups[2].Value));
	}

	private static DateOnly? ДатаКвитанции(string весь) =>
		DateOnly.TryParseExact(Поле(Квитанция(), весь), "dd.MM.yyyy", CultureInfo.InvariantCulture,
			DateTimeStyles.None, out DateOnly д) ? д : null;

	/// <summary>
	/// Returns the first group trimmed, or an empty string when there is no match.
	/// </summary>
	private static string Поле(Regex образец, string весь)
	{
		Match м = образец.Match(весь);
		return м.Success ? м.Groups[1].Value.Trim() : string.Empty;
	}

	/// <summary>Сумма в рублях → копейки; на перерасчётах суммы бывают отрицательными.</summary>
	private static long? Копейки(string текст) =>
		Число().IsMatch(текст.Trim()) && decimal.TryParse(текст.Trim().Replace(',', '.'), NumberStyles.Float,
			CultureInfo.InvariantCulture, out decimal р)
			? (long)Math.Round(р * 100m, MidpointRounding.AwayFromZero) : null;

	// В строке есть такое слово целиком.
	private static bool Есть(СтрокаPdf строка, string слово) => строка.Слова.Any(с => Равно(с.Текст, слово));

	// Сравнение слова без учёта регистра и пробелов по краям.
	private static bool Равно(string слово, string какое) => string.Equals(слово.Trim(), какое, StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// The whole amount must be an optional minus, digits and an optional fraction, so «1 234,56»
	/// is rejected; Копейки rounds away from zero, so «12,345» gives 1235.
	/// </summary>
	[GeneratedRegex(@"^-?\d+(?:[.,]\d+)?$")]
	private static partial Regex Число();
	/// <summary>
	/// Number first, anything after it is the unit.
	/// </summary>
	[GeneratedRegex(@"^(\d+(?:[.,]\d+)?)(.*)$")]
	private static partial Regex ОбъёмСМерой();
	/// <summary>
	/// Month word and four-digit year, with an optional «месяц» between them.
	/// </summary>
	[GeneratedRegex(@"ПЕРИОД\s+([А-Яа-яЁё]+)\s+(?:месяц\s+)?(\d{4})", RegexOptions.IgnoreCase)]
	private static partial Regex ПериодКвитанции();
	/// <summary>
	/// Amounts in these patterns need exactly two decimal places.
	/// </summary>
	[GeneratedRegex(@"Начислено\s+за\s+[А-Яа-яЁё]+\s+\d{4}\s+(-?\d+[.,]\d{2})", RegexOptions.IgnoreCase)]
	private static partial Regex НачисленоЗа();
	[GeneratedRegex(@"Итого\s+(к\s+оплате|переплата)\s+([-−]?\d+[.,]\d{2})", RegexOptions.IgnoreCase)]
	private static partial Regex ИтогоКОплате();
	[GeneratedRegex(@"Оплачено\s+в\s+([А-Яа-яЁё]+\s+\d{4})\s+(-?\d+[.,]\d{2})", RegexOptions.IgnoreCase)]
	private static partial Regex ОплаченоВ();
	/// <summary>
	/// Groups: kind (debt or overpayment), date, amount with either minus sign.
	/// </summary>
	[GeneratedRegex(@"(Долг|Переплата)\s+на\s+(\d{1,2}\.\d{2}\.\d{4})\s+([-−]?\d+[.,]\d{2})", RegexOptions.IgnoreCase)]
	private static partial Regex ДолгНа();
	[GeneratedRegex(@"^(.+?)\s+ИНН\s*\d", RegexOptions.Multiline)]
	private static partial Regex ПолучательПлатежа();
	[GeneratedRegex(@"ИНН\s*(\d{10,12})")]
	private static partial Regex Инн();
	/// <summary>
	/// Account number needs at least six digits, with an optional «№».
	/// </summary>
	[GeneratedRegex(@"ФЛС\s*№?\s*(\d{6,})", RegexOptions.IgnoreCase)]
	private static partial Regex Флс();
	[GeneratedRegex(@"КВИТАНЦИЯ\s+(\d{2}\.\d{2}\.\d{4})", RegexOptions.IgnoreCase)]
	private static partial Regex Квитанция();
	/// <summary>
	/// Kind, optional КПУ, meter number of at least five digits or hyphens, previous and current
	/// readings, then end of line.
	/// </summary>
	[GeneratedRegex(@"^(ГВС|ХВС|ЭЭ|ЭЛ|ГАЗ)\b(?:\s+КПУ)?\s+([\d-]{5,})\s+(\d+(?:[.,]\d+)?)\s+(\d+(?:[.,]\d+)?)\s*$", RegexOptions.IgnoreCase)]
	private static partial Regex СтрокаСчётчика();
	/// <summary>
	/// Verification date in dd.MM.yyyy form.
	/// </summary>
	[GeneratedRegex(@"поверка\s+(\d{2}\.\d{2}\.\d{4})", RegexOptions.IgnoreCase)]
	private static partial Regex Поверка();
}
