using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>Строка потока: статья с суммой, вложенная в иерархию.</summary>
public sealed record СтатьяПотока(
	Guid Ид,
	string Название,
	long Сумма,
	IReadOnlyList<СтатьяПотока> Дети);

/// <summary>Перевод между счётами: сумма со стороны учёта.</summary>
public sealed record ПереводПотока(
	Guid СчётИд,
	string Название,
	ВидСчёта Вид,
	long Сумма,
	bool МнеДолжны = false);

/// <summary>Снимок иерархического потока по статьям за дату. <see cref="Возвраты"/> — досписанные нормативом траты, итогом вычитаются.</summary>
public sealed record ПотокПоСтатьям(
	IReadOnlyList<СтатьяПотока> Доходы,
	IReadOnlyList<СтатьяПотока> Расходы,
	IReadOnlyList<ПереводПотока> Переводы,
	long Возвраты = 0)
{
	/// <summary>Пустой снимок.</summary>
	public static readonly ПотокПоСтатьям Пусто = new(
		Array.Empty<СтатьяПотока>(), Array.Empty<СтатьяПотока>(), Array.Empty<ПереводПотока>());
}
