using System;
using System.Collections.Generic;
using System.Linq;
using CybeRio.Data;
using CybeRio.Core;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Куда ушли деньги: суммы по статьям из строк разбиений за отрезок,
/// в базовой валюте по курсу на дату операции.</summary>
public sealed partial class СлужбаОтчётаКуда
{
    /// <summary>Строки отрезка (без записей вне итогов, с учётом отбора по счетам и участнику) и единицы записей;
    /// строки однократны за отчёт: кэш ключён отрезком.</summary>
    private (List<СтрокаОтрезка>, Dictionary<Guid, Guid>) СтрокиОтрезка(Отрезок отрезок)
    {
        // The cache key holds only the dates, so the service's own account and participant filter
        // applied below is stored inside the cached rows.
        if (_строкиОтрезков.TryGetValue((отрезок.С, отрезок.По), out var кэш))
            return кэш;
        var единицы = ЕдиницаЗаписи.За(dbContext, отрезок.С, отрезок.По);
        // Only confirmed expense and income operations are read. In expense totals income rows enter
        // only through the sign that Возврат.ЗнакРасхода gives them.
        var строки = (from р in dbContext.Разбиения.AsNoTracking()
                      join о in dbContext.Операции.AsNoTracking() on р.ОперацияИд equals о.Ид
                      where о.Дата >= отрезок.С && о.Дата <= отрезок.По && о.Подтверждена
                            && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
                      select new СтрокаОтрезка(о.Ид, р.СтатьяИд, р.Сумма, о.Дата,
                          о.Вид, о.МагазинИд, о.КонтактИд, р.ПроектИд, о.ПроектИд,
                          о.Примечание, р.Примечание, о.УчастникИд))
            .ToList();
        // Exclusion works by operation id, so every split line of an excluded operation drops out.
        var вне = ВнеИтогов.Записи(dbContext, отрезок.С, отрезок.По);
        if (вне.Count > 0)
            строки = строки.Where(с => !вне.Contains(с.Ид)).ToList();
        if (ЕстьОтбор)
        {
            var поСчетам = Отбор.ЗаписиСчетов(dbContext, отрезок.С, отрезок.По);
            // A null account set means no account restriction. The participant test still applies.
            строки = строки.Where(с => (поСчетам == null || поСчетам.Contains(с.Ид)) && Отбор.ПоКто(с.УчастникИд)).ToList();
        }
        return _строкиОтрезков[(отрезок.С, отрезок.По)] = (строки, единицы);
    }

    /// <summary>Расходные статьи; вычисляются один раз.</summary>
    private HashSet<Guid> Расходные => _расходные ??= Возврат.РасходныеСтатьи(dbContext);

    /// <summary>Суммы расходов по статьям за отрезок; знак строки задаёт Возврат.ЗнакРасхода.</summary>
    private Dictionary<Guid, decimal> Расходы(Отрезок отрезок)
    {
        var (строки, единицы) = СтрокиОтрезка(отрезок);
        var расходные = Расходные;
        return СложитьПоСтатьям(строки, единицы,
            с => Возврат.ЗнакРасхода(с.Вид, с.СтатьяИд, расходные));
    }

    /// <summary>Складывает строки по статьям в базовой валюте по курсу на дату операции; исключённые строки,
    /// строки без единицы записи, с нулевым знаком или без курса пропускаются.</summary>
    private Dictionary<Guid, decimal> СложитьПоСтатьям(IEnumerable<СтрокаОтрезка> строки,
        Dictionary<Guid, Guid> единицы, Func<СтрокаОтрезка, int> знакСтроки)
    {
        var суммы = new Dictionary<Guid, decimal>();
        foreach (var строка in строки)
        {
            // The currency comes from the unit map keyed by operation id. A row with no entry
            // there is skipped.
            if (НеУчитывать.Строка(строка.Примечание, строка.ПримечаниеСтроки) || !единицы.TryGetValue(строка.Ид, out var валюта))
                continue;
            var знак = знакСтроки(строка);
            if (знак == 0)
                continue;
            // A row with no rate is skipped, not counted as zero, so the total can come out lower.
            if (_курсы.ВБазовой(строка.Сумма, валюта, строка.Дата) is not decimal врублях)
                continue;
            // For example, sign -1 and 500 in base currency add -500 to that category.
            суммы[строка.СтатьяИд] = суммы.GetValueOrDefault(строка.СтатьяИд) + знак * врублях;
        }
        return суммы;
    }

    /// <summary>Статьи помесячно: по каждому месяцу отрезка — суммы по статьям и число записей,
    /// с учётом переданного отбора; месяцы без данных пустые.</summary>
    public IReadOnlyList<МесяцСтатей> СтатьиПоМесяцам(
        DateOnly с, DateOnly по, ОтборОтчёта? отбор = null)
    {
        if (по < с) return Array.Empty<МесяцСтатей>();
        var (строки, единицы) = СтрокиОтрезка(Отрезок.Свой(с, по));
        // The passed filter narrows rows already cut by the service's own filter.
        if (отбор is { Пусто: false })
        {
            var записи = отбор.ЗаписиСчетов(dbContext, с, по);
            строки = строки.Where(с => (записи == null || записи.Contains(с.Ид)) && отбор.ПоКто(с.УчастникИд)).ToList();
        }
        var расходные = Расходные;
        var подмесячно = строки.GroupBy(строка => new DateOnly(строка.Дата.Year, строка.Дата.Month, 1))
                               .ToDictionary(г => г.Key, г => г.ToList());
        var месяцы = new List<МесяцСтатей>();
        // Months are aligned to the first day and clipped to the range. For 15 Mar–10 May this
        // gives 15–31 Mar, 1–30 Apr and 1–10 May.
        var месяц = new DateOnly(с.Year, с.Month, 1);
        while (месяц <= по)
        {
            var конец = месяц.AddMonths(1).AddDays(-1);
            var началоОборота = месяц < с ? с : месяц;
            var конецОборота = конец > по ? по : конец;
            var оборот = подмесячно.GetValueOrDefault(месяц) ?? new List<СтрокаОтрезка>();
            // Rows skipped later for a missing unit, a zero sign or a missing rate still count
            // here.
            var количество = оборот
                .Where(строка => НеУчитывать.Строка(строка.Примечание, строка.ПримечаниеСтроки))
                .Select(строка => строка.Ид).Distinct().Count();
            месяцы.Add(new МесяцСтатей(началоОборота, конецОборота,
                СложитьПоСтатьям(оборот, единицы,
                    с => Возврат.ЭтоДоход(с.Вид, с.СтатьяИд, расходные) ? 1 : Возврат.ЗнакРасхода(с.Вид, с.СтатьяИд, расходные)), количество));
            if (конец >= по) break;
            месяц = конец.AddDays(1);
        }
        return месяцы;
    }
    /// <summary>Сумма ветви статей в минорных единицах; статьи без сумм дают ноль.</summary>
    public static long СуммаВетви(IEnumerable<Guid> ветвь, IReadOnlyDictionary<Guid, decimal> суммы)
        => Деньги.ДоМинорной(ветвь.Sum(ид => суммы.GetValueOrDefault(ид)));
}
