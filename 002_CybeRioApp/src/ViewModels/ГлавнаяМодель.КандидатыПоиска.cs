using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Data.Отмена;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Лента: все записи, операции и планы, по убыванию даты, с группировкой по дням. Здесь нет ни кнопок,
/// ни диалогов - только данные и правила, на которых держится ручной экран.
/// </summary>
public sealed partial class ГлавнаяМодель : ObservableObject
{
	/// <summary>Кандидаты поиска: операции, у которых искомое нашлось в примечании, статье, проекте, магазине,
	/// счёте или сумме. Ищется по кэшу строк базы; пересобирается он целиком, лишь когда переменилась версия данных.</summary>
	private System.Collections.Generic.HashSet<Guid> КандидатыПоиска(
		CybeRio.Data.КонтекстБазы база, string искомое,
		List<Счёт> счета,
		Dictionary<Guid, string> статьи, IEnumerable<Guid> идыСтатей, Func<Guid, string> путьСтатьи,
		Dictionary<Guid, string> проекты, Dictionary<Guid, string> магазины)
	{
		// Сами записи - без выборки по отрезку: их дата идёт по их дню, и сужать оставшимся её здесь нельзя.
		var версия = Сессия.ВерсияДанных;
		// The row cache is rebuilt only when the data version changes; otherwise repeated searches
		// reuse the same snapshot.
		if (_данныеПоиска?.Версия != версия)
			_данныеПоиска = new ДанныеПоиска(версия,
				[.. база.Операции.AsNoTracking().Select(о => new { о.Ид, о.Примечание, о.МагазинИд, о.ПроектИд }).AsEnumerable().Select(о => (о.Ид, о.Примечание, о.МагазинИд, о.ПроектИд))],
				[.. база.Разбиения.AsNoTracking().Select(р => new { р.ОперацияИд, р.СтатьяИд, р.ПроектИд, р.Примечание, р.Сумма }).AsEnumerable().Select(р => (р.ОперацияИд, р.СтатьяИд, р.ПроектИд, р.Примечание, р.Сумма))],
				[.. база.Движения.AsNoTracking().Select(д => new { д.ОперацияИд, д.СчётИд, д.Сумма }).AsEnumerable().Select(д => (д.ОперацияИд, д.СчётИд, д.Сумма))],
				[.. база.Единицы.AsNoTracking().Select(е => е.ЗнаковПослеЗапятой).Distinct().ToList().Append(2).Distinct()]);
		var данные = _данныеПоиска;

		// Categories are matched on the whole string returned by путьСтатьи, not on a bare name.
		var идыПодходящихСтатей = идыСтатей.Where(ы => Подходит(путьСтатьи(ы))).ToHashSet();
		// Проект и магазин - текст, по которому тоже ищут: сперва их идентификаторы.
		var проектыСовпавшие = проекты.Where(п => п.Value.Contains(искомое, StringComparison.CurrentCultureIgnoreCase)).Select(п => п.Key).ToHashSet();
		var магазиныСовпавшие = магазины.Where(м => м.Value.Contains(искомое, StringComparison.CurrentCultureIgnoreCase)).Select(м => м.Key).ToHashSet();
		var папкиПодходящихСчетов = счета.Where(с => Подходит(с.Путь)).Select(с => с.Ид).ToHashSet();

		// A query containing any letter is never treated as an amount.
		var суммой = !искомое.Any(char.IsLetter);
		// Digits are kept only when the query consists solely of digits, hyphen or minus signs,
		// dots, commas and spaces; "1 234,50" becomes "123450".
		var цифры = искомое.All(з => з is (>= '0' and <= '9') or '-' or '−' or '.' or ',' || char.IsWhiteSpace(з)) ? new string(искомое.Where(з => з is >= '0' and <= '9').ToArray()) : string.Empty;

		bool Подходит(string? текст) => текст?.Contains(искомое, StringComparison.CurrentCultureIgnoreCase) == true;
		// Math.Abs ignores the sign, so "-55", "−55" and "55" all match an amount of 55 or −55.
		bool СуммаСовпала(decimal сумма) => суммой && цифры.Length > 0 && данные.Знаков.Any(з => Math.Abs(сумма) % Деньги.Множитель(з) == 0 && цифры == (Math.Abs(сумма) / Деньги.Множитель(з)).ToString(System.Globalization.CultureInfo.InvariantCulture));

		var найденные = new HashSet<Guid>();
		foreach (var о in данные.Записи)
		{
			// The record's own fields only cover note, shop and project; amounts are matched
			// through lines and movements.
			if (!Подходит(о.Примечание) && !(о.МагазинИд is Guid маг && магазиныСовпавшие.Contains(маг)) && !(о.ПроектИд is Guid пр && проектыСовпавшие.Contains(пр)))
				continue;
			найденные.Add(о.Ид);
		}

		var построчно = new Dictionary<Guid, (int Число, decimal Сумма)>();
		foreach (var р in данные.Строки)
		{
			if (Подходит(р.Примечание) || идыПодходящихСтатей.Contains(р.СтатьяИд) || (р.ПроектИд is Guid пр && проектыСовпавшие.Contains(пр)) || СуммаСовпала(р.Сумма))
				найденные.Add(р.ОперацияИд);
			if (суммой)
			{
				var (число, сумма) = построчно.GetValueOrDefault(р.ОперацияИд);
				построчно[р.ОперацияИд] = (число + 1, сумма + р.Сумма);
			}
		}

		// По сумме целиком: если она расщеплена на строки и по сумме строки не совпала, но полная равна
		// цифрам запроса - операция всё равно подходит (совпадение именно типа "55 = 55").
		foreach (var ид in построчно.Keys.ToList())
		{
			var (число, сумма) = построчно[ид];
			// Only split operations are checked here; a one-line operation already had its line
			// amount tested above. Example: lines of 30 and 25 give a total of 55, which matches
			// the query "55".
			if (число > 1 && СуммаСовпала(сумма))
				найденные.Add(ид);
		}

		foreach (var (операцияИд, счётИд, сумма) in данные.Движения)
			if (папкиПодходящихСчетов.Contains(счётИд) || СуммаСовпала(сумма))
				найденные.Add(операцияИд);
		return найденные;
	}

