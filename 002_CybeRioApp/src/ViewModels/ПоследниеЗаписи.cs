/*
 * Builds short captions for the newest operations on the main screen. Прочитать ranks confirmed or
 * non-recurring operations by revision time, drops revisions that wrote too many rows, loads the
 * first ten with their movements and split rows, and hands them to the private Описать in ranked
 * order. The public Описать also reaches deleted operations by id. The private Описать loads
 * account, category and unit lookups and builds caption and detail text, using Когда for the
 * relative time.
 */
using System.Globalization;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>Последние по ревизии записи — для главного экрана.</summary>
public static class ПоследниеЗаписи
{
	public const int Сколько = 10;

	/// <summary>Массовое сохранение: если одной ревизией записалось больше пяти строк, такие записи целиком не попадают в список последних.</summary>
	public const int МассовоеСохранение = 5;

	public static List<ПоследняяЗапись> Прочитать(КонтекстБазы база, DateTime сейчас)
	{
		// Неподтверждённые строки повторений — не запись, в журнале им не место: только
		// подтверждённые и записи без повторения.
		var последние = база.Операции.AsNoTracking()
			.Where(о => о.Подтверждена || о.ПовторениеИд == null)
			.OrderByDescending(о => о.РевизияUtc).ThenByDescending(о => о.СозданоUtc).ThenByDescending(о => о.Дата).ThenByDescending(о => о.ПорядокВДне)
			.Select(о => new { о.Ид, о.РевизияUtc }).Take(400).ToList();

		// Массовую запись — много строк с одной ревизией — исключаем целиком.
		var массовые = последние.GroupBy(к => к.РевизияUtc).Where(г => г.Count() > МассовоеСохранение).Select(г => г.Key).ToHashSet();
		// Only the 400 sampled rows are grouped, so a revision counts as mass only by its rows in
		// that sample. Six rows sharing one revision are all dropped, while five stay.
		var иды = последние.Where(к => !массовые.Contains(к.РевизияUtc)).Select(к => к.Ид).Take(Сколько).ToList();
		// The dictionary lookup loses the ranked order, so the next line rebuilds it from иды and
		// skips any id that did not load.
		var поИд = база.Операции.AsNoTracking().Include(о => о.Движения).Include(о => о.Разбиение).Where(о => иды.Contains(о.Ид)).ToDictionary(о => о.Ид);
		var порядок = иды.Where(поИд.ContainsKey).Select(ид => поИд[ид]).ToList();
		return Описать(база, порядок, сейчас);
	}

	/// <summary>Описания записей по их идентификаторам (не более 200), включая удалённые.</summary>
	public static Dictionary<Guid, ПоследняяЗапись> Описать(КонтекстБазы база, IReadOnlyCollection<Guid> иды, DateTime сейчас)
	{
		const int МаксимумИдов = 200;
		// Ids past the first 200 get no entry in the result.
		var пачка = иды.Take(МаксимумИдов).ToList();
		var операции = база.Операции.IgnoreQueryFilters().AsNoTracking().Include(о => о.Движения).Include(о => о.Разбиение)
			.Where(о => пачка.Contains(о.Ид)).ToList();
		// У неудалённой операции удалённые движения и строки разбиения не показываются.
		foreach (var о in операции)
		{
			// A deleted operation keeps all its movements and split rows. A live one keeps only
			// the undeleted ones. The lists are replaced in place so the private Описать sees the
			// filtered contents.
			var движения = о.Движения.Where(д => о.УдаленоUtc != null || д.УдаленоUtc == null).ToList();
			var разбиение = о.Разбиение.Where(р => о.УдаленоUtc != null || р.УдаленоUtc == null).ToList();
			о.Движения.Clear();
			о.Движения.AddRange(движения);
			о.Разбиение.Clear();
			о.Разбиение.AddRange(разбиение);
		}

		return Описать(база, операции, сейчас).ToDictionary(з => з.ОперацияИд);
	}

