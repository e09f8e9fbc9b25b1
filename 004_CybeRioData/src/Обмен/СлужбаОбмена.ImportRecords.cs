/*
 * Helpers for an exchange import that merge incoming package rows into the local database,
 * matching each incoming row to a local one through shared mapping dictionaries and id sets. Those
 * dictionaries map incoming ids to local ids and are filled as entities are matched, so a local
 * row already claimed cannot be matched a second time. Pet-related records are applied with a
 * newest-revision-wins rule, and attachments are accepted only for operations that exist locally.
 * Per-date ordering and account units are cached for the life of the context, and the counts and
 * reasons for skipped items go into the shared report.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Обмен;

public static partial class СлужбаОбмена
{
    private sealed partial class ExchangeContext
    {
        /// <summary>
        /// Imports pet-bound records in package order; a null list imports nothing. The pet id goes
        /// through the пит map, so a record whose pet was not matched is dropped. It is reported
        /// only when no active local pet has that id.
        /// </summary>
        internal void ImportRecords<TП, T>(List<TП> записи, DbSet<T> набор, string таблица, Func<TП, Guid> ид, Func<TП, Guid> питомецИд, Func<TП, DateTime> ревизия, Func<TП, string> что, Func<T> новая, Action<TП, T, Guid> перенести) where T : Запись
        {
            foreach (var з in записи ?? new List<TП>())
            {
                if (!пит.TryGetValue(питомецИд(з), out var питомец))
                {
                    if (!ExistsActive(база.Питомцы, питомецИд(з)))
                        отчёт.Пропущено.Add(что(з) + ": его животное не приехало.");
                    continue;
                }
                // A false result from RestoreConflictedRecord means the record must not be
                // applied, so the loop moves on to the next record.
                if (!RestoreConflictedRecord(набор, таблица, ид(з), ревизия(з), что(з)))
                    continue;

                var запись = набор.FirstOrDefault(x => x.Ид == ид(з));
                // Newest revision wins. If the local revision is equal to or later than the
                // incoming one, the local row is kept. For example, a local 10:00 against an
                // incoming 09:00 is skipped, while an incoming 11:00 overwrites it.
                if (запись != null && запись.РевизияUtc >= ревизия(з))
                    continue;
                if (запись == null)
                {
                    // A new row keeps the sender's id, so a later package with the same id updates
                    // this row and does not create another.
                    запись = новая();
                    запись.Ид = ид(з);
                    набор.Add(запись);
                }
                перенести(з, запись, питомец);
                // The row is saved before the revision is written by SQL, so the UPDATE finds the
                // new row. The UPDATE then replaces whatever revision the save left, and later
                // imports compare against the sender's value.
                база.SaveChanges();

                var ревизияЗаписи = ревизия(з);
                var идЗаписи = запись.Ид;
                // Any table name other than the two checked here updates ПоголовьеПитомцев.
                if (таблица == "ЗанятияПитомцев")
                    база.Database.ExecuteSqlInterpolated($"UPDATE ЗанятияПитомцев SET РевизияUtc = {ревизияЗаписи} WHERE Ид = {идЗаписи}");
                else if (таблица == "ПродукцияПитомцев")
                    база.Database.ExecuteSqlInterpolated($"UPDATE ПродукцияПитомцев SET РевизияUtc = {ревизияЗаписи} WHERE Ид = {идЗаписи}");
                else
                    база.Database.ExecuteSqlInterpolated($"UPDATE ПоголовьеПитомцев SET РевизияUtc = {ревизияЗаписи} WHERE Ид = {идЗаписи}");
            }
        }

        /// <summary>
        /// Each IsUnmapped check is true only when the local id is outside its id set and is not
        /// yet the target of any mapping. A local row can therefore be chosen for at most one
        /// incoming row.
        /// </summary>
        internal bool IsUnmappedPerson(ЧеловекСемьи x) =>
            !идыЛюдей.Contains(x.Ид) && !люд.ContainsValue(x.Ид);

        internal bool IsUnmappedOccupation(ЗанятиеСемьи x) =>
            !идыЗанятийСемьи.Contains(x.Ид) && !зан.ContainsValue(x.Ид);

        internal bool IsUnmappedTerm(Срок x) =>
            !идыСроков.Contains(x.Ид) && !срк.ContainsValue(x.Ид);

        internal bool IsUnmappedMedicine(ЛекарствоСемьи x) =>
            !идыЛекарств.Contains(x.Ид) && !лек.ContainsValue(x.Ид);

        internal bool IsUnmappedCashbox(КассаКласса x) =>
            !идыКасс.Contains(x.Ид) && !кас.ContainsValue(x.Ид);

        internal bool IsUnmappedClassFamily(СемьяКласса x) =>
            !идыСемейКласса.Contains(x.Ид) && !сем.ContainsValue(x.Ид);

        internal bool IsUnmappedCashCollection(СборКассы x) =>
            !идыСборов.Contains(x.Ид) && !сбр.ContainsValue(x.Ид);

        /// <summary>
        /// The database is queried once per date, and after that the cache alone advances. A date
        /// with no operations gives -1, so the first number is 0. With a stored maximum of 4, calls
        /// return 5, then 6, and so on.
        /// </summary>
        internal int NextOrderInDay(DateOnly дата)
        {
            if (!порядокВДне.TryGetValue(дата, out var порядок))
            {
                порядок = база.Операции
                    .Where(о => о.Дата == дата)
                    .Select(о => (int?)о.ПорядокВДне)
                    .Max()
                    .GetValueOrDefault(-1);
            }
            порядок = порядок + 1;
            порядокВДне[дата] = порядок;
            return порядок;
        }

        /// <summary>
        /// The Count &gt; 0 check is needed because All is true for an empty list. Each movement's
        /// account must be one merged in this package, or must map through сч to a merge target.
        /// </summary>
        internal bool HasMergedMovements(ОперацияП о) =>
            о.Вид == ВидОперации.Перевод
            && о.Движения.Count > 0
            && о.Движения.All(д => слитыеСчетаПакета.Contains(д.СчётИд)
                || сч.TryGetValue(д.СчётИд, out var цель) && целиСлиянийСчетов.Contains(цель));

        internal Guid? FindMappedPlace(Guid тамИд)
        {
            if (!ст.TryGetValue(тамИд, out var здесь))
                return null;
            return здесь;
        }

        /// <summary>
        /// The unit is cached per account. First throws if the account id is not in Счета.
        /// </summary>
        internal Guid GetAccountUnit(Guid счёт)
        {
            if (!единицыСчетов.TryGetValue(счёт, out var единица))
            {
                единица = база.Счета.AsNoTracking()
                    .Where(x => x.Ид == счёт)
                    .Select(x => x.ЕдиницаИд)
                    .First();
                единицыСчетов[счёт] = единица;
            }
            return единица;
        }

        internal void ImportAttachment(ВложениеП в)
        {
            // Query filters are ignored so that soft-deleted attachments are found as well. A live
            // attachment with this id is left untouched.
            var запрос = база.Вложения.IgnoreQueryFilters().AsNoTracking().Where(x => x.Ид == в.Ид);
            var бывшее = запрос.Select(x => new { x.УдаленоUtc }).FirstOrDefault();
            if (бывшее != null && !бывшее.УдаленоUtc.HasValue)
                return;

            // The attachment is skipped when its operation is missing. It is reported only when
            // ExistsActive also finds no operation.
            if (!база.Операции.Any(x => x.Ид == в.ОперацияИд))
            {
                if (!ExistsActive(база.Операции, в.ОперацияИд))
                    отчёт.Пропущено.Add("Вложение «" + в.ИмяФайла + "»: его запись не нашлась — не принято.");
                return;
            }

            // A soft-deleted attachment is revived only when its operation was revived in this
            // import. Otherwise it is just counted.
            if (бывшее != null && !воскрешённые.Contains(в.ОперацияИд))
            {
                отчёт.ВложенийНеВоскрешено++;
                return;
            }

            byte[] данные;
            try
            {
                // Missing data decodes to an empty array, while malformed Base64 rejects the
                // attachment.
                данные = Convert.FromBase64String(в.Данные ?? string.Empty);
            }
            catch (FormatException)
            {
                отчёт.Пропущено.Add("Вложение «" + в.ИмяФайла + "»: файл в пакете повреждён — не принято.");
                return;
            }

            var итог = вложения.ПринятьИзОбмена(в.Ид, КЧемуВложение.Операция, в.ОперацияИд, в.ИмяФайла, данные);
            if (итог.Удалось)
            {
                отчёт.Вложений++;
                return;
            }
            отчёт.Пропущено.Add("Вложение «" + в.ИмяФайла + "»: " + Текст(итог));
        }

        /// <summary>
        /// Matching falls back in steps: by id, then by trimmed number, then by name. The later
        /// steps run only when the package gave a name and no row with this id exists under
        /// ExistsById. For example, an incoming number " 123 " is trimmed to "123" and first
        /// matched exactly against Номер.
        /// </summary>
        internal Счётчик? FindCounter(УдалениеП у)
        {
            var свой = база.Счётчики.AsNoTracking().FirstOrDefault(x => x.Ид == у.Ид);
            if (свой != null || у.Название == null || ExistsById(база.Счётчики, у.Ид))
                return свой;

            var номер = (у.Номер ?? string.Empty).Trim();
            var найден = номер.Length > 0
                ? база.Счётчики.AsNoTracking().Where(x => x.Номер == номер).AsEnumerable().FirstOrDefault(IsUnmappedCounter)
                : null;
            if (найден == null)
            {
                // The name match also needs the same kind, compared as strings. The numbers must
                // agree after trimming, unless either side is blank.
                найден = база.Счётчики.AsNoTracking().Where(x => x.Название == у.Название).AsEnumerable()
                    .FirstOrDefault(x => IsUnmappedCounter(x)
                        && x.Вид.ToString() == у.Вид
                        && (номер.Length == 0 || string.IsNullOrWhiteSpace(x.Номер) || x.Номер.Trim() == номер));
            }
            return найден;
        }

        internal bool IsUnmappedCounter(Счётчик x) =>
            !идыСчётчиков.Contains(x.Ид) && !сч2.ContainsValue(x.Ид);

        /// <summary>
        /// Cars follow the same steps as counters, with Госномер standing in for the number. There
        /// is no kind check, and the queries are tracked.
        /// </summary>
        internal Машина? FindCar(УдалениеП у)
        {
            var своя = база.Машины.FirstOrDefault(x => x.Ид == у.Ид);
            if (своя != null || у.Название == null || ExistsById(база.Машины, у.Ид))
                return своя;

            var номер = (у.Номер ?? string.Empty).Trim();
            var найдена = номер.Length > 0
                ? база.Машины.Where(x => x.Госномер == номер).AsEnumerable().FirstOrDefault(IsUnmappedCar)
                : null;
            if (найдена == null)
            {
                найдена = база.Машины.Where(x => x.Название == у.Название).AsEnumerable()
                    .FirstOrDefault(x => IsUnmappedCar(x)
                        && (номер.Length == 0 || string.IsNullOrWhiteSpace(x.Госномер) || x.Госномер.Trim() == номер));
            }
            return найдена;
        }

        internal bool IsUnmappedCar(Машина x) =>
            !идыМашин.Contains(x.Ид) && !маш.ContainsValue(x.Ид);

        /// <summary>
        /// A null id stays null, and a mapped id wins. Next, the package's car deletions are
        /// searched for a local match. If nothing matches, the incoming id is returned unchanged.
        /// </summary>
        internal Guid? ResolveCarId(Guid? там)
        {
            if (!там.HasValue)
                return null;
            var р = там.Value;
            var свой = MapId(маш, р);
            if (свой.HasValue)
                return свой.Value;
            var удаление = пакет.УдаленияМашин?.FirstOrDefault(x => x.Ид == р);
            var найденный = удаление == null ? null : FindCar(удаление)?.Ид;
            return найденный ?? р;
        }

        /// <summary>
        /// Falls back to the first unmapped pet with the same name and Вид, but only when the
        /// package gave a name and no row with this id exists.
        /// </summary>
        internal Питомец? FindPet(УдалениеП у)
        {
            var свой = база.Питомцы.FirstOrDefault(x => x.Ид == у.Ид);
            if (свой != null || у.Название == null || ExistsById(база.Питомцы, у.Ид))
                return свой;
            return база.Питомцы.Where(x => x.Название == у.Название && x.Вид == у.Вид).AsEnumerable()
                .FirstOrDefault(x => !идыПитомцев.Contains(x.Ид) && !пит.ContainsValue(x.Ид));
        }

        internal Guid? ResolvePetId(Guid? там)
        {
            if (!там.HasValue)
                return null;
            var р = там.Value;
            var свой = MapId(пит, р);
            if (свой.HasValue)
                return свой.Value;
            var удаление = пакет.УдаленияПитомцев?.FirstOrDefault(x => x.Ид == р);
            var найденный = удаление == null ? null : FindPet(удаление)?.Ид;
            return найденный ?? р;
        }

        /// <summary>
        /// The fallback requires the role's enum name to equal the deletion's Вид string.
        /// </summary>
        internal ЧеловекСемьи? FindPerson(УдалениеП у)
        {
            var свой = база.ЛюдиСемьи.FirstOrDefault(x => x.Ид == у.Ид);
            if (свой != null || у.Название == null || ExistsById(база.ЛюдиСемьи, у.Ид))
                return свой;
            return база.ЛюдиСемьи.Where(x => x.Название == у.Название).AsEnumerable()
                .FirstOrDefault(x => x.Роль.ToString() == у.Вид && !идыЛюдей.Contains(x.Ид) && !люд.ContainsValue(x.Ид));
        }

        internal Guid? ResolvePersonId(Guid? там)
        {
            if (!там.HasValue)
                return null;
            var р = там.Value;
            var свой = MapId(люд, р);
            if (свой.HasValue)
                return свой.Value;
            var удаление = пакет.УдаленияЛюдей?.FirstOrDefault(x => x.Ид == р);
            var найденный = удаление == null ? null : FindPerson(удаление)?.Ид;
            return найденный ?? р;
        }

        /// <summary>
        /// The parent person is resolved first, so an occupation can match only under the local
        /// person that the incoming person maps to. With no resolvable parent, the result is the
        /// null id lookup.
        /// </summary>
        internal ЗанятиеСемьи? FindOccupation(УдалениеП у)
        {
            var своё = база.ЗанятияСемьи.FirstOrDefault(x => x.Ид == у.Ид);
            if (своё != null || у.Название == null || ExistsById(база.ЗанятияСемьи, у.Ид))
                return своё;

            var человекИд = ResolvePersonId(у.Родитель);
            if (!человекИд.HasValue)
                return своё;
            var человек = человекИд.Value;

            return база.ЗанятияСемьи.Where(x => x.ЧеловекИд == человек && x.Название == у.Название).AsEnumerable()
                .FirstOrDefault(x => !идыЗанятийСемьи.Contains(x.Ид) && !зан.ContainsValue(x.Ид));
        }
    }
}
