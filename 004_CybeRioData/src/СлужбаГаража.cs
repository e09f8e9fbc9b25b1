using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// «Свои транспортные средства»: машины, записи пробега и фото. Пробег полезен сам по себе, но его
/// первая цель — оценить, когда наступит обслуживание по пробегу.
///
/// Запись пробега — отдельное событие; скорость считается по диапазону записей, а не запоминается.
/// </summary>
public sealed class СлужбаГаража(КонтекстБазы база)
{
	/// <summary>Верхняя граница одного фото — три мегабайта.</summary>
	public const int НаибольшееФото = 3 * 1024 * 1024;

	/// <summary>Завести машину; новая встаёт в конец порядка.</summary>
	public ИтогЗаписи Создать(ДанныеМашины данные)
	{
		var возражение = Проверить(данные, null);
		if (возражение is not null)
			return возражение;
		var машина = new Машина();
		Перенести(данные, машина);
		// With no cars, Max yields null, so the first car gets order 1.
		машина.Порядок = (база.Машины.Max((Машина м) => (int?)м.Порядок) ?? 0) + 1;	// не в списке — конец
		база.Машины.Add(машина);
		база.SaveChanges();
		return ИтогЗаписи.Хорошо(машина.Ид);
	}

	/// <summary>Изменить поля машины. У архивной машины её архивные сроки той же ревизии
	/// сохраняются вместе с ней — так при возврате из архива они вернутся следом.</summary>
	public ИтогЗаписи Изменить(Guid ид, ДанныеМашины данные)
	{
		var машина = база.Машины.FirstOrDefault(м => м.Ид == ид);
		if (машина is null)
			return ИтогЗаписи.Плохо(new Возражение("ид", "Машина не найдена."));
		// Validation runs with this car's own Ид excluded, so keeping the same name is not a
		// duplicate.
		var возражение = Проверить(данные, ид);
		if (возражение is not null)
			return возражение;
		if (машина.Архивная)
			foreach (var срок in база.Сроки.Where(с => с.МашинаИд == ид && с.Архивный && с.РевизияUtc == машина.РевизияUtc).ToList())
				база.Entry(срок).State = EntityState.Modified;
		Перенести(данные, машина);
		база.SaveChanges();
		return ИтогЗаписи.Хорошо(ид);
	}

	/// <summary>В архив и назад. Назад возвращаются только те сроки, что ушли вместе с машиной (той
	/// же ревизии): отмеченный вручную срок так и остаётся в архиве.</summary>
	public ИтогЗаписи Архивировать(Guid ид, bool вАрхив = true)
	{
		var машина = база.Машины.FirstOrDefault(м => м.Ид == ид);
		if (машина is null)
			return ИтогЗаписи.Плохо(new Возражение("ид", "Машина не найдена."));
		// Asking for the state the car is already in succeeds without touching its deadlines.
		if (машина.Архивная == вАрхив)
			return ИтогЗаписи.Хорошо(ид);
		var сроки = база.Сроки.Where(с => с.МашинаИд == ид).ToList();
		if (вАрхив)
			foreach (var срок in сроки.Where(с => !с.Архивный))
				срок.Архивный = true;
		else
			foreach (var срок in сроки.Where(с => с.Архивный && с.РевизияUtc == машина.РевизияUtc))
				срок.Архивный = false;
		машина.Архивная = вАрхив;
		база.SaveChanges();
		return ИтогЗаписи.Хорошо(ид);
	}

	/// <summary>Совсем удалить можно только машину без истории: с пробегом или сроками —
	/// в архив. Картинка удаляется вместе с машиной.</summary>
	public ИтогЗаписи Удалить(Guid ид)
	{
		var машина = база.Машины.FirstOrDefault(м => м.Ид == ид);
		if (машина is null)
			return ИтогЗаписи.Плохо(new Возражение("ид", "Машина не найдена."));
		// Deletion is refused while any reading or deadline refers to the car. УдалитьСИсторией is
		// the path that removes them too.
		if (база.ПробегМашин.Any(п => п.МашинаИд == ид) || база.Сроки.Any(с => с.МашинаИд == ид))
			return ИтогЗаписи.Плохо(new Возражение("ид", "У машины есть пробег или сроки — отправьте её в архив: история останется, а в списках она мешать не будет."));
		база.Машины.Remove(машина);
		// The picture shares the car's Ид, so it is found by the car's key.
		база.КартинкиМашин.RemoveRange(база.КартинкиМашин.Where(к => к.Ид == ид));
		база.SaveChanges();
		return ИтогЗаписи.Хорошо(ид);
	}

	/// <summary>Сколько за этой машиной числится записей (пробег и сроки) — экран честно говорит,
	/// что при удалении они уйдут тоже.</summary>
	public (int Пробег, int Сроки) История(Guid ид) => (
		база.ПробегМашин.Count(п => п.МашинаИд == ид),
		база.Сроки.Count(с => с.МашинаИд == ид));