	private static List<ПоследняяЗапись> Описать(КонтекстБазы база, List<Операция> операции, DateTime сейчас)
	{
		// An empty list returns before the three lookup tables are queried.
		if (операции.Count == 0) return [];

		// Filters are ignored so deleted accounts and categories still show their names. Unknown
		// ids show "?".
		var счета = база.Счета.IgnoreQueryFilters().AsNoTracking().ToDictionary(с => с.Ид, с => с.Название);
		var статьи = база.Статьи.IgnoreQueryFilters().AsNoTracking().ToDictionary(с => с.Ид, с => с.Название);
		var единицы = база.Единицы.AsNoTracking().ToDictionary(е => е.Ид);

		string Счёт(Guid ид) => счета.GetValueOrDefault(ид, "?");

		string Сумма(long сумма, Guid единицаИд, bool сПлюсом)
		{
			var единица = единицы.GetValueOrDefault(единицаИд);
			// An unknown unit falls back to two decimals and no symbol. A known one shows its
			// symbol, or its code when the symbol is empty.
			var текст = Деньги.Показать(сумма, единица?.ЗнаковПослеЗапятой ?? 2, true);
			if (сПлюсом && сумма > 0) текст = "+" + текст;
			var символ = единица == null ? string.Empty : (единица.Символ.Length > 0 ? единица.Символ : единица.Код);
			return символ.Length > 0 ? $"{текст} {символ}" : текст;
		}

		string Статья(Операция о)
		{
			// A common category wins. Otherwise the first split row by Порядок then Ид is shown
			// plus a count, so three rows give "name и ещё 2".
			if (о.ОбщаяСтатьяИд is { } ид && статьи.TryGetValue(ид, out var название)) return название;
			var строки = о.Разбиение.OrderBy(р => р.Порядок).ThenBy(р => р.Ид).ToList();
			if (строки.Count > 0) return статьи.GetValueOrDefault(строки[0].СтатьяИд, "?") + (строки.Count > 1 ? $" и ещё {строки.Count - 1}" : string.Empty);
			return о.Вид == ВидОперации.Доход ? "Доход" : "Расход";
		}

		var результат = new List<ПоследняяЗапись>();
		foreach (var о in операции)
		{
			// Sorting ascending puts the most negative movement first. For a transfer of -500 and
			// +500 the caption is "source → destination" with an unsigned 500.
			var движения = о.Движения.OrderBy(д => д.Сумма).ToList();
			string подпись, сумма = string.Empty, счет = string.Empty;
			switch (о.Вид)
			{
				case ВидОперации.Расход:
				case ВидОперации.Доход:
					подпись = Статья(о);
					if (движения.Count > 0)
					{
						сумма = Сумма(движения.Sum(д => д.Сумма), движения[0].ЕдиницаИд, true);
						счет = Счёт(движения[0].СчётИд);
					}
					break;
				// A transfer or exchange with fewer than two movements falls to default and is
				// captioned "Запись".
				case ВидОперации.Перевод when движения.Count >= 2:
					подпись = Счёт(движения[0].СчётИд) + " → " + Счёт(движения[^1].СчётИд);
					сумма = Сумма(Math.Abs(движения[0].Сумма), движения[0].ЕдиницаИд, false);
					break;
				case ВидОперации.Обмен when движения.Count >= 2:
					подпись = Счёт(движения[0].СчётИд) + " → " + Счёт(движения[^1].СчётИд);
					сумма = Сумма(Math.Abs(движения[0].Сумма), движения[0].ЕдиницаИд, false);
					break;
				default:
					подпись = о.Вид switch
					{
						ВидОперации.НачальныйОстаток => "Начальный остаток",
						ВидОперации.Переоценка => "Переоценка",
						_ => "Запись",
					};
					if (движения.Count > 0)
					{
						сумма = Сумма(движения[0].Сумма, движения[0].ЕдиницаИд, true);
						счет = Счёт(движения[0].СчётИд);
					}
					break;
			}
			// Counts as changed when revision and creation times differ by more than two seconds
			// either way.
			var изменена = (о.РевизияUtc - о.СозданоUtc).Duration() > TimeSpan.FromSeconds(2);
			var части = new List<string> { о.Дата.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) };
			if (счет.Length > 0) части.Add(счет);
			части.Add((изменена ? "изменена " : "заведена ") + Когда(о.РевизияUtc, сейчас));
			результат.Add(new ПоследняяЗапись(о.Ид, сумма.Length > 0 ? подпись + "  ·  " + сумма : подпись, string.Join("  ·  ", части)));
		}
		return результат;
	}

	public static string Когда(DateTime ревизияUtc, DateTime сейчас)
	{
		// The revision is treated as UTC and shown in local time, and its date is compared with
		// the date of сейчас.
		var время = DateTime.SpecifyKind(ревизияUtc, DateTimeKind.Utc).ToLocalTime();
		var час = время.ToString("HH:mm", CultureInfo.InvariantCulture);
		if (время.Date == сейчас.Date) return "сегодня в " + час;
		if (время.Date == сейчас.Date.AddDays(-1)) return "вчера в " + час;
		var дата = время.ToString(время.Year == сейчас.Year ? "dd.MM" : "dd.MM.yyyy", CultureInfo.InvariantCulture);
		return дата + " в " + час;
	}
}
