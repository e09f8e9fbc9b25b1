/*
 * Builds the inflation report tab for a chosen expense branch. Changes to the period, branch or
 * year-over-year flag call Перечитать, which asks СлужбаИнфляции for a result and turns it into
 * display strings, per-item rows with bar widths, and a yearly bar series set against Росстат
 * figures from БольшойМир. Two Свежесть trackers let calls with unchanged inputs skip work: one is
 * keyed by period, branch id and flag, the other only by branch id for the yearly series. Each
 * computation opens its own database context. Selecting a row rebuilds a side panel with that
 * item's monthly and per-store prices.
 */
using System.Collections.ObjectModel;
using System.Globalization;

using CommunityToolkit.Mvvm.ComponentModel;

using CybeRio.App.Views;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;

using Microsoft.EntityFrameworkCore;

using Деньги = CybeRio.Core.Деньги;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Инфляция по вашей корзине — вкладка отчёта «Инфляция» (экран 12-2, картинка).
/// Считает <see cref="CybeRio.Data.СлужбаИнфляции"/> под ветку дерева статей
/// и годовой ряд под него же, строит главное число с годовым сравнением и
/// список товаров с изменением цены.
/// </summary>
public sealed class ИнфляцияМодель : ObservableObject
{
	private readonly СессияБазы _сессия;

	/// <summary>
	/// Gates only recomputation from Отрезок; the Ветка and ГодКГоду setters recompute regardless
	/// of this flag.
	/// </summary>
	private bool _активен;
	private Отрезок? _отрезок;
	private ПунктСправочника? _ветка;
	private bool _годКГоду;

	private СтрокаИнфляции? _выбранная;

	private string _главное = string.Empty;
	private string _сравнение = string.Empty;
	private string _покрытие = string.Empty;
	private List<СтрокаИнфляции> _строки = [];
	/// <summary>
	/// Decimal places of the base currency, reread on every computation; 2 is used when no unit is
	/// marked base. Amounts from the service are scaled by this many places.
	/// </summary>
	private int _знаков = 2;
	private string _символ = string.Empty;

	/// <summary>
	/// Расходные ветки дерева статей с «Все покупки» первой.
	/// </summary>
	public ObservableCollection<ПунктСправочника> Ветки { get; } = [];

	private string _росстатПодпись = string.Empty;
	private List<СтолбикГода> _годы = [];

	private string _накопленное = string.Empty;

	private string _панельЗаголовок = string.Empty;
	private string _панельИтог = string.Empty;
	private List<ТочкаЛинии> _панельТочки = [];

	private List<СтрокаМагазинаЦены> _панельМагазины = [];
	private readonly Свежесть _свежесть;
	/// <summary>
	/// Separate tracker for the yearly series, keyed only by branch id, since that series is
	/// computed from today's date and the branch, not from the period or the flag.
	/// </summary>
	private readonly Свежесть _свежестьЛет;
	public ИнфляцияМодель(СессияБазы сессия)
	{
		_сессия = сессия;
		_свежесть = new Свежесть(сессия);
		_свежестьЛет = new Свежесть(сессия);
		ПеречитатьВетки();
	}

	/// <summary>
	/// Incremented only when the main result is actually computed, so skipped refreshes do not
	/// count.
	/// </summary>
	public int Подсчётов { get; private set; }

	public int ПодсчётовЛет { get; private set; }
	/// <summary>Ветка — фильтр покупок отчёта (null = все покупки).</summary>
	public ПунктСправочника? Ветка
	{
		get => _ветка;
		set { if (SetProperty(ref _ветка, value)) Перечитать(); }
	}

	/// <summary>Видна ли вкладка — пока не видна, смена отрезка её не пересчитывает.</summary>
	public bool Активен
	{
		get => _активен;
		// Only the switch to visible triggers a refresh; periods set while hidden are stored and
		// picked up here unless the key is still fresh.
		set { if (_активен != value) { _активен = value; if (value) Перечитать(); } }
	}

