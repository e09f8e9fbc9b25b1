/*
 * Sums confirmed income and expense operations per project in the base unit. It then attaches
 * today's balances of the debt accounts tied to each project.
 */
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
        var счёт = new Dictionary<Guid, (int записей, long доход, long расход, bool приблизительно)>();
        // An operation qualifies if the record itself or any of its split rows has a project;
        // movements and split rows are loaded with it.
        foreach (var о in база.Операции.AsNoTracking().Include(о => о.Движения).Include(о => о.Разбиение)
                     .Where(о => (о.ПроектИд != null || о.Разбиение.Any(р => р.ПроектИд != null)) && о.Подтверждена
                                 && (о.Вид == ВидОперации.Доход || о.Вид == ВидОперации.Расход)).ToList())
        {
            long сумма = 0;
            bool приблизительно = false;
            foreach (var д in о.Движения)
            {
                // Movements already in the base unit are taken as they are, and so are all
                // movements when there is no base unit. Others are converted at the rate of the
                // operation date; one that cannot be converted is left out and marks the result
                // approximate.
                long? часть = базовая is null || д.ЕдиницаИд == базовая.Ид ? д.Сумма
                    : курсы.Перевести(д.Сумма, д.ЕдиницаИд, базовая.Ид, о.Дата);
                if (часть is null) { приблизительно = true; continue; }
                сумма += часть.Value;
            }
            // Запись делится между проектами по строкам разбиения: у строки свой проект, а нет его — проект записи.
            long всего = о.Разбиение.Sum(р => р.Сумма);
            // Example: a record of project B with split rows of 300 for project A and 100 without
            // a project gives A 0.75 and B 0.25, so 1000 becomes 750 and 250. With no split rows,
            // the whole amount goes to the record's project.
            List<(Guid?, decimal)> доли = всего == 0 ? [(о.ПроектИд, 1m)]
                : о.Разбиение.GroupBy(р => р.ПроектИд ?? о.ПроектИд).Select(г => (г.Key, (decimal)г.Sum(р => р.Сумма) / всего)).ToList();
            foreach (var (проект, доля) in доли)
            {
                // Shares that resolve to no project are dropped.
                if (проект is not { } ид) continue;
                var (записей, доход, расход, было) = счёт.GetValueOrDefault(ид);
                var своя = (long)Math.Round(сумма * доля);
                // Income is added to доход and expense is subtracted from расход. One approximate
                // operation marks the whole project approximate.
                счёт[ид] = о.Вид == ВидОперации.Доход ? (записей + 1, доход + своя, расход, было || приблизительно)
                    : (записей + 1, доход, расход - своя, было || приблизительно);
            }
        }
        var итоги = счёт.ToDictionary(п => п.Key, п => new ИтогиПроекта(п.Value.записей, п.Value.доход, п.Value.расход, п.Value.приблизительно, null));
        var остатки = new СлужбаОстатков(база).ВсеНаДату(DateOnly.FromDateTime(DateTime.Today));
        foreach (var г in база.Счета.AsNoTracking().Where(с => с.ПроектИд != null && с.Вид == ВидСчёта.Долг).ToList()
                     .GroupBy(с => с.ПроектИд!.Value))
        {
            var долги = г.GroupBy(с => с.ЕдиницаИд).ToDictionary(е => е.Key, е => е.Sum(с => остатки.GetValueOrDefault(с.Ид)));
            // A project that has debt accounts but no operations gets zero totals, so its debts
            // still appear.
            итоги[г.Key] = (итоги.GetValueOrDefault(г.Key) ?? new ИтогиПроекта(0, 0, 0, false, null)) with { Долги = долги };
        }
        return итоги;
    }
}
