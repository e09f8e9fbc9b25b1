using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>
/// Остатки счетов: сумма подтверждённых движений по дату включительно. Запланированные записи
/// остатка не двигают.
/// </summary>
public sealed partial class СлужбаОстатков(КонтекстБазы база)
{
    /// <summary>Остаток счёта на конец дня <paramref name="дата"/>, в минорных единицах его единицы.</summary>
    public long НаДату(Guid счётИд, DateOnly дата) =>
        база.Движения.AsNoTracking()
            .Where(д => д.СчётИд == счётИд && д.Операция!.Подтверждена && д.Операция.Дата <= дата)
            .Sum(д => (long?)д.Сумма) ?? 0;

    /// <summary>Остатки всех счетов на конец дня <paramref name="дата"/>: Ид счёта → сумма в минорных единицах его единицы.</summary>
    public Dictionary<Guid, long> ВсеНаДату(DateOnly дата) =>
        Суммы(база.Движения.AsNoTracking().Where(д => д.Операция!.Подтверждена && д.Операция.Дата <= дата));

    /// <summary>Что записано по счетам на даты после <paramref name="сегодня"/>: в остаток войдёт в свой день.</summary>
    public Dictionary<Guid, ЗаписаноВперёд> ВперёдПоСчетам(DateOnly сегодня) =>
        база.Движения.AsNoTracking().Where(д => д.Операция!.Подтверждена && д.Операция.Дата > сегодня)
            .Select(д => new { д.СчётИд, д.Сумма, д.Операция!.Дата }).ToList()
            .GroupBy(д => д.СчётИд)
            .ToDictionary(г => г.Key, г => new ЗаписаноВперёд(г.Sum(д => д.Сумма), г.Min(д => д.Дата), г.Max(д => д.Дата), г.Count()));

    /// <summary>Отрезок не длиннее месяца показывается по дням.</summary>
    public static bool ПоДням(DateOnly с, DateOnly по) => с != DateOnly.MinValue && с.AddMonths(1) > по;

    /// <summary>Даты точек отрезка: каждый день короткого отрезка, иначе конец каждого шага (последний — не позже «по»).</summary>
    public static List<DateOnly> ДатыОтрезка(DateOnly с, DateOnly по, ШагОтчёта шаг)
    {
        if (с == DateOnly.MinValue) с = new DateOnly(по.Year, 1, 1);
        var даты = new List<DateOnly>();
        if (ПоДням(с, по))
            for (var д = с; д <= по; д = д.AddDays(1)) даты.Add(д);
        else
            for (var д = шаг.КонецПериода(с); ; д = шаг.КонецПериода(д.AddDays(1)))
            {
                даты.Add(д < по ? д : по);
                if (д >= по) break;
            }
        return даты;
    }

    /// <summary>
    /// Ряд остатков отмеченных счетов на даты отрезка в единице <paramref name="единицаИд"/>, по курсу дня точки.
    /// «С» = <see cref="DateOnly.MinValue"/> — с первой записи. Счета без курса на дату в сумму не входят и названы в <c>БезЦены</c>.
    /// </summary>
    public РядОстатков Ряд(IReadOnlyCollection<Guid> счета, DateOnly с, DateOnly по, Guid единицаИд, ШагОтчёта шаг)
    {
        var движения = база.Движения.AsNoTracking()
            .Where(д => счета.Contains(д.СчётИд) && д.Операция!.Подтверждена && д.Операция.Дата <= по)
            .Select(д => new { д.СчётИд, д.Операция!.Дата, д.Сумма }).ToList();
        if (с == DateOnly.MinValue) с = движения.Count > 0 ? движения.Min(д => д.Дата) : по;
        var своих = база.Счета.AsNoTracking().Where(сч => счета.Contains(сч.Ид))
            .ToDictionary(сч => сч.Ид, сч => (сч.ЕдиницаИд, сч.Название));
        var курсы = new СлужбаКурсов(база);
        var безЦены = new List<string>();
        long НаДень(DateOnly день)
        {
            long итог = 0;
            foreach (var г in движения.Where(д => д.Дата <= день).GroupBy(д => д.СчётИд))
            {
                var сумма = г.Sum(д => д.Сумма);
                var (единица, название) = своих[г.Key];
                if (единица == единицаИд || сумма == 0) итог += сумма;
                else if (курсы.Перевести(сумма, единица, единицаИд, день) is { } пересчитано) итог += пересчитано;
                else if (!безЦены.Contains(название)) безЦены.Add(название);
            }
            return итог;
        }
        var точки = ДатыОтрезка(с, по, шаг).Select(д => new ТочкаОстатка(д, НаДень(д))).ToList();
        return new РядОстатков(точки, безЦены, НаДень(с.AddDays(-1)));
    }

    private static Dictionary<Guid, long> Суммы(IQueryable<ДвижениеПоСчёту> движения) =>
        движения.GroupBy(д => д.СчётИд).Select(г => new { г.Key, Сумма = г.Sum(д => д.Сумма) })
            .ToDictionary(г => г.Key, г => г.Сумма);

}
