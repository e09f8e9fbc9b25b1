/*
 * Builds spreadsheet rows for hierarchical exports: an account tree with balances and movements,
 * an article tree with per-year sums, and a month-by-month branch report. It also holds small
 * helper objects that filter and project operation rows. The recursive builders reserve a row for
 * a node, descend into its children, and then fill the reserved row with the totals collected from
 * below. This places each parent above its children while still showing aggregated figures. Each
 * nested class holds the dictionaries and formatting settings that its recursive calls share.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Выгрузка;

public sealed partial class СлужбаВыгрузки
{
    private sealed partial class AccountPathBuilder
    {
        /// <summary>
        /// Walks the account subtree depth-first. It returns the base-currency amount, the set of
        /// operation ids touching the subtree, and its earliest and latest movement dates, so the
        /// caller can fold these into its own parent row.
        /// </summary>
        internal (decimal?, HashSet<Guid>, DateOnly?, DateOnly?) BuildAccountRow(Счёт счёт, int уровень)
        {
            // A placeholder row is appended before any recursion, so this account's row stays
            // above every row its children add; the placeholder is overwritten at the end.
            int номер = лист.Строки.Count;
            лист.Строка();
            // Starts at zero so children can be added to it. Once any child reports null, the
            // total stays null, so one unconvertible account blanks every ancestor's base column.
            decimal? вБазовой = 0m;
            var операции = new HashSet<Guid>();
            DateOnly? первая = null;
            DateOnly? последняя = null;
            object?[] ячейки;
            if (счёт.ЭтоГруппа)
            {
                foreach (var дочерний in поРодителю[счёт.Ид].OrderBy(х => х.Порядок).ThenBy(х => х.Название))
                {
                    var (сумма, ид, с, по) = BuildAccountRow(дочерний, уровень + 1);
                    // Children returning 10, null and 5 leave the running total at 10, then null,
                    // then null.
                    вБазовой = вБазовой.HasValue && сумма.HasValue ? вБазовой + сумма : null;
                    операции.UnionWith(ид);
                    первая = Меньшая(первая, с);
                    последняя = Большая(последняя, по);
                }
                ячейки =
                [
                    new string(' ', уровень * 3) + счёт.Название,
                    BuildAccountPath(счёт),
                    "папка",
                    null,
                    null,
                    вБазовой is { } итог ? Целых(итог, знаковБазовой) : null,
                    null,
                    null,
                    операции.Count == 0 ? null : операции.Count,
                    первая,
                    последняя,
                    счёт.Архивный ? "да" : null,
                    счёт.Примечание,
                ];
            }
            else
            {
                long остаток = остатки.GetValueOrDefault(счёт.Ид);
                // A zero balance skips conversion and counts as 0m; only a nonzero balance is
                // passed through the currency conversion.
                вБазовой = остаток != 0 ? курсы.ВБазовой(остаток, счёт.ЕдиницаИд, сегодня) : 0m;
                // An account with no movements gets an empty list, so the sums below are 0 and
                // both dates stay null.
                var свои = движения.GetValueOrDefault(счёт.Ид) ?? [];
                foreach (var д in свои)
                    операции.Add(д.ОперацияИд);
                // Only movements dated from начало through сегодня inclusive count, and expense is
                // summed as a positive figure. For example, +300, -120 and +50 in range give
                // приход 350 and расход 120.
                long приход = свои.Where(д => д.Дата >= начало && д.Дата <= сегодня && д.Сумма > 0).Sum(д => д.Сумма);
                long расход = свои.Where(д => д.Дата >= начало && д.Дата <= сегодня && д.Сумма < 0).Sum(д => -д.Сумма);
                // The first and last dates span all of the account's movements, not just the
                // reporting window.
                if (свои.Count > 0)
                {
                    первая = свои.Min(д => д.Дата);
                    последняя = свои.Max(д => д.Дата);
                }
                ячейки =
                [
                    new string(' ', уровень * 3) + счёт.Название,
                    BuildAccountPath(счёт),
                    ВидСчётаСловом(счёт.Вид),
                    Символ(счёт),
                    Целых(остаток, счёт),
                    вБазовой is { } сумма ? Целых(сумма, знаковБазовой) : null,
                    приход == 0 ? null : Целых(приход, счёт),
                    расход == 0 ? null : Целых(расход, счёт),
                    операции.Count == 0 ? null : операции.Count,
                    первая,
                    последняя,
                    счёт.Архивный ? "да" : null,
                    счёт.Примечание,
                ];
            }
            // The second argument marks folder rows so the sheet can treat them as group rows.
            лист.Строки[номер] = new КнигаXlsx.Строка(ячейки, счёт.ЭтоГруппа);
            return (вБазовой, операции, первая, последняя);
        }
    }

    /// <summary>
    /// Shared by every recursive BuildArticleRows call. It holds sums keyed by (article id, year),
    /// record ids and last dates per article, and the article lookups by parent and by id.
    /// </summary>
    private sealed class ExportState
    {
        public int[] годы = null!;
        public Dictionary<(Guid, int), decimal> суммы = null!;
        public Dictionary<Guid, HashSet<Guid>> записи = null!;
        public Dictionary<Guid, DateOnly> последняя = null!;
        public ILookup<Guid?, Статья> поРодителю = null!;
        public Dictionary<Guid, Статья> поИд = null!;
        public int знаков;
        /// <summary>
        /// These formatters start null and are set to FormatSigned on first use by the row writer.
        /// </summary>
        public Func<decimal, object?>? FormatGroupCell;
        public Func<decimal, object?>? FormatArticleCell;
        public Func<decimal, object?>? FormatTotalCell;

        /// <summary>
        /// A zero amount becomes null, which leaves the cell blank instead of showing 0.
        /// </summary>
        internal object? FormatSigned(decimal с) => с == 0 ? null : Целых(с, знаков);
    }

    private sealed class ArticleRowWriter
    {
        public ТипСтатьи тип;
        public ExportState State = null!;
        public Func<Статья, bool>? ArticleFilter;

        /// <summary>
        /// Returns per-year sums, record ids and the latest date for the article and its same-type
        /// descendants, writing one row per article plus an optional "без уточнения" row.
        /// </summary>
        internal (decimal[], HashSet<Guid>, DateOnly?) BuildArticleRows(Статья статья, int уровень, ref SheetHandle a)
        {
            int номер = a.лист.Строки.Count;
            a.лист.Строка();
            // There is one slot per entry of годы, in that order; a year with no stored sum
            // contributes 0.
            decimal[] суммы = State.годы.Select(г => State.суммы.GetValueOrDefault((статья.Ид, г))).ToArray();
            // Copied into a new set so that merging children's ids never changes the sets held in
            // State.
            var записи = new HashSet<Guid>(State.записи.GetValueOrDefault(статья.Ид) ?? []);
            DateOnly? последняя = State.последняя.TryGetValue(статья.Ид, out var дата) ? дата : null;
            // Only children of the writer's own type count, so an article with children only of
            // another type is written as a plain row.
            var дочерние = State.поРодителю[статья.Ид]
                .Where(IsOfType)
                .OrderBy(х => х.Порядок)
                .ThenBy(х => х.Название)
                .ToList();
            bool группа = дочерние.Count > 0;
            // A group's own records get a separate row. It is written right after the group's
            // placeholder, so it appears first under the group and carries only the article's own
            // sums, before children are added.
            if (группа && записи.Count > 0)
            {
                var строка = new List<object?>
                {
                    new string(' ', (уровень + 1) * 3) + "без уточнения",
                    ПутьСтатьи(статья.Ид, State.поИд) + " / без уточнения",
                };
                строка.AddRange(суммы.Select(State.FormatGroupCell ??= State.FormatSigned));
                decimal итог = суммы.Sum();
                // The trailing null leaves the archive column empty for this row.
                строка.AddRange([итог == 0 ? null : Целых(итог, State.знаков), записи.Count, последняя, null]);
                a.лист.Строка(false, строка.ToArray());
            }
            foreach (var дочерняя in дочерние)
            {
                // Child sums are added year by year after the "без уточнения" row is written, so
                // that row never includes them.
                var (свои, ид, датаДочерней) = BuildArticleRows(дочерняя, уровень + 1, ref a);
                for (int г = 0; г < State.годы.Length; г++)
                    суммы[г] += свои[г];
                записи.UnionWith(ид);
                последняя = Большая(последняя, датаДочерней);
            }
            var ячейки = new List<object?>
            {
                new string(' ', уровень * 3) + статья.Название,
                ПутьСтатьи(статья.Ид, State.поИд),
            };
            ячейки.AddRange(суммы.Select(State.FormatArticleCell ??= State.FormatSigned));
            decimal всего = суммы.Sum();
            ячейки.AddRange(
            [
                всего == 0 ? null : Целых(всего, State.знаков),
                записи.Count == 0 ? null : записи.Count,
                последняя,
                статья.Архивная ? "да" : null,
            ]);
            // The group flag is true only when same-type children exist.
            a.лист.Строки[номер] = new КнигаXlsx.Строка(ячейки.ToArray(), группа);
            return (суммы, записи, последняя);
        }

        internal bool IsOfType(Статья х) => х.Тип == тип;
    }

    private sealed class OperationFilter
    {
        public DateOnly с;
        public DateOnly по;
        public Dictionary<Guid, Guid> единицы = null!;
        public List<Статья> статьи = null!;
        public Dictionary<(Guid, int), decimal> суммы = null!;
        public int знаков;

        /// <summary>
        /// An operation counts only if it has an entry in единицы and НеУчитывать.Строка does not
        /// flag its note or line note.
        /// </summary>
        internal bool IsCountedOperation(OperationFlatRow<Guid, ВидОперации, Guid, long, DateOnly, string, string> х) =>
            единицы.ContainsKey(х.Ид) && !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки);

        /// <summary>
        /// The единицы indexer throws for an unknown id, so this must run only on rows that passed
        /// IsCountedOperation.
        /// </summary>
        internal OperationItem<ВидОперации, Guid, long, DateOnly, Guid> ToOperationItem(
            OperationFlatRow<Guid, ВидОперации, Guid, long, DateOnly, string, string> х) =>
            new(х.Вид, х.СтатьяИд, х.Сумма, х.Дата, единицы[х.Ид]);
    }

    private sealed class BranchWriter
    {
        public ТипСтатьи тип;
        public OperationFilter OperationSource = null!;

        /// <summary>
        /// Writes one row per article of the given type under родитель, ordered by Порядок, then
        /// recurses into it. Month totals are added only from the top level.
        /// </summary>
        internal void WriteBranch(Guid? родитель, int уровень, ref SheetTotals a)
        {
            var статьи = OperationSource.статьи;
            var суммы = OperationSource.суммы;
            int знаков = OperationSource.знаков;
            foreach (var статья in статьи.Where(х => х.РодительИд == родитель && х.Тип == тип).OrderBy(х => х.Порядок))
            {
                // Sums are taken over every article whose path Путь.ВходитВ places within this
                // one, so each row shows the branch total.
                var ветвь = статьи.Where(х => Путь.ВходитВ(х.Путь, статья.Путь)).Select(х => х.Ид).ToHashSet();
                // Month keys 1..12 map to array indexes 0..11.
                decimal[] месяцы = Enumerable.Range(1, 12)
                    .Select(м => ветвь.Sum(ид => суммы.GetValueOrDefault((ид, м))))
                    .ToArray();
                decimal всего = месяцы.Sum();
                // A zero branch total drops the row and its whole subtree. For example, +5 in
                // January and -5 in February still add up to zero and hide the branch.
                if (всего == 0)
                    continue;

                var строка = new List<object?> { new string(' ', уровень * 3) + статья.Название };
                foreach (decimal сумма in месяцы)
                    строка.Add(сумма == 0 ? null : Целых(сумма, знаков));
                строка.Add(Целых(всего, знаков));
                // Children of any type count here, unlike the type filter used for the rows
                // themselves.
                bool естьДочерние = статьи.Any(х => х.РодительИд == статья.Ид);
                a.лист.Строка(естьДочерние, строка.ToArray());
                // Only top-level rows feed итогМесяцев, because each nested article's sums are
                // already inside its ancestor's branch total.
                if (уровень == 0)
                {
                    for (int м = 0; м < 12; м++)
                        a.итогМесяцев[м] += месяцы[м];
                }
                if (естьДочерние)
                {
                    // These are the article's directly posted amounts, excluding descendants,
                    // shown as "без уточнения" only when they sum to nonzero.
                    decimal[] свои = Enumerable.Range(1, 12)
                        .Select(м => суммы.GetValueOrDefault((статья.Ид, м)))
                        .ToArray();
                    if (свои.Sum() != 0)
                    {
                        var безУточнения = new List<object?> { new string(' ', (уровень + 1) * 3) + "без уточнения" };
                        foreach (decimal сумма in свои)
                            безУточнения.Add(сумма == 0 ? null : Целых(сумма, знаков));
                        безУточнения.Add(Целых(свои.Sum(), знаков));
                        a.лист.Строка(false, безУточнения.ToArray());
                    }
                }
                WriteBranch(статья.Ид, уровень + 1, ref a);
            }
        }
    }

    private sealed class GroupingContext
    {
        public Dictionary<Guid, Статья> статьи = null!;
        public DateOnly с;
        public DateOnly по;
        public Dictionary<Guid, Guid> единицы = null!;
        public Dictionary<Guid, string> участники = null!;
        public Func<IGrouping<Guid, KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)>>, ТипСтатьи>? GroupTypeSelector;
        public Func<IGrouping<Guid, KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)>>, int>? GroupOrderSelector;
        public Func<KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)>, string>? EntryPathSelector;

        /// <summary>
        /// Climbs parents until an article has no parent id or its parent is missing from статьи;
        /// that last article is returned.
        /// </summary>
        internal Статья FindRootArticle(Статья статья)
        {
            var корень = статья;
            while (корень.РодительИд is { } родительИд && статьи.TryGetValue(родительИд, out var родитель))
                корень = родитель;
            return корень;
        }

        internal bool HasUnit(ParticipantOperationRow<Guid, ВидОперации, DateOnly, Guid?, Guid, long> х) =>
            единицы.ContainsKey(х.Ид);

        internal ParticipantOperationItem<ВидОперации, DateOnly, Guid?, Guid, long, Guid> ToParticipantItem(
            ParticipantOperationRow<Guid, ВидОперации, DateOnly, Guid?, Guid, long> х) =>
            new(х.Вид, х.Дата, х.УчастникИд, х.СтатьяИд, х.Сумма, единицы[х.Ид]);

        /// <summary>
        /// A null key or a participant missing from участники both yield an empty name.
        /// </summary>
        internal string GetParticipantName(IGrouping<Guid?, KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)>> г) =>
            г.Key is { } ид ? участники.GetValueOrDefault(ид, "") : "";

        /// <summary>
        /// The indexer requires the group key to be an id present in статьи.
        /// </summary>
        internal ТипСтатьи GetGroupType(IGrouping<Guid, KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)>> г) =>
            статьи[г.Key].Тип;

        internal int GetGroupOrder(IGrouping<Guid, KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)>> г) =>
            статьи[г.Key].Порядок;

        /// <summary>
        /// Item3 of the key tuple is used as the article id for the path lookup.
        /// </summary>
        internal string GetEntryPath(KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)> к) =>
            статьи[к.Key.Item3].Путь;
    }

    private sealed partial class ExportFilter
    {
        public Dictionary<Guid, Статья> статьи = null!;
        public DateOnly с;
        public DateOnly по;
        public Dictionary<Guid, MovementInfo<Guid, Guid, Guid>> движенияЗаписей = null!;

        /// <summary>
        /// Climbs the same way as FindRootArticle, stopping at a missing or null parent.
        /// </summary>
        internal Статья FindTopArticle(Статья ст)
        {
            var верхняя = ст;
            while (верхняя.РодительИд is { } родительИд && статьи.TryGetValue(родительИд, out var родитель))
                верхняя = родитель;
            return верхняя;
        }

        /// <summary>
        /// Keeps only operations that have an entry in движенияЗаписей.
        /// </summary>
        internal bool HasRecords(OperationProjection<Guid, ВидОперации, DateOnly, Guid?, Guid?, Guid?, Guid?, Guid, Guid?, long> х) =>
            движенияЗаписей.ContainsKey(х.Ид);
    }
}
