using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

public sealed partial class ПроектыМодель
{
    /// <summary>
    /// Итоги проектов из подтверждённых доходов и расходов (по курсу дня записи) и остатков долговых счетов проекта.
    /// </summary>
    private static Dictionary<Guid, ИтогиПроекта> Свести(КонтекстБазы база, ЕдиницаУчёта? базовая)
    {
        var курсы = new СлужбаКурсов(база);
        var итоги = new Dictionary<Guid, ИтогиПроекта>();
        foreach (var г in база.Операции.AsNoTracking().Include(о => о.Движения)
                     .Where(о => о.ПроектИд != null && о.Подтверждена && (о.Вид == ВидОперации.Доход || о.Вид == ВидОперации.Расход))
                     .ToList().GroupBy(о => о.ПроектИд!.Value))
        {
            long доход = 0, расход = 0;
            bool приблизительно = false;
            foreach (var о in г)
                foreach (var д in о.Движения)
                {
                    long? сумма = базовая is null || д.ЕдиницаИд == базовая.Ид ? д.Сумма
                        : курсы.Перевести(д.Сумма, д.ЕдиницаИд, базовая.Ид, о.Дата);
                    if (сумма is null) { приблизительно = true; continue; }
                    if (о.Вид == ВидОперации.Доход) доход += сумма.Value; else расход -= сумма.Value;
                }
            итоги[г.Key] = new ИтогиПроекта(г.Count(), доход, расход, приблизительно, null);
        }
        var остатки = new СлужбаОстатков(база).ВсеНаДату(DateOnly.FromDateTime(DateTime.Today));
        foreach (var г in база.Счета.AsNoTracking().Where(с => с.ПроектИд != null && с.Вид == ВидСчёта.Долг).ToList()
                     .GroupBy(с => с.ПроектИд!.Value))
        {
            var долги = г.GroupBy(с => с.ЕдиницаИд).ToDictionary(е => е.Key, е => е.Sum(с => остатки.GetValueOrDefault(с.Ид)));
            итоги[г.Key] = (итоги.GetValueOrDefault(г.Key) ?? new ИтогиПроекта(0, 0, 0, false, null)) with { Долги = долги };
        }
        return итоги;
    }
}