	public Отрезок? Отрезок
	{
		get => _отрезок;
		set { if (SetProperty(ref _отрезок, value) && _активен) Перечитать(); }
	}

	/// <summary>Сравнивать цены год к году по календарю вместо «отрезок против отрезка».</summary>
	public bool ГодКГоду
	{
		get => _годКГоду;
		set { if (SetProperty(ref _годКГоду, value)) Перечитать(); }
	}

	/// <summary>Главное число: «Ваша корзина подорожала на 12%».</summary>
	public string Главное { get => _главное; private set => SetProperty(ref _главное, value); }

	/// <summary>Годовое сравнение: «цены против «2026 год»».</summary>
	public string Сравнение { get => _сравнение; private set => SetProperty(ref _сравнение, value); }

	/// <summary>Покрытие: за какой покупкой стоят цены.</summary>
	public string Покрытие { get => _покрытие; private set => SetProperty(ref _покрытие, value); }

	/// <summary>Товары отрезка с их ценами.</summary>
	public List<СтрокаИнфляции> Строки
	{
		get => _строки;
		// ЕстьСтроки is computed from the list, so its change is raised by hand along with the
		// list.
		private set { SetProperty(ref _строки, value); OnPropertyChanged(nameof(ЕстьСтроки)); }
	}

	public bool ЕстьСтроки => _строки.Count > 0;

	/// <summary>Подпись к черте Росстата на графике — год данных (экран 12-2).</summary>
	public string РосстатПодпись { get => _росстатПодпись; private set => SetProperty(ref _росстатПодпись, value); }
	/// <summary>Столбики по годам с чертой Росстата.</summary>
	public List<СтолбикГода> Годы
	{
		get => _годы;
		private set { SetProperty(ref _годы, value); OnPropertyChanged(nameof(ЕстьГоды)); }
	}

	/// <summary>Два и больше лет рядом — и можно показать их столбиками.</summary>
	public bool ЕстьГоды => _годы.Count >= 2;

	/// <summary>Итог за все годы столбиками: «X выросли / подешевели … % в год за N лет. По Росстату за A–B — +C %».</summary>
	public string Накопленное { get => _накопленное; private set { SetProperty(ref _накопленное, value); OnPropertyChanged(nameof(ЕстьНакопленное)); } }

	public bool ЕстьНакопленное => _накопленное.Length > 0;

	public void Перечитать()
	{
		Отрезок? о = _отрезок;
		if (о is null) return;

		// The tuple of period, branch id and flag is the freshness key; an equal key means the
		// shown result is current and nothing is recomputed.
		var ключ = (о, _ветка?.Ид, _годКГоду);
		if (_свежесть.Свежо(ключ)) return;

		// The version from Начать is passed into the computation, which also stamps the yearly
		// tracker with it, and is then recorded with the key.
		var версия = _свежесть.Начать();
		ПеречитатьВнутри(о, версия);
		_свежесть.Посчитано(версия, ключ);
	}

	public void ПеречитатьЗаново()
	{
		// Clearing both trackers makes the following Перечитать compute even when period, branch
		// and flag are unchanged.
		_свежесть.Сбросить();
		_свежестьЛет.Сбросить();
		Перечитать();
	}

