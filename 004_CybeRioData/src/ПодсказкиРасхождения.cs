/*
 * Builds a ranked list of hints that explain why an account's balance at reconciliation differs
 * from the bank by a given amount. Период sets the start of the look-back window from the previous
 * reconciliation. Найти uses that window to load this account's operations, same-amount operations
 * on other accounts and a year of expense history per place, then fetches display names in bulk.
 * Hints come from fixed passes, each with a weight from 0 to 7. An operation gets at most one
 * hint, from the first pass that names it, and the result is sorted by weight, then newest date,
 * and cut to наибольше.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Подсказки, почему остаток при сверке счёта расходится с банком.</summary>
public sealed class ПодсказкиРасхождения
{
    /// <summary>Сколько дней назад смотреть, если прошлой сверки нет или она слишком старая.</summary>
    public const int ДнейБезСверки = 62;

    /// <summary>Сколько подсказок выдаётся по умолчанию.</summary>
    public const int Наибольше = 5;

    /// <summary>Сколько раз за год место должно оплачиваться с другого счёта, чтобы об этом подсказать.</summary>
    public const int ОбычноСДругого = 4;

    /// <summary>Сверка старше стольких дней не берётся за начало периода.</summary>
    public const int ДнейДавности = 366;

    /// <summary>
    /// Used by every query in Найти. The queries use AsNoTracking, so nothing read here is tracked
    /// or changed.
    /// </summary>
    private readonly КонтекстБазы _база;

    public ПодсказкиРасхождения(КонтекстБазы база)
    {
        _база = база;
    }

    /// <summary>С какого дня смотреть записи, предыдущая сверка и дата сверки, отброшенной как слишком старая.</summary>
    public static (DateOnly С, Сверка? Предыдущая, DateOnly? Пропала) Период(
        КонтекстБазы база, Guid счётИд, DateOnly день)
    {
        // Takes the latest reconciliation strictly before the day. When several share that date,
        // the one with the newest РевизияUtc wins.
        Сверка? предыдущая = база.Сверки.AsNoTracking()
            .Where(с => с.СчётИд == счётИд && с.Дата < день)
            .OrderByDescending(с => с.Дата)
            .ThenByDescending(с => с.РевизияUtc)
            .FirstOrDefault();

        // A previous reconciliation more than 366 days old is dropped as a start point. For
        // example, one 400 days back gives a start 62 days before the day, Предыдущая null, and
        // its date returned in Пропала.
        if (предыдущая is not null && предыдущая.Дата < день.AddDays(-ДнейДавности))
            return (день.AddDays(-ДнейБезСверки), null, предыдущая.Дата);

        // With a usable previous reconciliation, the window starts the day after it, so records on
        // its own date are left out. With none, it starts 62 days back.
        return предыдущая is null
            ? (день.AddDays(-ДнейБезСверки), null, null)
            : (предыдущая.Дата.AddDays(1), предыдущая, null);
    }

    /// <summary>Подсказки по расхождению на день сверки, самые вероятные первыми.</summary>
    public List<ПодсказкаРасхождения> Найти(Guid счётИд, DateOnly день, long разница,
        int знаков, string символ, int наибольше = Наибольше)
    {
        // A zero difference gets no hints.
        if (разница == 0)
            return [];

        // Selected as Guid? so that a missing account yields null rather than an empty Guid. That
        // null leads to the empty result just below.
        Guid? единицаИд = _база.Счета.AsNoTracking()
            .Where(с => с.Ид == счётИд).Select(с => (Guid?)с.ЕдиницаИд).FirstOrDefault();
        if (единицаИд is null)
            return [];

        (DateOnly начало, _, _) = Период(_база, счётИд, день);
        // The window runs 31 days past the reconciliation day, so the weight-4 pass can find
        // confirmed records dated after it.
        DateOnly конецПосле = день.AddDays(31);

        // One operation may have several movements on this account. Rows are grouped by operation
        // id in memory and their amounts summed, so each operation appears once with its net
        // effect. Revaluations and operations whose net is zero are then dropped.
        List<Запись_> находки =
        [
            .. _база.Движения.AsNoTracking()
                .Join(_база.Операции.AsNoTracking(),
                    д => д.ОперацияИд, о => о.Ид,
                    (д, о) => new { д, о })
                .Where(h => h.д.СчётИд == счётИд
                    && h.о.Дата >= начало && h.о.Дата <= конецПосле)
                .Select(h => new
                {
                    h.о.Ид, h.о.Дата, h.о.Подтверждена, h.о.Вид, h.о.МагазинИд, h.о.КонтактИд,
                    h.о.Примечание, h.о.ОтпечатокИмпорта, h.д.Сумма
                })
                .ToList()
                .GroupBy(з => з.Ид)
                .Select(г => new Запись_(
                    г.Key, г.First().Дата, г.First().Подтверждена, г.First().Вид, г.First().МагазинИд,
                    г.First().КонтактИд, г.First().Примечание, г.First().ОтпечатокИмпорта, г.Sum(з => з.Сумма)))
                .Where(з => з.Вид != ВидОперации.Переоценка && з.Сумма != 0)
        ];

        // Only confirmed records dated on or before the day count toward the balance being
        // reconciled, and most passes work on these.
        List<Запись_> свои = [.. находки.Where(з => з.Подтверждена && з.Дата <= день)];
        // Holds ids of every operation touching this account in the extended window, including
        // unconfirmed and later ones. Any such operation is kept out of the other-account
        // candidates.
        HashSet<Guid> свойИд = [.. находки.Select(з => з.Ид)];

        // Finds confirmed income or expense movements on other accounts in the same unit whose
        // amount equals разница exactly, within the window and up to the day. Excluding this
        // account's operations happens in memory after ToList.
        var чужие = _база.Движения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(),
                д => д.ОперацияИд, о => о.Ид,
                (д, о) => new { д, о })
            .Where(h => h.д.СчётИд != счётИд && h.д.ЕдиницаИд == единицаИд
                && h.д.Сумма == разница && h.о.Подтверждена
                && h.о.Дата >= начало && h.о.Дата <= день
                && (h.о.Вид == ВидОперации.Доход || h.о.Вид == ВидОперации.Расход))
            .Select(h => new
            {
                h.о.Ид, h.о.Дата, h.о.Вид, h.о.МагазинИд, h.о.КонтактИд,
                h.о.Примечание, h.о.ОтпечатокИмпорта, h.д.Сумма, h.д.СчётИд
            })
            .ToList()
            .Where(з => !свойИд.Contains(з.Ид))
            .ToList();

        // These are places seen in this account's counted records. Only these places get a year of
        // payment history.
        List<Guid> местаПериода =
        [
            .. свои.Where(з => з.МагазинИд is not null)
                .Select(з => з.МагазинИд!.Value).Distinct()
        ];
        DateOnly годНазад = день.AddDays(-365);

        // No places means no history query. Distinct on (place, operation, account) counts an
        // operation once per account even if it has several movements there.
        List<(Guid Место, Guid Ид, Guid СчётИд)> хождения = местаПериода.Count == 0 ? []
        :
        [
            .. _база.Движения.AsNoTracking()
                .Join(_база.Операции.AsNoTracking(),
                    д => д.ОперацияИд, о => о.Ид,
                    (д, о) => new { д, о })
                .Where(h => h.о.МагазинИд != null && местаПериода.Contains(h.о.МагазинИд.Value)
                    && h.о.Подтверждена && h.о.Вид == ВидОперации.Расход
                    && h.о.Дата >= годНазад && h.о.Дата <= день)
                .Select(h => new { Место = h.о.МагазинИд!.Value, h.о.Ид, h.д.СчётИд })
                .Distinct()
                .AsEnumerable()
                .Select(з => (з.Место, з.Ид, з.СчётИд))
        ];

        List<Guid> всеИды =
        [
            .. находки.Select(з => з.Ид),
            .. чужие.Select(з => з.Ид),
        ];
        List<Guid> местаИды =
        [
            .. находки.OfType<Запись_>().Select(з => з.МагазинИд)
                .Concat(чужие.Select(з => з.МагазинИд))
                .OfType<Guid>().Distinct()
        ];
        List<Guid> контактыИды =
        [
            .. находки.Select(з => з.КонтактИд)
                .Concat(чужие.Select(з => з.КонтактИд))
                .OfType<Guid>().Distinct()
        ];
        Dictionary<Guid, string> места = _база.Магазины.AsNoTracking()
            .Where(м => местаИды.Contains(м.Ид))
            .ToDictionary(м => м.Ид, м => м.Название);
        Dictionary<Guid, string> контакты = _база.Контакты.AsNoTracking()
            .Where(к => контактыИды.Contains(к.Ид))
            .ToDictionary(к => к.Ид, к => к.Название);
        // For each operation, the category name comes from its split with the largest absolute
        // amount.
        Dictionary<Guid, string> статьи = _база.Разбиения.AsNoTracking()
            .Join(_база.Статьи.AsNoTracking(),
                р => р.СтатьяИд, с => с.Ид,
                (р, с) => new { р, с })
            .Where(h => всеИды.Contains(h.р.ОперацияИд))
            .Select(h => new { h.р.ОперацияИд, h.р.Сумма, h.с.Название })
            .AsEnumerable()
            .GroupBy(p => p.ОперацияИд)
            .ToDictionary(
                г => г.Key,
                г => г.OrderByDescending(p => Math.Abs(p.Сумма)).First().Название);
        List<Guid> счетаИды =
        [
            .. чужие.Select(з => з.СчётИд)
                .Concat(хождения.Select(х => х.СчётИд))
                .Distinct()
        ];
        Dictionary<Guid, string> счета = _база.Счета.AsNoTracking()
            .Where(с => счетаИды.Contains(с.Ид))
            .ToDictionary(с => с.Ид, с => с.Название);

        // Collects hints with their weight and date for the final sort. названные holds operation
        // ids already hinted.
        List<(int Вес, DateOnly Дата, ПодсказкаРасхождения Подсказка)> найдено = [];
        HashSet<Guid> названные = [];

        // Picks a display name in a fixed order: place, contact, main category, note cut to 40
        // characters plus an ellipsis, and finally a word for the operation kind.
        string имя(Guid ид, ВидОперации вид, Guid? место, Guid? контакт, string? примечание)
        {
            if (место is Guid м && места.TryGetValue(м, out string? магазин))
                return магазин;
            if (контакт is Guid к && контакты.TryGetValue(к, out string? человек))
                return человек;
            if (статьи.TryGetValue(ид, out string? статья))
                return статья;
            if (!string.IsNullOrWhiteSpace(примечание))
                return примечание.Length > 40 ? примечание[..40] + "…" : примечание;
            return вид switch
            {
                ВидОперации.Перевод => "перевод",
                ВидОперации.Обмен => "обмен",
                ВидОперации.Доход => "доход",
                _ => "расход",
            };
        }

        // A second hint for the same operation is ignored. Since passes run in weight order, the
        // earlier, stronger hint is the one kept.
        void добавить(int вес, DateOnly дата, Guid ид, string текст)
        {
            if (названные.Add(ид))
                найдено.Add((вес, дата, new ПодсказкаРасхождения(текст, ид, Метка(вес))));
        }
        string ярлык(Запись_ з) => "«" + имя(
            з.Ид, з.Вид, з.МагазинИд, з.КонтактИд, з.Примечание) + "»";
        // Formats the absolute amount and appends the currency symbol only when it is non-empty.
        string прописью(long с) => Деньги.Показать(Math.Abs(с), знаков, false)
            + (символ.Length > 0 ? " " + символ : string.Empty);

        // Possible duplicates are counted records sharing date, amount and display name, two or
        // more per group. A group is left out only when every member has an import fingerprint and
        // all of them differ.
        List<IGrouping<(DateOnly Дата, long Сумма, string Имя), Запись_>> пары = [.. свои
            .GroupBy(з => (з.Дата, з.Сумма, Имя: имя(
                з.Ид, з.Вид, з.МагазинИд, з.КонтактИд, з.Примечание)))
            .Where(г => г.Count() >= 2
                && (!г.All(з => з.Отпечаток is not null)
                    || г.Select(з => з.Отпечаток).Distinct().Count() != г.Count()))];
        // Members of duplicate groups whose amount is -разница are excluded from the weight-1
        // pass. Otherwise the non-representative members would get their own hint.
        HashSet<Guid> вПарахРазницы = [.. пары.Where(г => г.Key.Сумма == -разница).SelectMany(п => п).Select(з => з.Ид)];

        foreach (var пара in пары.Where(г => г.Key.Сумма == -разница))
        {
            // Takes the record with the largest Guid, so the same record represents the group on
            // every call.
            Запись_ первая = пара.OrderByDescending(з => з.Ид).First();
            добавить(0, пара.Key.Дата, первая.Ид,
                $"«{пара.Key.Имя}» {пара.Key.Дата:dd.MM} на {прописью(пара.Key.Сумма)} записана "
                + $"{Раз(пара.Count())} — без лишней остаток сошёлся бы. Похоже на двойник.");
        }

        // Weight 1 covers up to two newest single records whose removal would close the gap.
        foreach (var такая in свои
            .Where(з => з.Сумма == -разница && !вПарахРазницы.Contains(з.Ид))
            .OrderByDescending(з => з.Дата).Take(2))
            добавить(1, такая.Дата, такая.Ид,
                $"Без записи {ярлык(такая)} {такая.Дата:dd.MM} на {прописью(такая.Сумма)} остаток сошёлся бы — "
                + "она точно прошла по этому счёту?");

        // A record whose doubled amount equals -разница would close the gap if its sign were
        // flipped. For example, разница -1000 matches a record of 500, and an odd difference can
        // never match. Up to two newest are taken.
        if (разница % 2 == 0)
            foreach (var запись in свои
                .Where(з => з.Сумма * 2 == -разница
                    && (з.Вид == ВидОперации.Доход || з.Вид == ВидОперации.Расход || з.Вид == ВидОперации.Перевод))
                .OrderByDescending(з => з.Дата).Take(2))
                добавить(2, запись.Дата, запись.Ид,
                    запись.Вид == ВидОперации.Перевод
                        ? $"Перевод {ярлык(запись)} {запись.Дата:dd.MM} на {прописью(запись.Сумма)}: если он шёл в другую "
                          + "сторону, остаток сошёлся бы — проверьте, откуда и куда."
                        : $"{ярлык(запись)} {запись.Дата:dd.MM} на {прописью(запись.Сумма)} записана "
                          + $"{(запись.Сумма < 0 ? "расходом" : "доходом")}: будь она "
                          + $"{(запись.Сумма < 0 ? "доходом" : "расходом")}, остаток сошёлся бы — проверьте вид записи.");

        // Weight 3 covers up to two newest unconfirmed records dated on or before the day whose
        // amount equals разница.
        foreach (var такая in находки
            .Where(з => !з.Подтверждена && з.Дата <= день && з.Сумма == разница)
            .OrderByDescending(з => з.Дата).Take(2))
            добавить(3, такая.Дата, такая.Ид,
                $"Запланированная {ярлык(такая)} на {такая.Дата:dd.MM} ({прописью(такая.Сумма)}) не проведена — "
                + "если в банке она уже прошла, проведите её.");

        // Weight 4 covers up to two earliest confirmed records dated after the day, up to 31 days
        // later, whose amount equals разница.
        foreach (var такая in находки
            .Where(з => з.Подтверждена && з.Дата > день && з.Сумма == разница)
            .OrderBy(з => з.Дата).Take(2))
            добавить(4, такая.Дата, такая.Ид,
                $"{ярлык(такая)} на {прописью(такая.Сумма)} записана на {такая.Дата:dd.MM} — позже дня сверки. "
                + "Если в банке она уже прошла, дата у записи не та.");

        // Weight 5 covers up to two newest matching operations from other accounts. The account
        // name falls back to "другой" if it is not found.
        foreach (var пропавшая in чужие
            .OrderByDescending(з => з.Дата).Take(2))
            добавить(5, пропавшая.Дата, пропавшая.Ид,
                $"«{имя(пропавшая.Ид, пропавшая.Вид,
                    пропавшая.МагазинИд, пропавшая.КонтактИд, пропавшая.Примечание)}» {пропавшая.Дата:dd.MM} "
                + $"на {прописью(пропавшая.Сумма)} записана на счёт "
                + $"«{счета.GetValueOrDefault(пропавшая.СчётИд, "другой")}» — "
                + "не с этого ли счёта она была?");

        // Weight 6 covers duplicate groups whose amount does not match the gap, up to two newest.
        foreach (var дубль in пары.Where(г => г.Key.Сумма != -разница)
            .OrderByDescending(г => г.Key.Дата).Take(2))
            добавить(6, дубль.Key.Дата, дубль.OrderByDescending(з => з.Ид).First().Ид,
                $"Похоже на двойник: «{дубль.Key.Имя}» {дубль.Key.Дата:dd.MM} на {прописью(дубль.Key.Сумма)} записана "
                + $"{Раз(дубль.Count())}.");

        // Records already hinted at weight 0 or 1 are dropped by добавить. Extra matches beyond
        // the two taken at weight 1 can still get a hint here.
        foreach (var скрыто in свои.Where(з => з.Сумма == -разница).OrderByDescending(з => з.Дата))
        {
            // Counts, per account, the distinct expenses at this record's place within the past
            // year. A record without a place gets an empty dictionary and is skipped.
            Dictionary<Guid, int> поСчетам = хождения
                .Where(и => скрыто.МагазинИд is not null && и.Место == скрыто.МагазинИд.Value)
                .GroupBy(и => и.СчётИд)
                .ToDictionary(г => г.Key, г => г.Count());
            // Continues only when this account paid at the place exactly once in the year.
            if (поСчетам.GetValueOrDefault(счётИд) != 1)
                continue;

            // Picks the other account with the most payments there. With none, the default pair
            // has a count of 0 and fails the threshold.
            KeyValuePair<Guid, int> обычный = поСчетам
                .Where(п => п.Key != счётИд)
                .OrderByDescending(п => п.Value)
                .FirstOrDefault();
            if (обычный.Value >= ОбычноСДругого)
            {
                добавить(7, скрыто.Дата, скрыто.Ид,
                    $"{ярлык(скрыто)} {скрыто.Дата:dd.MM} на {прописью(скрыто.Сумма)}: "
                    + $"это место обычно оплачивается со счёта «{счета.GetValueOrDefault(обычный.Key, "другой")}» "
                    + $"({обычный.Value} {Записей(обычный.Value)} за год) — "
                    + "эта запись не оттуда?");
                // Stops after two weight-7 hints are held.
                if (найдено.Count(н => н.Вес == 7) >= 2)
                    break;
            }
        }

        // Lower weight ranks first. Within a weight, newer dates come first, and then the list is
        // cut to наибольше.
        return [.. найдено.OrderBy(н => н.Вес).ThenByDescending(н => н.Дата).Take(наибольше).Select(н => н.Подсказка)];
    }

    /// <summary>Операция по счёту с её суммой по этому счёту.</summary>
    private sealed record Запись_(
        Guid Ид, DateOnly Дата, bool Подтверждена, ВидОперации Вид,
        Guid? МагазинИд, Guid? КонтактИд, string? Примечание, string? Отпечаток, long Сумма);

    /// <summary>
    /// Short label per weight. Weights 0 and 6 share one label, and weight 5 gets an empty string.
    /// </summary>
    private static string Метка(int вес) => вес switch
    {
        0 or 6 => "двойник?",
        1 => "сумма = разнице",
        2 => "вид?",
        3 => "не проведена",
        4 => "дата?",
        7 => "с другого счёта?",
        _ => string.Empty,
    };

    /// <summary>
    /// Returns "дважды" for 2 and "трижды" for 3; any other count is printed as a number with
    /// "раз".
    /// </summary>
    private static string Раз(int н) => н switch { 2 => "дважды", 3 => "трижды", _ => $"{н} раз" };

    private static string Записей(int н)
    {
        // Picks the Russian plural form of "запись". Endings 11–14 always take "записей", for
        // example 12 and 113. Otherwise a last digit of 1 gives "запись", as in 21, and 2–4 gives
        // "записи", as in 34.
        return (н % 100 >= 11 && н % 100 <= 14) ? "записей"
            : ((н % 10) switch
            {
                1 => "запись",
                2 or 3 or 4 => "записи",
                _ => "записей",
            });
    }
}
