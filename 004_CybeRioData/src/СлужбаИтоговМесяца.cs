/*
 * Collects the items still ahead in one month for a monthly summary: unconfirmed planned payments
 * and dated plan entries, each with a date, a label, a sum in minor units of the base currency and
 * a flag. Operations are loaded as untracked projections, grouped, costed through the rate service
 * and named from accounts, articles and notes. Plan entries due in the month are added after them,
 * and the combined list is sorted by date, then by label.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

public sealed partial class СлужбаИтоговМесяца
{
    private List<ВпередиИтогов> Впереди(DateOnly с, СлужбаКурсов курсы)
    {
        // Inclusive end of the window: one month after с, minus a day, so a start on the 1st ends
        // on that month's last day.
        DateOnly по = с.AddMonths(1).AddDays(-1);

        // Group accounts are left out; the dictionary lets later steps check by id whether a
        // movement's account is kept out of totals.
        var счета = dbContext.Счета.AsNoTracking()
            .Where(сч => !сч.ЭтоГруппа)
            .Select(сч => new { сч.Ид, сч.Вид, сч.ВнеИтогов, сч.Название })
            .ToList()
            .ToDictionary(сч => сч.Ид);

        // Only unconfirmed expenses, transfers and exchanges inside the window are candidates.
        var операции = dbContext.Операции.AsNoTracking()
            .Where(о => !о.Подтверждена && о.Дата >= с && о.Дата <= по &&
                (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Перевод || о.Вид == ВидОперации.Обмен))
            .Select(о => new { о.Ид, о.Дата, о.Вид, о.Примечание, о.ГруппаИд, о.ПовторениеИд, о.ОбщаяСтатьяИд })
            .ToList();

        var впереди = new List<ВпередиИтогов>();
        if (операции.Count > 0)
        {
            var иды = операции.Select(о => о.Ид).ToHashSet();
            var движения = dbContext.Движения.AsNoTracking()
                .Where(д => иды.Contains(д.ОперацияИд))
                .Select(д => new { д.ОперацияИд, д.СчётИд, д.Сумма, д.ЕдиницаИд })
                .ToList()
                .GroupBy(д => д.ОперацияИд).ToDictionary(г => г.Key, г => г.ToList());
            var уточняются = dbContext.Повторения.AsNoTracking()
                .Where(п => п.СуммаУточняется).Select(п => п.Ид).ToHashSet();
            var разбиения = dbContext.Разбиения.AsNoTracking()
                .Where(р => иды.Contains(р.ОперацияИд))
                .Select(р => new { р.ОперацияИд, р.СтатьяИд })
                .ToList()
                .GroupBy(р => р.ОперацияИд).ToDictionary(г => г.Key, г => г.Select(р => р.СтатьяИд).Distinct().ToList());
            var статьи = dbContext.Статьи.AsNoTracking().Select(с => new { с.Ид, с.Название }).ToList()
                .ToDictionary(с => с.Ид, с => с.Название);

            // Operations that share a group id form one item; an operation without a group stands
            // alone under its own id.
            foreach (var группа in операции.GroupBy(о => о.ГруппаИд ?? о.Ид))
            {
                decimal сумма = 0;
                bool есть = false;
                string имя = string.Empty;
                // Expenses sort last, so a transfer or exchange touching an off-total account
                // supplies the name first.
                foreach (var о in группа.OrderBy(о => о.Вид == ВидОперации.Расход ? 1 : 0))
                {
                    var движ = движения.GetValueOrDefault(о.Ид) ?? [];
                    // Touching any off-total account makes a non-expense operation count.
                    bool календарная = движ.Any(д => счета.TryGetValue(д.СчётИд, out var сч) && сч.ВнеИтогов);
                    if (о.Вид == ВидОперации.Расход || календарная)
                    {
                        есть = true;
                        foreach (var д in движ.Where(д => счета.TryGetValue(д.СчётИд, out var сч) && !сч.ВнеИтогов))
                        {
                            // Sums are negated, so an outflow of -500 on a counted account adds
                            // 500; movements the rate service cannot convert are skipped.
                            decimal? вБазовой = курсы.ВБазовой(-д.Сумма, д.ЕдиницаИд, о.Дата);
                            if (вБазовой is { } в)
                                сумма += в;
                        }
                        if (имя.Length == 0)
                        {
                            string? что = календарная
                                ? движ.Where(д => счета.TryGetValue(д.СчётИд, out var сч) && сч.ВнеИтогов)
                                    .Select(д => счета.TryGetValue(д.СчётИд, out var сч) ? сч.Название : null).FirstOrDefault()
                                : null;
                            var статьиОперации = разбиения.GetValueOrDefault(о.Ид) ?? [];
                            // A common article wins; split articles give a name only when exactly
                            // one distinct article remains.
                            string? статья = о.ОбщаяСтатьяИд is { } общая && статьи.TryGetValue(общая, out var общее)
                                ? общее
                                : статьиОперации.Count == 1 && статьи.TryGetValue(статьиОперации[0], out var название) ? название : null;
                            имя = ИмяПлана(о.Примечание, что ?? статья);
                        }
                    }
                }
                // Groups with no counted operation produce no item.
                if (!есть) continue;
                // Flagged when any operation comes from a repeat whose sum is still being refined.
                bool неуточнённая = группа.Any(о => о.ПовторениеИд is { } п && уточняются.Contains(п));
                впереди.Add(new ВпередиИтогов(группа.Min(о => о.Дата), имя.Length > 0 ? имя : "Платёж",
                    Деньги.ДоМинорной(сумма), неуточнённая));
            }
        }

        // Плановые статьи без операции-плана.
        var счетаПлана = dbContext.Счета.AsNoTracking()
            .Where(сч => !сч.ЭтоГруппа)
            .Select(сч => new { сч.Ид, сч.ЕдиницаИд })
            .ToList()
            .ToDictionary(сч => сч.Ид, сч => сч.ЕдиницаИд);
        // Plan, goal and leave entries qualify regardless of sum; other kinds need a positive sum,
        // checked in memory after loading.
        var сроки = dbContext.Сроки.AsNoTracking()
            .Where(с2 => !с2.Архивный && с2.ДействуетДо != null)
            .ToList()
            .Where(с2 => с2.Вид == ВидСрока.План || с2.Вид == ВидСрока.Цель ||
                с2.Вид == ВидСрока.Отпуск || (с2.Сумма ?? 0) > 0);
        foreach (var с2 in сроки)
        {
            // A postponement counts only when it is later than the validity end.
            DateOnly срок = с2.ОтложеноДо is { } от && от > с2.ДействуетДо!.Value
                ? от : с2.ДействуетДо!.Value;
            if (срок < с || срок > по) continue;
            // A positive sum with a known account is converted from that account's unit at the due
            // date, becoming null if conversion fails; without a known account a positive sum is
            // kept as stored.
            long? сумма = с2.Сумма is > 0 && с2.СчётИд is { } сч && счетаПлана.TryGetValue(сч, out var ед)
                ? курсы.ВБазовой(с2.Сумма!.Value, ед, срок) is { } руб ? (long?)Деньги.ДоМинорной(руб) : null
                : с2.Сумма > 0 ? с2.Сумма : null;
            впереди.Add(new ВпередиИтогов(срок, с2.Название, сумма, сумма != null));
        }

        // Items on the same date are ordered by label with the current culture's comparison.
        return впереди.OrderBy(в => в.Дата).ThenBy(в => в.Что, StringComparer.CurrentCulture).ToList();
    }
}
