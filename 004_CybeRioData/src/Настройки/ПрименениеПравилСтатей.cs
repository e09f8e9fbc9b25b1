using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Ретроактивное применение правил автоотнесения к имеющимся операциям.
/// <para>Проходит по импортированным и чековым расходам и доходам периода и подбирает статью
/// по тому же правилу, что сработало бы при вводе новой <i>(<see cref="ПравилаСтатей"/>)</i>:
/// у операции из одной строки — по примечанию и магазину, у чека — по правилу магазина и по
/// правилам позиций, кроме позиций, чья статья уже есть в памяти товаров.</para>
/// <para>Общую статью чека из нескольких строк ставит, только если её нет. Проекты проставляет
/// правило (<see cref="ПравилоСтатьи.ПроектИд"/>) — строкам, у которых, как и у операции,
/// проекта нет.</para>
/// </summary>
public static class ПрименениеПравилСтатей
{
    /// <summary>Размер пачки сохранения: операция с разбиением тянется вместе с деревом —
    /// так change-tracker не распухает на тысячах записей.</summary>
    private const int РазмерПачки = 300;

    /// <summary>Находит правки статей по правилам — без записи: сначала просмотр,
    /// потом <see cref="Применить"/> ровно этого списка. Учитываются только правила
    /// неархивных статей типа операции; операции, где у строки статья другого типа
    /// или её нет, пропускаются.</summary>
    public static List<ПравкаПоПравилу> Найти(КонтекстБазы база, DateOnly с, DateOnly по)
    {
        var статьи = база.Статьи.AsNoTracking().ToDictionary(ст => ст.Ид);
        var правила = ПравилаСтатей.Прочитать(база)
            .Where(п => статьи.TryGetValue(п.СтатьяИд, out var ст) && !ст.Архивная)
            .ToList();
        // No usable rules means no proposals, so operations and shops are never loaded.
        if (правила.Count == 0) return [];

        // Articles missing from the dictionary show as "—" in descriptions rather than throwing.
        string название(Guid ид) => статьи.TryGetValue(ид, out var ст) ? ст.Название : "—";
        var магазины = база.Магазины.AsNoTracking().ToDictionary(м => м.Ид, м => м.Название);
        // Only open projects are kept, so a rule pointing to a closed project never assigns one.
        var проекты = база.Проекты.AsNoTracking().Where(п => п.Открыт)
            .ToDictionary(п => п.Ид, п => п.Название);
        var чеки = new ИмпортЧеков.СлужбаИмпортаЧеков(база);
        // Caches the product-memory lookup per exact note, including null results, so each
        // distinct note is queried once per call.
        var памятьТоваров = new Dictionary<string, Guid?>(StringComparer.Ordinal);

        var операции = база.Операции.AsNoTracking()
            .Include(о => о.Разбиение)
            .Where(о => о.Дата >= с && о.Дата <= по
                        && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход)
                        && (о.ОтпечатокИмпорта != null || о.ОтпечатокЧека != null))
            .OrderBy(о => о.Дата).ThenBy(о => о.ПорядокВДне)
            .ToList();

