/*
 * Builds the flat, indented rows for the main view's account tree and project filter tree, and
 * holds the state used to narrow and search records. Rows are produced depth-first: each visible
 * item at one level is added, then its children, so the flat list reads as a tree indented 14
 * units per level below the top. Project rows show each branch's net of income, expense and debts,
 * converted to the base unit. Id narrowing works by set intersection, and search matches text
 * case-insensitively and amounts by a digit substring.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CybeRio.Core;
using CybeRio.Core.Правила;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

public sealed partial class ГлавнаяМодель : ObservableObject
{
    private sealed partial class bax
    {
        internal void njp(Guid? родитель)
        {
            // Siblings are taken in Порядок order. Each one's subtree is added before the next
            // sibling. An account rejected by njo is skipped together with its whole subtree,
            // because the recursive call at the end is never reached for it.
            foreach (Счёт счёт in счета.Where(с => с.РодительИд == родитель).OrderBy(с => с.Порядок))
            {
                if (!njo(счёт))
                {
                    continue;
                }
                bool flag = счёт.ЭтоГруппа;
                long сумма;
                bool flag2;
                if (!flag)
                {
                    // A leaf account's total is never flagged as approximate; only njn, used for
                    // groups, can report that.
                    long valueOrDefault = njm(счёт);
                    flag2 = false;
                    сумма = valueOrDefault;
                }
                else
                {
                    ValueTuple<long, bool> valueTuple = njn(счёт);
                    сумма = valueTuple.Item1;
                    flag2 = valueTuple.Item2;
                }
                // Groups display in the base unit and leaves in their own unit; if no unit is
                // found, two decimal places are used.
                ЕдиницаУчёта валюта = (flag ? курсыСчетов.Базовая : курсыСчетов.Единица(счёт.ЕдиницаИд));
                int знаков;
                if (валюта != null)
                {
                    знаков = валюта.ЗнаковПослеЗапятой;
                }
                else
                {
                    знаков = 2;
                }
                List<СтрокаСчёта> строки = this.строки;
                Guid ид = счёт.Ид;
                string путь = счёт.Путь;
                string название = счёт.Название;
                // The indent is (level − 1) × 14, so a level-3 account gets a left margin of 28
                // and a top-level account gets 0.
                Thickness отступ = new Thickness((double)((CybeRio.Core.Путь.Уровень(счёт.Путь) - 1) * 14), 0.0, 0.0, 0.0);
                string сумма2;
                // Hidden totals show dots with an empty fraction and are never marked negative, so
                // the colouring gives away no sign either.
                if (!итогиСкрыты)
                {
                    сумма2 = string.Concat(flag2 ? "≈ " : string.Empty, Деньги.ПоказатьЦелую(сумма, знаков));
                }
                else
                {
                    сумма2 = "•••";
                }
                string суммаКоп = (итогиСкрыты ? string.Empty : Деньги.ПоказатьДробную(сумма, знаков));
                bool эГруппа = flag;
                bool отрицательная = !итогиСкрыты && сумма < 0;
                IBrush кисть = Кисть(счёт.Цвет);
                Значок иконка = Значки.Найти(Значки.ВсеДляСчёта, счёт.Значок);
                // Children count only if njo accepts them, which matches the skip rule above.
                bool естьДети = счета.Any(с => с.РодительИд == счёт.Ид && njo(с));
                long? вБазовой;
                // Groups get no base value. Zero amounts, leaves already in the base unit, and the
                // case with no base unit pass through unchanged. Any other amount is converted at
                // today's rate and rounded half away from zero (12.5 → 13, −12.5 → −13), or
                // becomes null when no rate is found.
                if (flag)
                {
                    вБазовой = null;
                }
                else if (сумма != 0L && базоваяСчетов.HasValue && !(счёт.ЕдиницаИд == базоваяСчетов.Value))
                {
                    decimal? курсом = курсыСчетов.ВБазовой(сумма, счёт.ЕдиницаИд, сегодня);
                    вБазовой = курсом.HasValue ? (long)Math.Round(курсом.Value, MidpointRounding.AwayFromZero) : null;
                }
                else
                {
                    вБазовой = сумма;
                }
                строки.Add(new СтрокаСчёта(ид, путь, название, отступ, сумма2, суммаКоп, эГруппа, отрицательная, кисть, иконка, естьДети, false, счёт.Архивный, сумма, вБазовой, njk(счёт))
                {
                    Знаков = знаков,
                    ЗаливкаСтроки = njj(счёт.Ид, flag)
                });
                // Recursing right after Add places the children directly under their parent in the
                // list.
                njp(счёт.Ид);
            }
        }
    }

    private sealed class bbb
    {
        /// <summary>
        /// The selected filter row; only its Ид and its path, held in путьОтбора, are consulted
        /// here.
        /// </summary>
        public СтрокаОтбораПроекта отбор;
        public string путьОтбора;
        public DateOnly граница;
        public DateOnly верх;
        public Guid? базовая;
        public Dictionary<Guid, Guid> единицаЗаписи;
        public СлужбаКурсов курсы;
        public DateOnly сегодняДолгов;
        public ILookup<Guid?, Проект> детиПроектов;
        public List<Проект> проекты;
        public Dictionary<Guid, ValueTuple<long, long>> своё;
        /// <summary>
        /// Keyed by (project id, unit id), with amounts in that unit; nkk converts them once per
        /// unit.
        /// </summary>
        public Dictionary<ValueTuple<Guid, Guid>, ValueTuple<long, long>> долгиПоВалютам;
        public HashSet<Guid> проектыСЧужим;
        public List<СтрокаОтбораПроекта> строки;
        public Dictionary<Guid, string> цветаПанели;

        /// <summary>
        /// True only when the filter carries an id equal to the project's; a filter without an id
        /// matches nothing.
        /// </summary>
        internal bool nkc(Проект п)
        {
            Guid ид = п.Ид;
            Guid? ид2 = отбор.Ид;
            if (!ид2.HasValue)
            {
                return false;
            }
            return ид == ид2.GetValueOrDefault();
        }

        internal bool nkd(Проект п)
        {
            // A row counts as expanded when the project is open or when the path test passes. In
            // nkk, the first argument of ВходитВ is the path tested for lying within the second.
            return п.Открыт || (путьОтбора != null && CybeRio.Core.Путь.ВходитВ(путьОтбора, п.Путь));
        }

        internal long nke(Guid ид, long сумма, DateOnly дата)
        {
            // Records with a known unit are converted at their own date; a failed conversion
            // yields 0, so the record drops out of the sums instead of adding unconverted units.
            // Records with no unit entry are summed as they are.
            if (единицаЗаписи.TryGetValue(ид, out var единица))
            {
                if (курсы.ВБазовой(сумма, единица, дата) is not { } num)
                {
                    return 0L;
                }
                return (long)Math.Round(num, MidpointRounding.AwayFromZero);
            }
            return сумма;
        }

        internal ValueTuple<long, long> nkf(IGrouping<Guid, ao<Guid, long, Guid, DateOnly, ВидОперации>> г)
        {
            // Income and expense are summed separately for one group of records, each record
            // converted through nke.
            long item = г.Where((ao<Guid, long, Guid, DateOnly, ВидОперации> с) => с.Вид == ВидОперации.Доход).Sum((ao<Guid, long, Guid, DateOnly, ВидОперации> с) => nke(с.Ид, с.Сумма, с.Дата));
            long item2 = г.Where((ao<Guid, long, Guid, DateOnly, ВидОперации> с) => с.Вид == ВидОперации.Расход).Sum((ao<Guid, long, Guid, DateOnly, ВидОперации> с) => nke(с.Ид, с.Сумма, с.Дата));
            return new ValueTuple<long, long>(item, item2);
        }

        internal long nki(long сумма, Guid единица)
        {
            // Same pass-through rules as the account rows, but every debt is converted at the
            // single date сегодняДолгов, and a missing rate gives 0.
            if (сумма != 0L && базовая.HasValue && !(единица == базовая.Value))
            {
                if (курсы.ВБазовой(сумма, единица, сегодняДолгов) is not { } вБазовой)
                {
                    return 0L;
                }
                return (long)Math.Round(вБазовой, MidpointRounding.AwayFromZero);
            }
            return сумма;
        }

        internal bool nkj(ao<Guid, long, Guid, DateOnly, ВидОперации> с)
        {
            return единицаЗаписи.ContainsKey(с.Ид);
        }

        internal void nkk(Guid? родитель)
        {
            foreach (Проект проект in детиПроектов[родитель].OrderBy(п => п.Порядок))
            {
                bool flag = детиПроектов[проект.Ид].Any();
                // The branch is the project plus every project whose path lies inside it, so
                // parent rows include their descendants' totals. Each level recomputes over the
                // full project list.
                List<Проект> source = проекты.Where(п => CybeRio.Core.Путь.ВходитВ(п.Путь, проект.Путь)).ToList();
                long item = source.Sum(п => своё.GetValueOrDefault(п.Ид).Item1);
                long item2 = source.Sum(п => своё.GetValueOrDefault(п.Ид).Item2);
                HashSet<Guid> ветвьИды = source.Select(п => п.Ид).ToHashSet();
                long item3 = 0L;
                long item4 = 0L;
                // For each unit, debts are first summed across the branch and then converted once.
                foreach (Guid item5 in долгиПоВалютам.Keys.Where(к => ветвьИды.Contains(к.Item1)).Select(к => к.Item2)
                    .Distinct())
                {
                    long сумма = долгиПоВалютам.Where((KeyValuePair<ValueTuple<Guid, Guid>, ValueTuple<long, long>> п) => п.Key.Item2 == item5 && ветвьИды.Contains(п.Key.Item1)).Sum(п => п.Value.Item1);
                    long сумма2 = долгиПоВалютам.Where((KeyValuePair<ValueTuple<Guid, Guid>, ValueTuple<long, long>> п) => п.Key.Item2 == item5 && ветвьИды.Contains(п.Key.Item1)).Sum(п => п.Value.Item2);
                    item3 += nki(сумма, item5);
                    item4 += nki(сумма2, item5);
                }
                // For example, Item1 sums of 100, Item2 sums of 250, debt Item1 of 30 and debt
                // Item2 of 10 give 250 − 100 − 30 + 10 = 130, shown with a "+".
                long num = item2 - item - item3 + item4;
                // The text is empty only when all four parts are zero; parts that are non-zero but
                // cancel still show 0.
                bool flag2 = item != 0L || item2 != 0L || item3 != 0L || item4 != 0L;
                // Approximate when the branch holds a project listed in проектыСЧужим, or a debt
                // in a non-base unit. The "≈" mark is shown only for a non-zero net.
                bool eчуждоеСмешение = ветвьИды.Overlaps(проектыСЧужим) || долгиПоВалютам.Keys.Any(к => ветвьИды.Contains(к.Item1) && (базовая.HasValue && к.Item2 != базовая.GetValueOrDefault()));
                строки.Add(new СтрокаОтбораПроекта(проект.Ид, проект.Путь, проект.Название, new Thickness((double)((CybeRio.Core.Путь.Уровень(проект.Путь) - 1) * 14), 0.0, 0.0, 0.0), flag, !flag2 ? string.Empty : ((eчуждоеСмешение && num != 0 ? "≈ " : string.Empty) + ((num > 0) ? "+" : string.Empty) + Деньги.Показать(num, курсы.Базовая?.ЗнаковПослеЗапятой ?? 2, true)), Кисть(проект.Цвет), false, !проект.Открыт)
                {
                    // Projects with children are tinted at 80 and leaves at 52; with no palette,
                    // Подкраска receives a null colour.
                    ЗаливкаСтроки = Подкраска.Кисть(цветаПанели?.GetValueOrDefault(проект.Ид), flag ? (byte)80 : (byte)52)
                });
                nkk(проект.Ид);
            }
        }
    }

    private sealed class bbt
    {
        public HashSet<Guid> итог;
        public ТипСтатьи весьТип;
        public СтрокаОтбораСтатьи поСтатье;
        public List<Guid> статьиОтбора;
        public СтрокаОтбораПроекта поПроекту;

        /// <summary>
        /// The first call seeds the set and later calls intersect with it, so итог ends up holding
        /// only the ids present in every set passed in. It stays null until the first call.
        /// </summary>
        internal void nlv(IEnumerable<Guid> ещё)
        {
            if (итог == null)
            {
                итог = new HashSet<Guid>(ещё);
                return;
            }
            итог.IntersectWith(ещё);
        }
    }

    private sealed class bbw
    {
        public string искомое;
        public Dictionary<Guid, string> статьи;
        public Func<Guid, string> путьСтатьи;
        public bool суммой;
        public string цифры;
        public ДанныеПоиска данные;

        internal bool nlw(string где)
        {
            // A null field never matches; comparison is case-insensitive in the current culture.
            return где != null && где.Contains(искомое, StringComparison.CurrentCultureIgnoreCase);
        }

        internal bool nlx(Guid ид)
        {
            // An article matches by its name or by its full path.
            return nlw(статьи.GetValueOrDefault(ид)) || nlw(путьСтатьи(ид));
        }

        internal bool nly(KeyValuePair<Guid, string> п)
        {
            return nlw(п.Value);
        }

        internal bool nlz(KeyValuePair<Guid, string> м)
        {
            return nlw(м.Value);
        }

        internal bool nma(Счёт с)
        {
            return nlw(с.Название);
        }

        /// <summary>
        /// This check applies only in amount search, and an empty digit string matches every
        /// amount. Otherwise the absolute amount's invariant text is left-padded with zeros to each
        /// precision in данные.Знаков plus one and searched for the digits. For example, 5 at two
        /// places becomes "005", which matches "05".
        /// </summary>
        internal bool nmb(decimal сумма)
        {
            if (!суммой)
            {
                return false;
            }
            if (цифры.Length == 0)
            {
                return true;
            }
            string текст = Math.Abs(сумма).ToString(CultureInfo.InvariantCulture);
            foreach (int знаков in данные.Знаков)
            {
                if (текст.PadLeft(знаков + 1, '0').Contains(цифры, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
