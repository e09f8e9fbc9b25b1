using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Core;

using Avalonia.Media.Imaging;

using CommunityToolkit.Mvvm.ComponentModel;

namespace CybeRio.App.ViewModels;

/// Строка воронки отбора: [галка] иконка? подпись. Снятие и постановка галки сообщают воронке об изменении.
/// <see cref="Аватар"/> — картинка строки, поставленная <see cref="ВоронкаОтбора.Картинка"/>; <c>null</c> — строка без картинки.
/// <see cref="МожноПереименовать"/> — строку можно переименовать из подменю (только теги).
public sealed class СтрокаВоронки : ObservableObject
{
	public СтрокаВоронки(object ключ, string подпись, bool отмечено, Action<СтрокаВоронки> изменилось, Bitmap аватар = null,
			bool переименуемая = false)
		{ _изменилось = изменилось; МожноПереименовать = переименуемая; Аватар = аватар; Ключ = ключ; Подпись = подпись; _отмечено = отмечено; }

	private Action<СтрокаВоронки> _изменилось;

	/// Строку можно переименовать из подменю — см. класс.
	public bool МожноПереименовать { get; }

	/// Картинка строки — см. класс.
	public Bitmap Аватар { get; }

	/// Картинка есть.
	public bool ЕстьАватар => Аватар != null;

	public object Ключ { get; }
	public string Подпись { get; }
	public bool Отмечено
	{
		get => _отмечено;
		// The callback fires only on a real change; assigning the same value does nothing.
		set  { if (SetProperty(ref _отмечено, value)) _изменилось(this); }
	}
	private bool _отмечено;
}

/// Ключ-набор: несколько ключей одного значения колонки.
public sealed class НаборКлючей : List<object>
{
	public НаборКлючей(IEnumerable<object> ключи) : base(ключи) {}
}

/// Выпадающий фильтр колонки журнала: подсказка, поиск, список значений с галками и счётчиками.
/// Отбор <c>null</c> пропускает все значения; иначе пропускаются отмеченные ключи, а если отбор задан снятием галок —
/// ещё и ключи, которых не было среди известных на момент снятия.
public sealed class ВоронкаОтбора : ObservableObject
{
	public ВоронкаОтбора(Action изменилось)
	{
		_изменилось = изменилось;
		_известные = new();
		_доступные = new();
		_поиск     = string.Empty;
		Строки = new();
		Подсказка         = "Отобрать по значениям колонки: галки в списке сразу меняют ленту";
		ПодсказкаПустого  = "Нечего показать.";
	}

	private Action _изменилось;

	private HashSet<object> _отбор;
	private bool _всёКромеСнятых;
	private readonly HashSet<object> _известные;
	private List<(object ключ, string подпись, int всего)> _доступные;

	/// Подсказка колонки.
	public string Подсказка { get; init; }

	/// Подсказка пустого списка у воронки этой колонки.
	public string ПодсказкаПустого { get; init; }

	/// Подсказка обстоятельства, которым список сейчас усечён; без неё показывается <see cref="Подсказка"/>.
	public string ЗадалиСлева { get => _задалиСлева; set { if (SetProperty(ref _задалиСлева, value)) { OnPropertyChanged(nameof(ЗадалиСлеваЕсть)); OnPropertyChanged(nameof(ПодсказкаСейчас)); } } }
	public bool ЗадалиСлеваЕсть => _задалиСлева is not null;
	public string ПодсказкаСейчас => _задалиСлева ?? Подсказка;
	private string _задалиСлева;

	/// Список пуст.
	public bool Пусто => Строки.Count == 0;

	/// Знак перед заголовком; «#» — у тегов.
	public string Знак { get; init; }

	/// Картинка строки по ключу; <c>null</c> — строки без картинок.
	public Func<object, Bitmap> Картинка { get; set; }

	public bool ЕстьЗнак => Знак != null;
	/// Воронка тегов.
	public bool ЭтоТеги => Знак == "#";

	public ЗаменяемаяКоллекция<СтрокаВоронки> Строки { get; }
	/// Колонка отфильтрована.
	public bool Есть => _отбор != null;
	public int Отобрано => _отбор?.Count ?? 0;

	/// Строка поиска — по подписи строки или по тексту из <see cref="ПоискПо"/>.
	public string Поиск { get => _поиск; set { if (SetProperty(ref _поиск, value)) { Пересобрать(); OnPropertyChanged(nameof(ЕстьПоиск)); } } }
	/// Поиск задан.
	public bool ЕстьПоиск => _поиск.Trim().Length > 0;
	private string _поиск;

	/// Значение ключа проходит отбор колонки.
	public bool Пропускает(object ключ)
		=> _отбор == null || _отбор.Contains(ключ) || (_всёКромеСнятых && !_известные.Contains(ключ));
	/// <summary>
	/// Boxing lets Guid? keys compare with keys stored as object; a Guid? without a value becomes
	/// null.
	/// </summary>
	public bool Пропускает(Guid? ключ) => Пропускает((object) ключ);
	/// Хотя бы один из ключей проходит отбор колонки.
	public bool ПропускаетЛюбой(IEnumerable<Guid?> ключи) => _отбор == null || ключи.Any(к => Пропускает(к));
	public bool ПропускаетЛюбой(IEnumerable<object> ключи) => _отбор == null || ключи.Any(Пропускает);

