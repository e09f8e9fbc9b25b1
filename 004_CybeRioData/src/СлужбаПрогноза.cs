using CybeRio.Core;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

// Прогноз: расчётная служба. Ничего не пишет и не хранит — считает на лету по данным
// как они есть. Всё — в основной валюте (ЕдиницаЗаписи.За).
//
// История начинается с первого полного месяца учтённых операций и берётся не дальше,
// чем на двенадцать месяцев назад от текущего.
public sealed class СлужбаПрогноза
{
    private КонтекстБазы _база;
    private readonly СлужбаКурсов _курсы;

    private const Int32 НаибольшеМесяцев = 12;
    private const Int32 НаименьшеМесяцевИстории = 12;

    public СлужбаПрогноза(КонтекстБазы база)
    {
        _база = база;
        _курсы = new СлужбаКурсов(_база);
    }

    // Прогноз на текущий месяц по прошлым месяцам: коридор — «в прошлые разы уходило
    // от X до Y», а не одно число. Считается по строкам разбиения операций. Плановые
    // (неподтверждённые операции текущего месяца) считаются отдельно: где уже было,
    // план — поверх, а не вместо. Возвраты занижают статью, не становясь доходом.
    //
    // «неРаньше» берётся с начала своего месяца; первый полный месяц не позже текущего.
    public Прогноз Посчитать(DateOnly сегодня, DateOnly? неРаньше = null)
    {
        var началоЭтого = new DateOnly(сегодня.Year, сегодня.Month, 1);

        var статьи = _база.Статьи.AsNoTracking().ToList();
        var поИд = статьи.ToDictionary(с => с.Ид);
        var корням = статьи.ToDictionary(с => с.Ид, с => Корень(с, поИд));

        // Первый полный месяц — месяц самой ранней учтённой операции, если она пришлась
        // на первое число, иначе следующий за ним. Учтённых ещё нет — текущий месяц.
        var самаяРанняя = _база.Операции.AsNoTracking()
            .Where(о => о.Подтверждена
                && (о.Вид == ВидОперации.Расход || о.Вид == ВидОперации.Доход))
            .OrderBy(о => о.Дата)
            .Select(о => (DateOnly?)о.Дата)
            .FirstOrDefault();
        // The first full month is the month of the earliest confirmed expense or income if it fell
        // on the 1st, otherwise the next month. For example, 15 March gives 1 April and 1 March
        // gives 1 March.
        var ПервыйПолный = самаяРанняя is { } первая
            ? первая.Day != 1
                ? new DateOnly(первая.Year, первая.Month, 1).AddMonths(1)
                : new DateOnly(первая.Year, первая.Month, 1)
            : началоЭтого;

        // История — не больше двенадцати месяцев.
        if (ПервыйПолный < началоЭтого.AddMonths(-НаибольшеМесяцев))
            ПервыйПолный = началоЭтого.AddMonths(-НаибольшеМесяцев);

        // The start is raised to the beginning of the month of неРаньше, but never past the
        // twelve-month limit. It is then capped at the current month, so неРаньше in the future
        // leaves zero history months.
        if (неРаньше is { } необходимо)
        {
            var самоеРанее = new DateOnly(необходимо.Year, необходимо.Month, 1);
            var предел = началоЭтого.AddMonths(-НаибольшеМесяцев);
            var старт = самоеРанее < предел ? предел : самоеРанее;
            if (ПервыйПолный < старт)
                ПервыйПолный = старт;
            if (ПервыйПолный > началоЭтого)
                ПервыйПолный = началоЭтого;
        }

        // This counts whole months from ПервыйПолный up to but excluding the current month. For
        // example, November to March gives 4. It is zero when history starts this month.
        var полных = Math.Max(0, (началоЭтого.Year - ПервыйПолный.Year) * 12
            + началоЭтого.Month - ПервыйПолный.Month);

        var концаМесяца = началоЭтого.AddMonths(1).AddDays(-1);
        // Units are fetched up to the month's end, so planned operations dated later this month
        // still get a unit.
        var началоОтбора = ПервыйПолный < началоЭтого ? ПервыйПолный : началоЭтого;
        var единицы = ЕдиницаЗаписи.За(_база,
            началоОтбора,
            сегодня > концаМесяца ? сегодня : концаМесяца);

        // Only operations that have an entry in единицы survive this filter. НеУчитывать runs in
        // memory after the query.
        var строки = _база.Разбиения.AsNoTracking()
            .Join(_база.Операции.AsNoTracking(), с => с.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
            .Where(x => x.о.Вид == ВидОперации.Расход || x.о.Вид == ВидОперации.Доход)
            // Учтённые — за историю и текущий месяц по сегодняшний день; плановые —
            // только за текущий месяц.
            .Where(x => !x.о.Подтверждена
                ? x.о.Дата >= началоЭтого && x.о.Дата
                    < началоЭтого.AddMonths(1)
                : x.о.Дата >= началоОтбора && x.о.Дата <= сегодня)
            .Select(x => new
            {
                x.о.Ид, x.о.Вид, x.о.Дата, x.о.Подтверждена, x.р.СтатьяИд,
                x.р.Сумма, x.о.ПовторениеИд, x.о.Примечание, ПримечаниеСтроки = x.р.Примечание
            })
            .ToList()
            .Where(с => !НеУчитывать.Строка(с.Примечание, с.ПримечаниеСтроки)
                && единицы.ContainsKey(с.Ид))
            .ToList();

        var расходСтат = Возврат.РасходныеСтатьи(_база);

        var поМесяцам = new Dictionary<(Guid Статья, DateOnly Месяц), Decimal>();
        var уже = new Dictionary<Guid, Decimal>();
        var план = new Dictionary<Guid, Decimal>();
        var зеркализованные = new HashSet<Guid>();
        var плановые = new HashSet<Guid>();
        var учтЗатраты = 0m;
        var учтДоход = 0m;
        var планЗатраты = 0m;
        var планДоход = 0m;

        foreach (var с in строки)
        {
            // Суммы собираются на корневую статью.
            if (!корням.TryGetValue(с.СтатьяИд, out var статья)) continue;
            // Операция без курса на её дату в основную валюту не переводится и в прогноз
            // не идёт.
            if (_курсы.ВБазовой(с.Сумма, единицы[с.Ид], с.Дата) is not { } сумма) continue;
            // A refund keeps its kind but has its sign flipped, so it lowers the category instead
            // of adding to it.
            var знак = Возврат.Это(с.Вид, с.СтатьяИд, расходСтат);
            if (знак)
                сумма = -сумма;
            if (!с.Подтверждена)
            {
                план[статья.Ид] = план.GetValueOrDefault(статья.Ид) + сумма;
                // These are sets of operation ids, so an operation split into several rows counts
                // once. Only operations with ПовторениеИд count as recurring.
                зеркализованные.Add(с.Ид);
                if (с.ПовторениеИд is not null)
                    плановые.Add(с.Ид);
                // Refunds always go to the expense total, with a negative amount, and never to
                // income.
                if ((с.Вид == ВидОперации.Расход) | знак)
                    планЗатраты += сумма;
                else
                    планДоход += сумма;
                continue;
            }

            var месяц = new DateOnly(с.Дата.Year, с.Дата.Month, 1);
            // Confirmed rows before the current month feed the per-month history. Rows from this
            // month go to уже.
            if (месяц < началоЭтого)
            {
                void Сложить(Guid корень)
                {
                    поМесяцам[(корень, месяц)] = поМесяцам.GetValueOrDefault((корень, месяц))
                        + сумма;
                }

                Сложить(статья.Ид);
            }
            else
            {
                // Текущий месяц идёт как общая сумма уже учтённого: он не «история» и не
                // считается через медиану, но в итоге он есть.
                уже[статья.Ид] = уже.GetValueOrDefault(статья.Ид) + сумма;
                if ((с.Вид == ВидОперации.Расход) | знак)
                    учтЗатраты += сумма;
                else
                    учтДоход += сумма;
            }
        }

        // The history months run from ПервыйПолный and exclude the current month.
        var месяцы = Enumerable.Range(0, полных)
            .Select(i => ПервыйПолный.AddMonths(i)).ToList();

        // Месячные бюджеты за месяцы истории: по ним считается, в скольких месяцах у
        // статьи был план и в скольких факт его превысил.
        var планыМесяцев = new Dictionary<(Guid Статья, DateOnly Месяц), Int64>();
        if (месяцы.Count > 0)
        {
            var первыйДень = месяцы[0];
            var последнийДень = месяцы[^1].AddMonths(1).AddDays(-1);
            // Only budget periods spanning exactly one calendar month inside the history are used,
            // for example 1 February to 28 February.
            var периоды = _база.ПериодыБюджета.AsNoTracking()
                .Where(п => п.ДатаС >= первыйДень && п.ДатаПо <= последнийДень
                    && п.ДатаС.Day == 1
                    && п.ДатаПо == п.ДатаС.AddMonths(1).AddDays(-1))
                .ToList();
            if (периоды.Count > 0)
            {
                var иды = периоды.Select(п => п.Ид).ToHashSet();
                var строкибюджета = _база.СтрокиБюджета.AsNoTracking()
                    .Where(с => иды.Contains(с.ПериодИд) && с.СтатьяИд != null
                        && с.ПланСумма > 0)
                    .ToList();
                foreach (var строка in строкибюджета)
                {
                    var период = периоды.First(п => п.Ид == строка.ПериодИд);
                    // If one period has several lines for the same category, the last one read
                    // wins. Lookups later use the root id, so only lines on root categories are
                    // matched.
                    планыМесяцев[(строка.СтатьяИд!.Value, период.ДатаС)] = строка.ПланСумма;
                }
            }
        }

        List<СтрокаПрогноза> Разложить(ТипСтатьи тип)
        {
            var итог = new List<СтрокаПрогноза>();
            // Строка — неархивная корневая статья нужного типа.
            foreach (var корень in статьи.Where(
                с => !с.РодительИд.HasValue && с.Тип == тип && !с.Архивная)
                .OrderBy(с => с.Порядок))
            {
                var ряд = месяцы.Select(м => поМесяцам.GetValueOrDefault((корень.Ид, м)))
                    .ToList();
                // Months with zero still take part in the median and the min/max. This counts only
                // the months with a nonzero amount.
                var всего = ряд.Count(з => з != 0);
                var накВсего = уже.GetValueOrDefault(корень.Ид);
                var плВсего = план.GetValueOrDefault(корень.Ид);
                // A category with no history, nothing recorded and nothing planned gets no row.
                if (всего == 0 && накВсего == 0 && плВсего == 0)
                    continue;
                var медиана = Медиана(ряд);
                // The expected amount never drops below what is already recorded plus what is
                // planned.
                var ожидается = Math.Max(медиана, накВсего + плВсего);
                var плановых = 0;
                var со = 0;
                foreach (var (м, i) in месяцы.Select((м, i) => (м, i)))
                {
                    if (!планыМесяцев.TryGetValue((корень.Ид, м), out var планМесяца))
                        continue;
                    плановых++;
                    // A month counts as over budget only when its actual amount, in minor units,
                    // strictly exceeds the plan.
                    if (Деньги.ДоМинорной(ряд[i]) > планМесяца)
                        со++;
                }
                итог.Add(new СтрокаПрогноза(
                    корень.Ид, корень.Название,
                    корень.Тип, Деньги.ДоМинорной(медиана),
                    Деньги.ДоМинорной(ряд.Count == 0 ? Decimal.Zero : ряд.Min()),
                    Деньги.ДоМинорной(ряд.Count == 0 ? Decimal.Zero : ряд.Max()),
                    Деньги.ДоМинорной(накВсего), Деньги.ДоМинорной(плВсего),
                    Деньги.ДоМинорной(ожидается), всего, плановых, со));
            }
            return итог.OrderByDescending(с => с.Ожидается).ToList();
        }

        // These monthly totals include archived root categories, which Разложить leaves out.
        var расходЭтого = месяцы
            .Select(м => статьи.Where(с => !с.РодительИд.HasValue
                && с.Тип == ТипСтатьи.Расход)
                .Sum(с => поМесяцам.GetValueOrDefault((с.Ид, м))))
            .ToList();
        var доходЭтого = месяцы
            .Select(м => статьи.Where(с => !с.РодительИд.HasValue
                && с.Тип == ТипСтатьи.Доход)
                .Sum(с => поМесяцам.GetValueOrDefault((с.Ид, м))))
            .ToList();

        // Текущий месяц — не меньше медианы истории и не меньше уже учтённого вместе
        // с плановым.
        var расходЗагн = Math.Max(Медиана(расходЭтого), учтЗатраты + планЗатраты);
        var доходЗагн = Math.Max(Медиана(доходЭтого), учтДоход + планДоход);
        var месячная = месяцы
            .Select((м, i) => new МесяцПрогноза(м, Деньги.ДоМинорной(расходЭтого[i]),
                Деньги.ДоМинорной(доходЭтого[i]), false))
            .ToList();
        // The current month is appended last and flagged true. Its amounts are the expected
        // totals, not actuals.
        месячная.Add(new МесяцПрогноза(началоЭтого, Деньги.ДоМинорной(расходЗагн),
            Деньги.ДоМинорной(доходЗагн), true));
        var капитал = new СлужбаКапитала(_база, null).НаДату(сегодня);

        // Начисленное и погашенное по долгам за текущий месяц.
        var долги = ДолгиПоКошельку.ПоМесяцам(_база, началоЭтого, началоЭтого.AddMonths(1)
            .AddDays(-1), false).GetValueOrDefault(началоЭтого);

        return new Прогноз(сегодня,
            ПервыйПолный, полных,
            Разложить(ТипСтатьи.Расход), Разложить(ТипСтатьи.Доход), месячная,
            капитал.ПоВиду(ВидСчёта.Деньги), Деньги.ДоМинорной(расходЗагн),
            Деньги.ДоМинорной(расходЭтого.Count == 0 ? 0m : расходЭтого.Min()),
            Деньги.ДоМинорной(расходЭтого.Count == 0 ? 0m : расходЭтого.Max()),
            Деньги.ДоМинорной(доходЗагн),
            Деньги.ДоМинорной(доходЭтого.Count == 0 ? 0m : доходЭтого.Min()),
            Деньги.ДоМинорной(доходЭтого.Count == 0 ? 0m : доходЭтого.Max()),
            Деньги.ДоМинорной(учтЗатраты), Деньги.ДоМинорной(учтДоход),
            зеркализованные.Count, Деньги.ДоМинорной(планЗатраты),
            Деньги.ДоМинорной(планДоход), плановые.Count,
            Деньги.ДоМинорной(Медиана(расходЭтого)), Деньги.ДоМинорной(Медиана(доходЭтого)),
            долги.Накоплено, долги.Срочные);
    }

    private static Статья Корень(Статья статья, Dictionary<Guid, Статья> поИд)
    {
        // The walk climbs parents until it reaches a category whose parent is absent or not
        // loaded.
        while (статья.РодительИд is { } р && поИд.TryGetValue(р, out var родитель))
            статья = родитель;
        return статья;
    }

    // Медиана, а не среднее: выплата раз в год сдвинула бы среднее на одну двенадцатую
    // в каждую сторону; у редких статей и одного месяца хватает, чтобы коридор врал.
    public static Decimal Медиана(IReadOnlyList<Decimal> ряд)
    {
        // An empty series gives 0.
        if (ряд.Count == 0) return 0m;
        var порядок = ряд.OrderBy(з => з).ToList();
        var середина = порядок.Count / 2;
        // With an even count the median averages the two middle values. For example, 10, 20, 30,
        // 40 gives 25, and 5, 1, 9 gives 5.
        return порядок.Count % 2 == 1
            ? порядок[середина]
            : (порядок[середина - 1] + порядок[середина]) / 2m;
    }
}
