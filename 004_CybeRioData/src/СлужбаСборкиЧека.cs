/*
 * Merges several expense records of one day and one account into a single record, in two steps
 * that both start from the same selection. Planning validates the marked records and lists
 * warnings without writing anything. Assembly rebuilds the surviving base record's split from
 * every record's lines, moves the other records' attachments onto it, and deletes those records.
 * Assembly does all of this inside one database transaction on the shared context, and returns
 * without committing when any step reports failure.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Склейка нескольких записей в одну с одним счётом: большой чек из одной покупки.</summary>
/// <remarks>
/// Собирается расход, и только так. Перевод, доход или остаток в чек не складываются. Все собираемые записи
/// живут с одного счёта: чек оплачивают с него одного. Связанные записи не собираются вовсе: комиссия
/// банка, строка сценария, продажа из «Своего дела» с удержанием.
///
/// Вложения переезжают к оставляемой записи. Оставляется запись с чеком, а без него — первая по порядку.
///
/// Состав собранной строится строка в строку из отметок, в порядке дня и разбиения. Общее примечание берётся,
/// только если оно у всех записей одно.
/// </remarks>
public sealed partial class СлужбаСборкиЧека
{
    /// <summary>
    /// Used by every method here and handed to СлужбаОпераций during assembly, so that service's
    /// writes go through the same context the transaction was opened on.
    /// </summary>
    private readonly КонтекстБазы контекст;

    public СлужбаСборкиЧека(КонтекстБазы база)
    {
        контекст = база;
    }

    /// <summary>
    /// Разбор отметок перед склейкой: что выйдет и о чём предупредить.
    /// </summary>
    public (ПланСборки? План, string? Возражение) Спланировать(IReadOnlyList<Guid> иды)
    {
        (var записи, var основа, var возражение) = Отобрать(иды);
        // Selection reports only the first failed check; on an objection the base is null and no
        // plan is built.
        if (возражение != null)
        {
            return (null, возражение);
        }

        var оговорки = new List<string>();

        void AddDifferenceNote<T>(Func<Операция, T?> поле, string что, Func<T, string> имя) where T : struct
        {
            // Null counts as a value of its own, so a record without a store next to one with a
            // store already counts as a difference.
            if (записи.Select(поле).Distinct().ToList().Count > 1)
            {
                var общ = Общее(записи, основа, поле);
                if (общ != null)
                {
                    оговорки.Add($"{что} у записей разный — у собранной будет «{имя(общ.Value)}».");
                }
            }
        }

        // Each name lookup queries the database and shows "?" when the id is not found.
        string StoreNameOf(Guid ид) =>
            контекст.Магазины.AsNoTracking().Where(м => м.Ид == ид).Select(м => м.Название).FirstOrDefault() ?? "?";
        string ParticipantNameOf(Guid ид) =>
            контекст.Участники.AsNoTracking().Where(у => у.Ид == ид).Select(у => у.Название).FirstOrDefault() ?? "?";
        string ContactNameOf(Guid ид) =>
            контекст.Контакты.AsNoTracking().Where(к => к.Ид == ид).Select(к => к.Название).FirstOrDefault() ?? "?";

        AddDifferenceNote<Guid>(о => о.МагазинИд, "Магазин", StoreNameOf);
        AddDifferenceNote<Guid>(о => о.УчастникИд, "Участник", ParticipantNameOf);
        AddDifferenceNote<Guid>(о => о.КонтактИд, "Контакт", ContactNameOf);

        // These are the records that will be deleted after the merge; their attachments are the
        // ones that move.
        var прочие = записи.Where(о => о.Ид != основа.Ид).Select(о => о.Ид).ToList();
        // The base is excluded because it is the record that stays.
        var ноМатчей = записи.Count(о => о.Ид != основа.Ид && о.ОтпечатокИмпорта != null);
        if (ноМатчей > 0)
        {
            оговорки.Add(
                $"Записей, загруженных из выписки или старой базы: {ноМатчей}. Если загрузить тот же файл снова, " +
                "они придут заново отдельными записями.");
        }

        var прицеплено = контекст.Вложения.AsNoTracking()
            .Count(в => в.ОперацияИд != null && прочие.Contains(в.ОперацияИд.Value));
        if (прицеплено > 0)
        {
            оговорки.Add($"Вложения ({прицеплено}) переедут в собранную запись.");
        }

        // Selection has already ensured each record has exactly one movement and all share one
        // account, so the base's movement gives the account for all; a missing account yields an
        // empty name.
        var счёт = основа.Движения[0].СчётИд;
        var имяСчёта = контекст.Счета.AsNoTracking()
            .Where(с => с.Ид == счёт)
            .Select(с => с.Название)
            .FirstOrDefault() ?? string.Empty;

        // The total is the sum of the split lines, taken before subtracting the paid amounts that
        // assembly turns into a discount.
        return (new ПланСборки(
            основа.Ид,
            записи.Count,
            записи.Sum(о => о.Разбиение.Count),
            записи.Sum(о => о.Разбиение.Sum(р => р.Сумма)),
            основа.Дата,
            имяСчёта,
            оговорки), null);
    }

    /// <summary>
    /// Общее поле записей, а когда оно разное — то, что задано у оставляемой, а если у неё пусто — первое заданное.
    /// </summary>
    private static T? Общее<T>(List<Операция> записи, Операция основа, Func<Операция, T?> поле) where T : struct
    {
        // Example: stores [null, A, B] with a base that has no store give A, the first set value
        // in record order; if every record has null, null is returned.
        var значения = записи.Select(поле).Distinct().ToList();
        if (значения.Count == 1)
        {
            return значения[0];
        }

        var второе = поле(основа);

        return второе
            ?? записи.Select(поле).FirstOrDefault(з => з != null);
    }

    /// <summary>
    /// Общее поле записей, а когда оно разное — пусто.
    /// </summary>
    private static Guid? ОбщееИлиНичего(List<Операция> записи, Func<Операция, Guid?> поле)
    {
        // Used for the project: when projects differ the merged record gets none, while each line
        // keeps its record's project through the fallback in Собрать.
        var значения = записи.Select(поле).Distinct().ToList();
        return значения.Count == 1 ? значения[0] : null;
    }

    /// <summary>
    /// Примечание записи-строки плюс общее примечание записи.
    /// </summary>
    private static string? Примечание(string своё, string? записи)
    {
        // Example: line note "milk" with record note "shop" gives "milk · shop"; a line note
        // already containing "Shop" in any letter case is kept as is; two blank notes give null.
        var своёТекст = !string.IsNullOrWhiteSpace(своё);
        if (string.IsNullOrWhiteSpace(записи))
        {
            return своёТекст ? своё : null;
        }

        if (!своёТекст)
        {
            return записи;
        }

        return своё.Contains(записи, StringComparison.OrdinalIgnoreCase) ? своё : своё + " · " + записи;
    }

    /// <summary>
    /// Примечание, общее для всех записей — только оно переезжает в собранную целиком.
    /// </summary>
    private static string? ОбщееПримечание(List<Операция> записи)
    {
        // Blank notes become null before comparing, so if some records have a note and others do
        // not, there is no common note and each record's note goes into its lines instead.
        var значения = записи
            .Select(о => string.IsNullOrWhiteSpace(о.Примечание) ? null : о.Примечание)
            .Distinct()
            .ToList();

        return значения.Count == 1 ? значения[0] : null;
    }

    /// <summary>
    /// Собирает записи по отметкам.
    /// </summary>
    public ИтогЗаписи Собрать(IReadOnlyList<Guid> иды)
    {
        (var записи, var основа, var возражение) = Отобрать(иды);
        if (возражение != null)
        {
            return ИтогЗаписи.Плохо(new Возражение(nameof(иды), возражение));
        }

        var примечание = ОбщееПримечание(записи);
        var состав = new List<СтрокаВвода>();
        var скидка = 0L;
        foreach (var запись in записи)
        {
            // Lines are taken record by record in selection order, and within a record by their
            // own order, which fixes the order of the merged split.
            foreach (var строка in запись.Разбиение.OrderBy(р => р.Порядок))
            {
                // A line without a project takes its record's project. The record note is appended
                // to the line only when there is no common note, because a common note goes to the
                // merged record once.
                состав.Add(new СтрокаВвода(
                    строка.СтатьяИд,
                    строка.Сумма,
                    строка.ПроектИд ?? запись.ПроектИд,
                    строка.Количество,
                    строка.ЕдиницаИзмеренияИд,
                    Примечание(строка.Примечание, примечание == null ? запись.Примечание : null),
                    строка.СкидкаСотых,
                    строка.ТоварИд,
                    строка.МестоИд));
            }

            скидка += запись.Разбиение.Sum(р => р.Сумма) - Math.Abs(запись.Движения[0].Сумма);
        }

        var прочие = записи
            .Where(о => о.Ид != основа.Ид)
            .Select(о => о.Ид)
            .ToList();

        // Rewriting the base, moving attachments and deleting the others must succeed together.
        // Every early return skips Commit, and Dispose in finally then rolls the transaction back.
        var транзакция = контекст.Database.BeginTransaction();
        try
        {
            var служба = new СлужбаОпераций(контекст);
            // Store, participant and contact fall back to the base's value or the first set one.
            // The project is dropped when it differs, and a negative total difference is clamped
            // to zero.
            var итог = служба.ПереписатьРасход(
                основа.Ид,
                основа.Дата,
                основа.Движения[0].СчётИд,
                состав,
                Общее(записи, основа, о => о.МагазинИд),
                Общее(записи, основа, о => о.УчастникИд),
                ОбщееИлиНичего(записи, о => о.ПроектИд),
                примечание,
                Общее(записи, основа, о => о.КонтактИд),
                Math.Max(0, скидка));
            if (!итог.Удалось)
            {
                return итог;
            }

            var общиеСтатьи = записи.Select(о => о.ОбщаяСтатьяИд).Distinct().ToList();
            // The common category stays only when every record has the same one, null included.
            служба.ПоставитьОбщуюСтатью(основа.Ид, общиеСтатьи.Count == 1 ? общиеСтатьи[0] : null);

            // This query is tracked, unlike the loaded records, so the reassigned ids are written
            // by SaveChanges.
            foreach (var вложение in контекст.Вложения
                         .Where(в => в.ОперацияИд != null && прочие.Contains(в.ОперацияИд.Value))
                         .ToList())
            {
                вложение.ОперацияИд = основа.Ид;
            }

            // Saved before deletion, so no attachment still points at a record being deleted.
            контекст.SaveChanges();

            // A non-empty second part of the batch-delete result is reported as a missing record
            // and aborts the merge.
            if (служба.УдалитьПачкой(прочие, null).Item2.Count > 0)
            {
                return ИтогЗаписи.Плохо(new Возражение("операцияИд", "Операция не найдена."));
            }

            транзакция.Commit();
            return ИтогЗаписи.Хорошо(основа.Ид);
        }
        finally
        {
            транзакция.Dispose();
        }
    }

    /// <summary>
    /// Проверяет отметки и отдаёт записи в порядке, в котором сборка разносит состав.
    /// </summary>
    /// <remarks>
    /// Основа — первая запись с чеком, а если чека нет ни у одной — первая по порядку.
    /// </remarks>
    private (List<Операция> Записи, Операция? Основа, string? Возражение) Отобрать(IReadOnlyList<Guid> иды)
    {
        // Duplicate ids are dropped first, so marking the same record twice does not count as two.
        var список = иды.Distinct().ToList();
        if (список.Count < 2)
        {
            return ([], null, "Отметьте хотя бы две записи — собирать одну не во что.");
        }

        // Sorting runs in memory after loading. Records are ordered by position in the day, then
        // by time with timeless records placed last, then by creation time.
        var записи = контекст.Операции
            .AsNoTracking()
            .Include(о => о.Движения)
            .Include(о => о.Разбиение)
            .Where(о => список.Contains(о.Ид))
            .ToList()
            .OrderBy(о => о.ПорядокВДне)
            .ThenBy(о => о.Время ?? TimeOnly.MaxValue)
            .ThenBy(о => о.СозданоUtc)
            .ToList();
        // On an objection the loaded records are still returned, but the base is null.
        var возражение = CheckCompatibility();
        if (возражение != null)
        {
            return (записи, null, возражение);
        }

        // A record that already carries a receipt survives, so its receipt stays; the check below
        // allows at most one such record.
        var основа = записи.FirstOrDefault(о => о.ОтпечатокЧека != null) ?? записи[0];
        return (записи, основа, null);

        string? CheckCompatibility()
        {
            // Because the ids were deduplicated, a shorter list means some marked records no
            // longer exist.
            if (записи.Count != список.Count)
            {
                return "Часть отмеченных записей не нашлась — перечитайте ленту.";
            }

            if (записи.Any(о => о.Вид != ВидОперации.Расход))
            {
                return "Собираются только расходы: переводы, доходы и остатки в чек не складываются.";
            }

            if (записи.Select(о => о.Дата).Distinct().Count() > 1)
            {
                return "У записей разные даты — чек бывает одного дня. Отметьте записи одной даты.";
            }

            // This must come before the account checks, which read Движения[0] and would fail on a
            // record without movements.
            if (записи.Any(о => о.Движения.Count != 1))
            {
                return "Среди записей есть оплаченная с двух счетов — такую в сборку не взять.";
            }

            if (записи.Select(о => о.Движения[0].СчётИд).Distinct().Count() > 1)
            {
                return "Записи с разных счетов — чек оплачивают с одного. Отметьте записи одного счёта.";
            }

            if (записи.Any(о => Связана(о)))
            {
                return "Среди записей есть связанные — с комиссией банка, из сценария или «Своего дела» (продажа с удержанием); такие не собираются.";
            }

            if (записи.Any(о => ИзПравилаКалендаря(о)))
            {
                return "Среди записей есть записи правила календаря — они не собираются: правило живёт своей записью.";
            }

            if (записи.Select(о => о.Подтверждена).Distinct().Count() > 1)
            {
                return "Среди записей есть запланированные и проведённые — соберите их по отдельности.";
            }

            if (записи.Count(о => о.ОтпечатокЧека != null) > 1)
            {
                return "К двум записям уже прицеплены чеки — два чека в одну запись не собрать.";
            }

            // By now every record shares this account, so the first record's account stands for
            // all. An account not found in the table does not block the merge.
            var счётИд = записи[0].Движения[0].СчётИд;
            var счёт = контекст.Счета.AsNoTracking().FirstOrDefault(с => с.Ид == счётИд);
            if (счёт != null && счёт.Архивный)
            {
                return "Счёт «" + счёт.Название + "» в архиве — верните его из архива, чтобы собрать.";
            }

            return null;
        }
    }

    /// <summary>Связана ли запись с другими в группу: комиссия банка, строка сценария, продажа с удержанием.</summary>
    private static bool Связана(Операция запись) => запись.ГруппаИд != null;

    /// <summary>Запись правила календаря (повторения).</summary>
    private static bool ИзПравилаКалендаря(Операция запись) => запись.ПовторениеИд != null;
}
