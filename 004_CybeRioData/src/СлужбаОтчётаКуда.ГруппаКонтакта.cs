using Microsoft.EntityFrameworkCore;
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>Отчёт «куда уходит» — срез статей расхода по одному измерению.</summary>
public sealed partial class СлужбаОтчётаКуда
{
    /// <summary>
    /// Группа контакта: свёртка идёт к корню справочника контактов.
    /// Корни кэшируются вместе с отчётом.
    /// </summary>
    private Guid? ГруппаКонтакта(Guid? контакт)
    {
        if (контакт is not Guid ид)
            return null;
        // The roots are loaded once per instance and reused for every later call.
        _корниКонтактов ??= ДеревоСправочника.Корни(
            dbContext.Контакты.AsNoTracking().ToList());
        // An id missing from the roots map is treated as its own group.
        return _корниКонтактов.TryGetValue(ид, out var группа) ? группа : ид;
    }

    /// <summary>
    /// Группа места: филиал сети считается за один магазин, свёртка идёт к корню.
    /// </summary>
    private Guid? ГруппаМеста(Guid? место)
    {
        if (место is not Guid ид)
            return null;
        _корниМест ??= ДеревоСправочника.Корни(
            dbContext.Магазины.AsNoTracking().ToList());
        return _корниМест.TryGetValue(ид, out var группа) ? группа : ид;
    }

    /// <summary>
    /// Срез расходов за отрезок в сравнении с другим отрезком
    /// (по умолчанию — с предыдущим).
    /// </summary>
    public IReadOnlyList<СтрокаРазреза> ПоРазрезу(
        РазрезРасходов разрез, Core.Отрезок отрезок, Core.Отрезок? сравнение = null)
    {
        var базовая = РасходыПоКлючу(разрез, отрезок);
        var сравниваемая = РасходыПоКлючу(разрез, сравнение ?? отрезок.Предыдущий);
        var названия =
            разрез == РазрезРасходов.Где
                ? dbContext.Магазины.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название)
            : разрез == РазрезРасходов.Кому
                ? dbContext.Контакты.AsNoTracking().ToDictionary(к => к.Ид, к => к.Название)
                : dbContext.Проекты.AsNoTracking().ToDictionary(п => п.Ид, п => п.Название);
        var безКлючаТекстом =
            разрез == РазрезРасходов.Где ? "без места"
            : разрез == РазрезРасходов.Кому ? "без контакта"
            : "без проекта";

        var строки = new List<СтрокаРазреза>();
        // The union keeps keys that appear only in the comparison period; their current sum is
        // zero.
        foreach (var ключ in базовая.Keys.Union(сравниваемая.Keys))
        {
            var есть = базовая.TryGetValue(ключ, out var кБазовой);
            // Amounts are rounded to minor units only after summing per key, not per row.
            var сумма = есть ? Деньги.ДоМинорной(кБазовой.Сумма) : 0L;
            var тогдаЖе = сравниваемая.TryGetValue(ключ, out var кСравниваемой)
                ? Деньги.ДоМинорной(кСравниваемой.Сумма)
                : 0L;
            // A key whose net is zero in both periods, such as an expense fully offset by a
            // refund, is dropped.
            if (сумма == 0 && тогдаЖе == 0)
                continue;
            строки.Add(new СтрокаРазреза(
                ключ == Guid.Empty ? null : ключ,
                ключ == Guid.Empty ? безКлючаТекстом
                    : названия.GetValueOrDefault(ключ, "без названия"),
                сумма,
                тогдаЖе,
                есть ? кБазовой.Записи.Count : 0));
        }
        // false sorts before true, so the row with a null Ид comes last.
        return строки
            .OrderBy(с => с.Ид is null) // пустой сегмент последним
            .ThenByDescending(с => с.Сумма)
            .ThenByDescending(с => с.ТогдаЖе)
            .ThenBy(с => с.Название, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Расходы, сгруппированные по выбранному измерению в базовой единице. Ключ —
    /// сущность разреза; расходы без неё — под пустым ключом.
    /// </summary>
    private Dictionary<Guid, (decimal Сумма, HashSet<Guid> Записи)> РасходыПоКлючу(
        РазрезРасходов разрез, Core.Отрезок отрезок)
    {
        var (срез, единицы) = СтрокиОтрезка(отрезок);
        var строки = срез
            .Where(с => !НеУчитывать.Строка(с.Примечание, с.ПримечаниеСтроки)
                        && единицы.ContainsKey(с.Ид))
            .ToList();
        var статьи = Расходные;
        var по = new Dictionary<Guid, (decimal Сумма, HashSet<Guid> Записи)>();
        foreach (var с in строки)
        {
            if (!статьи.Contains(с.СтатьяИд))
                continue; // перевод и другие служебные
            // A zero sign skips the row; a negative sign lets refunds reduce the total.
            var знак = Возврат.ЗнакРасхода(с.Вид, с.СтатьяИд, статьи);
            if (знак == 0)
                continue;
            // Rows that cannot be converted to the base currency are left out of both the sum and
            // the record count.
            var базовая = _курсы.ВБазовой(с.Сумма, единицы[с.Ид], с.Дата);
            if (базовая is not decimal сумма)
                continue;
            Guid? ключ = разрез switch
            {
                РазрезРасходов.Где => ГруппаМеста(с.МагазинИд),
                РазрезРасходов.Кому => ГруппаКонтакта(с.КонтактИд),
                // Проект строки важнее проекта записи.
                _ => с.ПроектСтроки ?? с.ПроектЗаписи
            };
            // A missing key becomes Guid.Empty, so all unkeyed expenses share one bucket.
            // ПоРазрезу later shows that bucket with a null Ид and the "none" text.
            var рез = ключ ?? Guid.Empty;
            if (!по.TryGetValue(рез, out var кл))
                кл = (0M, []);
            кл.Записи.Add(с.Ид); // операция с двумя тегами считается один раз
            по[рез] = (кл.Сумма + знак * сумма, кл.Записи);
        }
        return по;
    }
}