	/// <summary>Удалить машину вместе с её историей (пробег, сроки и отметки по ним) и картинкой.</summary>
	public ИтогЗаписи УдалитьСИсторией(Guid ид)
	{
		var машина = база.Машины.FirstOrDefault(м => м.Ид == ид);
		if (машина is null)
			return ИтогЗаписи.Плохо(new Возражение("ид", "Машина не найдена."));
		var сроки = база.Сроки.Where(с => с.МашинаИд == ид).ToList();
		var срокиИд = сроки.Select(с => с.Ид).ToList();
		// Marks are removed together with their deadlines in a single SaveChanges, so no mark is
		// left pointing at a deleted deadline.
		база.ОтметкиСроков.RemoveRange(база.ОтметкиСроков.Where(о => срокиИд.Contains(о.СрокИд)));
		база.Сроки.RemoveRange(сроки);
		база.ПробегМашин.RemoveRange(база.ПробегМашин.Where(п => п.МашинаИд == ид));
		база.Машины.Remove(машина);
		база.КартинкиМашин.RemoveRange(база.КартинкиМашин.Where(к => к.Ид == ид));
		база.SaveChanges();
		return ИтогЗаписи.Хорошо(ид);
	}
	/// <summary>
	/// Записать пробег на дату. Пробег не уменьшается: значение меньше более ранней записи
	/// или больше более поздней отклоняется.
	/// </summary>
	public ИтогЗаписи ЗаписатьПробег(Guid машинаИд, DateOnly дата, long км, string? примечание = null)
	{
		if (!база.Машины.Any(м => м.Ид == машинаИд))
			return ИтогЗаписи.Плохо(new Возражение("машинаИд", "Машина не найдена."));
		if (км < 0)
			return ИтогЗаписи.Плохо(new Возражение("км", "Пробег не может быть отрицательным."));
		// The reading is checked against the nearest earlier and the nearest later date only.
		// Equal values pass, and a reading on the same date is not compared because it will be
		// overwritten.
		var предшественник = база.ПробегМашин.AsNoTracking().Where(п => п.МашинаИд == машинаИд && п.Дата < дата).OrderByDescending(п => п.Дата).FirstOrDefault();
		if (предшественник is not null && предшественник.Км > км)
			return ИтогЗаписи.Плохо(new Возражение("км", $"На {предшественник.Дата:dd.MM.yyyy} было уже {СлужбаСроков.Км(предшественник.Км)} — пробег не уменьшается. Проверьте число."));
		var преемник = база.ПробегМашин.AsNoTracking().Where(п => п.МашинаИд == машинаИд && п.Дата > дата).OrderBy(п => п.Дата).FirstOrDefault();
		if (преемник is not null && преемник.Км < км)
			return ИтогЗаписи.Плохо(new Возражение("км", $"На {преемник.Дата:dd.MM.yyyy} записано {СлужбаСроков.Км(преемник.Км)} — меньше этого. Проверьте число или дату."));
		var запись = ЗаписатьПробегБезСохранения(машинаИд, дата, км, примечание);
		база.SaveChanges();
		return ИтогЗаписи.Хорошо(запись.Ид);
	}

	/// <summary>Запись пробега без сохранения и без проверки монотонности; запись на ту же дату
	/// обновляется.</summary>
	internal ПробегМашины ЗаписатьПробегБезСохранения(Guid машинаИд, DateOnly дата, long км, string? примечание = null)
	{
		// There is one reading per car and date. A second reading on that date replaces the
		// kilometres of the first.
		var запись = база.ПробегМашин.FirstOrDefault(п => п.МашинаИд == машинаИд && п.Дата == дата);
		if (запись is null)
		{
			запись = new ПробегМашины { МашинаИд = машинаИд, Дата = дата, Км = км };
			база.ПробегМашин.Add(запись);
		}
		запись.Км = км;
		// A null note leaves the stored note as it is, while a blank note clears it.
		if (примечание is not null)
			запись.Примечание = string.IsNullOrWhiteSpace(примечание) ? null : примечание.Trim();
		return запись;
	}

	public ИтогЗаписи УдалитьПробег(Guid ид)
	{
		var запись = база.ПробегМашин.FirstOrDefault(п => п.Ид == ид);
		if (запись is null)
			return ИтогЗаписи.Плохо(new Возражение("ид", "Запись пробега не найдена."));
		база.ПробегМашин.Remove(запись);
		база.SaveChanges();
		return ИтогЗаписи.Хорошо(ид);
	}

	public СкоростьПробега? Скорость(Guid машинаИд, DateOnly на)
	{
		var записи = база.ПробегМашин.AsNoTracking().Where(п => п.МашинаИд == машинаИд && п.Дата <= на).OrderBy(п => п.Дата).ToList();
		if (записи.Count < 2)
			return null;	// Одна запись — скорости нет, сроки по пробегу честно молчат
		var последний = записи[^1];
		// The window starts at the first reading no more than 365 days before the latest one. With
		// readings on days 0, 390 and 400, day 35 is the cut-off, so the window starts at day 390.
		var начало = записи.FirstOrDefault(п => п.Дата.DayNumber >= последний.Дата.DayNumber - 365) ?? записи[0];
		// In that example the window is 10 days, so the whole history from day 0 is used instead.
		if (последний.Дата.DayNumber - начало.Дата.DayNumber < 28)
			начало = записи[0];										// Меньше месяца разницы — шум дня: берём всю жизнь целиком
		var дней = последний.Дата.DayNumber - начало.Дата.DayNumber;
		// No rate unless the readings span at least 28 days and the mileage has grown. A flat or
		// single-month history gives null, not zero.
		if (дней < 28 || последний.Км <= начало.Км)
			return null;
		// Example: 10 000 km on day 0 and 22 300 km on day 400 give (22 300 − 10 000) / 400 =
		// 30.75 km per day.
		return new СкоростьПробега(последний.Дата, последний.Км, (double)(последний.Км - начало.Км) / дней);
	}

