/*
 * Loads the chosen operations once in the constructor and caches, for each, its date, note,
 * single-line sum, currency digits and symbol, plus a reason why a quantity cannot be set (empty
 * when it can). Display rows are rebuilt from that cache whenever the measure changes: each note
 * is searched for a number before the measure, year-like numbers are flagged, and a per-unit price
 * is derived. Ticking a row refreshes the summary and counters through its PropertyChanged
 * handler. Применить writes the ticked quantities through СлужбаОпераций and sets Готово.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Мастер количества: находит в примечаниях число перед мерой и проставляет его отмеченным записям.</summary>
public sealed class МастерКоличества : ObservableObject
{
	private readonly СессияБазы _сессия;
	/// <summary>
	/// Cached once per wizard; an empty Беда marks a record that may receive a quantity.
	/// </summary>
	private readonly List<(Guid Ид, DateOnly Дата, string Примечание, long Сумма, string Беда, int Знаков, string СимволВалюты)> _записи = new();
	private string _беда;
	private ПунктМеры? _мера;
	private string _отчёт;
	private bool _готово;

	public МастерКоличества(СессияБазы сессия, IReadOnlyList<Guid> операции)
	{
		_сессия = сессия;
		using var b = _сессия.СоздатьКонтекст();
		// Falls back to 2 decimal places when no unit is marked as base.
		Знаков = b.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая)?.ЗнаковПослеЗапятой ?? 2;
		foreach (var е in СлужбаСправочников.Упорядочить(b.ЕдиницыИзмерения.AsNoTracking().Where(е => !е.Архивная).ToList()))
			Меры.Add(new ПунктМеры(е.Ид, е.Название, е.Обозначение, е.ЗнаковПослеЗапятой));
		// Prefers the measure designated "л" (case-insensitive), otherwise the first one in the
		// ordered list, or null when there are none.
		_мера = Меры.FirstOrDefault(м => м.Обозначение.Equals("л", StringComparison.OrdinalIgnoreCase)) ?? Меры.FirstOrDefault();
		var расход = Возврат.РасходныеСтатьи(b);
		var опер = b.Операции.AsNoTracking().Include(о => о.Разбиение)
			.Where(о => операции.Contains(о.Ид)).ToList();
		var движения = b.Движения.AsNoTracking().Where(д => операции.Contains(д.ОперацияИд))
			.Join(b.Единицы.AsNoTracking(), д => д.ЕдиницаИд, е => е.Ид,
				(д, е) => new { д.ОперацияИд, е.ЗнаковПослеЗапятой, е.Символ, е.Код })
			.ToList().GroupBy(д => д.ОперацияИд)
			.ToDictionary(г => г.Key, г => (валюта: г.First().ЗнаковПослеЗапятой,
				символ: г.First().Символ.Length > 0 ? г.First().Символ : г.First().Код));
		foreach (var о in опер.OrderByDescending(о => о.Дата))
		{
			var примечание = о.Примечание ?? string.Empty;
			// A blank operation note is replaced by the note of its single split line, if there is
			// exactly one.
			if (примечание.Trim().Length == 0 && о.Разбиение.Count == 1)
				примечание = о.Разбиение[0].Примечание ?? string.Empty;
			// The checks run in order: a non-expense, non-income operation; more than one split
			// line; an income that is a purchase return; any other income; an expense whose line
			// already has a positive quantity; and finally an empty note.
			var беда = о.Вид is ВидОперации.Расход or ВидОперации.Доход
				? о.Разбиение.Count == 1
					? о.Вид != ВидОперации.Доход || !Возврат.Это(о.Вид, о.Разбиение[0].СтатьяИд, расход)
						? о.Вид == ВидОперации.Доход
							? "доход — количество ставится руками"
							: о.Разбиение[0].Количество is > 0 ? "количество уже стоит"
							: примечание.Trim().Length == 0 ? "примечание пустое"
							: string.Empty
						: "возврат покупки — не берём"
					: "в записи несколько строк — количество ставится в её карточке"
				: "не расход и не доход";
			// Operations without movements use the base unit's decimal places and an empty symbol.
			var (знаковВалюты, символВалюты) = движения.TryGetValue(о.Ид, out var д3) ? д3 : (Знаков, string.Empty);
			_записи.Add((о.Ид, о.Дата, примечание,
				о.Разбиение.Count == 1 ? о.Разбиение[0].Сумма : 0L, беда, знаковВалюты, символВалюты));
		}
		Пересобрать();
	}

	public ObservableCollection<ПунктМеры> Меры { get; } = new();

	public ObservableCollection<СтрокаКоличества> Строки { get; } = new();

	private int Знаков { get; }

	public ПунктМеры? Мера
	{
		get => _мера;
		set
		{
			// Rebuilds only when the selection actually changes.
			if (SetProperty(ref _мера, value))
				Пересобрать();
		}
	}

	public string Отчёт
	{
		get => _отчёт;
		private set => SetProperty(ref _отчёт, value);
	}

	public bool Готово
	{
		get => _готово;
		private set
		{
			if (SetProperty(ref _готово, value))
				OnPropertyChanged(nameof(НеГотово));
		}
	}

	public bool НеГотово => !_готово;

	public string Сводка { get; private set; } = string.Empty;

	public string Беда
	{
		get => _беда;
		private set
		{
			if (SetProperty(ref _беда, value))
				OnPropertyChanged(nameof(ЕстьБеда));
		}
	}

	public bool ЕстьБеда => _беда.Length > 0;

	public int Берём => Строки.Count(с => с.Взять);

	public bool ЕстьЧтоБрать => Берём > 0;

	private void Пересобрать()
	{
		Строки.Clear();
		Беда = string.Empty;
		var мера = Мера;
		foreach (var (ид, дата, примечание, сумма, беда, знаковДенег, символДенег) in _записи)
		{
			// The note is parsed only for records with no reason and only when a measure is
			// chosen.
			long? количество = беда.Length == 0 && мера is not null
				? КоличествоИзПримечания.Найти(примечание, мера.Обозначение, мера.Название, мера.Знаков)
				: null;
			var помеха = беда.Length > 0 ? беда
				: количество is null ? $"числа перед «{мера?.Обозначение}» в примечании нет"
				: string.Empty;
			// Year heuristic: with measure "л" and 3 decimals, a quantity of 2024000 is divisible
			// by 1000 and 2024 falls in 1900–2100, so the row is flagged.
			var похоже = количество is { } к
				&& мера is not null
				&& мера.Обозначение.Length == 1
				&& к % (long)Math.Pow(10, мера.Знаков) == 0
				&& к / (long)Math.Pow(10, мера.Знаков) is >= 1900 and <= 2100;
			var строка = new СтрокаКоличества(ид, дата.ToString("dd.MM.yyyy"), примечание, сумма, знаковДенег, символДенег)
			{
				Количество = количество,
				КоличествоПоказом = количество is { } кол && мера is not null ? $"{Деньги.Показать(кол, мера.Знаков)} {мера.Обозначение}" : string.Empty,
				ЦенаПоказом = количество is { } зн && зн > 0 && мера is not null
					? Цена(сумма, зн, мера.Знаков, знаковДенег) : string.Empty,
				Помеха = помеха,
				Замечание = похоже ? "похоже на год, а не на количество — отметьте сами, если это не так" : string.Empty
			};
			// Year-like rows are shown but left unticked.
			строка.Взять = строка.Можно && !похоже;
			// Re-ticking a row recomputes the summary and the Берём/ЕстьЧтоБрать counters.
			строка.PropertyChanged += (_, е) =>
			{
				if (е.PropertyName == nameof(СтрокаКоличества.Взять))
					Оповестить();
			};
			Строки.Add(строка);
		}
		Оповестить();
	}

	private string Цена(long сумма, long количество, int знаковМеры, int знаковДенег)
	{
		decimal чисел;
		decimal reference = 1m;
		// Scales the stored integer quantity down by the measure's decimals, e.g. 1500 with 3
		// decimals gives 1.5 units.
		for (var i = 0; i < знаковМеры; i++) reference *= 10m;
		чисел = количество / reference;
		if (чисел <= 0)
			return string.Empty;
		// The sum is divided by the unit count and then by Деньги.Множитель for the currency's
		// decimals.
		var денег = сумма / чисел / Деньги.Множитель(знаковДенег);
		// Shows two to four decimals and labels the price with the currently selected measure.
		return $"{денег.ToString("0.00##", CultureInfo.CurrentCulture)} за {Мера?.Обозначение ?? string.Empty}";
	}

	private void Оповестить()
	{
		var проставим = Строки.Count(с => с.Можно);
		var непроставим = Строки.Count - проставим;
		// Groups the skipped rows by reason, most frequent first; the count is omitted when one
		// reason covers every row.
		var пример = Строки
			.Where(с => !с.Можно)
			.GroupBy(с => с.Помеха.Length > 0 ? с.Помеха : $"числа перед «{Мера?.Обозначение}» нет")
			.OrderByDescending(г => г.Count())
			.Select(г => Строки.Count == г.Count() ? г.Key : $"{г.Key} — {г.Count()}")
			.ToList();
		// Either no records, the reasons nothing can be taken, or how many of all rows have a
		// quantity.
		Сводка = проставим == 0
			? пример.Count == 0 ? "Записей не нашлось." : $"Брать нечего: {string.Join("; ", пример)}."
			: $"Нашлось в {проставим} из {Строки.Count}{(непроставим > 0 ? $"; остальные {непроставим} — со словами, почему не взяты." : ".")}";
		OnPropertyChanged(nameof(Сводка));
		OnPropertyChanged(nameof(Берём));
		OnPropertyChanged(nameof(ЕстьЧтоБрать));
	}

	public string Применить()
	{
		if (Мера is not { } мера)
		{
			Беда = "Мера не выбрана.";
			return Беда;
		}
		var пометить = Строки
			.Where(с => с.Взять && с.Количество is > 0)
			.Select(с => (с.ОперацияИд, с.Количество!.Value))
			.ToList();
		if (пометить.Count == 0)
		{
			Беда = "Ничего не отмечено: отметьте галочками строки, которым проставить количество.";
			return Беда;
		}
		Беда = string.Empty;
		using var b = _сессия.СоздатьКонтекст();
		// Returns the number of operations updated and messages for those that could not be.
		var (проставлено, непонятные) = new СлужбаОпераций(b).ПоставитьКоличество(пометить, мера.Ид);
		Отчёт = проставлено == 0
			? $"Ничего не проставлено.{(непонятные.Count > 0 ? " " + string.Join(" ", непонятные) : string.Empty)}"
			: $"Количество проставлено записям: {проставлено}. Цена за единицу посчитается сама — из суммы и количества."
				+ (непонятные.Count > 0 ? " Не вышло: " + string.Join(" ", непонятные) : string.Empty);
		// Setting Готово also raises НеГотово for the view.
		Готово = true;
		return Отчёт;
	}
}