	private void ПеречитатьВнутри(Отрезок отрезок, Свежесть.Ключ ключ)
	{
		Подсчётов++;
		using КонтекстБазы база = _сессия.СоздатьКонтекст();

		// Without a base unit, formatting falls back to two places and an empty symbol; an empty
		// symbol falls back to the unit code.
		var base_ = база.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
		_знаков = base_?.ЗнаковПослеЗапятой ?? 2;
		_символ = base_?.Символ is { Length: > 0 } с ? с : base_?.Код ?? string.Empty;

		СлужбаИнфляции.Итог итог = СлужбаИнфляции.Посчитать(база, отрезок, НаборВетки(база), _годКГоду);

		Сравнение = "цены против «" + (_годКГоду ? отрезок.ПодписьГодомРаньше : отрезок.ПодписьПредыдущего) + "»";
		// ПроцентСотых is in hundredths of a percent, and null means nothing is comparable. For
		// example, 1200 gives "подорожала на 12%". A negative value is negated so the text carries
		// the direction and the number stays positive.
		Главное = итог.ПроцентСотых is null
			? "Сравнивать пока нечего"
			: итог.ПроцентСотых is > 0
				? "Ваша корзина подорожала на " + Процент(итог.ПроцентСотых!.Value)
				: итог.ПроцентСотых == 0
					? "Цены вашей корзины не изменились"
					: "Ваша корзина подешевела на " + Процент(-итог.ПроцентСотых!.Value);

		// Three cases: no spending at all, spending but none with item prices, or a coverage line
		// with the priced share, the comparable amount and the item count.
		Покрытие = итог.ПотраченоВсего <= 0
			? "Расходов за отрезок нет — и сравнивать нечего. Цены появляются из чеков или из «сколько куплено» в карточке расхода."
			: итог.ПотраченоСТоварами <= 0
				? "За отрезок нет покупок с ценами. Цены появляются из чеков («Загрузить…» или разбить покупку на части с названиями) — либо из «сколько куплено» в карточке расхода: «Бензин, 40 л» уже даёт цену литра."
				: $"Покрытие: товары с ценами — {Доля(итог.ПотраченоСТоварами, итог.ПотраченоВсего)} расходов отрезка, " +
				  $"из них сравнимо с прошлым — {Деньги.Показать(итог.ПотраченоСравнимых, _знаков, true)} {_символ} " +
				  $"({итог.Товары.Count} {Товаров(итог.Товары.Count)}).";

		// The yearly series is rebuilt only when the branch differs from the last computed one or
		// after ПеречитатьЗаново.
		if (!_свежестьЛет.Свежо(_ветка?.Ид))
		{
			ПодсчётовЛет++;
			ПосчитатьГоды(база);
			_свежестьЛет.Посчитано(ключ, _ветка?.Ид);
		}

		// The largest absolute change sets the scale, at least 1 so Пиксели never divides by zero.
		int макс = Math.Max(1, итог.Товары.Count == 0 ? 1 : итог.Товары.Max(т => System.Math.Abs(т.ИзменениеСотых)));

		// The largest change maps to 66 px and any nonzero change gets at least 2 px. With макс
		// 2000, a change of 500 gives 16.5 px and a change of 10 gives 2 px.
		double Пиксели(int сотых) => сотых == 0 ? 0d : Math.Max(2d, Math.Abs(сотых) * 66d / макс);

		Строки = итог.Товары.Select(т => new СтрокаИнфляции(
			т.Название,
			Деньги.Показать(т.ЦенаБыла, _знаков, true),
			Деньги.Показать(т.ЦенаСтала, _знаков, true),
			т.ИзменениеСотых == 0 ? "—" : (т.ИзменениеСотых > 0 ? "+" : "−") + Процент(System.Math.Abs(т.ИзменениеСотых)),
			Деньги.Показать(т.ПотраченоСтало, _знаков, true),
			т.ИзменениеСотых > 0,
			т.ИзменениеСотых < 0,
			т.ИзменениеСотых > 0 ? Пиксели(т.ИзменениеСотых) : 0,
			т.ИзменениеСотых < 0 ? Пиксели(т.ИзменениеСотых) : 0,
			т.Ключ)).ToList();

		// The selection is kept on the row with the same key if it is still present, otherwise the
		// first row, or null when the list is empty. A changed value rebuilds the panel through
		// the setter.
		Выбранная = _строки.FirstOrDefault(с => с.Ключ == _выбранная?.Ключ) ?? _строки.FirstOrDefault();
	}

	/// <summary>Выбранный товар — его панель справа (экран 12-2 с развёрнутой строкой).</summary>
	public СтрокаИнфляции? Выбранная
	{
		get => _выбранная;
		set { if (SetProperty(ref _выбранная, value)) ПерестроитьПанель(); }
	}

	public bool ЕстьПанель => _выбранная is not null;

