using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
namespace CybeRio.App.ViewModels;
/// <summary>Пункт выбора меры; пустой пункт значит «без меры».</summary>
public sealed record ПунктМеры(Guid Ид, string Название, string Обозначение, int Знаков)
{
	/// <summary>Это пункт «без меры».</summary>
	public bool Пустая => Ид == НоваяМера.ИдБезМеры;
}
/// <summary>Строка списка вещей: итог и то, каким она издаётся.</summary>
public sealed record СтрокаВещи(
	Guid Ид,
	string Название,
	string ЧтоЭто,
	string Стоит,
	bool СтоитМинус,
	Значок? Метка,
	IBrush? КистьЗначка,
	IBrush? ФонЗначка,
	ИтогВещи Итог)
{
	/// <summary>Есть ли у вещи свой значок.</summary>
	public bool ЕстьЗначок => Метка is not null;

	/// <summary>Нет ли своего значка.</summary>
	public bool БезЗначка => Метка is null;
}
/// <summary>
/// Вещи: активы, на которые деньги уходят без возврата, либо лежат вложением.
/// То, что вложение принесло или вещь обошлась, считает одна служба — модель
/// только показывает её ответ.
/// </summary>
public sealed class ВещиМодель : ObservableObject
{
	private readonly СессияБазы _сессия;
	private СтрокаВещи? _выбрана;
	private bool _перечитываем;

	/// <summary>Заводим модель под открытую сессию базы.</summary>
	public ВещиМодель(СессияБазы сессия) => _сессия = сессия;

	/// <summary>Новый контекст базы: модель ведёт свои короткие запросы.</summary>
	public КонтекстБазы СоздатьКонтекст() => _сессия.СоздатьКонтекст();
	/// <summary>Все вещи базы, от дорогой к дешёвой.</summary>
	public ObservableCollection<СтрокаВещи> Вещи { get; } = new();

	private string _заголовок = string.Empty;
	private string _подзаголовок = string.Empty;
	private string _главное = string.Empty;
	private bool _главноеМинус;
	private string _владеем = string.Empty;

	/// <summary>Строки отчёта по выбранной вещи.</summary>
	public ObservableCollection<СтрокаОтчёта> Строки { get; } = new();
	private string _подсказка = string.Empty;
	private string _единица = string.Empty;

	/// <summary>
	/// The local date is read on every use, so a view left open overnight moves on to the new day.
	/// </summary>
	private static DateOnly Сегодня => DateOnly.FromDateTime(DateTime.Today);

	/// <summary>Вещь, по которой открыт отчёт.</summary>
	public СтрокаВещи? Выбрана
	{
		get => _выбрана;
		set
		{
			// The report is rebuilt only when the value actually changes and no reread is running.
			if (SetProperty(ref _выбрана, value) && !_перечитываем)
				Разобрать();
		}
	}

	/// <summary>В базе есть вещи — иначе вместо таблицы подсказка.</summary>
	public bool ЕстьВещи => Вещи.Count > 0;

	/// <summary>В базе нет вещей — и нет активов вовсе.</summary>
	public bool НетВещей => Вещи.Count == 0;

	/// <summary>Отчёт уже собран по какой-то вещи.</summary>
	public bool ЕстьВыбранная => Выбрана is not null;

	/// <summary>По выбранной вещи можно провести переоценку.</summary>
	public bool МожноПереоценить => Выбрана?.Итог.Вид == ВидСчёта.Имущество;

	/// <summary>По выбранной вещи можно пройтись по движениям брокера.</summary>
	public bool МожноСверитьСБрокером => Выбрана?.Итог.Портфель ?? false;

	/// <summary>Главная строка отчёта: имя вещи.</summary>
	public string Заголовок
	{
		get => _заголовок;
		private set => SetProperty(ref _заголовок, value);
	}

	/// <summary>Что за счёт: вещь или вложение.</summary>
	public string Подзаголовок
	{
		get => _подзаголовок;
		private set => SetProperty(ref _подзаголовок, value);
	}

	/// <summary>Главная цифра: сколько обходится в месяц или сколько приносит.</summary>
	public string Главное
	{
		get => _главное;
		private set => SetProperty(ref _главное, value);
	}

	/// <summary>Нагрузку показываем минусом.</summary>
	public bool ГлавноеМинус
	{
		get => _главноеМинус;
		private set => SetProperty(ref _главноеМинус, value);
	}

	/// <summary>Сколько ею владеют.</summary>
	public string Владеем
	{
		get => _владеем;
		private set => SetProperty(ref _владеем, value);
	}

	/// <summary>В чём выражены суммы: базовая единица базы.</summary>
	public string Единица
	{
		get => _единица;
		private set => SetProperty(ref _единица, value);
	}

	/// <summary>Почему цифра такая и что с этим делать.</summary>
	public string Подсказка
	{
		get => _подсказка;
		private set
		{
			// ЕстьПодсказка is computed from the field, so it needs its own notification.
			SetProperty(ref _подсказка, value);
			OnPropertyChanged(nameof(ЕстьПодсказка));
		}
	}

