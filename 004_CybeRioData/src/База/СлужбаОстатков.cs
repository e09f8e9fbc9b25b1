using CybeRio.Core;

namespace CybeRio.Data;

/// <summary>Остатки по счетам: здесь — место проводки в дне для прогона остатков.</summary>
public sealed partial class СлужбаОстатков
{
    /// <summary>Место проводки в дне: по времени (без времени — в начале дня), затем по порядку в дне.
    /// Вид места не меняет.</summary>
    public static (TimeOnly Время, int Порядок) МестоВДне(TimeOnly? время, int порядокВДне, ВидОперации вид) =>
        (время ?? TimeOnly.MinValue, порядокВДне);
}