	/// Текст значения ключа для поиска, дополнительно к подписи строки.
	public Func<object, string> ПоискПо { get; set; }

	/// Задать доступные значения колонки. Если отбор задан снятием галок, новые значения входят в отбор. Список пересобирается.
	public void Задать(List<(object ключ, string подпись, int всего)> доступные)
	{
		_доступные = доступные;
		// Add is true only for an unseen key, so new values join the filter, while keys unchecked
		// earlier stay known and stay out.
		if (_отбор != null && _всёКромеСнятых)
			foreach (var (ключ, _, _) in доступные)
				if (_известные.Add(ключ)) _отбор.Add(ключ);
		Пересобрать();
	}

	/// Снять отбор колонки.
	public void Снять()
	{
		_отбор = null;
		_всёКромеСнятых = false;
		Изменилось();
	}

	/// Отобрать только одно значение (или набор ключей) — тихо, без оповещения модели.
	public void ТолькоТихо(object ключ)
	{
		// A НаборКлючей expands into its keys; any other key, null included, becomes a one-element
		// set.
		_отбор = ключ is НаборКлючей набор ? new HashSet<object>(набор) : new HashSet<object> { ключ };
		_всёКромеСнятых = false;
		// Only Есть is raised; the model callback is not called and the rows are not rebuilt.
		OnPropertyChanged(nameof(Есть));
	}

	/// Сбросить отбор (кнопка у пустого списка): не пропускается ни одно значение.
	public void Очистить()
	{
		// An empty set, not null, so nothing passes; Отобрано is then 0, as it is with no filter.
		_отбор          = new();
		_всёКромеСнятых = false;
		Изменилось();
	}

	/// Только то, что нашлось по запросу в поиске: отмеченные из найденных, а если отмеченных нет — все найденные;
	/// нечего найти — ничего не делается.
	public void ТолькоНайденные()
	{
		var найденные = Строки.Where(с => с.Отмечено).Select(с => с.Ключ).ToHashSet();
		if (найденные.Count == 0)
			найденные = Строки.Select(с => с.Ключ).ToHashSet();
		// Reached only when the list has no rows at all; the filter is left unchanged.
		if (найденные.Count == 0) return;
		// If the found keys cover every available value, the filter is removed rather than kept as
		// a full set.
		_отбор          = _доступные.All(м => найденные.Contains(м.ключ)) ? null : найденные;
		_всёКромеСнятых = false;
		Пересобрать();
		Изменилось();
	}

	/// Сбросить отбор тихо, без оповещения модели.
	public void СброситьТихо()
	{
		_отбор          = null;
		_всёКромеСнятых = false;
		OnPropertyChanged(nameof(Есть));
	}

	/// Галка строки переключена: отбор пересчитывается, при всех отмеченных значениях он снимается.
	private void Переключено(СтрокаВоронки строка)
	{
		if (_отбор == null)
		{
			// The first toggle from an unfiltered state switches to "all except unchecked" and
			// records the keys known now, so keys arriving later still pass.
			_всёКромеСнятых = true;
			_известные.Clear();
			_известные.UnionWith(_доступные.Select(м => м.ключ));
		}
		// Starts from all available keys, so unchecking one row leaves every other value selected.
		HashSet<object> текущий = _отбор ??= new(_доступные.Select(м => м.ключ));
		if (строка.Отмечено) текущий.Add(строка.Ключ); else текущий.Remove(строка.Ключ);
		// With every available key checked the filter drops back to null, so values appearing
		// later pass as well.
		_отбор = _доступные.All(м => текущий.Contains(м.ключ)) ? null : текущий;
		Изменилось();
	}

	private void Изменилось()
	{
		OnPropertyChanged(nameof(Есть));
		_изменилось();
	}

	/// Пересобрать строки списка по доступным значениям и строке поиска.
	private void Пересобрать()
	{
		// Post delivers the Пусто change after Заменить below has run, so the view reads the new
		// row count.
		Avalonia.Threading.Dispatcher.UIThread.Post(() => OnPropertyChanged(nameof(Пусто)));
		string искомое = _поиск.Trim();
		var строки = new List<СтрокаВоронки>(_доступные.Count);
		foreach (var (ключ, подпись, всего) in _доступные)
		{
			if (искомое.Length > 0
					&& !подпись.Contains(искомое, StringComparison.CurrentCultureIgnoreCase)
					&& (ПоискПо?.Invoke(ключ)?.Contains(искомое, StringComparison.CurrentCultureIgnoreCase) != true))
				continue;
			// For example, "Food" with 12 records becomes "Food (12)". The check mirrors
			// Пропускает, and only string keys in the tag funnel can be renamed.
			строки.Add(new(ключ, $"{подпись} ({всего})", Пропускает(ключ), Переключено, Картинка?.Invoke(ключ), ЭтоТеги && ключ is string));
		}
		Строки.Заменить(строки);
	}
}

/// Пункт выбора вида записей; <see cref="Всё"/> — пункт всех видов.
public sealed record ПунктВидаЗаписей(ВидЗаписей Вид, string Название)
{
	public bool Всё => Вид == ВидЗаписей.Все;
}

/// Строка метки «Скоро» в ленте: текст и признак красного цвета.
public sealed record СтрокаСкоро(string Текст, bool Красное);