	/// <summary>Выгрузка ленты в книгу: строки как они показаны; при чужой единице добавляются столбец единицы и суммы в базовой.</summary>
	public void ВыгрузитьЛенту(CybeRio.Data.Выгрузка.КнигаXlsx книга)
	{
		// Only entry rows are exported. Rows taken out by collapsing a day in place are not in
		// Реестр, so they are not exported either.
		var строки = Реестр.Where(с => с.ЭтоЗапись).ToList();
		// A single foreign row adds the unit and base-currency columns to the whole sheet.
		var чужаяВалюта = строки.Any(ЧужаяВалюта);
		var лист = книга.ДобавитьЛист("Лента")
			.Ширина(1, 11).Ширина(2, 14).Ширина(3, 34).Ширина(4, 20).Ширина(5, 18).Ширина(6, 18)
			.Ширина(7, 14).Ширина(8, 14).Ширина(9, 14).Закрепить(1);
		if (чужаяВалюта)
			лист.Ширина(10, 9).Ширина(11, 14).Ширина(СекундПлашки, 14).Ширина(ВкладкаВкладов, 14).Ширина(ВкладкаТегов, 36).Ширина(15, 14);
		else
			лист.Ширина(10, 36).Ширина(11, 14);
		var долларов = _символБазовой.Length > 0 ? ", " + _символБазовой : " в базовой";
		var строка = new List<object?> { "Дата", "Вид", "Статья", "Где", "Счёт", "Проект", "Расход", "Доход", "Перевод" };
		// These four columns push Примечание and Запланировано four places to the right, so the
		// widths set above follow the same order.
		if (чужаяВалюта) строка.AddRange(["Единица", "Расход" + долларов, "Доход" + долларов, "Перевод" + долларов]);
		строка.AddRange(["Примечание", "Запланировано"]);
		лист.Строка(true, строка.ToArray());
		foreach (var с in строки)
			лист.Строка([
				с.День, с.Метка.Length > 0 ? МеткаСловами(с.Метка) : (с.ДоходСумма > 0 ? "Доход" : "Расход"),
				(с.СтатьяВыгрузки ?? с.Статья) == "—" ? null : (с.СтатьяВыгрузки ?? с.Статья), с.Где == "—" ? null : с.Где, с.Счёт == "—" ? null : с.Счёт,
				(с.ПроектВыгрузки ?? с.Проект).Length > 0 ? с.ПроектВыгрузки ?? с.Проект : null,
				с.РасходСумма != 0 ? (decimal)с.РасходСумма / Деньги.Множитель(с.Знаков) : null, с.ДоходСумма > 0 ? (decimal)с.ДоходСумма / Деньги.Множитель(с.Знаков) : null,
				с.ПереводСумма != 0 ? (decimal)с.ПереводСумма / Деньги.Множитель(с.Знаков) : null,
				.. чужаяВалюта ? new object?[]{ с.Единица.Length > 0 ? с.Единица : null,
					с.РасходВБазовой != 0 ? (decimal)с.РасходВБазовой / Деньги.Множитель(_знаковБазовой) : null,
					с.ДоходВБазовой > 0 ? (decimal)с.ДоходВБазовой / Деньги.Множитель(_знаковБазовой) : null,
					с.ПереводВБазовой != 0 ? (decimal)с.ПереводВБазовой / Деньги.Множитель(_знаковБазовой) : null } : [],
				с.Примечание.Length > 0 ? с.Примечание : null, с.План ? "да" : null]);
		// A blank row and the filter caption tell the reader the sheet shows a filtered feed.
		if (ЕстьОтбор)
		{
			лист.Строка();
			лист.Строка("Отбор: " + ПодписьОтбора);
		}
	}