	public string ПанельЗаголовок { get => _панельЗаголовок; private set => SetProperty(ref _панельЗаголовок, value); }

	public string ПанельИтог { get => _панельИтог; private set => SetProperty(ref _панельИтог, value); }

	/// <summary>Цена по месяцам одной линией.</summary>
	public List<ТочкаЛинии> ПанельТочки { get => _панельТочки; private set { SetProperty(ref _панельТочки, value); OnPropertyChanged(nameof(ЕстьЛинияПанели)); } }

	public bool ЕстьЛинияПанели => _панельТочки.Count > 1;

	/// <summary>Цена по магазинам — значащее сравнение.</summary>
	public List<СтрокаМагазинаЦены> ПанельМагазины { get => _панельМагазины; private set { SetProperty(ref _панельМагазины, value); OnPropertyChanged(nameof(ЕстьМагазиныПанели)); } }

	public bool ЕстьМагазиныПанели => _панельМагазины.Count > 0;

	public int Знаков => _знаков;

	private void ПерестроитьПанель()
	{
		OnPropertyChanged(nameof(ЕстьПанель));
		// Only points and stores are cleared here; ЕстьПанель, raised above, lets the view hide
		// the panel.
		if (_выбранная is null || _отрезок is null) { ПанельТочки = []; ПанельМагазины = []; return; }

		using КонтекстБазы база = _сессия.СоздатьКонтекст();
		СлужбаИнфляции.ИсторияТовара история = СлужбаИнфляции.История(база, _выбранная.Ключ, _отрезок);

		ПанельЗаголовок = _выбранная.Товар;
		ПанельИтог = $"За год: {история.Покупок} {Покупок(история.Покупок)} на " +
			Деньги.Показать(история.Потрачено, _знаков, true) + " " + _символ;
		// Prices arrive in minor units and are divided by 10 to the power of _знаков. For example,
		// 12345 with 2 places becomes 123.45.
		ПанельТочки = история.ПоМесяцам
			.Select(ц => new ТочкаЛинии(ц.Месяц, (decimal)ц.Цена / (decimal)System.Math.Pow(10, _знаков)))
			.ToList();
		ПанельМагазины = история.ПоМагазинам
			.Select(м => new СтрокаМагазинаЦены(м.Магазин, Деньги.Показать(м.Цена, _знаков, true), м.Покупок + " " + Покупок(м.Покупок)))
			.ToList();

		// _знаков can change during a computation without its own notification, so the view is
		// told here once the panel is rebuilt.
		OnPropertyChanged(nameof(Знаков));
	}

	/// <summary>
	/// Russian plural forms: 1 and 21 give покупка; 2 to 4 and 22 give покупки; 11 to 14, 0 and 5
	/// or more give покупок.
	/// </summary>
	private static string Покупок(int н) => н % 10 == 1 && н % 100 != 11 ? "покупка" : н % 10 is >= 2 and <= 4 && н % 100 is < 12 or > 14 ? "покупки" : "покупок";

