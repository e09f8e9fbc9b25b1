/*
 * Handles the main window's feed filters and moving from a report into the feed. `ВРеестрИзОтчёта`
 * first checks which report ids still exist in the database, then writes the filter fields
 * directly while `_перечитываем` is set, raises the change notifications, and opens or rereads the
 * feed. The public filter setters instead each schedule a deferred reread, and a concrete choice
 * can clear the other column filters. The panel and compact-feed settings are saved to the
 * database on every change. Tag commands rewrite operation notes and reread the feed only when
 * something changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;
using CybeRio.Головоломка;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Модель главного окна.
/// </summary>
public sealed partial class ГлавнаяМодель : ObservableObject
{
	/// <summary>
	/// Each part of the result comes from its own no-tracking query in one short-lived context. The
	/// article slot holds the article's type, or null when the id is null, empty or unknown. The
	/// account and project slots are false for a null id.
	/// </summary>
	private System.ValueTuple<ТипСтатьи?, bool, bool> ЧтоЕсть(Guid? статьяИд, Guid? счётИд, Guid? проектИд)
	{
		using КонтекстБазы б = Сессия.СоздатьКонтекст();
		// Неизвестный идентификатор — как отсутствующий.
		ТипСтатьи? тип = статьяИд is Guid ст && ст != Guid.Empty
			? б.Статьи.AsNoTracking().Where(с => с.Ид == ст).Select(с => (ТипСтатьи?)с.Тип).FirstOrDefault()
			: null;
		bool счёта = счётИд is Guid сч && б.Счета.AsNoTracking().Any(с => с.Ид == сч);
		bool проекты = проектИд is Guid пр && б.Проекты.AsNoTracking().Any(п => п.Ид == пр);
		return (тип, счёта, проекты);
	}

	/// <summary>
	/// If the feed section is already open it is reread right away. Otherwise `_лентаПрочитана` is
	/// cleared before the section is switched.
	/// </summary>
	private void ВЛентуОдинРаз()
	{
		if (Открыт == Раздел.Реестр)
		{
			Перечитать();
			return;
		}
		_лентаПрочитана = null;
		Открыт = Раздел.Реестр;
	}

	/// <summary>Сообщение под выпавшей из отбора строкой: почему её не нашлось. Пустое — строка есть, молчим.</summary>
	public string ПереходНеНашёл
	{
		get => _переходНеНашёл;
		// The dependent flags are raised only when the text actually changes.
		private set
		{
			if (!SetProperty(ref _переходНеНашёл, value)) return;
			OnPropertyChanged(nameof(ЕстьПереходНеНашёл));
			OnPropertyChanged(nameof(ЕстьПолосаОтбора));
		}
	}

	public bool ЕстьПереходНеНашёл => _переходНеНашёл.Length > 0;

	/// <summary>Сбрасывает сообщение перехода.</summary>
	public void ЗабытьПереход() => ПереходНеНашёл = string.Empty;

	/// <summary>
	/// Переход из отчёта в ленту: отбор по статье (Guid.Empty — без статьи), счёту, участнику, воронке с ключом
	/// и виду записей за отрезок. Чего в базе нет, по тому лента не отбирает и говорит об этом.
	/// </summary>
	private void ВРеестрИзОтчёта(Guid статьяИд, ТипСтатьи тип, Отрезок отрезок, Guid? счётИд, Guid? участникИд,
		bool толькоСама, ВоронкаОтбора? воронка, object? ключ, ВидЗаписей вид)
	{
		// Any earlier message is cleared so that only a failure of this move is shown.
		ЗабытьПереход();
		// The project slot is not needed here, so null is passed for it.
		var (типЕсть, счётЕсть, _) = ЧтоЕсть(статьяИд, счётИд, null);
		// While this flag is set, the filter setters in this class do not schedule
		// `ПеречитатьПозже`. The fields below are also written directly, so no setter runs
		// `ЗаменитьПрочиеОтборы` or resets a funnel.
		_перечитываем = true;
		СнятьЖдущиеТихо();
		_поиск = string.Empty;
		СброситьВоронкиТихо();
		// A missing account falls back to the "all" row, and so does a missing article on the next
		// line.
		_отборСчёта = счётЕсть ? ЗаготовкаСчёта(счётИд!.Value) : Счета.FirstOrDefault(с => с.Всё);
		_отборСтатьи = типЕсть is not null ? ЗаготовкаСтатьи(статьяИд) : Статьи.FirstOrDefault(с => с.Всё);
		if (типЕсть is { } т && т != ТипСтатей) ТипСтатей = т;
		_отборПроекта = Проекты.FirstOrDefault(п => п.Всё);
		// An unknown kind falls back to the first item, "Все".
		_отборВида = _видыЗаписей.FirstOrDefault(п => п.Вид == вид) ?? _видыЗаписей[0];
		_отборДат = отрезок;
		_всёВремя = false;
		if (участникИд is { } кто) ВоронкаУчастников.ТолькоТихо(кто);
		if (воронка is not null) воронка.ТолькоТихо(ключ!);
		_перечитываем = false;
		OnPropertyChanged(nameof(Поиск));
		// Заготовку до перечитывания не объявляют, как при переходе по счёту: список панели, не найдя её, записал бы в отбор пустое.
		if (!счётЕсть) OnPropertyChanged(nameof(ОтборСчёта));
		if (типЕсть is null) OnPropertyChanged(nameof(ОтборСтатьи));
		OnPropertyChanged(nameof(ОтборПроекта));
		OnPropertyChanged(nameof(ОтборВида));
		OnPropertyChanged(nameof(ОтборДат));
		Оповестить();
		ВЛентуОдинРаз();
		// The account check is tested first in the message text. Example: an empty article id and
		// an unknown account give the "Счёта" wording. A known account with an unknown non-empty
		// article gives the "Статьи" wording.
		if (статьяИд != Guid.Empty && типЕсть is null || счётИд is not null && !счётЕсть)
			ПереходНеНашёл = (счётИд is not null && !счётЕсть ? "Счёта" : "Статьи")
				+ ", по которому пришли, в базе больше нет — лента показана без отбора по нему.";
	}

	public void ПоказатьВРеестре(Guid статьяИд, ТипСтатьи тип, Отрезок отрезок, Guid? счётИд = null, Guid? участникИд = null, bool толькоСама = false)
	=> ВРеестрИзОтчёта(статьяИд, тип, отрезок, счётИд, участникИд, толькоСама, null, null, ВидЗаписей.Все);

	/// <summary>
	/// A null filter says nothing. A message is set only when the report filtered by a list of
	/// accounts or people that did not come down to a single one.
	/// </summary>
	private void СказатьПроОтборОтчёта(ОтборОтчёта? отбор)
	{
		if (отбор is null) return;
		if (отбор.Счета != null && отбор.ОдинСчёт is null || отбор.Кто != null && отбор.ОдинКто is null)
			ПереходНеНашёл = "Лента показывает все записи за период: отбор отчёта по нескольким счетам или людям она не повторяет.";
	}

	private object КлючКонтакта(Guid? ид) => КлючГруппы<Контакт>(ид, б => [.. б.Контакты.AsNoTracking()]);

	private object КлючМеста(Guid? ид) => КлючГруппы<CybeRio.Core.Сущности.Магазин>(ид, б => [.. б.Магазины.AsNoTracking()]);

	private object КлючУчастника(Guid? ид) => КлючГруппы<Участник>(ид, б => [.. б.Участники.AsNoTracking()]);

	/// <summary>
	/// A null id gives null, meaning no funnel key. Otherwise the whole directory is loaded and the
	/// id is expanded with its nested items. Example: a contact with two children gives a set of
	/// three, which is wrapped in `НаборКлючей`. A contact with no children gives back its own id.
	/// </summary>
	private object?КлючГруппы<T>(Guid? ид, Func<КонтекстБазы, List<T>> все) where T : IВложенный
	{
		if (ид is not Guid к) return null;
		using КонтекстБазы б = Сессия.СоздатьКонтекст();
		HashSet<Guid> вс = ДеревоСправочника.СВложенными(все(б), к);
		return вс.Count == 1 ? к : new НаборКлючей(вс.Select(х => (object)х));
	}

	public void ПоказатьРазрезВРеестре(РазрезРасходов разрез, Guid? ключ, Отрезок отрезок, Guid? счётИд = null,
		Guid? участникИд = null)
	{
		// Any cut other than places and contacts goes to the project funnel, and its key is passed
		// through without nested expansion.
		ВоронкаОтбора куда = разрез == РазрезРасходов.Места ? ВоронкаМест
			: разрез == РазрезРасходов.Контакты ? ВоронкаКонтактов : ВоронкаПроектов;
		object?ид = разрез == РазрезРасходов.Места ? КлючМеста(ключ)
			: разрез == РазрезРасходов.Контакты ? КлючКонтакта(ключ) : ключ;
		// `Guid.Empty` as the article means no article filter, so this path never produces the
		// missing-article message.
		ВРеестрИзОтчёта(Guid.Empty, default, отрезок, счётИд, участникИд, false, куда, ид, ВидЗаписей.Все);
	}

	public СтрокаОтбораСтатьи ОтборСтатьи
	{
		get => _отборСтатьи;
		set
		{
			if (!SetProperty(ref _отборСтатьи, value))
				return;
			// The article funnel is reset when it no longer fits the new choice. A concrete choice
			// (not "all") then clears the other column filters.
			if (!ВоронкаСтатейУместна) ВоронкаСтатей.СброситьТихо();
			if (value is { Всё: false })
				ЗаменитьПрочиеОтборы(кромеСтатьи: true);
			Оповестить();
			if (!_перечитываем)
				ПеречитатьПозже();
		}
	}

	/// <summary>Снимает прочие отборы столбцов.</summary>
	private void ЗаменитьПрочиеОтборы(bool кромеСчёта = false, bool кромеСтатьи = false,
		bool кромеПроекта = false)
	{
		// Nothing is cleared unless `ОтборЗаменяет` is on. The fields are reset to their "all"
		// rows directly, which avoids re-entering the setters, and each reset is announced on its
		// own.
		if (!ОтборЗаменяет) return;
		// Pending items are dropped together with the account filter, so choosing an account keeps
		// them.
		if (!кромеСчёта) СнятьЖдущиеТихо();
		if (!кромеСчёта && _отборСчёта is { Всё: false })
			{ _отборСчёта = Счета.FirstOrDefault(с => с.Всё); OnPropertyChanged(nameof(ОтборСчёта)); }
		if (!кромеСтатьи && _отборСтатьи is { Всё: false })
			{ _отборСтатьи = Статьи.FirstOrDefault(с => с.Всё); OnPropertyChanged(nameof(ОтборСтатьи)); }
		if (!кромеПроекта && _отборПроекта is { Всё: false })
			{ _отборПроекта = Проекты.FirstOrDefault(п => п.Всё); OnPropertyChanged(nameof(ОтборПроекта)); }
	}

	public bool ПанельСвёрнута
	{
		get => _панельСвёрнута;
		set
		{
			if (!SetProperty(ref _панельСвёрнута, value)) return;
			OnPropertyChanged(nameof(ПанельВидна));
			OnPropertyChanged(nameof(ПолоскаПанели));
			// The new state is saved at once through a fresh context.
			using (КонтекстБазы б = Сессия.СоздатьКонтекст())
				СостояниеПанели.Записать(б, value);
		}
	}

	public bool ПанельВидна => !ПанельСвёрнута && !_толькоКвартира;

	public bool ПолоскаПанели => ПанельСвёрнута && !_толькоКвартира;

	public bool Компактно
	{
		get => _компактно;
		set
		{
			// This is raised on every set, before the equality check, so the row height refreshes
			// even when the value is unchanged.
			OnPropertyChanged(nameof(ВысотаСтрокиЛенты));
			if (!SetProperty(ref _компактно, value)) return;
			using (КонтекстБазы б = Сессия.СоздатьКонтекст())
				КомпактнаяЛента.Записать(б, value);
			// A real change is saved and then the feed is reread.
			Перечитать();
		}
	}

	public void ПереключитьПанель() => ПанельСвёрнута = !ПанельСвёрнута;

	public ВидПанели ВидПанели
	{
		get => _видПанели;
		set
		{
			if (!SetProperty(ref _видПанели, value)) return;
			OnPropertyChanged(nameof(ЭтоСчетаВПанели));
			OnPropertyChanged(nameof(ЭтоСтатьиВПанели));
			OnPropertyChanged(nameof(ЭтоПроектыВПанели));
			OnPropertyChanged(nameof(ЕстьВетвиВПанели));
			OnPropertyChanged(nameof(ЕстьАрхивВПанели));
			OnPropertyChanged(nameof(УровниПанели));
		}
	}

	public bool ЭтоСчетаВПанели
	{
		get => ВидПанели == ВидПанели.Счета;
		// Only `true` switches the panel. Assigning `false` from a bound toggle is ignored, so
		// exactly one panel kind stays selected.
		set { if (value) ВидПанели = ВидПанели.Счета; }
	}

	public bool ЭтоСтатьиВПанели
	{
		get => ВидПанели == ВидПанели.Статьи;
		set { if (value) ВидПанели = ВидПанели.Статьи; }
	}

	public bool ЭтоПроектыВПанели
	{
		get => ВидПанели == ВидПанели.Проекты;
		set { if (value) ВидПанели = ВидПанели.Проекты; }
	}

	public ObservableCollection<СтрокаОтбораПроекта> Проекты { get; }

	public СтрокаОтбораПроекта ОтборПроекта
	{
		get => _отборПроекта;
		set
		{
			if (!SetProperty(ref _отборПроекта, value))
				return;
			if (!ВоронкаПроектовУместна) ВоронкаПроектов.СброситьТихо();
			if (value is { Всё: false })
				ЗаменитьПрочиеОтборы(кромеПроекта: true);
			Оповестить();
			if (!_перечитываем)
				ПеречитатьПозже();
		}
	}

	public bool ЕстьОтборПроекта => ОтборПроекта is { Всё: false };

	public string ОтборПроектаПодпись => ОтборПроекта?.Название ?? string.Empty;

	public void СнятьОтборПроекта() => ОтборПроекта = Проекты.FirstOrDefault(п => п.Всё);

	/// <summary>
	/// Each default below is given only for a single concrete row. Account groups and article
	/// branches give null. The article default also needs the current article type to equal the one
	/// asked for.
	/// </summary>
	public Guid? ПроектПоУмолчанию => ОтборПроекта is { Всё: false } п ? п.Ид : null;

	public Guid? СчётПоУмолчанию => ОтборСчёта is { Всё: false, Группа: false } с ? с.Ид : null;

	public bool ЕстьКолонкаОстатка => !ИтогиСкрыты && ОтборСчёта is { Всё: false, Группа: false };

	public Guid? СтатьяПоУмолчанию(ТипСтатьи тип) =>
		ТипСтатей == тип && ОтборСтатьи is { Всё: false, Ветвь: false } с ? с.Ид : null;

	/// <summary>
	/// Item 0 must stay "Все", because `ОтборВида`, `СнятьОтборВида` and `ВРеестрИзОтчёта` fall
	/// back to `_видыЗаписей[0]`.
	/// </summary>
	private static readonly IReadOnlyList<ПунктВидаЗаписей> _видыЗаписей =
	[
		new ПунктВидаЗаписей(ВидЗаписей.Все, "Все"),
		new ПунктВидаЗаписей(ВидЗаписей.Операции, "Операции"),
		new ПунктВидаЗаписей(ВидЗаписей.Переносы, "Переносы"),
		new ПунктВидаЗаписей(ВидЗаписей.Расходы, "Расходы"),
		new ПунктВидаЗаписей(ВидЗаписей.Доходы, "Доходы"),
		new ПунктВидаЗаписей(ВидЗаписей.Переводы, "Переводы"),
		new ПунктВидаЗаписей(ВидЗаписей.Обмены, "Обмены валют"),
		new ПунктВидаЗаписей(ВидЗаписей.НачальныеОстатки, "Начальные остатки"),
		new ПунктВидаЗаписей(ВидЗаписей.Переоценки, "Переоценки"),
		new ПунктВидаЗаписей(ВидЗаписей.Составные, "Составные чеки"),
		new ПунктВидаЗаписей(ВидЗаписей.НеДеньгами, "Не деньгами"),
	];

	public IReadOnlyList<ПунктВидаЗаписей> ВидыЗаписей => _видыЗаписей;

	public ПунктВидаЗаписей ОтборВида
	{
		// The getter fills the field lazily, and a null assignment in the setter also becomes the
		// first item.
		get => _отборВида ??= ВидыЗаписей[0];
		set
		{
			if (!SetProperty(ref _отборВида, value ?? ВидыЗаписей[0])) return;
			Оповестить();
			if (!_перечитываем) ПеречитатьПозже();
		}
	}

	public bool ЕстьОтборВида => ОтборВида is { Всё: false };

	public string ОтборВидаПодпись => ОтборВида?.Название ?? string.Empty;

	public void СнятьОтборВида() => ОтборВида = ВидыЗаписей[0];

	public ВоронкаОтбора ВоронкаМест { get; }

	public ВоронкаОтбора ВоронкаСтатей { get; }

	public ВоронкаОтбора ВоронкаСчетов { get; }

	public ВоронкаОтбора ВоронкаПроектов { get; }

	public ВоронкаОтбора ВоронкаУчастников { get; }

	public ВоронкаОтбора ВоронкаКонтактов { get; }

	public ВоронкаУсловия ВоронкаРасхода { get; }

	public ВоронкаУсловия ВоронкаДохода { get; }

	public ВоронкаУсловия УсловиеПримечания { get; }

	public ВоронкаОтбора ВоронкаПримечания { get; }

	public ВоронкаОтбора ВоронкаТегов { get; }

	/// <summary>
	/// Переименование/удаление тега (картотека тегов). Имена хранятся в примечаниях операций — меняем их там
	/// пакетно; потом перечитываем ленту.
	/// </summary>
	public System.ValueTuple<int, string>ПереименоватьТег(string старый, string новый)
	{
		System.ValueTuple<int, string> итог;
		// The feed is reread only when at least one note was changed. `УдалитьТег` below follows
		// the same rule.
		using (КонтекстБазы e1 = Сессия.СоздатьКонтекст()) итог = new СлужбаХештегов(e1).Переименовать(старый, новый);
		if (итог.Item1 > 0) Перечитать();
		return итог;
	}

	public int УдалитьТег(string тег) { int кол; using (КонтекстБазы e = Сессия.СоздатьКонтекст()) { кол = new СлужбаХештегов(e).Удалить(тег); } if (кол > 0) Перечитать(); return кол; }

	/// <summary>
	/// Идентификаторы операций с указанным тегом — в примечаниях операций и строк разбиения.
	/// </summary>
	public List<Guid> ОперацииСТегом(string ключ)
	{
		HashSet<Guid> в = [.. Реестр.Where(с => с.ЭтоЗапись).Select(с => с.ОперацияИд!.Value)];
		using КонтекстБазы e = Сессия.СоздатьКонтекст();
		// The database only narrows rows to notes containing `#`. The tags are then parsed in
		// memory with `ПрочитатьТеги`, because that parsing cannot run in the query.
		IEnumerable<Guid> из = e.Операции.AsNoTracking().Where(о => о.Примечание != null && о.Примечание.Contains("#"))
			.Select(о => new { о.Ид, о.Примечание }).AsEnumerable().Where(о => ПрочитатьТеги(о.Примечание!).Contains(ключ))
			.Select(о => о.Ид);
		// Split rows give their parent operation id. `Distinct` then removes an operation found
		// both in its own note and in a split row.
		IEnumerable<Guid> изИстории = e.Разбиения.AsNoTracking().Where(р => р.Примечание != null && р.Примечание.Contains("#"))
			.Select(р => new { р.ОперацияИд, р.Примечание }).AsEnumerable()
			.Where(р => ПрочитатьТеги(р.Примечание!).Contains(ключ)).Select(р => р.ОперацияИд);
		return [.. из.Concat(изИстории).Distinct()];
	}

	public bool ЕстьТеги
	{
		get => _естьТеги;
		private set => SetProperty(ref _естьТеги, value);
	}

	/// <summary>
	/// A debt account's feed renames the column to "ПОЛУЧИЛИ". An active funnel appends its caption
	/// after the arrow.
	/// </summary>
	public string ЗаголовокРасхода =>
		(_лентаДолга ? "ПОЛУЧИЛИ" : "РАСХОД") + СтрелкаРасхода + (ВоронкаРасхода.Есть ? " " + ВоронкаРасхода.Подпись : string.Empty);

	public string ЗаголовокДохода =>
		(_лентаДолга ? "ОТДАЛИ" : "ДОХОД") + СтрелкаДохода + (ВоронкаДохода.Есть ? " " + ВоронкаДохода.Подпись : string.Empty);

	public string?ПодсказкаКолонкиРасхода => _лентаДолга
		? "Деньги, полученные по этому долгу: взяли в долг или вам вернули. Здесь же — расходы, записанные на сам счёт долга (проценты, комиссии)"
		: null;

	public string?ПодсказкаКолонкиДохода => _лентаДолга
		? "Деньги, отданные по этому долгу: дали в долг или вернули вы. Здесь же — доходы, записанные на сам счёт долга (например, долг простили)"
		: null;

	private void ОпределитьЛентуДолга()
	{
		// The last checked account is kept in `_видПроверенУ`, so repeated calls for the same
		// account skip the database. Without a single account (null, group or "all"), the feed is
		// not a debt feed.
		Guid? вн = СчётПоУмолчанию;
		if (вн == _видПроверенУ)
			return;
		_видПроверенУ = вн;
		bool долг = false;
		if (вн is Guid ид)
			{ using КонтекстБазы e3 = Сессия.СоздатьКонтекст(); долг = e3.Счета.AsNoTracking().Where(с => с.Ид == ид).Select(с => с.Вид)
				.FirstOrDefault() == ВидСчёта.Долг; }
		// The headers and hints are announced only when the debt flag actually flips.
		if (долг == _лентаДолга)
			return;
		_лентаДолга = долг;
		OnPropertyChanged(nameof(ЗаголовокРасхода));
		OnPropertyChanged(nameof(ЗаголовокДохода));
		OnPropertyChanged(nameof(ПодсказкаКолонкиРасхода));
		OnPropertyChanged(nameof(ПодсказкаКолонкиДохода));
	}

	public string ЗаголовокПримечания =>
		"ПРИМЕЧАНИЕ" + СтрелкаПримечания + (УсловиеПримечания.Есть ? " " + УсловиеПримечания.Подпись : string.Empty);

	public bool ПримечаниеОтобрано => ВоронкаПримечания.Есть || УсловиеПримечания.Есть || ВоронкаТегов.Есть;

	/// <summary>
	/// A null or blank note gives null. Any other note is trimmed, so "  abc " becomes "abc".
	/// </summary>
	internal static string? КлючПримечания(string? текст) =>
		string.IsNullOrWhiteSpace(текст) ? null : текст.Trim();

	/// <summary>
	/// Raises the three column headers plus `ПримечаниеОтобрано`, which depends on the note
	/// funnels.
	/// </summary>
	private void ОбъявитьЗаголовки()
	{
		OnPropertyChanged(nameof(ЗаголовокРасхода));
		OnPropertyChanged(nameof(ЗаголовокДохода));
		OnPropertyChanged(nameof(ЗаголовокПримечания));
		OnPropertyChanged(nameof(ПримечаниеОтобрано));
	}
}
