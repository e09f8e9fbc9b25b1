/*
 * Holds the shared state for moving an old database into the new one and the helpers that rebuild
 * accounts, articles, client groups and debt lookups from it. Most methods read maps from old ids
 * to new ones and add to them, so later calls see what earlier calls created. ImportAccount and
 * ImportArticleTree recurse down the old trees and create parents before children, while
 * GetOrCreateClientGroup recurses upward and creates ancestors first. The unit maps, digit counts
 * and record counters must be filled before these methods run, because they read them without
 * checking.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Импорт;

public static partial class ИмпортСтаройБазы
{
    private sealed partial class ImportContext
    {
    public string ключ;
    public bool комментарийВМесто;
    /// <summary>
    /// Caches place names already turned into places, so each cleaned name is created only once.
    /// </summary>
    public System.Collections.Generic.Dictionary<string,System.Guid> местоПоИмени;
    public СлужбаСправочников справочники;
    public ОтчётИмпорта отчёт;
    public СтараяЕдиница базоваяСтарая;
    public СтараяБаза старая;
    /// <summary>
    /// Old account ids that have records of their own; such an account keeps its own unit and, as a
    /// group, gets an inner same-named account.
    /// </summary>
    public System.Collections.Generic.HashSet<long> счетаСЗаписями;
    /// <summary>
    /// Maps old unit ids to new ones; callers fall back to базоваяИд when a unit is missing.
    /// </summary>
    public System.Collections.Generic.Dictionary<long,System.Guid> единицаПоСтарой;
    public System.Guid базоваяИд;
    public System.DateOnly датаОстатка;
    public СлужбаКурсов курсы;
    /// <summary>
    /// Digit count per new unit for minor-unit conversion; the indexer throws KeyNotFoundException
    /// for a unit that is not listed.
    /// </summary>
    public System.Collections.Generic.Dictionary<System.Guid,int> знаковПоЕдинице;
    public bool дозагрузка;
    public КонтекстБазы база;
    public System.Collections.Generic.Dictionary<long,System.Guid> счётПоСтарому;
    public System.Collections.Generic.Dictionary<System.Guid,System.Guid> единицаСчёта;
    public СлужбаСчетов счета;
    public System.Collections.Generic.HashSet<long> корниСчетов;
    /// <summary>
    /// IsChildOfFirstRoot reads element 0, so this list must not be empty when it is called.
    /// </summary>
    public System.Collections.Generic.List<СтарыйСчёт> корниС;
    public System.Collections.Generic.Dictionary<long,СтараяСтатья> статьяПоСтарой;
    public System.Collections.Generic.Dictionary<long,int> доходныхЗаписей;
    public System.Collections.Generic.Dictionary<long,int> расходныхЗаписей;
    public System.Collections.Generic.Dictionary<long,double> доходныхСумм;
    public System.Collections.Generic.Dictionary<long,double> расходныхСумм;
    public System.Collections.Generic.HashSet<long> корниСтатей;
    /// <summary>
    /// One entry per old article and type; Guid.Empty marks a failed creation so it is not retried.
    /// </summary>
    public System.Collections.Generic.Dictionary<(long СтараяИд, ТипСтатьи Тип), Guid> новаяСтатья;
    /// <summary>
    /// Old articles whose children are placed as if the wrapper did not exist.
    /// </summary>
    public System.Collections.Generic.HashSet<long> обёртки;
    public СлужбаСтатей статьи;
    public System.Collections.Generic.HashSet<long> перевода;
    /// <summary>
    /// Names of income-flagged articles that were typed as expense, capped at five by
    /// ImportArticleTree.
    /// </summary>
    public System.Collections.Generic.List<string> перевесилиДеньги;
    public СтарыйКлиент системнаяПапка;
    public System.Collections.Generic.Dictionary<long,СтарыйКлиент> папкиКлиентов;
    /// <summary>
    /// Group per client folder; a null value is cached too, so a failed folder is not retried.
    /// </summary>
    public System.Collections.Generic.Dictionary<long,System.Guid?> группаПапки;
    public System.Collections.Generic.Dictionary<long,int> долговыхПо;
    public System.Collections.Generic.Dictionary<long,int> обычныхПо;
    public System.Collections.Generic.HashSet<long> папкиПроектов;
    public System.Collections.Generic.Dictionary<long,System.Guid> проектПоСтарому;
    public System.Collections.Generic.Dictionary<long,СтарыйДолгИлиПроект> долги;
    public System.Collections.Generic.Dictionary<(long ДолгИд, System.Guid Единица), Guid> долгПоВалюте;
    public System.Collections.Generic.Dictionary<long,System.Guid> долгПоСтарому;
    public СлужбаПроектов проекты;
    public System.Collections.Generic.List<System.Guid> закрытьПроекты;
    public System.Collections.Generic.Dictionary<long,System.Collections.Generic.Dictionary<System.Guid,int>> валютыДолга;
    public System.Collections.Generic.Dictionary<System.Guid,string> кодЕдиницы;
    public System.Collections.Generic.List<System.Guid> архивироватьДолги;
    public System.Collections.Generic.List<System.Guid> запланированные;
    public System.Collections.Generic.HashSet<System.Guid> запланированныеМножество;
    public СлужбаОпераций операции;
        public System.Func<СтараяЕдиница, bool> unitPredicate;
        public System.Func<СтараяСтатья, bool> articlePredicate;
        public System.Func<СтарыйДолгИлиПроект, bool> debtPredicate;
        public System.Func<System.Guid, bool> guidPredicate;
        public System.Func<OperationSum<System.Guid, long>, bool> pairPredicate;

    internal bool HasKeyPrefix(
        string м) => м.StartsWith(ключ, StringComparison.Ordinal);

    /// <summary>
    /// Returns null when the option is off, when cleaning leaves nothing, or when creation fails; a
    /// failure is not cached, so the same name is tried again next time.
    /// </summary>
    internal Guid? GetOrCreatePlace(
        string комментарий)
        {
            var место = комментарийВМесто ? Почистить(комментарий) : null;
            if (место is null) return null;
            if (местоПоИмени.TryGetValue(место, out var готово)) return готово;
            var итог = справочники.СоздатьМагазин(место, null, null);
            if (!итог.Удалось) return null;
            местоПоИмени[место] = итог.Запись!.Value;
            отчёт.МестЗаведено++;
            return итог.Запись;
        }

    /// <summary>
    /// When базоваяСтарая is null the comparison is against null, so every unit counts as non-base.
    /// </summary>
    internal bool IsNotBaseUnit(
        СтараяЕдиница е) => е.Ид != базоваяСтарая?.Ид;

    /// <summary>
    /// Yields lazily and depth-first: first the account's own unit if it needs one, then the units
    /// of all descendants in old order; duplicates are left for the caller to remove.
    /// </summary>
    internal IEnumerable<Guid> GetAccountUnits(
        СтарыйСчёт с)
        {
            // валюта самого счёта — если он лист, или у него свои записи или остаток; затем валюты вложенных
            var своя = с.ЕдиницаИд;
            var дети = старая.Счета.Where(x => x.РодительИд == с.Ид);
            // The && pair binds first: a childless non-folder needs its unit, and so does any
            // account with records or a balance above the 1e-9 noise threshold.
            var нужен = !дети.Any() && !с.Папка || счетаСЗаписями.Contains(с.Ид) || Math.Abs(с.НачальныйОстаток) > 1e-9;
            if (нужен)
                yield return единицаПоСтарой.GetValueOrDefault(своя, базоваяИд);
            foreach (var дитя in старая.Счета.Where(x => x.РодительИд == с.Ид))
            foreach (var един in GetAccountUnits(дитя)) yield return един;
        }

    /// <summary>
    /// Creates one old account and, recursively, its children under the new id; on skip the whole
    /// subtree stays unmapped in счётПоСтарому.
    /// </summary>
    internal void ImportAccount(
        СтарыйСчёт с,
        Guid? родитель)
        {
            var едИд = единицаПоСтарой.GetValueOrDefault(с.ЕдиницаИд, базоваяИд);
            long остаток = 0;
            if (Math.Abs(с.НачальныйОстаток) > 1e-9)
            {
                // начальный остаток переводится из его валюты в валюту счёта
                var остатокЕд = единицаПоСтарой.GetValueOrDefault(с.ЕдиницаОстаткаИд, едИд);
                // The balance is converted at датаОстатка from its own unit to the account's unit,
                // then stored in minor units using the account unit's digit count.
                остаток = ВМинорных(Перевести((decimal)с.НачальныйОстаток, остатокЕд, едИд, датаОстатка, курсы, отчёт), знаковПоЕдинице[едИд]);
            }
            // Children are created in old display order, then by name, which decides which
            // duplicate gets the numbered name.
            var дети = старая.Счета.Where(x => x.РодительИд == с.Ид).OrderBy(x => x.Порядок).ThenBy(x => x.Название).ToList();
            // счёт становится группой, если он папка или в нём уже есть счета
            var папка = с.Папка || дети.Count > 0;
            // Валюта группы — общая валюта её счетов; если валюты разные, группа ведётся в валюте базы.
            var едГруппы = едИд;
            if (папка)
            {
                var валюты = GetAccountUnits(с).Distinct().ToList();
                // Example: children in USD only give USD; no units give the account's own unit;
                // USD and EUR give the base unit.
                едГруппы = валюты.Count == 1 ? валюты[0] : валюты.Count == 0 ? едИд : базоваяИд;
            }

            // дозагрузка: повтор не создаёт дубликат, а узнаёт уже перенесённое
            if (дозагрузка)
            {
                // On a re-run an account is matched only by parent and plain name, so a copy
                // created earlier with a "(2)" suffix is not found here.
                var было = база.Счета.AsNoTracking().FirstOrDefault(x => x.РодительИд == родитель && x.Название == Имя(с.Название, "Счёт"));
                if (было is not null)
                {
                    счётПоСтарому[с.Ид] = было.Ид;
                    единицаСчёта[было.Ид] = было.ЕдиницаИд;
                    // For a group with its own records or balance, the inner same-named account is
                    // looked up so records map to it, not to the group.
                    var внутри = папка && (счетаСЗаписями.Contains(с.Ид) || остаток != 0)
                        ? база.Счета.AsNoTracking().FirstOrDefault(x => x.РодительИд == было.Ид && x.Название == Имя(с.Название, "Счёт"))
                        : null;
                    if (внутри is not null) { счётПоСтарому[с.Ид] = внутри.Ид; единицаСчёта[внутри.Ид] = внутри.ЕдиницаИд; }
                    // Children are still walked so their old ids get mapped; nothing is created or
                    // archived for the matched account itself.
                    foreach (var дитя in дети) ImportAccount(дитя, было.Ид);
                    return;
                }
            }
            // A group gets a zero balance; its balance goes to the inner account below.
            var итог = счета.Создать(Имя(с.Название, "Счёт"), едГруппы, ВидСчёта.Деньги, родитель,
                папка ? 0 : остаток, датаОстатка: датаОстатка, этоГруппа: папка);

            {var попытка = 2; while (!итог.Удалось && итог.Возражения.Any(в => в.Текст.Contains("уже есть")) && попытка <= 20)
            {
                // Retries only on an "already exists" objection, with names like "Name (2)" up to
                // "Name (20)", then gives up.
                итог = счета.Создать($"{Имя(с.Название, "Счёт")} ({попытка})", едГруппы, ВидСчёта.Деньги, родитель,
                    папка ? 0 : остаток, датаОстатка: датаОстатка, этоГруппа: папка);
                if (итог.Удалось)
                    отчёт.Предупреждения.Add($"Счёт «{с.Название}» встречался рядом дважды — второй назван «{Имя(с.Название, "Счёт")} ({попытка})»; если это один и тот же счёт, их можно объединить.");
                попытка++;}}
            if (!итог.Удалось) { отчёт.Пропущено.Add($"Счёт «{с.Название}»: {Текст(итог)}"); return; }
            var ид = итог.Запись!.Value;
            if (папка) отчёт.ГруппСчетов++; else отчёт.Счетов++;

            // собственные записи и остаток группы ложатся на одноимённый счёт внутри неё
            if (папка && (счетаСЗаписями.Contains(с.Ид) || остаток != 0))
            {
                // The inner account uses the account's own unit, which may differ from the group's
                // unit chosen above.
                var свой = счета.Создать(Имя(с.Название, "Счёт"), едИд, ВидСчёта.Деньги, ид, остаток, датаОстатка: датаОстатка);
                if (свой.Удалось)
                {
                    счётПоСтарому[с.Ид] = свой.Запись!.Value; единицаСчёта[свой.Запись!.Value] = едИд;
                    отчёт.Счетов++;
                    отчёт.Предупреждения.Add($"Счёт «{с.Название}» содержал другие счета — стал группой, его собственные записи лежат на одноимённом счёте внутри.{(едГруппы != едИд ? " Внутри счета в разных валютах — итог группы считается в основной валюте базы, «" + с.Название + "» внутри — в своей." : string.Empty)}");
                }
                else отчёт.Пропущено.Add($"Счёт «{с.Название}» (внутри одноимённой группы): {Текст(свой)}");
            }
            else { счётПоСтарому[с.Ид] = ид; единицаСчёта[ид] = едГруппы; }
            // Only non-group accounts are archived, so a hidden group keeps its children visible.
            if (с.Скрыт && !папка) счета.Архивировать(ид, true);
            foreach (var дитя in дети) ImportAccount(дитя, ид);
        }

    internal bool IsAccountRoot(
        СтарыйСчёт с) => корниСчетов.Contains(с.Ид);

    internal bool IsChildOfFirstRoot(
        СтарыйСчёт с) => с.РодительИд == корниС[0].Ид;

    /// <summary>
    /// Starts from the parent, so the article itself is never tested; the visited set stops the
    /// walk on a parent cycle.
    /// </summary>
    internal bool IsUnderIncomeRoot(
        СтараяСтатья с)
    {
        // лежит ли статья внутри ветки «Доходы», стоящей прямо под корнем
        var а = с;
        var видено = new HashSet<long>();
        while (а.РодительИд is { } род && видено.Add(род) && статьяПоСтарой.TryGetValue(род, out var верх))
        {
            // Example: root R, then "Доходы", then Salary, then Bonus; from Bonus the check fails
            // at Salary, then succeeds at "Доходы", whose parent R has no parent.
            if (верх.РодительИд is { } б && статьяПоСтарой.TryGetValue(б, out var корень)
                && корень.РодительИд is null && верх.Название.Trim().Equals("Доходы", StringComparison.OrdinalIgnoreCase))
                return true;
            а = верх;
        }
        return false;
    }

    /// <summary>
    /// Unused articles are typed by position; used ones by larger sum, then by the income flag,
    /// then by record count, with a tie in counts giving Расход.
    /// </summary>
    internal ТипСтатьи GetArticleType(
        СтараяСтатья с)
        {
            var дох = доходныхЗаписей.GetValueOrDefault(с.Ид);
            var рас = расходныхЗаписей.GetValueOrDefault(с.Ид);

            if (дох == 0 && рас == 0) return IsUnderIncomeRoot(с) ? ТипСтатьи.Доход : ТипСтатьи.Расход;
            var сумДох = доходныхСумм.GetValueOrDefault(с.Ид);
            var сумРас = расходныхСумм.GetValueOrDefault(с.Ид);
            // Example: income 100.00 and expense 40.00 give Доход; sums within 0.005 are treated
            // as equal.
            if (Math.Abs(сумДох - сумРас) > 0.005) return сумДох > сумРас ? ТипСтатьи.Доход : ТипСтатьи.Расход;
            if (с.Доходная && дох > 0) return ТипСтатьи.Доход;
            return дох > рас ? ТипСтатьи.Доход : ТипСтатьи.Расход;
        }

    /// <summary>
    /// Recurses through every descendant, so a folder counts as used when any article below it has
    /// a record.
    /// </summary>
    internal bool HasRecordsOrChildren(
        СтараяСтатья с) => доходныхЗаписей.ContainsKey(с.Ид) || расходныхЗаписей.ContainsKey(с.Ид)
            || старая.Статьи.Where(x => x.РодительИд == с.Ид).Any(HasRecordsOrChildren);

    internal bool IsArticleRoot(
        СтараяСтатья с) => корниСтатей.Contains(с.Ид);

    /// <summary>
    /// The same old article may yield a separate new article for each type; the parent is created
    /// first with the same type.
    /// </summary>
    internal Guid? ImportArticle(
        long стараяИд,
        ТипСтатьи тип)
        {
            if (новаяСтатья.TryGetValue((стараяИд, тип), out var было)) return было == Guid.Empty ? null : было;
            if (!статьяПоСтарой.TryGetValue(стараяИд, out var с)) return null;
            Guid? родитель = null;
            // Under a wrapper the parent stays null, so the article is created at the top level.
            if (с.РодительИд is { } род && !обёртки.Contains(род)) родитель = ImportArticle(род, тип);
            var имя = Имя(с.Название.TrimEnd('!', ' '), "Статья");
            // An existing article with the same parent, type and trimmed name is reused, including
            // one created earlier in this run.
            var было2 = база.Статьи.AsNoTracking().FirstOrDefault(x => x.РодительИд == родитель && x.Тип == тип && x.Название == имя);
            if (было2 is not null)
                {
                    новаяСтатья[(стараяИд, тип)] = было2.Ид;
                    отчёт.Предупреждения.Add($"Статья «{имя}» встречается рядом дважды — записи обеих сложены в одну.");
                    return новаяСтатья[(стараяИд, тип)];
            }var итог = статьи.Создать(имя, тип, родитель, null, null, с.СуммаПоУмолчанию > 0 ? ВМинорных((decimal)с.СуммаПоУмолчанию, знаковПоЕдинице[базоваяИд]) : null);
            if (!итог.Удалось) { отчёт.Пропущено.Add($"Статья «{с.Название}»: {Текст(итог)}"); новаяСтатья[(стараяИд, тип)] = Guid.Empty; return null; }
            новаяСтатья[(стараяИд, тип)] = итог.Запись!.Value; отчёт.Статей++;
            return итог.Запись;
        }

    /// <summary>
    /// Walks articles ordered by old id; with a null branch id it takes the roots. Wrappers and
    /// folders are only descended into; a folder is created later only as the parent of an imported
    /// child.
    /// </summary>
    internal void ImportArticleTree(
        СтараяВетка ветка)
        {
            var дети = старая.Статьи.Where(x => x.РодительИд == ветка.Ид || ветка.Ид is null && корниСтатей.Contains(x.Ид)).OrderBy(x => x.Ид);
            foreach (var с in дети)
            {
                if (обёртки.Contains(с.Ид)) { ImportArticleTree(new СтараяВетка(с.Ид)); continue; }
                if (перевода.Contains(с.Ид)) continue;
                // A hidden article is kept when it or any descendant has records.
                if (с.Скрыта && !HasRecordsOrChildren(с)) continue;
                if (с.Папка) { ImportArticleTree(new СтараяВетка(с.Ид)); continue; }
                var тип = GetArticleType(с);
                // доходная в старой базе статья, ставшая расходной, попадает в отчёт (не больше пяти)
                if (с.Доходная && тип == ТипСтатьи.Расход && доходныхЗаписей.GetValueOrDefault(с.Ид) > 0 && перевесилиДеньги.Count < 5) перевесилиДеньги.Add(с.Название);
                ImportArticle(с.Ид, тип);
            }
        }

    /// <summary>
    /// Scans all keys, so a folder counts as unwrapped only if no type has an entry for it yet.
    /// </summary>
    internal bool IsUnwrappedFolder(
        СтараяСтатья с) => с.Папка && !обёртки.Contains(с.Ид) && !с.Скрыта && !новаяСтатья.Keys.Any(k => k.СтараяИд == с.Ид);

    /// <summary>
    /// Recursion creates the parent group first; a null parent, depth over 20, the system folder or
    /// an unknown folder all give null.
    /// </summary>
    internal Guid? GetOrCreateClientGroup(
        long? папкаИд,
        int глубина = 0)
        {
            // группы строятся вверх по папкам клиентов, не глубже 20 уровней; системная папка группой не становится
            if (папкаИд is not { } ид || глубина > 20 || папкаИд == системнаяПапка?.Ид
                || !папкиКлиентов.TryGetValue(ид, out var папка)) return null;

            if (группаПапки.TryGetValue(ид, out var готовая)) return готовая;
            var входИд = GetOrCreateClientGroup(папка.РодительИд, глубина + 1);
            var имяГруппы = Имя(папка.Название, "Группа");
            // Any contact with the same name is reused, whatever group it is in.
            var было = база.Контакты.AsNoTracking().FirstOrDefault(к => к.Название == имяГруппы)?.Ид;
            if (было is null)
            {
                // Created with the parent group from the upward recursion; on failure the null
                // result is cached below.
                var итог = справочники.СоздатьКонтакт(имяГруппы, ВидКонтакта.Человек, группаИд: входИд);
                if (итог.Удалось) { было = итог.Запись; отчёт.Контактов++; }
            }
            группаПапки[ид] = было;
            return было;
        }

    /// <summary>
    /// True for a non-folder item with a parent, ordinary records and no debt records.
    /// </summary>
    internal bool IsPlainDebt(
        СтарыйДолгИлиПроект x) => x.РодительИд is not null && !x.Папка && долговыхПо.GetValueOrDefault(x.Ид) == 0 && обычныхПо.GetValueOrDefault(x.Ид) > 0;

    /// <summary>
    /// True for a project, for anything with ordinary records, or for an item without debt records
    /// whose parent is in папкиПроектов.
    /// </summary>
    internal bool IsDebtProjectFolder(
        СтарыйДолгИлиПроект д) => д.ЭтоПроект || обычныхПо.GetValueOrDefault(д.Ид) > 0
            || долговыхПо.GetValueOrDefault(д.Ид) == 0 && д.РодительИд is { } родитель && папкиПроектов.Contains(родитель);

    /// <summary>
    /// Example: an item with 2 debt and 3 ordinary records passes both this and
    /// IsDebtProjectFolder.
    /// </summary>
    internal bool IsOrdinaryDebt(
        СтарыйДолгИлиПроект д) => !д.ЭтоПроект && (долговыхПо.GetValueOrDefault(д.Ид) > 0 || !IsDebtProjectFolder(д));

    /// <summary>
    /// A folder is tested through its children recursively; a leaf is tested with
    /// IsDebtProjectFolder.
    /// </summary>
    internal bool HasDebtDescendant(
        СтарыйДолгИлиПроект д) => д.Папка ? старая.ДолгиИПроекты.Where(x => x.РодительИд == д.Ид).Any(HasDebtDescendant) : IsDebtProjectFolder(д);

    internal bool HasOrdinaryDescendant(
        СтарыйДолгИлиПроект д) => д.Папка ? старая.ДолгиИПроекты.Where(x => x.РодительИд == д.Ид).Any(HasOrdinaryDescendant) : IsOrdinaryDebt(д);

    /// <summary>
    /// Returns the nearest project among the item and its ancestors; the walk stops when an id is
    /// missing from долги.
    /// </summary>
    internal Guid? FindProjectId(
        long долгИд)
        {
            // проект ищется вверх по родителям долга
            long? тек = долгИд;
            while (тек is { } ид)
            {
                if (проектПоСтарому.TryGetValue(ид, out var проект)) return проект;
                тек = долги.GetValueOrDefault(ид)?.РодительИд;
            }
            return null;
        }

    /// <summary>
    /// Prefers the debt created for the money account's unit, then the single debt for the old id,
    /// else null.
    /// </summary>
    internal Guid? FindDebtByCurrency(
        long долгИд,
        Guid счётДенег) => единицаСчёта.TryGetValue(счётДенег, out var един) && долгПоВалюте.TryGetValue((долгИд, един), out var есть)
            ? есть : долгПоСтарому.TryGetValue(долгИд, out var для) ? для : null;
    }
}
