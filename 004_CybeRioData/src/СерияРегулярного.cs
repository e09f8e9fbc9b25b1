namespace CybeRio.Data;

using CybeRio.Core;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Регулярная серия: цепочка операций одного вида по одной статье (и, где задано,
/// магазину и контрагенту) с обычной суммой, обычным днём и ожидаемой датой следующего звена.
/// </summary>
public sealed record СерияРегулярного(
	string Ключ,
	ВидОперации Вид,
	string Название,
	Guid СтатьяИд,
	Guid? МагазинИд,
	Guid? КонтактИд,
	IReadOnlyList<ЗвеноСерии> Звенья,
	long ОбычнаяСумма,
	bool СуммаПостоянна,
	int ОбычныйДень,
	DateOnly ОжидаемаяДата,
	СостояниеСерии Состояние)
{
	/// <summary>Месяцев цепочки.</summary>
	public int Месяцев => Звенья.Count;

	/// <summary>Последнее звено (его дата и сумма).</summary>
	public ЗвеноСерии Последнее => Звенья[^1];

	/// <summary>
	/// Отклонение суммы последнего звена от медианы предыдущих звеньев; null, если звеньев
	/// меньше трёх или отклонение не больше 10 % медианы.
	/// </summary>
	public long? ИзменениеСуммы
	{
		get
		{
			// Fewer than two earlier links give no meaningful median.
			if (Звенья.Count < 3)
				return null;

			// The last link is excluded so it is compared only against earlier ones; Math.Round
			// rounds halves to even.
			var медианаВсех = (long)Math.Round(
				СлужбаПрогноза.Медиана(Звенья.Take(Звенья.Count - 1).Select(з => (decimal)з.Сумма).ToList()));
			var последняя = Последнее.Сумма;
			// Integer form of the 10 % test, avoiding division: median 1000, last 1090 gives 9000
			// ≤ 10000, so null; last 1150 gives 15000 > 10000, so 150.
			return Math.Abs(последняя - медианаВсех) * 100 <= Math.Abs(медианаВсех) * 10 ? null : последняя - медианаВсех;
		}
	}
}

/// <summary>Операция серии: дата и сумма.</summary>
public sealed record ЗвеноСерии(DateOnly Дата, long Сумма, Guid ОперацияИд);
