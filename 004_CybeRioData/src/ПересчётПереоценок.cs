using CybeRio.Core;
using CybeRio.Core.Сущности;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace CybeRio.Data;

/// <summary>Пересчёт поля <see cref="ДвижениеПоСчёту.Сумма"/> по клеймам переоценки —
/// не полный, а только для счетов, которых затронула правка.</summary>
/// <remarks>
/// Счёт пересчитывается целиком. Движения идут по дате, затем по месту в дне
/// (<see cref="СлужбаОстатков.МестоВДне"/>), затем по проводке и по записи.
/// </remarks>
public static class ПересчётПереоценок
{
    /// <summary>По каким счетам и с какой даты правка в отслеживаемом контексте сдвигает остатки.</summary>
    /// <remarks>
    /// Дата берётся по проводке правки; при переносе — раньшая из старой и новой.
    /// Для движения, проводка которого не отслеживается, берётся <see cref="DateOnly.MinValue"/>.
    /// На счёте остаётся самая ранняя из отмеченных дат.
    /// </remarks>
    internal static Dictionary<Guid, DateOnly> Затронутые(КонтекстБазы база)
    {
        Dictionary<Guid, DateOnly> итог = [];
        // Склейка кандидатов: на счёте берётся самая ранняя из затронувших его дат.
        void Отметить(Guid счёт, DateOnly дата)
        {
            // A date is kept only when the account has none yet or the new date is earlier.
            if (!итог.TryGetValue(счёт, out var колено) || дата < колено)
            {
                итог[счёт] = дата;
            }
        }

        Dictionary<Guid, DateOnly> изменённые = [];   // проводки в контексте: ИД → дата
        Dictionary<Guid, DateOnly> левые = [];        // те из них, что удалены или сдвигают остаток
        foreach (var з in база.ChangeTracker.Entries<Операция>())
        {
            if (з.State == EntityState.Detached)
            {
                continue;
            }
            // При переносе берётся раньшая из старой и новой дат.
            var дата = з.Entity.Дата;
            // Moving a posting to a later date still shifts the balances from its old date, so the
            // earlier of the two dates is kept.
            if (з.State == EntityState.Modified && з.Property(x => x.Дата).OriginalValue is DateOnly был && был < дата)
            {
                дата = был;
            }
            изменённые[з.Entity.Ид] = дата;
            // A deleted posting, or one whose place or counting fields changed, affects every
            // account it has rows on, including rows that are not changed themselves.
            if (з.State == EntityState.Deleted || (з.State == EntityState.Modified && МеняетОстаток(з)))
            {
                левые[з.Entity.Ид] = дата;
            }
        }

        foreach (var з in база.ChangeTracker.Entries<ДвижениеПоСчёту>())
        {
            if (з.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            {
                // When the row's posting is not tracked, its date is unknown, so the whole account
                // is marked from the earliest date.
                var дата = изменённые.TryGetValue(з.Entity.ОперацияИд, out var д) ? д : DateOnly.MinValue;
                Отметить(з.Entity.СчётИд, дата);
                if (з.State == EntityState.Modified)
                {
                    // A row moved to another account changes the balances on both the old and the
                    // new account.
                    Отметить(з.Property(x => x.СчётИд).OriginalValue, дата);
                }
            }
        }

        // Счета таких проводок берутся из отслеживаемых движений и из базы, пачками по двести.
        if (левые.Count > 0)
        {
            foreach (var з in база.ChangeTracker.Entries<ДвижениеПоСчёту>())
            {
                if (левые.TryGetValue(з.Entity.ОперацияИд, out var по))
                {
                    Отметить(з.Entity.СчётИд, по);
                }
            }
            var кандидаты = левые.Keys.ToList();
            for (var ч = 0; ч < кандидаты.Count; ч += 200)
            {
                var пачка = кандидаты.Skip(ч).Take(200).ToList();
                // Account lookups run in batches of 200 ids, which keeps each IN list in the SQL
                // query short.
                var счета = база.Движения.AsNoTracking().Where(д => пачка.Contains(д.ОперацияИд))
                    .Select(д => new { д.ОперацияИд, д.СчётИд }).ToList();
                foreach (var ф in счета)
                {
                    Отметить(ф.СчётИд, левые[ф.ОперацияИд]);
                }
            }
        }
        return итог;
    }

    /// <summary>Поля проводки, правка которых сдвигает остаток.</summary>
    private static readonly string[] ПоляМеста = { nameof(Операция.Дата), nameof(Операция.ПорядокВДне), nameof(Операция.Время), nameof(Операция.Подтверждена), nameof(Операция.Вид), nameof(Операция.СтоимостьПосле), nameof(Операция.УдаленоUtc) };

    private static bool МеняетОстаток(EntityEntry<Операция> з)
    {
        return ПоляМеста.Any(п => з.Property(п).IsModified);
    }

    /// <summary>Пересчитывает затронутые счета, у которых есть переоценка не раньше даты правки.</summary>
    /// <returns>Число исправленных движений.</returns>
    internal static int Подогнать(КонтекстБазы база, IReadOnlyDictionary<Guid, DateOnly> затронутые)
    {
        // Дата последней переоценки на каждом счёте.
        var переоценки = база.Операции.AsNoTracking()
            .Where(о => о.СтоимостьПосле != null && о.Вид == ВидОперации.Переоценка)
            .Join(база.Движения.AsNoTracking(), о => о.Ид, д => д.ОперацияИд, (о, д) => new { СчётИд = д.СчётИд, о.Дата })
            .ToList()
            .GroupBy(х => х.СчётИд)
            .ToDictionary(г => г.Key, г => г.Max(х => х.Дата));
        var всего = 0;
        foreach (var (счёт, дата) in затронутые)
        {
            // A change after the last revaluation cannot alter any revaluation sum, so that
            // account is skipped. An account with no revaluation is skipped as well.
            if (переоценки.TryGetValue(счёт, out var последняя) && последняя >= дата)
            {
                всего += Пересчитать(база, счёт);
            }
        }
        return всего;
    }

    /// <summary>Пересчитывает суммы движений переоценки на счёте так, чтобы остаток после каждой
    /// переоценки равнялся её стоимости. Учитываются только подтверждённые проводки; прогон идёт
    /// от нулевого остатка. Исправленные суммы записываются в отслеживаемые записи контекста.</summary>
    /// <returns>Число исправленных движений.</returns>
    public static int Пересчитать(КонтекстБазы база, Guid счётИд)
    {
        // Unconfirmed postings are left out of the run, so their rows never move the balance and
        // never get corrected.
        var строки = база.Движения.AsNoTracking()
            .Where(д => д.СчётИд == счётИд)
            .Join(база.Операции.AsNoTracking().Where(о => о.Подтверждена), д => д.ОперацияИд, о => о.Ид, (д, о) => new { д.Ид, д.ОперацияИд, д.Сумма, о.Дата, о.Время, о.ПорядокВДне, о.Вид, о.СтоимостьПосле })
            .ToList()
            .OrderBy(х => х.Дата)
            .ThenBy(х => СлужбаОстатков.МестоВДне(х.Время, х.ПорядокВДне, х.Вид))
            .ThenBy(х => х.ОперацияИд)
            .ThenBy(х => х.Ид)
            .ToList();
        Dictionary<Guid, long> исправить = [];
        var остаток = 0L;
        // The inner loop moves е to the first row of the next posting, so each iteration handles
        // one whole posting from н up to е - 1.
        for (int н = 0, е; н < строки.Count; н = е)
        {
            // Строки одной проводки идут подряд.
            for (е = н; е < строки.Count && строки[е].ОперацияИд == строки[н].ОперацияИд; е++)
            {
            }
            var проводка = строки[н];
            // Only the first row of a revaluation posting in sort order takes the correction. The
            // posting's other rows keep their own sums and are counted into по.
            if (проводка.Вид == ВидОперации.Переоценка && проводка.СтоимостьПосле is { } переоценено)
            {
                var по = 0L;
                for (var и = н + 1; и < е; и++)
                {
                    по += строки[и].Сумма;
                }
                // Sum for the revaluation row so that the balance after the whole posting equals
                // СтоимостьПосле: the balance before, plus this row, plus the other rows of the
                // same posting. Example: balance 1000, recorded value 1500, other rows of the
                // posting 200, giving 1500 - 1000 - 200 = 300.
                var сумма = переоценено - остаток - по;
                if (проводка.Сумма != сумма)
                {
                    исправить[проводка.Ид] = сумма;
                }
                // After a revaluation the running balance is set to the recorded value, so later
                // revaluations count from it and not from the raw sum of rows.
                остаток = переоценено;
            }
            else
            {
                for (var и = н; и < е; и++)
                {
                    остаток += строки[и].Сумма;
                }
            }
        }
        foreach (var (запись, сумма) in исправить)
        {
            // The new sum is set on the tracked entry, so it is saved with the rest of the
            // context. Find loads the row if it is not tracked yet.
            база.Entry(база.Движения.Find(запись)!).Property(д => д.Сумма).CurrentValue = сумма;
        }
        return исправить.Count;
    }
}
