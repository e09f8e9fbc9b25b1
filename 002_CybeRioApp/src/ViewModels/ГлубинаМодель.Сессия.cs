/*
 * Holds the state behind the «Глубина» screen and rebuilds it from the database through `_сессия`.
 * `Перечитать` loads the base unit, settings, years and the `_смыслы` lookup, then calls
 * `ОбновитьВкладку`. `ОбновитьВкладку` recomputes only the current tab, and only when that tab's
 * own `Свежесть` reports stale data. The workshop tab stores the result of `СлужбаСмыслов.Картина`
 * in `_картина`. The flow texts and the footer texts for the selected tile (`Выбрано`) read
 * `_картина`, so they stay empty until it is computed. Every setter that changes a source value
 * raises notifications for the computed properties that depend on it.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Microsoft.EntityFrameworkCore;
using ЗначкиГлубины = CybeRio.App.ViewModels.Значки.ГлубинаЗначки;

namespace CybeRio.App.ViewModels;

/// <summary>
/// «Глубина»: смыслы трат, разнесение по ним и графики смысла.
/// </summary>
public sealed partial class ГлубинаМодель : ObservableObject
{
	/// <summary>
	/// Each read opens its own short-lived context through `СоздатьКонтекст` and disposes it in a
	/// `using` block, so no context outlives a single operation.
	/// </summary>
	private readonly Открытие.СессияБазы _сессия;
	/// <summary>
	/// Null until the workshop tab has been computed for a year; `ПодвалСумма`, `ПодвалПодсказка`,
	/// `ПотокТекст`, `РазнесеноТекст` and `НеразнесеноТекст` all return empty text while it is
	/// null.
	/// </summary>
	private КартинаСмыслов? _картина;
	private (DateOnly, DateOnly, string)? _следДля;
	/// <summary>
	/// When positive, `НеразнесеноТекст` adds a note with this count of records dated before 1900.
	/// </summary>
	private int _до1900;
	/// <summary>
	/// One freshness tracker per tab, all on the same session. `ОбновитьВкладку` asks only the
	/// current tab's tracker, so the other tabs keep stale results until they are shown.
	/// </summary>
	private readonly Свежесть _свежестьМастерской;
	private readonly Свежесть _свежестьПогоды;
	private readonly Свежесть _свежестьКлимата;
	private readonly Свежесть _свежестьРежимов;
	private readonly Свежесть _свежестьМеры;
	/// <summary>
	/// Selects the branch in `ОбновитьВкладку`: values 1 to 4 each have their own case, while 0 and
	/// any other value fall to the workshop default.
	/// </summary>
	private int _вкладка;

	public ГлубинаМодель(Открытие.СессияБазы сессия)
	{
		_сессия = сессия;
		_свежестьМастерской = new Свежесть(сессия);
		_свежестьПогоды = new Свежесть(сессия);
		_свежестьКлимата = new Свежесть(сессия);
		_свежестьРежимов = new Свежесть(сессия);
		_свежестьМеры = new Свежесть(сессия);
	}

	/// <summary>
	/// Defaults to 2. `Перечитать` replaces it with the base unit's `ЗнаковПослеЗапятой`, or 2
	/// again when no unit is marked `Базовая`.
	/// </summary>
	private int _знаков = 2;
	public int Знаков => _знаков;
	private string _символ = string.Empty;
	private readonly List<ТочкаФигуры> _след = [];

	public ObservableCollection<ГодГлубины> Годы { get; } = [];

	/// <summary>
	/// Built once per instance from the static sets of `СлужбаСмыслов`; later reads do not rebuild
	/// them.
	/// </summary>
	public IReadOnlyList<ПлиткаСмысла> ОбразцыЧетыре { get; } = Образцы(СлужбаСмыслов.Стартовые);
	public IReadOnlyList<ПлиткаСмысла> ОбразцыСтупеней { get; } = Образцы(СлужбаСмыслов.ПоСтупеням);

	/// <summary>
	/// Each tuple maps `Item1` to the name, `Item2` to a colour used for both the brush and the
	/// circle background (through `Слой` with 42), and `Item3` to the icon. `Ид` stays
	/// `Guid.Empty`.
	/// </summary>
	private static IReadOnlyList<ПлиткаСмысла> Образцы(IReadOnlyList<(string, string, string)> набор) =>
		набор.Select(с => new ПлиткаСмысла { Ид = Guid.Empty, Название = с.Item1,
			Значок = ЗначкиГлубины.Смысла(с.Item3),
			Кисть = new ImmutableSolidColorBrush(Цвет(с.Item2)),
			ФонКруга = Слой(Цвет(с.Item2), 42) }).ToList();

	public ObservableCollection<ПлиткаСмысла> Смыслы { get; } = [];

	public bool ЕстьСмыслы => Смыслы.Count > 0;
	public bool МастерскаяСоСмыслами => ЭтоМастерская && ЕстьСмыслы;
	public bool МастерскаяБезСмыслов => ЭтоМастерская && !ЕстьСмыслы;
	public bool МожноПредложить => ЭтоМастерская && ЕстьСмыслы;
	/// <summary>
	/// Caps the list at six meanings; `ПодписьСмыслов` shows the same limit, e.g. four tiles give
	/// "СМЫСЛЫ · 4 из 6".
	/// </summary>
	public bool МожноДобавитьСмысл => Смыслы.Count < 6;
	public string ПодписьСмыслов => $"СМЫСЛЫ · {Смыслы.Count} из 6";

	/// <summary>Чей смысл сейчас положить щелчком.</summary>
	private Guid? _кисть;
	/// <summary>
	/// Setting an equal value does nothing. Otherwise every tile is re-marked so that only the one
	/// with the matching `Ид` has `ЭтоКисть`; a null value unmarks them all.
	/// </summary>
	public Guid? Кисть
	{
		get => _кисть;
		set
		{
			if (!SetProperty(ref _кисть, value)) return;
			foreach (var п in Смыслы) п.ЭтоКисть = value is { } к && п.Ид == к;
			OnPropertyChanged(nameof(ПояснениеКисти));
		}
	}

	/// <summary>
	/// The brush text appears only while a tile with the brush's `Ид` is still in `Смыслы`; a brush
	/// pointing at a missing tile falls back to the generic text.
	/// </summary>
	public string ПояснениеКисти => _кисть is { } к && Смыслы.FirstOrDefault(с => с.Ид == к) is { } плитка
		? $"Кисть «{плитка.Название}»: щелчок по статье кладёт этот смысл, повторный — снимает. Убрать кисть — снова по плитке или Esc."
		: "Щелчок по статье — следующий смысл по кругу. Щелчок по ветке слева — смысл всей ветке: статьи без своего возьмут его.";

	/// <summary>
	/// Toggles the brush. With `Кисть` = A, pressing A clears it to null, while pressing B switches
	/// it to B.
	/// </summary>
	public void НажатьПлитку(ПлиткаСмысла плитка) => Кисть = Кисть == плитка.Ид ? null : плитка.Ид;

	/// <summary>
	/// Lookup by meaning `Ид`, rebuilt from `СлужбаСмыслов.Список` on each `Перечитать`.
	/// </summary>
	private Dictionary<Guid, (string Имя, Color Цвет, Значок Значок)> _смыслы = [];

	// --- статьи и кучки ---

	public ObservableCollection<ВеткаГлубины> Ветки { get; } = [];
	public ObservableCollection<ПлашкаГлубины> Сосуды { get; } = [];
	public ObservableCollection<КучаГлубины> Кучи { get; } = [];
	public bool ЕстьСосуды => Сосуды.Count > 0;
	public bool ЕстьКучи => Кучи.Count > 0;

	public string ПодписьСтатей => "СТАТЬИ " + ГодСловами.ToUpper(CultureInfo.CurrentCulture);

	private string? _весть;
	public string? Весть
	{
		get => _весть;
		// `ЕстьВесть` is raised only when the text actually changes.
		set { if (SetProperty(ref _весть, value)) OnPropertyChanged(nameof(ЕстьВесть)); }
	}

	public bool ЕстьВесть => !string.IsNullOrEmpty(_весть);

	/// <summary>
	/// True only when no message is shown, a picture is loaded, nothing is distributed yet and the
	/// flow total is above zero.
	/// </summary>
	public bool СЧегоНачать => !ЕстьВесть && _картина?.Доли is { Разнесено: 0 } доли && доли.Всего > 0;

	public void СкрытьВесть() => Весть = null;

	private ПлашкаГлубины? _выбрано;
	public ПлашкаГлубины? Выбрано
	{
		get => _выбрано;
		private set
		{
			// The old tile is unmarked before the new one is marked, so reselecting the same tile
			// leaves it marked. Every dependent footer property is then raised because each one
			// reads `_выбрано`.
			if (_выбрано is not null) _выбрано.Выбрана = false;
			SetProperty(ref _выбрано, value);
			if (value is not null) value.Выбрана = true;
			foreach (var имя in new[] { nameof(ЕстьВыбор), nameof(ПодвалВиден), nameof(ПодвалЗаголовок),
				nameof(ПодвалГде), nameof(ПодвалСумма), nameof(ПодвалСмысл), nameof(ПодвалСмыслКисть),
				"ПодвалЕстьСмысл", nameof(ПодвалПодсказка), nameof(ПодвалСпорно), "МожноСнять", nameof(МожноВРеестр) })
				OnPropertyChanged(имя);
		}
	}

	public bool ЕстьВыбор => _выбрано is not null;
	public bool ПодвалВиден => ЕстьВыбор || ПоясненияВидны;
	public string ПодвалЗаголовок => _выбрано?.Название ?? string.Empty;

	/// <summary>
	/// The patterns are tried in order, so branches, accounts and receipt items never reach the
	/// path test. A path such as "Дом/Ремонт/Краска" shows the part before the last slash:
	/// «Дом/Ремонт».
	/// </summary>
	public string ПодвалГде => _выбрано switch
	{
		null => string.Empty,
		{ Вид: ВидПлашкиГлубины.Ветка } => "ветка",
		{ Вид: ВидПлашкиГлубины.Счёт } => "счёт-сосуд",
		{ Товар: true } => "товар из чеков",
		{ ПутьИмён: var путь } when путь.Contains('/') => $"ветка «{путь[..путь.LastIndexOf('/')]}»",
		_ => "статья без ветки",
	};

	/// <summary>
	/// Empty unless both a selection and a picture exist. The correction clause is appended only
	/// when `СПоправкой` is non-zero.
	/// </summary>
	public string ПодвалСумма => _выбрано is null || _картина is null ? string.Empty
		: $"{Полно(_выбрано.Сумма)} {ГодСловами} · {Процент(_выбрано.Сумма, _картина.Доли.Всего)} потока"
			+ (_выбрано.СПоправкой != 0 ? $" · {Полно(_выбрано.СПоправкой)} — поправками у записей" : string.Empty);

	public IBrush? ПодвалСмыслКисть => _выбрано?.Смысл is { } смысл ? КистьСмысла(смысл) : null;

	/// <summary>
	/// An own meaning (`Свой`) takes precedence over one inherited from a branch (`ОтКого`). An
	/// account without a meaning gets its own note, and anything else reads as not distributed.
	/// </summary>
	public string ПодвалСмысл => _выбрано switch
	{
		null => string.Empty,
		{ Смысл: { } с, Свой: not null } => ИмяСмысла(с) + " — ваш",
		{ Смысл: { } с, ОтКого: { } ветка } => $"{ИмяСмысла(с)} — от ветки «{ветка}»; свой поставит щелчок, он сильнее ветки",
		{ Вид: ВидПлашкиГлубины.Счёт } => "Не сосуд: пока без смысла переводы на него в поток не входят.",
		_ => "Не разнесено.",
	};

	public bool ПодвалСпорно => _выбрано?.Подсказка.Вид == ВидПодсказки.Спорно;

	public string ПодвалПодсказка
	{
		get
		{
			if (_выбрано is not { } п || _картина is null) return string.Empty;
			var подсказка = п.Подсказка;
			switch (подсказка.Вид)
			{
				case ВидПодсказки.Спорно:
					return "Программа не уверена: " + подсказка.Почему;
				case ВидПодсказки.Пояснение:
					return п.ТолькоЗаписи
						? "Куча: траты вперемешку. Смысл ставится записям — столбец «Смысл» в реестре."
						: подсказка.Почему;
				case ВидПодсказки.Предложение:
					// The proposal is shown only if `СмыслПоПодсказке` finds a meaning that
					// differs from the current one. Otherwise an account gets a fixed explanation
					// and other kinds get nothing.
					if (СлужбаСмыслов.СмыслПоПодсказке(подсказка, _картина.Смыслы, п.Вид == ВидПлашкиГлубины.Счёт) is { } предложено
						&& предложено != п.Смысл)
						return $"Программа предлагает: {ИмяСмысла(предложено)} — {подсказка.Почему}.";
					return п.Вид == ВидПлашкиГлубины.Счёт
						? "Переводы на этот счёт — поток в смысл: деньги не тратятся, а копятся."
						: string.Empty;
				default:
					if (п.Вид == ВидПлашкиГлубины.Ветка)
					{
						// If no branch in `Ветки` has this root, the list is empty and the text
						// reads "0 из 0".
						var статьи = Ветки.FirstOrDefault(в => в.Корень.Ид == п.Ид)?.Статьи ?? Array.Empty<ПлашкаГлубины>();
						var безСвоего = статьи.Count(с => с.Свой is null);
						return п.Свой is not null
							? $"Смысл ветки берут статьи без своего: {безСвоего} из {статьи.Count}."
							: $"У ветки своего смысла нет — щелчок даст его всем статьям без своего ({безСвоего} из {статьи.Count}).";
					}
					return п.Смысл is null && п.Вид == ВидПлашкиГлубины.Статья
						? "Подсказки нет: статья своя, программа её не знает."
						: string.Empty;
			}
		}
	}

	/// <summary>
	/// Requires an article (not a branch or account), a `ВРеестр` callback and a chosen year,
	/// because the callback needs the year's date range.
	/// </summary>
	public bool МожноВРеестр => _выбрано is { Вид: ВидПлашкиГлубины.Статья } && ВРеестр is not null && _год is not null;

	public string ПотокТекст => _картина is null ? string.Empty : Кратко(_картина.Доли.Всего);
	public string ПотокПодпись => "Поток " + ГодСловами;
	public string РазнесеноТекст => _картина is null ? string.Empty
		: Процент(_картина.Доли.Разнесено, _картина.Доли.Всего);

	public string НеразнесеноТекст
	{
		get
		{
			if (_картина is null) return string.Empty;
			var доли = _картина.Доли;
			// The heap clause is appended to the second part through `^1` before any later parts
			// are added, so it stays attached to the unallocated amount. For example, "…не
			// разнесено X, из них в ветках импорта Y · из запасов взято Z".
			var части = new List<string> { "траты и переводы в сосуды", "не разнесено " + Кратко(доли.Неразнесено) };
			if (доли.Кучи > 0) части[^1] += ", из них в ветках импорта " + Кратко(доли.Кучи);
			if (доли.ИзЗапасов > 0) части.Add("из запасов взято " + Кратко(доли.ИзЗапасов));
			if (доли.ВДругихВалютах > 0) части.Add($"без курса не посчитано записей: {доли.ВДругихВалютах}");
			if (_до1900 > 0)
				части.Add($"записей с датой раньше 1900 года: {_до1900} — не в счёте, дату можно поправить в реестре");
			return string.Join(" · ", части);
		}
	}

	private IReadOnlyList<ДоляПолосы> _полоса = [];
	public IReadOnlyList<ДоляПолосы> Полоса
	{
		get => _полоса;
		private set => SetProperty(ref _полоса, value);
	}

	private КартинаФигуры? _фигура;
	public КартинаФигуры? Фигура
	{
		get => _фигура;
		private set => SetProperty(ref _фигура, value);
	}

	private КартинаЗапаса? _запас;
	private bool _спиральЗапас;
	private bool _запасВЦенах = true;

	public ObservableCollection<СтупеньГлубины> Ступени { get; } = [];
	private Color _цветЗапаса = Color.FromRgb(0x2C, 0x7A, 0x5F);
	private string _запасИтог = string.Empty;
	private int _месяцЗапаса = -1;
	private readonly HashSet<DateOnly> _неТо = [];

	public ObservableCollection<СтрокаЭпохи> ЭпохиКлимата { get; } = [];
	public ObservableCollection<СтрокаПерелома> Переломы { get; } = [];
	private IReadOnlyList<НеделяКлимата> _недели = [];
	private IReadOnlyList<ЭпохаСпирали> _эпохиСпирали = [];
	private bool _мир = true;

	private IReadOnlyList<ЛестницаГода> _лестницы = [];

	private string _климатИтог = string.Empty;
	// --- ядро ---
	private int _неделя = -1;
	private string _климатЗаявлено = string.Empty;
	private КартинаФигуры _фигураЛет = null!;

	// --- мера прочности ---

	private МераПрочности _мера;
	private bool _мераСВложениями;
	private long? _мераЗапасСвой;
	private long _мераДобавка;
	private long _мераЗапасНаибольший, _мераЗапасШаг = 1, _мераДобавкаНаибольший, _мераДобавкаШаг = 1;
	private bool _мераТихо;
	private КартинаМеры? _мераКартина;
	public ObservableCollection<ПлиткаМеры> МераПлитки { get; } = [];
	public ObservableCollection<СтрокаЛестницы> МераЛестница { get; } = [];
	private double _мераНаведено = -1;
	private string _мераНеразнесено = string.Empty;

	private НамерениеСмыслов _намерение = НамерениеСмыслов.Нет;
	private string _намерениеОткуда = string.Empty;
	private string _намерениеИтог = string.Empty;
	public ObservableCollection<СтрокаРасхождения> Расхождения { get; } = [];

	private КартаПогоды? _карта;
	private ПогодаМесяца? _погода;
	private Guid? _статьяКалендаря;
	private СтрокаПогоды? _строка;
	private int _месяцПогоды = -1;
	public ObservableCollection<СтрокаПогоды> Удивления { get; } = [];
	public ObservableCollection<СтрокаПогоды> Забыли { get; } = [];
	public ObservableCollection<СтрокаПогоды> РаноСудить { get; } = [];
	public ObservableCollection<СтрокаПогоды> КакОбычно { get; } = [];
	public ObservableCollection<ЗнакСмыслаПогоды> СмыслыПогоды { get; } = [];
	private string _итогПогоды = string.Empty;
	private string _мирМесяца = string.Empty;
	private IBrush _итогКисть = new ImmutableSolidColorBrush(Серый);
	private string _малоИстории = string.Empty;
	private IReadOnlyList<КлеткаПогоды> _клетки = [];

	private КартинаРежимов? _режимы;
	private int _слойРежимов;
	private string? _ключРежима;
	private const int СтатейНаТреугольнике = 30;
	private Dictionary<Guid, CybeRio.Core.ВидСчёта>? _видыСчетов;
	public ObservableCollection<СтрокаРежима> РежимСосуды { get; } = [];
	public ObservableCollection<СтрокаРежима> РежимФонтаны { get; } = [];
	public ObservableCollection<СтрокаРежима> РежимКамнепад { get; } = [];
	private IReadOnlyList<ТочкаНаТреугольнике> _точкиРежимов = [];
	private string _режимыИтог = string.Empty;
	private string _режимыСколько = string.Empty;

	private ГодГлубины? _год;
	public ГодГлубины? Год
	{
		get => _год;
		// A null value is ignored and the previous year is kept. The same year does not reload. A
		// new year triggers a full `Перечитать`.
		set { if (value is null || !SetProperty(ref _год, value)) return; Перечитать(); }
	}

	/// <summary>
	/// "Все" overrides everything. A year in the current calendar year whose end is today or later
	/// shows today's day and month; every other year shows the year alone.
	/// </summary>
	public string ГодСловами => _год is null ? string.Empty
		: _год.Все ? "за всё время"
		// Прямой переход из реестра может показать год будущим: тогда
		// «по сегодня» оказалось бы началом года, а не концом доступных данных.
		: _год.По >= Сегодня && _год.С.Year == Сегодня.Year
			? $"в {_год.С.Year} (по {Сегодня:dd.MM})"
			: $"в {_год.С.Year}";

	private bool _поясненияСвёрнуты;
	public bool ПоясненияСвёрнуты
	{
		get => _поясненияСвёрнуты;
		set
		{
			// A real change is written to settings at once through a fresh context, then every
			// visibility flag that depends on it is raised.
			if (!SetProperty(ref _поясненияСвёрнуты, value)) return;
			using (var db = _сессия.СоздатьКонтекст())
				Настройки.Глубина.ЗаписатьПояснения(db, value);
			OnPropertyChanged(nameof(ПоясненияВидны));
			OnPropertyChanged(nameof(ПодвалВиден));
			OnPropertyChanged(nameof(ПодвалПогодыВиден));
			OnPropertyChanged(nameof(ПодвалКлиматаВиден));
			OnPropertyChanged(nameof(ПодвалРежимовВиден));
		}
	}

	/// <summary>
	/// The inverse view of `ПоясненияСвёрнуты`; its setter routes through that property, so the
	/// value is persisted exactly once.
	/// </summary>
	public bool ПоясненияВидны { get => !_поясненияСвёрнуты; set => ПоясненияСвёрнуты = !value; }

	/// <summary>
	/// Init-only callback taking an article `Ид` and two dates; `МожноВРеестр` reports false while
	/// it is unset.
	/// </summary>
	public System.Action<Guid, DateOnly, DateOnly>? ВРеестр { get; init; }

	public void Перечитать()
	{
		// All database reads share one context. The tab refresh runs only after the context is
		// disposed and only when a year is chosen.
		using (var db = _сессия.СоздатьКонтекст())
		{
			var базовая = db.Единицы.AsNoTracking().FirstOrDefault(е => е.Базовая);
			_знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
			// Prefers a non-empty `Символ`, then `Код`, then empty text.
			_символ = базовая?.Символ is { Length: > 0 } с ? с : базовая?.Код ?? string.Empty;
			OnPropertyChanged(nameof(Знаков));
			// Assigned to the field directly rather than through the setter, so loading does not
			// write the value back; the notifications are raised by hand instead.
			_поясненияСвёрнуты = Настройки.Глубина.ПоясненияСвёрнуты(db);
			OnPropertyChanged(nameof(ПоясненияСвёрнуты));
			OnPropertyChanged(nameof(ПоясненияВидны));
			OnPropertyChanged(nameof(ПодвалВиден));
			ПрочитатьГоды(db);
			_смыслы = new СлужбаСмыслов(db).Список().ToDictionary(с => с.Ид,
				с => (с.Название, Цвет(с.Цвет), ЗначкиГлубины.Смысла(с.Значок)));
		}
		if (_год is null) return;
		ОбновитьВкладку();
	}

	/// <summary>
	/// Re-read from the local clock on every access, so the text can change across midnight.
	/// </summary>
	private static DateOnly Сегодня => DateOnly.FromDateTime(DateTime.Today);

	public int Вкладка
	{
		get => _вкладка;
		set
		{
			// An equal value does nothing. Otherwise every tab flag and the workshop-dependent
			// flags are raised before the new tab is refreshed.
			if (!SetProperty(ref _вкладка, value)) return;
			OnPropertyChanged(nameof(ЭтоМастерская));
			OnPropertyChanged(nameof(ЭтоПогода));
			OnPropertyChanged(nameof(ЭтоКлимат));
			OnPropertyChanged(nameof(ЭтоРежимы));
			OnPropertyChanged(nameof(ЭтоМера));
			OnPropertyChanged(nameof(МастерскаяСоСмыслами));
			OnPropertyChanged(nameof(МастерскаяБезСмыслов));
			OnPropertyChanged(nameof(МожноПредложить));
			OnPropertyChanged(nameof(ЭтоНеПогода));
			ОбновитьВкладку();
		}
	}

	/// <summary>
	/// Only the workshop tab passes the year's `Подпись` to `Свежо`, so a year change makes that
	/// tab stale. The other tabs check freshness without the year.
	/// </summary>
	private void ОбновитьВкладку()
	{
		switch (_вкладка)
		{
			case 1: if (!_свежестьПогоды.Свежо()) ПеречитатьПогоду(); break;
			case 2: if (!_свежестьКлимата.Свежо()) ПеречитатьКлимат(); break;
			case 3: if (!_свежестьРежимов.Свежо()) ПеречитатьРежимы(); break;
			case 4: if (!_свежестьМеры.Свежо()) ПеречитатьМеру(); break;
			default:
				if (_год is not null && !_свежестьМастерской.Свежо(_год.Подпись))
					ПеречитатьМастерскую();
				break;
		}
	}

	/// <summary>
	/// Only a true value switches tabs; setting false is ignored, so unchecking a tab never leaves
	/// the screen without one.
	/// </summary>
	public bool ЭтоМастерская { get => _вкладка == 0; set { if (value) Вкладка = 0; } }
	public bool ЭтоПогода { get => _вкладка == 1; set { if (value) Вкладка = 1; } }
	public bool ЭтоКлимат { get => _вкладка == 2; set { if (value) Вкладка = 2; } }
	public bool ЭтоРежимы { get => _вкладка == 3; set { if (value) Вкладка = 3; } }
	public bool ЭтоНеПогода => _вкладка != 1;

	/// <summary>
	/// The snapshot is taken before reading and handed back with the year label only after
	/// `Собрать` has finished. The picture and the intention come from the same context, so they
	/// describe the same data.
	/// </summary>
	private void ПеречитатьМастерскую()
	{
		if (_год is null) return;
		var снимок = _свежестьМастерской.Начать();
		using (var db = _сессия.СоздатьКонтекст())
		{
			var служба = new СлужбаСмыслов(db);
			_картина = служба.Картина(_год.С, _год.По);
			ПрочитатьНамерение(служба);
		}
		Собрать();
		_свежестьМастерской.Посчитано(снимок, _год.Подпись);
	}

	private КартинаКлимата? _климат;

	private bool _поЭпохам;
}
