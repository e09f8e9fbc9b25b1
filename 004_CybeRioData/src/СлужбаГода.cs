/*
 * Builds a month-by-month income and expense picture for a window of months, in base-currency
 * minor units, plus the capital at each month's end. Посчитать uses actual flows and confirmed
 * debt movements for months up to today, and blends the forecast with actuals for the current
 * month. For later months it sums scheduled items and unconfirmed one-off operations, grouped by
 * root article so they can be weighed against the forecast's usual per-article amounts.
 * КапиталНаКонцы turns the ГодЦеликом returned by Посчитать into end-of-month capital, so that
 * year must be computed first.
 */
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Повторения;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Доходы и расходы по месяцам окна: прошлые — по факту, текущий — с прогнозом, будущие — по срокам, неподтверждённым операциям и обычным суммам. Всё в базовой валюте.</summary>
public sealed class СлужбаГода
{
    private readonly КонтекстБазы контекст;
    public СлужбаГода(КонтекстБазы база) => контекст = база;

    /// <summary>Год по месяцам начиная с месяца даты <paramref name="начало"/>.</summary>
    public ГодЦеликом Посчитать(DateOnly сегодня, DateOnly начало, int месяцев = 12, Прогноз? прогноз = null)
    {
        // With начало in month 3 and 12 months, the window runs from the 1st of month 3 to the
        // last day of month 2 of the next year. конецОкна is found by stepping one month past the
        // last month and going back one day.
        var первыйМесяц = new DateOnly(начало.Year, начало.Month, 1);
        var последнийМесяц = первыйМесяц.AddMonths(месяцев - 1);
        var конецОкна = последнийМесяц.AddMonths(1).AddDays(-1);
        // первый and конецМесяца bound the current month, which splits the window into past,
        // current and future months.
        var первый = new DateOnly(сегодня.Year, сегодня.Month, 1);
        var конецМесяца = первый.AddMonths(1).AddDays(-1);
        // A forecast passed in is reused as is; otherwise one is computed for today.
        прогноз ??= new СлужбаПрогноза(контекст).Посчитать(сегодня);

        // This is the earliest confirmed operation date, or null when there are none. It marks
        // past months that come before any records.
        DateOnly? перваяОперация = контекст.Операции.AsNoTracking().Where(о => о.Подтверждена).OrderBy(о => о.Дата)
            .Select(о => (DateOnly?)о.Дата).FirstOrDefault();

        // Actual flow is limited to non-group money accounts; when there are none, no filter is
        // passed at all rather than an empty set.
        var кошельки = контекст.Счета.AsNoTracking().Where(с => !с.ЭтоГруппа && с.Вид == ВидСчёта.Деньги).Select(с => с.Ид).ToHashSet();
        var ограничение = кошельки.Count > 0 ? new ОтборОтчёта(кошельки, null) : null;

        // Actuals cover only the part of the window up to today and are keyed by month start; a
        // window that starts after today gets an empty map.
        var фактом = первыйМесяц <= сегодня
            ? new СлужбаПотока(контекст).ПоМесяцам(первыйМесяц, сегодня < конецОкна ? сегодня : конецОкна, ограничение).Месяцы.ToDictionary(м => м.Начало)
            : new Dictionary<DateOnly, МесяцПотока>();
        var доход = new Dictionary<DateOnly, long>();
        var расход = new Dictionary<DateOnly, long>();
        var вперёдПоКорню = new Dictionary<(DateOnly, Guid, bool), long>();

        // Confirmed debt movements cover the past part of the window. Unconfirmed ones run from
        // the current month, or the window start if that is later, to the window end.
        var долгДоСегодня = ДолгиПоКошельку.ПоМесяцам(контекст, первыйМесяц, сегодня < конецОкна ? сегодня : конецОкна, подтверждённые: true);
        var долгПотом = ДолгиПоКошельку.ПоМесяцам(контекст, первый > первыйМесяц ? первый : первыйМесяц, конецОкна, подтверждённые: false);

        var сроков = 0;
        var легло = new List<(DateOnly месяц, Guid статья, long пришло, long ушло)>();

        // Future detail is gathered only when the window reaches past the current month; otherwise
        // доход, расход and вперёдПоКорню stay empty.
        if (конецОкна > конецМесяца)
        {
            // сНачала is the day after the current month ends, or the window start if that is
            // later, so nothing in the current month is counted both here and in the forecast.
            var сНачала = конецМесяца.AddDays(1) > первыйМесяц ? конецМесяца.AddDays(1) : первыйМесяц;
            var предстоящее = new CybeRio.Data.Повторения.СлужбаПовторений(контекст).Предстоящее(сегодня, конецОкна, true);

            // Maps each repetition id to its article, leaving out repetitions that have no
            // article.
            var сШагом = контекст.Повторения.AsNoTracking().Where(п => п.СтатьяИд != null)
                .Select(п => new { п.Ид, СтатьяИд = п.СтатьяИд!.Value })
                .ToDictionary(п => п.Ид, п => п.СтатьяИд);
            // Debt parts of upcoming items dated from сНачала on are added to the unconfirmed debt
            // totals of their month.
            foreach (var (месяц, (приход, уход)) in ДолгиПоКошельку.ПоСрокам(контекст, предстоящее.Where(с => с.Дата >= сНачала), сегодня))
            {
                var было = долгПотом.GetValueOrDefault(месяц);
                долгПотом[месяц] = (было.Item1 + приход, было.Item2 + уход);
            }

            foreach (var срок in предстоящее)
            {
                // Transfers are skipped, as are items in any state other than expected or not yet
                // entered; a missing base amount counts as zero.
                if (срок.Дата < сНачала || срок.Вид == ВидОперации.Перевод || срок.Состояние is not (СостояниеСрока.Ожидается or СостояниеСрока.НеЗаведено)) continue;
                var месяц = new DateOnly(срок.Дата.Year, срок.Дата.Month, 1);
                доход[месяц] = доход.GetValueOrDefault(месяц) + (срок.ПридётВБазовой ?? 0);
                расход[месяц] = расход.GetValueOrDefault(месяц) + (срок.УйдётВБазовой ?? 0);
                // Only items whose repetition has an article go into легло for the per-article
                // comparison; the rest still add to the monthly totals and to сроков.
                if (сШагом.TryGetValue(срок.ПовторениеИд, out var статья)) легло.Add((месяц, статья, срок.ПридётВБазовой ?? 0, срок.УйдётВБазовой ?? 0));
                сроков++;
            }

            var службаКурсов = new СлужбаКурсов(контекст);
            var расходныеСтатьи = Возврат.РасходныеСтатьи(контекст);
            var родителиСтатей = контекст.Статьи.AsNoTracking().Select(с => new { с.Ид, с.РодительИд }).ToDictionary(с => с.Ид, с => с.РодительИд);
            Guid корень(Guid статья)
            {
                // Walks parent links up to the top article. The 64-step cap ends the walk even if
                // the parent chain loops, returning the article it stopped on. An unknown or
                // parentless article is its own root.
                for (var ш = 0; ш < 64; ш++)
                {
                    if (родителиСтатей.GetValueOrDefault(статья) is not { } родитель) break;
                    статья = родитель;
                }
                return статья;
            }

            // Zero amounts are not stored, so a key exists only for a month and root that have
            // income or expense.
            foreach (var (месяц, статья, пришло, ушло) in легло)
            {
                var корневая = корень(статья);
                if (пришло > 0) вперёдПоКорню[(месяц, корневая, true)] = вперёдПоКорню.GetValueOrDefault((месяц, корневая, true)) + пришло;
                if (ушло > 0) вперёдПоКорню[(месяц, корневая, false)] = вперёдПоКорню.GetValueOrDefault((месяц, корневая, false)) + ушло;
            }

            // Only operations with an entry in единицы are kept, because their unit is needed to
            // convert the amount.
            var единицы = ЕдиницаЗаписи.За(контекст, сНачала, конецОкна);
            var строки = контекст.Разбиения.AsNoTracking().Join(контекст.Операции.AsNoTracking(),
                    р => р.ОперацияИд, о => о.Ид, (р, о) => new { р, о })
                .Where(h => !h.о.Подтверждена && h.о.ПовторениеИд == null && h.о.Дата >= сНачала && h.о.Дата <= конецОкна
                    && (h.о.Вид == ВидОперации.Расход || h.о.Вид == ВидОперации.Доход))
                .Select(h => new { h.о.Ид, h.о.Вид, h.о.Дата, h.р.СтатьяИд, h.р.Сумма, h.о.Примечание, ПримечаниеСтроки = h.р.Примечание })
                .ToList()
                .Where(с => !НеУчитывать.Строка(с.Примечание, с.ПримечаниеСтроки) && единицы.ContainsKey(с.Ид));
            foreach (var р in строки)
            {
                var вБазовой = службаКурсов.ВБазовой(р.Сумма, единицы[р.Ид], р.Дата);

                // без курса сумму в базовую валюту не перевести
                if (вБазовой is not { } сумма) continue;

                var месяц = new DateOnly(р.Дата.Year, р.Дата.Month, 1);
                var минорных = Деньги.ДоМинорной(сумма);
                // A refund on an expense article lowers the month's expense instead of raising
                // income, and it is booked under the expense key as a negative amount. For
                // example, an expense of 5000 and a refund of 2000 under one root leave 3000.
                bool воЗнакРасхода = Возврат.Это(р.Вид, р.СтатьяИд, расходныеСтатьи);
                // The key's flag is true only for plain income, so refunds land on the expense
                // side of their root.
                var ключ = (месяц, корень(р.СтатьяИд), !воЗнакРасхода && р.Вид == ВидОперации.Доход);
                if (воЗнакРасхода) расход[месяц] = расход.GetValueOrDefault(месяц) - минорных;
                else if (р.Вид == ВидОперации.Расход) расход[месяц] = расход.GetValueOrDefault(месяц) + минорных;
                else доход[месяц] = доход.GetValueOrDefault(месяц) + минорных;
                вперёдПоКорню[ключ] = вперёдПоКорню.GetValueOrDefault(ключ) + (воЗнакРасхода ? -минорных : минорных);
            }
        }

        // Usual amounts come per article from the forecast, and each article is expected once,
        // since ToDictionary throws on a repeat. сверхОбычного sums only the part above usual for
        // each root: planned 30000 against a usual 20000 adds 10000, while planned 15000 adds
        // nothing.
        var обычноРасхода = прогноз.Расходы.ToDictionary(с => с.СтатьяИд, с => с.Обычно);
        var обычноДохода = прогноз.Доходы.ToDictionary(с => с.СтатьяИд, с => с.Обычно);

        // то, что по корневой статье в месяце выходит сверх обычной суммы
        long сверхОбычного(DateOnly месяц, bool доходом) => вперёдПоКорню
            .Where(п => п.Key.Item1 == месяц && п.Key.Item3 == доходом)
            .Sum(п => Math.Max(0L, п.Value - (доходом ? обычноДохода : обычноРасхода).GetValueOrDefault(п.Key.Item2)));

        var месяцы = new List<МесяцГода>();
        for (var месяц = первыйМесяц; месяц <= последнийМесяц; месяц = месяц.AddMonths(1))
        {
            var (доходДолга, расходДолга) = долгДоСегодня.GetValueOrDefault(месяц);
            var (доходВпереди, расходВпереди) = долгПотом.GetValueOrDefault(месяц);
            // Past months show actual flow plus confirmed debt movements, with no plan.
            if (месяц < первый)
            {
                var поток = фактом.GetValueOrDefault(месяц);
                var пришло = (поток?.Доход ?? 0) + доходДолга;
                var ушло = (поток?.Расход ?? 0) + расходДолга;
                // ДоУчёта is true when nothing is confirmed yet or when the month ends before the
                // first confirmed operation.
                var доУчёта = перваяОперация is not { } самаяРанняя || месяц.AddMonths(1).AddDays(-1) < самаяРанняя;
                месяцы.Add(new МесяцГода(месяц, ВидМесяцаГода.Прошлый, пришло, ушло, пришло, ушло, 0, 0, доУчёта,
                    доходДолга, расходДолга, 0, 0));
            }
            else if (месяц == первый)
            {
                var поток = фактом.GetValueOrDefault(месяц);
                var пришло = поток?.Доход ?? 0;
                var ушло = поток?.Расход ?? 0;
                // The current month takes the larger of expected and actual, so income of 40000
                // against an expected 30000 shows 40000. Confirmed and upcoming debt is then
                // added.
                месяцы.Add(new МесяцГода(месяц, ВидМесяцаГода.Текущий,
                    Math.Max(прогноз.ДоходОжидается, пришло) + доходДолга + доходВпереди,
                    Math.Max(прогноз.РасходОжидается, ушло) + расходДолга + расходВпереди,
                    пришло + доходДолга, ушло + расходДолга,
                    прогноз.ЗапланированоДоход, прогноз.ЗапланированоРасход, false,
                    доходДолга + доходВпереди, расходДолга + расходВпереди, доходВпереди, расходВпереди));
            }
            else
            {
                var плановоДоход = доход.GetValueOrDefault(месяц);
                // Refunds can push the planned expense below zero, so it is clamped to 0.
                var плановоРасход = Math.Max(0L, расход.GetValueOrDefault(месяц));
                // Future months take the larger of usual plus per-root excess and the planned
                // total. With usual 100000, excess 20000 and planned 90000 the result is 120000,
                // and upcoming debt is then added.
                месяцы.Add(new МесяцГода(месяц, ВидМесяцаГода.Будущий,
                    Math.Max(прогноз.ДоходОбычно + сверхОбычного(месяц, true), плановоДоход) + доходВпереди,
                    Math.Max(прогноз.РасходОбычно + сверхОбычного(месяц, false), плановоРасход) + расходВпереди,
                    0, 0, плановоДоход, плановоРасход, false,
                    доходВпереди, расходВпереди, доходВпереди, расходВпереди));
            }
        }

        // The count of scheduled items taken and the current total capital are returned along with
        // the forecast's usual values.
        return new ГодЦеликом(месяцы, прогноз.ДоходОбычно, прогноз.РасходОбычно, прогноз.Месяцев, прогноз.ДеньгиСейчас,
            new СлужбаКапитала(контекст).НаДату(сегодня).Всего, сроков);
    }

    /// <summary>Капитал на конец каждого месяца: для прошлых — по данным на дату (или null до начала учёта), для текущего и будущих — нарастающим итогом от нынешнего капитала.</summary>
    public IReadOnlyList<long?> КапиталНаКонцы(ГодЦеликом год)
    {
        var служба = new СлужбаКапитала(контекст);
        var остаток = new List<long?>(год.Месяцы.Count);
        // The running total starts from current capital; past months neither use nor change it.
        var признано = год.КапиталСейчас;
        foreach (var м in год.Месяцы)
        {
            // Current and future months each add their КапиталВпереди to the running total in list
            // order, so each value includes every earlier non-past month.
            if (м.Вид != ВидМесяцаГода.Прошлый) { признано += м.КапиталВпереди; остаток.Add(признано); continue; }
            // Past months look up capital as of their last day, one query per month, or give null
            // before records begin.
            остаток.Add(м.ДоУчёта ? null : служба.НаДату(м.Начало.AddMonths(1).AddDays(-1)).Всего);
        }
        return остаток;
    }
}
