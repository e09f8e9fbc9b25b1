/*
 * Support code for the export service's sheets. ArticleSelectors is a stateless set of small
 * projections and predicates that is handed to LINQ for ordering, grouping and filtering.
 * MonthlyBalanceState holds the data for the summary sheet and writes its rows: a name, a second
 * cell, twelve month cells and a final cell, with amounts converted from minor units. Its fields
 * must be filled before any writer is called. WriteAccountTree recurses through account groups and
 * records in безЦены the names of accounts that have null balances. AccountPathBuilder holds the
 * data for the accounts sheet and builds the display path of each account.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Выгрузка;

public sealed partial class СлужбаВыгрузки
{
    /// <summary>Shared field selectors of the export's sheets.</summary>
    private sealed partial class ArticleSelectors
    {
        /// <summary>
        /// The class has no fields, so one instance serves every caller.
        /// </summary>
        internal static readonly ArticleSelectors Shared = new();

        internal Guid ArticleId(Статья х) => х.Ид;

        internal Guid MemberId(Участник у) => у.Ид;

        internal string MemberName(Участник у) => у.Название;

        /// <summary>
        /// The first key item is the nullable parent id, which the export groups these entries by.
        /// </summary>
        internal Guid? ParentIdOfKey(KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)> к) => к.Key.Item1;

        /// <summary>
        /// Groups with a null key get 1 and all others get 0, so an ascending sort puts the
        /// unparented group last.
        /// </summary>
        internal int UnparentedGroupOrder(IGrouping<Guid?, KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)>> г) =>
            г.Key == null ? 1 : 0;

        internal Guid SecondKeyId(KeyValuePair<(Guid?, Guid, Guid), (decimal, decimal)> к) => к.Key.Item2;

        internal Guid ArticleGuid(Статья х) => х.Ид;

        internal Guid AccountId(Счёт х) => х.Ид;

        internal string AccountName(Счёт х) => х.Название;

        internal Guid ProjectId(Проект х) => х.Ид;

        internal string ProjectName(Проект х) => х.Название;

        internal Guid ShopId(Магазин х) => х.Ид;

        internal string ShopName(Магазин х) => х.Название;

        internal Guid ContactId(Контакт х) => х.Ид;

        internal string ContactName(Контакт х) => х.Название;

        internal Guid MemberGuid(Участник у) => у.Ид;

        internal string MemberTitle(Участник у) => у.Название;

        internal Guid OperationId(MovementInfo<Guid, Guid, Guid> д) => д.ОперацияИд;

        internal Guid GroupKey(IGrouping<Guid, MovementInfo<Guid, Guid, Guid>> г) => г.Key;

        internal MovementInfo<Guid, Guid, Guid> FirstInGroup(IGrouping<Guid, MovementInfo<Guid, Guid, Guid>> г) => г.First();

        /// <summary>
        /// Drops a goods row only when it is archived and its stock, sales and purchases are all
        /// zero. For example, an archived row with no stock but non-zero sales is kept.
        /// </summary>
        internal bool HasGoodsActivity(СтрокаТовара т) =>
            !т.Архивный || т.ОстатокШт != 0 || т.Продажи != 0 || т.Закупки != 0;

        internal Guid TupleId(ProductNode<Guid, string, Guid?> т) => т.Ид;

        internal string GoodsName(СтрокаТовара т) => т.Название;

        /// <summary>
        /// The format uses group separators and up to three decimals, with no trailing zeros, in
        /// the current culture.
        /// </summary>
        internal string FormatBalance(ОстатокВМесте м) => $"{м.Место} {м.Остаток:#,0.###}";

        internal string GoodsUnit(СтрокаТовара т) => т.Единица;

        internal decimal GoodsStockQty(СтрокаТовара т) => т.ОстатокШт;

        internal decimal GoodsBoughtQty(СтрокаТовара т) => т.КупленоШт;

        internal long GoodsPurchases(СтрокаТовара т) => т.Закупки;

        internal long GoodsCosts(СтрокаТовара т) => т.Затраты;

        internal decimal GoodsSoldQty(СтрокаТовара т) => т.ПроданоШт;

        internal long GoodsWithheld(СтрокаТовара т) => т.Удержано;

        internal DateOnly MovementDate(СтрокаДвиженияТовара д) => д.Дата;

        internal int ArticleOrder(Статья с) => с.Порядок;

        internal Guid ArticleKeyId(Статья с) => с.Ид;

        internal bool IsZeroAmount(long с) => с == 0;

        internal long Difference(long д, long р) => д - р;

        internal long CapitalWas(ИзменениеКапитала и) => и.Было;

        internal long CapitalEarned(ИзменениеКапитала и) => и.Заработано;

        /// <summary>
        /// Negated so that spending appears as a negative number on the sheet.
        /// </summary>
        internal long CapitalSpent(ИзменениеКапитала и) => -и.Потрачено;

        internal long CapitalNotCounted(ИзменениеКапитала и) => и.НеУчитывается;

        internal long CapitalOutsideTotals(ИзменениеКапитала и) => и.ВнеИтогов;

        internal long CapitalRecordedAsWas(ИзменениеКапитала и) => и.ЗаписаноКакБыло;

        internal long CapitalGoodsRevaluation(ИзменениеКапитала и) => и.ПереоценкаВещей;

        internal long CapitalUnitPriceChange(ИзменениеКапитала и) => и.ЦенаЕдиницИзменилась;

        internal long CapitalExchangeDifference(ИзменениеКапитала и) => и.РазницаПриОбмене;

        internal long CapitalStockChange(ИзменениеКапитала и) => и.ИзменениеЗапаса;

        internal long CapitalBecame(ИзменениеКапитала и) => и.Стало;

        internal bool CapitalBalances(ИзменениеКапитала и) => и.Сходится;

        internal bool StockNonZero(СрезКапитала с) => с.Запас != 0;

        internal Guid BalanceAccountId(MovementRecord<Guid, Guid, long, DateOnly> х) => х.СчётИд;

        internal Guid BalanceGroupKey(IGrouping<Guid, MovementRecord<Guid, Guid, long, DateOnly>> г) => г.Key;

        internal List<MovementRecord<Guid, Guid, long, DateOnly>> BalanceGroupList(IGrouping<Guid, MovementRecord<Guid, Guid, long, DateOnly>> г) =>
            г.ToList();

        internal Guid? AccountParentId(Счёт с) => с.РодительИд;

        internal Guid AccountGuid(Счёт с) => с.Ид;

        internal int AccountOrder(Счёт х) => х.Порядок;

        internal string AccountTitle(Счёт х) => х.Название;

        /// <summary>
        /// Excludes rows that НеУчитывать.Строка flags, judged from the operation's note together
        /// with the row's own note.
        /// </summary>
        internal bool NotExcludedMovement(OperationFlatRow<Guid, ВидОперации, Guid, long, DateOnly, string, string> х) =>
            !НеУчитывать.Строка(х.Примечание, х.ПримечаниеСтроки);

        internal Guid? ArticleParentId(Статья с) => с.РодительИд;

        internal Guid ArticleGuidKey(Статья с) => с.Ид;

        internal object ToText(int г) => г.ToString();

        internal int ArticleOrderKey(Статья х) => х.Порядок;

        internal string ArticleTitle(Статья х) => х.Название;
    }

    /// <summary>The state of the summary sheet: income, expenses, capital and account balances per month.</summary>
    private sealed class MonthlyBalanceState
    {
        /// <summary>
        /// The minor-unit digit count passed to Целых and Деньги.Показать.
        /// </summary>
        public int знаков;
        public КнигаXlsx.Лист лист;
        public List<(DateOnly, DateOnly)> месяцы;
        public List<Статья> статьи;
        public IReadOnlyList<МесяцСтатей> статьиМесяцев;
        public СлужбаКапитала капитал;
        public List<ИзменениеКапитала> изменения;
        public Dictionary<Guid, long?> наНачало;
        /// <summary>
        /// Holds one map per month. A null value marks a balance that has no value, and such
        /// accounts end up in безЦены.
        /// </summary>
        public List<Dictionary<Guid, long?>> наКонец;
        public List<Счёт> счета;
        /// <summary>
        /// A sorted set, so each name appears once and in order.
        /// </summary>
        public SortedSet<string> безЦены;

        /// <summary>
        /// Keeps null as null, so the cell stays blank instead of showing zero.
        /// </summary>
        internal decimal? ScaleMinor(long? минорных) =>
            минорных is { } м ? Целых(м, знаков) : null;

        /// <summary>
        /// Always writes twelve month cells. Months beyond the list, and zero months unless
        /// показатьНоль is set, are left blank. The last cell holds the sum of all months. For
        /// example, [0, 500] gives blank, scaled 500, ten blanks, then scaled 500 as the total.
        /// </summary>
        internal void WriteRow(string название, IReadOnlyList<long> поМесяцам, bool жирная = false, bool показатьНоль = false)
        {
            var числа = new List<object?> { название, null };
            for (int i = 0; i < 12; i++)
                числа.Add(i < поМесяцам.Count && (поМесяцам[i] != 0 || показатьНоль)
                    ? ScaleMinor(поМесяцам[i]) : null);
            числа.Add(поМесяцам.Count > 0 && (поМесяцам.Sum() != 0 || показатьНоль)
                ? ScaleMinor(поМесяцам.Sum()) : null);
            лист.Строка(жирная, числа.ToArray());
        }

        /// <summary>
        /// For each root article of the type, sums its whole branch month by month. Roots that are
        /// zero in every month are neither written nor added to the totals. Returns the per-month
        /// totals so the caller can use them further.
        /// </summary>
        internal long[] WriteTypeSection(ТипСтатьи тип)
        {
            var ячейки = new long[месяцы.Count];
            лист.Строка(true, тип == ТипСтатьи.Доход ? "ДОХОДЫ" : "РАСХОДЫ");
            foreach (var корень in статьи.Where(с => с.Тип == тип && с.РодительИд == null).OrderBy(ArticleSelectors.Shared.ArticleOrder))
            {
                // Takes the ids of same-type articles whose path lies within the root's path, as
                // decided by Путь.ВходитВ.
                var ветвь = статьи.Where(с => с.Тип == тип && Путь.ВходитВ(с.Путь, корень.Путь))
                    .Select(ArticleSelectors.Shared.ArticleKeyId).ToList();
                var поМесяцам = статьиМесяцев.Select(м => СлужбаОтчётаКуда.СуммаВетви(ветвь, м.ПоСтатьям)).ToList();
                if (поМесяцам.All(ArticleSelectors.Shared.IsZeroAmount)) continue;
                WriteRow("   " + корень.Название, поМесяцам);
                for (int i = 0; i < поМесяцам.Count; i++)
                    ячейки[i] += поМесяцам[i];
            }
            // The total row is bold and is always written, even when every month is zero.
            WriteRow(тип == ТипСтатьи.Доход ? "Доходы всего" : "Расходы всего", ячейки, true, показатьНоль: true);
            return ячейки;
        }

        internal ИзменениеКапитала CapitalForPeriod((DateOnly, DateOnly) м) => капитал.ЗаПериод(м.Item1, м.Item2);

        /// <summary>
        /// Capital amounts are point-in-time values, not sums. The last cell therefore takes the
        /// first month's value when первый is set, as for an opening figure, and the last month's
        /// value otherwise.
        /// </summary>
        internal void WriteCapitalRow(string название, Func<ИзменениеКапитала, long> что, bool первый)
        {
            var ячейки = new List<object?> { название, null };
            for (int i = 0; i < 12; i++)
                ячейки.Add(i < изменения.Count ? ScaleMinor(что(изменения[i])) : null);
            ячейки.Add(изменения.Count > 0
                ? ScaleMinor(что(первый ? изменения[0] : изменения[^1])) : null);
            лист.Строка(true, ячейки.ToArray());
        }

        /// <summary>
        /// The row is skipped when every month is zero, unless всегда forces it; in that case zeros
        /// are also shown.
        /// </summary>
        internal void WriteCapitalChange(string название, Func<ИзменениеКапитала, long> что, bool всегда = false)
        {
            var чтоПо = изменения.Select(что).ToList();
            if (всегда || чтоПо.Any(с => с != 0))
                WriteRow(название, чтоПо, false, всегда);
        }

        /// <summary>
        /// Rounding counts as agreeing. Any other outcome except a missing rate shows the Невязка
        /// amount.
        /// </summary>
        internal string CheckStatusText(ИзменениеКапитала изм) => изм.Проверка switch
        {
            ИсходПроверки.Сошлось or ИсходПроверки.Округление => "сходится",
            ИсходПроверки.НеМоглоСойтись => "нет курса",
            _ => $"расхождение {Деньги.Показать(изм.Невязка, знаков, true)}",
        };

        /// <summary>
        /// The slice is taken at the period's end date.
        /// </summary>
        internal СрезКапитала CapitalSliceAtDate((DateOnly, DateOnly) м) => капитал.НаДату(м.Item2);

        /// <summary>
        /// A null or zero value counts as no balance here. Any non-zero opening or month-end
        /// balance is enough.
        /// </summary>
        internal bool HasAnyBalance(Guid ид) =>
            наНачало.GetValueOrDefault(ид) is { } было && было != 0
            || наКонец.Any(к => к.GetValueOrDefault(ид) is { } стало && стало != 0);

        /// <summary>
        /// Groups and accounts kept outside the totals are never listed. An archived account is
        /// listed only if it has a non-zero balance.
        /// </summary>
        internal bool IsReportableAccount(Счёт с) =>
            !с.ЭтоГруппа && !с.ВнеИтогов && (HasAnyBalance(с.Ид) || !с.Архивный);

        /// <summary>
        /// Writes the children of родитель ordered by Порядок, indented three spaces per level.
        /// Accounts with no reportable account under their path are skipped. Group rows are bold
        /// and are followed by their own subtree.
        /// </summary>
        internal void WriteAccountTree(Guid? родитель, int уровень)
        {
            foreach (var счёт in счета.Where(с => с.РодительИд == родитель).OrderBy(с => с.Порядок))
            {
                var листья = счета.Where(с => Путь.ВходитВ(с.Путь, счёт.Путь) && IsReportableAccount(с)).ToList();
                if (листья.Count == 0) continue;

                // Leaves absent from the map are skipped. For a non-group account, a null value
                // makes the whole cell blank. For a group, null leaves are left out of the sum and
                // their names are recorded, so the group total covers only valued accounts.
                long? Свести(Dictionary<Guid, long?> карта)
                {
                    long итого = 0;
                    foreach (var кто in листья)
                        if (карта.TryGetValue(кто.Ид, out var о))
                        {
                            if (о != null) итого += о.Value;
                            else if (!счёт.ЭтоГруппа) return null;
                            else безЦены.Add(кто.Название);
                        }
                    return итого;
                }

                var строка = new List<object?> { new string(' ', уровень * 3) + счёт.Название + (счёт.Архивный ? " (в архиве)" : string.Empty), ScaleMinor(Свести(наНачало)) };
                for (int i = 0; i < 12; i++)
                {
                    строка.Add(i < наКонец.Count ? ScaleMinor(Свести(наКонец[i])) : null);
                }
                // A non-group account with a null opening or month-end balance is recorded as
                // having no value.
                if (!счёт.ЭтоГруппа
                    && ((наНачало.TryGetValue(счёт.Ид, out var он) && он == null)
                        || наКонец.Any(к => к.TryGetValue(счёт.Ид, out var ок) && ок == null)))
                    безЦены.Add(счёт.Название);
                лист.Строка(счёт.ЭтоГруппа, строка.ToArray());
                if (счёт.ЭтоГруппа) WriteAccountTree(счёт.Ид, уровень + 1);
            }
        }
    }

    /// <summary>The state of the accounts sheet.</summary>
    private sealed partial class AccountPathBuilder
    {
        public Dictionary<Guid, Счёт> поИд;
        public КнигаXlsx.Лист лист;
        public ILookup<Guid?, Счёт> поРодителю;
        public int знаковБазовой;
        public Dictionary<Guid, long> остатки;
        public СлужбаКурсов курсы;
        public DateOnly сегодня;
        public Dictionary<Guid, List<MovementRecord<Guid, Guid, long, DateOnly>>> движения;
        public DateOnly начало;

        /// <summary>The account's full path from its root, parts joined with " / ".</summary>
        internal string BuildAccountPath(Счёт с)
        {
            var части = new List<string>();
            // Climbs through РодительИд until a root is reached or a parent id is missing from
            // поИд. Inserting at index 0 puts the root first, giving a path such as "Parent /
            // Child".
            for (Счёт? узел = с; узел is not null; узел = узел.РодительИд is { } р ? поИд.GetValueOrDefault(р) : null)
                части.Insert(0, узел.Название);
            return string.Join(" / ", части);
        }
    }
}
