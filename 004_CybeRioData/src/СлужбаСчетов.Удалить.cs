/*
 * Deletes an account only after checks that can refuse with a readable reason, and builds messages
 * and archive names for account-name clashes. Удалить first refuses when the account is missing,
 * has child accounts, is held elsewhere or still has records. Only then does it clear dependent
 * rows in a fixed order inside one transaction and save once. Every step goes through the shared
 * dbContext, so a failed save also clears its change tracker.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace CybeRio.Data
{
    /// <summary>Счета: удаление со сценарием (пока по счёту есть записи или его держат другие — отказ с понятным сообщением, где засел), проверка имени.</summary>
    public sealed partial class СлужбаСчетов
    {
        /// <summary>Удалить счёт одним действием — со сценарием.
        /// Нельзя: если остались вложенные счета; если счёт держит кто-то другой; если по счёту остались записи (начальный остаток, подтверждённые или плановые).
        /// Иначе в одной транзакции: снимаем плановые ожидания его правил, открепляем прочие операции от этих правил, удаляем правила, параметр кредита, сверки и вложения счёта,
        /// отвязываем от счёта людей семьи и сроки, и только потом удаляем сам счёт.</summary>
        public ИтогЗаписи Удалить(Guid ид)
        {
            Счёт? счёт = dbContext.Счета.FirstOrDefault(с => с.Ид == ид);
            if (счёт == null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Счёт не найден."));
            // Child accounts are checked before anything else, so a parent account is never
            // deleted while it still has children.
            if (dbContext.Счета.Any(с => с.РодительИд == ид))
                return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Сначала уберите вложенные счета."));
            // A non-null result is the ready-made text of the refusal and is returned as it
            // stands.
            string? держит = КтоДержит(ид);
            if (держит != null) return ИтогЗаписи.Плохо(new Возражение(nameof(ид), держит));
            // Rules whose СтавкаСчётаИд is this account belong to it and are deleted together with
            // it.
            List<Guid> правила = dbContext.Повторения.Where(п => п.СтавкаСчётаИд == ид).Select(п => п.Ид).ToList();
            // Unconfirmed operations produced by those rules will be deleted along with the
            // account, so they must not block the deletion below.
            List<Guid> ожидания = dbContext.Операции.Where(о => о.ПовторениеИд != null && правила.Contains(о.ПовторениеИд!.Value) && !о.Подтверждена)
                .Select(о => о.Ид).ToList();
            // Movements on this account are joined to their operations, and the pending operations
            // above are excluded. Distinct makes an operation with several movements on this
            // account count once.
            var записиПоСчёту = (from д in dbContext.Движения join о in dbContext.Операции on д.ОперацияИд equals о.Ид
                                 where д.СчётИд == ид && !ожидания.Contains(о.Ид)
                                 select new { о.Ид, о.Дата, о.Вид, о.Подтверждена }).Distinct().ToList();
            if (записиПоСчёту.Count > 0)
            {
                // At most one opening balance is named. The counts below leave it out so that it
                // is not counted twice.
                var остаток = записиПоСчёту.FirstOrDefault(м => м.Вид == ВидОперации.НачальныйОстаток);
                var плановые = записиПоСчёту.Count(м => !м.Подтверждена && м.Вид != ВидОперации.НачальныйОстаток);
                var подтверждённые = записиПоСчёту.Count(м => м.Подтверждена && м.Вид != ВидОперации.НачальныйОстаток);
                var части = new List<string>();
                if (остаток != null) части.Add("начальный остаток на " + остаток.Дата.ToString("dd.MM.yyyy") + " (правится в карточке счёта)");
                if (подтверждённые > 0) части.Add(подтверждённые + " " + Склонить(подтверждённые, "запись", "записи", "записей"));
                if (плановые > 0) части.Add(плановые + " " + Склонить(плановые, "плановая", "плановые", "плановых") + " (в «Запланировано»)");
                var даты = записиПоСчёту.Select(м => м.Дата).ToList();
                // If every date is the same, one date is shown; otherwise the range runs from the
                // earliest to the latest date, for example "с 01.02.2024 по 15.03.2024".
                var итог = даты.Min() == даты.Max() ? даты.Min().ToString("dd.MM.yyyy") : "с " + даты.Min().ToString("dd.MM.yyyy") + " по " + даты.Max().ToString("dd.MM.yyyy");
                return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "По счёту остались записи: " + string.Join(", ", части)
                    + " — " + итог + ". Удалите их — или уберите счёт в архив."));
            }
            // A transaction is opened only when none is already active. Inside a caller's
            // transaction, транз is null, so commit and rollback are left to the caller.
            IDbContextTransaction? транз = dbContext.Database.CurrentTransaction == null ? dbContext.Database.BeginTransaction() : null;
            try
            {
                // Pending operations go first, through the operations service. Operations of these
                // rules that remain are unlinked next, so that no operation still points to a rule
                // when the rule is removed.
                var службаОпераций = new СлужбаОпераций(dbContext);                      // сначала плановые ожидания
                foreach (Guid б in ожидания) службаОпераций.Удалить(б);
                foreach (Операция операция in dbContext.Операции.Where(о => о.ПовторениеИд != null && правила.Contains(о.ПовторениеИд!.Value)).ToList())
                { операция.ПовторениеИд = null; операция.ДатаПовторения = null; }
                foreach (Повторение обработчик in dbContext.Повторения.Where(п => п.СтавкаСчётаИд == ид).ToList())
                    dbContext.Повторения.Remove(обработчик);
                // The credit parameter is stored in settings under a key derived from the account
                // id.
                string ключДоговора = ПараметрыКредитов.Ключ(ид);                        // свой параметр кредита
                dbContext.Настройки.RemoveRange(dbContext.Настройки.Where(н => н.Ключ == ключДоговора));
                // Movements of this account still in the change tracker are detached, so
                // SaveChanges writes nothing for them.
                foreach (var след in dbContext.ChangeTracker.Entries<ДвижениеПоСчёту>().Where(д => д.Entity.СчётИд == ид).ToList())
                    след.State = EntityState.Detached;
                dbContext.Сверки.RemoveRange(dbContext.Сверки.Where(с => с.СчётИд == ид));
                foreach (Вложение вложение in dbContext.Вложения.Where(в => в.СчётИд == ид).ToList())
                {                                                                       // свои вложения счёта — вместе с их данными
                    // Attachment data shares its Ид with the attachment, so both are removed
                    // together.
                    dbContext.ДанныеВложений.RemoveRange(dbContext.ДанныеВложений.Where(д => д.Ид == вложение.Ид));
                    dbContext.Вложения.Remove(вложение);
                }
                // A person can reference the account through two fields, and each field is cleared
                // on its own.
                foreach (ЧеловекСемьи человек in dbContext.ЛюдиСемьи.Where(ч => ч.СчётИд == ид || ч.КотёлИд == ид).ToList())
                {
                    if (человек.СчётИд == ид) человек.СчётИд = null;
                    if (человек.КотёлИд == ид) человек.КотёлИд = null;
                }
                foreach (Срок срок in dbContext.Сроки.Where(с => с.СчётИд == ид).ToList())
                    срок.СчётИд = null;                                                    // сроки остаются — без счёта
                dbContext.Счета.Remove(счёт);
                // One SaveChanges writes all the steps above, so either all of them are stored or
                // none are.
                dbContext.SaveChanges();
                транз?.Commit();
                return ИтогЗаписи.Хорошо(ид);
            }
            catch (DbUpdateException ошибка)
            {
                транз?.Rollback();
                // Rollback happens only for a transaction opened here. The tracker is still
                // cleared, so later calls do not resend these changes.
                dbContext.ChangeTracker.Clear();                                         // несохранённые изменения не должны остаться в контексте
                // The inner exception's message is preferred when there is one, because it usually
                // carries the database's reason.
                return ИтогЗаписи.Плохо(new Возражение(nameof(ид), "Счёт удалить не получилось, в базе ничего не изменилось: " + (ошибка.InnerException ?? ошибка).Message + " Счёт можно отправить в архив."));
            }
            finally
            {
                транз?.Dispose();
            }
        }

        /// <summary>
        /// Only the wording is chosen: the archive hint is added when an archived account under the
        /// same parent, other than кроме, has this name.
        /// </summary>
        private string ИмяЗанятоСловами(string название, Guid? родительИд, Guid? кроме, string где)
        {
            if (!dbContext.Счета.Any(с => с.РодительИд == родительИд && с.Название == название && (кроме == null || с.Ид != кроме) && с.Архивный))
                return где + " уже есть счёт «" + название + "».";
            return где + " уже есть счёт «" + название + "» — он в архиве (в разделе «Счета» галка «Показывать архивные»)."
                + " Верните его из архива или назовите этот иначе.";
        }

        /// <summary>Имя занято только счетами В АРХИВЕ.</summary>
        public bool ЗанятоАрхивным(string название, Guid? родительИд, Guid? кроме = null)
        {
            // A null name becomes empty and is trimmed, so it is compared the way it would be
            // stored.
            название = (название ?? string.Empty).Trim();
            var архивные = dbContext.Счета.Where(с => с.РодительИд == родительИд && с.Название == название && (кроме == null || с.Ид != кроме))
                .Select(с => с.Архивный).ToList();
            // This is true only when at least one account matches and every match is archived.
            // With no match, or with any active match, it is false.
            return архивные.Count > 0 && архивные.All(архивный => архивный);
        }

        /// <summary>Свободное имя для архивного счёта: «(архив)», «(архив 2)», … среди счетов того же родителя.</summary>
        public string ИмяДляАрхивного(string название, Guid? родительИд)
        {
            // For "Карта" the method tries "Карта (архив)", then "Карта (архив 2)", "Карта (архив
            // 3)" and so on, until ИмяЗанято returns false.
            название = (название ?? string.Empty).Trim();
            string взятое = название + " (архив)";
            for (int номер = 2; ИмяЗанято(взятое, родительИд, null); номер++)
                взятое = $"{название} (архив {номер})";
            return взятое;
        }
    }
}