	/// <summary>Есть что сказать под отчётом.</summary>
	public bool ЕстьПодсказка => _подсказка.Length > 0;

	/// <summary>
	/// Перечитать список вещей базы. <paramref name="встатьНа"/> — вещь, которую
	/// признать выбранной; если её не окажется, выберется первая.
	/// </summary>
	public void Перечитать(Guid? встатьНа = null)
	{
		// The target is taken before Clear, because the list refill can reset Выбрана.
		var стояли = встатьНа ?? Выбрана?.Ид;
		using var контекст = СоздатьКонтекст();
		var служба = new СлужбаЕдиниц(контекст);
		var базовая = служба.Базовая();
		// With no base unit, amounts are shown with 2 decimal places and Единица stays empty.
		var знаков = базовая?.ЗнаковПослеЗапятой ?? 2;
		Единица = базовая is null ? string.Empty : (базовая.Символ.Length > 0 ? базовая.Символ : базовая.Код);
		// While this flag is up, the Выбрана setter does not rebuild the report, because clearing
		// and refilling the list can push selection changes through the binding. It must drop
		// again before Разобрать below.
		_перечитываем = true;
		Вещи.Clear();
		var итоги = new СлужбаОтчётаВещи(контекст).Все(Сегодня);
		foreach (var итог in итоги)
		{
			var метка = Значки.Найти(Значки.ВсеДляСчёта, итог.Значок);
			// Without a price in the base unit, the row shows the balance in the item's own unit,
			// with that unit appended.
			var обходится = итог.Стоит is { } стоит
				? Деньги.Показать(стоит, знаков)
				: Деньги.Показать(итог.СтоитВСвоей, итог.ЗнаковЕдиницы) + " " + итог.Единица;
			Вещи.Add(new СтрокаВещи(
				Ид: итог.СчётИд,
				Название: итог.Название,
				ЧтоЭто: итог.Вид == ВидСчёта.Имущество ? "вещь" : "вложение",
				Стоит: обходится,
				СтоитМинус: (итог.Стоит ?? итог.СтоитВСвоей) < 0,
				Метка: метка,
				КистьЗначка: Кисти.Разобрать(итог.Цвет),
				ФонЗначка: Кисти.Приглушить(итог.Цвет),
				Итог: итог));
		}
		// The field is set directly so the setter's rebuild does not fire. An empty list leaves
		// null, and Разобрать then blanks the texts.
		_выбрана = Вещи.FirstOrDefault(в => в.Ид == стояли) ?? Вещи.FirstOrDefault();
		_перечитываем = false;
		// Because the field was set directly, these notifications have to be raised by hand.
		OnPropertyChanged(nameof(Выбрана));
		OnPropertyChanged(nameof(ЕстьВещи));
		OnPropertyChanged(nameof(НетВещей));
		OnPropertyChanged(nameof(ЕстьВыбранная));
		// The report is built once, reusing the digit count read above instead of opening a second
		// context.
		Разобрать(знаков);
	}