        var списокПравок = new List<ПравкаПоПравилу>();
        foreach (var о in операции)
        {
            var тип = о.Вид == ВидОперации.Расход ? ТипСтатьи.Расход : ТипСтатьи.Доход;
            // Rules are filtered per operation, so an expense only matches expense-article rules
            // and an income only matches income-article rules.
            var пригодные = правила.Where(п => статьи[п.СтатьяИд].Тип == тип).ToList();
            if (пригодные.Count == 0) continue;

            var магазин = о.МагазинИд is { } мид ? магазины.GetValueOrDefault(мид, string.Empty) : string.Empty;
            // Ordering by Порядок then Ид makes "the first part" and the description order
            // deterministic.
            var разбиение = о.Разбиение.OrderBy(р => р.Порядок).ThenBy(р => р.Ид).ToList();
            // If any line has no article or an article of the other type, the whole operation is
            // skipped.
            if (разбиение.Count == 0 || разбиение.Any(ч => !статьи.TryGetValue(ч.СтатьяИд, out var ст) || ст.Тип != тип)) continue;
            // A non-receipt operation with several lines has no single line to retarget, so it is
            // left alone.
            if (о.ОтпечатокЧека is null && разбиение.Count > 1) continue;

            var изменится = new List<(Guid Ид, Guid СтатьяИд)>();     // части и их новые статьи
            var проектыЧастям = new List<(Guid Ид, Guid ПроектИд)>();  // части и назначенные им проекты
            Guid? сменаОбщей = null;
            var описания = new List<string>();

            if (о.ОтпечатокЧека is null)
            {
                var часть = разбиение[0];
                // The shop name is offered both as text to match and as the shop, so shop rules
                // and word rules can both fire.
                var сработало = ПравилаСтатей.Подобрать(
                    пригодные,
                    new[] { о.Примечание, часть.Примечание, магазин },
                    new[] { магазин });
                if (сработало is not null && сработало.Правило.СтатьяИд != часть.СтатьяИд)
                {
                    изменится.Add((часть.Ид, сработало.Правило.СтатьяИд));
                    описания.Add($"«{название(часть.СтатьяИд)}» → «{название(сработало.Правило.СтатьяИд)}» " +
                                 $"({(сработало.Правило.ПоМагазину ? "правило магазина" : "правило")} «{сработало.Слово}»)");
                }
                if (сработало is not null && назначитьПроект(сработало.Правило, часть, о, проекты) is { } ид)
                {
                    проектыЧастям.Add((часть.Ид, ид));
                    описания.Add($"проект «{проекты[ид]}» (правило «{сработало.Слово}»)");
                }
            }
            else
            {
                // Чек: правило магазина — по всем покупкам; память товаров — по позиции; разбор покупок.
                var магазинВсем = string.IsNullOrEmpty(магазин)
                    ? null : ПравилаСтатей.Подобрать(пригодные.Where(п => п.ПоМагазину), new[] { магазин });

                // An "all purchases" shop rule overrides every line and skips item rules and
                // product memory entirely.
                if (магазинВсем?.Правило is { ВсемПокупкам: true })
                {
                    foreach (var ч in разбиение.Where(ч => ч.СтатьяИд != магазинВсем.Правило.СтатьяИд))
                        изменится.Add((ч.Ид, магазинВсем.Правило.СтатьяИд));
                    // Only lines whose article actually differs are counted, e.g. 2 of 5 if three
                    // already match.
                    if (изменится.Count > 0)
                        описания.Add($"покупки ({изменится.Count} из {разбиение.Count}) → " +
                                     $"«{название(магазинВсем.Правило.СтатьяИд)}» (правило магазина " +
                                     $"«{магазинВсем.Слово}», всем покупкам)");
                    foreach (var ч in разбиение)
                        if (назначитьПроект(магазинВсем.Правило, ч, о, проекты) is { } ид) проектыЧастям.Add((ч.Ид, ид));
                    if (проектыЧастям.Count > 0)
                        описания.Add($"проект «{проекты[проектыЧастям[0].ПроектИд]}» покупкам ({проектыЧастям.Count})");
                }
                else
                {
                    // The record-level article is proposed only for multi-line receipts that have
                    // none yet.
                    if (магазинВсем is not null && о.ОбщаяСтатьяИд is null && разбиение.Count > 1)
                    {
                        сменаОбщей = магазинВсем.Правило.СтатьяИд;
                        описания.Add($"статья записи → «{название(магазинВсем.Правило.СтатьяИд)}» " +
                                     $"(правило магазина «{магазинВсем.Слово}»)");
                    }

                    var покупочных = пригодные.Where(п => !п.ПоМагазину).ToList();
                    var новые = new List<string>();
                    foreach (var часть in разбиение)
                    {
                        // Lines with blank notes cannot match an item rule or product memory.
                        if (покупочных.Count == 0 || string.IsNullOrWhiteSpace(часть.Примечание)) continue;
                        if (!памятьТоваров.TryGetValue(часть.Примечание, out var память))
                            памятьТоваров[часть.Примечание] = память = чеки.ВспомнитьСтатьюПозиции(часть.Примечание);
                        // A remembered product article takes precedence over rules, even when it
                        // differs from the line's current article.
                        if (память is not null)
                            continue;                                       // статья позиции уже в памяти товаров
                        var позиция = ПравилаСтатей.Подобрать(покупочных, new[] { часть.Примечание });
                        if (позиция is null) continue;
                        var проект = назначитьПроект(позиция.Правило, часть, о, проекты);
                        if (позиция.Правило.СтатьяИд != часть.СтатьяИд) изменится.Add((часть.Ид, позиция.Правило.СтатьяИд));
                        if (проект is not null) проектыЧастям.Add((часть.Ид, проект.Value));
                        if (позиция.Правило.СтатьяИд != часть.СтатьяИд || проект is not null)
                            новые.Add($"«{часть.Примечание}» → «{название(позиция.Правило.СтатьяИд)}»" +
                                      (проект is null ? string.Empty : $", проект «{проекты[проект.Value]}»"));
                    }
                    if (новые.Count > 0)
                        описания.Add("покупки: " + string.Join("; ", новые.Take(3)) +
                                     (новые.Count > 3 ? $" и ещё {новые.Count - 3}" : string.Empty));
                }
            }

            // Operations with nothing to change produce no entry, so the preview equals the set
            // that will be applied.
            if (изменится.Count == 0 && сменаОбщей is null && проектыЧастям.Count == 0) continue;
            списокПравок.Add(new ПравкаПоПравилу(
                о.Ид, о.Дата, разбиение.Sum(ч => ч.Сумма),
                магазин.Length > 0 ? магазин : о.Примечание ?? string.Empty,
                string.Join("; ", описания), изменится, сменаОбщей,
                проектыЧастям.Count > 0 ? проектыЧастям : null));
        }
        return списокПравок;
    }

    /// <summary>Применяет правки из <see cref="Найти"/>: статьи частей/общей статьи и
    /// проекты — ровно назначенные. В одной транзакции, пачками по <see cref="РазмерПачки"/>:
    /// операция с разбиением тянется вместе с деревом, и без пачек сохранение тысяч записей
    /// становится квадратичным (change-tracker сканирует всё отслеживаемое). Уже заданные
    /// общую статью и проекты не перетирает.
    /// Возвращается число исправленных операций.</summary>
    public static int Применить(КонтекстБазы база, IEnumerable<ПравкаПоПравилу> правки)
    {
        // Joins a caller's transaction if one exists, and commits only a transaction it opened
        // itself.
        using var транзакция = база.Database.CurrentTransaction is null ? база.Database.BeginTransaction() : null;
        var исправлено = 0;
        foreach (var пачка in правки.Chunk(РазмерПачки))
        {
            // Duplicate proposals for the same operation load it only once per batch.
            var иды = пачка.Select(п => п.ОперацияИд).Distinct().ToList();
            var книга = база.Операции.Include(о => о.Разбиение)
                .Where(о => иды.Contains(о.Ид)).ToDictionary(о => о.Ид);
            foreach (var правка in пачка)
            {
                // An operation deleted since the preview is skipped and not counted.
                if (!книга.TryGetValue(правка.ОперацияИд, out var о)) continue;   // за пачку исчезла — не тронем
                foreach (var (разбиениеИд, статья) in правка.Части)
                    if (о.Разбиение.FirstOrDefault(р => р.Ид == разбиениеИд) is { } часть) часть.СтатьяИд = статья;
                foreach (var (разбиениеИд, проект) in правка.Проекты ?? [])
                {
                    // у операции уже есть общий проект — части не трогаем
                    if (о.ПроектИд is not null) continue;
                    var ч = о.Разбиение.FirstOrDefault(р => р.Ид == разбиениеИд);
                    // Lines that gained a project since the preview keep it.
                    if (ч is { ПроектИд: null }) ч.ПроектИд = проект;
                }
                if (правка.ОбщаяСтатьяИд is { } новая && о.ОбщаяСтатьяИд is null) о.ОбщаяСтатьяИд = новая;
                // Counted even if every individual change was skipped by the guards above.
                исправлено++;
            }
            база.SaveChanges();
            // Detaches the saved batch so the next batch's saves scan only its own entities.
            база.ChangeTracker.Clear();
        }
        база.SaveChanges();
        транзакция?.Commit();
        return исправлено;
    }

    /// <summary>Проект по правилу: только открытый проект правила и только если проекта
    /// нет ни у части, ни у операции.</summary>
    private static Guid? назначитьПроект(ПравилоСтатьи правило, СтрокаРазбиения часть, Операция о, Dictionary<Guid, string> проекты)
        => правило.ПроектИд is { } ид && проекты.ContainsKey(ид) && (часть.ПроектИд ?? о.ПроектИд) is null ? ид : null;
}
