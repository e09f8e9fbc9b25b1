/*
 * Holds the lookups and filters gathered for building the main model's operation feed, and the
 * helpers that read them: article names and paths, search matching, refund detection and
 * per-operation totals. Splits and account movements are keyed by operation id, and missing
 * entries fall back to empty lists or false. The only writes the methods make are to the
 * путиСтатей cache and to the delegate fields, which are filled on first use. СчитатьСуммы
 * combines one operation's splits and movements, then narrows its amounts by the host model's
 * account and project filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using Операция = ay<System.Guid, System.DateOnly, System.TimeOnly?, CybeRio.Core.ВидОперации, System.Guid?, System.Guid?, System.Guid?, System.Guid?, int, string, bool, System.Guid?, System.Guid?, System.Guid?, string>;
using Движение = az<System.Guid, System.Guid, long, System.Guid>;
using Разбиение = ba<System.Guid, System.Guid, long, System.Guid?, string, long?, System.Guid?, System.Guid?, int>;
using Мера = bb<string, int>;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Главная модель: лента операций с итогами по каждой операции.
/// </summary>
public sealed partial class ГлавнаяМодель : ObservableObject
{
    /// <summary>
    /// Всё, что нужно для сборки ленты: справочники, отборы и движения операций.
    /// </summary>
    private sealed partial class СборЛенты
    {
        /// <summary>
        /// Pairs of article type and name treated as namesakes; ИмяСтатьи adds the parent's name
        /// only for these.
        /// </summary>
        public HashSet<(ТипСтатьи, string)> тёзкиСтатей;
        public Dictionary<Guid, Статья> статьяПоИд;
        /// <summary>
        /// Path cache filled by ПутьСтатьи, including empty paths for unknown ids.
        /// </summary>
        public Dictionary<Guid, string> путиСтатей;
        public СтрокаСчёта отбор;
        public Guid отобранныйСчёт;
        public DateOnly граница;
        public DateOnly верх;
        public bool давниеПоказаны;
        public bool сГруппойВперёд;
        public DateOnly сегодняЛенты;
        public List<Guid> кандидаты;
        public List<Guid> идыОпераций;
        public Dictionary<Guid, List<Разбиение>> разбиения;
        public ТипСтатьи весьТип;
        public СтрокаОтбораПроекта поПроекту;
        /// <summary>
        /// Article ids counted as expense; an income whose splits all land here is a refund.
        /// </summary>
        public HashSet<Guid> расходныеСтатьи;
        public Dictionary<Guid, List<Движение>> движения;
        public HashSet<Guid> поСчёту;
        /// <summary>
        /// Decimal digits per unit id; units missing here get 2.
        /// </summary>
        public Dictionary<Guid, int> знаковЕдиниц;
        public Dictionary<Guid, string> статьи;
        public Dictionary<Guid, string> проекты;
        public Dictionary<Guid, Счёт> поИд;
        public Dictionary<Guid, string> магазины;
        public string искомое;
        /// <summary>
        /// When set and an operation has more than one split, СчитатьСуммы sums only the filtered
        /// share instead of the whole total.
        /// </summary>
        public HashSet<Guid> ветвьПроекта;
        public ГлавнаяМодель модель;
        /// <summary>
        /// Same tuple shape as СчитатьСуммы returns, so that method can be stored here.
        /// </summary>
        public Func<Операция, (long, long, long, long, bool, long, Guid?)> Суммы;
        public Dictionary<Guid, List<Guid?>> ключиСтатей;
        public Dictionary<Guid, List<Guid?>> ключиСчетов;
        public Dictionary<Guid, List<Guid?>> ключиПроектов;
        public Dictionary<string, string> подписиТегов;
        public Dictionary<Guid, List<object>> ключиТегов;
        public HashSet<Guid> прошлиМеста;
        public HashSet<Guid> прошлиСтатьи;
        public HashSet<Guid> прошлиСчета;
        public HashSet<Guid> прошлиПроекты;
        public HashSet<Guid> прошлиУчастники;
        public HashSet<Guid> прошлиКонтакты;
        public HashSet<Guid> прошлиПримечания;
        public HashSet<Guid> прошлиТеги;
        public Dictionary<Guid, string> путиМест;
        public HashSet<string> тёзкиВоронки;
        public Dictionary<Guid, string> путиУчастников;
        public Dictionary<Guid, string> участникиЛенты;
        public Dictionary<Guid, string> путиКонтактов;
        public Dictionary<Guid, string> контактыЛенты;
        public СлужбаКурсов курсыЛенты;
        public Guid? базоваяИд;
        public int безКурса;
        public DateOnly сегодняКурсов;
        public Dictionary<Guid, DateOnly> безКурсаС;
        public int знаковБазы;
        public Dictionary<Guid, string> знакиВалют;
        public Dictionary<Guid, long> остаткиПоЗаписям;
        public long лимитКолонки;
        public int знаковОстатка;
        public HashSet<Guid> сВложениями;
        public Dictionary<Guid, string> сценарииПоГруппе;
        public Dictionary<Guid, (string, bool)> правила;
        public Dictionary<Guid, string> цветаСтатей;
        public Dictionary<Guid, string> значкиСтатей;
        public bool подкраска;
        public Dictionary<Guid, string> цветаСчетов;
        public int порядокСборки;
        public Dictionary<Guid, Мера> мерыЛенты;
        public Dictionary<Guid, string> товары;
        public bool переводыПрибл;
        /// <summary>
        /// Filled lazily by ЗатрагиваетСчёт so the bound method delegate is created once per
        /// instance and reused.
        /// </summary>
        public Func<Движение, bool> отборДвиженийПоСчёту;
        public Func<Разбиение, bool> отборРазбиенийА;
        public Func<Движение, bool> отборДвиженийА;
        public Func<Движение, bool> отборДвиженийБ;
        public Func<Разбиение, bool> отборРазбиенийБ;
        public Func<Движение, string> подписьДвижения;

        /// <summary>Название статьи; у тёзок — с названием родителя.</summary>
        internal string ИмяСтатьи(Статья с)
        {
            // All three conditions must hold, so a namesake whose parent is missing from
            // статьяПоИд still gets its bare name. For example, "Food" under "Home" becomes "Home
            // · Food".
            if (тёзкиСтатей.Contains((с.Тип, с.Название))
                && с.РодительИд is Guid родитель
                && статьяПоИд.TryGetValue(родитель, out var старшая))
                return старшая.Название + " · " + с.Название;
            return с.Название;
        }

        /// <summary>Полный путь статьи от корня, с запоминанием.</summary>
        internal string ПутьСтатьи(Guid ид)
        {
            // A cached path is returned without walking, so later changes to статьяПоИд are not
            // seen for that id.
            if (путиСтатей.TryGetValue(ид, out var путь))
                return путь;
            var части = new List<string>();
            Guid? текущая = ид;
            // Climbs parent links until there is no parent, an unknown id or 32 names. The cap
            // ends the loop even if parent links form a cycle.
            while (текущая is Guid шаг && статьяПоИд.TryGetValue(шаг, out var статья) && части.Count < 32)
            {
                части.Add(статья.Название);
                текущая = статья.РодительИд;
            }
            // Names were collected leaf first; reversing puts the root first before joining.
            части.Reverse();
            return путиСтатей[ид] = string.Join(" · ", части);
        }

        internal bool ВходитВОтбор(Счёт с) => Путь.ВходитВ(с.Путь, отбор.Путь);

        internal bool ЭтоОтобранный(Счёт с) => ((Запись)с).Ид == отобранныйСчёт;

        /// <summary>Своё примечание операции, а без него — примечание единственного разбиения.</summary>
        internal string ПримечаниеОперации(Guid операцияИд, string своё)
        {
            // The operation's own note wins. Otherwise only a lone split's non-blank note is used,
            // so with two or more splits the result is empty.
            if (!string.IsNullOrEmpty(своё))
                return своё;
            var части = разбиения.GetValueOrDefault(операцияИд);
            if (части == null || части.Count != 1 || string.IsNullOrWhiteSpace(части[0].Примечание))
                return string.Empty;
            return части[0].Примечание.Trim();
        }

        /// <summary>Доход, целиком разнесённый по расходным статьям, — это возврат.</summary>
        internal bool Возврат(Guid ид, ВидОперации вид)
        {
            // Only income with at least one split can be a refund. An income without splits
            // returns false, because All over an empty list would be true.
            if (вид == ВидОперации.Доход)
            {
                var части = разбиения.GetValueOrDefault(ид);
                if (части != null && части.Count > 0)
                    return части.All(р => расходныеСтатьи.Contains(р.СтатьяИд));
            }
            return false;
        }

        /// <summary>
        /// A refund income is counted on the expense side and excluded from income, so each
        /// operation lands in at most one of the two.
        /// </summary>
        internal bool ИдётВРасход(Операция о) => о.Вид == ВидОперации.Расход || Возврат(о.Ид, о.Вид);

        internal bool ИдётВДоход(Операция о) => о.Вид == ВидОперации.Доход && !Возврат(о.Ид, о.Вид);

        /// <summary>
        /// A single split is not treated as a split operation; only two or more are.
        /// </summary>
        internal bool Разбита(Операция о) => (разбиения.GetValueOrDefault(о.Ид)?.Count ?? 0) > 1;

        /// <summary>Сумма разбиений больше суммы движений по счетам.</summary>
        internal bool РазбиенийБольшеДвижений(Операция о)
        {
            // Movement amounts are compared as absolute values, so expense movements stored as
            // negatives still count. For example, splits totalling 1000 against a movement of -700
            // give 300 and true; equal sums give false.
            if (о.Вид is ВидОперации.Расход or ВидОперации.Доход)
            {
                var части = разбиения.GetValueOrDefault(о.Ид);
                long поРазбиениям = части == null ? 0L : части.Sum(р => р.Сумма);
                var свои = движения.GetValueOrDefault(о.Ид);
                long поДвижениям = свои == null ? 0L : свои.Sum(д => Math.Abs(д.Сумма));
                return поРазбиениям - поДвижениям > 0L;
            }
            return false;
        }

        internal bool ЗатрагиваетСчёт(Операция о)
        {
            var свои = движения.GetValueOrDefault(о.Ид);
            if (свои == null)
                return false;
            // Operations without movements never touch the selected accounts.
            return свои.Any(отборДвиженийПоСчёту ??= new Func<Движение, bool>(ДвижениеПоСчёту));
        }

        internal bool ДвижениеПоСчёту(Движение д) => поСчёту.Contains(д.СчётИд);

        /// <summary>
        /// Falls back to 2 digits when there is no unit or the unit is unknown.
        /// </summary>
        internal int ЗнаковЕдиницы(Guid? единица)
        {
            if (единица is Guid ид && знаковЕдиниц.TryGetValue(ид, out var знаков))
                return знаков;
            return 2;
        }

        internal int ЗнаковСуммы(Guid? единица) => ЗнаковЕдиницы(единица);

        internal bool ПримечаниеНайдено(Разбиение р) => Найдено(р.Примечание);

        internal bool СтатьяНайдена(Разбиение р) =>
            Найдено(статьи.GetValueOrDefault(р.СтатьяИд)) || Найдено(ПутьСтатьи(р.СтатьяИд));

        internal bool ПроектНайден(Разбиение р)
        {
            // A split with no project never matches the search.
            if (р.ПроектИд is Guid проект)
                return Найдено(проекты.GetValueOrDefault(проект));
            return false;
        }

        /// <summary>
        /// A movement whose account is not in поИд does not match.
        /// </summary>
        internal bool СчётНайден(Движение д) =>
            поИд.TryGetValue(д.СчётИд, out var счёт) && Найдено(счёт.Название);

        /// <summary>
        /// Text that is null never matches; the comparison ignores case under the current culture.
        /// </summary>
        internal bool Найдено(string где) =>
            где != null && где.Contains(искомое, StringComparison.CurrentCultureIgnoreCase);

        /// <summary>Если среди движений есть долговой счёт — первое движение по недолговому.</summary>
        internal T СторонаВнеДолга<T>(List<T> свои, Func<T, Guid> счёт) where T : class
        {
            // Movements whose account is not in поИд count neither as debt nor as non-debt. The
            // result is null when no debt account is present, or when every known account is a
            // debt.
            if (!свои.Any(д => поИд.TryGetValue(счёт(д), out var с) && с.Вид == ВидСчёта.Долг))
                return default(T);
            return свои.FirstOrDefault(д => поИд.TryGetValue(счёт(д), out var с) && с.Вид != ВидСчёта.Долг);
        }

        /// <summary>
        /// Итоги операции для ленты: расход, доход, списание, зачисление, взяты ли они из движения,
        /// неразнесённый остаток и единица суммы.
        /// </summary>
        internal (long, long, long, long, bool, long, Guid?) СчитатьСуммы(Операция операция)
        {
            // This object carries the instance and the operation, and later the filtered account,
            // for the predicates nqo and nqp used below.
            var сОперацией = new bcb();
            сОперацией.nqn = this;
            сОперацией.операция = операция;
            var свои = движения.GetValueOrDefault(операция.Ид) ?? new List<Движение>();
            var части = разбиения.GetValueOrDefault(операция.Ид) ?? new List<Разбиение>();
            long всего = части.Sum(bai.mjr.nej);
            // With no project branch, or with at most one split, the whole split total is used as
            // the share.
            long доля = ветвьПроекта != null && части.Count > 1
                ? части.Where(сОперацией.nqo).Sum(bai.mjr.nek)
                : всего;
            bool возврат = операция.Вид == ВидОперации.Доход && части.Count > 0
                && части.All(отборРазбиенийА ??= new Func<Разбиение, bool>(nnf));
            // For a refund the share goes to expense as a negative. For example, a refund income
            // of 500 gives расход -500, доход 0 and зачислено 500.
            long расход = операция.Вид == ВидОперации.Расход ? доля : возврат ? -доля : 0L;
            long доход = операция.Вид == ВидОперации.Доход && !возврат ? доля : 0L;
            long списано = операция.Вид == ВидОперации.Расход ? доля : 0L;
            long зачислено = операция.Вид == ВидОперации.Доход ? доля : 0L;
            bool поДвижению = false;
            // The unit of the first movement is the default; it stays null when there are no
            // movements.
            Guid? единица = свои.Count > 0 ? свои[0].ЕдиницаИд : null;

            bool сРазбиением = операция.Вид is ВидОперации.Расход or ВидОперации.Доход;
            // The remainder is computed only for expense and income and is 0 for other kinds. It
            // is the split total minus the movement sum given by nel.
            long остаток = сРазбиением ? всего - свои.Sum(bai.mjr.nel) : 0L;
            // The override runs only when there are several movements or an unmatched remainder. A
            // single balanced movement keeps the share computed above.
            if (сРазбиением && (свои.Count > 1 || остаток > 0L))
            {
                var отборСчёта = модель.ОтборСчёта;
                // Applies only when one specific account is filtered, so neither "all accounts"
                // nor a group, and it has an id.
                if (отборСчёта is { Всё: false, Группа: false } && модель.ОтборСчёта.Ид is Guid свой)
                {
                    сОперацией.свойСчёт = свой;
                    var своё = свои.FirstOrDefault(сОперацией.nqp);
                    if (своё != null)
                    {
                        // Math.Max keeps the value at or above zero. An expense movement of -300
                        // gives 300, while a stray +50 gives 0.
                        if (операция.Вид == ВидОперации.Расход)
                            списано = Math.Max(0L, -своё.Сумма);
                        else
                            зачислено = Math.Max(0L, своё.Сумма);
                        единица = своё.ЕдиницаИд;
                    }
                }
            }

            // Transfers and exchanges take their amounts from a single movement chosen below.
            if (расход == 0L && доход == 0L && операция.Вид is ВидОперации.Перевод or ВидОперации.Обмен)
            {
                var сСчётом = new bcc();
                Движение сторона;
                var отборСчёта = модель.ОтборСчёта;
                if (отборСчёта is { Всё: false, Группа: false } && модель.ОтборСчёта.Ид is Guid один)
                {
                    сСчётом.одинСчёт = один;
                    сторона = свои.FirstOrDefault(сСчётом.nqq);
                }
                else
                {
                    Движение внеДолга = null;
                    var отборПроекта = модель.ОтборПроекта;
                    // A project filter prefers the side outside any debt account; otherwise the
                    // first movement matching nen is taken.
                    if (отборПроекта is { Всё: false })
                        внеДолга = СторонаВнеДолга<Движение>(свои, bai.mjr.nem);
                    сторона = внеДолга ?? свои.FirstOrDefault(bai.mjr.nen);
                }
                if (сторона != null)
                {
                    // The sign picks the column: -2000 sets списано to 2000, and +2000 sets
                    // зачислено. The flag records that the amount came from a movement.
                    if (сторона.Сумма < 0L)
                        списано = -сторона.Сумма;
                    else
                        зачислено = сторона.Сумма;
                    поДвижению = true;
                    единица = сторона.ЕдиницаИд;
                }
            }

            // The tuple order must match the Суммы delegate's type.
            return (расход, доход, списано, зачислено, поДвижению, остаток, единица);
        }
    }
}
