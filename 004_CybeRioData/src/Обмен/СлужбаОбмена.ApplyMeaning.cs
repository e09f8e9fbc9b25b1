/*
 * Helpers for importing an exchange package into the local database. They decide whether incoming
 * data overrides local data and translate foreign ids into local ones. Conflicts are settled by
 * comparing revision timestamps, and the later change wins: this covers meaning links, kept
 * deletions and restored rows. Id translation reads the context's maps and id sets (сч, ст, пит,
 * сч2, маш and the идыX sets), so answers reflect whatever has been mapped when the call is made.
 * Article resolution memoises its results in своиСтатьи for the life of the context.
 */
using System.Linq.Expressions;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    private sealed partial class ExchangeContext
    {
        /// <summary>
        /// Only Статья and Счёт carry a meaning; any other record type throws before anything
        /// changes.
        /// </summary>
        internal void ApplyMeaning(Запись своя, Guid? смыслТам, DateTime? ревизияСмыслаТам, DateTime ревизияСтрокиТам)
        {
            // With no usable remote revision there is nothing to compare against, so the local
            // meaning stays.
            if (PickRevision(смыслТам, ревизияСмыслаТам, ревизияСтрокиТам) is not { } ревизия) return;
            var (своСмыс, своРев) = своя switch
            {
                Статья ст2 => (ст2.СмыслИд, ст2.СмыслРевизияUtc),
                Счёт с2 => (с2.СмыслИд, с2.СмыслРевизияUtc),
                _ => throw new ArgumentException("смысл — у статьи и счёта", nameof(своя))
            };
            // The local revision is the meaning's own revision, or else the row revision. It is
            // null when there is no local meaning and ПустотаНеРешение says that emptiness was not
            // a decision, and then the remote side wins outright. Example: no СмыслРевизияUtc, a
            // local meaning set, a row revision of 10:00; a remote revision of 09:00 is ignored
            // and 11:00 is applied.
            var своРевизия = своРев ?? (своСмыс is null && ПустотаНеРешение(своя, ревизияСтрокиТам) ? (DateTime?)null : своя.РевизияUtc);
            // Ties keep the local value.
            if (своРевизия is { } своРевЗн && ревизия <= своРевЗн) return;
            var смыслЗдесь = MapMeaningId(смыслТам);
            if (смыслТам is not null && смыслЗдесь is null) return; // смысл нездешний
            if (смыслЗдесь == своСмыс) return; // свой смысл уже весит
            // The remote revision is stored with the meaning, so the next comparison uses it and
            // not the row revision.
            if (своя is Статья ст) { ст.СмыслИд = смыслЗдесь; ст.СмыслРевизияUtc = ревизия; }
            else if (своя is Счёт х) { х.СмыслИд = смыслЗдесь; х.СмыслРевизияUtc = ревизия; }
        }

        /// <summary>
        /// An account is new when it is not among the package's account ids and no mapping points
        /// at it, except mappings whose source account was merged within this package.
        /// </summary>
        internal bool IsNewAccount(Счёт с) =>
            !идыСчетовПакета.Contains(с.Ид) && !сч.Any(п => п.Value == с.Ид && !слитыеСчетаПакета.Contains(п.Key));

        internal Guid? ResolveOwnArticle(Guid тамИд)
        {
            // Cached null results are returned too, so a failed lookup is not repeated.
            if (своиСтатьи.TryGetValue(тамИд, out var кэш)) return кэш;
            своиСтатьи[тамИд] = null; // обрыв родителен самому себе — без зацикливания
            Guid? свой = база.Статьи.Any(x => x.Ид == тамИд) ? тамИд : null;
            if (свой is null && статьиПакета.TryGetValue(тамИд, out var чужая))
            {
                // Parents resolve recursively. In a parent cycle, the article already in progress
                // reads back the null placeholder.
                Guid? родитель = чужая.РодительИд is { } род ? ResolveOwnArticle(род) : null;
                // A batch article whose parent cannot be resolved is not matched by name, since a
                // null parent would wrongly match a root article.
                if (чужая.РодительИд is null || родитель is not null)
                    свой = база.Статьи.Where(x => x.Название == чужая.Название && x.РодительИд == родитель && x.Тип == чужая.Тип).Select(x => (Guid?)x.Ид).FirstOrDefault();
            }
            // The result is written over the placeholder, including the fallback from КудаСлита
            // when nothing else matched.
            return своиСтатьи[тамИд] = свой ?? статьи.КудаСлита(тамИд);
        }

        internal Guid? ResolveArticle(СтатьяП статья) => ResolveOwnArticle(статья.Ид);

        /// <summary>
        /// Returns true when a local deletion is at least as recent as the incoming revision, so
        /// the incoming row must not bring the record back.
        /// </summary>
        internal bool KeepDeletedRecord<T>(DbSet<T> набор, Guid ид, DateTime ревизияТам, Expression<Func<T, bool>> тотЖе) where T : Запись
        {
            var удалённые = набор.IgnoreQueryFilters().AsNoTracking().Where(x => x.УдаленоUtc != null);
            // Query filters are bypassed so that deleted rows are visible. The exact id is tried
            // first; otherwise the latest deletion among rows matching тотЖе is used.
            var удалено = удалённые.Where(x => x.Ид == ид).Select(x => x.УдаленоUtc).FirstOrDefault()
                ?? удалённые.Where(тотЖе).OrderByDescending(x => x.УдаленоUtc).Select(x => x.УдаленоUtc).FirstOrDefault();
            // Example: deleted at 12:00 with an incoming revision of 11:00 stays deleted; an
            // incoming revision of 13:00 returns false.
            if (удалено is not { } когда || когда < ревизияТам) return false;
            отчёт.УдалённыхНеВоскрешено++;
            return true;
        }

        /// <summary>
        /// Returns true when the incoming row may proceed: either no deleted copy exists, or the
        /// copy was deleted before the remote edit and has now been undeleted.
        /// </summary>
        internal bool RestoreConflictedRecord<T>(DbSet<T> набор, string таблица, Guid ид, DateTime ревизия, string что) where T : Запись
        {
            var удалённая = набор.IgnoreQueryFilters().AsNoTracking().FirstOrDefault(x => x.Ид == ид && x.УдаленоUtc != null);
            if (удалённая is null) return true;
            // A deletion at or after the remote edit wins, and the record stays deleted.
            if (удалённая.УдаленоUtc >= ревизия) return false;

            // The restored row's revision is set to the lowest possible value, so any incoming
            // revision compares as newer.
            var минимум = DateTime.MinValue;
            switch (таблица)
            {
                // The table name comes from the switch case, and the values are passed as SQL
                // parameters by ExecuteSqlInterpolated. The update goes straight to the database,
                // so the untracked copy read above is not used.
                case "Сценарии": база.Database.ExecuteSqlInterpolated($"UPDATE Сценарии SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "Счётчики": база.Database.ExecuteSqlInterpolated($"UPDATE Счётчики SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ПоказанияСчётчиков": база.Database.ExecuteSqlInterpolated($"UPDATE ПоказанияСчётчиков SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "Машины": база.Database.ExecuteSqlInterpolated($"UPDATE Машины SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ПробегМашин": база.Database.ExecuteSqlInterpolated($"UPDATE ПробегМашин SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "Сроки": база.Database.ExecuteSqlInterpolated($"UPDATE Сроки SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ОтметкиСроков": база.Database.ExecuteSqlInterpolated($"UPDATE ОтметкиСроков SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "Питомцы": база.Database.ExecuteSqlInterpolated($"UPDATE Питомцы SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ВесПитомцев": база.Database.ExecuteSqlInterpolated($"UPDATE ВесПитомцев SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ЗанятияПитомцев": база.Database.ExecuteSqlInterpolated($"UPDATE ЗанятияПитомцев SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ПродукцияПитомцев": база.Database.ExecuteSqlInterpolated($"UPDATE ПродукцияПитомцев SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ПоголовьеПитомцев": база.Database.ExecuteSqlInterpolated($"UPDATE ПоголовьеПитомцев SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ЛюдиСемьи": база.Database.ExecuteSqlInterpolated($"UPDATE ЛюдиСемьи SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ЗанятияСемьи": база.Database.ExecuteSqlInterpolated($"UPDATE ЗанятияСемьи SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ПосещенияСемьи": база.Database.ExecuteSqlInterpolated($"UPDATE ПосещенияСемьи SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ЛекарстваСемьи": база.Database.ExecuteSqlInterpolated($"UPDATE ЛекарстваСемьи SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "КассыКлассов": база.Database.ExecuteSqlInterpolated($"UPDATE КассыКлассов SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "СемьиКлассов": база.Database.ExecuteSqlInterpolated($"UPDATE СемьиКлассов SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "СборыКассы": база.Database.ExecuteSqlInterpolated($"UPDATE СборыКассы SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "ВзносыКассы": база.Database.ExecuteSqlInterpolated($"UPDATE ВзносыКассы SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "Смыслы": база.Database.ExecuteSqlInterpolated($"UPDATE Смыслы SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                case "Эпохи": база.Database.ExecuteSqlInterpolated($"UPDATE Эпохи SET УдаленоUtc = NULL, РевизияUtc = {минимум} WHERE Ид = {ид}"); break;
                // Any table name not listed falls through to Повторения, which also gets
                // ЗаведеноПо set to yesterday by the local clock.
                default:
                    var заведеноПо = DateOnly.FromDateTime(DateTime.Today).AddDays(-1);
                    база.Database.ExecuteSqlInterpolated($"UPDATE Повторения SET УдаленоUtc = NULL, РевизияUtc = {минимум}, ЗаведеноПо = {заведеноПо} WHERE Ид = {ид}");
                    break;
            }

            // Each restoration is reported as a conflict for the user.
            отчёт.Конфликты.Add($"{что}: у нас было удалено, там правлено позже — восстановлено.");
            return true;
        }

        /// <summary>
        /// A scenario row is unmapped if its account, its optional target account or its optional
        /// article has no mapping.
        /// </summary>
        internal bool IsScenarioRowUnmapped(СтрокаСценарияП строка) =>
            !сч.ContainsKey(строка.СчётИд)
            || (строка.СчётКудаИд is { } куда && !сч.ContainsKey(куда))
            || (строка.СтатьяИд is { } статья && !ст.ContainsKey(статья));

        /// <summary>
        /// A meter counts as mapped when its id is a known meter id or the target of a mapping.
        /// </summary>
        internal bool IsMeterUnmapped(Счётчик счётчик) =>
            !идыСчётчиков.Contains(счётчик.Ид) && !сч2.ContainsValue(счётчик.Ид);

        internal bool IsCarUnmapped(Машина машина) =>
            !идыМашин.Contains(машина.Ид) && !маш.ContainsValue(машина.Ид);

        internal bool IsPetUnmapped(Питомец питомец) =>
            !идыПитомцев.Contains(питомец.Ид) && !пит.ContainsValue(питомец.Ид);

        /// <summary>
        /// Mapped ids are translated; an unmapped id is kept only if that pet already exists
        /// locally, and null otherwise.
        /// </summary>
        internal Guid? ResolvePet(Guid? ид)
        {
            if (ид is not { } и) return null;
            if (пит.TryGetValue(и, out var свой)) return свой;
            return база.Питомцы.Any(x => x.Ид == и) ? и : null;
        }
    }
}
