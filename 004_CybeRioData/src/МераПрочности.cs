using System.Globalization;

namespace CybeRio.Data;

/// <summary>
/// Мера прочности копилки: сколько месяцев продержится домашний бюджет без
/// дохода, а при падении — на какой ступени.
/// </summary>
/// <remarks>
/// Формула:
/// <c>Месяцев = (Быстрые деньги [+ вложения в режиме «с вложениями»])
/// / (Обычные траты + Платежи по долгам − Доход × (1 − Падение))</c>
/// Запас считает <see cref="СлужбаПрочности"/>, смыслы тратного месяца —
/// <see cref="СлужбаМеры"/>; этот класс их только показывает.
/// </remarks>
public sealed record МераПрочности(
	ЗапасПрочности Запас,
	long Вложения,
	IReadOnlyList<СмыслМеры> Смыслы,
	long Неразнесено,
	long Кучи)
{
	/// <summary>
	/// Горизонт показа — 24 месяца: дольше показываем «больше двух лет».
	/// </summary>
	public const decimal Горизонт = 24M;

	public long БыстрыеДеньги => Запас.БыстрыеДеньги;

	public long ОбычныеТраты => Запас.ОбычныеТраты;

	/// <summary>Обычный доход (окно из запаса, в деньгах за месяц).</summary>
	public long Доход => Запас.ОбычныйДоход;

	/// <summary>Платежи по долгам за месяц.</summary>
	public long Платежи => Запас.ПлатежиПоДолгам;

	public bool МалоДанных => Запас.МалоДанных;

	/// <summary>
	/// Zero or negative income both count as no income.
	/// </summary>
	public bool НетДохода => Доход <= 0;

	/// <summary>Сколько из окна месяцев с реальным доходом — подпись «доход — ср. за N мес.».</summary>
	public int МесяцевСДоходом => Запас.Месяцы.Count(м => м.Доход > 0);

	/// <summary>Есть ли вообще строки «Из них:».</summary>
	public bool ЕстьСмыслы => Смыслы.Count > 0;

	/// <summary>
	/// Доля «Неразнесённого» от обычных трат. <c>null</c> — трат нет.
	/// </summary>
	public decimal? ДоляНеразнесённого =>
		ОбычныеТраты <= 0 ? null : (decimal)Неразнесено / ОбычныеТраты;

	/// <summary>Доля «Куч» от обычных трат. <c>null</c> — трат нет.</summary>
	public decimal? ДоляКуч =>
		ОбычныеТраты <= 0 ? null : (decimal)Кучи / ОбычныеТраты;

	/// <summary>Запас к деньгам: быстрые + (вложения, когда режим «с вложениями»).</summary>
	public long ЗапасНа(bool сВложениями) => БыстрыеДеньги + (сВложениями ? Вложения : 0);

	/// <summary>
	/// Лестница падения: ступень k — траты с «Неразнесённым» и первыми k смыслами,
	/// последняя ступень — «как жили», все обычные траты. Если смыслов нет —
	/// единственная ступень 0 = «как жили».
	/// </summary>
	public IReadOnlyList<СтупеньМеры> Ступени { get; } = Построить(Смыслы, Неразнесено, Запас.ОбычныеТраты);

	/// <summary>Ступень «как жили» — всегда последняя в ряде.</summary>
	public СтупеньМеры КакЖили => Ступени[^1];

	/// <summary>Первая ступень ряда.</summary>
	public СтупеньМеры Первая => Ступени[0];

	private static List<СтупеньМеры> Построить(IReadOnlyList<СмыслМеры> смыслы, long неразнесено, long все)
	{
		if (смыслы.Count == 0) return [new(0, null, все, true)];
		var ступени = new List<СтупеньМеры>(смыслы.Count);
		var нарастает = неразнесено;
		for (var к = 0; к < смыслы.Count; к++)
		{
			нарастает += смыслы[к].ВМесяц;
			// The last step takes all usual spending, not the running sum, so "as we lived" always
			// matches ОбычныеТраты. Steps are numbered from 1; only the no-purposes case has step
			// 0.
			ступени.Add(new СтупеньМеры(к + 1, смыслы[к], к == смыслы.Count - 1 ? все : нарастает, к == смыслы.Count - 1));
		}
		return ступени;
	}

	/// <summary>
	/// Сколько месяцев продержится запас при заданном падении дохода.
	/// <c>null</c> — расхода нет.
	/// </summary>
	public static decimal? Месяцев(long запас, long траты, long платежи, long доход, decimal падение)
	{
		// The drop is clamped to 0..1 and a negative reserve counts as zero. Example: spending
		// 50000, payments 10000, income 80000, drop 0.5 gives outflow 60000 − 40000 = 20000, so a
		// reserve of 120000 lasts 6 months. If income still covers everything, the result is null.
		var расход = (decimal)(траты + платежи) - доход * (1M - decimal.Clamp(падение, 0M, 1M));
		return расход <= 0M ? null : Math.Max(0L, запас) / расход;
	}

	/// <summary>Месяцев на заданной ступени лестницы (<paramref name="добавка"/> — виртуальные трата/платёж).</summary>
	public decimal? Месяцев(СтупеньМеры ступень, decimal падение, long запас, long добавка = 0)
		=> Месяцев(запас, ступень.Траты, Платежи + добавка, Доход, падение);

	/// <summary>
	/// Граница прочности: при каком падении дохода траты ступени (+ платежи и
	/// <paramref name="добавка"/>) ещё покрываются. На ступени «как жили» вместо
	/// платежей вычитается долговая нагрузка. Без дохода — <c>null</c>.
	/// </summary>
	public decimal? Граница(СтупеньМеры ступень, long добавка = 0)
	{
		if (НетДохода) return null;
		var правильно = !ступень.КакЖили
			? 1M - (decimal)(ступень.Траты + Платежи + добавка) / Доход
			: 1M - (decimal)ОбычныеТраты / Доход
				- Запас.ДолговаяНагрузка.GetValueOrDefault() - (decimal)добавка / Доход;
		// If spending exceeds income, the raw value goes negative and is shown as 0. Example:
		// spending 30000 and payments 10000 against income 80000 give 0.5.
		return decimal.Clamp(правильно, 0M, 1M);
	}

	/// <summary>Доход есть, но не покрывает обычные траты и платежи — запас тратится и без падения.</summary>
	public bool ТратитсяБезПадения(long добавка = 0) => !НетДохода && ОбычныеТраты + Платежи + добавка > Доход;

	/// <summary>«6.2 мес.»; больше <see cref="Горизонт"/> — «больше двух лет».</summary>
	public static string Словами(decimal? месяцев) => месяцев switch
	{
		null => "запас не тратится",
		> Горизонт => "больше двух лет",
		_ => месяцев.Value.ToString("0.0", Ру) + "\u00A0мес.",
	};

	/// <summary>
	/// A fixed culture keeps the number format independent of the machine's settings.
	/// </summary>
	private static readonly CultureInfo Ру = CultureInfo.GetCultureInfo("ru-RU");
}