	private void ПосчитатьГоды(КонтекстБазы база)
	{
		// The service gets today's date, so the series depends on the current day as well as the
		// branch.
		List<СлужбаИнфляции.ГодоваяТочка> точки = СлужбаИнфляции.ПоГодам(база, DateOnly.FromDateTime(DateTime.Today), НаборВетки(база));
		// Пиксели под самый высокий бар — свой или Росстата.
		int макс = Math.Max(1, точки.Count == 0 ? 1 :
			точки.Max(т => Math.Max(Math.Abs(т.ПроцентСотых), System.Math.Abs(ПроцентРосстата(т.Год) ?? 0))));

		// The scale includes Росстат values, so both bars of a year share one height scale. The
		// tallest maps to 56 px, and an own bar is never below 4 px.
		Годы = точки.Select(т =>
		{
			return new СтолбикГода(
				т.Год.ToString(),
				(т.ПроцентСотых > 0 ? "+" : т.ПроцентСотых < 0 ? "−" : "") + Процент(System.Math.Abs(т.ПроцентСотых)),
				Math.Max(4, System.Math.Abs(т.ПроцентСотых) * 56d / макс),
				т.ПроцентСотых > 0)
			{
				// The Росстат label is the percent without its trailing sign and without a plus
				// prefix.
				Росстат = ПроцентРосстата(т.Год) is { } порядок ? "Росстат " + Процент(порядок).TrimEnd('%') : string.Empty,
				ПикселиРосстата = ПроцентРосстата(т.Год) is { } п ? Math.Max(2, Math.Abs(п) * 56d / макс) + 2 : 0,
				РосстатПодсказка = ПроцентРосстата(т.Год) is { } подсказка
					? $"{т.Год}: ваша корзина {(т.ПроцентСотых >= 0 ? "+" : "−")}{Процент(System.Math.Abs(т.ПроцентСотых))}, Росстат — {Процент(подсказка)} (декабрь к декабрю)"
					: string.Empty
			};
		}).ToList();

		// Подпись как на экране 12-2: о каком годе данных черта. Таблица Росстата
		// в этом выпуске — по 2025 год; у более поздних лет черты нет.
		const int сВыпуска = 2025;
		// The caption notes when the last year of the series lies past the release table and so
		// has no Росстат line.
		if (точки.Count > 0)
		{
			РосстатПодпись = $"Черта — Росстат, декабрь к декабрю (таблица этого выпуска — по {сВыпуска} год, без сети)" +
				(точки[^1].Год > сВыпуска
					? $"; у {точки[^1].Год} года черты нет — его в таблице ещё нет" : string.Empty) +
				". У вас — цены вашей корзины год к году, у Росстата — корзина страны: меры близкие, но не одинаковые.";
		}
		else РосстатПодпись = string.Empty;

		// Итог за все годы подряд — столбики как на экране 12-2.
		if (точки.Count < 2 || точки[^1].Год - точки[0].Год != точки.Count - 1)
		{
			// A cumulative total is shown only for at least two years with no gaps. For example,
			// points for years Y, Y+1 and Y+3 give a span of 3 against a count of 2, so the text
			// is cleared.
			Накопленное = string.Empty;
			return;
		}

		// Yearly changes are compounded. For example, 500 and 1000 hundredths give 1.05 × 1.10 =
		// 1.155, so the total is 15.5 % and the yearly average is √1.155 − 1 ≈ 7.5 %.
		decimal множитель = точки.Aggregate(1m, (с, т) => с * (1m + т.ПроцентСотых / 10000m));
		decimal изменение = (множитель - 1m) * 100m;
		decimal вГод = ((decimal)Math.Pow((double)множитель, 1.0 / точки.Count) - 1m) * 100m;
		string летСловом = точки.Count % 10 == 1 && точки.Count % 100 != 11 ? "год" : точки.Count % 10 is >= 2 and <= 4 && точки.Count % 100 is < 12 or > 14 ? "года" : "лет";

		// The text starts from the year before the first point, because the first point's change
		// is measured against that earlier year.
		Накопленное = $"С {точки[0].Год - 1} года цены корзины " +
			(изменение >= 0 ? "выросли" : "снизились") + " " +
			"на " + System.Math.Abs(изменение).ToString("0.#") + " % — в среднем " +
			System.Math.Abs(вГод).ToString("0.#") + " % в год за " + точки.Count + " " + летСловом + ".";

		// По Росстату — только за годы, что есть в таблице выпуска.
		int последний = Math.Min(точки[^1].Год, сВыпуска);
		// The Росстат span is clipped to the release year; a null from БольшойМир leaves the
		// Росстат sentence out.
		if (БольшойМир.ИнфляцияЛет(точки[0].Год, последний) is double корзинаСтраны)
		{
			Накопленное += " По Росстату за " +
				(последний > точки[0].Год ? точки[0].Год + "–" + последний : последний.ToString()) +
				" — +" + корзинаСтраны.ToString("0.#") + " %" +
				(последний < точки[^1].Год ? $" (дальше {последний} года таблицы выпуска нет)." : ".");
		}
	}