	/// <summary>
	/// Разобрать выбранную вещь: главную цифру, расписку стоимости и пояснения.
	/// <paramref name="знаковБазовой"/> подставляет перечитка, чтобы знаки не спрашивать дважды.
	/// </summary>
	private void Разобрать(int? знаковБазовой = null)
	{
		Строки.Clear();
		OnPropertyChanged(nameof(ЕстьВыбранная));
		OnPropertyChanged(nameof(МожноПереоценить));
		OnPropertyChanged(nameof(МожноСверитьСБрокером));
		var в = Выбрана;
		if (в is null)
		{
			Заголовок = Подзаголовок = Главное = Владеем = Подсказка = string.Empty;
			return;
		}
		// When called from the setter, no digit count is passed, so a fresh context is opened to
		// read it.
		var знаков = знаковБазовой ?? ЗнаковБазовой();
		string Д(long сумма) => Деньги.Показать(сумма, знаков);
		string ДЗ(long сумма) => Деньги.Показать(сумма, знаков, знак: true);

		var и = в.Итог;
		Заголовок = и.Название;
		Подзаголовок = и.Вид == ВидСчёта.Имущество ? "вещь" : "вложение";
		if (и.Проект is not null)
			Подзаголовок += $" · проект «{и.Проект}»";
		// The missing-project case is checked first, so the zero-totals text appears only when a
		// project exists.
		if (!и.ЕстьПроект)
		{
			Главное = "Свои расходы и доходы не помечены";
			ГлавноеМинус = false;
		}
		else if (и.Потрачено == 0 && и.Принесла == 0)
		{
			Главное = "Расходов и доходов по проекту пока нет";
			ГлавноеМинус = false;
		}
		else if (и.ВМесяц >= 0)
		{
			Главное = $"Обходится в {Д(и.ВМесяц)} {Единица} в месяц";
			ГлавноеМинус = true;
		}
		else
		{
			Главное = $"Приносит {Д(-и.ВМесяц)} {Единица} в месяц";
			ГлавноеМинус = false;
		}
		Владеем = и.Владеем is { } с
			? "Владеем с " + с.ToString("d MMMM yyyy", CultureInfo.GetCultureInfo("ru-RU")) + " — " + Месяцев(и.Месяцев)
			: "Движений по счёту ещё не было";

		// Расписка стоимости: откуда взялась главная цифра.
		Строки.Add(new СтрокаОтчёта("Вложено", Д(и.Вложено),
			"переводы на неё и начальный остаток", Минус: false, Плюс: false, Жирная: false));
		// The withdrawal row and the other-movements row are added only when their sums are
		// nonzero.
		if (и.Изъято != 0)
			Строки.Add(new СтрокаОтчёта("Изъято", Д(и.Изъято),
				"переводы с неё", Минус: true, Плюс: false, Жирная: false));
		if (и.Иное != 0)
			Строки.Add(new СтрокаОтчёта("Иные движения", ДЗ(и.Иное),
				"расходы и доходы прямо по этому счёту", Минус: и.Иное < 0, Плюс: и.Иное > 0, Жирная: false));
		var остаток = и.СвояЕдиница
			? string.Empty
			: Деньги.Показать(и.СтоитВСвоей, и.ЗнаковЕдиницы) + " " + и.Единица;
		Строки.Add(new СтрокаОтчёта("Стоит сейчас", и.Стоит is { } ст ? Д(ст) : "нет цены",
			и.СвояЕдиница ? "остаток счёта" : $"остаток счёта: {остаток}" + (и.БезЦены ? " — курса на сегодня нет" : ", по курсу на сегодня"),
			Минус: (и.Стоит ?? 0) < 0, Плюс: false, Жирная: true));
		if (и.ИзменениеСтоимости is { } д)
			Строки.Add(new СтрокаОтчёта("Изменение стоимости", ДЗ(д),
				и.Курсовая is { } к and not 0 ? $"переоценка {ДЗ(и.Переоценка)}, курс {ДЗ(к)}" : "переоценки",
				Минус: д < 0, Плюс: д > 0, Жирная: false));
		Строки.Add(new СтрокаОтчёта("Потрачено на неё", Д(и.Потрачено),
			и.ЕстьПроект ? Записей(и.ЗаписейРасходов) + " с проектом" : "проект не назначен",
			Минус: и.Потрачено > 0, Плюс: false, Жирная: false));
		Строки.Add(new СтрокаОтчёта("Принесла", Д(и.Принесла),
			и.ЕстьПроект ? Записей(и.ЗаписейДоходов) + " с проектом" : "проект не назначен",
			Минус: false, Плюс: и.Принесла > 0, Жирная: false));
		if (и.Итог is { } итог)
			Строки.Add(new СтрокаОтчёта("Итог владения", ДЗ(итог) + " " + Единица,
				"принесла − потрачено + изменение стоимости",
				Минус: итог < 0, Плюс: итог > 0, Жирная: true));

		// Пояснения и советы.
		var советы = new List<string>();
		if (!и.ЕстьПроект)
			советы.Add("Чтобы видеть, во что она обходится, назначьте ей проект в карточке счёта " +
				"(«Изменить счёт…»: выберите готовый или поставьте галочку «Завести одноимённый проект») " +
				"и помечайте им её расходы и доходы.");
		if (и.БезЦены)
			советы.Add($"Стоимость в {Единица} не посчитать: у единицы «{и.Единица}» нет цены на сегодня. " +
				"Впишите её в карточке единицы.");
		if (и.ЗаписейБезКурса > 0)
			советы.Add(Записей(и.ЗаписейБезКурса) + " не вошли в суммы — нет курса на их дату.");
		// An empty list of hints gives an empty string, which hides the hint block.
		Подсказка = string.Join(" ", советы);
	}

	private int ЗнаковБазовой()
	{
		using var контекст = СоздатьКонтекст();
		return new СлужбаЕдиниц(контекст).Базовая()?.ЗнаковПослеЗапятой ?? 2;
	}

	/// <summary>Число месяцев словами в нужном падеже.</summary>
	private static string Месяцев(int n) => n switch
	{
		1 => "1 месяц",
		>= 2 and <= 4 => $"{n} месяца",
		_ => n % 100 is >= 11 and <= 14 ? $"{n} месяцев"
			: n % 10 == 1 ? $"{n} месяц"
			: n % 10 is >= 2 and <= 4 ? $"{n} месяца"
			: $"{n} месяцев",
	};

	/// <summary>Число записей словами.</summary>
	private static string Записей(int n) =>
		n % 100 is >= 11 and <= 14 ? $"{n} записей"
		: n % 10 == 1 ? $"{n} запись"
		: n % 10 is >= 2 and <= 4 ? $"{n} записи"
		: $"{n} записей";
}
