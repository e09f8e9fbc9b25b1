/*
 * Builds the list of accounts that have gone without records for too long and offers to archive
 * them. The constructor and every real change of Срок reread candidates from СлужбаСчетов through
 * a fresh context. Each candidate becomes a СтрокаУборки with its balance and record text, and the
 * model subscribes to its changes so ticking a row refreshes Отмечено and Итог. ВАрхив gathers the
 * ticked ids and archives them in one batch inside an undo-journal action.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Отмена;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Счета, в которых давно не было записей, — предложение убрать их в архив. Какие именно — решает
/// СлужбаСчетов; модель только подписывает остатки и даты и архивирует отмеченные.
/// </summary>
public sealed class УборкаСчетовМодель : ObservableObject
{
	/// <summary>
	/// This is a factory, not a context: each reread and each archive opens and disposes its own
	/// context.
	/// </summary>
	private readonly Func<КонтекстБазы> _контекст;
	private readonly DateOnly _сегодня;
	private СрокТишины _срок;

	public УборкаСчетовМодель(Func<КонтекстБазы> контекст, DateOnly? сегодня = null)
	{
		_контекст = контекст;
		// Callers can pin "today"; otherwise it is the local date at construction and stays fixed
		// for the model's lifetime.
		_сегодня = сегодня ?? DateOnly.FromDateTime(DateTime.Today);
		// The starting term is the second entry, 12 months ("год").
		_срок = Сроки[1];
		Перечитать();
	}

	/// <summary>Сроки на выбор — число месяцев и подпись.</summary>
	public IReadOnlyList<СрокТишины> Сроки { get; } = [
		new(6, "полгода"), new(12, "год"), new(24, "два года"), new(36, "три года"),
	];

	public ObservableCollection<СтрокаУборки> Строки { get; } = [];

	/// <summary>Меняется — спрос к базе заново, а не фильтр в памяти.</summary>
	public СрокТишины Срок
	{
		get => _срок;
		set
		{
			// A null value is ignored, and the list is reread only when SetProperty reports an
			// actual change.
			if (value is not null && SetProperty(ref _срок, value))
				Перечитать();
		}
	}

	public bool ЕстьСтроки => Строки.Count > 0;
	public bool НетСтрок => Строки.Count == 0;

	public int Отмечено => Строки.Count(с => с.Отмечен);
	public string Итог => Строки.Count == 0
		? $"Счетов без записей дольше, чем {Срок.Подпись}, нет — убирать нечего."
		: $"Молчат дольше, чем {Срок.Подпись}: {Строки.Count} {Склонить(Строки.Count, "счёт", "счёта", "счетов")}. " +
		  $"Отмечено: {Отмечено}." + (Строки.Any(с => с.ЕстьОстаток)
			  ? " Счета с остатком сами не отмечаются — деньги в архив молча не прячем." : "");

	/// <summary>Пересобрать список.</summary>
	public void Перечитать()
	{
		// Old rows are unsubscribed before clearing, so discarded rows can no longer raise updates
		// on this model.
		foreach (СтрокаУборки старая in Строки) старая.PropertyChanged -= СтрокаСменилась;
		Строки.Clear();

		using КонтекстБазы контекст = _контекст();
		var единицы = контекст.Единицы.AsNoTracking().ToDictionary(е => е.Ид);
		var ru = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
		var служба = new СлужбаСчетов(контекст);
		foreach (КандидатВАрхив к in служба.КандидатыВАрхив(_сегодня, Срок.Месяцев))
		{
			единицы.TryGetValue(к.ЕдиницаИд, out var единица);
			// If the unit is missing, the text uses 2 decimal places and no symbol; otherwise the
			// symbol prefers Символ and falls back to Код.
			int знаков = единица?.ЗнаковПослеЗапятой ?? 2;
			string символ = единица is null ? "" : единица.Символ.Length > 0 ? единица.Символ : единица.Код;
			// A zero balance gives empty text, and TrimEnd removes the trailing space when the
			// symbol is empty.
			string остаток = к.Остаток == 0 ? "" : $"остаток {Деньги.Показать(к.Остаток, знаков)} {символ}".TrimEnd();
			string записей = к.ПоследняяЗапись is { } п
				? $"последняя запись {п.ToString("dd.MM.yyyy", ru)} · {к.Записей} {Склонить(к.Записей, "запись", "записи", "записей")}"
				: к.ИзПереноса
					? "записей нет, перенесён из старой версии"
					: $"записей нет, заведён {к.Заведён.ToString("dd.MM.yyyy", ru)}";
			var строка = new СтрокаУборки(к, остаток, записей);
			строка.PropertyChanged += СтрокаСменилась;
			Строки.Add(строка);
		}
		// Clear and Add do not notify the computed properties, so they are raised once after the
		// rebuild.
		Оповестить();
	}

	public void ОтметитьВсе(bool отметить)
	{
		foreach (СтрокаУборки строка in Строки) строка.Отмечен = отметить;
	}

	/// <summary>Убрать отмеченные в архив, или сказать, почему нет.</summary>
	public int ВАрхив(out string? беда)
	{
		беда = null;
		List<Guid> ids = Строки.Where(с => с.Отмечен).Select(с => с.Кандидат.Ид).ToList();
		if (ids.Count == 0) { беда = "Не отмечено ни одного счёта."; return 0; }

		using КонтекстБазы контекст = _контекст();
		ИтогЗаписи итог;
		using (var действие = ЖурналОтмены.Начать("архив старых счетов")
			       .Предмет<Счёт>(null, $"{ids.Count} {Склонить(ids.Count, "счёт", "счёта", "счетов")}"))
			итог = new СлужбаСчетов(контекст).АрхивироватьПачкой(ids);
		// On failure every objection text is joined with spaces and 0 is returned; on success the
		// count of ticked ids is returned.
		if (!итог.Удалось) { беда = string.Join(" ", итог.Возражения.Select(в => в.Текст)); return 0; }
		return ids.Count;
	}

	private void СтрокаСменилась(object? о, System.ComponentModel.PropertyChangedEventArgs е)
	{
		if (е.PropertyName == nameof(СтрокаУборки.Отмечен))
		{
			OnPropertyChanged(nameof(Отмечено));
			OnPropertyChanged(nameof(Итог));
		}
	}

	private void Оповестить()
	{
		OnPropertyChanged(nameof(ЕстьСтроки));
		OnPropertyChanged(nameof(НетСтрок));
		OnPropertyChanged(nameof(Отмечено));
		OnPropertyChanged(nameof(Итог));
	}

	internal static string Склонить(int n, string один, string два, string пять)
	{
		// Worked values: 21 gives м=21, д=1, so "счёт"; 12 falls in 11–14, so "счетов"; 23 gives
		// "счёта"; 0 gives д=0, so "счетов".
		int м = n % 100, д = n % 10;
		if (м is >= 11 and <= 14) return пять;
		return д switch { 1 => один, >= 2 and <= 4 => два, _ => пять };
	}
}

/// <summary>Какие счета считать «давно ими не пользовались» — числом месяцев и подписью.</summary>
public sealed record СрокТишины(int Месяцев, string Подпись)
{
	/// <summary>
	/// Only the label is returned, e.g. "год" for (12, "год").
	/// </summary>
	public override string ToString() => Подпись;
}
