/*
 * Builds an income and expense breakdown for a project together with all of its nested projects.
 * Разобрать first collects the project branch from the full project list. It then walks the income
 * and expense records that are tied to any project, keeps the share of each record that falls
 * inside the branch, and converts its movements to the base unit through СлужбаКурсов at the
 * record's date. Confirmed amounts feed the totals, the monthly series and the grouping helpers,
 * ПоТегам among them. Planned amounts become milestones and a forward monthly plan. The rates
 * service works over the same database context that is passed to the constructor.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Разбор расходов проекта или его ветви.</summary>
public sealed class СлужбаРазбораПроекта
{
    private КонтекстБазы _база;

    private readonly СлужбаКурсов _курсы;

    public СлужбаРазбораПроекта(КонтекстБазы база)
    {
        _база = база;
        _курсы = new СлужбаКурсов(_база);
    }

    /// <summary>
    /// Разбор проекта вместе с вложенными: подтверждённые доходы и расходы (и плановые — вехами) в базовой единице по курсу дня записи,
    /// по месяцам, статьям, местам, участникам и тегам, крупнейшие траты. Проекта нет — <c>null</c>.
    /// </summary>
    public РазборПроекта? Разобрать(Guid проектИд)
    {
        // All projects are read into memory once, so the branch can be walked without further
        // queries.
        var проекты = _база.Проекты.AsNoTracking().ToList();
        if (проекты.FirstOrDefault(п => п.Ид == проектИд) is not { } проект) return null;
        var ветвь = new HashSet<Guid> { проектИд };
        // Count calls Add on every child whose parent is already in the branch. Add returns true
        // only for new ids, so the loop repeats until a pass adds nothing, which reaches
        // descendants at any depth.
        while (проекты.Where(п => п.РодительИд is { } р && ветвь.Contains(р)).Count(п => ветвь.Add(п.Ид)) > 0) { }
        // When there is no base unit, movement amounts are taken as they stand, with no
        // conversion.
        var базовая = _курсы.Базовая?.Ид;
        int безКурса = 0;
        var суммы = new List<(Операция о, long сумма)>();
        var план = new List<(Операция о, long сумма, bool безКурса)>();
        foreach (var о in _база.Операции.AsNoTracking().Include(о => о.Движения).Include(о => о.Разбиение).ThenInclude(р => р.Статья).Include(о => о.Магазин).Include(о => о.Участник)
                     .Where(о => (о.ПроектИд != null || о.Разбиение.Any(р => р.ПроектИд != null))
                                 && (о.Вид == ВидОперации.Доход || о.Вид == ВидОперации.Расход)).ToList())
        {
            // Доля записи в ветви — по строкам разбиения: у строки свой проект, а нет его — проект записи.
            long всего = о.Разбиение.Sum(р => р.Сумма);
            // A split line without its own project falls back to the record's project.
            long своих = о.Разбиение.Where(р => (р.ПроектИд ?? о.ПроектИд) is { } п && ветвь.Contains(п)).Sum(р => р.Сумма);
            // A record with no split lines counts only when its own project is in the branch. A
            // record with split lines counts only when at least one of its lines belongs to the
            // branch.
            if (всего == 0 ? о.ПроектИд is not { } оп || !ветвь.Contains(оп) : своих == 0) continue;
            var части = о.Движения.Select(д => базовая is null || д.ЕдиницаИд == базовая ? д.Сумма
                : _курсы.Перевести(д.Сумма, д.ЕдиницаИд, базовая.Value, о.Дата)).ToList();
            // One movement without a rate for that date makes the whole record unconvertible.
            var нетКурса = части.Any(ч => ч is null);
            // Expense sums are multiplied by -1, and income sums are kept as they are.
            long сумма = нетКурса ? 0 : части.Sum()!.Value * (о.Вид == ВидОперации.Расход ? -1 : 1);
            // Scales the amount to the branch's share, with rounding. For example, an amount of
            // 4000 with own lines of 250 out of a total of 1000 gives 1000.
            if (всего != 0) сумма = (long)Math.Round((decimal)сумма * своих / всего);
            // Unconfirmed records go into the plan even without a rate, flagged, so they still
            // show up as milestones.
            if (!о.Подтверждена) { план.Add((о, сумма, нетКурса)); continue; }
            // Confirmed records without a rate are only counted and are left out of every sum.
            if (нетКурса) { безКурса++; continue; }
            суммы.Add((о, сумма));
        }
        // Плановые записи: вехи по сроку; в графике — по месяцу срока, просроченные — в текущем месяце.
        var сегодня = DateOnly.FromDateTime(DateTime.Today);
        // Ids of repetitions whose amount is marked as still to be refined; these are used to flag
        // milestones.
        var сУточнением = _база.Повторения.AsNoTracking().Where(п => п.СуммаУточняется).Select(п => п.Ид).ToHashSet();
        var планСКурсом = план.Where(п => !п.безКурса).ToList();
        var расходы = суммы.Where(с => с.о.Вид == ВидОперации.Расход).ToList();
        var доходы = суммы.Where(с => с.о.Вид == ВидОперации.Доход).ToList();
        // Groups records by an (id, name) key, totals their amounts and counts them, with the
        // largest total first.
        static List<ДоляРазбора> Доли(IEnumerable<(Операция о, long сумма)> записи, Func<Операция, (Guid?, string)> ключ) =>
            записи.GroupBy(с => ключ(с.о)).Select(г => new ДоляРазбора(г.Key.Item1, г.Key.Item2, г.Sum(с => с.сумма), г.Count()))
                .OrderByDescending(д => д.Сумма).ToList();
        // Сумма записи делится между строками разбиения по их долям.
        static List<ДоляРазбора> ПоСтатьям(IEnumerable<(Операция о, long сумма)> записи) => записи
            .SelectMany(с => с.о.Разбиение.Select(р => (р.СтатьяИд, Название: р.Статья?.Название ?? string.Empty, с.о.Ид,
                Сумма: с.о.Разбиение.Sum(х => х.Сумма) is var всего and not 0 ? (long)Math.Round((decimal)с.сумма * р.Сумма / всего) : 0)))
            .GroupBy(р => (р.СтатьяИд, р.Название))
            .Select(г => new ДоляРазбора(г.Key.СтатьяИд, г.Key.Название, г.Sum(р => р.Сумма), г.Select(р => р.Ид).Distinct().Count()))
            .OrderByDescending(д => д.Сумма).ToList();
        // Name of the article on the split line with the largest absolute amount; empty when the
        // record has no lines.
        string Статья(Операция о) => о.Разбиение.OrderByDescending(р => Math.Abs(р.Сумма)).FirstOrDefault()?.Статья?.Название ?? string.Empty;
        // The date span, counts and totals cover confirmed, convertible records only. The last
        // argument is the number of nested projects, not counting the project itself.
        return new РазборПроекта(проект.Ид, проект.Название, проект.Открыт,
            суммы.Count > 0 ? суммы.Min(с => с.о.Дата) : null, суммы.Count > 0 ? суммы.Max(с => с.о.Дата) : null,
            суммы.Count, расходы.Sum(с => с.сумма), доходы.Sum(с => с.сумма),
            суммы.GroupBy(с => new DateOnly(с.о.Дата.Year, с.о.Дата.Month, 1)).OrderBy(г => г.Key)
                .Select(г => new МесяцПроекта(г.Key, г.Where(с => с.о.Вид == ВидОперации.Расход).Sum(с => с.сумма),
                    г.Where(с => с.о.Вид == ВидОперации.Доход).Sum(с => с.сумма), г.Count())).ToList(),
            ПоСтатьям(расходы), ПоСтатьям(доходы),
            Доли(расходы.Where(с => с.о.МагазинИд != null), о => (о.МагазинИд, о.Магазин?.Название ?? string.Empty)),
            Доли(расходы.Where(с => с.о.УчастникИд != null), о => (о.УчастникИд, о.Участник?.Название ?? string.Empty)),
            ПоТегам(расходы.Select(с => (с.о.Ид, с.о.Примечание ?? string.Empty, (decimal)с.сумма))),
            расходы.OrderByDescending(с => с.сумма).Take(5).Select(с => new КрупнаяЗапись(с.о.Ид, с.о.Дата, с.сумма,
                Статья(с.о), с.о.Магазин?.Название ?? string.Empty, с.о.Примечание ?? string.Empty)).ToList(),
            безКурса, ветвь.Count - 1)
        {
            // Forward totals and the monthly plan use only planned records that have a rate, while
            // milestones list every planned record in date order.
            ДатаНачала = проект.ДатаНачала, ДатаОкончания = проект.ДатаОкончания, Смета = проект.Смета, ДатаЗакрытия = проект.ДатаЗакрытия,
            ВпередиРасход = планСКурсом.Where(п => п.о.Вид == ВидОперации.Расход).Sum(п => п.сумма),
            ВпередиДоход = планСКурсом.Where(п => п.о.Вид == ВидОперации.Доход).Sum(п => п.сумма),
            Плановых = план.Count, ПлановыхБезКурса = план.Count - планСКурсом.Count,
            Вехи = план.OrderBy(п => п.о.Дата).Select(п => new ВехаПроекта(п.о.Ид, п.о.Дата, п.сумма, п.о.Вид == ВидОперации.Доход,
                Статья(п.о), п.о.Примечание ?? string.Empty, п.о.ПовторениеИд is { } пи && сУточнением.Contains(пи), п.безКурса)).ToList(),
            ПланПоМесяцам = планСКурсом.GroupBy(п => п.о.Дата < сегодня ? new DateOnly(сегодня.Year, сегодня.Month, 1) : new DateOnly(п.о.Дата.Year, п.о.Дата.Month, 1))
                .OrderBy(г => г.Key).Select(г => new МесяцПроекта(г.Key, г.Where(п => п.о.Вид == ВидОперации.Расход).Sum(п => п.сумма),
                    г.Where(п => п.о.Вид == ВидОперации.Доход).Sum(п => п.сумма), г.Count())).ToList(),
        };
    }

    /// <summary>Складывает записи, во сколько каждая обошлась, — по тегам.</summary>
    /// <remarks>
    /// Одна запись помечает все свои теги сразу. Записи без тегов в счёт не идут.
    /// </remarks>
    public static System.Collections.Generic.List<ДоляРазбора> ПоТегам(
        System.Collections.Generic.IEnumerable<(System.Guid Id, string Примечание, decimal Сумма)> записи)
    {
        // Keyed by the tag key from Хештеги.Ключ with ordinal comparison. Each entry holds the
        // first spelling seen, the running total and the set of record ids.
        var вМинорах = new System.Collections.Generic.Dictionary<string,
            (string Изначальный, decimal Сумма, System.Collections.Generic.HashSet<System.Guid> Записи)>(
            System.StringComparer.Ordinal);

        foreach (var запись in записи)
        {
            foreach (var тег in Хештеги.Разобрать(запись.Примечание))
            {
                var ключ = Хештеги.Ключ(тег);
                if (!вМинорах.TryGetValue(ключ, out var было))
                {
                    // A new tag starts with a zero total and a fresh, empty id set.
                    было = (тег, 0, []);
                }
                // The id set is reached by reference, so Add updates the entry stored in the
                // dictionary directly.
                было.Записи.Add(запись.Id);
                // The tuple itself is a copy, so the new total must be written back into the
                // dictionary.
                вМинорах[ключ] = (было.Изначальный, было.Сумма + запись.Сумма, было.Записи);
            }
        }

        // The record count is the number of distinct ids per tag, and only the ten largest totals
        // are returned.
        return вМинорах.Values
            .Select(т => new ДоляРазбора(null, т.Изначальный, Деньги.ДоМинорной(т.Сумма), т.Записи.Count))
            .OrderByDescending(д => д.Сумма)
            .Take(10)
            .ToList();
    }
}