	/// <summary>Последняя запись пробега машины на дату (включительно).</summary>
	public ПробегМашины? ПоследнийПробег(Guid машинаИд, DateOnly на)
	{
		return база.ПробегМашин.AsNoTracking().Where(п => п.МашинаИд == машинаИд && п.Дата <= на).OrderByDescending(п => п.Дата).FirstOrDefault();
	}

	public IReadOnlyList<ПробегМашины> Пробег(Guid машинаИд) =>
		база.ПробегМашин.AsNoTracking().Where(п => п.МашинаИд == машинаИд).OrderByDescending(п => п.Дата).ToList();

	private ИтогЗаписи? Проверить(ДанныеМашины д, Guid? кроме)
	{
		var имя = д.Название.Trim();
		if (имя.Length == 0)
			return ИтогЗаписи.Плохо(new Возражение("Название", "Назовите машину: «Лада Веста», «Машина жены»."));
		// Names only have to be unique among cars that are not archived, and the car being edited
		// is excluded. A name taken by an archived car can be reused.
		if (база.Машины.Any(м => !м.Архивная && м.Ид != кроме && м.Название == имя))
			return ИтогЗаписи.Плохо(new Возражение("Название", $"Машина «{имя}» уже есть — назовите иначе (можно с госномером)."));
		if (д.СчётИд is { } с && !база.Счета.Any(x => x.Ид == с))
			return ИтогЗаписи.Плохо(new Возражение("СчётИд", "Счёт не найден."));
		if (д.ПроектИд is { } п && !база.Проекты.Any(x => x.Ид == п))
			return ИтогЗаписи.Плохо(new Возражение("ПроектИд", "Проект не найден."));
		return null;
	}

	private static void Перенести(ДанныеМашины д, Машина м)
	{
		м.Название = д.Название.Trim();
		// Plates are stored trimmed and upper-cased, and a blank plate becomes null.
		м.Госномер = string.IsNullOrWhiteSpace(д.Госномер) ? null : д.Госномер.Trim().ToUpperInvariant();
		м.СчётИд = д.СчётИд;
		м.ПроектИд = д.ПроектИд;
		м.Примечание = string.IsNullOrWhiteSpace(д.Примечание) ? null : д.Примечание.Trim();
		м.Кузов = string.IsNullOrWhiteSpace(д.Кузов) ? null : д.Кузов.Trim();
		м.Цвет = string.IsNullOrWhiteSpace(д.Цвет) ? null : д.Цвет.Trim().ToUpperInvariant();
	}



	/// <summary>Поставить (или убрать) фото машины — отдельной записью рядом с карточкой;
	/// пустые данные убирают фото.</summary>
	public ИтогЗаписи ПоставитьФото(Guid ид, byte[]? данные, string? типСодержимого)
	{
		if (!база.Машины.Any(м => м.Ид == ид))
			return ИтогЗаписи.Плохо(new Возражение("ид", "Машина не найдена."));
		// The limit is inclusive: exactly 3 145 728 bytes is accepted.
		if (данные is not null && данные.Length > НаибольшееФото)
			return ИтогЗаписи.Плохо(new Возражение("данные", "Фото больше трёх мегабайт — уменьшите его."));
		var картинка = база.КартинкиМашин.FirstOrDefault(к => к.Ид == ид);
		// Both null and zero-length data remove the photo. Removing a photo that does not exist
		// still succeeds.
		if (данные is null || данные.Length == 0)
		{
			if (картинка is not null)
				база.КартинкиМашин.Remove(картинка);
		}
		else if (картинка is null)
			база.КартинкиМашин.Add(new КартинкаМашины { Ид = ид, Данные = данные, ТипСодержимого = типСодержимого });
		else
		{
			картинка.Данные = данные;
			картинка.ТипСодержимого = типСодержимого;
		}
		база.SaveChanges();
		return ИтогЗаписи.Хорошо(ид);
	}

	/// <summary>Само фото машины или null, если его нет.</summary>
	public byte[]? Фото(Guid ид) =>
		база.КартинкиМашин.AsNoTracking().Where(к => к.Ид == ид).Select(к => к.Данные).FirstOrDefault();

	/// <summary>Какие машины с фото: одним запросом, только Ид — байты тянутся лишь по выбранной
	/// машине.</summary>
	public HashSet<Guid> СФото() =>
		база.КартинкиМашин.AsNoTracking().Select(к => к.Ид).ToHashSet();
}