	/// <summary>Есть ли у строки единица, отличная от базовой, или сумма в базовой, расходящаяся со своей.</summary>
	private bool ЧужаяВалюта(СтрокаРеестра с) =>
		(с.Единица.Length > 0 && !string.Equals(с.Единица, _символБазовой, StringComparison.Ordinal)) ||
		(Иначе(с.РасходСумма, с.РасходВБазовой) || Иначе(с.ДоходСумма, с.ДоходВБазовой) || Иначе(с.ПереводСумма, с.ПереводВБазовой));
	/// <summary>
	/// A zero base amount counts as having no base value, not as a difference.
	/// </summary>
	static bool Иначе(long своё, long вБазовой) => вБазовой != 0 && вБазовой != своё;

	/// <summary>
	/// Подтверждение записи: запись переходит из плана в факт, а дата, если дана, переносится.
	/// Всё идёт через службу операций и отменяется одной командой.
	/// </summary>
	public CybeRio.Data.ИтогЗаписи Подтвердить(Guid операцияИд, DateOnly? наДату = null)
	{
		// Подтверждение плана - одна правка, даже если дату потом двигают ещё и отдельной кнопкой (два
		// вызова службы вразнобой): под общим решением оба уйдут одной командой отмены.
		using var отмена = ЖурналОтмены.Начать("подтверждение");
		// The undo scope is opened before the context, so both service calls below fall into the
		// one "подтверждение" step, and the context is disposed before that step closes.
		using var контекст = Сессия.СоздатьКонтекст();
		var службаОпераций = new СлужбаОпераций(контекст);
		var итог = службаОпераций.Запланировать(операцияИд, false);
		if (итог.Удалось && наДату is { } дата)
			итог = службаОпераций.ПеренестиДату(операцияИд, дата);
		if (итог.Удалось)
			ПеречитатьИВыбрать(операцияИд);
		return итог;
	}

	// ── Команды выделенной строки ────────────

