/*
 * Backs a report filter made of checkbox lists for accounts and participants, with the choice kept
 * as a string under a key. ОтборОтчётаМодель reads the saved filter, fills both lists with
 * ПунктОтбора items whose first checkmarks come from it, and gives each item its own Изменился as
 * the callback. A user toggle rebuilds the filter at once, but Применить saves it only after a 400
 * ms pause. Bulk changes set _ставим to silence the items and then apply once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia;
using Microsoft.EntityFrameworkCore;
using Avalonia.Threading;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Data.Настройки;
using System.Collections.ObjectModel;

namespace CybeRio.App.ViewModels;

/// <summary>Пункт сборного списка отбора: счёт либо участник.</summary>
public sealed class ПунктОтбора : ObservableObject
{
	private readonly Action _изменился;
	private bool _отмечен;

	/// <summary>Создаёт пункт списка.</summary>
	/// <param name="уровень">Уровень вложенности в группе: дети сдвигаются направо. Для счетов 0.</param>
	public ПунктОтбора(Guid ид, string название, bool отмечен, Action изменился, int уровень = 0)
	{
		_изменился = изменился;
		_отмечен = отмечен;
		Ид = ид;
		Название = название;
		Отступ = new Thickness(уровень * 18, 0, 0, 0);
		Вложенные = [];
	}

	/// <summary>Счёт или участник; у пункта записей без участника Ид пустой.</summary>
	public Guid Ид { get; }

	public string Название { get; }

	public Thickness Отступ { get; }

	/// <summary>Вложенные пункты: потомки участника в дереве.</summary>
	internal List<ПунктОтбора> Вложенные { get; }

	/// <summary>Отмечена ли позиция. Переключение отмечает и вложенные пункты, затем сообщает об изменении.</summary>
	public bool Отмечен
	{
		get => _отмечен;
		set
		{
			if (!SetProperty(ref _отмечен, value))
				return;
			// Children are set through Поставить, which notifies the view but calls no callback,
			// so one toggle of a parent leads to only one rebuild.
			foreach (var дочерний in Вложенные)
				дочерний.Поставить(value);
			_изменился();
		}
	}

	/// <summary>Ставит галочку без пересоздания отбора.</summary>
	internal void Поставить(bool отмечен) => SetProperty(ref _отмечен, отмечен, nameof(Отмечен));
}

/// <summary>Модель выбора счетов и участников.</summary>
public sealed class ОтборОтчётаМодель : ObservableObject
{
	private readonly СессияБазы _сессия;
	private readonly string _ключ;
	private readonly Action _изменился;
	private ОтборОтчёта? _отбор;
	/// <summary>
	/// While true, item callbacks are ignored, so fills and bulk checks don't rebuild or save the
	/// filter once per item.
	/// </summary>
	private bool _ставим;
	/// <summary>
	/// Created on the first toggle made on the UI thread and restarted by each later toggle, so a
	/// quick run of toggles ends in a single Применить.
	/// </summary>
	private DispatcherTimer? _задержка;

	public ОтборОтчётаМодель(СессияБазы сессия, string ключ, Action изменился)
	{
		_сессия = сессия;
		_ключ = ключ;
		_изменился = изменился;
		using var база = сессия.СоздатьКонтекст();
		_отбор = ОтборОтчёта.ИзСтроки(ВидОтчётов.Прочитать(база, ключ));
		Наполнить(база);
	}

	public ObservableCollection<ПунктОтбора> Счета { get; } = [];
	public ObservableCollection<ПунктОтбора> Кто { get; } = [];

	/// <summary>Группы списка Кто в том же порядке: пересобираем список, только когда он изменился.</summary>
	private List<Guid?> _группыКто = [];

	/// <summary>
	/// The list holds the participants plus one appended "no participant" item. One participant
	/// therefore gives a Count of 2, and no participants give an empty list.
	/// </summary>
	public bool ЕстьКто => Кто.Count > 1;
	public ОтборОтчёта? Отбор => _отбор;
	/// <summary>Отбирает ли отчёт по чему-то.</summary>
	public bool Есть => _отбор != null;

	/// <summary>Читает счета и участников заново.</summary>
	public void Перечитать()
	{
		using var база = _сессия.СоздатьКонтекст();
		Наполнить(база);
	}

	private void Наполнить(КонтекстБазы база)
	{
		_ставим = true;
		try
		{
			var счета = база.Счета.AsNoTracking()
				.Where(с => !с.ЭтоГруппа && !с.Архивный && !с.ВнеИтогов)
				.OrderBy(с => с.Путь).ThenBy(с => с.Порядок)
				.Select(с => new { с.Ид, с.Название }).ToList();
			// The list is rebuilt only when ids or names change, so a reread keeps the user's
			// current checkmarks.
			if (!Счета.Select(п => (п.Ид, п.Название))
				.SequenceEqual(счета.Select(с => (с.Ид, с.Название))))
			{
				Счета.Clear();
				foreach (var с in счета)
					Счета.Add(new ПунктОтбора(с.Ид, с.Название, _отбор?.ПоСчёту(с.Ид) ?? true, Изменился));
			}
			var всеУчастники = база.Участники.AsNoTracking().Where(у => !у.Архивный).ToList();
			var укладка = ДеревоСправочника.Упорядочить(всеУчастники);
			// The Guid.Empty item stands for records without a participant and is passed to ПоКто
			// as a null id.
			var кто = укладка.Count == 0
				? []
				: укладка.Select(у => (у.Запись.Ид, у.Запись.Название, у.Уровень))
					.Append((Ид: Guid.Empty, Название: "— без участника —", Уровень: 0)).ToList();
			var родителиКто = всеУчастники.ToDictionary(у => у.Ид, у => у.РодительИд);
			// The Guid.Empty item isn't in the dictionary, so its group is null. Comparing groups
			// catches parent moves that leave ids and names unchanged.
			var группы = кто.Select(к => родителиКто.GetValueOrDefault(к.Ид)).ToList();
			if (!Кто.Select(п => (п.Ид, п.Название)).SequenceEqual(кто.Select(к => (к.Ид, к.Название))) ||
				!_группыКто.SequenceEqual(группы))
			{
				_группыКто = группы;
				Кто.Clear();
				foreach (var (идКто, имяКто, уровень) in кто)
					Кто.Add(new ПунктОтбора(идКто, имяКто, _отбор?.ПоКто(идКто == Guid.Empty ? null : идКто) ?? true, Изменился, уровень));
				// Each real participant gets, as children, the other list items that СВложенными
				// returns for it, so checking it checks them too.
				foreach (var пункт in Кто.Where(п => п.Ид != Guid.Empty))
					пункт.Вложенные.AddRange(Кто.Where(п => п.Ид != пункт.Ид &&
						ДеревоСправочника.СВложенными(всеУчастники, пункт.Ид).Contains(п.Ид)));
			}
		}
		finally { _ставим = false; }
		// While a delayed apply is pending, the filter already set by Изменился is kept.
		if (_задержка?.IsEnabled != true)
			_отбор = Собрать();
		ОповеститьПодписи();
	}

	/// <summary>Сворачивает галочки в набор: отмеченные или, если их больше половины, снятые.</summary>
	internal static (IReadOnlySet<Guid>? набор, bool вКруге) Свернуть(IList<ПунктОтбора> пункты)
	{
		var отмечено = пункты.Count(п => п.Отмечен);
		// None checked and all checked both yield null, meaning this list sets no limit.
		if (отмечено == 0 || отмечено == пункты.Count)
			return (null, false);
		// With 10 items and 7 checked, 14 > 10, so the 3 unchecked ids return with вКруге true.
		// With 5 checked, the 5 checked ids return with false.
		var (набор, вКруге) = отмечено * 2 > пункты.Count
			? (пункты.Where(п => !п.Отмечен).Select(п => п.Ид).ToHashSet(), true)
			: (пункты.Where(п => п.Отмечен).Select(п => п.Ид).ToHashSet(), false);
		return (набор, вКруге);
	}

	private ОтборОтчёта? Собрать()
	{
		var (счета, счВКруге) = Свернуть(Счета);
		var (кто, кВКруге) = Свернуть(Кто);
		var отбор = new ОтборОтчёта(счета, кто, счВКруге, кВКруге);
		return отбор.Пусто ? null : отбор;
	}

	/// <summary>Пауза перед применением отбора после переключения галочки.</summary>
	public static readonly TimeSpan Задержка = TimeSpan.FromMilliseconds(400);

	private void Изменился()
	{
		if (_ставим)
			return;
		// The filter and labels update right away; only saving and rebuilding the report wait for
		// the timer.
		_отбор = Собрать();
		ОповеститьПодписи();
		// Off the UI thread no timer is started, and the change is applied at once.
		if (!Dispatcher.UIThread.CheckAccess())
		{
			Применить();
			return;
		}
		if (_задержка == null)
		{
			_задержка = new DispatcherTimer { Interval = Задержка };
			_задержка.Tick += (_, _) => Применить();
		}
		_задержка.Stop();
		_задержка.Start();
	}

	/// <summary>Собирает отбор, записывает и велит перестроить отчёт.</summary>
	public void Применить()
	{
		_задержка?.Stop();
		_отбор = Собрать();
		using (var база = _сессия.СоздатьКонтекст())
			ВидОтчётов.Записать(база, _ключ, _отбор?.ВСтроку());
		ОповеститьПодписи();
		_изменился();
		Применён?.Invoke();
	}

	public event Action? Применён;

	/// <summary>Отмечает все пункты: отбор снимается.</summary>
	public void Сбросить()
	{
		_ставим = true;
		try
		{
			foreach (var пункт in Счета.Concat(Кто))
				пункт.Поставить(true);
		}
		finally { _ставим = false; }
		// Every fully checked list collapses to null in Свернуть, so both sets passed to the
		// filter are null.
		Применить();
	}

	/// <summary>Отмечает или снимает все пункты одного списка.</summary>
	public void ОтметитьВсе(bool счета, bool отмечен)
	{
		_ставим = true;
		try
		{
			foreach (var пункт in счета ? Счета : Кто)
				пункт.Поставить(отмечен);
		}
		finally { _ставим = false; }
		Применить();
	}

	private static string Список(IList<ПунктОтбора> пункты)
	{
		// More than two names are shortened to the first two and a count, so the five names A to E
		// give "A, B и ещё 3".
		static string Кратко(List<string> имена) => имена.Count > 2
			? $"{имена[0]}, {имена[1]} и ещё {имена.Count - 2}"
			: string.Join(", ", имена);
		var отмечены = пункты.Where(п => п.Отмечен).Select(п => п.Название).ToList();
		var снятые = пункты.Where(п => !п.Отмечен).Select(п => п.Название).ToList();
		// Unchecked names are shown as exceptions only when at least one exists and they are fewer
		// than the checked. With 8 of 10 checked, "все, кроме" lists the 2 unchecked names.
		return отмечены.Count > снятые.Count && снятые.Count > 0
			? "все, кроме " + Кратко(снятые)
			: Кратко(отмечены);
	}

	public string ПодписьКнопки => Есть ? "Отбор: " + Описание : "Отбор";

	/// <summary>Что отфильтровано, по-русски.</summary>
	public string Описание => _отбор == null
		? string.Empty
		: string.Join(" · ", new[]
		{
			_отбор.Счета != null ? "счета " + Список(Счета) : null,
			_отбор.Кто != null ? "кто " + Список(Кто) : null
		}.OfType<string>());

	/// <summary>Видимое предупреждение о том, что в отчёте не все записи.</summary>
	public string Предупреждение => _отбор == null ? string.Empty : "Отбор: " + Описание + " — в отчёте не все записи.";

	/// <summary>
	/// These properties are computed from _отбор and the lists, so they have to be announced by
	/// hand after either changes.
	/// </summary>
	private void ОповеститьПодписи()
	{
		foreach (var свойство in new[] { nameof(Есть), nameof(Отбор), nameof(ПодписьКнопки), nameof(Описание),
			nameof(Предупреждение), nameof(ЕстьКто) })
			OnPropertyChanged(свойство);
	}
}
