/*
 * Matches deletion entries from an exchange package to rows in the local database and removes the
 * matching rows. Each Find method first looks the row up by the entry's id. If nothing is found
 * and ExistsById is false, some of them fall back to a match on the parent plus a date or name.
 * That fallback skips rows whose ids are already in a per-kind id set or map. Resolve methods
 * translate an incoming id through a map, then through the package's own deletions, and otherwise
 * keep the id unchanged. RemoveDeleted drives a Find method per table, saves, and then stamps the
 * deletion time with MarkDeleted.
 */
using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    private sealed partial class ExchangeContext
    {
        /// <summary>
        /// A null id gives null. The fallback order is the зан map value first, then the local id
        /// of a family-session deletion carried in the same package via FindOccupation. If neither
        /// yields an id, the incoming id itself is returned.
        /// </summary>
        internal Guid? ResolveFamilySession(Guid? там)
        {
            if (там is not Guid р)
            {
                return null;
            }

            var найдено = MapId(зан, р);
            if (найдено.HasValue)
            {
                return найдено.Value;
            }

            var удаление = пакет.УдаленияЗанятийСемьи?.FirstOrDefault(x => x.Ид == р);
            // If the package has no deletion with this id, or FindOccupation finds nothing, the
            // result is р unchanged.
            return (удаление is null ? null : FindOccupation(удаление)?.Ид) ?? р;
        }

        internal ПосещениеСемьи? FindFamilyVisit(УдалениеП у)
        {
            var найдено = база.ПосещенияСемьи.FirstOrDefault(x => x.Ид == у.Ид);
            // The natural-key fallback needs a date and a resolvable parent session, and
            // ExistsById must be false for the id. Otherwise the id lookup result is returned,
            // which may be null.
            if (найдено is not null
                || у.Дата is not DateOnly дата
                || ExistsById(база.ПосещенияСемьи, у.Ид)
                || ResolveFamilySession(у.Родитель) is not Guid занятие)
            {
                return найдено;
            }

            return база.ПосещенияСемьи
                .Where(x => x.ЗанятиеИд == занятие && x.Дата == дата)
                .AsEnumerable()
                .FirstOrDefault(x => !идыПосещений.Contains(x.Ид) && !занятыеПосещения.Contains(x.Ид));
        }

        internal Срок? FindDeadline(УдалениеП у)
        {
            var найдено = база.Сроки.FirstOrDefault(x => x.Ид == у.Ид);
            // A deadline can only be matched by natural key when the entry carries a name.
            if (найдено is not null || у.Название is null || ExistsById(база.Сроки, у.Ид))
            {
                return найдено;
            }

            // Each owner id goes through its own resolver. The Where compares them with the
            // nullable equality, so an owner that resolves to null only matches rows where that
            // owner column is null.
            Guid? машина = ResolveCarId(у.Родитель);
            Guid? питомец = ResolvePetId(у.Питомец);
            Guid? человек = ResolvePersonId(у.Человек);
            return база.Сроки
                .Where(x => x.Название == у.Название && x.МашинаИд == машина && x.ПитомецИд == питомец && x.ЧеловекИд == человек)
                .AsEnumerable()
                .FirstOrDefault(x => x.Вид.ToString() == у.Вид && !идыСроков.Contains(x.Ид) && !срк.ContainsValue(x.Ид));
        }

        internal ВесПитомца? FindPetWeight(УдалениеП у)
        {
            var найдено = база.ВесПитомцев.FirstOrDefault(x => x.Ид == у.Ид);
            if (найдено is not null
                || у.Дата is not DateOnly дата
                || ExistsById(база.ВесПитомцев, у.Ид)
                || ResolvePetId(у.Родитель) is not Guid питомец)
            {
                return найдено;
            }

            return база.ВесПитомцев
                .Where(x => x.ПитомецИд == питомец && x.Дата == дата)
                .AsEnumerable()
                .FirstOrDefault(x => !идыВеса.Contains(x.Ид) && !занятыйВес.Contains(x.Ид));
        }

        /// <summary>
        /// Same three-step fallback as ResolveFamilySession, but for counters: the сч2 map, then a
        /// counter deletion in the package resolved through FindCounter, then р itself.
        /// </summary>
        internal Guid ResolveCounter(Guid р)
        {
            var найдено = MapId(сч2, р);
            if (найдено.HasValue)
            {
                return найдено.Value;
            }

            var удаление = пакет.УдаленияСчётчиков?.FirstOrDefault(x => x.Ид == р);
            return (удаление is null ? null : FindCounter(удаление)?.Ид) ?? р;
        }

        /// <summary>
        /// Deadline ids fall back through the срк map, then a deadline deletion in the package via
        /// FindDeadline, then р itself. FindDeadlineMark uses this to find the parent deadline.
        /// </summary>
        internal Guid ResolveDeadline(Guid р)
        {
            var найдено = MapId(срк, р);
            if (найдено.HasValue)
            {
                return найдено.Value;
            }

            var удаление = пакет.УдаленияСроков?.FirstOrDefault(x => x.Ид == р);
            return (удаление is null ? null : FindDeadline(удаление)?.Ид) ?? р;
        }

        internal ПоказаниеСчётчика? FindMeterReading(УдалениеП у)
        {
            // Both queries here use AsNoTracking, so the returned reading is not tracked by the
            // context when it comes back.
            var найдено = база.ПоказанияСчётчиков.AsNoTracking().FirstOrDefault(x => x.Ид == у.Ид);
            if (найдено is not null
                || у.Родитель is not Guid родитель
                || у.Дата is not DateOnly дата
                || ExistsById(база.ПоказанияСчётчиков, у.Ид))
            {
                return найдено;
            }

            var счётчик = ResolveCounter(родитель);
            return база.ПоказанияСчётчиков.AsNoTracking()
                .Where(x => x.СчётчикИд == счётчик && x.Дата == дата)
                .AsEnumerable()
                .FirstOrDefault(x => (у.Замена is not bool замена || x.Замена == замена)
                    && !идыПоказаний.Contains(x.Ид)
                    && !занятыеПоказания.Contains(x.Ид));
        }

        internal ПробегМашины? FindMachineMileage(УдалениеП у)
        {
            var найдено = база.ПробегМашин.FirstOrDefault(x => x.Ид == у.Ид);
            if (найдено is not null
                || у.Дата is not DateOnly дата
                || ExistsById(база.ПробегМашин, у.Ид)
                || ResolveCarId(у.Родитель) is not Guid машина)
            {
                return найдено;
            }

            return база.ПробегМашин
                .Where(x => x.МашинаИд == машина && x.Дата == дата)
                .AsEnumerable()
                .FirstOrDefault(x => !идыПробега.Contains(x.Ид) && !занятыйПробег.Contains(x.Ид));
        }

        internal ОтметкаСрока? FindDeadlineMark(УдалениеП у)
        {
            var найдено = база.ОтметкиСроков.FirstOrDefault(x => x.Ид == у.Ид);
            if (найдено is not null
                || у.Родитель is not Guid родитель
                || у.Дата is not DateOnly дата
                || ExistsById(база.ОтметкиСроков, у.Ид))
            {
                return найдено;
            }

            var срок = ResolveDeadline(родитель);
            return база.ОтметкиСроков
                .Where(x => x.СрокИд == срок && x.Дата == дата)
                .AsEnumerable()
                .FirstOrDefault(x => !идыОтметок.Contains(x.Ид) && !занятыеОтметки.Contains(x.Ид));
        }

        /// <summary>
        /// Writes the deletion time into УдаленоUtc of the named table. Each table has its own
        /// literal statement because ExecuteSqlInterpolated turns only the interpolated values into
        /// parameters; table names must be literal SQL text.
        /// </summary>
        internal void MarkDeleted(string таблица, Guid ид, DateTime когда)
        {
            switch (таблица)
            {
                case "ПоказанияСчётчиков":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ПоказанияСчётчиков SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "Счётчики":
                    база.Database.ExecuteSqlInterpolated($"UPDATE Счётчики SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ОтметкиСроков":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ОтметкиСроков SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ПробегМашин":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ПробегМашин SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "Сроки":
                    база.Database.ExecuteSqlInterpolated($"UPDATE Сроки SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "Машины":
                    база.Database.ExecuteSqlInterpolated($"UPDATE Машины SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "Питомцы":
                    база.Database.ExecuteSqlInterpolated($"UPDATE Питомцы SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ВесПитомцев":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ВесПитомцев SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ЗанятияПитомцев":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ЗанятияПитомцев SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ПродукцияПитомцев":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ПродукцияПитомцев SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ПоголовьеПитомцев":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ПоголовьеПитомцев SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ЛюдиСемьи":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ЛюдиСемьи SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ЗанятияСемьи":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ЗанятияСемьи SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ПосещенияСемьи":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ПосещенияСемьи SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ЛекарстваСемьи":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ЛекарстваСемьи SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "КассыКлассов":
                    база.Database.ExecuteSqlInterpolated($"UPDATE КассыКлассов SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "СемьиКлассов":
                    база.Database.ExecuteSqlInterpolated($"UPDATE СемьиКлассов SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "СборыКассы":
                    база.Database.ExecuteSqlInterpolated($"UPDATE СборыКассы SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                case "ВзносыКассы":
                    база.Database.ExecuteSqlInterpolated($"UPDATE ВзносыКассы SET УдаленоUtc = {когда} WHERE Ид = {ид}");
                    return;
                default:
                    // Any table name outside the listed cases throws, with the name as the
                    // message.
                    throw new ArgumentException(таблица);
            }
        }

        /// <summary>
        /// A null list is treated as empty. Each deletion is resolved with the supplied finder and
        /// handled one record at a time.
        /// </summary>
        internal void RemoveDeleted<T>(DbSet<T> набор, string таблица, List<УдалениеП>? удаления, Func<УдалениеП, T?> найти)
            where T : Запись
        {
            foreach (var удаление in удаления ?? new List<УдалениеП>())
            {
                var запись = найти(удаление);
                // A row revised after the deletion time is kept. For example, a revision at 10:05
                // survives a deletion stamped 10:00. Equal times still delete.
                if (запись is null || запись.РевизияUtc > удаление.Когда)
                {
                    continue;
                }

                набор.Remove(запись);
                // Changes are saved per record, and only then is MarkDeleted issued with the
                // deletion entry's own timestamp, not the current time.
                база.SaveChanges();
                MarkDeleted(таблица, запись.Ид, удаление.Когда);
            }
        }

        /// <summary>
        /// Pet sessions, products and herds are matched by id only, with no natural-key fallback.
        /// </summary>
        internal ЗанятиеПитомца? FindPetSession(УдалениеП у) =>
            база.ЗанятияПитомцев.FirstOrDefault(x => x.Ид == у.Ид);

        internal ПродукцияПитомца? FindPetProduct(УдалениеП у) =>
            база.ПродукцияПитомцев.FirstOrDefault(x => x.Ид == у.Ид);

        internal ПоголовьеПитомца? FindPetHerd(УдалениеП у) =>
            база.ПоголовьеПитомцев.FirstOrDefault(x => x.Ид == у.Ид);

        internal ЛекарствоСемьи? FindFamilyMedicine(УдалениеП у)
        {
            var найдено = база.ЛекарстваСемьи.FirstOrDefault(x => x.Ид == у.Ид);
            if (найдено is not null
                || у.Название is null
                || ExistsById(база.ЛекарстваСемьи, у.Ид)
                || ResolvePersonId(у.Родитель) is not Guid человек)
            {
                return найдено;
            }

            return база.ЛекарстваСемьи
                .Where(x => x.ЧеловекИд == человек && x.Название == у.Название)
                .AsEnumerable()
                .FirstOrDefault(ActiveMedicineFilter ??= IsFreeMedicine);
        }

        /// <summary>
        /// A medicine row is free when its id is in neither идыЛекарств nor the values of лек. The
        /// other IsFree methods apply the same test to their own set and map.
        /// </summary>
        internal bool IsFreeMedicine(ЛекарствоСемьи x) =>
            !идыЛекарств.Contains(x.Ид) && !лек.ContainsValue(x.Ид);

        internal Guid? ResolveClassCashbox(Guid? там)
        {
            if (там is not Guid ид)
            {
                return null;
            }

            // Unlike the other resolvers, cashbox ids do not consult package deletions. An
            // unmapped id is returned as is.
            return MapId(кас, ид) ?? ид;
        }

        internal ВзносКассы? FindMembershipFee(УдалениеП у) =>
            база.ВзносыКассы.FirstOrDefault(x => x.Ид == у.Ид);

        internal bool IsFreeCashCollection(СборКассы x) =>
            !идыСборов.Contains(x.Ид) && !сбр.ContainsValue(x.Ид);

        internal bool IsFreeClassFamily(СемьяКласса x) =>
            !идыСемейКласса.Contains(x.Ид) && !сем.ContainsValue(x.Ид);

        internal bool IsFreeClassCashbox(КассаКласса x) =>
            !идыКасс.Contains(x.Ид) && !кас.ContainsValue(x.Ид);
    }
}
