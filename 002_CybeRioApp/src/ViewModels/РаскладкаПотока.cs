/*
 * Turns a period summary of incomes, expenses and account transfers into a flat list of nodes and
 * ribbons for a flow diagram, and also builds a smaller inflation-loss diagram and Russian summary
 * sentences. Разложить lays the main diagram out in columns: income items and other money sources
 * at 0, total income at 1, where the money went at 2, expense branches and accounts at 3, and the
 * children of one opened branch at 4. Ribbons are laid greedily against the unfilled amount of
 * each destination. Empty columns are then closed up and unconnected nodes dropped. The summary
 * properties read node sums back by key, so Итог only sees nodes that survived.
 */
using System.Globalization;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Повторения;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Раскладка потока для диаграммы: из сводки за отрезок собирает плоский список колонок-<see cref="УзелПотока">узлов</see>
/// и лент-<see cref="ЛентаПотока">переходов</see> между ними.
/// </summary>
public sealed record РаскладкаПотока(
    IReadOnlyList<УзелПотока> Узлы,
    IReadOnlyList<ЛентаПотока> Ленты)
{
    /// <summary>Доходы за отрезок.</summary>
    public const string КлючДоходы = "доходы";
    /// <summary>
    /// The remaining keys name fixed nodes; the summary properties and Итог look nodes up by these
    /// exact strings.
    /// </summary>
    public const string КлючРасходы = "расходы";
    public const string КлючСбережения = "сбережения";
    public const string КлючДолги = "долги";
    public const string КлючВещи = "вещи";
    /// <summary>Остаток с поступившего: не потрачен и не отложен в отрезке.</summary>
    public const string КлючОсталось = "осталось";
    /// <summary>Чем покрыто, когда остаток получился отрицательным.</summary>
    public const string КлючИзЗапасов = "из-запасов";
    /// <summary>
    /// Keys for money that came from accounts rather than income: sums of negative transfers, by
    /// account kind.
    /// </summary>
    public const string КлючВДолг = "в-долг";
    public const string КлючИзНакоплений = "из-накоплений";
    public const string КлючИзВещей = "из-вещей";
    public const string КлючПрочее = "прочее";
    public const string КлючПрочиеДоходы = "прочие-доходы";

    /// <summary>Возвраты по покупкам.</summary>
    public const string КлючВозвраты = "возвраты";
    /// <summary>
    /// Keys for debt accounts where others owe the user (МнеДолжны), kept apart from the user's own
    /// debts.
    /// </summary>
    public const string КлючДалиВДолг = "дали-в-долг";
    public const string КлючВернулиДолг = "вернули-долг";

    /// <summary>Сколько статей дохода помещается отдельными узлами; при большем числе остальные сходятся в «прочие доходы».</summary>
    public const int Веток = 5;

    /// <summary>
    /// СтатейДохода is not read anywhere in the shown code.
    /// </summary>
    public const int СтатейДохода = 4;

    /// <summary>
    /// Limits both the number of expense branches and the children of the opened branch. With 8
    /// branches, 5 are shown plus «Прочее». With 8 children, 6 are shown plus an «ещё» node, since
    /// up to 7 children all fit.
    /// </summary>
    public const int СтатейВетки = 6;

    public const string ЦветДоходов = "#5EAE9A";
    public const string ЦветРасходов = "#F1A57C";

    public const string ЦветСбережений = "#79BE88";
    public const string ЦветДолгов = "#C59ED9";
    public const string ЦветВещей = "#D9C2A0";
    public const string ЦветОсталось = "#93C3DF";
    public const string ЦветИзЗапасов = "#B8AED0";

    /// <summary>
    /// Общий цвет для узлов, для которых своего цвета по смыслу нет: остальные доходы, прочие расходы
    /// и остаток раскрытой ветки.
    /// </summary>
    public const string ЦветПрочего = "#D3C9BA";

    public const string ЦветОбесценения = "#D4A5A0";
    public const string ЦветВозвратов = "#A8D5C2";

    /// <summary>Ключи раскладки обесценения (<see cref="Обесценение"/>).</summary>
    public const string КлючСбережено = "сбережено";
    public const string КлючИзНакопленного = "из-накопленного";

    public const string КлючПерерасход = "перерасход";
    public const string КлючОбесценение = "обесценение";
    public const string КлючРеальныйПрирост = "реальный-прирост";

    /// <summary>
    /// Shared empty layout with no ribbons; Обесценение returns it when there is no loss.
    /// </summary>
    public static readonly РаскладкаПотока Пусто = new(Array.Empty<УзелПотока>(), Array.Empty<ЛентаПотока>());

    /// <summary>Палитра статей дохода.</summary>
    private static readonly string[] ГаммаДоходов =
        { "#7FA7D9", "#8CC9C2", "#98CFA7", "#A6C4E6", "#9AB7E0" };

    /// <summary>Палитра веток расходов.</summary>
    private static readonly string[] ГаммаРасходов =
        { "#E8908F", "#F4C26C", "#9DB6E6", "#F3A7C5", "#B6D98B", "#C9B3E6", "#F1A57C", "#9ED3C9" };

    /// <summary>
    /// Ribbons exist only for positive amounts, so an empty or all-zero period has nothing to draw.
    /// </summary>
    public bool ЕстьЧтоПоказать => Ленты.Count > 0;

    /// <summary>
    /// Columns are already renumbered densely by Разложить, so max plus one is the column count.
    /// </summary>
    public int Колонок => Узлы.Count == 0 ? 0 : Узлы.Max(у => у.Колонка) + 1;

    public long Пришло => Сумма(КлючДоходы);
    public long Расходы => Сумма(КлючРасходы);
    public long Сбережения => Сумма(КлючСбережения);
    public long ПогашеноДолгов => Сумма(КлючДолги);
    public long ВВещи => Сумма(КлючВещи);
    public long Осталось => Сумма(КлючОсталось);
    public long ИзЗапасов => Сумма(КлючИзЗапасов);
    public long ВзятоВДолг => Сумма(КлючВДолг);
    public long ИзНакоплений => Сумма(КлючИзНакоплений);
    public long ИзВещей => Сумма(КлючИзВещей);
    public long Возвраты => Сумма(КлючВозвраты);
    public long ДалиВДолг => Сумма(КлючДалиВДолг);
    public long ВернулиДолг => Сумма(КлючВернулиДолг);

    /// <summary>
    /// Returns 0 when the node is missing. A node is missing either because its amount was not
    /// positive or because it had no ribbon and was removed.
    /// </summary>
    private long Сумма(string ключ) => Узлы.FirstOrDefault(у => у.Ключ == ключ)?.Сумма ?? 0;

    /// <summary>Разложить готовый <see cref="ПотокПоСтатьям">поток</see> в узлы и ленты.</summary>
    /// <param name="показ">Пересчёт суммы перед показом; по умолчанию — без пересчёта.</param>
    public static РаскладкаПотока Разложить(
        ПотокПоСтатьям поток,
        Guid? раскрыта,
        IReadOnlyDictionary<Guid, string>? цвета = null,
        Func<long, long>? показ = null)
    {
        // Identity by default; a caller can rescale every amount before it is laid out.
        показ ??= с => с;
        цвета ??= new Dictionary<Guid, string>();

        var узлы = new List<УзелПотока>();
        var ленты = new List<ЛентаПотока>();

        // Zero and negative parts are never drawn. The final cleanup depends on this, because a
        // node without a ribbon is removed.
        void Лента(string откуда, string куда, long сумма)
        {
            if (сумма > 0) { ленты.Add(new ЛентаПотока(откуда, куда, сумма)); }
        }

        // Свой цвет статьи — светлее, иначе цвет из палитры по номеру.
        string Цвет(Guid ид, string[] гамма, int номер) =>
            цвета.TryGetValue(ид, out var свой) && ЭтоЦвет(свой)
                ? Светлее(свой, 0.35)
                : гамма[номер % гамма.Length];

        // Incomes keep the order given by the flow. Items whose displayed amount is not positive
        // are dropped before counting.
        var доходы = поток.Доходы
            .Select(д => (д.Ид, д.Название, Сумма: показ(д.Сумма)))
            .Where(д => д.Сумма > 0)
            .ToList();
        // Up to 5 incomes are shown individually. Above that, only the first 4 are shown, so 7
        // incomes become 4 nodes plus one aggregate of 3.
        var видимые = доходы.Count > Веток ? доходы.Take(Веток - 1).ToList() : доходы;
        for (var i = 0; i < видимые.Count; i++)
        {
            узлы.Add(new УзелПотока($"доход:{видимые[i].Ид}", видимые[i].Название, видимые[i].Сумма,
                0, Цвет(видимые[i].Ид, ГаммаДоходов, i)));
        }

        var сколько = доходы.Skip(видимые.Count).Sum(д => д.Сумма);
        if (сколько > 0)
        {
            узлы.Add(new УзелПотока(
                $"{КлючПрочиеДоходы}", "Остальные доходы", сколько, 0, ЦветПрочего));
        }
        var доходыИтого = доходы.Sum(д => д.Сумма);

        // Rescales the magnitude but keeps the sign. With the default, a −300 transfer stays −300;
        // a zero transfer gives 0 and is ignored by both sums below.
        var переводы = поток.Переводы.Select(п => п with { Сумма = Math.Sign(п.Сумма) * показ(Math.Abs(п.Сумма)) }).ToList();

        // Money moved into accounts of a kind: the sum of positive transfers.
        long Вид(ВидСчёта вид, bool мнеДолжны = false) => переводы
            .Where(п => п.Вид == вид && п.МнеДолжны == мнеДолжны && п.Сумма > 0)
            .Sum(п => п.Сумма);
        // Money taken out of accounts of a kind: the negated sum of negative transfers, so the
        // result is positive.
        long Обратный(ВидСчёта вид, bool мнеДолжны = false) => -переводы
            .Where(п => п.Вид == вид && п.МнеДолжны == мнеДолжны && п.Сумма < 0)
            .Sum(п => п.Сумма);

        var расходы = поток.Расходы
            .Select(р => (р, Сумма: показ(р.Сумма)))
            .Where(р => р.Сумма > 0)
            .ToList();
        var сумма = расходы.Sum(р => р.Сумма);
        // Destinations of money, drawn in column 2.
        var входящие = new List<(string Ключ, string Название, long Сумма, string Цвет)>
        {
            (КлючРасходы, "Расходы", сумма, ЦветРасходов),
            (КлючСбережения, "Сбережения", Вид(ВидСчёта.Вложение), ЦветСбережений),
            (КлючДолги, "Погашение долгов", Вид(ВидСчёта.Долг), ЦветДолгов),
            (КлючДалиВДолг, "Дали в долг", Вид(ВидСчёта.Долг, мнеДолжны: true), ЦветДолгов),
            (КлючВещи, "В вещи", Вид(ВидСчёта.Имущество), ЦветВещей),
        };
        // Sources besides income, drawn in column 0 next to the income items. Returns are clamped
        // at zero before rescaling.
        var исходящие = new List<(string Ключ, string Название, long Сумма, string Цвет)>
        {
            (КлючВозвраты, "Возвраты покупок", показ(Math.Max(0, поток.Возвраты)), ЦветВозвратов),
            (КлючВДолг, "Взято в долг", Обратный(ВидСчёта.Долг), ЦветДолгов),
            (КлючВернулиДолг, "Вернули долг", Обратный(ВидСчёта.Долг, мнеДолжны: true), ЦветДолгов),
            (КлючИзНакоплений, "Из накоплений", Обратный(ВидСчёта.Вложение), ЦветСбережений),
            (КлючИзВещей, "Выручено за вещи", Обратный(ВидСчёта.Имущество), ЦветВещей),
        };

        // Остаток: поступило, но не ушло и не осело ни в одном счёте. `+` — не дотрачено,
        // `−` — потрачено больше, чем пришло.
        var остаток = исходящие.Sum(в => в.Сумма) + доходыИтого - входящие.Sum(в => в.Сумма);
        // Adding this node makes the destinations sum to sources plus income. For example, incomes
        // 100, returns 5, expenses 70 and savings 20 give 5 + 100 − 90 = 15 «Осталось». Incomes
        // 100 and expenses 130 give −30, shown as a 30 «Из запасов» source.
        if (остаток > 0)
        {
            входящие.Add((КлючОсталось, "Осталось", остаток, ЦветОсталось));
        }
        else if (остаток < 0)
        {
            исходящие.Add((КлючИзЗапасов, "Из запасов", -остаток, ЦветИзЗапасов));
        }

        // Zero rows are removed so no empty nodes or ribbon targets remain.
        входящие.RemoveAll(в => в.Сумма <= 0);
        исходящие.RemoveAll(в => в.Сумма <= 0);
        foreach (var (ключ, название, сумма2, цвет) in исходящие)
        {
            узлы.Add(new УзелПотока(ключ, название, сумма2, 0, цвет));
        }

        if (доходыИтого > 0)
        {
            // Total income sits alone in column 1, between the income items and the destinations.
            узлы.Add(new УзелПотока(КлючДоходы, "Доходы", доходыИтого, 1, ЦветДоходов));
        }

        foreach (var д in видимые) { Лента($"доход:{д.Ид}", КлючДоходы, д.Сумма); }

        // Лента skips this when there was no aggregate (сколько is 0).
        Лента(КлючПрочиеДоходы, КлючДоходы, сколько);

        foreach (var (ключ, название, сумма2, цвет) in входящие)
        {
            узлы.Add(new УзелПотока(ключ, название, сумма2, 2, цвет));
        }

        // Ещё не покрытая лентами часть каждого входящего узла.
        var непокрыто = входящие.ToDictionary(g => g.Ключ, g => g.Сумма);
        // Greedy filling: walks the destinations in the given order and gives each the lesser of
        // what is left of the source and what is still uncovered. Each source and each destination
        // is therefore split across as few ribbons as the order allows.
        void ПроложитьЛенты(string откуда, long сумма, IEnumerable<string> порядок)
        {
            foreach (var куда in порядок)
            {
                if (сумма <= 0) { break; }
                var часть = Math.Min(сумма, непокрыто.GetValueOrDefault(куда));
                if (часть <= 0) { continue; }
                Лента(откуда, куда, часть);
                непокрыто[куда] -= часть; сумма -= часть;
            }
        }
        // Both orders list every destination key. Because destinations were balanced against
        // sources by the remainder, every source is fully placed.
        var за_статьи = new[] { КлючРасходы, КлючВещи, КлючДолги, КлючДалиВДолг, КлючСбережения, КлючОсталось };
        var знакомый = new[] { КлючСбережения, КлючДолги, КлючДалиВДолг, КлючВещи, КлючРасходы, КлючОсталось };
        // Other sources are laid first, with expenses first in their order. With returns 5 and
        // expenses 70, returns cover 5 of expenses, and income later fills only the remaining 65.
        foreach (var (ключ, _, сумма2, _) in исходящие) { ПроложитьЛенты(ключ, сумма2, за_статьи); }

        // Доходы распределяются после исходящих узлов.
        if (доходыИтого > 0) { ПроложитьЛенты(КлючДоходы, доходыИтого, знакомый); }

        // Expense branches are sorted elsewhere, not here; the first 5 are taken when there are
        // more than 6.
        var части = расходы.Count > СтатейВетки ? расходы.Take(СтатейВетки - 1).ToList() : расходы;
        for (var i = 0; i < части.Count; i++)
        {
            var (р, расход) = части[i];
            // Ветка carries the id only for a branch with children, one that can be opened.
            // Раскрыт marks the one opened now.
            var раскрыт = раскрыта == р.Ид;
            // A branch counts as opened only if it also has children, so selecting a leaf opens
            // nothing.
            var внутри = раскрыт && р.Дети.Count > 0;
            узлы.Add(new УзелПотока(
                $"ветка:{р.Ид}", р.Название, расход, 3, Цвет(р.Ид, ГаммаРасходов, i),
                Ветка: р.Дети.Count > 0 ? р.Ид : null, Раскрыт: внутри));
            Лента(КлючРасходы, $"ветка:{р.Ид}", расход);
        }

        var остальное = расходы.Skip(части.Count).Sum(п => п.Сумма);
        if (остальное > 0)
        {
            // Folded branches are summed into one «Прочее» node fed from the expenses node.
            узлы.Add(new УзелПотока(КлючПрочее, "Прочее", остальное, 3, ЦветПрочего));
            Лента(КлючРасходы, КлючПрочее, остальное);
        }

        foreach (var (ключ, вид, мнеДолжны, цвет) in new[]
                 {
                     (КлючСбережения, ВидСчёта.Вложение, false, ЦветСбережений),
                     (КлючДолги, ВидСчёта.Долг, false, ЦветДолгов),
                     (КлючДалиВДолг, ВидСчёта.Долг, true, ЦветДолгов),
                     (КлючВещи, ВидСчёта.Имущество, false, ЦветВещей),
                 })
        {
            // Each positive transfer gets its own account node in column 3, fed from the matching
            // destination node in column 2.
            foreach (var п in переводы.Where(п => п.Вид == вид && п.МнеДолжны == мнеДолжны && п.Сумма > 0))
            {
                узлы.Add(new УзелПотока(
                    $"счёт:{п.СчётИд}", п.Название, п.Сумма, 3, цвет));
                Лента(ключ, $"счёт:{п.СчётИд}", п.Сумма);
            }
        }

        // Раскрытая ветка расходов: её статьи — отдельной колонкой.
        var ветка = части.Select(в => в.Item1).FirstOrDefault(с => раскрыта == с.Ид && с.Дети.Count > 0);
        if (ветка is not null)
        {
            var дети = ветка.Дети
                .Select(д => (д.Ид, д.Название, Сумма: показ(д.Сумма)))
                .Where(д => д.Сумма > 0)
                .ToList();
            // Up to 7 children are shown; with more, the first 6 are shown and the rest are
            // grouped into «ещё».
            var подчинённые = дети.Count > СтатейВетки + 1 ? дети.Take(СтатейВетки).ToList() : дети;
            // The branch node was added above for every item in части, so First finds it.
            var цветРодителя = узлы.First(у => у.Ключ == $"ветка:{ветка.Ид}").Цвет;
            for (var i = 0; i < подчинённые.Count; i++)
            {
                var д = подчинённые[i];
                // Children cycle through four shades of the parent: lighter by 0, 0.12, 0.24 and
                // 0.36. A child's own valid color still wins through Цвет.
                var цвет = Светлее(цветРодителя, 0.12 * (i % 4));
                // A child with the branch's own id gets a «сама:» key instead of «статья:».
                var ключ = д.Ид == ветка.Ид ? $"сама:{д.Ид}" : $"статья:{д.Ид}";
                узлы.Add(new УзелПотока(ключ, д.Название, д.Сумма, 4, Цвет(д.Ид, new[] { цвет }, 0)));
                Лента($"ветка:{ветка.Ид}", ключ, д.Сумма);
            }

            var ещё = дети.Skip(подчинённые.Count).Sum(д => д.Сумма);
            if (ещё > 0)
            {
                узлы.Add(new УзелПотока($"ещё:{ветка.Ид}", $"ещё в «{ветка.Название}»", ещё,
                    4, ЦветПрочего));
                Лента($"ветка:{ветка.Ид}", $"ещё:{ветка.Ид}", ещё);
            }
        }

        // Closes up gaps in column numbers. With no income at all, columns 0, 2 and 3 become 0, 1
        // and 2.
        var занятые = узлы.Select(у => у.Колонка).Distinct().OrderBy(к => к).ToList();
        узлы = узлы.Select(у => у with { Колонка = занятые.IndexOf(у.Колонка) }).ToList();
        var сЛентами = ленты.SelectMany(л => new[] { л.Откуда, л.Куда }).ToHashSet();
        // Drops nodes that no ribbon touches, such as income nodes whose ribbon was zero.
        узлы.RemoveAll(у => !сЛентами.Contains(у.Ключ));
        return new РаскладкаПотока(узлы, ленты);
    }

    /// <summary>
    /// Раскладка обесценения за отрезок: сбережённое и взятое из накопленного против реального прироста,
    /// обесценения и перерасхода.
    /// </summary>
    /// <param name="сбережено">Сбережено за отрезок (доходы минус расходы) в основной валюте.</param>
    /// <param name="обесценение">На сколько обесценилось накопленное за отрезок.</param>
    public static РаскладкаПотока Обесценение(long сбережено, long обесценение)
    {
        // With no loss there is nothing to draw, whatever the savings.
        if (обесценение <= 0) { return Пусто; }

        // Part of the loss covered by this period's savings. Savings 300 and loss 100 give 100
        // covered and 200 real growth. Savings 40 give 40 covered and 60 from accumulated money.
        var найдено = Math.Clamp(сбережено, 0L, обесценение);
        var гладко = Math.Max(0L, сбережено - обесценение);
        // With savings of −50 and a loss of 100, overspending is 50, and accumulated money
        // supplies 100 − 0 + 50 = 150.
        var перерасход = Math.Max(0L, -сбережено);
        var был_бы_гладко = обесценение - найдено + перерасход;

        var узлы = new List<УзелПотока>
        {
            new(КлючСбережено, "Сбережено за отрезок", Math.Max(0L, сбережено), 0, ЦветОсталось),
            new(КлючИзНакопленного, "Из накопленного", был_бы_гладко, 0, ЦветИзЗапасов),
            new(КлючРеальныйПрирост, "Реальный прирост", гладко, 1, ЦветСбережений),
            new(КлючОбесценение, "Обесценение", обесценение, 1, ЦветОбесценения),
            new(КлючПерерасход, "Перерасход", перерасход, 1, ЦветРасходов),
        };
        var ленты = new List<ЛентаПотока>
        {
            new(КлючСбережено, КлючРеальныйПрирост, гладко),
            new(КлючСбережено, КлючОбесценение, найдено),
            new(КлючИзНакопленного, КлючОбесценение, обесценение - найдено),
            new(КлючИзНакопленного, КлючПерерасход, перерасход),
        };
        // Zero nodes and ribbons are dropped, so the diagram shows only the sides that apply.
        узлы.RemoveAll(у => у.Сумма <= 0);
        ленты.RemoveAll(л => л.Сумма <= 0);
        return new РаскладкаПотока(узлы, ленты);
    }

    public string Итог(Func<long, string> деньги)
    {
        // An empty layout yields an empty string rather than a bare period.
        if (!ЕстьЧтоПоказать) { return string.Empty; }

        var части = new List<string>();
        if (Пришло > 0) { части.Add($"пришло {деньги(Пришло)}"); }
        if (Расходы > 0) { части.Add($"на расходы {деньги(Расходы)}"); }
        if (Сбережения > 0) { части.Add($"отложено {деньги(Сбережения)}"); }
        if (ПогашеноДолгов > 0) { части.Add($"на долги {деньги(ПогашеноДолгов)}"); }
        if (ДалиВДолг > 0) { части.Add($"дали в долг {деньги(ДалиВДолг)}"); }
        if (ВВещи > 0) { части.Add($"в вещи {деньги(ВВещи)}"); }
        if (Возвраты > 0) { части.Add($"возвращено по покупкам {деньги(Возвраты)}"); }
        if (ВзятоВДолг > 0) { части.Add($"взято в долг {деньги(ВзятоВДолг)}"); }
        if (ВернулиДолг > 0) { части.Add($"вам вернули долг {деньги(ВернулиДолг)}"); }
        if (ИзНакоплений > 0) { части.Add($"снято с накоплений {деньги(ИзНакоплений)}"); }
        if (ИзВещей > 0) { части.Add($"выручено за вещи {деньги(ИзВещей)}"); }

        // Остаток: другой смысл у каждого знака — не дотрачено и уже не уйдёт в отрезке,
        // либо потрачено больше, чем пришло.
        var осталось = ИзЗапасов > 0
            ? $" — из запасов взято {деньги(ИзЗапасов)}"
            : Осталось > 0 ? $" — осталось {деньги(Осталось)}" : string.Empty;
        var фраза = string.Join(", ", части) + осталось;
        // Capitalizes the first character with Russian casing and ends the sentence with a period.
        return фраза.Length == 0
            ? string.Empty
            : char.ToUpper(фраза[0], CultureInfo.GetCultureInfo("ru-RU")) + фраза[1..] + ".";
    }

    /// <summary>Текст о том, сколько из накопленного на начало отрезка съела инфляция.</summary>
    /// <param name="ставкаСотых">Инфляция, % в год, в сотых долях процента; <c>null</c> — ставка не задана.</param>
    public static string ИтогИнфляции(
        long накоплено, int? ставкаСотых, int дней, long сбережено, long обесценение, Func<long, string> деньги)
    {
        // Used below to format the rate with a Russian decimal separator.
        var ru = CultureInfo.GetCultureInfo("ru-RU");
        var сальдо = сбережено >= 0
            ? $"Сбережено за отрезок (доходы минус расходы) — {деньги(сбережено)}"
            : $"Расходы больше доходов на {деньги(-сбережено)}";

        // Checks run in a fixed order: no rate, then nothing accumulated, then a zero-length
        // period, and only then the rate text.
        if (ставкаСотых is not { } сотых)
        {
            return $"Ставки нет — впишите инфляцию, % в год, и станет видно, сколько из сбережённого съели цены.";
        }

        if (накоплено <= 0)
        {
            return $"Денег и вложений в основной валюте на начало отрезка не было — обесцениваться нечему. {сальдо}.";
        }

        if (дней == 0)
        {
            return $"Отрезок ещё не начался — обесцениться ничего не успело.";
        }

        // The rate is stored in hundredths of a percent: 750 becomes "7,5" and 400 becomes "4".
        var ставка = ((decimal)сотых / 100).ToString("0.##", ru);
        var найдено = $"Деньги и вложения в основной валюте на начало отрезка — {деньги(накоплено)}";
        if (обесценение <= 0)
        {
            // A zero or negative rate is reported as no price growth. A positive rate with a zero
            // loss means the loss rounded below the smallest unit.
            var вскоре = сотых <= 0 ? $"цены не выросли ({ставка} % в год) — накопленное не обесценилось" : $"при инфляции {ставка} % в год за {дней} {СклонитьДни(дней)} обесценение меньше копейки";
            return $"{найдено}; {вскоре}. {сальдо}" + (сбережено >= 0 ? " — это и есть реальный прирост." : " — на столько и уменьшилось накопленное.");
        }

        // The ending compares savings with the loss. Savings 300 and loss 100 give real growth of
        // 200. Equal amounts mean no real growth. Otherwise the shortfall is reported.
        return $"{найдено}; при инфляции {ставка} % в год за {дней} {СклонитьДни(дней)} они обесценились на {деньги(обесценение)}. {сальдо}" + (сбережено > обесценение
            ? $", реальный прирост — {деньги(сбережено - обесценение)}."
            : сбережено == обесценение ? " — ровно столько, сколько съели цены: реального прироста нет." : $" — реально накопленное уменьшилось на {деньги(обесценение - сбережено)}.");
    }

    /// <summary>
    /// Accepts only # followed by exactly six hex digits, so short or named colors are rejected.
    /// </summary>
    private static bool ЭтоЦвет(string цвет) =>
        цвет.Length == 7 && цвет[0] == '#' && int.TryParse(цвет.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);

    /// <summary>Смешать цвет с белым в заданной доле; не цвет вида <c>#RRGGBB</c> возвращается как есть.</summary>
    public static string Светлее(string цвет, double доля)
    {
        // Moves each channel toward 255 by the fraction. For 0x5E (94) at 0.35: 94 × 0.65 + 255 ×
        // 0.35 ≈ 150, written as 96.
        int Канал(int с) =>
            (int)Math.Round(int.Parse(цвет.AsSpan(с, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) * (1 - доля) + 255 * доля);

        // Strings that are not #RRGGBB pass through unchanged, so the channel parser is never
        // reached for them.
        return ЭтоЦвет(цвет) ? $"#{Канал(1):X2}{Канал(3):X2}{Канал(5):X2}" : цвет;
    }

    /// <summary>
    /// Chooses among the singular, few and many forms of the word for days through
    /// Расписание.Склонить.
    /// </summary>
    internal static string СклонитьДни(int n) => Расписание.Склонить(n, "день", "дня", "дней");
}