	/// <returns>Набор статей ветки вместе с подветками; <c>null</c> — все покупки разом.</returns>
	private IReadOnlySet<Guid>? НаборВетки(КонтекстБазы база)
	{
		// A missing branch and the Guid.Empty item ("Все покупки") both mean no filter.
		if (_ветка?.Ид is not { } ветка || ветка == Guid.Empty) return null;

		var связи = база.Статьи.AsNoTracking()
			.Where(с => с.Тип == ТипСтатьи.Расход)
			.Select(с => new { с.Ид, с.РодительИд })
			.ToList();

		// Passes repeat until one adds nothing, so descendants at any depth are collected whatever
		// the order of the list. Archived children are included, because only the type is
		// filtered.
		var набор = new HashSet<Guid> { ветка };
		bool добавлено = true;
		while (добавлено)
		{
			добавлено = false;
			foreach (var с in связи)
				if (с.РодительИд is { } р && набор.Contains(р) && набор.Add(с.Ид)) добавлено = true;
		}

		return набор;
	}

	private void ПеречитатьВетки()
	{
		using КонтекстБазы база = _сессия.СоздатьКонтекст();

		Ветки.Clear();
		Ветки.Add(new ПунктСправочника(Guid.Empty, "Все покупки"));

		// Only top-level, non-archived expense articles are offered, ordered by Порядок and then
		// name.
		foreach (var с in база.Статьи.AsNoTracking()
			.Where(с => с.Тип == ТипСтатьи.Расход && с.РодительИд == null && !с.Архивная)
			.OrderBy(с => с.Порядок).ThenBy(с => с.Название)
			.Select(с => new { с.Ид, с.Название }).ToList())
			Ветки.Add(new ПунктСправочника(с.Ид, с.Название));

		// The field is set directly to skip the Ветка setter's recomputation; only the change
		// notice is raised.
		_ветка = Ветки[0];
		OnPropertyChanged(nameof(Ветка));
	}

	private static string Процент(int сотых)
	{
		var вЕдиницах = сотых / 100m;
		// Whole values have no decimals and others get one digit with a Russian decimal comma. For
		// example, 1200 gives "12%" and 1234 gives "12,3%".
		return вЕдиницах.ToString(сотых % 100 == 0 ? "0" : "0.#", CultureInfo.GetCultureInfo("ru-RU")) + "%";
	}

	private static string Доля(long часть, long всего) =>
		всего <= 0 ? "0%" : Math.Round((decimal)часть * 100 / всего).ToString("0") + "%";

	private static string Товаров(int н) =>
		н % 10 == 1 && н % 100 != 11 ? "товар"
		: н % 10 is >= 2 and <= 4 && н % 100 is < 12 or > 14 ? "товара" : "товаров";

	/// <summary>Рост года по Росстату — в сотых, как свои проценты; <c>null</c> — таблицы в этом выпуске нет.</summary>
	private static int? ПроцентРосстата(int год)
	{
		if (БольшойМир.ИнфляцияГода(год) is not { } р) return null;

		// The table value is a percent, so multiplying by 100 gives hundredths to match the own
		// figures. For example, 7.42 becomes 742.
		return (int)Math.Round(р * 100);
	}

	/// <summary>Один столбик графика годов — готовыми строками и пикселями.</summary>
	public sealed record СтолбикГода(string Год, string Процент, double Пиксели, bool Рост)
	{
		/// <summary>Та же строка под баром — Росстат: два бара подряд читаются парой (экран 12-2).</summary>
		public string Росстат { get; init; } = string.Empty;

		/// <summary>
		/// Stays 0 when the year has no Росстат value.
		/// </summary>
		public double ПикселиРосстата { get; init; }

		/// <summary>
		/// A Росстат bar and label are shown only when the label was filled for that year.
		/// </summary>
		public bool ЕстьРосстат => Росстат.Length > 0;

		public string РосстатПодсказка { get; init; } = string.Empty;
	}
}
