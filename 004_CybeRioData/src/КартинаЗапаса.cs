namespace CybeRio.Data;

/// <summary>Запас в сосудах по месяцам и суммарно — витрина для экранов и отчёта.</summary>
/// <param name="ВДругихВалютах">Сколько сосудов посчитаны только в валюте своего сосуда.</param>
public sealed record КартинаЗапаса(
	IReadOnlyList<МесяцЗапаса> Месяцы,
	IReadOnlyList<string> Сосуды,
	int ЦеныГода,
	int МесяцевБезЦен,
	IReadOnlyList<СпадЗапаса> Спады,
	int ВДругихВалютах)
{
	/// <summary>Порог, начиная с которого отступление запаса считается спадом.</summary>
	public const double ПорогСпада = 0.15;

	/// <summary>Есть хотя бы один сосуд.</summary>
	public bool ЕстьСосуды => Сосуды.Count > 0;

	/// <summary>Есть что показать: сосуды есть и месяцев больше одного.</summary>
	public bool Есть => ЕстьСосуды && Месяцы.Count > 1;

	/// <summary>Сколько месяцев до окна с ценами.</summary>
	public int МесяцевДоЦен { get; init; }

	/// <summary>Сколько месяцев не удалось перевести по курсу основного сосуда.</summary>
	public int МесяцевБезКурса { get; init; }

	/// <summary>Сколько записей лежит до 1900 года.</summary>
	public int ЗаписейДо1900 { get; init; }

	/// <summary>Что владелец записал как имущество.</summary>
	public IReadOnlyList<string> Имущество { get; init; } = [];

	/// <summary>Сколько месяцев окна с остатком ниже нуля.</summary>
	public int МесяцевНижеНуля => Месяцы.Count(м => м.Остаток < 0);
}