	/// <summary>Метка плашки словами для выгрузки: «ДВА СЧЁТА» — «Два счёта».</summary>
	private static string МеткаСловами(string метка) => метка[..1] + метка[1..].ToLowerInvariant();

	public bool МожноПодтвердить => Выбранная?.МожноПодтвердить == true;
	public bool МожноПропустить => Выбранная?.МожноПропустить == true;

	/// <summary>Вывод типа лямбды над списком строк, тип элементов которого не назван.</summary>
	static Func<T, bool, (СтрокаРеестра, long, long)> ВыводТипа<T>(List<T> a, Func<T, bool, (СтрокаРеестра, long, long)> функция) => функция;
	/// <summary>Тот же вывод типа для лямбды, считающей суммы строки.</summary>
	static Func<T, (long, long, long, long, bool, long, Guid?)> ВыводСумм<T>(List<T> a, Func<T, (long, long, long, long, bool, long, Guid?)> функция) => функция;
	private bool ГруппаВперёд => ОтборДат == null || ОтборДат.По == DateOnly.FromDateTime(DateTime.Today);

	/// <summary>Сворачивает или разворачивает день по нажатию на его заголовок.</summary>
	/// <param name="день">Чей заголовок нажали.</param>
	public void ПереключитьДень(DateOnly день)
	{
		// Две свёрнутые группы другие: «Запланировано» и «Вперёд» спрятаны целиком, дни лежат внутри,
		// и развернуть отдельный день внутри свёрнутой группы не вышло бы.
		if (день == ДеньПланов)
		{
			// These two groups are toggled by a full reread rather than in place.
			_планыСвёрнуты = !_планыСвёрнуты;
			Перечитать();
			return;
		}
		if (день == ДеньВперёд)
		{
			_вперёдСвёрнуто = !_вперёдСвёрнуто;
			Перечитать();
			return;
		}
		if (!_свёрнутыеДни.Remove(день))
			_свёрнутыеДни.Add(день);
		// The selection is kept by operation id because rows are removed, reinserted or rebuilt;
		// it becomes null when its row is now hidden.
		var были = Выбранная?.ОперацияИд;
		if (!СвернутьДеньНаМесте(день, _свёрнутыеДни.Contains(день)))
			Перечитать();
		Выбранная = были is { } ид ? Реестр.FirstOrDefault(с => с.ОперацияИд == ид) : null;
	}

	/// <summary>
	/// Сворачивает день прямо в реестре: строки дня вынимаются и откладываются, а при развороте встают обратно.
	/// false - если заголовка дня нет, он уже в нужном виде или отложенных строк нет; тогда ленту перечитывают.
	/// </summary>
	private bool СвернутьДеньНаМесте(DateOnly день, bool свернуть)
	{
		var было = -1;
		for (var i = 0; i < Реестр.Count; i++)
			if (Реестр[i] is { ЗаголовокДня: true, День: var д } && д == день) { было = i; break; }
		if (было < 0 || Реестр[было].Свёрнут == свернуть)
			return false;
		if (свернуть)
		{
			var уехали = new List<СтрокаРеестра>();
			// Rows are taken until the next header of any kind, so only this day's rows are
			// stashed.
			while (было + 1 < Реестр.Count && !Реестр[было + 1].Заголовок)
			{
				уехали.Add(Реестр[было + 1]);
				Реестр.RemoveAt(было + 1);
			}
			_спрятанныеДни[день] = уехали;
		}
		else
		{
			// Unfolding without stashed rows reports false, and the caller rereads the whole feed.
			if (!_спрятанныеДни.Remove(день, out var уехали))
				return false;
			var куда = было + 1;
			foreach (var с in уехали)
				Реестр.Insert(куда++, с);
		}
		// The header is a record, so a copy with the new Свёрнут value replaces it.
		Реестр[было] = Реестр[было] with { Свёрнут = свернуть };
		return true;
	}

	public int ЗнаковДаты { get; private set; }
}
