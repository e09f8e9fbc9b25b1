using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Возврат — доход по расходной статье: он уменьшает расход этой статьи, а не считается доходом.
/// </summary>
public static class Возврат
{
    /// <summary>Статьи расхода: доход по ним — возврат.</summary>
    public static HashSet<Guid> РасходныеСтатьи(КонтекстБазы база) =>
        база.Статьи.AsNoTracking().Where(с => с.Тип == ТипСтатьи.Расход).Select(с => с.Ид).ToHashSet();

    /// <summary>Строка — возврат: доход по расходной статье.</summary>
    public static bool Это(ВидОперации вид, Guid статьяИд, IReadOnlySet<Guid> расходные) =>
        вид == ВидОперации.Доход && расходные.Contains(статьяИд);

    /// <summary>Строка — настоящий доход: доход не по расходной статье.</summary>
    public static bool ЭтоДоход(ВидОперации вид, Guid статьяИд, IReadOnlySet<Guid> расходные) =>
        вид == ВидОперации.Доход && !расходные.Contains(статьяИд);

    /// <summary>Знак строки в расходе: расход +1, возврат −1, прочее 0.</summary>
    public static int ЗнакРасхода(ВидОперации вид, Guid статьяИд, IReadOnlySet<Guid> расходные) =>
        вид == ВидОперации.Расход ? 1 : Это(вид, статьяИд, расходные) ? -1 : 0;

    /// <summary>Подтверждённые доходы за период, все строки которых — по расходным статьям.</summary>
    public static HashSet<Guid> ЦеликомВозвраты(КонтекстБазы база, DateOnly с, DateOnly по, IReadOnlySet<Guid> расходные) =>
        база.Разбиения.AsNoTracking()
            .Where(р => р.Операция!.Вид == ВидОперации.Доход && р.Операция.Подтверждена
                        && р.Операция.Дата >= с && р.Операция.Дата <= по)
            .Select(р => new { р.ОперацияИд, р.СтатьяИд }).AsEnumerable()
            .GroupBy(р => р.ОперацияИд)
            .Where(г => г.All(р => расходные.Contains(р.СтатьяИд)))
            .Select(г => г.Key).ToHashSet();
}