/// <summary>
/// Расчёт меры прочности (<see cref="МераПрочности"/>): запас — <see cref="СлужбаПрочности"/>,
/// смыслы тратного месяца — <see cref="СлужбаСмыслов"/>; доли раскладываются
/// методом наибольших остатков.
/// </summary>
public sealed class СлужбаМеры(КонтекстБазы база)
{
	/// <summary>
	/// Мера прочности «сегодня»: запас + его траты, сведённые по смыслам.
	/// Траты без известного смысла идут в «Кучи» (статьи куч) или в «Неразнесённое»,
	/// куда уходит и остаток «Из них:» до месячных обычных трат.
	/// </summary>
	public МераПрочности Посчитать(DateOnly сегодня)
	{
		var ряд = new СлужбаПрочности(база).ПосчитатьРяд(сегодня);
		var службаСмыслов = new СлужбаСмыслов(база);
		var смыслы = службаСмыслов.Список();
		var статьяСмысл = службаСмыслов.СмыслыСтатей();
		var кучные = службаСмыслов.СтатьиКуч();

		var суммы = смыслы.ToDictionary(с => с.Ид, _ => 0M);
		decimal безСмысла = 0M, кучный = 0M;
		foreach (var ((статья, смысл), сумма) in ряд.Траты)
		{
			// A purpose id that is not in the current list counts as having no purpose.
			if ((смысл ?? статьяСмысл.GetValueOrDefault(статья)) is { } ид && суммы.ContainsKey(ид))
			{
				суммы[ид] += сумма;
			}
			else if (кучные.Contains(статья)) кучный += сумма;
			else безСмысла += сумма;
		}

		var обычныеТраты = ряд.Запас.ОбычныеТраты;
		// «Неразнесённое» и «Кучи» — последними весами рядом со смыслами.
		var веса = new List<decimal>();
		веса.AddRange(смыслы.Select(с => суммы[с.Ид]));
		// The order matters: purposes first, then no-purpose spending, then heaps, so части[^1] is
		// the heaps share.
		веса.Add(безСмысла);
		веса.Add(кучный);
		var части = Разложить(обычныеТраты, веса);
		var список = смыслы.Select((с, i) => new СмыслМеры(с.Ид, с.Название, с.Цвет, с.Значок, части[i])).ToList();
		// The remainder holds both the no-purpose share and the heaps share. Heaps are capped by
		// it, and by zero when it is negative.
		var неразнесено = обычныеТраты - списаныхЧастей(список);
		return new МераПрочности(ряд.Запас, ряд.Вложения, список,
			неразнесено, Math.Min(части[^1], Math.Max(0L, неразнесено)));

		static long списаныхЧастей(IReadOnlyList<СмыслМеры> с) => с.Sum(x => x.ВМесяц);
	}

	/// <summary>
	/// Разложение целого по весам по методу наибольших остатков, чтобы в сумме
	/// вышло ровно целое. Отрицательные веса считаются нулевыми.
	/// </summary>
	internal static long[] Разложить(long целое, IReadOnlyList<decimal> веса)
	{
		var части = new long[веса.Count];
		var сумма = веса.Sum(в => Math.Max(0M, в));
		// With no spending or no positive weight, every part is zero and the sum does not equal
		// the whole.
		if (целое <= 0 || сумма <= 0M) return части;
		var остатки = new decimal[веса.Count];
		var влито = 0L;
		for (var i = 0; i < веса.Count; i++)
		{
			var доля = target(веса[i], сумма, целое);
			части[i] = (long)Math.Floor(доля);
			остатки[i] = доля - части[i];
			влито += части[i];
		}

		foreach (var i in Enumerable.Range(0, веса.Count)
			.OrderByDescending(i => остатки[i]).ThenBy(i => i)
			.Take((int)Math.Max(0L, целое - влито))) части[i]++;
		return части;

		static decimal target(decimal вес, decimal всего, long целое) => целое * (Math.Max(0M, вес) / всего);
	}
}
