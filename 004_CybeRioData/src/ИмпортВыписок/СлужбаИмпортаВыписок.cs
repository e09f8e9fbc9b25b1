/*
 * Imports bank statement rows as income, expense or transfer operations and checks the rows
 * against operations already in the database. The lookup methods share one pattern. They keep only
 * rows with an imprint, query movements and operations within a date window around those rows, and
 * drop records whose bare imprint belongs to the rows themselves. They then pair each row with at
 * most one record of equal amount and close date. The writing methods go through СлужбаОпераций
 * and then Пометить, which stamps the imprint, shop, participant, time and the unconfirmed flag
 * for future dates. Remembered choices live in Настройки and ПамятьИмпорта, while per-account
 * authors and the Запланировано count stay in the instance for its lifetime.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.ИмпортВыписок;

/// <summary>Переносит строки выписки банка в операции учёта. Выверка идёт по отпечатку: записанная
/// операция запоминает строку выписки и второй раз не ложится.</summary>
public sealed class СлужбаИмпортаВыписок(КонтекстБазы база)
{
    /// <summary>
    /// Every query and save in the class goes through this one context. Пометить relies on its
    /// Local collections to find operations and movements that were just added but may not be
    /// queried yet.
    /// </summary>
    private КонтекстБазы _база = база;

    /// <summary>Предел длины ключа описания.</summary>
    private const int ЛимитОписанияЗапасного = 280;

    /// <summary>Кто записывает по счёту — запоминается на время работы службы.</summary>
    private readonly Dictionary<Guid, Guid?> _ктоСчёта = [];

    /// <summary>Откуда взялась уже записанная операция. По убыванию достоверности.</summary>
    private enum Источник
    {
        /// <summary>Из чека.</summary>
        Чек,
        /// <summary>Из выписки банка.</summary>
        Выписка,
        /// <summary>Руками или без отпечатка выписки.</summary>
        Руками,
    }

    /// <summary>Отпечаток настоящей строки выписки: непустой и без помечек спутника, чека и «hom:».</summary>
    public static bool ИзВыписки(string отпечаток) =>
        !string.IsNullOrEmpty(отпечаток) && !отпечаток.StartsWith(ПрефиксСпутника, StringComparison.Ordinal)
        && !отпечаток.StartsWith(ПрефиксЧека, StringComparison.Ordinal)
        && !отпечаток.StartsWith("hom:", StringComparison.Ordinal);

    /// <summary>Начало ключа памяти о втором счёте перевода.</summary>
    private const string ПрефиксВторогоСчёта = "импорт.перевод.";

    /// <summary>Помечка отпечатка операции, записанной по строке со спутника.</summary>
    public const string ПрефиксСпутника = "спутник:";

    /// <summary>Помечка отпечатка операции, записанной по строке из чека.</summary>
    public const string ПрефиксЧека = "чек:";

    /// <summary>Голый отпечаток из строки записи, без обеих помечек подряд.</summary>
    internal static string Голый(string отпечаток)
    {
        // The companion prefix is stripped before the check prefix, matching the order in which
        // Пометить builds the stamp: "спутник:чек:X" gives "X". A value written as "чек:спутник:X"
        // would come back as "спутник:X".
        if (отпечаток.StartsWith(ПрефиксСпутника, StringComparison.Ordinal))
            отпечаток = отпечаток[ПрефиксСпутника.Length..];
        if (отпечаток.StartsWith(ПрефиксЧека, StringComparison.Ordinal))
            отпечаток = отпечаток[ПрефиксЧека.Length..];

        return отпечаток;
    }

    /// <summary>Строки выписки, которые, похоже, уже записаны — руками, из чека или выпиской: ключ —
    /// отпечаток строки, значение — пояснение. Записи руками ищутся в более узком окне дней.</summary>
    public Dictionary<string, string> СведенныеСЧеком(Guid счёт,
        IReadOnlyList<ОперацияВыписки> операции, int днейДопуск = 5,
        IReadOnlyCollection<string>? отпечаткиФайла = null, int днейРуками = 2)
    {
        // Rows without an imprint cannot be keys of the answer, so they are ignored from the
        // start.
        var строки = операции.Where(о => о.Отпечаток.Length > 0).ToList();
        if (строки.Count == 0)
            return new Dictionary<string, string>();

        // When any row comes from the companion, the filter below skips records that already carry
        // the companion prefix.
        var ИзТелефонной = строки.Any(о => о.СоСпутника);

        // The window spans from the earliest row date minus the tolerance to the latest row date
        // plus the tolerance. For example, rows on the 10th and 12th with a tolerance of 5 give
        // the 5th through the 17th. Each row is still checked on its own distance further down.
        var от = строки.Min(о => о.Дата).AddDays(-днейДопуск);
        var до = строки.Max(о => о.Дата).AddDays(днейДопуск);

        // Only confirmed, non-transfer operations that move this account are read, so future rows
        // that Пометить saved as unconfirmed are never offered. Сумма is the movement's own signed
        // amount and is later compared to the row amount for exact equality.
        var трат = from д in _база.Движения.AsNoTracking()
                   join о in _база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                   where д.СчётИд == счёт && о.Дата >= от && о.Дата <= до && о.Подтверждена && о.Вид != ВидОперации.Перевод
                   select new { о.Ид, Дата = о.Дата, Сумма = д.Сумма, о.Примечание, о.ОтпечатокЧека, о.ОтпечатокИмпорта };

        // при строках со спутника записи, уже помеченные спутником, не сравниваем
        var тратыСПамятью = трат.ToList()
            .Where(з => !ИзТелефонной || з.ОтпечатокИмпорта is not { } отп || !отп.StartsWith(ПрефиксСпутника, StringComparison.Ordinal))
            .Select(з =>
            {
                // The record is classified from its stamp. The companion prefix is stripped first,
                // and the check prefix is then looked for in the rest.
                var отпечаток = з.ОтпечатокИмпорта;
                var соСпутника = отпечаток is not null && отпечаток.StartsWith(ПрефиксСпутника, StringComparison.Ordinal);
                var безСпутника = соСпутника ? отпечаток![ПрефиксСпутника.Length..] : отпечаток;
                var сЧека = безСпутника is not null && безСпутника.StartsWith(ПрефиксЧека, StringComparison.Ordinal);
                // A companion-stamped record without the check prefix counts as neither from a
                // check nor from a statement. Unless ОтпечатокЧека is set, it falls into the
                // Руками source, as does a record with no stamp at all.
                var изВыписки = безСпутника is not null && !сЧека && !соСпутника;
                return new
                {
                    з.Ид,
                    з.Дата,
                    з.Сумма,
                    Примечание = з.Примечание ?? "",
                    СЧека = сЧека,
                    ИзВыписки = изВыписки,
                    Источник = сЧека || з.ОтпечатокЧека is not null ? Источник.Чек
                             : изВыписки ? Источник.Выписка
                             : Источник.Руками,
                    Голый = отпечаток is null ? null : Голый(отпечаток),
                };
            })
            .ToList();

        // If no records exist in the window, no row can be explained.
        if (тратыСПамятью.Count == 0) return new Dictionary<string, string>();
        // Records whose bare imprint is one of these rows or a file imprint are this statement's
        // own earlier imports. They are skipped below so that they are not reported as duplicates.
        var отпечаткиСтрок = строки.Select(о => о.Отпечаток).ToHashSet();
        if (отпечаткиФайла is not null) отпечаткиСтрок.UnionWith(отпечаткиФайла);
        var ответ = new Dictionary<string, string>();
        // чтобы одну запись не объяснять за две строки
        var заняты = new HashSet<Guid>();
        // Manual records get the narrower of the two windows. The defaults 2 and 5 give 2, while a
        // tolerance of 1 also caps manual records at 1.
        var руками = Math.Min(днейРуками, днейДопуск);

        // Candidates are bucketed by exact signed amount, so a row only sees records with the same
        // amount.
        var по = тратыСПамятью.GroupBy(д => д.Сумма).ToDictionary(г => г.Key, г => г.ToList());
        // Rows are walked in date order, so earlier rows claim records first through заняты.
        foreach (var оп in строки.OrderBy(о => о.Дата))
        {
            if (!по.TryGetValue(оп.Сумма, out var кандидаты))
                continue;

            // A check row may pair only with a record not from a check, and any other row only
            // with a record not from a statement. The record must also be free, inside its
            // source's day window, and not one of the rows' own imports. The nearest date wins,
            // and on a tie a non-manual record comes before a manual one, because false sorts
            // first.
            var подходящая = кандидаты
                .Where(з => !заняты.Contains(з.Ид)
                    && (оп.ИзЧека ? !з.СЧека : !з.ИзВыписки)
                    && Math.Abs(з.Дата.DayNumber - оп.Дата.DayNumber) <= (з.Источник == Источник.Руками ? руками : днейДопуск)
                    && (з.Голый is null || !отпечаткиСтрок.Contains(з.Голый)))
                .OrderBy(з => Math.Abs(з.Дата.DayNumber - оп.Дата.DayNumber))
                .ThenBy(з => з.Источник == Источник.Руками)
                .FirstOrDefault();
            // A row with no remaining candidate gets no explanation.
            if (подходящая is null)
                continue;

            // Reserving the record here keeps one record from explaining two rows with the same
            // amount.
            заняты.Add(подходящая.Ид);
            var дата = подходящая.Дата.ToString("dd.MM", CultureInfo.CurrentCulture);
            var кратко = подходящая.Примечание.Length > 0
                ? $"{дата}, «{ПомощникВыписок.Кратко(подходящая.Примечание)}»"
                : дата;
            // For a non-check row, the chosen record cannot be from a statement, so a non-manual
            // match is from a check and the "из чека" wording holds. For a check row, the match
            // may be a statement record, so the wording stays generic.
            var инструкция = подходящая.Источник == Источник.Руками
                ? $"похоже, эта оплата уже записана руками ({кратко}) — если это она, брать не нужно, иначе задвоится"
                : (оп.ИзЧека
                    ? $"эта оплата уже записана ({кратко}) — брать не нужно, иначе задвоится"
                    : $"эта оплата уже записана из чека ({кратко}) — брать не нужно, иначе задвоится");
            // Rows sharing an imprint write to the same key, and the last one processed wins.
            ответ[оп.Отпечаток] = инструкция;
        }
        return ответ;
    }

    /// <summary>Для выверки по точному времени: время строки выписки, если оно разбирается.</summary>
    private static TimeOnly? ВремяСтроки(string время) => TimeOnly.TryParseExact(время.Trim(), ["H:mm", "HH:mm", "H:mm:ss", "HH:mm:ss"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : null;

    /// <summary>Строки выписки, которые закрывают ждущие переводы в пути с других счетов той же единицы.</summary>
    public Dictionary<string, ПереводВПути> ЗакроютПереводыВПути(Guid счёт, IReadOnlyList<ОперацияВыписки> операции)
    {
        // Only rows with an imprint can be reported, because the answer is keyed by the imprint.
        var строки = операции.Where(о => о.Отпечаток.Length > 0).ToList();
        if (строки.Count == 0)
            return new Dictionary<string, ПереводВПути>();

        // The account's unit is read so that only transfers within the same unit are considered.
        var единица = _база.Счета.AsNoTracking().Where(с => с.Ид == счёт).Select(с => с.ЕдиницаИд).FirstOrDefault();
        // Pending transfers are read within ±3 days of the rows, leaving out those whose own
        // account is this one.
        var ждут = ПереводыВПути.Ждут(_база, строки.Min(о => о.Дата).AddDays(-3), строки.Max(о => о.Дата).AddDays(3))
            .Where(п => п.СвойСчётИд != счёт && п.ЕдиницаИд == единица)
            .ToList();

        var ответ = new Dictionary<string, ПереводВПути>();
        if (ждут.Count == 0)
            return ответ;

        // Every row is crossed with every pending transfer, keeping pairs of equal amount within 3
        // days. The pairs are sorted by day distance, and the stable sort keeps input order among
        // ties.
        var пары = строки
            .SelectMany(о => ждут, (о, п) => new { о, п })
            .Where(а => а.п.Сумма == а.о.Сумма && Math.Abs(а.п.Дата.DayNumber - а.о.Дата.DayNumber) <= 3)
            .Select(а => new { строка = а.о, перевод = а.п, разница = Math.Abs(а.п.Дата.DayNumber - а.о.Дата.DayNumber) })
            .OrderBy(к => к.разница)
            .ToList();

        var занятые = new HashSet<Guid>();
        // Greedy pass over the closest pairs first. Because of the short-circuit, a transfer is
        // reserved only when its row is still free, so a row that already has a match does not
        // block a transfer for another row.
        foreach (var ч in пары)
            if (!ответ.ContainsKey(ч.строка.Отпечаток) && занятые.Add(ч.перевод.ОперацияИд)) ответ[ч.строка.Отпечаток] = ч.перевод;
        return ответ;
    }

    /// <summary>Отпечатки строк выписки, за которые на счёте уже записан внутренний перевод. Для переводов
    /// в группе кредита к сумме добавляются проценты группы.</summary>
    public HashSet<string> ВстречныеПереводы(Guid счёт, IReadOnlyList<ОперацияВыписки> операции, int днейДопуск = 3, IReadOnlyCollection<string>? отпечаткиФайла = null)
    {
        // Rows without an imprint are dropped, as in the other lookups.
        var строки = операции.Where(о => о.Отпечаток.Length > 0).ToList();
        if (строки.Count == 0)
            return [];
        var отпечаткиСтрок = строки.Select(о => о.Отпечаток).ToHashSet();
        if (отпечаткиФайла is not null) отпечаткиСтрок.UnionWith(отпечаткиФайла);
        var от = строки.Min(о => о.Дата).AddDays(-днейДопуск);
        var до = строки.Max(о => о.Дата).AddDays(днейДопуск);
        // Reads transfer movements on this account in the window and drops transfers that were
        // imported from these rows or from the file, compared by bare imprint.
        var тратыПереводов = (from д in _база.Движения.AsNoTracking()
                              join о in _база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                              where о.Вид == ВидОперации.Перевод && д.СчётИд == счёт && о.Дата >= от && о.Дата <= до
                              select new { о.Дата, Сумма = д.Сумма, о.ОтпечатокИмпорта, о.ГруппаИд, о.Примечание })
            .ToList()
            .Where(з => з.ОтпечатокИмпорта is null || !отпечаткиСтрок.Contains(Голый(з.ОтпечатокИмпорта)))
            .ToList();
        // Credit groups are found only through a transfer note beginning with "Кредит «" and a
        // group id.
        var группыКредита = тратыПереводов.Where(с => с.ГруппаИд.HasValue && (с.Примечание?.StartsWith("Кредит «") ?? false)).Select(с => с.ГруппаИд!.Value).Distinct().ToList();
        // For each credit group, sums the expense movements and negates the result. Movements of
        // -150 and -50 give 200 in interest.
        var процентыГрупп =
            группыКредита.Count == 0 ? new Dictionary<Guid, long>() :
            (from д in _база.Движения.AsNoTracking()
             join о in _база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
             where о.ГруппаИд != null && группыКредита.Contains(о.ГруппаИд!.Value) && о.Вид == ВидОперации.Расход
             select new { Группа = о.ГруппаИд!.Value, Сумма = д.Сумма })
            .ToList()
            .GroupBy(х => х.Группа)
            .ToDictionary(г => г.Key, г => -г.Sum(х => х.Сумма));
        // Positive group interest is added in the direction of the transfer's sign. A -10000
        // transfer in a group with 200 interest is compared as -10200, so it meets a statement row
        // that includes the interest.
        var тратыСуммами = тратыПереводов.Select(з => new { з.Дата, Сумма = з.ГруппаИд is { } г && процентыГрупп.TryGetValue(г, out var п) && п > 0 ? з.Сумма + Math.Sign(з.Сумма) * п : з.Сумма }).ToList();
        if (тратыПереводов.Count == 0) return [];
        var встреченные = new HashSet<string>();
        var заняты = new HashSet<int>();
        // Maps each adjusted amount to the positions in тратыСуммами that carry it, so records can
        // be reserved by index.
        var по = тратыСуммами.Select((t, и) => new { t.Сумма, и }).GroupBy(t => t.Сумма).ToDictionary(g => g.Key, g => g.Select(t => t.и).ToList());
        // Rows are taken in input order, and each row takes the first free transfer within the
        // tolerance, not the nearest one.
        foreach (var оп in строки)
        {
            if (!по.TryGetValue(оп.Сумма, out var индексы))
                continue;
            foreach (var и in индексы)
            {
                if (заняты.Contains(и) || Math.Abs(тратыСуммами[и].Дата.DayNumber - оп.Дата.DayNumber) > днейДопуск)
                    continue;
                заняты.Add(и);
                встреченные.Add(оп.Отпечаток);
                break;
            }
        }
        return встреченные;
    }

    /// <summary>Строки, похоже уже загруженные другой выпиской: та же сумма и то же время до минуты
    /// в пределах допуска, а без времени — тот же день.</summary>
    public Dictionary<string, string> ПохожеУжеЗагруженные(Guid счёт, IReadOnlyList<ОперацияВыписки> операции, IReadOnlyCollection<string>? отпечаткиФайла = null, int днейДопуск = 1)
    {
        // Check rows are excluded here, so only statement-style rows are compared with other
        // statements.
        var строки = операции.Where(о => о.Отпечаток.Length > 0 && !о.ИзЧека).ToList();
        if (строки.Count == 0) return [];
        var от = строки.Min(о => о.Дата).AddDays(-днейДопуск);
        var до = строки.Max(о => о.Дата).AddDays(днейДопуск);
        var отпечаткиСтрок = строки.Select(о => о.Отпечаток).ToHashSet();
        if (отпечаткиФайла is not null) отпечаткиСтрок.UnionWith(отпечаткиФайла);
        // Keeps records on the account that were imported from a statement: they have a stamp, no
        // companion or check prefix, and their imprint is neither one of these rows nor a file
        // imprint. In effect, what remains came from a different statement.
        var тратыСПрошлых = (from д in _база.Движения.AsNoTracking()
                             join о in _база.Операции.AsNoTracking() on д.ОперацияИд equals о.Ид
                             where д.СчётИд == счёт && о.Дата >= от && о.Дата <= до && о.Вид != ВидОперации.Перевод && о.ОтпечатокИмпорта != null
                             select new { о.Ид, Дата = о.Дата, Время = о.Время, Сумма = д.Сумма, о.Примечание, о.ОтпечатокИмпорта })
            .ToList().Where(з => !з.ОтпечатокИмпорта.StartsWith(ПрефиксСпутника, StringComparison.Ordinal)
                && !з.ОтпечатокИмпорта.StartsWith(ПрефиксЧека, StringComparison.Ordinal) && !отпечаткиСтрок.Contains(з.ОтпечатокИмпорта)).ToList();
        if (тратыСПрошлых.Count == 0) return [];
        var ответ = new Dictionary<string, string>();
        var заняты = new HashSet<Guid>();
        var по = тратыСПрошлых.GroupBy(з => з.Сумма).ToDictionary(г => г.Key, г => г.ToList());
        foreach (var оп in строки.OrderBy(о => о.Дата))
        {
            if (!по.TryGetValue(оп.Сумма, out var кандидаты)) continue;
            // Uses ВремяСтроки, which accepts hours with or without a leading zero and optional
            // seconds.
            var времяСтроки = ВремяСтроки(оп.Время);
            // When both times are known, the hour and minute must agree and the dates may differ
            // by the tolerance. For example, a row at 14:05 on the 3rd matches a record at
            // 14:05:40 on the 4th with a tolerance of 1. Without either time, the dates must be
            // equal.
            bool совпадает(DateOnly дата, TimeOnly? времяЗаписи)
            {
                if (времяСтроки is { } с && времяЗаписи is { } з) return с.Hour == з.Hour && с.Minute == з.Minute && Math.Abs(дата.DayNumber - оп.Дата.DayNumber) <= днейДопуск;
                return дата == оп.Дата;
            }
            // Among the matches, the nearest date is taken, and each record explains only one row.
            var подходящая = кандидаты.Where(з => !заняты.Contains(з.Ид) && совпадает(з.Дата, з.Время)).OrderBy(з => Math.Abs(з.Дата.DayNumber - оп.Дата.DayNumber)).FirstOrDefault();
            if (подходящая is null) continue;
            заняты.Add(подходящая.Ид);
            var дата = подходящая.Дата.ToString("dd.MM", CultureInfo.CurrentCulture);
            var кратко = string.IsNullOrEmpty(подходящая.Примечание) ? дата : $"{дата}, «{ПомощникВыписок.Кратко(подходящая.Примечание)}»";
            ответ[оп.Отпечаток] = $"похоже, уже загружена другой выпиской ({кратко}) — если это она, брать не нужно, иначе задвоится";
        }
        return ответ;
    }

    /// <summary>Какие из отпечатков уже записаны — с любой помечкой; возвращаются голыми.</summary>
    public HashSet<string> УжеЗагруженные(IEnumerable<string> отпечатки)
    {
        // Empty imprints are skipped and duplicates removed before the variants are built.
        var сырые = отпечатки.Where(о => о.Length > 0).Distinct().ToList();
        // Each imprint is searched in four stamp forms: bare, companion, check, and companion
        // wrapped around check. These are the forms Пометить can write.
        var кандидаты = сырые.Concat(сырые.Select(о => ПрефиксСпутника + о))
            .Concat(сырые.Select(о => ПрефиксЧека + о))
            .Concat(сырые.Select(о => "спутник:" + ПрефиксЧека + о)).ToList();

        var загруженные = new HashSet<string>();
        // Each query is sent at most 500 candidate values in its Contains list. For example, 1200
        // candidates become chunks of 500, 500 and 200.
        for (var с = 0; с < кандидаты.Count; с += 500)
        {
            var кусок = кандидаты.GetRange(с, Math.Min(500, кандидаты.Count - с));
            // Found stamps are returned stripped by Голый, so callers compare them with plain row
            // imprints.
            загруженные.UnionWith(
                _база.Операции.AsNoTracking().Where(о => о.ОтпечатокИмпорта != null && кусок.Contains(о.ОтпечатокИмпорта))
                    .Select(о => о.ОтпечатокИмпорта!)
                    .AsEnumerable()
                    .Select(Голый));
        }

        return загруженные;
    }

    /// <summary>Записывает строку выписки доходом или расходом; проценты банка сперва закрывают ожидание начисления.</summary>
    public ИтогЗаписи Записать(ОперацияВыписки оп, Guid счётИд, Guid статьяИд, Guid? проектИд = null, ОперацияВыписки? запомнитьПо = null)
    {
        var служба = new СлужбаОпераций(_база);
        var сумма = Math.Abs(оп.Сумма);
        List<СтрокаВвода> позиции;
        // Item lines from the row are used only when their amounts add up exactly to the absolute
        // row amount. Items of 300 and 200 on a -500 row give two lines, while items summing to
        // 490 give one line of 500.
        if (оп.Позиции.Count > 0 && оп.Позиции.Sum(п => п.Сумма) == сумма)
            позиции = оп.Позиции.Select(п => new СтрокаВвода(статьяИд, п.Сумма, null, п.Количество, null, п.Название, null, null, null)).ToList();
        else
            позиции = [new СтрокаВвода(статьяИд, сумма, null, null, null, null, null, null, null)];

        (ОперацияВыписки оп, Guid статьяИд)? память = запомнитьПо is not null ? (запомнитьПо, статьяИд) : null;

        // A positive row that the bank-accrual check identifies as interest first tries to close a
        // pending accrual. If that succeeds, no new income is written.
        if (оп.Сумма > 0 && БанковскиеНачисления.Узнать(оп) == "проценты"
            && new СлужбаНачислений(_база).ЗакрытьОжидание(счётИд, оп.Дата, сумма) is { } начисление)
        {
            var итогНачисления = ИтогЗаписи.Хорошо(начисление);
            // An accrual result is stamped without shop, participant or the future check, but the
            // imprint, time and remembered article are still applied.
            Пометить(итогНачисления, оп, false, false, память);
            return итогНачисления;
        }

        // A zero amount goes down the income branch.
        var итог = оп.Сумма >= 0
            ? служба.ЗаписатьДоход(оп.Дата, счётИд, позиции, null, null, проектИд, Примечание(оп), 0, null, null)
            : служба.ЗаписатьРасход(оп.Дата, счётИд, позиции, null, null, проектИд, Примечание(оп), null, 0, null, null);
        // The ordinary path sets the shop and participant and marks future dates as unconfirmed.
        Пометить(итог, оп, true, true, память);
        return итог;
    }

    /// <summary>Сколько операций с будущей датой записано неподтверждёнными.</summary>
    public int Запланировано { get; private set; }

    private void Пометить(ИтогЗаписи итог, ОперацияВыписки оп, bool магазинИУчастник, bool будущую, (ОперацияВыписки оп, Guid статьяИд)? память = null)
    {
        // On a failed write, nothing is stamped and the article memory is not added either.
        if (!итог.Удалось || итог.Запись is not { } ид)
            return;

        // The memory is only staged here and is saved together with the stamp by the SaveChanges
        // calls below.
        if (память is { } п)
            ДобавитьПамять(п.оп, п.статьяИд);

        var сОтпечатком = оп.Отпечаток.Length > 0;
        Guid? магазин = магазинИУчастник ? Магазин(оп) : null;
        // Without a participant name on the row, the author chosen for the account is used,
        // through the per-account cache.
        Guid? участник = магазинИУчастник ? Участник(оп) ?? КтоПоСчёту(ид) : null;
        // This accepts only the "H:mm" form under the current culture. A time such as "14:05:30"
        // is not stored, although ВремяСтроки would accept it.
        var естьВремя = TimeOnly.TryParseExact(оп.Время, "H:mm", null, DateTimeStyles.None, out var время);
        // "Future" is measured against the local calendar date at the time of the call.
        var вБудущем = будущую && оп.Дата > DateOnly.FromDateTime(DateTime.Today);

        // The operation is loaded only if there is something to set, first from tracked entities,
        // which holds one just added, and then from the database.
        var запись = сОтпечатком || магазин.HasValue || участник.HasValue || естьВремя || вБудущем
            ? _база.Операции.Local.FirstOrDefault(о => о.Ид == ид) ?? _база.Операции.FirstOrDefault(о => о.Ид == ид)
            : null;
        if (запись is null)
        {
            // Even with nothing to stamp, the staged memory still has to reach the database.
            if (память.HasValue)
                _база.SaveChanges();
            return;
        }

        if (сОтпечатком)
        {
            // The check prefix goes inside and the companion prefix outside. A companion check row
            // "X" becomes "спутник:чек:X", which is the form Голый and УжеЗагруженные expect.
            var отпечаток = (оп.ИзЧека ? ПрефиксЧека : string.Empty) + оп.Отпечаток;
            запись.ОтпечатокИмпорта = оп.СоСпутника ? ПрефиксСпутника + отпечаток : отпечаток;
        }
        if (магазин is { } м)
            запись.МагазинИд = м;
        if (участник is { } у)
            запись.УчастникИд = у;
        if (естьВремя)
            запись.Время = время;
        if (вБудущем)
        {
            // A future operation stays unconfirmed, so it is excluded from the confirmed-only
            // search in СведенныеСЧеком. It is counted in Запланировано for the lifetime of this
            // service.
            запись.Подтверждена = false;
            Запланировано++;
        }
        // A single save writes the stamp, the new shop or participant from Магазин and Участник,
        // and the staged memory.
        _база.SaveChanges();
    }

    private Guid? КтоПоСчёту(Guid записьИд)
    {
        // Looks at a movement of the operation to learn its account, preferring entities not yet
        // saved.
        var движение = _база.Движения.Local.FirstOrDefault(д => д.ОперацияИд == записьИд)
            ?? _база.Движения.AsNoTracking().FirstOrDefault(д => д.ОперацияИд == записьИд);
        // Without any movement, the default author is used and nothing is cached.
        if (движение is null)
            return КтоЗаписи.ПоУмолчанию(_база);

        // The choice per account is cached, including a null result, so Подобрать runs at most
        // once per account for this instance.
        if (!_ктоСчёта.TryGetValue(движение.СчётИд, out var кто))
            _ктоСчёта[движение.СчётИд] = кто = КтоЗаписи.Подобрать(_база, движение.СчётИд, null);
        return кто;
    }

    private Guid? Магазин(ОперацияВыписки оп)
    {
        // A blank shop name means no shop is set.
        var имя = оп.ТорговаяТочка.Trim();
        if (имя.Length == 0)
            return null;

        var магазины = _база.Магазины.Where(м => !м.Архивный).ToList();
        // An exact, case-insensitive name match among non-archived shops comes first.
        var магазин = магазины.FirstOrDefault(м => string.Equals(м.Название, имя, StringComparison.OrdinalIgnoreCase));
        if (магазин is null)
        {
            var похожие = магазины.Where(м => СходствоНазваний.Похожи(м.Название, имя)).ToList();
            // A fuzzy match is accepted only when exactly one shop is similar, so two similar
            // shops lead to a new one being created.
            магазин = похожие.Count == 1 ? похожие[0] : null;
        }
        if (магазин is null)
        {
            // A new shop is only added to the context here and is saved by the SaveChanges in
            // Пометить.
            магазин = new Магазин
            {
                Название = имя,
                Порядок = СлужбаСправочников.ПорядокНового(_база.Магазины.Select(м => м.Порядок)),
            };
            _база.Магазины.Add(магазин);
        }
        return магазин.Ид;
    }

    private Guid? Участник(ОперацияВыписки оп)
    {
        // Participants follow the same exact, then unique-similar, then new sequence as shops.
        var имя = оп.Участник.Trim();
        if (имя.Length == 0)
            return null;

        var участники = _база.Участники.Where(у => !у.Архивный).ToList();
        var участник = участники.FirstOrDefault(у => string.Equals(у.Название, имя, StringComparison.OrdinalIgnoreCase));
        if (участник is null)
        {
            var похожие = участники.Where(у => СходствоНазваний.Похожи(у.Название, имя)).ToList();
            участник = похожие.Count == 1 ? похожие[0] : null;
        }
        if (участник is null)
        {
            // The next order number is one past the highest existing one. With no participants, -1
            // + 1 gives 0.
            участник = new Участник
            {
                Название = имя,
                Порядок = (_база.Участники.Max(у => (int?)у.Порядок) ?? -1) + 1,
            };
            _база.Участники.Add(участник);
        }
        return участник.Ид;
    }

    public ИтогЗаписи ЗаписатьПеревод(ОперацияВыписки оп, Guid откудаИд, Guid кудаИд, Guid? проектИд = null)
    {
        // The amount is passed as an absolute value, and the direction comes only from the from
        // and to accounts.
        var итог = new СлужбаОпераций(_база).ЗаписатьПеревод(оп.Дата, откудаИд, кудаИд, Math.Abs(оп.Сумма), null, Примечание(оп), null, проектИд);
        // Transfers get no shop or participant, but a future date still leaves them unconfirmed.
        Пометить(итог, оп, false, true);
        return итог;
    }

    /// <summary>
    /// A non-empty operation currency is appended in parentheses, as in "Кафе (USD)".
    /// </summary>
    private static string Примечание(ОперацияВыписки оп) =>
        оп.ВалютаОперации.Length > 0 ? оп.Описание + " (" + оп.ВалютаОперации + ")" : оп.Описание;

    /// <summary>
    /// The name is trimmed, so names that differ only by outer spaces share one remembered account.
    /// </summary>
    private static string КлючСчёта(string счётВыписки) => "импорт.счёт." + счётВыписки.Trim();

    /// <summary>Счёт учёта для счёта из выписки: запомненный, иначе по имени, иначе тот, в который счёт с таким именем слит.</summary>
    public Guid? ВспомнитьСчёт(string счётВыписки)
    {
        // A blank statement account name cannot be looked up.
        if (счётВыписки.Trim().Length == 0)
            return null;

        var ключ = КлючСчёта(счётВыписки);
        // A remembered id counts only if it parses and its account exists and is not archived.
        // Otherwise the lookup falls through to the name.
        if (Guid.TryParse(_база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение, out var ид)
            && _база.Счета.Any(с => с.Ид == ид && !с.Архивный))
            return ид;

        var имя = счётВыписки.Trim();
        // The exact name is matched among non-archived, non-group, non-debt accounts. Duplicates
        // are resolved by order and then by id, so the result is repeatable.
        var поИмени = _база.Счета.AsNoTracking()
            .Where(с => !с.Архивный && !с.ЭтоГруппа && с.Вид != ВидСчёта.Долг && с.Название == имя)
            .OrderBy(с => с.Порядок)
            .ThenBy(с => с.Ид)
            .Select(с => (Guid?)с.Ид)
            .FirstOrDefault();
        if (поИмени is { } найден)
            return найден;

        // The merge target must meet the same archive, group and debt conditions as a match by
        // name.
        if (new СлужбаСчетов(_база).КудаСлитПоИмени(имя) is { } цель
            && _база.Счета.AsNoTracking().Any(с => с.Ид == цель && !с.Архивный && !с.ЭтоГруппа && с.Вид != ВидСчёта.Долг))
            return цель;

        return null;
    }

    /// <summary>
    /// Saves right away, overwriting any earlier account for the same name.
    /// </summary>
    public void ЗапомнитьСчёт(string счётВыписки, Guid счётИд)
    {
        if (счётВыписки.Trim().Length == 0)
            return;

        var ключ = КлючСчёта(счётВыписки);
        var настройка = _база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (настройка is null)
            _база.Настройки.Add(new Настройка { Ключ = ключ, Значение = счётИд.ToString() });
        else
            настройка.Значение = счётИд.ToString();
        _база.SaveChanges();
    }

    /// <summary>Ключи памяти о втором счёте перевода для строки выписки; пусто, если в описании нет букв.</summary>
    public static IReadOnlyList<string> КлючиВторогоСчёта(Guid свой, ОперацияВыписки оп)
    {
        // The first key keeps letters only. With no letters in the description, no key is made and
        // nothing is remembered.
        var описание = КлючОписания(оп, false);
        if (описание.Length == 0)
            return [];

        // The key binds the owning account in "N" format and the direction, so the same
        // description on another account or in the other direction is remembered separately.
        var начало = $"{ПрефиксВторогоСчёта}{свой:N}:{(оп.Сумма < 0 ? "расход" : "приход")}:";
        var сЦифрами = КлючОписания(оп, true);
        // If digits change the description key, only the digit-bearing key, marked with "№", is
        // returned. Descriptions that differ only in their numbers then get separate memories.
        if (сЦифрами != описание)
            return [начало + "№" + сЦифрами];
        return [начало + описание];
    }

    /// <summary>
    /// Entries whose value does not parse as a Guid are dropped, as is an empty Guid.
    /// </summary>
    public Dictionary<string, Guid> ПамятьВторыхСчетов() =>
        _база.Настройки.AsNoTracking()
            .Where(н => н.Ключ.StartsWith(ПрефиксВторогоСчёта))
            .AsEnumerable()
            .Select(н => (Ключ: н.Ключ, Ид: Guid.TryParse(н.Значение, out var ид) ? ид : Guid.Empty))
            .Where(х => х.Ид != Guid.Empty)
            .ToDictionary(х => х.Ключ, х => х.Ид, StringComparer.Ordinal);

    /// <summary>Запоминает второй счёт перевода для каждой строки; пустой второй счёт стирает память.</summary>
    public void ЗапомнитьВторыеСчета(IEnumerable<(Guid свой, ОперацияВыписки оп, Guid? второй)> решения)
    {
        // When several decisions produce one key, the last one wins.
        var ключи = new Dictionary<string, Guid?>(StringComparer.Ordinal);
        foreach (var (свой, оп, второй) in решения)
        {
            // A decision pointing back to the own account is skipped. A null second account still
            // passes, and its keys lead to the memory being deleted.
            if (!НеНаСебя(второй, свой))
                continue;
            foreach (var ключ in КлючиВторогоСчёта(свой, оп))
                ключи[ключ] = второй;
        }
        if (ключи.Count == 0)
            return;

        // Existing entries are loaded tracked, so edits and removals below are saved by the single
        // SaveChanges.
        var есть = _база.Настройки.Where(н => н.Ключ.StartsWith(ПрефиксВторогоСчёта))
            .ToDictionary(н => н.Ключ, StringComparer.Ordinal);

        var изменено = false;
        foreach (var (ключ, второй) in ключи)
        {
            есть.TryGetValue(ключ, out var настройка);
            if (второй is { } ид)
            {
                if (настройка is null)
                    _база.Настройки.Add(new Настройка { Ключ = ключ, Значение = ид.ToString() });
                else
                {
                    // An unchanged value is skipped, so saving only happens when something really
                    // differs.
                    if (настройка.Значение == ид.ToString())
                        continue;
                    настройка.Значение = ид.ToString();
                }
                изменено = true;
            }
            else if (настройка is not null)
            {
                // A null decision removes any existing memory for that key.
                _база.Настройки.Remove(настройка);
                изменено = true;
            }
        }
        if (изменено)
            _база.SaveChanges();

        static bool НеНаСебя(Guid? второй, Guid свой) => второй != свой;
    }

    private static string КлючМимо(bool расход, string имяГруппы) =>
        "импорт.мимо." + (расход ? "расход:" : "доход:") + имяГруппы.Trim();

    public bool Мимо(bool расход, string имяГруппы)
    {
        var ключ = КлючМимо(расход, имяГруппы);
        // Only the value "1" marks a group to skip. A missing entry or any other value means the
        // group is loaded.
        return _база.Настройки.AsNoTracking().Any(н => н.Ключ == ключ && н.Значение == "1");
    }

    public void ЗапомнитьМимо(bool расход, string имяГруппы, bool неГрузить)
    {
        var ключ = КлючМимо(расход, имяГруппы);
        var настройка = _база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        // Passing true creates or sets the mark, false deletes it, and either way the change is
        // saved at once.
        if (неГрузить)
        {
            if (настройка is null)
                _база.Настройки.Add(new Настройка { Ключ = ключ, Значение = "1" });
            else
                настройка.Значение = "1";
        }
        else if (настройка is not null)
        {
            _база.Настройки.Remove(настройка);
        }
        _база.SaveChanges();
    }

    /// <summary>
    /// Each call creates a new memory object over the same context, so the two methods below do not
    /// share any state.
    /// </summary>
    public ПамятьПодбора ПамятьНаФайл() => new(_база);

    public (Guid, DateTime)? ПамятьСтатьи(ОперацияВыписки оп) => ПамятьНаФайл().ПамятьСтатьи(оп);

    public Guid? ВспомнитьСтатью(ОперацияВыписки оп) => ПамятьНаФайл().ВспомнитьСтатью(оп);

    public void ЗапомнитьСтатью(ОперацияВыписки оп, Guid статьяИд)
    {
        // Unlike the staged write in Записать, this saves the memory at once.
        ДобавитьПамять(оп, статьяИд);
        _база.SaveChanges();
    }

    private void ДобавитьПамять(ОперацияВыписки оп, Guid статьяИд)
    {
        foreach (var ключ in Ключи(оп))
        {
            // An upsert for each key, so one row updates several memory entries to the same
            // article.
            var память = _база.ПамятьИмпорта.FirstOrDefault(п => п.Ключ == ключ);
            if (память is null)
            {
                _база.ПамятьИмпорта.Add(new ПамятьИмпорта { Ключ = ключ, СтатьяИд = статьяИд });
            }
            else
            {
                память.СтатьяИд = статьяИд;
                // The entry is explicitly marked as modified, even when the article is unchanged.
                _база.Entry(память).State = EntityState.Modified;
            }
        }
    }

    /// <summary>Ключи памяти статьи для строки: начисление банка, иначе торговая точка или описание, затем МСС и категория банка.</summary>
    internal static IEnumerable<string> Ключи(ОперацияВыписки оп)
    {
        // A recognised bank accrual gives only its own key, and shop, description, MCC and
        // category are then not used.
        var начисление = БанковскиеНачисления.Узнать(оп);
        if (!string.IsNullOrEmpty(начисление))
        {
            yield return "начисление:" + начисление;
            yield break;
        }

        // The shop name takes priority over the description, so the description key is produced
        // only for rows without a shop.
        if (оп.ТорговаяТочка.Length > 0)
        {
            yield return "тсп:" + оп.ТорговаяТочка.Trim().ToUpperInvariant();
        }
        else
        {
            var описание = КлючОписания(оп, false);
            if (описание.Length > 0)
                yield return "описание:" + описание;
        }

        // The MCC is used as given, while the category is trimmed and uppercased. A row with shop
        // "Cafe" and MCC "5814" gives "тсп:CAFE" and "мсс:5814".
        if (оп.Мсс.Length > 0)
            yield return "мсс:" + оп.Мсс;
        if (оп.КатегорияБанка.Length > 0)
            yield return "категория:" + оп.КатегорияБанка.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Runs of characters other than letters, or letters and digits, collapse to one space after
    /// uppercasing. "Оплата 123 кафе" with category "Еда" gives "ОПЛАТА КАФЕ|ЕДА", or "ОПЛАТА 123
    /// КАФЕ|ЕДА" with digits.
    /// </summary>
    private static string КлючОписания(ОперацияВыписки оп, bool сЦифрами = false)
    {
        var буквы = Буквы(оп.Описание);
        if (буквы.Length == 0)
            return string.Empty;

        var ключ = буквы + "|" + Буквы(оп.КатегорияБанка);
        // Keys longer than ЛимитОписанияЗапасного are cut to that length, so very long
        // descriptions with the same opening share one key.
        return ключ.Length <= ЛимитОписанияЗапасного ? ключ : ключ[..ЛимитОписанияЗапасного];

        string Буквы(string т) =>
            Regex.Replace(т.ToUpperInvariant(), сЦифрами ? @"[^\p{L}\p{Nd}]+" : @"[^\p{L}]+", " ").Trim();
    }
}
