namespace CybeRio.Data;

/// <summary>
/// Итог записи: идентификатор сохраняемой записи или возражения к ней.
/// </summary>
/// <param name="Запись">идентификатор записи; <see langword="null"/>, если есть возражения</param>
/// <param name="Возражения">по одному на каждое поле, что не удалось спасти; пустой — всё сошлось</param>
public sealed record ИтогЗаписи(Guid? Запись, IReadOnlyList<Возражение> Возражения)
{
	/// <summary>
	/// Можно ли сохранять: объект записи получен и возражений нет.
	/// </summary>
	public bool Удалось => Запись is not null && Возражения.Count == 0;

	/// <summary>
	/// Empty objections plus an id make Удалось true.
	/// </summary>
	public static ИтогЗаписи Хорошо(Guid ид)
		=> new(ид, Array.Empty<Возражение>());

	/// <summary>
	/// With no arguments this still yields Удалось false, because Запись is null even though the
	/// objection list is empty.
	/// </summary>
	public static ИтогЗаписи Плохо(params Возражение[] возражения)
		=> new(null, возражения);
}
