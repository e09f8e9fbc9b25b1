namespace CybeRio.Data;

using CybeRio.Core;

/// <summary>
/// Окно ритма: дни от начала окна до его конца. Считать по окну — дело <see cref="СлужбаРитма"/>.
/// </summary>
/// <param name="С">Первый день окна.</param>
/// <param name="По">Последний день окна.</param>
/// <param name="Сегодня">Сегодняшний день: позже него дни не в учёте.</param>
/// <param name="НачалоУчёта">С какого дня идёт учёт; <c>null</c> — учёт ещё не начат.</param>
/// <param name="ЗнаковБазовой">Знаков после запятой у базовой валюты.</param>
/// <param name="Дни">Дни окна.</param>
/// <param name="ЕдиницаПоказаИд">В какой единице подаются суммы; <c>null</c> — базовая.</param>
/// <param name="МножительПоказа">Множитель база→показ; для базовой — единица.</param>
/// <param name="ЗнаковПоказа">Знаков после запятой у единицы показа.</param>
public sealed record РитмОкна(DateOnly С, DateOnly По, DateOnly Сегодня, DateOnly? НачалоУчёта, int ЗнаковБазовой, IReadOnlyList<ДеньРитма> Дни, Guid? ЕдиницаПоказаИд = null, decimal МножительПоказа = 1, int ЗнаковПоказа = 2)
{
	/// <summary>Сумма, переведённая в единицу показа.</summary>
	/// <param name="вБазовой">Сумма в базовой валюте, минорными единицами.</param>
	/// <returns>Сумма в минорных единицах единицы показа.</returns>
	public long ВПоказе(long вБазовой) => МножительПоказа == 1 ? вБазовой : Деньги.ДоМинорной(вБазовой * МножительПоказа);

	/// <summary>
	/// День в учёте: учёт начат, день не раньше его начала и не позже сегодняшнего.
	/// </summary>
	public bool ВУчёте(DateOnly дата) => НачалоУчёта is { } начало && дата >= начало && дата <= Сегодня;

	/// <summary>Недель: дней разделить на семь.</summary>
	public int Недель => Дни.Count / 7;

	/// <summary>Факты по ритму: <see cref="СлужбаРитма.Факты"/> считает по собранному окну.</summary>
	public ФактыРитма Факты(ЧтоВРитме что) => СлужбаРитма.Факты(this, что);
}

/// <summary>Факты ритма по одному предмету за окно.</summary>
/// <param name="Что">Кого считали.</param>
/// <param name="Пороги">Ступени: до первого порога — без значков, каждый следующий — ещё один; по возрастанию.</param>
/// <param name="ПорогКрупного">Порог крупной суммы; <c>null</c> — не задан.</param>
/// <param name="ПоДнямНедели">Столбики по дню недели.</param>
/// <param name="ПоЧислам">Столбики по числу месяца.</param>
/// <param name="ДнейУчёта">Дней окна в учёте.</param>
/// <param name="ДнейСоЗначением">Из них дней со значением.</param>
/// <param name="ДнейБезЗаписей">Из них без единой записи.</param>
/// <param name="ДлинныйПропуск">Самый длинный пропуск в учёте.</param>
/// <param name="СамыйБольшой">День, где сумма больше всего.</param>
/// <param name="Всего">Сумма по окну в базовой валюте.</param>
/// <param name="Впереди">Сумма впереди.</param>
/// <param name="ВпередиДней">Сколько дней впереди.</param>
/// <param name="ВпередиПо">По какой день впереди; <c>null</c> — таких дней нет.</param>
public sealed record ФактыРитма(ЧтоВРитме Что, IReadOnlyList<long> Пороги, long? ПорогКрупного, IReadOnlyList<СтолбикРитма> ПоДнямНедели, IReadOnlyList<СтолбикРитма> ПоЧислам, int ДнейУчёта, int ДнейСоЗначением, int ДнейБезЗаписей, ПропускУчёта ДлинныйПропуск, ДеньРитма СамыйБольшой, long Всего, long Впереди = 0, int ВпередиДней = 0, DateOnly? ВпередиПо = null)

{
	/// <summary>Разряд суммы по порогам: 0 — до первого, 1 — между первым и вторым, и так до последнего.</summary>
	/// <param name="значение">Модуль суммы в базовой валюте, минорными единицами.</param>
	/// <returns>Сколько порогов строго меньше суммы.</returns>
	public int Ступень(long значение)
	{
		// Stays 0 when the list is empty or the value does not exceed any threshold, including
		// negative values.
		var ступень = 0;
		// Every threshold is checked with no early exit, so the result is the count of thresholds
		// strictly below the value, even if the list is out of order. A value equal to a threshold
		// does not pass it. With thresholds 100, 500 and 2000, a value of 500 gives 1 and 501
		// gives 2. Duplicate thresholds each count, so two equal ones raise the step by two at
		// once.
		foreach (var порог in Пороги) if (значение > порог) ступень++;
		// The result always lies from 0 to the number of thresholds.
		return ступень;
	}

	/// <summary>Крупное ли — строго больше порога.</summary>
	/// <param name="значение">Модуль суммы в базовой валюте, минорными единицами.</param>
	/// <returns><c>true</c>, когда порог задан и сумма строго больше него.</returns>
	public bool Крупный(long значение) => ПорогКрупного is { } порог && значение > порог;
}
