/*
 * Builds the "where money went" flow for a report, grouping each article type's amounts under its
 * root articles, with the largest root first and children sorted likewise. BuildFlow drives
 * ArticleFlowBuilder and a fresh ChildArticleFilter per root, and reads calculator state such as
 * статьи, счета and возвраты. The remaining small classes hold captured state for LINQ predicates
 * over report rows. Several cache their delegate in a nullable field with ??=, so the method group
 * is converted only once and then reused on later calls.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data;

public sealed partial class СлужбаОтчётаКуда
{
    private sealed partial class FlowSignCalculator
    {
        /// <summary>
        /// Returns one item per root article of тип whose total is positive, listing that root's
        /// positive direct children as its parts. When копитьВозвраты is set, negative child
        /// amounts are moved into the calculator's возвраты total instead of reducing the root.
        /// </summary>
        internal List<СтатьяПотока> BuildFlow(
            ТипСтатьи тип, Dictionary<Guid, decimal> суммы, bool копитьВозвраты)
        {
            var построитель = new ArticleFlowBuilder { Context = this, тип = тип, суммы = суммы };
            var результат = new List<СтатьяПотока>();
            foreach (var корень in статьи.Where(построитель.RootFilter ??= построитель.IsRootOfType))
            {
                var дети = new ChildArticleFilter { Parent = построитель, корень = корень };
                var прямые = статьи
                    .Where(дети.IsChildOfRoot)
                    .Select(построитель.ToFlowItemSelector ??= построитель.ToFlowItem)
                    .Where(ч => ч.Сумма != 0)
                    .ToList();

                // The root's own amount, excluding its children, converted by Деньги.ДоМинорной.
                var остаток = Деньги.ДоМинорной(суммы.GetValueOrDefault(корень.Ид));
                // With no nonzero child, the root represents itself with its whole branch sum.
                // Otherwise any nonzero own amount becomes an extra "без уточнения" part, so the
                // listed parts still cover the root's own postings.
                if (прямые.Count == 0)
                    прямые.Add(new СтатьяПотока(
                        корень.Ид, корень.Название,
                        построитель.SumOfBranch(корень),
                        []));
                else if (остаток != 0)
                    прямые.Add(new СтатьяПотока(корень.Ид, "без уточнения", остаток, []));

                // Subtracting negatives raises возвраты by their size: parts of -30 and -20 add
                // 50.
                if (копитьВозвраты)
                    возвраты -= прямые.Where(ч => ч.Сумма < 0).Sum(ч => ч.Сумма);

                var расходы = прямые.Where(ч => ч.Сумма > 0).ToList();
                // When returns are accumulated, only positive parts make up the total: parts 100
                // and -30 give 100. Otherwise the whole branch sum is used.
                var доход = копитьВозвраты ? расходы.Sum(ч => ч.Сумма) : построитель.SumOfBranch(корень);
                if (доход <= 0) continue;
                // True only when the sole positive part is the placeholder for the root itself, so
                // the root is not shown as its own child.
                var своя = расходы.Count == 1 && расходы[0].Ид == корень.Ид && расходы[0].Название == корень.Название;
                результат.Add(new СтатьяПотока(
                    корень.Ид, корень.Название, доход,
                    своя ? [] : [.. расходы.OrderByDescending(с => с.Сумма)]));
            }

            return [.. результат.OrderByDescending(к => к.Сумма)];
        }

        internal bool HasAccountKind(MovementRow6<Guid, DateOnly, Guid, Guid, long, Guid?> д) =>
            счета.TryGetValue(д.СчётИд, out var счёт) && счёт.Вид == ВидСчёта.Деньги;

        /// <summary>
        /// Decides by the balance at the end of the period. It falls back to the balance on the eve
        /// of the start only when the end balance is zero or the account is absent. For example, an
        /// end balance of 0 with a start balance of 500 gives true. Both dictionaries are built on
        /// first use and kept.
        /// </summary>
        internal bool HasPositiveBalance(Guid ид)
        {
            наКонец ??= Owner._капитал.НаДату(отрезок.По).Счета
                .ToDictionary(д => д.Ид, д => д.Своё);
            if (наКонец.GetValueOrDefault(ид) != 0)
                return наКонец[ид] > 0;

            наНачало ??= Owner._капитал.НаКанун(отрезок.С).Счета
                .ToDictionary(д => д.Ид, д => д.Своё);
            return наНачало.GetValueOrDefault(ид) > 0;
        }

        /// <summary>
        /// The account must be in счета, or the indexer throws. The flag is set only for Деньги
        /// accounts with a positive balance.
        /// </summary>
        internal ПереводПотока ToTransferItem(KeyValuePair<Guid, decimal> п) => new ПереводПотока(
            п.Key, счета[п.Key].Название, счета[п.Key].Вид,
            Деньги.ДоМинорной(п.Value),
            счета[п.Key].Вид == ВидСчёта.Деньги && HasPositiveBalance(п.Key));
    }

    /// <summary>
    /// A null записи applies no id restriction; the participant filter always applies.
    /// </summary>
    private sealed class AccountEntryFilter
    {
        public HashSet<Guid>? записи;
        public FlowSignCalculator Context = null!;

        internal bool Matches(СтрокаОтрезка строка) =>
            (записи == null || записи.Contains(строка.Ид)) &&
            Context.отбор.ПоКто(строка.УчастникИд);
    }

    private sealed class ArticleFlowBuilder
    {
        public ТипСтатьи тип;
        public Dictionary<Guid, decimal> суммы = null!;
        public FlowSignCalculator Context = null!;
        public Func<Статья, bool>? RootFilter;
        public Func<Статья, СтатьяПотока>? ToFlowItemSelector;

        /// <summary>
        /// Totals, via СуммаВетви, the amounts of every article of the same type whose path
        /// Путь.ВходитВ places under узел's path.
        /// </summary>
        internal long SumOfBranch(Статья узел) =>
            СуммаВетви(
                Context.статьи
                    .Where(с => с.Тип == тип && Путь.ВходитВ(с.Путь, узел.Путь))
                    .Select(с => с.Ид),
                суммы);

        internal bool IsRootOfType(Статья с) => с.Тип == тип && !с.РодительИд.HasValue;

        internal СтатьяПотока ToFlowItem(Статья с) =>
            new СтатьяПотока(с.Ид, с.Название, SumOfBranch(с), []);
    }

    private sealed class ChildArticleFilter
    {
        public Статья корень = null!;
        public ArticleFlowBuilder Parent = null!;

        /// <summary>
        /// Matches direct children only; deeper descendants are counted through each child's
        /// SumOfBranch.
        /// </summary>
        internal bool IsChildOfRoot(Статья с) =>
            с.Тип == Parent.тип && с.РодительИд == корень.Ид;
    }

    private sealed class AccountGroupFilter
    {
        public ОтборОтчёта о = null!;
        public FlowSignCalculator Context = null!;
        public Func<MovementRow6<Guid, DateOnly, Guid, Guid, long, Guid?>, bool>? ParticipantPredicate;

        /// <summary>
        /// A group passes when any row uses an allowed money account and its first row's
        /// participant passes the report filter.
        /// </summary>
        internal bool MatchesParticipantAndAccount(IGrouping<Guid, MovementRow6<Guid, DateOnly, Guid, Guid, long, Guid?>> г) =>
            г.Any(ParticipantPredicate ??= IsAllowedAccountRow) &&
            о.ПоКто(г.First().УчастникИд);

        internal bool IsAllowedAccountRow(MovementRow6<Guid, DateOnly, Guid, Guid, long, Guid?> д) =>
            Context.счета.TryGetValue(д.СчётИд, out var счёт) &&
            счёт.Вид == ВидСчёта.Деньги &&
            о.ПоСчёту(д.СчётИд);
    }

    private sealed class PassedIdsFilter
    {
        public HashSet<Guid> прошли = null!;

        internal bool IsPassed(MovementRow6<Guid, DateOnly, Guid, Guid, long, Guid?> д) => прошли.Contains(д.Ид);
    }

    private sealed class OutsideRangeFilter
    {
        public Отрезок отрезок;
        public HashSet<Guid> вне = null!;
        public СлужбаОтчётаКуда Report = null!;

        internal bool IsInside(СтрокаОтрезка с) => !вне.Contains(с.Ид);
    }

    private sealed class AccountRowFilter
    {
        public HashSet<Guid>? поСчетам;
        public OutsideRangeFilter Parent = null!;

        internal bool MatchesRow(СтрокаОтрезка с) =>
            (поСчетам == null || поСчетам.Contains(с.Ид)) &&
            Parent.Report.Отбор.ПоКто(с.УчастникИд);
    }

    private sealed class ExpenseSignFilter
    {
        public ОтборОтчёта отбор = null!;
        public HashSet<Guid> расходные = null!;
        public Func<СтрокаОтрезка, bool>? Predicate;

        /// <summary>
        /// Articles in расходные take their sign from Возврат.ЗнакРасхода. Other rows get 1 if
        /// Возврат.ЭтоДоход, else 0, and IsCounted rejects 0.
        /// </summary>
        internal int GetSign(СтрокаОтрезка строка)
        {
            if (расходные.Contains(строка.СтатьяИд))
                return Возврат.ЗнакРасхода(строка.Вид, строка.СтатьяИд, расходные);
            return Возврат.ЭтоДоход(строка.Вид, строка.СтатьяИд, расходные) ? 1 : 0;
        }

        internal bool IsCounted(СтрокаОтрезка строка) =>
            GetSign(строка) != 0 &&
            НеУчитывать.Строка(строка.Примечание, строка.ПримечаниеСтроки);
    }

    private sealed class AccountFilterState
    {
        public HashSet<Guid>? записи;
        public ExpenseSignFilter SignFilter = null!;

        internal bool IsSelectedRow(СтрокаОтрезка строка) =>
            (записи == null || записи.Contains(строка.Ид)) &&
            SignFilter.отбор.ПоКто(строка.УчастникИд);
    }

    private sealed class ExcludedIdFilter
    {
        public Отрезок отрезок;
        public HashSet<Guid> вне = null!;
        public IReadOnlySet<Guid>? только;
        public List<Guid> ид = null!;

        internal bool IsIncluded(OperationRow5<Guid, DateOnly, string?> о) =>
            !вне.Contains(о.Ид) &&
            (только == null || только.Contains(о.Ид));
    }

    private sealed class ProportionalShareCalc
    {
        public long неДеньгами;
        public long состав;

        /// <summary>
        /// Scales the split amount by неДеньгами/состав, multiplying first to keep precision, with
        /// integer division truncating. For example, неДеньгами 300, Сумма 50 and состав 200 give
        /// 75.
        /// </summary>
        internal (Guid СтатьяИд, long Сумма) ComputeShare(
            SplitRow3<Guid, Guid, long, string?> р) =>
            (р.СтатьяИд, неДеньгами * р.Сумма / состав);
    }
}
